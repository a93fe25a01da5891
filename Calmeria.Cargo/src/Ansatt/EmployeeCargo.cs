/*
 * Holds one employee's personal, login, vacation, self-declared-leave and sick-child settings,
 * together with the list of that employee's positions. It also tracks whether the object is new
 * and whether any value has changed since loading. Most setters compare the incoming value with
 * the stored one, exactly or within a small tolerance for doubles, and set IsChanged only on a
 * real difference. For that reason the full constructor has to reset the flag after it assigns
 * through those setters. Unset numbers and dates are held as sentinels such as int.MinValue or the
 * WinTid minimum-date constants, which the sanitized dates, the self-validation methods and the
 * sick-child total translate before use. Position queries group positions into chains by
 * CorrelationId and pick the active, nearest or next position for a date, while static helpers
 * build or refresh an instance from an AnsattCargo and AnsattDataCargo pair.
 */
using Microsoft.Practices.EnterpriseLibrary.Validation;
using Microsoft.Practices.EnterpriseLibrary.Validation.Validators;
using Calmeria.Cargo.AuditLog;
using Calmeria.Cargo.Employee;
using Calmeria.Cargo.Felles;
using Calmeria.Resources;
using SupportLibrary.Exceptions;
using SupportLibrary.Extensions;
using SupportLibrary.Helpers;
using SupportLibrary.SupportLib;
using System.Collections.Generic;
using System.Linq;
using System;

namespace Calmeria.Cargo.Ansatt
{
    /// <summary>
    /// HasSelfValidation makes Enterprise Library validation run the methods marked
    /// [SelfValidation] below, in addition to the validator attributes placed on individual
    /// properties.
    /// </summary>
    [Serializable]
    [HasSelfValidation]
    public class EmployeeCargo : IPersistable, IAuditable
    {
        #region Constructor

        /// <summary>
        /// For existing employees in WinTid
        /// </summary>
        public EmployeeCargo(int employeeId, long externalEmployeeId, string email, string phone, string firstName, string lastName,
            GenderEnum gender, string initials, DateTime? birthDate, long socialSecurityNumber, DateTime startDate, DateTime endDate, DateTime lastChangeDate,
            string lastChangedBy, string username, string password, int maxSelfDeclaredLeave, int selfDeclaredPeriod, short selfDeclaredRule,
            DateTime selfDeclaredRuleFromDate, DateTime selfDeclaredSickleaveLock, SickChildCountedInHoursEnum sickChildCountedInHours,
            int sickChildMaxDays, double sickChildMaxHours, double vacationAllowanceCurrent, double vacationAllowanceLastYear, double vacationAllowanceOriginal,
            double vacationDaysWithoutPay, double vacationWithoutPayBalance, bool vacationCountedInDays, double vacationRemaining,
            double vacationTaken, int vacationTransferYear, short sweDaysBeforeDoctorNotice, int sweOvertimeAvailableHours,
            short sweOvertimeHoursLimit, double sweWorkingDaysPerWeek, double? advancedWorkHours, double? sickChildAdjustment, int? sickChildDays, bool soleCustody , PushNotificationType pushNotificationType, IEnumerable<EmployeePositionCargo> positions = null)
        {
            // _employeeId is written directly because the EmployeeId setter throws unless the
            // current value is -1, and a fresh field holds 0. _phone and _initials also bypass
            // their setters, which makes no difference to the change flag because IsChanged is
            // reset at the end.
            _employeeId = employeeId;
            ExternalEmployeeId = externalEmployeeId;
            _phone = phone;
            Email = email;
            FirstName = firstName;
            LastName = lastName;
            Gender = gender;
            _initials = initials;
            BirthDate = birthDate;
            SocialSecurityNumber = socialSecurityNumber;
            StartDate = startDate;
            EndDate = endDate;
            LastChangeDate = lastChangeDate;
            LastChangedBy = lastChangedBy;
            Username = username;
            Password = password;
            MaxSelfDeclaredLeave = maxSelfDeclaredLeave;
            SelfDeclaredPeriod = selfDeclaredPeriod;
            SelfDeclaredRule = selfDeclaredRule;
            SelfDeclaredRuleFromDate = selfDeclaredRuleFromDate;
            SelfDeclaredSickLeaveLock = selfDeclaredSickleaveLock;
            SickChildCountedInHours = sickChildCountedInHours;
            SickChildMaxDays = sickChildMaxDays;
            SickChildMaxHours = sickChildMaxHours;
            VacationAllowanceCurrent = vacationAllowanceCurrent;
            VacationAllowanceLastYear = vacationAllowanceLastYear;
            VacationAllowanceOriginal = vacationAllowanceOriginal;
            VacationDaysWithoutPay = vacationDaysWithoutPay;
            VacationWithoutPayBalance = vacationWithoutPayBalance;
            VacationCountedInDays = vacationCountedInDays;
            VacationRemaining = vacationRemaining;
            VacationTaken = vacationTaken;
            VacationTransferYear = vacationTransferYear;
            SweDaysBeforeDoctorNotice = sweDaysBeforeDoctorNotice;
            SweOvertimeAvailableHours = sweOvertimeAvailableHours;
            SweOvertimeHoursLimit = sweOvertimeHoursLimit;
            AdvancedWorkHours = advancedWorkHours;
            SickChildAdjustment = sickChildAdjustment;
            SickChildDays = sickChildDays;
            SoleCustody = soleCustody;
            _sweWorkingDaysPerWeek = sweWorkingDaysPerWeek;
            PushNotificationType = pushNotificationType;

            // A null positions argument yields an empty list, so position queries never meet a
            // null collection. Otherwise ToList copies the sequence into a new list, although the
            // position objects themselves are still shared with the caller.
            _allPositions = positions == null ? new List<EmployeePositionCargo>() : positions.ToList();

            // These two assignments must stay after the property assignments above. Each setter
            // that sees a value different from its field default sets IsChanged to true, and only
            // this reset makes a freshly loaded employee count as unchanged.
            IsNew = false;
            IsChanged = false;
        }

        /// <summary>
        /// Dette er ny ansatt
        /// </summary>
        public EmployeeCargo()
        {
            // A new employee starts flagged as both new and changed. EmployeeId is -1 so that the
            // EmployeeId setter will accept an assignment once the row is stored.
            // ExternalEmployeeId is -1, which fails its range validator until a real value is set,
            // and the start date is today at midnight.
            IsNew = true;
            _employeeId = -1;
            _startDate = DateTime.Today;
            _externalEmployeeId = -1L;
            IsChanged = true;
        }
        #endregion Constructor

        /// <inheritdoc />
        public bool IsChanged { get; set; }

        /// <inheritdoc />
        public bool IsNew { get; set; }

        #region Public generated fields
        /// <summary>
        /// Absolute tolerance used by the vacation setters and the nullable-double setters. A
        /// change smaller than 0.001, for example 25.0 to 25.0005, is ignored and leaves IsChanged
        /// untouched.
        /// </summary>
        private const double Tolerance = 0.001;

        /*
         * AUTO GENERATED PROPERTIES - restart code genereting if new fields has been added in database
         * AutoGenPublicProperties.exe_Start
         */

        private string _email = "";
        private string _phone = "";
        private int _employeeId;
        private long _externalEmployeeId;
        private string _firstName;
        private string _lastName;
        private string _initials = "";
        private GenderEnum _gender;
        private DateTime? _birthDate;
        private long _socialSecurityNumber = long.MinValue;
        private DateTime _startDate = PublicConstants.DATETIME_MINVALUE_FOR_WINTID1900();
        private DateTime _endDate = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
        private DateTime _lastChangeDate = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
        private string _lastChangedBy;
        private string _username;
        private string _password;
        /// <summary>
        /// int.MinValue is the unset value here. The Or-composed validators on MaxSelfDeclaredLeave
        /// and SelfDeclaredPeriod accept exactly this value besides 0 to 999, so a new employee
        /// passes validation without setting them.
        /// </summary>
        private int _maxSelfDeclaredLeave = int.MinValue;
        private int _selfDeclaredPeriod = int.MinValue;
        private short _selfDeclaredRule;
        private DateTime _selfDeclaredRuleFromDate = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
        private DateTime _selfDeclaredSickleaveLock = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
        private SickChildCountedInHoursEnum _sickChildCountedInHours;
        /// <summary>
        /// int.MinValue and double.MinValue are the unset values for the two sick-child limits.
        /// ValidateMaxChildSickDaysAndHours reads them as 0 before it checks the range.
        /// </summary>
        private int _sickChildMaxDays = int.MinValue;
        private double _sickChildMaxHours = double.MinValue;
        private double _vacationAllowanceCurrent;
        private double _vacationAllowanceLastYear = double.MinValue;
        private double _vacationAllowanceOriginal;
        private double _vacationDaysWithoutPay;
        private double _vacationWithoutPayBalance;
        /// <summary>
        /// Defaults to counting in days, which selects the narrower day ranges in the vacation
        /// self-validation methods.
        /// </summary>
        private bool _vacationCountedInDays = true;
        private double _vacationRemaining;
        private double _vacationTaken;
        private int _vacationTransferYear = int.MinValue;
        private short _sweDaysBeforeDoctorNotice = 7;
        private int _sweOvertimeAvailableHours = 200;
        private short _sweOvertimeHoursLimit = 200;
        /// <summary>
        /// Readonly only fixes the reference. The list itself is handed out through AllPositions
        /// and can be modified by callers, and Copy shares the same list with its clone.
        /// </summary>
        private readonly List<EmployeePositionCargo> _allPositions = new List<EmployeePositionCargo>();
        /// <summary>
        /// Being readonly, this can be set only by the full constructor; a new employee keeps 5,
        /// and there is no property setter.
        /// </summary>
        private readonly double _sweWorkingDaysPerWeek = 5;

        /// <summary>
        /// Maps the DATETIME_MINVALUE_FOR_WINTID sentinel to DateTime.MinValue, so an unset start
        /// is treated as open toward the past in interval checks. Any other stored value is
        /// returned unchanged.
        /// </summary>
        public DateTime SanitizedStartDate => _startDate == PublicConstants.DATETIME_MINVALUE_FOR_WINTID() ? DateTime.MinValue : _startDate;

        /// <summary>
        /// An unset end date with the same sentinel becomes DateTime.MaxValue, so an employment
        /// without an end stays open indefinitely in EmployeeIsEmployedOnDate.
        /// </summary>
        public DateTime SanitizedEndDate => _endDate == PublicConstants.DATETIME_MINVALUE_FOR_WINTID() ? DateTime.MaxValue : _endDate;

        /// <summary>ANSNR: Unique ID for employees/sequence ID</summary>
        public int EmployeeId
        {
            get { return _employeeId; }
            set
            {
                // Only an instance whose id is still -1, as set by the parameterless constructor,
                // may be assigned. An employee loaded with a real id throws on any assignment.
                // This setter does not touch IsChanged.
                if (_employeeId != -1)
                    throw new InvalidOperationException("EmployeeId can only be set as a property of Employee until it has been persisted in the DB. (must be -1)");
                _employeeId = value; //Make sure no changes to this number after objeckt has been saved
            }
        }

        ///<summary>
        /// Indicates whether the employee is employed on the given date
        ///</summary>
        public bool EmployeeIsEmployedOnDate(DateTime date)
        {
            // Builds the employment interval from the sanitized dates, so unset bounds become
            // open-ended, and then asks DateTimeHelper whether the date lies within that interval.
            var interval = new DateTimeInterval(SanitizedStartDate, SanitizedEndDate, false);
            var employedOnDate = DateTimeHelper.DateExistsInsideIntervalInclusive(interval, date);
            return employedOnDate;
        }

        ///<summary>
        /// Indicates whether the employee is employed on the given date
        ///</summary>
        public bool EmployeAndAnyPositionIsEmployedOnDate(DateTime date)
        {
            var employedOnDate = EmployeeIsEmployedOnDate(date);
            // Requires both the employee-level dates and at least one position to be active on the
            // date. List.Exists returns false on an empty list, so an employee without positions
            // fails this test.
            return employedOnDate && AllPositions.Exists(x => x.IsActiveOn(date));
        }


        /// <summary>ANSID: Sub-employee on same pin, positionNr kept for legacy support (unique from Visma) </summary>
        [RangeValidator(0, RangeBoundaryType.Exclusive, long.MaxValue, RangeBoundaryType.Inclusive,
            MessageTemplateResourceType = typeof(WinTid),
            MessageTemplateResourceName = "Validation_FieldValueMustBeBetween")]
        public long ExternalEmployeeId
        {
            get { return _externalEmployeeId; }
            set
            {
                // An identical value returns early, so IsChanged flips only on a real change, and
                // no setter in this class sets it back to false. The validator above accepts
                // values above 0 up to long.MaxValue, so the -1 of a new employee fails validation
                // until it is replaced.
                if (_externalEmployeeId == value) return;
                _externalEmployeeId = value;
                IsChanged = true;
            }
        }

        /// <summary>EMAIL: primary epost adresse</summary>
        public string Email
        {
            get { return _email; }
            set
            {
                if (_email == value) return;
                _email = value;
                IsChanged = true;
            }
        }

        /// <summary>
        /// Validate Email for Employee
        /// Don't allow empty values. Otherwise the user can't reset the password.
        /// </summary>
        [SelfValidation]
        public void ValidateEmail(ValidationResults results)
        {
            EmailHelper.ValidatePersonEmail(Email, results, this, true);
        }

        /// <summary>PHONE: primary phone number </summary>
        public string Phone
        {
            get { return _phone; }
            set
            {
                if (_phone == value) return;
                _phone = value;
                IsChanged = true;
            }
        }

        /// <summary>Sammensatt navn bestående av LastName + " " + FirstName </summary>
        public string Name
        {
            get
            {
                // Plain concatenation turns a null part into an empty string. For example,
                // LastName "B" with FirstName null gives "B " with a trailing space.
                return LastName + " " + FirstName;
            }
        }

        /// <summary>FNAVN: Ansattes første navn</summary>
        public string FirstName
        {
            get { return _firstName; }
            set
            {
                if (_firstName == value) return;
                _firstName = value;
                IsChanged = true;
            }
        }

        /// <summary>ENAVN: Ansattes siste navn </summary>
        public string LastName
        {
            get { return _lastName; }
            set
            {
                if (_lastName == value) return;
                _lastName = value;
                IsChanged = true;
            }
        }

        /// <summary>KJONN: Kjønn for ansatt. M (mann), K (kvinne), O (ukjent/organisasjon).</summary>
        public GenderEnum Gender
        {
            get { return _gender; }
            set
            {
                if (_gender == value) return;
                _gender = value;
                IsChanged = true;
            }
        }

        /// <summary>SIGNATUR: Initialer, tidligere brukt som identifiserende felt ved innlogging</summary>
        public string Initials
        {
            get { return _initials; }
            set
            {
                if (_initials == value) return;
                _initials = value;
                IsChanged = true;
            }
        }

        /// <summary>FODSELDATO: fødselsdato for ansatt</summary>
        public DateTime? BirthDate
        {
            get { return _birthDate; }
            set
            {
                if (_birthDate == value) return;
                _birthDate = value;
                IsChanged = true;
            }
        }

        /// <summary>PERSON: personnummer for ansatt</summary>
        public long SocialSecurityNumber
        {
            get { return _socialSecurityNumber; }
            set
            {
                if (_socialSecurityNumber == value) return;
                _socialSecurityNumber = value;
                IsChanged = true;
            }
        }

        ///<summary>ANSATTFRA: Starting date.</summary>
        public DateTime StartDate
        {
            get { return _startDate; }
            set
            {
                // The time part is dropped both in the comparison and in the stored value. Setting
                // 09:30 on the date already held therefore counts as no change, and every value
                // assigned through here, including from the full constructor, is stored at
                // midnight.
                if (_startDate == value.Date)
                {
                    return;
                }

                _startDate = value.Date;
                IsChanged = true;
            }
        }

        /// <summary>ANSATTTIL: Date for end of employment.</summary>
        public DateTime EndDate
        {
            get { return _endDate; }
            set
            {
                // Unlike StartDate, EndDate keeps any time part it is given, and the comparison
                // includes that time part.
                if (_endDate == value) return;
                _endDate = value;
                IsChanged = true;
            }
        }

        /// <summary>SISTENDRET: siste endret</summary>
        public DateTime LastChangeDate
        {
            get { return _lastChangeDate; }
            set
            {
                if (_lastChangeDate == value) return;
                _lastChangeDate = value;
                IsChanged = true;
            }
        }

        /// <summary>SISTENDRETAV: Siste endret av</summary>
        public string LastChangedBy
        {
            // The getter lowercases, while the setter stores and compares the raw text. Assigning
            // "ABC" over "abc" therefore marks the object changed, even though the getter returns
            // the same value before and after.
            get { return _lastChangedBy?.ToLowerInvariant(); }
            set
            {
                if (_lastChangedBy == value) return;
                _lastChangedBy = value;
                IsChanged = true;
            }
        }

        /// <summary>LOGGINNBRUKERNAVN: Login username</summary>
        public string Username
        {
            // Same rule as LastChangedBy: reads are lowercased, but the stored value and the
            // change comparison keep the original case.
            get { return _username?.ToLowerInvariant(); }
            set
            {
                if (_username == value) return;
                _username = value;
                IsChanged = true;
            }
        }

        /// <summary>
        /// LOGGINNPASSORD: Kryptert passord.
        /// Må settes inn nytt kryptert passord når passord settes.
        /// </summary>
        public string Password
        {
            get { return _password; }
            set
            {
                // Stored and compared exactly as given; this class performs no encryption or
                // hashing itself. SetDefaultPassword writes the field without going through this
                // setter.
                if (_password == value) return;
                _password = value;
                IsChanged = true;
            }
        }

        /// <summary>MAXEGENMELDTIMER: Maks antall timer med egenmelding</summary>
        [ValidatorComposition(CompositionType.Or)]
        [RangeValidator(0, RangeBoundaryType.Inclusive, 999, RangeBoundaryType.Inclusive,
            MessageTemplateResourceType = typeof(WinTid),
            MessageTemplateResourceName = "Validation_FieldValueMustBeBetween")]
        [RangeValidator(int.MinValue, RangeBoundaryType.Inclusive, int.MinValue, RangeBoundaryType.Inclusive,
            MessageTemplateResourceType = typeof(WinTid),
            MessageTemplateResourceName = "Validation_FieldValueMustBeBetween")]
        public int MaxSelfDeclaredLeave
        {
            // The Or composition above makes the value valid when it is between 0 and 999
            // inclusive or exactly int.MinValue, the unset default. For example, 1000 or -1 fail.
            // SelfDeclaredPeriod below follows the same rule.
            get { return _maxSelfDeclaredLeave; }
            set
            {
                if (_maxSelfDeclaredLeave == value) return;
                _maxSelfDeclaredLeave = value;
                IsChanged = true;
            }
        }

        /// <summary>EGENMELDTIMER: hvis dager => 1 =  6 timer</summary>
        [ValidatorComposition(CompositionType.Or)]
        [RangeValidator(0, RangeBoundaryType.Inclusive, 999, RangeBoundaryType.Inclusive,
            MessageTemplateResourceType = typeof(WinTid),
            MessageTemplateResourceName = "Validation_FieldValueMustBeBetween")]
        [RangeValidator(int.MinValue, RangeBoundaryType.Inclusive, int.MinValue, RangeBoundaryType.Inclusive,
            MessageTemplateResourceType = typeof(WinTid),
            MessageTemplateResourceName = "Validation_FieldValueMustBeBetween")]
        public int SelfDeclaredPeriod
        {
            get { return _selfDeclaredPeriod; }
            set
            {
                if (_selfDeclaredPeriod == value) return;
                _selfDeclaredPeriod = value;
                IsChanged = true;
            }
        }

        /// <summary>EGENMELDING: egenmeldingsplikt</summary>
        public short SelfDeclaredRule
        {
            get { return _selfDeclaredRule; }
            set
            {
                if (_selfDeclaredRule == value) return;
                _selfDeclaredRule = value;
                IsChanged = true;
            }
        }

        ///<summary>EGENMELDINGXDATO: egenmelding x dato.</summary>
        public DateTime SelfDeclaredRuleFromDate
        {
            get { return _selfDeclaredRuleFromDate; }
            set
            {
                if (_selfDeclaredRuleFromDate == value) return;
                _selfDeclaredRuleFromDate = value;
                IsChanged = true;
            }
        }

        /// <summary>EGENMELDINGSPERRET: egenmeldingen er sperret til dato.</summary>
        public DateTime SelfDeclaredSickLeaveLock
        {
            get { return _selfDeclaredSickleaveLock; }
            set
            {
                if (_selfDeclaredSickleaveLock == value) return;
                _selfDeclaredSickleaveLock = value;
                IsChanged = true;
            }
        }

        /// <summary>SYKTBARNTYPE: type syktbarn</summary>
        public SickChildCountedInHoursEnum SickChildCountedInHours
        {
            get { return _sickChildCountedInHours; }
            set
            {
                if (_sickChildCountedInHours == value) return;
                _sickChildCountedInHours = value;
                IsChanged = true;
            }
        }

        /// <summary>RETTTILSYKTBARNDAGER: </summary>
        public int SickChildMaxDays
        {
            get { return _sickChildMaxDays; }
            set
            {
                if (_sickChildMaxDays == value) return;

                // A short.MinValue from a short-typed source is widened to the int.MinValue
                // sentinel, which ValidateMaxChildSickDaysAndHours reads as 0. The equality check
                // above runs on the raw value, so assigning short.MinValue while int.MinValue is
                // already stored still sets IsChanged.
                if (value == short.MinValue)
                    value = int.MinValue;

                _sickChildMaxDays = value;
                IsChanged = true;
            }
        }

        ///<summary>
        /// Syk barn maks timer
        ///</summary>
        public double SickChildMaxHours
        {
            get { return _sickChildMaxHours; }
            set
            {
                // Uses the IsEqualToWithinTolerance extension rather than the local Tolerance
                // constant, so that helper defines the threshold for this property.
                if (_sickChildMaxHours.IsEqualToWithinTolerance(value)) return;

                _sickChildMaxHours = value;
                IsChanged = true;
            }
        }

        /// <summary>
        /// Null passes validation. A value must lie between 0.1 and 24 inclusive, so 0 or 25 fails.
        /// </summary>
        [IgnoreNulls]
        [RangeValidator(0.1, RangeBoundaryType.Inclusive, 24d, RangeBoundaryType.Inclusive,
            MessageTemplateResourceType = typeof(WinTid),
            MessageTemplateResourceName = "Validation_FieldValueMustBeBetween")]
        public double? AdvancedWorkHours
        {
            get { return _advancedWorkHours; }
            set
            {
                // Returns early only when both the old and the new value exist and differ by less
                // than Tolerance. Any change involving null, including null to null, sets
                // IsChanged.
                if (_advancedWorkHours.HasValue && value.HasValue && (Math.Abs(_advancedWorkHours.Value - value.Value) < Tolerance)) return;

                _advancedWorkHours = value;
                IsChanged = true;
            }
        }

        private double? _advancedWorkHours;

        public double? SickChildAdjustment
        {
            get { return _sickChildAdjustment; }
            set
            {
                // Same tolerance rule as AdvancedWorkHours, so assigning null over null also sets
                // IsChanged.
                if (_sickChildAdjustment.HasValue && value.HasValue && (Math.Abs(_sickChildAdjustment.Value - value.Value) < Tolerance)) return;
                IsChanged = true;
                _sickChildAdjustment = value;
            }
        }

        private double? _sickChildAdjustment;

        public int? SickChildDays
        {
            // Reads as null whenever the sick-child type is not Calculated, even if a value is
            // stored. Switching the type back to Calculated therefore exposes the old stored
            // number again.
            get { return SickChildCountedInHours != SickChildCountedInHoursEnum.Calculated ? null : _sickChildDays; }
            set
            {
                // Lifted comparison: null against null counts as equal, and null against a number
                // counts as different. The value is assigned in every case.
                if (_sickChildDays != value)
                    IsChanged = true;
                _sickChildDays = value;
            }
        }

        public double SickChildTotal
        {
            get
            {
                // Only the Calculated mode has a total; every other mode returns 0.0 regardless of
                // the stored days or adjustment.
                if(SickChildCountedInHours != SickChildCountedInHoursEnum.Calculated) return  0.0;
                // With a positive AdvancedWorkHours, the days are multiplied by it before the
                // adjustment is added. For example, 10 days at 7.5 hours plus an adjustment of 2
                // gives 10 * 7.5 + 2 = 77. A missing days or adjustment value counts as 0, and a
                // null AdvancedWorkHours fails the comparison.
                if (AdvancedWorkHours != null && AdvancedWorkHours > 0)
                {
                    return SickChildDays.GetValueOrDefault() * AdvancedWorkHours.Value+SickChildAdjustment.GetValueOrDefault();
                }
                // Without advanced work hours, the days are added to the adjustment directly, so
                // 10 days with an adjustment of 2 gives 12.
                return SickChildDays.GetValueOrDefault()+SickChildAdjustment.GetValueOrDefault();
            }
        }


        public bool SoleCustody
        {
            get { return _soleCustody; }
            set
            {
                // IsChanged flips only when the value differs, but the field is assigned
                // regardless.
                if (_soleCustody != value) IsChanged = true;
                _soleCustody = value;
            }
        }

        private int? _sickChildDays;
        private bool _soleCustody;

        /// <summary>RETTTILFERIE: Antall timer/dager alikivoteringstitalla til vanlig å være 200/25/150</summary>
        public double VacationAllowanceCurrent
        {
            get { return _vacationAllowanceCurrent; }
            set
            {
                if (Math.Abs(_vacationAllowanceCurrent - value) < Tolerance) return;
                _vacationAllowanceCurrent = value;
                IsChanged = true;
            }
        }

        /// <summary>RETTTILFERIELAST: Antall timer/dager alikivoteringstitalla til vanlig å være 200/25/150</summary>
        public double VacationAllowanceLastYear
        {
            get { return _vacationAllowanceLastYear; }
            set
            {
                // The field starts at double.MinValue, so assigning any ordinary number counts as
                // a change. Assigning double.MinValue itself gives a difference of 0 and returns
                // early.
                if (Math.Abs(_vacationAllowanceLastYear - value) < Tolerance) return;
                _vacationAllowanceLastYear = value;
                IsChanged = true;
            }
        }

        /// <summary>FERIE: opptjent</summary>
        public double VacationAllowanceOriginal
        {
            get { return _vacationAllowanceOriginal; }
            set
            {
                if (Math.Abs(_vacationAllowanceOriginal - value) < Tolerance) return;
                _vacationAllowanceOriginal = value;
                IsChanged = true;
            }
        }

        /// <summary>Permisjon Uten Lønn Feriedager Total</summary>
        public double VacationDaysWithoutPay
        {
            get { return _vacationDaysWithoutPay; }
            set
            {
                if (Math.Abs(_vacationDaysWithoutPay - value) < Tolerance) return;
                _vacationDaysWithoutPay = value;
                IsChanged = true;
            }
        }

        /// <summary>Permisjon Uten Lønn Feriedager Balanse</summary>
        public double VacationWithoutPayBalance
        {
            get { return _vacationWithoutPayBalance; }
            set
            {
                if (Math.Abs(_vacationWithoutPayBalance - value) < Tolerance) return;
                _vacationWithoutPayBalance = value;
                IsChanged = true;
            }
        }


        /// <summary>FERIEDAGERTIMER: regn feriedagene i timer</summary>
        public bool VacationCountedInDays
        {
            get { return _vacationCountedInDays; }
            set
            {
                if (_vacationCountedInDays == value) return;
                _vacationCountedInDays = value;
                IsChanged = true;
            }
        }

        /// <summary>FERIEDAGER: registrerte feriedager på denne ansatt</summary>
        public double VacationRemaining
        {
            get { return _vacationRemaining; }
            set
            {
                if (Math.Abs(_vacationRemaining - value) < Tolerance) return;
                _vacationRemaining = value;
                IsChanged = true;
            }
        }

        /// <summary>FERIETATT: Feriedager registrert: FERIETATT+FEIERIEOVERFORT=FERIEDAGER</summary>
        public double VacationTaken
        {
            get { return _vacationTaken; }
            set
            {
                if (Math.Abs(_vacationTaken - value) < Tolerance) return;
                _vacationTaken = value;
                IsChanged = true;
            }
        }

        /// <summary>FERIEOVERFORTAR: Feriedager elles </summary>
        [ObjectValidator]
        public int VacationTransferYear
        {
            get { return _vacationTransferYear; }
            set
            {
                if (_vacationTransferYear == value) return;
                _vacationTransferYear = value;
                IsChanged = true;
            }
        }

        /// <summary>LEGEBEVIS: Antall dager sykmelding settes </summary>
        public short SweDaysBeforeDoctorNotice
        {
            get { return _sweDaysBeforeDoctorNotice; }
            set
            {
                if (_sweDaysBeforeDoctorNotice == value) return;
                _sweDaysBeforeDoctorNotice = value;
                IsChanged = true;
            }
        }

        /// <summary>OTDISPONIBLE: Antall time overtid som kan legges inn</summary>
        public int SweOvertimeAvailableHours
        {
            get { return _sweOvertimeAvailableHours; }
            set
            {
                if (_sweOvertimeAvailableHours == value) return;
                _sweOvertimeAvailableHours = value;
                IsChanged = true;
            }
        }

        /// <summary>OTDISPONIBLEGRENSE: Antall time overtid som ansatt gis varsel ved <= </summary>
        public short SweOvertimeHoursLimit
        {
            get { return _sweOvertimeHoursLimit; }
            set
            {
                if (_sweOvertimeHoursLimit == value) return;
                _sweOvertimeHoursLimit = value;
                IsChanged = true;
            }
        }

        /// <summary>
        /// Type of push notification (required for PushNotificationUsers)
        /// </summary>
        public PushNotificationType PushNotificationType
        {
            get { return _pushNotificationType; }
            set
            {
                if (_pushNotificationType == value) return;
                _pushNotificationType = value;
                IsChanged = true;
            }
        }

        /// <summary>ARBDAGERUKE: Antall arbeidsdager i uken anslått til vanlig å være  5 </summary>
        public double SweWorkingDaysPerWeek => _sweWorkingDaysPerWeek;
        private PushNotificationType _pushNotificationType;

        /// <summary>
        /// Both filters are deferred LINQ queries over the live list, so they reflect positions
        /// added or removed after the property is read. Changing the list while one of them is
        /// being enumerated throws.
        /// </summary>
        public IEnumerable<EmployeePositionCargo> PrimaryPositions => _allPositions.Where(x => x.IsPrimaryPosition);

        public IEnumerable<EmployeePositionCargo> SecondaryPositions => _allPositions.Where(x => !x.IsPrimaryPosition);

        /// <summary>All stillinger/permisjoner</summary>
        public List<EmployeePositionCargo> AllPositions => _allPositions;

        /// <summary>
        /// Unlike the filters above, this builds a new list on each call: a snapshot of the ids in
        /// list order.
        /// </summary>
        public List<long> AllPositionIds => AllPositions.Select(x => x.PositionId).ToList();

        public EmployeePositionCargo CurrentPositionInSameChainAsPosition(long positionId)
        {
            // ListChainedPositionsByPositionId throws a ValidationException when the id is not one
            // of this employee's positions. Otherwise the chain is searched for the position at
            // today's date; a position without a CorrelationId forms a chain of its own.
            var positionChain = ListChainedPositionsByPositionId(positionId);
            return positionChain.GetPositionAtDate(DateTime.Today);
        }

        /// <summary>
        /// Sorting by IsPrimaryPosition descending puts primary positions (true) ahead of secondary
        /// ones before GetPositionAtDate picks from the sequence. This member takes today from
        /// TimeProvider.CurrentTime, while its neighbours use DateTime.Today, so a substituted
        /// clock affects only this member and its callers.
        /// </summary>
        public EmployeePositionCargo CurrentPositionInAnyChain => _allPositions.OrderByDescending(x => x.IsPrimaryPosition).GetPositionAtDate(TimeProvider.CurrentTime.Today());

        /// <summary>
        /// Same primary-first ordering, but it returns every position that GetPositionsAtDate
        /// yields for DateTime.Today instead of a single one.
        /// </summary>
        public IEnumerable<EmployeePositionCargo> AllCurrentPositionsInAnyChain => _allPositions.OrderByDescending(x => x.IsPrimaryPosition).GetPositionsAtDate(DateTime.Today);

        public EmployeePositionCargo PositionClosestToToday => _allPositions.GetPositionNearestToDate(DateTime.Today);

        public IEnumerable<EmployeePositionCargo> ListAllPositionsInDateRange(DateTime from, DateTime to)
        {
            // Inclusive overlap test: a position overlaps when it starts on or before 'to' and its
            // sanitized end is on or after 'from'. A position from 1 Jan to 31 Mar is returned for
            // the range 31 Mar to 30 Apr, but not for 1 Apr to 30 Apr. The query is deferred.
            return AllPositions.Where(x => x.StartDate <= to && x.SanitizedEndDate >= from).Select(x => x);
        }

        public EmployeePositionCargo GetClosestPositionToIdActiveToday(long positionId)
        {
            // Falls back in three steps. An unknown id gives the current position in any chain. A
            // known but inactive position is replaced by the current position of its own chain,
            // and if that is null too, the any-chain current position is used. The result can
            // still be null when nothing is active today.
            var position = GetPositionByPositionId(positionId);
            if (position == null)
                return CurrentPositionInAnyChain;

            if (!position.IsActiveOn(TimeProvider.CurrentTime.Today()))
                position = CurrentPositionInSameChainAsPosition(positionId);

            position = position ?? CurrentPositionInAnyChain;
            return position;
        }

        public EmployeePositionCargo GetPositionOnOrAfterDateInChain(DateTime date, string correlationId)
        {
            // A position without a correlation id has no chain, so a null or empty id returns null
            // rather than matching other uncorrelated positions.
            if (string.IsNullOrEmpty(correlationId))
                return null;

            // Keeps the chain members whose sanitized end is on or after the date and takes the
            // one with the earliest start. For a chain of Jan–Mar, Apr–Jun and Jul–open, the date
            // 15 May gives the Apr–Jun position, and a date before January gives the first one.
            return AllPositions.Where(x => x.CorrelationId == correlationId)
                .Where(x => x.SanitizedEndDate >= date) // on or after date
                .OrderBy(x => x.StartDate).FirstOrDefault(); // bring forth the first occurring (or the start)
        }

        public IEnumerable<EmployeePositionCargo> ListChainedPositionsByPositionId(long positionId)
        {
            // An id that does not belong to this employee throws a ValidationException instead of
            // returning null. CurrentPositionInSameChainAsPosition and
            // GetMergedPositionIdsBetweenFirstAndLastEmploymentForApprovePlans inherit that throw.
            var position = GetPositionByPositionId(positionId) ?? throw new ValidationException("Position not found for this employee!");
            if (string.IsNullOrEmpty(position.CorrelationId))
                return new List<EmployeePositionCargo> { position };

            // The result includes the given position itself. It is deferred, so it reflects the
            // list at the time it is enumerated.
            return AllPositions.Where(x => x.CorrelationId == position.CorrelationId);
        }

        /// <summary>
        /// Ids of the positions in the same chain as the given position that start on or before
        /// the date; absence plans are approved across all of them.
        /// </summary>
        public List<long> GetMergedPositionIdsBetweenFirstAndLastEmploymentForApprovePlans(long positionId, DateTime date)
        {
            // Example: for a chain starting 1 Jan, 1 Apr and 1 Jul, the date 15 May yields the ids
            // of the first two positions. The test is inclusive, so a position starting on the
            // date itself is included.
            return ListChainedPositionsByPositionId(positionId).Where(x => x.StartDate <= date).Select(x => x.PositionId).ToList();
        }

        public EmployeePositionCargo GetPositionByPositionId(long positionId)
        {
            // List.Find returns the first match or null, so duplicate position ids would hide
            // every match after the first.
            return _allPositions.Find(x => x.PositionId == positionId);
        }

        public EmployeePositionCargo GetPositionByExternalPositionId(string externalPositionId)
        {
            // Compared with ==, which for strings is an ordinal, case-sensitive comparison. A null
            // argument matches positions whose ExternalPositionId is null.
            return _allPositions.Find(x => x.ExternalPositionId == externalPositionId);
        }

        public bool HasPositionWithId(long positionId)
        {
            var position = GetPositionByPositionId(positionId);
            return position != null;
        }

        /// <summary>
        /// The allowed range depends on the unit. In hours (VacationCountedInDays false) -200 to
        /// 999 is allowed, and in days -50 to 200, so 210 fails in days but passes in hours. The
        /// failure is recorded under the VacationAllowanceCurrent key.
        /// </summary>
        [SelfValidation]
        public void ValidateVacationAllowanceCurrent(ValidationResults results)
        {
            if (!VacationCountedInDays)
            {
                if (VacationAllowanceCurrent < -200 || VacationAllowanceCurrent > 999) results.AddResult(new ValidationResult(WinTid.Validation_AnsattCargo_RettTilFerieMustBeValidRangeTimer, this, "VacationAllowanceCurrent", null, null));
            }
            else
            {
                if (VacationAllowanceCurrent < -50 || VacationAllowanceCurrent > 200) results.AddResult(new ValidationResult(WinTid.Validation_AnsattCargo_RettTilFerieMustBeValidRangeDager, this, "VacationAllowanceCurrent", null, null));
            }
        }

        [SelfValidation]
        public void ValidateVacationAllowanceOriginal(ValidationResults results)
        {
            if (!VacationCountedInDays)
            {
                // Earned vacation may not be negative: 0 to 999 is allowed in hours and 0 to 200
                // in days.
                if (VacationAllowanceOriginal < 0 || VacationAllowanceOriginal > 999) results.AddResult(new ValidationResult(WinTid.Validation_AnsattCargo_OpptjentFerieMustBeValidRangeTimer, this, "VacationAllowanceOriginal", null, null));
            }
            else
            {
                if (VacationAllowanceOriginal < 0 || VacationAllowanceOriginal > 200) results.AddResult(new ValidationResult(WinTid.Validation_AnsattCargo_OpptjentFerieMustBeValidRangeDager, this, "VacationAllowanceOriginal", null, null));
            }
        }

        [SelfValidation]
        public void ValidateVacationDaysWithoutPay(ValidationResults results)
        {
            if (!VacationCountedInDays)
            {
                // Same ranges and the same message resources as ValidateVacationAllowanceOriginal,
                // reported under the VacationDaysWithoutPay key.
                if (VacationDaysWithoutPay < 0 || VacationDaysWithoutPay > 999) results.AddResult(new ValidationResult(WinTid.Validation_AnsattCargo_OpptjentFerieMustBeValidRangeTimer, this, "VacationDaysWithoutPay", null, null));
            }
            else
            {
                if (VacationDaysWithoutPay < 0 || VacationDaysWithoutPay > 200) results.AddResult(new ValidationResult(WinTid.Validation_AnsattCargo_OpptjentFerieMustBeValidRangeDager, this, "VacationDaysWithoutPay", null, null));
            }
        }

        [SelfValidation]
        public void ValidateMaxChildSickDaysAndHours(ValidationResults results)
        {
            // Only the CountedIndays and CountedInHours modes are checked; any other value,
            // including Calculated, adds no result.
            switch (SickChildCountedInHours)
            {
                    case SickChildCountedInHoursEnum.CountedIndays:
                    {
                        // The unset sentinel counts as 0, so an employee without a configured
                        // limit passes. The allowed range is 0 to 100 days.
                        var days = SickChildMaxDays == int.MinValue ? 0 : SickChildMaxDays;
                        if (days < 0 || days > 100)
                        {
                            var validationResult = new ValidationResult(WinTid.SickChildMaxDaysValidation, this, "SickChildCountedInHours, SickChildMaxDays", null, null);
                            results.AddResult(validationResult);
                        }
                    }
                        break;
                    case SickChildCountedInHoursEnum.CountedInHours:
                    {
                        // Both double.MinValue and int.MinValue are treated as unset and become 0,
                        // and values from 0 to 750 hours pass. The member key names both
                        // properties, so the error relates to the pair.
                        var hours = SickChildMaxHours == double.MinValue || SickChildMaxHours == int.MinValue ? 0 : SickChildMaxHours;
                        if (hours < 0 || hours > 750)
                        {
                            var validationResult = new ValidationResult(WinTid.SickChildMaxHoursValidation, this, "SickChildCountedInHours, SickChildMaxHours", null, null);
                            results.AddResult(validationResult);
                        }
                    }
                        break;
            }
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Copies to a new Employee object
        /// </summary>
        public EmployeeCargo Copy()
        {
            // MemberwiseClone is a shallow copy. Value fields and string references are copied,
            // but _allPositions refers to the same list, so adding or removing positions on the
            // copy also changes the original. IsNew and IsChanged are copied as they are.
            return (EmployeeCargo)MemberwiseClone();
        }

        /// <summary>
        /// For setting default password when new employee is saved
        /// </summary>
        public void SetDefaultPassword(string defaultPassword)
        {
            // Writes the field directly, which skips the equality check and leaves IsChanged
            // unchanged.
            _password = defaultPassword;
        }

        public static EmployeeCargo FromAnsattAndAnsattDataCargo(AnsattCargo ansatt, AnsattDataCargo ansattData)
        {
            // A null AnsattDataCargo is replaced by a fresh instance, so that type's default
            // values feed the self-declared and sick-child fields.
            ansattData = ansattData ?? new AnsattDataCargo();
            // An existing AnsattCargo goes through the full constructor, while a new one goes
            // through the parameterless constructor and the setters, so that result stays new,
            // changed and has EmployeeId -1. Neither branch passes positions, so the result starts
            // with an empty position list. Several values pass through (short) casts, and
            // AdvancedWorkHours keeps only positive values, so 0 or null becomes null.
            var employee = !ansatt.IsNew
                ? new EmployeeCargo(
                    employeeId: ansatt.EmployeeId,
                    externalEmployeeId: ansatt.ExternalEmployeeId,
                    email: ansatt.EpostAdresse,
                    phone: ansatt.Phone,
                    firstName: ansatt.Fornavn,
                    lastName: ansatt.EtterNavn,
                    gender: ansatt.Kjonn,
                    initials: ansatt.Signatur,
                    birthDate: ansatt.FodselDato,
                    socialSecurityNumber: ansatt.Personnummer,
                    startDate: ansatt.AnsattFraDato,
                    endDate: ansatt.AnsattTilDato,
                    lastChangeDate: ansatt.SistEndret,
                    lastChangedBy: ansatt.SistEndretAv,
                    username: ansatt.LoggInnBrukernavn,
                    password: ansatt.LoggInnPassord,
                    maxSelfDeclaredLeave: (short)ansattData.RettTilAntallEgenmeldinger,
                    selfDeclaredPeriod: (short)ansattData.MaksDageriEgenmelding,
                    selfDeclaredRule: (short)ansattData.RegelForFravaersjekk,
                    selfDeclaredRuleFromDate: ansattData.RegelGjelderFraDato,
                    selfDeclaredSickleaveLock: ansattData.EgenmeldingSperretTilDato,
                    sickChildCountedInHours: (SickChildCountedInHoursEnum)ansattData.SyktBarnType,
                    sickChildMaxDays: (short)ansattData.RettTilDagerMedSyktBarn,
                    sickChildMaxHours: (int)ansattData.SyktBarnMaksTimer,
                    vacationAllowanceCurrent: ansatt.FerieRettTil,
                    vacationAllowanceLastYear: ansatt.RettTilFerieIFjor,
                    vacationAllowanceOriginal: ansatt.Ferieopprinelig,
                    vacationDaysWithoutPay: ansatt.VacationDaysWithoutPay,
                    vacationWithoutPayBalance: ansatt.VacationWithoutPayBalance,
                    vacationCountedInDays: Convert.ToBoolean(ansatt.FeriedagerTimer),
                    vacationRemaining: ansatt.Feriedager,
                    vacationTaken: ansatt.FerieTatt,
                    vacationTransferYear: ansatt.FerieOverfoertAar,
                    sweDaysBeforeDoctorNotice: (short)ansatt.LegeBevis,
                    sweOvertimeAvailableHours: ansatt.OtDisponibleTimer,
                    sweOvertimeHoursLimit: (short)ansatt.OtDisponibelGrense,
                    sweWorkingDaysPerWeek: ansatt.ArbeidsdagerPrUke,
                    advancedWorkHours: ansattData.AdvancedWorkHours > 0 ? ansattData.AdvancedWorkHours : null,
                    sickChildAdjustment: ansattData.SickChildAdjustment,
                    sickChildDays: ansattData.SickChildDays,
                    pushNotificationType : PushNotificationType.None,
                    soleCustody : ansattData.SoleCustody
                )
                {
                    // Set after the constructor has cleared the flag, so an existing employee
                    // counts as changed when either source object reports a change.
                    IsChanged = ansatt.IsChanged || ansattData.IsChanged
                }
                : new EmployeeCargo
                {
                    StartDate = ansatt.AnsattFraDato,
                    ExternalEmployeeId = ansatt.ExternalEmployeeId,
                    BirthDate = ansatt.FodselDato,
                    Email = ansatt.EpostAdresse,
                    Phone = ansatt.Phone,
                    EndDate = ansatt.AnsattTilDato,
                    FirstName = ansatt.Fornavn,
                    Gender = ansatt.Kjonn,
                    LastChangeDate = ansatt.SistEndret,
                    LastChangedBy = ansatt.SistEndretAv,
                    LastName = ansatt.EtterNavn,
                    MaxSelfDeclaredLeave = (short)ansattData.RettTilAntallEgenmeldinger,
                    Password = ansatt.LoggInnPassord,
                    SelfDeclaredPeriod = (short)ansattData.MaksDageriEgenmelding,
                    SelfDeclaredRule = (short)ansattData.RegelForFravaersjekk,
                    SelfDeclaredRuleFromDate = ansattData.RegelGjelderFraDato,
                    SelfDeclaredSickLeaveLock = ansattData.EgenmeldingSperretTilDato,
                    SickChildCountedInHours = (SickChildCountedInHoursEnum)ansattData.SyktBarnType,
                    SickChildMaxDays = (short)ansattData.RettTilDagerMedSyktBarn,
                    SickChildMaxHours = (short)ansattData.SyktBarnMaksTimer,
                    SocialSecurityNumber = ansatt.Personnummer,
                    SweDaysBeforeDoctorNotice = (short)ansatt.LegeBevis,
                    SweOvertimeAvailableHours = (short)ansatt.OtDisponibleTimer,
                    SweOvertimeHoursLimit = (short)ansatt.OtDisponibelGrense,
                    Username = ansatt.LoggInnBrukernavn,
                    VacationAllowanceCurrent = ansatt.FerieRettTil,
                    VacationAllowanceLastYear = ansatt.RettTilFerieIFjor,
                    VacationAllowanceOriginal = ansatt.Ferieopprinelig,
                    VacationDaysWithoutPay = ansatt.VacationDaysWithoutPay,
                    VacationCountedInDays = Convert.ToBoolean(ansatt.FeriedagerTimer),
                    VacationRemaining = ansatt.Feriedager,
                    VacationTaken = ansatt.FerieTatt,
                    VacationTransferYear = ansatt.FerieOverfoertAar,
                    AdvancedWorkHours = ansattData.AdvancedWorkHours > 0 ? ansattData.AdvancedWorkHours : null,
                };
            // In the new-employee branch, Initials, VacationWithoutPayBalance,
            // SickChildAdjustment, SickChildDays, SoleCustody and PushNotificationType are not
            // assigned. They keep the values of the parameterless constructor and its field
            // initializers.
            return employee;
        }

        /// <summary>
        /// Copies only employee-level fields from AnsattCargo onto the existing object;
        /// self-declared and sick-child settings, Phone and positions are left as they are. The
        /// instance is modified in place, and the ref parameter is not reassigned.
        /// </summary>
        public static void UpdateEmployeeCargoFromAnsattCargo(ref EmployeeCargo employee, AnsattCargo ansatt)
        {
            // Hvis ansatt og ansattdata` er polulert, flyttes endringene herifra til employee
            if (ansatt.IsNew)
                throw new NotSupportedException("Can't do this on a new Ansatt!");

            // The employee must own a position whose PositionId equals ansatt.AnsattNr. Otherwise
            // a NotSupportedException is thrown before any field is touched, so a failed call
            // leaves the employee unchanged.
            if (employee.GetPositionByPositionId(ansatt.AnsattNr) == null)
            {
                throw new NotSupportedException("Employee with no positions - this should not even be accessible from Dashboard.");
            }

            // Each assignment goes through its property setter. IsChanged therefore becomes true
            // only if some value actually differs, and StartDate loses its time part on the way
            // in.
            employee.ExternalEmployeeId = ansatt.ExternalEmployeeId;
            employee.Email = ansatt.EpostAdresse;
            employee.FirstName = ansatt.Fornavn;
            employee.LastName = ansatt.EtterNavn;
            employee.Gender = ansatt.Kjonn;
            employee.BirthDate = ansatt.FodselDato;
            employee.SocialSecurityNumber = ansatt.Personnummer;
            employee.StartDate = ansatt.AnsattFraDato;
            employee.EndDate = ansatt.AnsattTilDato;
            employee.Initials = ansatt.Signatur;
            employee.LastChangeDate = ansatt.SistEndret;
            employee.LastChangedBy = ansatt.SistEndretAv;
            employee.Username = ansatt.LoggInnBrukernavn;
            employee.Password = ansatt.LoggInnPassord;
            employee.VacationAllowanceLastYear = ansatt.RettTilFerieIFjor;
            employee.VacationAllowanceOriginal = ansatt.Ferieopprinelig;
            employee.VacationAllowanceCurrent = ansatt.FerieRettTil;
            employee.VacationCountedInDays = Convert.ToBoolean(ansatt.FeriedagerTimer);
            employee.VacationRemaining = ansatt.Feriedager;
            employee.VacationTaken = ansatt.FerieTatt;
            employee.VacationTransferYear = ansatt.FerieOverfoertAar;
            employee.SweDaysBeforeDoctorNotice = (short) ansatt.LegeBevis;
            employee.SweOvertimeAvailableHours = ansatt.OtDisponibleTimer;
            employee.SweOvertimeHoursLimit = (short) ansatt.OtDisponibelGrense;
            employee.VacationDaysWithoutPay = ansatt.VacationDaysWithoutPay;
        }
        #endregion
        /// <summary>
        /// Starts from the GetProperties dictionary keyed by AuditLogDataKey. When a StartDate
        /// entry exists, it is replaced with a DateTime1900 built from that value; the cast
        /// requires the entry to hold a DateTime.
        /// </summary>
        public Dictionary<AuditLogDataKey, object> GetAuditData()
        {
            var result = this.GetProperties();
            if (result.ContainsKey(AuditLogDataKey.StartDate))
            {
                result[AuditLogDataKey.StartDate] = new DateTime1900((DateTime)result[AuditLogDataKey.StartDate]);
            }
            return result;
        }

        /// <summary>
        /// Returns a new array on each call. The entries are plain property-name strings, so
        /// renaming one of these properties needs the same change here.
        /// </summary>
        public string[] ListPropertiesExcludedFromAudit()
        {
            return new[] { "Name", "SanitizedStartDate", "SanitizedEndDate", "PrimaryPositions", "SecondaryPositions", "AllPositions", "CurrentPositionInAnyChain" };
        }
    }
}
