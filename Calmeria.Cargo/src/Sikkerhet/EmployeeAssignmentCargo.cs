/*
 * Holds one employee's assignment to one position as a mutable, serializable record that tracks
 * unsaved edits. It also provides a collection of such records keyed by position id, a lighter
 * projection that exposes audit hooks and "open-ended" end dates, and a front-end variant of that
 * projection whose ids are strings. A record is usually built from an employee and a position
 * through FromEmployeeAndPositionCargo, and is turned into or back from the lighter projection
 * with ToMini and FromMini. Across all of these, a date equal to
 * PublicConstants.DATETIME_MINVALUE_FOR_WINTID() is read as "no end date": resignation checks
 * return false and activity checks return true for it. The collection's sort methods rebuild its
 * dictionary, so any sort must be called again after the set of entries changes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Calmeria.Cargo.Ansatt;
using Calmeria.Cargo.Felles;
using Calmeria.Cargo.Resepsjon;
using Calmeria.Cargo.AuditLog;
using SupportLibrary.Helpers;
using SupportLibrary.SupportLib;
namespace Calmeria.Cargo.Sikkerhet {

    /// <summary>
    /// Every setter compares the incoming value with the stored one and raises _isChanged only when
    /// they differ. The constructors write the fields directly, so a freshly constructed instance
    /// starts with IsChanged false no matter what values it was given.
    /// </summary>
    [Serializable]
    public class EmployeeAssignmentCargo {

        /// <summary>
        /// Starts at 0, unlike the other id fields, which start at long.MinValue.
        /// </summary>
        private int _employeeId;
        /// <summary>
        /// long.MinValue is the "not set" marker for the long ids here. Any caller that checks for
        /// it must compare against long.MinValue, not 0.
        /// </summary>
        private long _wageGroupId = long.MinValue;
        private string _salaryId = "";
        private long _externalEmployeeId = long.MinValue;
        /// <summary>
        /// A cargo whose PositionId is still long.MinValue is refused by
        /// EmployeeAssignmentCargoDictionaryList.Add, so a default-constructed instance needs a
        /// PositionId before it can be added.
        /// </summary>
        private long _positionId = long.MinValue;
        private string _description = string.Empty;
        private string _externalPositionId;
        private string _correlationId;
        private bool _readOnly;
        private string _lastName;
        private string _firstName;
        private long _positionsCardNumber;
        private int _department;
        private int _company;
        private string _email;
        private int _projectSetupId;
        private int _defaultJob;
        /// <summary>
        /// Every date field starts at the shared sentinel. IsActiveOn and IsResignedOnDate treat an
        /// end date equal to it as "no end date".
        /// </summary>
        private DateTime _positionStartDate = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
        private DateTime _positionEndDate = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
        /// <summary>
        /// Nullable, but it starts at the sentinel rather than null. It only becomes null if a
        /// caller assigns null through EmployeesBirthday or the second constructor.
        /// </summary>
        private DateTime? _birthDate = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
        private DateTime _employeeStartDate = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
        private DateTime _employeeEndDate = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
        private long _socialSecurityNumber = long.MinValue;
        private bool _isDeleted;

        /// <summary>
        /// The single change flag shared by all setters. Only the IsChanged setter can clear it.
        /// </summary>
        private bool _isChanged;

        /// <summary>
        /// Leaves every field at its initializer value. FromMini builds on this and then fills
        /// values through the setters.
        /// </summary>
        public EmployeeAssignmentCargo() {
        } // EmployeeAssignmentCargo

        /// <summary>
        /// This overload does not take the five pfield values or workPercentage, so those stay null
        /// and 0. birthDate is non-nullable here, which is why FromEmployeeAndPositionCargo
        /// replaces a missing birth date with the sentinel.
        /// </summary>
        public EmployeeAssignmentCargo(string externalPositionId,
            string correlationId,
            int employeeId,
            long wageGroupId,
            string salaryId,
            long externalEmployeeId,
            long positionId,
            string lastName,
            string firstName,
            int department,
            long positionsCardNumber,
            string email,
            int projectSetupId,
            DateTime positionStartDate,
            DateTime positionEndDate,
            DateTime birthDate,
            int company,
            int defaultJob,
            string description,
            long socialSecurityNumber,
            int setupId,
            DateTime employeeStartDate,
            DateTime employeeEndDate,
            string phone,
            double hourlyWage,
            bool isDeleted,
            bool readOnly,
            bool isPrimaryPosition,
            bool assignedToUser = true) {
            // The fields are assigned directly rather than through the properties, so construction
            // never sets _isChanged.
            _isDeleted = isDeleted;
            _employeeId = employeeId;
            _wageGroupId = wageGroupId;
            _salaryId = salaryId;
            _externalEmployeeId = externalEmployeeId;
            _positionId = positionId;
            _lastName = lastName;
            _firstName = firstName;
            _department = department;
            _positionsCardNumber = positionsCardNumber;
            _email = email;
            _projectSetupId = projectSetupId;
            _positionStartDate = positionStartDate;
            _positionEndDate = positionEndDate;
            _birthDate = birthDate;
            _company = company;
            _defaultJob = defaultJob;
            _description = description;
            _socialSecurityNumber = socialSecurityNumber;
            _setupId = setupId;
            _employeeStartDate = employeeStartDate;
            _employeeEndDate = employeeEndDate;
            _phone = phone;
            _hourlyWage = hourlyWage;
            _isPrimaryPosition = isPrimaryPosition;
            _assignedToUser = assignedToUser;
            _externalPositionId = externalPositionId;
            _correlationId = correlationId;
            _readOnly = readOnly;
        }

        /// <summary>
        /// Combines the two sources: the ids, dates, department, company, card number and wage come
        /// from the position, while the names, e-mail, phone, birth date, employee dates and
        /// external id come from the employee. position.SalaryTableId becomes the wage group id.
        /// ReadOnly is always false, and assignedToUser keeps its default of true.
        /// </summary>
        public static EmployeeAssignmentCargo FromEmployeeAndPositionCargo(EmployeeCargo employee, EmployeePositionCargo position) {
            return new EmployeeAssignmentCargo(position.ExternalPositionId,
                    position.CorrelationId,
                    position.EmployeeId,
                    position.SalaryTableId,
                    position.SalaryId,
                    employee.ExternalEmployeeId,
                    position.PositionId,
                    employee.LastName,
                    employee.FirstName,
                    position.DepartmentId,
                    position.CardNumber,
                    employee.Email,
                    position.ProjectSetupId,
                    position.StartDate,
                    position.EndDate,
                    employee.BirthDate ?? PublicConstants.DATETIME_MINVALUE_FOR_WINTID(),
                    position.CompanyId,
                    position.DefaultJobSelection,
                    position.Description,
                    employee.SocialSecurityNumber,
                    position.SetupId,
                    employee.StartDate,
                    employee.EndDate,
                    employee.Phone,
                    position.HourlyWage,
                    position.IsDeleted,
                    false,
                    position.IsPrimaryPosition);
        }

        /// <summary>
        /// This is the full overload. It adds the five pfield strings and workPercentage and
        /// accepts a null birth date. Like the other constructor, it leaves IsChanged false.
        /// </summary>
        public EmployeeAssignmentCargo(string externalPositionId,
            string correlationId,
            int employeeId,
            long wageGroupId,
            string salaryId,
            long externalEmployeeId,
            long positionId,
            string lastName,
            string firstName,
            int department,
            long positionsCardNumber,
            string email,
            int projectSetupId,
            DateTime positionStartDate,
            DateTime positionEndDate,
            DateTime? birthDate,
            int company,
            int defaultJob,
            string description,
            long socialSecurityNumber,
            int setupId,
            DateTime employeeStartDate,
            DateTime employeeEndDate,
            string phone,
            double hourlyWage,
            string pfield1,
            string pfield2,
            string pfield3,
            string pfield4,
            string pfield5,
            bool isDeleted,
            bool readOnly,
            double workPercentage,
            bool isPrimaryPosition,
            bool assignedToUser = true) {
            // Direct field writes again, so the instance starts unchanged even when every argument
            // differs from the defaults.
            _isDeleted = isDeleted;
            _employeeId = employeeId;
            _wageGroupId = wageGroupId;
            _salaryId = salaryId;
            _externalEmployeeId = externalEmployeeId;
            _positionId = positionId;
            _lastName = lastName;
            _firstName = firstName;
            _department = department;
            _positionsCardNumber = positionsCardNumber;
            _email = email;
            _projectSetupId = projectSetupId;
            _positionStartDate = positionStartDate;
            _positionEndDate = positionEndDate;
            _birthDate = birthDate;
            _company = company;
            _defaultJob = defaultJob;
            _description = description;
            _socialSecurityNumber = socialSecurityNumber;
            _setupId = setupId;
            _employeeStartDate = employeeStartDate;
            _employeeEndDate = employeeEndDate;
            _phone = phone;
            _hourlyWage = hourlyWage;
            _pfield1 = pfield1;
            _pfield2 = pfield2;
            _pfield3 = pfield3;
            _pfield4 = pfield4;
            _pfield5 = pfield5;
            _isPrimaryPosition = isPrimaryPosition;
            _assignedToUser = assignedToUser;
            _externalPositionId = externalPositionId;
            _correlationId = correlationId;
            _workPercentage = workPercentage;
            _readOnly = readOnly;
        } // EmployeeAssignmentCargo

        #region --Dataparameters--

        /// <summary>
        /// This is the setter pattern used throughout. When the value is equal, nothing is written
        /// and the flag stays as it was. When it differs, the flag is raised and the value stored.
        /// </summary>
        public int EmployeeId {
            get {
                return _employeeId;
            }
            set {
                if (_employeeId != value) {
                    _isChanged = true;
                    _employeeId = value;
                }
            }
        } // EmployeeId

        public long ExternalEmployeeId {
            get {
                return _externalEmployeeId;
            }
            set {
                if (_externalEmployeeId != value) {
                    _isChanged = true;
                    _externalEmployeeId = value;
                }
            }
        } // ExternalEmployeeId

        /// <summary>
        /// Here the value is written every time, but the flag is raised only when it differs.
        /// Writing the same number again therefore leaves IsChanged untouched.
        /// </summary>
        public long SocialSecurityNumber {
            get {
                return _socialSecurityNumber;
            }
            set {
                if (_socialSecurityNumber != value) {
                    _isChanged = true;
                }
                _socialSecurityNumber = value;
            }
        } // SocialSecurityNumber

        public long PositionId {
            get {
                return _positionId;
            }
            set {
                if (_positionId != value) {
                    _isChanged = true;
                    _positionId = value;
                }
            }
        } // PositionId

        /// <summary>
        /// String == compares the contents by value. Switching between null and "" still counts as
        /// a change and raises the flag.
        /// </summary>
        public string Description {
            get {
                return _description;
            }
            set {
                if (_description == value) {
                    return;
                }

                _description = value;
                _isChanged = true;
            }
        } // Description

        public string Email {
            get {
                return _email;
            }
            set {
                if (_email != value) {
                    _isChanged = true;
                }
                _email = value;
            }
        } // Email

        public string LastName {
            get {
                return _lastName;
            }
            set {
                if (_lastName != value) {
                    _isChanged = true;
                }
                _lastName = value;
            }
        } // LastName

        /// <summary>
        /// This is a plain flag. None of the setters in this class consults it, so edits are still
        /// accepted while it is true.
        /// </summary>
        public bool ReadOnly {
                                            get {
                                                return _readOnly;
                                            }
                                            set {
                                                if (_readOnly != value) {
                                                    _isChanged = true;
                                                }
                                                _readOnly = value;
                                            }
                                        } // ReadOnly

        public string FirstName {
            get {
                return _firstName;
            }
            set {
                if (_firstName != value) {
                    _isChanged = true;
                }
                _firstName = value;
            }
        } // FirstName

        public int Department {
            get {
                return _department;
            }
            set {
                if (_department != value) {
                    _isChanged = true;
                }
                _department = value;
            }
        } // Department

        public int Company {
            get {
                return _company;
            }
            set {
                if (_company != value) {
                    _isChanged = true;
                }
                _company = value;
            }
        } // Company

        public long PositionsCardNumber {
            get {
                return _positionsCardNumber;
            }
            set {
                if (_positionsCardNumber != value) {
                    _isChanged = true;
                }
                _positionsCardNumber = value;
            }
        } // PositionsCardNumber

        public int ProjectSetupId {
            get {
                return _projectSetupId;
            }
            set {
                if (_projectSetupId != value) {
                    _isChanged = true;
                }
                _projectSetupId = value;
            }
        } // ProjectSetupId

        public int DefaultJob {
            get {
                return _defaultJob;
            }
            set {
                if (_defaultJob != value) {
                    _isChanged = true;
                }
                _defaultJob = value;
            }
        } // DefaultJob

        public System.DateTime PositionStartDate {
            get {
                return _positionStartDate;
            }
            set {
                if (_positionStartDate != value) {
                    _isChanged = true;
                }
                _positionStartDate = value;
            }
        } // PositionStartDate

        public DateTime PositionEndDate {
            get {
                return _positionEndDate;
            }
            set {
                if (_positionEndDate != value) {
                    _isChanged = true;
                }
                _positionEndDate = value;
            }
        } // PositionEndDate

        /// <summary>
        /// The getter simply reports the shared flag. The setter is the only way to put it back to
        /// false, for example once the caller has stored the values.
        /// </summary>
        public bool IsChanged {
            get {
                if (_isChanged) {
                    return true;
                }
                return false;
            }
            set {
                _isChanged = value;
            }
        }

        /// <summary>
        /// The lifted != on DateTime? treats null and any date as different, so assigning null over
        /// the sentinel raises the flag.
        /// </summary>
        public DateTime? EmployeesBirthday {
            get {
                return _birthDate;
            }
            set {
                if (_birthDate != value) {
                    _isChanged = true;
                }
                _birthDate = value;
            }
        } // EmployeesBirthday

        public DateTime EmployeeEndDate {
            get {
                return _employeeEndDate;
            }
            set {
                if (_employeeEndDate != value) {
                    _isChanged = true;
                }
                _employeeEndDate = value;
            }
        } // EmployeeEndDate

        public DateTime EmployeeStartDate {
            get {
                return _employeeStartDate;
            }
            set {
                if (_employeeStartDate != value) {
                    _isChanged = true;
                }
                _employeeStartDate = value;
            }
        } // EmployeeStartDate

        #endregion
        #region --Properties--

        /// <summary>
        /// Joins the names as "Last First". A null part concatenates as an empty string, so a
        /// missing first name gives "Last ". ToString and SortByDepartmentLastNameFirstName depend
        /// on this format.
        /// </summary>
        public string LastNameFirstName {
            get {
                return LastName + " " + FirstName;
            }
        } // LastNameFirstName


        public string FirstNameLastName {
            get {
                return FirstName + " " + LastName;
            }
        } // FirstNameLastName

        /// <summary>
        /// FromEmployeeAndPositionCargo fills this from the position's SalaryTableId.
        /// </summary>
        public long WageGroupId {
            get {
                return _wageGroupId;
            }
            set {
                if (_wageGroupId != value) {
                    _isChanged = true;
                    _wageGroupId = value;
                }
            }
        }

        public string SalaryId {
            get {
                return _salaryId;
            }
            set {
                if (_salaryId != value) {
                    _isChanged = true;
                    _salaryId = value;
                }
            }
        }

        private string _phone;
        public string Phone
        {
            get
            {
                return _phone;
            }

            set
            {
                if(_phone != value)
                {
                    _isChanged = true;
                }
                _phone = value;
            }
        }

        /// <summary>
        /// HourlyWage treats differences smaller than this as no change.
        /// </summary>
        private const double Tolerance = 0.001;

        private double _hourlyWage;

        public double HourlyWage {
            get {
                return _hourlyWage;
            }
            set {
                // For example, going from 150.0 to 150.0005 differs by 0.0005, which is below
                // 0.001, so nothing is stored and the flag stays as it was. Going to 150.01
                // differs by 0.01, so the new value is stored and the flag is raised.
                if (Math.Abs(_hourlyWage - value) < Tolerance) {
                    return;
                }
                _hourlyWage = value;
                // This goes through the IsChanged property, which ends up setting the same
                // _isChanged field that the other setters write directly.
                IsChanged = true;
            } // set
        } // HourlyWage

        private int _setupId;

        public int SetupId {
            get {
                return _setupId;
            }

            set {
                if (_setupId == value) {
                    return;
                }
                _setupId = value;
                IsChanged = true;
            }
        }

        /// <summary>
        /// The five pfield values are filled only by the full constructor or by these setters.
        /// FromEmployeeAndPositionCargo, FromMini and ToMini do not carry them.
        /// </summary>
        private string _pfield1;

        public string Pfield1 {
            get {
                return _pfield1;
            }
            set {
                if (_pfield1 != value) {
                    IsChanged = true;
                    _pfield1 = value;
                }
            }
        }

        private string _pfield2;

        public string Pfield2 {
            get {
                return _pfield2;
            }
            set {
                if (_pfield2 != value) {
                    IsChanged = true;
                    _pfield2 = value;
                }
            }
        }

        private string _pfield3;

        public string Pfield3 {
            get {
                return _pfield3;
            }
            set {
                if (_pfield3 != value) {
                    IsChanged = true;
                    _pfield3 = value;
                }
            }
        }

        private string _pfield4;

        public string Pfield4 {
            get {
                return _pfield4;
            }
            set {
                if (_pfield4 != value) {
                    IsChanged = true;
                    _pfield4 = value;
                }
            }
        }

        private string _pfield5;

        public string Pfield5 {
            get {
                return _pfield5;
            }
            set {
                if (_pfield5 != value) {
                    IsChanged = true;
                    _pfield5 = value;
                }
            }
        }

        /// <summary>
        /// Both constructors default this to true, while the parameterless constructor leaves it
        /// false.
        /// </summary>
        private bool _assignedToUser;

        public bool AssignedToUser {
            get {
                return _assignedToUser;
            }

            set {
                if (_assignedToUser != value) {
                    IsChanged = true;
                    _assignedToUser = value;
                }
            }
        }

        private bool _isPrimaryPosition;

        public bool IsPrimaryPosition {
            get {
                return _isPrimaryPosition;
            }
            set {
                if (_isPrimaryPosition != value) {
                    IsChanged = true;
                    _isPrimaryPosition = value;
                }
            }
        }

        public string ExternalPositionId {
            get {
                return _externalPositionId;
            }

            set {
                if (_externalPositionId != value) {
                    IsChanged = true;
                    _externalPositionId = value;
                }
            }
        }

        public string CorrelationId {
            get {
                return _correlationId;
            }

            set {
                if (_correlationId != value) {
                    IsChanged = true;
                    _correlationId = value;
                }
            }
        }

        public bool IsDeleted {
            get {
                return _isDeleted;
            }
            set {
                if (_isDeleted != value) {
                    IsChanged = true;
                    _isDeleted = value;
                }
            }
        }


        /// <summary>
        /// Unlike HourlyWage, this compares doubles exactly, so any difference at all raises the
        /// flag.
        /// </summary>
        private double _workPercentage;
        public double WorkPercentage {
            get {

                return _workPercentage;
            }

            set {

                if (_workPercentage != value) {
                    IsChanged = true;
                    _workPercentage = value;
                }
            }
        }

        /// <summary>
        /// No constructor or conversion in this file fills this. It keeps the enum's default value
        /// until a caller sets EmployeeType.
        /// </summary>
        private DagligAnsattOversiktCargo.AnsattTypeEnum _employeeType;

        public DagligAnsattOversiktCargo.AnsattTypeEnum EmployeeType {
            get {
                return _employeeType;
            }

            set {
                if (_employeeType != value) {
                    IsChanged = true;
                    _employeeType = value;
                }
            }
        }

        /// <summary>
        /// Asks DateTimeHelper for the dates of the interval and returns true as soon as any one of
        /// them passes IsResignedOn. If the helper yields no dates, the result is false.
        /// </summary>
        public bool IsResignedOnAnyDateInInterval(DateTimeInterval dti, bool checkEmployeEndDateToo = false) {
            return DateTimeHelper.ParseDateTimesFromDateTimeInterval(dti).Any(date => IsResignedOn(date, checkEmployeEndDateToo));
        }

        /// <summary>
        /// Checks the position's end date first. Only when checkEmployeeEndDateToo is true does the
        /// employee's end date also count, and either one having passed is then enough.
        /// </summary>
        public bool IsResignedOn(DateTime date, bool checkEmployeeEndDateToo = false) {
            var resignedOnPosition = IsResignedOnDate(PositionEndDate, date);
            if (checkEmployeeEndDateToo) {
                var resignedOnEmployee = IsResignedOnDate(EmployeeEndDate, date);
                // only needed when "the employee" is resigned - not when the position is finished
                return resignedOnPosition || resignedOnEmployee;
            }
            return resignedOnPosition;
        }

        /// <summary>
        /// An end date equal to the sentinel never counts as resigned. Otherwise the end must be
        /// strictly before date, so on the end day itself the result is still false.
        /// </summary>
        private bool IsResignedOnDate(DateTime endDate, DateTime date) {
            return endDate != PublicConstants.DATETIME_MINVALUE_FOR_WINTID() && endDate < date;
        }

        /// <summary>
        /// Only the argument is cut to midnight; the stored start and end dates are compared as
        /// they are, including any time part. The start is inclusive and the end is inclusive, and
        /// a sentinel end date means the position is open.
        /// </summary>
        public bool IsActiveOn(DateTime date) {
            date = date.Date;
            return PositionStartDate <= date && (PositionEndDate == PublicConstants.DATETIME_MINVALUE_FOR_WINTID() || PositionEndDate >= date);
        }

        #endregion
        #region --Methods--

        /// <summary>
        /// Produces "Last First - 17" for a cargo with those names and PositionId 17.
        /// </summary>
        public override string ToString() {
            return string.Format("{0} - {1}", LastNameFirstName, PositionId);
        }

        /// <summary>
        /// The object initializer runs through the setters, so IsChanged comes out true whenever
        /// any copied value differs from the field defaults. Callers that need a clean state must
        /// reset it afterwards. Email, CorrelationId and ReadOnly are not copied from mini.
        /// </summary>
        public static EmployeeAssignmentCargo FromMini(EmployeeAssignmentCargoMini mini) {
            return new EmployeeAssignmentCargo {
                IsDeleted = mini.IsDeleted,
                EmployeeId = mini.EmployeeId,
                ExternalEmployeeId = mini.ExternalEmployeeId,
                PositionId = mini.PositionId,
                LastName = mini.LastName,
                Description = mini.PositionDescription,
                FirstName = mini.FirstName,
                Department = mini.Department,
                PositionStartDate = mini.PositionStartDate,
                PositionEndDate = mini.PositionEndDate,
                EmployeeEndDate = mini.EmployeeEndDate,
                EmployeeStartDate = mini.EmployeeStartDate,
                Company = mini.Firm
            };
        }
        /// <summary>
        /// This copies Email but not CorrelationId or ReadOnly. PositionDescription is taken from
        /// Description, and Firm from Company.
        /// </summary>
        public static EmployeeAssignmentCargoMini ToMini(EmployeeAssignmentCargo cargo) {
            return new EmployeeAssignmentCargoMini {
                PositionDescription = cargo.Description,
                EmployeeId = cargo.EmployeeId,
                ExternalEmployeeId = cargo.ExternalEmployeeId,
                PositionId = cargo.PositionId,
                LastName = cargo.LastName,
                FirstName = cargo.FirstName,
                Department = cargo.Department,
                Firm = cargo.Company,
                PositionStartDate = cargo.PositionStartDate,
                PositionEndDate = cargo.PositionEndDate,
                EmployeeEndDate = cargo.EmployeeEndDate,
                EmployeeStartDate = cargo.EmployeeStartDate,
                Email = cargo.Email,
                IsDeleted = cargo.IsDeleted
            };
        }
        #endregion
    } // EmployeeAssignmentCargo

    /// <summary>
    /// Entries are keyed by PositionId, so each position can appear at most once. The sort methods
    /// rebuild the dictionary so that enumerating Values follows the requested order.
    /// </summary>
    [Serializable]
    public class EmployeeAssignmentCargoDictionaryList : AbstractStatusChangingIdAndCargoDictionary<long, EmployeeAssignmentCargo> {

        /// <summary>
        /// Each entry goes through Add, so the position-id check applies to every one of them. If
        /// Add throws partway through, the entries added before that stay in the list.
        /// </summary>
        public void AddRange(EmployeeAssignmentCargoDictionaryList listToAdd) {
            foreach (EmployeeAssignmentCargo cargo in listToAdd.Values) {
                Add(cargo);
            }
        }

        /// <summary>
        /// long.MinValue means the position id was never set, and such a cargo is rejected before
        /// it can become a dictionary key.
        /// </summary>
        public void Add(EmployeeAssignmentCargo cargo) {
            if (cargo.PositionId == long.MinValue) {
                throw new InvalidOperationException("Adding a position assignment cargo must provide a position id");
            }

            _dictionary.Add(cargo.PositionId, cargo);
        }
        public EmployeeAssignmentCargoDictionaryList() {
        }

        /// <summary>
        /// This path does not check for long.MinValue. ToDictionary throws an ArgumentException if
        /// two cargos share a PositionId.
        /// </summary>
        public EmployeeAssignmentCargoDictionaryList(List<EmployeeAssignmentCargo> list) {
            _dictionary = list.ToDictionary(x => x.PositionId, x => x);
        }


        /// <summary>
        /// Returns the same comma-separated position ids that GetIdListAsCSV builds.
        /// </summary>
        public override string ToString() {
            return GetIdListAsCSV();
        }

        /// <summary>
        /// Comparer for DateTime? puts null birthdays before any date, and cargos still holding the
        /// sentinel date sort by that value.
        /// </summary>
        public void SortByBirthDay() {
            List<EmployeeAssignmentCargo> cargoList =
                _dictionary.Values.OrderBy(x => x.EmployeesBirthday).ToList();

            SetListToDictionary(cargoList);
        }

        /// <summary>
        /// The sorted order is passed on through the order in which entries are inserted into the
        /// new dictionary, which replaces the old one. The keys are the same PositionIds, so no
        /// duplicate can arise here.
        /// </summary>
        private void SetListToDictionary(List<EmployeeAssignmentCargo> cargoList) {
            _dictionary = cargoList.ToDictionary(x => x.PositionId, x => x);
        }

        /// <summary>
        /// Uses the default string comparer, so the names sort in the current culture's order, with
        /// null names first.
        /// </summary>
        public void SortByLastNameFirstName() {
            List<EmployeeAssignmentCargo> cargoList =
                _dictionary.Values.OrderBy(x => x.LastName).ThenBy(x => x.FirstName).ToList();

            SetListToDictionary(cargoList);
        }

        /// <summary>
        /// Orders by the external employee id first, so the positions of the same employee end up
        /// next to each other, ordered by position id.
        /// </summary>
        public void SortByExternalEmployeeIdPositionId() {
            List<EmployeeAssignmentCargo> cargoList =
                _dictionary.Values.OrderBy(x => x.ExternalEmployeeId).ThenBy(x => x.PositionId).ToList();

            SetListToDictionary(cargoList);
        }
        /// <summary>
        /// Orders numerically by department id first, then within each department by the combined
        /// "Last First" string.
        /// </summary>
        public void SortByDepartmentLastNameFirstName() {
            List<EmployeeAssignmentCargo> cargoList =
                _dictionary.Values.OrderBy(x => x.Department).ThenBy(x => x.LastNameFirstName).ToList();

            SetListToDictionary(cargoList);
        }

        /// <summary>
        /// Builds a lookup from department id to name; duplicate ids in departmentList make
        /// ToDictionary throw. A department missing from the lookup gets a null name and sorts
        /// before every named department.
        /// </summary>
        public void SortByDepartmentNameThenLastNameFirstName(IdOgStrengListe departmentList) {
            var departmentMap = departmentList.ToDictionary(x => x.Key, x => x.Value);
            List<EmployeeAssignmentCargo> cargoList =
                _dictionary.Values.OrderBy(x => departmentMap.TryGetValue(x.Department, out string name) ? name : null)
                    .ThenBy(x => x.LastNameFirstName).ToList();

            SetListToDictionary(cargoList);
        }

        /// <summary>
        /// With zero or one entry, the order cannot change, so the method returns at once.
        /// </summary>
        public void SortPersonFirst(long positionId) {
            if (_dictionary.Count < 2) {
                return; // no need for sorting - single assignment
            }

            List<EmployeeAssignmentCargo> cargoList = _dictionary.Values.ToList();
            // If positionId is not among the entries, the current order is left as it is.
            int personIndex = cargoList.FindIndex(x => x.PositionId == positionId);
            if (personIndex == -1) {
                return; // not a personal selection
            }

            EmployeeAssignmentCargo person = cargoList[personIndex];
            // Shifts every entry above the match down by one place. For [A,B,C,D] with the match
            // at C (index 2), the list becomes [C,A,B,D], and the other entries keep their
            // relative order.
            for (int i = personIndex; i >= 1; i--) {
                cargoList[i] = cargoList[i - 1];
            }

            cargoList[0] = person;
            SetListToDictionary(cargoList);
        }

        /// <summary>
        /// This is a direct key lookup that returns null instead of throwing when the position is
        /// absent.
        /// </summary>
        public EmployeeAssignmentCargo GetCargoByPositionId(long positionId) {
            if (_dictionary.TryGetValue(positionId, out var cargo)) {
                return cargo;
            }
            return null;
        }

        /// <summary>
        /// Several positions can share one external employee id. This returns the first one in the
        /// current order, which depends on the last sort, or null if none matches.
        /// </summary>
        public EmployeeAssignmentCargo GetCargoByExternalEmployeeId(long externalEmployeeId) {
            return Values.FirstOrDefault(cargo => cargo.ExternalEmployeeId == externalEmployeeId);
        }

        /// <summary>
        /// Null values are skipped. Each id is followed by a comma, and the last comma is then
        /// removed, so ids 5 and 9 give "5,9".
        /// </summary>
        public string GetIdListAsCSV() {
            var strb = new StringBuilder();
            foreach (KeyValuePair<long, EmployeeAssignmentCargo> kvp in _dictionary) {
                EmployeeAssignmentCargo cargo = kvp.Value;
                if (cargo != null) {
                    strb.Append(cargo.PositionId.ToString());
                    strb.AppendFormat(",");
                }
            }
            // This guard keeps an empty collection, or one holding only nulls, returning ""
            // instead of failing on Remove.
            if (strb.Length > 0) {
                strb.Remove(strb.Length - 1, 1);
            }
            return strb.ToString();
        }
    } // EmployeeAssignmentCargoDictionaryList

    /// <summary>
    /// This is a plain property bag without change tracking. It carries only the names, ids,
    /// company, department, description, dates, e-mail, correlation id and the deleted and
    /// read-only flags.
    /// </summary>
    [Serializable]
    public class EmployeeAssignmentCargoMini : IAuditable, IEquatable<EmployeeAssignmentCargoMini> {
        public EmployeeAssignmentCargoMini() {
        }

        public EmployeeAssignmentCargoMini(
                int employeeId,
                long externalEmployeeId,
                long positionId,
                string lastName,
                string firstName,
                int firm,
                int department,
                string description,
                DateTime positionStartDate,
                DateTime positionEndDate,
                DateTime employeeStartDate,
                DateTime employeeEndDate,
                string email,
                string correlationId,
                bool isDeleted,
                bool readOnly) {
            EmployeeId = employeeId;
            ExternalEmployeeId = externalEmployeeId;
            PositionId = positionId;
            LastName = lastName;
            FirstName = firstName;
            Firm = firm;
            Department = department;
            PositionDescription = description;
            PositionStartDate = positionStartDate;
            PositionEndDate = positionEndDate;
            EmployeeStartDate = employeeStartDate;
            EmployeeEndDate = employeeEndDate;
            Email = email;
            CorrelationId = correlationId;
            IsDeleted = isDeleted;
            ReadOnly = readOnly;
        }

        /// <summary>
        /// Takes the ids, company, department, description, dates and correlation id from the
        /// position, and the names, e-mail, external id and employee dates from the employee.
        /// ReadOnly is always false.
        /// </summary>
        public static EmployeeAssignmentCargoMini FromEmployeeAndPositionCargo(EmployeeCargo employee, EmployeePositionCargo position) {
            return new EmployeeAssignmentCargoMini
                    (position.EmployeeId,
                    employee.ExternalEmployeeId,
                    position.PositionId,
                    employee.LastName,
                    employee.FirstName,
                    position.CompanyId,
                    position.DepartmentId,
                    position.Description,
                    position.StartDate,
                    position.EndDate,
                    employee.StartDate,
                    employee.EndDate,
                    employee.Email,
                    position.CorrelationId,
                    position.IsDeleted,
                    false
                    );
        }

        public bool IsDeleted {
            get; set;
        }
        public int EmployeeId {
            get; set;
        }
        public long ExternalEmployeeId {
            get; set;
        }
        public long PositionId {
            get; set;
        }
        public string Email {
            get; set;
        }
        public string CorrelationId {
            get; set;
        }
        public string LastName {
            get; set;
        }
        public string PositionDescription {
            get; set;
        }
        public string FirstName {
            get; set;
        }
        public int Department {
            get; set;
        }
        public int Firm {
            get; set;
        }
        public bool ReadOnly {
            get; set;
        }
        public DateTime PositionStartDate {
            get; set;
        }
        public DateTime PositionEndDate {
            get; set;
        }
        /// <summary>
        /// when the date is TNOW representing an endless end-time, we say that the position is "has no end-date", and we set it to DateTime.MaxValue
        /// This because clients generally operate on intervals, and an end-time of TNOW represents "today" - causing a datetime overlap from "today" from 00:00 to TNOW
        /// By constructing using 'sanitized', the dates can be reasoned with without knowing of the "TNOW" 'special date'
        /// </summary>
        public DateTime SanitizedPositionEndDate {
            get
            {
                return (PositionEndDate == PublicConstants.DATETIME_MINVALUE_FOR_WINTID())
                    ? DateTime.MaxValue
                    : PositionEndDate;
            }
        }
        public DateTime EmployeeEndDate {
            get; set;
        }
        public DateTime EmployeeStartDate {
            get; set;
        }
        /// <summary>
        /// when the date is TNOW representing an endless end-time, we say that the position is "has no end-date", and we set it to DateTime.MaxValue
        /// This because clients generally operate on intervals, and an end-time of TNOW represents "today" - causing a datetime overlap from "today" from 00:00 to TNOW
        /// By constructing using 'sanitized', the dates can be reasoned with without knowing of the "TNOW" 'special date'
        /// </summary>
        public DateTime SanitizedEmployeeEndDate {
            get
            {
                return (EmployeeEndDate == PublicConstants.DATETIME_MINVALUE_FOR_WINTID())
                    ? DateTime.MaxValue
                    : EmployeeEndDate;
            }
        }
        /// <summary>
        /// Same "Last First" format as EmployeeAssignmentCargo.LastNameFirstName.
        /// </summary>
        public string FullName {
            get {
                return LastName + " " + FirstName;
            }
        }
        /// <summary>
        /// Only the position end date is checked here; IsEmployeeResignedOn checks the employee end
        /// date separately. Both use a strict "end before date" test and ignore the sentinel.
        /// </summary>
        public bool IsResignedOn(DateTime date) {
            return IsResignedOnDate(PositionEndDate, date);
        }

        public bool IsEmployeeResignedOn(DateTime date) {
            return IsResignedOnDate(EmployeeEndDate, date);
        }

        private bool IsResignedOnDate(DateTime endDate, DateTime date) {
            return endDate != PublicConstants.DATETIME_MINVALUE_FOR_WINTID() && endDate < date;
        }

        /// <summary>
        /// Same rule as EmployeeAssignmentCargo.IsActiveOn. The argument is truncated to midnight,
        /// and a sentinel end date means the position is still open.
        /// </summary>
        public bool IsActiveOn(DateTime date) {
            date = date.Date;
            return PositionStartDate <= date && (PositionEndDate == PublicConstants.DATETIME_MINVALUE_FOR_WINTID() || PositionEndDate >= date);
        }

        /// <summary>
        /// Passes the sanitized end, so a sentinel end date becomes DateTime.MaxValue and the
        /// position counts as running for the rest of time when compared with start and end.
        /// </summary>
        public bool IsActiveWithinInterval(DateTime start, DateTime end) {
            return DateTimeHelper.DateIntervalsHaveOverlapInclusive(start, end, PositionStartDate, SanitizedPositionEndDate);
        }

        /// <summary>
        /// Hands the work to the GetProperties extension on this instance. Which of the returned
        /// keys actually get logged depends on how the audit code uses
        /// ListPropertiesExcludedFromAudit.
        /// </summary>
        public Dictionary<AuditLogDataKey, object> GetAuditData() {
            return this.GetProperties();
        }

        /// <summary>
        /// Of this class's own public properties, the ones left off the list are
        /// ExternalEmployeeId, PositionId, ReadOnly and FullName.
        /// </summary>
        public string[] ListPropertiesExcludedFromAudit() {
            return new string[] {
                nameof(IsDeleted),
                nameof(EmployeeId),
                nameof(Email),
                nameof(CorrelationId),
                nameof(PositionDescription),
                nameof(FirstName),
                nameof(LastName),
                nameof(Department),
                nameof(Firm),
                nameof(PositionStartDate),
                nameof(PositionEndDate),
                nameof(SanitizedPositionEndDate),
                nameof(EmployeeEndDate),
                nameof(EmployeeStartDate),
                nameof(SanitizedEmployeeEndDate)
            };
        }

        /// <summary>
        /// Two instances match when both EmployeeId and PositionId match, and all other fields are
        /// ignored. The argument must not be null, since it is dereferenced directly.
        /// </summary>
        public bool Equals(EmployeeAssignmentCargoMini other)
        {
            // for each combination of EmployeeId and PositionId there is at most one EmployeeAssignmentCargoMini in the list
            return EmployeeId == other.EmployeeId && PositionId == other.PositionId;
        }
    } // EmployeeAssignmentCargoMini


    /// <summary>
    /// Replaces the two long ids of the base class with string properties of the same names. Code
    /// holding the object through a base-class reference still sees the long values.
    /// </summary>
    [Serializable]
    public class EmployeeAssignmentCargoMiniFrontEnd : EmployeeAssignmentCargoMini {

        /// <summary>
        /// The getter formats the stored long, so an unset id reads as the text of long.MinValue.
        /// </summary>
        public string PositionId {
            get {
                return base.PositionId.ToString();
            }
            set {
                // Input that does not parse, including null, is ignored and the previous value
                // kept. For example, "42" stores 42, while "abc" changes nothing.
                if (long.TryParse(value, out long positionId)) {
                    base.PositionId = positionId;
                }
            }
        }
        public string ExternalEmployeeId {
            get {
                return base.ExternalEmployeeId.ToString();
            }
            set {
                if (long.TryParse(value, out long externalEmployeeId)) {
                    base.ExternalEmployeeId = externalEmployeeId;
                }
            }
        }
        /// <summary>
        /// Leaves every base property at its default.
        /// </summary>
        public EmployeeAssignmentCargoMiniFrontEnd() { }
    }
}
