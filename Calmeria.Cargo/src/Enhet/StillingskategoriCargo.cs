/*
 * Holds a category number and name with change tracking, and exposes them as Value and DisplayText
 * for display lists. The parameterless constructor marks a new record. The two-argument
 * constructor writes the fields directly, so IsChanged stays false, and marks the record as
 * existing. Setters set IsChanged when the value differs but always store the value.
 */
using System;
using Microsoft.Practices.EnterpriseLibrary.Validation.Validators;
using Calmeria.Cargo.Felles;
using Calmeria.Resources;

namespace Calmeria.Cargo.Enhet
{
    [Serializable]
    public class StillingskategoriCargo : IPersistable, IDisplayItem
    {
        private int _stillingskategoriNr;
        private string _navn;

        public StillingskategoriCargo()
        {
            IsNew = true;
        }

        public StillingskategoriCargo(int nr,
                                      string navn)
        {
            _stillingskategoriNr = nr;
            _navn = navn;
            IsChanged = false;
            IsNew = false;
        }

        /// <summary>
        /// Validation accepts -1 through int.MaxValue, both bounds inclusive, so -1 passes here.
        /// </summary>
        [RangeValidator(-1, RangeBoundaryType.Inclusive, Int32.MaxValue, RangeBoundaryType.Inclusive, MessageTemplateResourceType = typeof(WinTid), MessageTemplateResourceName = "Validation_FieldValueMustBeBetween")]
        public int StillingskategoriNr
        {
            get => _stillingskategoriNr;
            set
            {
                if (_stillingskategoriNr != value)
                {
                    IsChanged = true;
                }

                _stillingskategoriNr = value;
            }
        }

        /// <summary>
        /// Validated to 1 through 80 characters.
        /// </summary>
        [StringLengthValidator(1, 80, MessageTemplateResourceType = typeof(WinTid), MessageTemplateResourceName = "Validation_FieldMustBeBetween")]
        public string Navn
        {
            get => _navn;
            set
            {
                if (_navn != value)
                {
                    IsChanged = true;
                }

                _navn = value;
            }
        }

        public bool IsChanged { get; set; }

        public bool IsNew { get; set; }
        
        /// <summary>
        /// Both read the backing fields, so they reflect later edits made through the setters.
        /// </summary>
        public int Value => _stillingskategoriNr;
        public string DisplayText => _navn;
    }
}
