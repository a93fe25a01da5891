/*
 * Holds one company record with validation rules from the Enterprise Library Validation block:
 * per-property validator attributes, plus a cross-field check that runs because the class is
 * marked HasSelfValidation. A record is created in one of two ways. The parameterless constructor
 * makes a new record whose marker defaults fail several validators until real values are set. The
 * full constructor builds a loaded record with both state flags false. After that, every change
 * goes through the property setters, which flag IsChanged, so callers can use IsNew and IsChanged
 * to tell a fresh record from a loaded one and an edited one from an untouched one.
 */
using System;
using System.Security;
using Microsoft.Practices.EnterpriseLibrary.Validation;
using Microsoft.Practices.EnterpriseLibrary.Validation.Validators;
using Calmeria.Cargo.Felles;
using SupportLibrary.Extensions;

namespace Calmeria.Cargo
{
    /// <summary>
    /// Company record; every domain setter sets IsChanged only when the value differs, and never
    /// clears it.
    /// </summary>
    [Serializable]
    [HasSelfValidation]
    public class FirmaCargo : IPersistable
    {
        /// <summary>
        /// -1 is outside the FirmaNr range validator, so a new record fails validation until a
        /// number is assigned.
        /// </summary>
        private int _firmaNr = -1;
        /// <summary>
        /// String fields start as null in a new record; the PostNr/PostSted self-validation treats
        /// that null the same as an empty string.
        /// </summary>
        private string _navn;
        private string _foretaksNr;
        private string _besokAdresse;
        private string _postAdresse;
        private string _postNr;
        private string _postSted;
        private string _telefonNr;
        private string _telefaxNr;
        private string _bankkontoNr;
        private string _postgiroNr;
        /// <summary>
        /// int.MinValue and double.MinValue act as "not set" markers and fall outside the range
        /// validators, so unset fields fail validation.
        /// </summary>
        private int _ksOppsettNr = int.MinValue;
        private int _brukAarsak = int.MinValue;
        private int _varDefault = int.MinValue;
        /// <summary>
        /// Starts at 1, the lowest value the EgenRegel range validator accepts.
        /// </summary>
        private int _egnRegel = 1;
        private DateTime _egnRegelFradato = DateTime.MinValue;
        /// <summary>
        /// Defaults to 0 and carries no validator, so a new record passes with this field
        /// untouched.
        /// </summary>
        private int _syktBarnType;
        private double _syktBarnMaksTimer = double.MinValue;
        private int _syktBarnMaksDager = int.MinValue;
        /// <summary>
        /// Null means no guest worker id is linked; unlike the int markers, no validator checks
        /// this field.
        /// </summary>
        private long? _guestWorkerId;

        /// <summary>
        /// IsChanged keeps its default false here, so a new record counts as changed only once a
        /// setter receives a value different from the field's default; setting FirmaNr to -1 leaves
        /// it false.
        /// </summary>
        public FirmaCargo()
        {
            IsNew = true;
        }

        /// <summary>
        /// Builds a record loaded from storage: fields are written directly so IsChanged stays
        /// false, then both state flags are cleared.
        /// </summary>
        public FirmaCargo(int firmaNr, string navn, string foretaskNr, string besokAdresse, string postAdresse, string postNr,
                          string postSted, string telefonNr, string telefaxNr, string bankkontoNr, string postgiroNr,
                          int ksOppsettNr, int brukAarsak, int varDefault, int egnRegel, DateTime egnRegelFradato,
                          int syktBarnType, double syktBarnMaksTimer, int syktBarnMaksDager, long? guestWorkerId)
        {
            _firmaNr = firmaNr;
            _navn = navn;
            _foretaksNr = foretaskNr;
            _besokAdresse = besokAdresse;
            _postAdresse = postAdresse;
            _postNr = postNr;
            _postSted = postSted;
            _telefonNr = telefonNr;
            _telefaxNr = telefaxNr;
            _bankkontoNr = bankkontoNr;
            _postgiroNr = postgiroNr;
            _ksOppsettNr = ksOppsettNr;
            _brukAarsak = brukAarsak;
            _varDefault = varDefault;
            _egnRegel = egnRegel;
            _egnRegelFradato = egnRegelFradato;
            _syktBarnType = syktBarnType;
            _syktBarnMaksTimer = syktBarnMaksTimer;
            _syktBarnMaksDager = syktBarnMaksDager;
            _guestWorkerId = guestWorkerId;
            // Both flags are set last, so the record reads as loaded and unedited whatever values
            // were passed in, including marker values such as int.MinValue.
            IsChanged = false;
            IsNew = false;
        }


        #region ........... DomainValues ...........

        /// <summary>
        /// Accepts 0 and upward, so 0 is a valid company number while the constructor default of -1
        /// is not.
        /// </summary>
        [RangeValidator(0, RangeBoundaryType.Inclusive, int.MaxValue, RangeBoundaryType.Inclusive, MessageTemplateResourceName = "Validation_FieldMustBeValidInt", MessageTemplateResourceType = typeof(Resources.WinTid))]
        public int FirmaNr
        {
            get { return _firmaNr; }
            set
            {
                // Example: a record loaded with FirmaNr 12 stays unchanged if 12 is assigned
                // again; assigning 13 sets IsChanged, and assigning 12 afterwards leaves it set.
                if (_firmaNr != value)
                {
                    IsChanged = true;
                }
                _firmaNr = value;
            }
        }

        /// <summary>
        /// No validator applies, so any int is accepted here, including negative values.
        /// </summary>
        public int SyktBarnType
        {
            get { return _syktBarnType; }
            set
            {
                if (_syktBarnType != value)
                {
                    IsChanged = true;
                }
                _syktBarnType = value;
            }
        }

        #endregion
        #region ........... ManagedCharacteristics ...........

        /// <summary>
        /// Accepts 1 to 750 inclusive; the default double.MinValue fails this.
        /// </summary>
        [RangeValidator(1d, RangeBoundaryType.Inclusive, 750d, RangeBoundaryType.Inclusive, MessageTemplateResourceName = "Validation_FieldValueMustBeBetween", MessageTemplateResourceType = typeof(Resources.WinTid))]
        public double SyktBarnMaksTimer
        {
            get { return _syktBarnMaksTimer; }
            set
            {
                // Doubles are compared within a tolerance so rounding noise does not mark the
                // record as changed.
                if (!_syktBarnMaksTimer.IsEqualToWithinTolerance(value))
                {
                    IsChanged = true;
                }
                // The value is stored even when it lies within the tolerance, so a near-equal
                // value replaces the old one without flagging the record as changed.
                _syktBarnMaksTimer = value;
            }
        }

        /// <summary>
        /// The field starts at int.MinValue, so a new record fails this 1 to 100 check until a day
        /// count is assigned.
        /// </summary>
        [RangeValidator(1, RangeBoundaryType.Inclusive, 100, RangeBoundaryType.Inclusive, MessageTemplateResourceName = "Validation_FieldValueMustBeBetween", MessageTemplateResourceType = typeof(Resources.WinTid))]
        public int SyktBarnMaksDager
        {
            get { return _syktBarnMaksDager; }
            set
            {
                if (_syktBarnMaksDager != value)
                {
                    IsChanged = true;
                }
                _syktBarnMaksDager = value;
            }
        }

        /// <summary>
        /// Unlike the address fields, the name needs at least one character, so both empty and null
        /// fail.
        /// </summary>
        [StringLengthValidator(1, 80, MessageTemplateResourceName = "Validation_FieldMustBeBetween", MessageTemplateResourceType = typeof(Resources.WinTid))]
        public string Navn
        {
            get { return _navn; }
            set
            {
                // String != compares by value and is case-sensitive, so "Oslo" to "oslo" marks a
                // change, and so does null to "" even though validation treats them alike.
                if (_navn != value)
                {
                    IsChanged = true;
                }
                _navn = value;
            }
        }

        /// <summary>
        /// Accepts nine digits starting with 8 or 9, or an empty string.
        /// </summary>
        [RegexValidator(@"(^[8-9][0-9]{8}$)|(^$)", MessageTemplateResourceName = "Validation_FieldOrgNrMustContain", MessageTemplateResourceType = typeof(Resources.WinTid))]
        public string ForetaksNr
        {
            get { return _foretaksNr; }
            set
            {
                if (_foretaksNr != value)
                {
                    IsChanged = true;
                }
                _foretaksNr = value;
            }
        }

        /// <summary>
        /// The validator fills {3} and {5} in the message with its lower and upper bounds, here 0
        /// and 30.
        /// </summary>
        [StringLengthValidator(0, 30, MessageTemplate = "[Must be between {3} and {5} characters]")]
        public string BesokAdresse
        {
            get { return _besokAdresse; }
            set
            {
                if (_besokAdresse != value)
                {
                    IsChanged = true;
                }
                _besokAdresse = value;
            }
        }

        [StringLengthValidator(0, 30, MessageTemplate = "[Must be between {3} and {5} characters]")]
        public string PostAdresse
        {
            get { return _postAdresse; }
            set
            {
                if (_postAdresse != value)
                {
                    IsChanged = true;
                }
                _postAdresse = value;
            }
        }

        /// <summary>
        /// Empty is accepted; the self-validation below ties emptiness of PostNr and PostSted
        /// together.
        /// </summary>
        [RegexValidator(@"(^[0-9]{4}$)|(^$)", MessageTemplate = "[Must be 4 numbers]")]
        public string PostNr
        {
            // Exactly four digits with nothing else, so "0150" passes while "150" and " 0150"
            // fail.
            get { return _postNr; }
            set
            {
                if (_postNr != value)
                {
                    IsChanged = true;
                }
                _postNr = value;
            }
        }

        /// <summary>
        /// Up to 30 characters; whether it may be empty depends on PostNr through the
        /// self-validation.
        /// </summary>
        [StringLengthValidator(0, 30, MessageTemplate = "[Must be between {3} and {5} characters]")]
        public string PostSted
        {
            get { return _postSted; }
            set
            {
                if (_postSted != value)
                {
                    IsChanged = true;
                }
                _postSted = value;
            }
        }

        /// <summary>
        /// Exactly eight digits with no spaces or prefix, so "22334455" passes and "22 33 44 55"
        /// fails.
        /// </summary>
        [RegexValidator(@"(^[0-9]{8}$)|(^$)", MessageTemplate = "[Must be 8 numbers]")]
        public string TelefonNr
        {
            get { return _telefonNr; }
            set
            {
                if (_telefonNr != value)
                {
                    IsChanged = true;
                }
                _telefonNr = value;
            }
        }

        /// <summary>
        /// Same eight-digit-or-empty rule as TelefonNr.
        /// </summary>
        [RegexValidator(@"(^[0-9]{8}$)|(^$)", MessageTemplate = "[Must be 8 numbers]")]
        public string TelefaxNr
        {
            get { return _telefaxNr; }
            set
            {
                if (_telefaxNr != value)
                {
                    IsChanged = true;
                }
                _telefaxNr = value;
            }
        }

        /// <summary>
        /// Eleven digits with no separators, so "12345678903" passes and "1234.56.78903" fails.
        /// </summary>
        [RegexValidator(@"(^[0-9]{11}$)|(^$)", MessageTemplate = "[Must be 11 numbers]")]
        public string BankkontoNr
        {
            get { return _bankkontoNr; }
            set
            {
                if (_bankkontoNr != value)
                {
                    IsChanged = true;
                }
                _bankkontoNr = value;
            }
        }

        /// <summary>
        /// Same eleven-digit-or-empty rule as BankkontoNr.
        /// </summary>
        [RegexValidator(@"(^[0-9]{11}$)|(^$)", MessageTemplate = "[Must be 11 numbers]")]
        public string PostgiroNr
        {
            get { return _postgiroNr; }
            set
            {
                if (_postgiroNr != value)
                {
                    IsChanged = true;
                }
                _postgiroNr = value;
            }
        }

        /// <summary>
        /// The backing field starts at int.MinValue, so a new record fails this check until the
        /// value is 0 or greater.
        /// </summary>
        [RangeValidator(0, RangeBoundaryType.Inclusive, int.MaxValue, RangeBoundaryType.Inclusive, MessageTemplate = "[Must be 0 or a positive integer]")]
        public int KstedOppsettNr
        {
            get { return _ksOppsettNr; }
            set
            {
                if (_ksOppsettNr != value)
                {
                    IsChanged = true;
                }
                _ksOppsettNr = value;
            }
        }

        /// <summary>
        /// A range validator on an int property; it passes when the value is 0 or 1.
        /// </summary>
        [RangeValidator(0, RangeBoundaryType.Inclusive, 1, RangeBoundaryType.Inclusive, MessageTemplate = "[Must be 0 or 1]")]
        public int BrukAarsak
        {
            get { return _brukAarsak; }
            set
            {
                if (_brukAarsak != value)
                {
                    IsChanged = true;
                }
                _brukAarsak = value;
            }
        }

        /// <summary>
        /// Starts at int.MinValue, so as with BrukAarsak a new record fails until 0 or 1 is
        /// assigned.
        /// </summary>
        [RangeValidator(0, RangeBoundaryType.Inclusive, 1, RangeBoundaryType.Inclusive, MessageTemplate = "[Must be 0 or 1]")]
        public int VariabeltDefault
        {
            get { return _varDefault; }
            set
            {
                if (_varDefault != value)
                {
                    IsChanged = true;
                }
                _varDefault = value;
            }
        }

        /// <summary>
        /// The default of 1 already passes, so a new record is valid on this field without any
        /// assignment.
        /// </summary>
        [RangeValidator(1, RangeBoundaryType.Inclusive, int.MaxValue, RangeBoundaryType.Inclusive, MessageTemplate = "[Must be a positive Integer]")]
        public int EgenRegel
        {
            get { return _egnRegel; }
            set
            {
                if (_egnRegel != value)
                {
                    IsChanged = true;
                }
                _egnRegel = value;
            }
        }

        /// <summary>
        /// The default DateTime.MinValue is before the lower bound, so this date must be set
        /// explicitly.
        /// </summary>
        [DateTimeRangeValidator("1930-01-02T00:00:00", "2200-01-01T00:00:00", MessageTemplateResourceName = "Validation_FieldValueMustBeBetween", MessageTemplateResourceType = typeof(Resources.WinTid))]
        public DateTime EgenRegelFraDato
        {
            // DateTime inequality compares ticks only, so a value that differs only in its Kind
            // does not mark the record as changed.
            get { return _egnRegelFradato; }
            set
            {
                if (_egnRegelFradato != value)
                {
                    IsChanged = true;
                }
                _egnRegelFradato = value;
            }
        }

        public long? GuestWorkerId
        {
            get { return _guestWorkerId; }
            set
            {
                // The nullable comparison is lifted: null to null counts as equal, while null to 5
                // or 5 to null marks a change.
                if (_guestWorkerId != value)
                {
                    IsChanged = true;
                }
                _guestWorkerId = value;
            }
        }


        #endregion
        #region ........... PersistenceVariables ...........

        /// <summary>
        /// Publicly settable, so code outside this class can clear it; nothing in this class ever
        /// resets it to false.
        /// </summary>
        public bool IsChanged { get; set; }

        /// <summary>
        /// Set true only by the parameterless constructor and false by the loading constructor;
        /// after that only outside code changes it.
        /// </summary>
        public bool IsNew { get; set; }

        #endregion

        /// <summary>
        /// Requires PostNr and PostSted to be both filled or both empty; null and empty count the
        /// same.
        /// </summary>
        [SelfValidation]
        public void ValidatePostNummerOgNavn(ValidationResults results)
        {
            // Reads the backing fields, which always hold the same values as the properties.
            // Example: PostNr "" with PostSted "Oslo" adds an error on PostNr; "0150" with a null
            // PostSted adds an error on PostSted; both null or both filled add nothing. Only
            // emptiness is checked here, while the four-digit format is left to the PostNr regex.
            if (string.IsNullOrEmpty(_postNr))
            {
                if (!string.IsNullOrEmpty(_postSted))
                {
                    // The error is reported against PostNr, the field that is missing.
                    results.AddResult(new ValidationResult("[If PostSted is set, PostNummer must also be set]", this, "PostNr", "", null, null));
                }
            }
            else
            {
                if (string.IsNullOrEmpty(_postSted))
                {
                    // The error is reported against PostSted, the field that is missing.
                    results.AddResult(new ValidationResult("[If PostSted is empty, PostNummer must also be empty]", this, "PostSted", "", null, null));
                }
            }
        }
    }
}
