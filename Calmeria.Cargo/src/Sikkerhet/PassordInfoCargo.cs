/*
 * Holds a per-employee record: a user id, a setup id, a last-change timestamp, a counter, two
 * flags and four ForrigePassord history slots. IsChanged tracks edits and IsNew tracks whether the
 * record is new. Each setter stores a value and raises IsChanged only when it differs from the
 * current one, and only the IsChanged setter clears it. ByttPassord rotates the history slots and
 * stamps the current time by writing fields directly. Copy returns a shallow duplicate that keeps
 * both flags.
 */
using System;
using Microsoft.Practices.EnterpriseLibrary.Validation;
using Microsoft.Practices.EnterpriseLibrary.Validation.Validators;
using Calmeria.Resources;

namespace Calmeria.Cargo.Sikkerhet
{
    [Serializable]
    [HasSelfValidation]
    public class PassordInfoCargo
    {
        #region private variables
        private int _antallFeilForsok;
        private bool _passordMaaByttes;
        private bool _sperret;
        private bool _isChanged;
        private bool _isNew;

        private long _employeeId = long.MinValue;
        private string _brukerId = string.Empty;
        /// <summary>
        /// Defaults to today's date, with no time part, when the instance is created.
        /// </summary>
        private DateTime _sistEndretPassord = DateTime.Now.Date;
        private int _passordOppsettId = -1;
        private string _forrigePassord1 = string.Empty;
        private string _forrigePassord2 = string.Empty;
        private string _forrigePassord3 = string.Empty;
        private string _forrigePassord4 = string.Empty;
        #endregion

        #region constructors
        /// <summary>
        /// A blank record counts as new and starts on setup id 1, which passes the PassordOppsettId
        /// range rule.
        /// </summary>
        public PassordInfoCargo()
        {
            _isNew = true;
            _passordOppsettId = 1;
        }

        /// <summary>
        /// Sets IsNew to false and leaves IsChanged at its default of false, so a record built here
        /// starts unmodified.
        /// </summary>
        public PassordInfoCargo(long employeeId, string brukerId, int passordOppsettId, DateTime sistEndret, int antallFeilForsok, bool maaByttes, bool sperret, 
                                string forrigePassord1, string forrigePassord2, string forrigePassord3, string forrigePassord4)
        {
            _employeeId = employeeId;
            _brukerId = brukerId;
            _passordOppsettId = passordOppsettId;
            _sistEndretPassord = sistEndret;
            _antallFeilForsok = antallFeilForsok;
            _passordMaaByttes = maaByttes;
            _sperret = sperret;
            _forrigePassord1 = forrigePassord1;
            _forrigePassord2 = forrigePassord2;
            _forrigePassord3 = forrigePassord3;
            _forrigePassord4 = forrigePassord4;
            _isNew = false;
        }
        #endregion

        #region Properties
        public long EmployeeId
        {
            get { return _employeeId; }
            set
            {
                // An equal value leaves both the field and the flag untouched.
                if (value != _employeeId)
                {
                    _isChanged = true;
                    _employeeId = value;
                }
            }
        }

        public string BrukerId
        {
            get { return _brukerId; }
            set
            {
                // Trimmed values are compared. Both null does nothing, and different trimmed text
                // stores the trimmed value. Exactly one null stores the new value trimmed, or
                // null. Equal trimmed text changes nothing, so setting "abc" over a stored " abc"
                // keeps " abc" and leaves IsChanged as it was.
                if ((value == null) && (_brukerId == null))
                    return;

                if ((value != null) && (_brukerId != null) && (value.Trim() != _brukerId.Trim()))
                {
                    _isChanged = true;
                    _brukerId = value.Trim();
                    return;
                }

                if ((value == null) || (_brukerId == null))
                {
                    _isChanged = true;
                    _brukerId = value == null ? null : value.Trim();
                }
            }
        }

        /// <summary>
        /// The exclusive lower bound of 0 means valid ids run from 1 to int.MaxValue, so 0 or a
        /// negative id fails validation.
        /// </summary>
        [RangeValidator(0, RangeBoundaryType.Exclusive, int.MaxValue, RangeBoundaryType.Inclusive, MessageTemplateResourceType = typeof(WinTid), MessageTemplateResourceName = "Validation_FieldMustBeBetween")]
        public int PassordOppsettId
        {
            get { return _passordOppsettId; }
            set
            {
                if (value != _passordOppsettId)
                {
                    _isChanged = true;
                    _passordOppsettId = value;
                }                
            }
        }

        public DateTime SistEndret
        {
            get { return _sistEndretPassord; }
            set
            {
                if (value != _sistEndretPassord)
                {
                    _isChanged = true;
                    _sistEndretPassord = value;
                }
            }
        }

        public int AntallFeilForsok
        {
            get { return _antallFeilForsok; }
            set
            {
                if (value != _antallFeilForsok)
                {
                    _isChanged = true;
                    _antallFeilForsok = value;
                }
            }
        }

        public bool MaaByttes
        {
            get { return _passordMaaByttes; }
            set
            {
                if (value != _passordMaaByttes)
                {
                    _isChanged = true;
                    _passordMaaByttes = value;
                }
            }
        }

        public bool Sperret
        {
            get { return _sperret; }
            set
            {
                if (value != _sperret)
                {
                    _isChanged = true;
                    _sperret = value;
                }
            }
        }

        public string ForrigePassord1
        {
            get { return _forrigePassord1; }
            set
            {
                // String != compares values ordinally, so null and an empty string count as
                // different and raise the flag.
                if (value != _forrigePassord1)
                {
                    _isChanged = true;
                    _forrigePassord1 = value;
                }
            }
        }

        public string ForrigePassord2
        {
            get { return _forrigePassord2; }
            set
            {
                if (value != _forrigePassord2)
                {
                    _isChanged = true;
                    _forrigePassord2 = value;
                }
            }
        }

        public string ForrigePassord3
        {
            get { return _forrigePassord3; }
            set
            {
                if (value != _forrigePassord3)
                {
                    _isChanged = true;
                    _forrigePassord3 = value;
                }
            }
        }

        public string ForrigePassord4
        {
            get { return _forrigePassord4; }
            set
            {
                if (value != _forrigePassord4)
                {
                    _isChanged = true;
                    _forrigePassord4 = value;
                }
            }
        }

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

        public bool IsNew
        {
            get
            {
                return _isNew;
            }

            set
            {
                _isNew = value;
            }
        }
        #endregion

        #region Methods
        /// <summary>
        /// Shifts each history slot down one place, dropping the old ForrigePassord4, and puts
        /// nyttPassord in slot 1. For example, slots A, B, C, D become new, A, B, C.
        /// </summary>
        public void ByttPassord(string nyttPassord)
        {
            // Fields are written directly rather than through the setters, so this method does not
            // raise IsChanged.
            _forrigePassord4 = ForrigePassord3;
            _forrigePassord3 = ForrigePassord2;
            _forrigePassord2 = ForrigePassord1;
            _forrigePassord1 = nyttPassord; 

            // Stores the full current time, whereas the field initializer keeps only the date.
            _sistEndretPassord = DateTime.Now;

        }
        #endregion

        #region Public methods
        public PassordInfoCargo Copy()
        {
            // MemberwiseClone copies every field, including IsChanged and IsNew. Strings are
            // immutable, so the copy shares no mutable state with the original.
            return (PassordInfoCargo)MemberwiseClone();
        }
        #endregion

    }
}
