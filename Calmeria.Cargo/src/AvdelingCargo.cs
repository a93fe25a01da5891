/*
 * Holds one record's AvdelingNr, Navn, KonsernNr, Alfa and manager id, with IsNew and IsChanged
 * flags for persistence. The parameterless constructor marks an instance as new, and the full
 * constructor marks it as neither new nor changed. Of all the setters, only the ManagerEmployeeId
 * setter touches IsChanged.
 */
using System;
using System.Data;
using Microsoft.Practices.EnterpriseLibrary.Validation.Validators;
using Calmeria.Cargo.Felles;

namespace Calmeria.Cargo
{
    [Serializable]
    public class AvdelingCargo : IPersistable
    {
        /// <summary>
        /// int.MinValue is the value left here when no manager id has been given.
        /// </summary>
        private int _managerEmployeeId=int.MinValue;

        public AvdelingCargo()
        {
            IsNew = true;
        }

        public AvdelingCargo(int avdelingNr, string navn, int konsernNr, string alfa, int managerEmployeeId)
        {
            AvdelingNr = avdelingNr;
            Navn = navn;
            KonsernNr = konsernNr;
            Alfa = alfa;
            // Writes the field rather than the property, so building an instance does not raise
            // IsChanged.
            _managerEmployeeId = managerEmployeeId;
            IsNew = false;
            IsChanged = false;
        }


        #region Properties

        #region ........... PersistenceVariables ...........

        public bool IsNew { get; set; }

        #endregion
        #region ........... ManagedVariables ...........

        /// <summary>
        /// The valid range is 0 through int.MaxValue, because the lower bound of -1 is exclusive.
        /// </summary>
        [RangeValidator(-1, RangeBoundaryType.Exclusive, int.MaxValue, RangeBoundaryType.Inclusive, MessageTemplateResourceName = "Validation_FieldValueMustBeBetween", MessageTemplateResourceType = typeof(Resources.WinTid))]
        public int AvdelingNr { get; set; }

        [StringLengthValidator(1, 80, MessageTemplateResourceName = "Validation_FieldMustBeBetween", MessageTemplateResourceType = typeof(Resources.WinTid))]
        public string Navn { get; set; }

        public int KonsernNr { get; set; }

        [StringLengthValidator(1, 80, MessageTemplateResourceName = "Validation_FieldMustBeBetween", MessageTemplateResourceType = typeof(Resources.WinTid))]
        public string Alfa { get; set; }

        public int ManagerEmployeeId
        {
            get { return _managerEmployeeId; }
            set
            {
                // Assigning the same id again leaves IsChanged as it was; this setter can only set
                // the flag, never clear it.
                if (_managerEmployeeId != value)
                {
                    IsChanged = true;
                }
                _managerEmployeeId = value;
            }
        }

        #endregion
        #region ........... EntityState ...........

        public bool IsChanged { get; set; }

        #endregion
        #endregion
    }
}
