/*
 * Holds an OtDayType record: a read-only id plus a rule number, a type number and a name, with
 * setters that raise _isChanged only when a value differs. Whether the record is new is not stored
 * but worked out from the id, so it cannot change during the object's lifetime.
 */
using System;
using Microsoft.Practices.EnterpriseLibrary.Validation.Validators;
using SupportLibrary.SupportLib;
using Calmeria.Cargo.Felles;
using Calmeria.Resources;

namespace Calmeria.Cargo.Grunndata
{
    [Serializable]
    public class OtDayTypeCargo : IPersistable
    {
        /// <summary>
        /// Readonly, so it can be assigned only in the constructors; -1 is the value IsNew tests
        /// for.
        /// </summary>
        private readonly long _ot_dagtype_id = -1;
        private int _ot_regel_nr = PublicConstants.INT_MINVALUE_FOR_WINTID;
        private int _hell_type = PublicConstants.INT_MINVALUE_FOR_WINTID;
        private string _ot_dagtype_navn = string.Empty;

        private bool _isChanged;

        #region Constructor/ Destructor - Not implemented

        public OtDayTypeCargo()
        {
            _isChanged = false;
            _ot_dagtype_id = -1;
        }

        /// <summary>
        /// Takes the id from the caller, so passing -1 gives a record that still reports IsNew.
        /// </summary>
        public OtDayTypeCargo(long ot_dagtype_id,
                              int ot_regel_nr,
                              int hell_type,
                              string ot_dagtype_navn)
        {
            _ot_dagtype_id = ot_dagtype_id;
            _ot_regel_nr = ot_regel_nr;
            _hell_type = hell_type;
            _ot_dagtype_navn = ot_dagtype_navn;

            _isChanged = false;
        }
        #endregion

        /// <summary>
        /// No setter exists, so changing the id means building a new instance.
        /// </summary>
        public long OtDagtypeId { get { return _ot_dagtype_id; } }

        public int OtRegelNr
        {
            get
            {
                return _ot_regel_nr;
            }
            set
            {
                if (_ot_regel_nr != value) _isChanged = true;
                _ot_regel_nr = value;
            }
        }

        public int HellType
        {
            get
            {
                return _hell_type;
            }
            set
            {
                if (_hell_type != value) _isChanged = true;
                _hell_type = value;
            }
        }

        [StringLengthValidator(1, 80, Ruleset = "", MessageTemplateResourceName = "Validation_FieldMustBeBetween", MessageTemplateResourceType = typeof(WinTid))]
        public string OtDagtypeNavn
        {
            get
            {
                return _ot_dagtype_navn;
            }
            set
            {
                // Compares by string value, so assigning an equal name leaves the record clean.
                if (_ot_dagtype_navn != value) _isChanged = true;
                _ot_dagtype_navn = value;
            }
        }

        #region IPersistable Members

        public bool IsChanged
        {
            get
            {
                return _isChanged;
            }
            set
            {
                _isChanged = value;
            }
        }

        /// <summary>
        /// Computed on every read from the readonly id, with no setter, so a record that reports
        /// new keeps doing so until it is rebuilt with another id.
        /// </summary>
        public bool IsNew
        {
            get
            {
                return _ot_dagtype_id == -1;
            }
        }
        #endregion
    }
}
