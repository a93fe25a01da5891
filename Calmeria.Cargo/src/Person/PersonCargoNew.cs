/*
 * Holds one person that may have an employee side, a user (manager) side or both, each with its
 * own password info and setup lists, and keeps the two sides consistent. Constructors and the
 * Add/Remove methods create, adopt or drop a side. SetPersonType, or the matching promotion in
 * InternalAddBrukerToPerson and InitializeNewUser, then derives a PersonTypeEnum from which sides
 * exist and whether any current position has a setup id. Shared properties such as Password,
 * UserName, Epost, BrukerId and the password flags read the employee side first and write every
 * side that exists, so both stay in step. Self-validation methods check each side and the links
 * between them, and several skip their rule while the password is locked.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.Practices.EnterpriseLibrary.Validation;
using Microsoft.Practices.EnterpriseLibrary.Validation.Validators;
using Calmeria.Cargo.AML;
using Calmeria.Cargo.Ansatt;
using Calmeria.Cargo.Felles;
using Calmeria.Cargo.Sikkerhet;
using Calmeria.Resources;

namespace Calmeria.Cargo.Person
{
    using Validation = Microsoft.Practices.EnterpriseLibrary.Validation.Validation;
    /// <summary>
    /// The Enterprise Library validation block calls every method of this class marked
    /// [SelfValidation] when an instance is validated, and their results are added to the caller's
    /// ValidationResults.
    /// </summary>
    [Serializable]
    [HasSelfValidation]
    public class PersonCargoNew : IPersistable
    {
        private EmployeeCargo _employee;
        private BrukerCargo _bruker;
        private PassordInfoCargo _ansattPassordInfo;
        private PassordInfoCargo _brukerPassordInfo;
        private RelationValueList<int, string, string> _ansattFritekstList;
        private RelationCargoList<EmployeeAMLSetupCargo> _employeeAMLSetupsList;
        private RelationList<string, int> _brukerBrukergruppeList;
        private RelationList<string, long> _brukerKstedList;
        private RelationList<string, int> _userCostCenterSetupList;
        private List<int> _departmentAssignments;
        public List<int> SkillAssignments { get; set; } = new List<int>();
        private List<PositionAssignment> _positionAssignments;
        private List<long> _positionsNotWanted;
        private GeneriskIdOgVerdiListe<string, string> _brukerPfeltOppsettList;

        /// <summary>
        /// Derived from the sides and positions by SetPersonType; InternalAddBrukerToPerson and
        /// InitializeNewUser change it only by promoting employee-only types to their
        /// employee-and-manager counterparts.
        /// </summary>
        private PersonTypeEnum _personType;
        private RelationList<string, long> _brukerCalenderSeriesList;
        private RelationList<string, long> _brukerSchemaSeriesList;
        private RelationList<string, int> _brukerEksportFirmaList;

        public const string DefaultPassword = "CHANGE_ME_DEFAULT_PASSWORD";

        /// <summary>
        /// Creates a new PersonCargo with an Ansatt, a Bruker or both.
        /// </summary>
        public PersonCargoNew(bool isEmployee, bool isManager)
        {
            // At least one side is required, because IsNew and most accessors assume the employee
            // or the user exists.
            if (!isEmployee && !isManager) throw new InvalidOperationException("Person has to be employee or manager or both");

            if(isEmployee)
            {
                // create an ansatt-object
                InitializeNewEmployee();
            }

            if (isManager)
            {
                // create a bruker-object
                InitializeNewUser();
            }

            // Runs after both sides exist, so the type reflects the final combination and
            // overrides any promotion InitializeNewUser made.
            SetPersonType();

        }

        /// <summary>
        /// Creates a new PersonCargo with only an Ansatt.
        /// </summary>
        public PersonCargoNew()
        {
            // create an ansatt-object
            InitializeNewEmployee();

            SetPersonType();
        }

        /// <summary>
        /// Stores the given objects as they are, with no null checks; a null employee or bruker
        /// simply leaves that side absent, and the type is derived only after every field is set.
        /// </summary>
        public PersonCargoNew(EmployeeCargo employee, PassordInfoCargo ansattPassordInfo, RelationValueList<int,string,string> ansattFritekstList, RelationCargoList<EmployeeAMLSetupCargo> employeeAMLSetupsList, BrukerCargo bruker, PassordInfoCargo brukerPassordInfo, RelationList<string, int> brukerBrukergruppeList, RelationList<string, long> brukerKstedList, RelationList<string, int> userCostCenterSetupList, List<int> departmentAssignments, List<PositionAssignment> positionAssignments, List<long> positionsNotWanted, GeneriskIdOgVerdiListe<string, string> brukerPfeltOppsettList, RelationList<string, long> brukerCalenderSeriesList, RelationList<string, long> brukerSchemaSeriesList, RelationList<string, int> brukerEksportFirmaList, RelationCargoList<EmployeeChildrenCargo> employeeChildren, List<int> skillAssignments)
        {
            _employee = employee;
            _ansattFritekstList = ansattFritekstList;
            _employeeAMLSetupsList = employeeAMLSetupsList;
            _ansattPassordInfo = ansattPassordInfo;
            _bruker = bruker;
            _brukerPassordInfo = brukerPassordInfo;
            _brukerBrukergruppeList = brukerBrukergruppeList;
            _brukerKstedList = brukerKstedList;
            _userCostCenterSetupList = userCostCenterSetupList;
            _departmentAssignments = departmentAssignments;
            // Replaces the empty list from the property initializer; passing null leaves
            // SkillAssignments null, and the same holds for EmployeeChildren below.
            this.SkillAssignments = skillAssignments;
            _positionAssignments = positionAssignments;
            _positionsNotWanted = positionsNotWanted;
            _brukerPfeltOppsettList = brukerPfeltOppsettList;
            _brukerCalenderSeriesList = brukerCalenderSeriesList;

            _brukerSchemaSeriesList = brukerSchemaSeriesList;
            _brukerEksportFirmaList = brukerEksportFirmaList;
            EmployeeChildren = employeeChildren;

            SetPersonType();
        }

        /// <summary>
        /// Lighter variant: only the employee, the user, its group list and AccessLevel are set, so
        /// the other user-side collections stay null while SkillAssignments and EmployeeChildren
        /// keep their empty initial lists.
        /// </summary>
        public PersonCargoNew(EmployeeCargo employee, BrukerCargo manager, RelationList<string, int> brukerBrukergruppeList, int? accessLevel)
        {
            _employee = employee;
            _bruker = manager;
            _brukerBrukergruppeList = brukerBrukergruppeList;
            AccessLevel = accessLevel;
            SetPersonType();
        }

        /// <summary>
        /// Without an employee the type is Manager; otherwise a current position whose SetupId is
        /// not int.MinValue grants MinTid access, and having a user adds dashboard access. Example:
        /// employee plus user with positions whose SetupIds are int.MinValue and 5 gives
        /// EmployeeAndManagerWithAccessToDashboardAndMinTid; the same person with no positions
        /// gives EmployeeAndManagerWithAccessToDashboard.
        /// </summary>
        private void SetPersonType()
        {
            if (IsAnsatt)
            {
                if (IsBruker)
                {
                    if (AllCurrentPositionsInAnyChain.Any() == false)
                        _personType = PersonTypeEnum.EmployeeAndManagerWithAccessToDashboard;
                    else
                        _personType = AnyCurrentPositionsInAnyChainHasSetupId ? PersonTypeEnum.EmployeeAndManagerWithAccessToDashboardAndMinTid : PersonTypeEnum.EmployeeAndManagerWithAccessToDashboard;
                }
                else
                {
                    if (AllCurrentPositionsInAnyChain.Any() == false)
                        _personType = PersonTypeEnum.EmployeeWhoUsesOnlyRegisteredTerminal;
                    else
                        _personType = AnyCurrentPositionsInAnyChainHasSetupId ? PersonTypeEnum.EmployeeWithAccessToMinTid : PersonTypeEnum.EmployeeWhoUsesOnlyRegisteredTerminal;
                    
                }
            }
            else
            {
                _personType = PersonTypeEnum.Manager;
            }
        }

        /// <summary>
        /// Forwards the same value to each existing side; what a default password means is left to
        /// EmployeeCargo and BrukerCargo.
        /// </summary>
        public void SetDefaultPassword(string defaultPassword)
        {
            if (IsAnsatt)
                _employee.SetDefaultPassword(defaultPassword);

            if (IsBruker)
                _bruker.SetDefaultPassword(defaultPassword);
        }

        /// <summary>
        /// Attaches a user that was loaded as a separate person, after checking that this person
        /// has an employee side and that the source user is not tied to another employee.
        /// </summary>
        public void AddExistingBruker(PersonCargoNew bruker)
        {
            if (bruker == null)
                throw new ArgumentNullException(nameof(bruker));

            if (_personType == PersonTypeEnum.Manager) throw new NotSupportedException("Can only add a bruker to a person of one of the Ansatt-types.");

            // Only an unsaved user on this person may be replaced; a persisted one must be dropped
            // with RemoveBruker first.
            if (IsBruker && Bruker.IsNew == false) throw new ArgumentException("This person is already associated with a bruker in the DB. Disassociate the current bruker before associating a new one");

            // The RemovedBrukerId exemptions here and below let the user earlier removed from this
            // person be reattached. Example: after RemoveBruker on a saved user "u1",
            // RemovedBrukerId is "u1", so a source whose BrukerId is "u1" passes these checks even
            // if it still looks linked.
            if (bruker._personType != PersonTypeEnum.Manager && bruker.BrukerId != RemovedBrukerId) throw new ArgumentException("bruker must contain a valid Bruker", nameof(bruker));

            // Id-sjekking forutsetter at CargoManageren mapper Navn og epostadresse riktig).
            if (bruker.Bruker.BrukerId?.ToUpper() != Employee.Username?.ToUpper()) throw new ArgumentException("bruker.Bruker.BrukerID and this.Employee.Username must be the same", nameof(bruker));

            // The source must not carry its own employee side.
            if (bruker.IsAnsatt && bruker.BrukerId != RemovedBrukerId) throw new ArgumentException("bruker can not contain an existing Employee. bruker.Bruker must first be disassociated from the existing employee.", nameof(bruker));

            // An EmployeeId of int.MinValue marks a user that is linked to no employee.
            if (bruker.Bruker.EmployeeId != int.MinValue && bruker.BrukerId != RemovedBrukerId) throw new ArgumentException("bruker.Bruker can not already be assosiated with an existing employee. bruker.Bruker must first be disassociated", nameof(bruker));

            InternalAddBrukerToPerson(bruker);
        }

        /// <summary>
        /// Same adoption without any of the checks in AddExistingBruker; the caller must ensure
        /// this person has an employee, since InternalAddBrukerToPerson reads _employee.
        /// </summary>
        public void AddBrukerDefaultValuesToExistingPerson(PersonCargoNew bruker)
        {
            InternalAddBrukerToPerson(bruker);
        }

        /// <summary>
        /// Takes over the source person's user and user-side objects by reference, so later changes
        /// made through either person are seen by both.
        /// </summary>
        private void InternalAddBrukerToPerson(PersonCargoNew bruker)
        {
            _bruker = bruker.Bruker;

            // Dummy1 holds the user password (see Password); an empty one is filled from the
            // employee's password.
            if (string.IsNullOrEmpty(_bruker.Dummy1))
                _bruker.Dummy1 = _employee.Password;

            if (string.IsNullOrEmpty(_employee.Username) == false)
            {
                // Goes through the source's BrukerId setter, which trims the value and also
                // renames the source's password info and group, cost-place and cost-center lists;
                // because those same objects are adopted below, they arrive here carrying the
                // employee's username.
                bruker.BrukerId = _employee.Username;
            }

            // Initialiseringer
            _departmentAssignments = bruker.DepartmentAssignments;
            _brukerBrukergruppeList = bruker.BrukerBrukergruppeList;
            _brukerKstedList = bruker.BrukerKstedList;
            _userCostCenterSetupList = bruker.UserCostCenterSetupList;
            _brukerPassordInfo = bruker.BrukerPassordInfo;
            _positionAssignments = bruker.PositionAssignments;
            _positionsNotWanted = bruker.PositionsNotWanted;
            _brukerPfeltOppsettList = bruker.BrukerPfeltOppsettList;
            _brukerSchemaSeriesList = bruker.BrukerSchemaSeriesList;
            _brukerCalenderSeriesList = bruker.BrukerCalenderSeriesList;
            _brukerEksportFirmaList = bruker.BrukerEksportFirmaList;
            // Links the adopted user to this person's employee number.
            _bruker.EmployeeId = EmployeeId;

            // Same promotion as in InitializeNewUser; types that already include a manager stay as
            // they are.
            switch (_personType)
            {
                case PersonTypeEnum.EmployeeWhoUsesOnlyRegisteredTerminal:
                    _personType = PersonTypeEnum.EmployeeAndManagerWithAccessToDashboard;
                    break;
                case PersonTypeEnum.EmployeeWithAccessToMinTid:
                    _personType = PersonTypeEnum.EmployeeAndManagerWithAccessToDashboardAndMinTid;
                    break;
            }
        }

        /// <summary>
        /// Builds a fresh user side from this person's employee, which must exist.
        /// </summary>
        public void AddNewBruker()
        {
            if (IsBruker)
                throw new NotSupportedException("Can't call AddNewBruker when the Person already has a bruker.");

            InitializeNewUser();

            // Display name is last name, a space, then first name; string.Join turns a null part
            // into an empty string, so LastName "A" with a null FirstName gives "A ".
            _bruker.Navn = string.Join(" ", Employee.LastName, Employee.FirstName);
            _bruker.EmployeeId = Employee.EmployeeId;
            // Assigned on the BrukerCargo directly, not through the BrukerId property, so no
            // trimming happens and only the password info below receives the id.
            _bruker.BrukerId = Employee.Username;

            //brukerPassordInfo initialiseres på nytt her fordi passordInfo-tabellen er knyttet til brukerId på selve brukeren
            _brukerPassordInfo.BrukerId = _bruker.BrukerId;
            // Copies the employee password into Dummy1, which Password uses as the user password.
            _bruker.Dummy1 = Employee.Password;
            _bruker.EpostAdresse = Employee.Email;
        }

        /// <summary>
        /// Replaces any existing employee side with a new empty one and copies login name and email
        /// from the user, so _bruker must be set; _personType stays as it was until
        /// UpdatePersonType recomputes it.
        /// </summary>
        public void AddNewAnsattToBruker()
        {
            InitializeNewEmployee();
            Employee.Username = _bruker.BrukerId;
            Employee.Email = _bruker.EpostAdresse;
        }

        /// <summary>
        /// Drops the whole user side; the employee data and _personType are left unchanged, and
        /// _bruker must be set.
        /// </summary>
        public void RemoveBruker()
        {
            // to get a updated entry in the DB
            if (_bruker.IsNew == false)
            {
                // OriginalBrukerID is kept so that saving can address the stored row and
                // AddExistingBruker can accept the same user back.
                RemovedBrukerId = _bruker.OriginalBrukerID;
            }

            // Every user-side field is cleared together, because IsBruker only looks at _bruker
            // while other members read these objects.
            _bruker = null;
            _brukerPassordInfo = null;
            _departmentAssignments = null;
            _brukerBrukergruppeList = null;
            _brukerKstedList = null;
            _userCostCenterSetupList = null;
            _positionAssignments = null;
            _positionsNotWanted = null;
            _brukerPfeltOppsettList = null;
            _brukerCalenderSeriesList = null;
            _brukerSchemaSeriesList = null;
            _brukerEksportFirmaList = null;

        }

        public long ExternalEmployeeId
        {
            // int.MinValue is the "no employee" value in both getters; the setters need an
            // employee side.
            get { return IsAnsatt ? Employee.ExternalEmployeeId : int.MinValue; }
            set { Employee.ExternalEmployeeId = value; }
        }

        public int EmployeeId
        {
            get { return IsAnsatt ? Employee.EmployeeId : int.MinValue; }
            set { Employee.EmployeeId = value; }
        }

        public string BrukerId
        {
            // Returns an empty string without a user, so the setter's null test is true only for a
            // user whose id is null.
            get { return Bruker == null ? string.Empty : Bruker.BrukerId; }
            set
            {
                // The comparison ignores surrounding whitespace, so setting the same id with extra
                // spaces changes nothing. A null value stays null.
                if (BrukerId == null || BrukerId.Trim() != value?.Trim())
                {
                    // With no user the current id is "", so a value that trims to "" passes
                    // silently while any other value throws. Example: "  " does nothing, "x"
                    // throws.
                    if (IsBruker == false)
                        throw new NotSupportedException("Can only set the BrukerId if the Person has a valid Bruker.");

                    Bruker.BrukerId = value?.Trim();
                    BrukerPassordInfo.BrukerId = value?.Trim();
                    // Only the group, cost-place and cost-center lists take the new id; the other
                    // user lists keep whatever id they had.
                    BrukerBrukergruppeList.ID = Bruker.BrukerId;
                    BrukerKstedList.ID = Bruker.BrukerId;
                    UserCostCenterSetupList.ID = Bruker.BrukerId;

                    // Den ene må følge den andre og det er den nye brukerId derfor naturlig å kopiere over
                    if (IsAnsatt)
                        Employee.Username = value?.Trim();
                }
            }
        }

        /// <summary>
        /// Which sides exist is decided only by these two null checks.
        /// </summary>
        public bool IsAnsatt => Employee != null;
        public bool IsBruker => _bruker != null;

        /// <summary>
        /// Combines the change flags of the employee and its password info with those of the user
        /// and the user lists named below; an employee side needs non-null password info, and a
        /// user side needs each of these lists to be non-null.
        /// </summary>
        public bool IsChanged
        {
            get
            {
                var c = false;

                if (Employee != null)
                {
                    c = Employee.IsChanged ||
                        _ansattPassordInfo.IsChanged;
                }

                if (_bruker != null)
                {
                    c = c || _bruker.IsChanged ||
                        _brukerBrukergruppeList.IsChanged ||
                        _brukerKstedList.IsChanged ||
                        _userCostCenterSetupList.IsChanged ||
                        _brukerPfeltOppsettList.IsChanged ||
                        _brukerCalenderSeriesList.IsChanged ||
                        _brukerSchemaSeriesList.IsChanged ||
                        _brukerEksportFirmaList.IsChanged;
                }
                return c;
            }
        }

        public string Password
        {
            // The employee password wins when both sides exist.
            get {
                if (!IsAnsatt)
                    return Bruker.Dummy1;

                return Employee.Password;
            }
            // Writes to every existing side and skips a side whose value is already equal.
            set
            {
                if (IsBruker && value != Bruker.Dummy1)
                    Bruker.Dummy1 = value;

                if (IsAnsatt && value != Employee.Password)
                    Employee.Password = value;
            }
        }

        /// <summary>
        /// Both histories receive the same value, the employee password when both sides exist, so
        /// Password should hold the new value before this call.
        /// </summary>
        public void AddPasswordToPasswordHistory()
        {
            if (IsBruker)
                BrukerPassordInfo.ByttPassord(Password);
            if (IsAnsatt)
                AnsattPassordInfo.ByttPassord(Password);
        }

        public string PasswordHash { get; set; }

        /// <summary>
        /// The employee username wins when reading. The setter trims, writes the employee and then
        /// goes through BrukerId, which updates the user and its lists and writes the same trimmed
        /// value to the employee again.
        /// </summary>
        public string UserName
        {
            get {
                if (!IsAnsatt)
                    return Bruker.BrukerId;

                return Employee.Username;
            }
            set
            {
                if (IsAnsatt)
                    Employee.Username = value?.Trim();
                if (IsBruker)
                    BrukerId = value?.Trim();
            }
        }

        /// <summary>
        /// Same preference as UserName, but the value is stored without trimming.
        /// </summary>
        public string Epost
        {
            get
            {
                if (!IsAnsatt)
                    return Bruker.EpostAdresse;

                return Employee.Email;
            }
            set
            {
                if (IsAnsatt)
                    Employee.Email = value;
                if (IsBruker)
                    Bruker.EpostAdresse = value;
            }
        }

        /// <summary>
        /// With both sides the employee's flag decides, even when the user part is new.
        /// </summary>
        public bool IsNew
        {
            get {
                if (IsAnsatt)
                    return Employee.IsNew;

                if (!IsBruker)
                    throw new InvalidOperationException("IsNew called on a PersonCargo where both Ansatt and Bruker is null. This should not happen.");

                return _bruker.IsNew;
            }
        }

        /// <summary>
        /// While the password is locked, validators that check this flag skip their rules and
        /// ValidateChildren skips the user password info.
        /// </summary>
        private bool CanUseGeneralValidation => PassordSperret == false;

        public bool PassordSperret
        {
            get
            {
                // With both sides the person is locked if either side is; otherwise only the
                // existing side counts. Example: employee unlocked and user locked gives true.
                var c = IsBruker && IsAnsatt
                    ? AnsattPassordInfo.Sperret || BrukerPassordInfo.Sperret
                    : !IsBruker
                        ? AnsattPassordInfo.Sperret
                        : BrukerPassordInfo.Sperret;

                return c;
            }
            set
            {
                if (IsBruker)
                {
                    BrukerPassordInfo.Sperret = value;
                    // Unlocking also resets the failed attempt count to 0; locking keeps the
                    // current count.
                    if (!value)
                        BrukerPassordInfo.AntallFeilForsok = 0;
                }

                if (IsAnsatt)
                {
                    AnsattPassordInfo.Sperret = value;
                    if (!value)
                        AnsattPassordInfo.AntallFeilForsok = 0;
                }
            }
        }

        public bool PassordMaaByttes
        {
            get
            {
                // Same either-side rule as PassordSperret; the setter writes each existing side
                // without touching the attempt counts.
                var c = IsBruker && IsAnsatt
                    ? AnsattPassordInfo.MaaByttes || BrukerPassordInfo.MaaByttes
                    : !IsBruker
                        ? AnsattPassordInfo.MaaByttes
                        : BrukerPassordInfo.MaaByttes;

                return c;
            }
            set
            {
                if (IsBruker)
                    BrukerPassordInfo.MaaByttes = value;

                if (IsAnsatt)
                    AnsattPassordInfo.MaaByttes = value;
            }
        }

        public int? AccessLevel { get; set; }

        /// <summary>
        /// Kan være null hvis denne personen ikke har et bruker-objekt.
        /// </summary>
        public BrukerCargo Bruker => _bruker;

        public PassordInfoCargo AnsattPassordInfo => _ansattPassordInfo;
        public PassordInfoCargo BrukerPassordInfo => _brukerPassordInfo;
        public RelationList<string, int> BrukerBrukergruppeList => _brukerBrukergruppeList;
        public RelationList<string, long> BrukerKstedList => _brukerKstedList;
        public RelationList<string, int> UserCostCenterSetupList => _userCostCenterSetupList;
        public List<int> DepartmentAssignments => _departmentAssignments;
        public List<PositionAssignment> PositionAssignments => _positionAssignments;
        public List<long> PositionsNotWanted => _positionsNotWanted;
        public GeneriskIdOgVerdiListe<string, string> BrukerPfeltOppsettList => _brukerPfeltOppsettList;
        public RelationList<string, long> BrukerSchemaSeriesList => _brukerSchemaSeriesList;
        public RelationList<string, long> BrukerCalenderSeriesList => _brukerCalenderSeriesList;
        public RelationList<string, int> BrukerEksportFirmaList => _brukerEksportFirmaList;
        /// <summary>
        /// Set by RemoveBruker and compared against the source's BrukerId in AddExistingBruker.
        /// </summary>
        public string RemovedBrukerId { get; set; }

        /// <summary>
        /// Kan være null hvis denne personen ikke har et employee-objekt.
        /// </summary>
        public EmployeeCargo Employee => _employee;

        public RelationValueList<int,string,string> AnsattFritekstList => _ansattFritekstList;
        public RelationCargoList<EmployeeAMLSetupCargo> EmployeeAMLSetupsList => _employeeAMLSetupsList;

        /// <summary>
        /// Both position properties forward to the employee and so need an employee side.
        /// </summary>
        public EmployeePositionCargo CurrentPositionInAnyChain => _employee.CurrentPositionInAnyChain;

        public IEnumerable<EmployeePositionCargo> AllCurrentPositionsInAnyChain => _employee.AllCurrentPositionsInAnyChain;

        public bool DontCheckLinkingInEmail { get; set; }

        /// <summary>
        /// int.MinValue in SetupId means no setup. Example: SetupIds int.MinValue and 3 give true;
        /// no positions give false.
        /// </summary>
        public bool AnyCurrentPositionsInAnyChainHasSetupId => AllCurrentPositionsInAnyChain.Any(x => x.SetupId != int.MinValue);

        /// <summary>
        /// Creates an empty user side marked deletable (KanSlettes) with fresh lists, then promotes
        /// an employee-only type; for Manager the switch is skipped and the type is kept.
        /// </summary>
        private void InitializeNewUser()
        {
            _bruker = new BrukerCargo();
            _bruker.KanSlettes = true;
            _brukerPassordInfo = new PassordInfoCargo();
            _brukerBrukergruppeList = new RelationList<string, int>();
            _brukerKstedList = new RelationList<string, long>();
            _userCostCenterSetupList = new RelationList<string, int>();
            _departmentAssignments = new List<int>();
            _positionAssignments = new List<PositionAssignment>();
            _positionsNotWanted = new List<long>();
            _brukerPfeltOppsettList = new GeneriskIdOgVerdiListe<string, string>();
            _brukerCalenderSeriesList = new RelationList<string, long>();
            _brukerSchemaSeriesList = new RelationList<string, long>();
            _brukerEksportFirmaList = new RelationList<string, int>();

            if (_personType != PersonTypeEnum.Manager)
            {
                switch (_personType)
                {
                    case PersonTypeEnum.EmployeeWhoUsesOnlyRegisteredTerminal:
                        _personType = PersonTypeEnum.EmployeeAndManagerWithAccessToDashboard;
                        break;
                    case PersonTypeEnum.EmployeeWithAccessToMinTid:
                        _personType = PersonTypeEnum.EmployeeAndManagerWithAccessToDashboardAndMinTid;
                        break;
                }
            }
        }

        /// <summary>
        /// Replaces every employee-side object, including EmployeeChildren, with new empty ones;
        /// SkillAssignments is not touched.
        /// </summary>
        private void InitializeNewEmployee()
        {
            _employee = new EmployeeCargo();
            _ansattPassordInfo = new PassordInfoCargo();
            _ansattFritekstList = new RelationValueList<int, string, string>();
            _employeeAMLSetupsList = new RelationCargoList<EmployeeAMLSetupCargo>();
            EmployeeChildren = new RelationCargoList<EmployeeChildrenCargo>();
        }

        public RelationCargoList<EmployeeChildrenCargo> EmployeeChildren { get; set; } = new RelationCargoList<EmployeeChildrenCargo>();

        /// <summary>
        /// Runs the attribute-based validators of each existing side and merges their results into
        /// the same collection.
        /// </summary>
        [SelfValidation]
        public void ValidateChildren(ValidationResults results)
        {
            if (Employee != null)
                results.AddAllResults(Validation.Validate(Employee));

            if (Bruker != null)
            {
                results.AddAllResults(Validation.Validate(Bruker));

                // The user password info is skipped while the password is locked.
                if (CanUseGeneralValidation) results.AddAllResults(Validation.Validate(BrukerPassordInfo));
            }
        }

        [SelfValidation]
        public void ValidateAnsattTildelingsType(ValidationResults results)
        {
            if (_bruker != null)
            {
                // A user with maintenance access other than Nei may not also have AutoAvdTildelt;
                // one result names both fields.
                if (CanUseGeneralValidation && _bruker.Vedlikehold != BrukerCargo.FullAccess.Nei && _bruker.AutoAvdTildelt)
                    results.AddResult(new ValidationResult(WinTid.Validation_InvalidFieldCombination, _bruker, "Vedlikehold, AutoAvdTildelt", null, null));
            }
        }

        /// <summary>
        /// Not marked [SelfValidation], so validating the object does not run it and callers must
        /// invoke it. It stops at the first repeated SetupFromDate and reports one result for the
        /// whole list; DateTime equality is exact, so the same day at two different times is not a
        /// repeat.
        /// </summary>
        public void Validate_Employee_AML_Setups(ValidationResults results)
        {
            var duplicateDates = false;
            var foundAmlDates = new Dictionary<DateTime, int>();
            foreach (var amlSetupCargo in _employeeAMLSetupsList)
            {
                if (foundAmlDates.ContainsKey(amlSetupCargo.SetupFromDate))
                {
                    duplicateDates = true;
                    break;
                }
                foundAmlDates.Add(amlSetupCargo.SetupFromDate, 1);
            }

            if (duplicateDates)
            {
                var vr = new ValidationResult(WinTid.Validation_DuplicateDateNotAllowedInList, _employeeAMLSetupsList, "Employee AML Setups", null, null);
                results.AddResult(vr);
            }
        }

        [SelfValidation]
        public void ValidateProgramSetupList(ValidationResults results)
        {
            if (IsBruker)
            {
                // A user must belong to at least one user group.
                if (CanUseGeneralValidation && _brukerBrukergruppeList.Count == 0)
                    results.AddResult(new ValidationResult(WinTid.Validation_PersonCargo_ProgramSetupMustBeSelected, _brukerBrukergruppeList, "Menu access setup", null, null));
            }
        }

        [SelfValidation]
        public void ValidateApplicationSetup(ValidationResults results)
        {
            if (IsBruker)
            {
                // int.MinValue marks an application setup that has not been chosen.
                if (CanUseGeneralValidation && _bruker.ApplikasjonsOppsettId == int.MinValue)
                    results.AddResult(new ValidationResult(WinTid.Validation_PersonCargo_UserSetupMustBeSelected, _bruker.ApplikasjonsOppsettId, "User manager setup", null, null));
            }
        }

        [SelfValidation]
        public void ValidateAnsattBrukerKobletRiktig(ValidationResults results)
        {
            if (IsBruker && IsAnsatt)
            {
                // Both identity rules must hold for a combined person: the same employee id and
                // the same login name, compared without case.
                if (_bruker.EmployeeId != Employee.EmployeeId)
                {
                    // Det er brukerId som er satt av CargoManager og i Validering må vi bruke Bruker.BrukerID
                    results.AddResult(new ValidationResult(WinTid.Validation_PersonCargo_AnsattAndBrukerAnsattNrMustBeIdentical, this, "Bruker.AnsattNr, Ansatt.EmployeeId", null, null));
                }

                if (_bruker.BrukerId?.ToUpper() != Employee.Username?.ToUpper())
                {
                    // Det er brukerId som er satt av CargoManager og i Validering må vi bruke Bruker.BrukerID
                    results.AddResult(new ValidationResult(WinTid.Validation_PersonCargo_AnsattAndBrukerBrukerNavnMustBeIdentical, this, "Bruker.BrukerId, Ansatt.LoggInnBrukernavn", null, null));
                }
            }

            // A user without an employee side must keep EmployeeId at int.MinValue.
            if (IsBruker && IsAnsatt == false && _bruker.EmployeeId != int.MinValue)
            {
                results.AddResult(new ValidationResult(WinTid.Validation_PersonCargo_BrukerAnsattNrInvalidWithNoAnsatt, _bruker, "AnsattNr", null, null));
            }
        }

        [SelfValidation]
        public void ValidatePersonType(ValidationResults results)
        {
            // Findings are gathered first and reported as nested results under one PersonType
            // result, which is added only when something failed.
            var resultList = new List<ValidationResult>();
            switch(_personType)
            {
                case PersonTypeEnum.EmployeeWithAccessToMinTid:
                case PersonTypeEnum.EmployeeAndManagerWithAccessToDashboardAndMinTid:
                    // The setup-id rule is skipped while the password is locked, but username and
                    // password are always required; these types come from SetPersonType only when
                    // an employee exists.
                    if (AllCurrentPositionsInAnyChain.Any() == false || AnyCurrentPositionsInAnyChainHasSetupId == false)
                    {
                        if(CanUseGeneralValidation)
                            resultList.Add(new ValidationResult(WinTid.Validation_PersonCargo_PersonType_AnsattOppsettIDRequired, this, "PersonType, CurrentPosition.SetupId", null, null));
                    }
                    if (string.IsNullOrEmpty(Employee.Username))
                        resultList.Add(new ValidationResult(WinTid.Validation_PersonCargo_PersonType_AnsattBrukernavnRequired, this, "PersonType, Employee.Username", null, null));
                    if (string.IsNullOrEmpty(Employee.Password))
                        resultList.Add(new ValidationResult(WinTid.Validation_PersonCargo_PersonType_AnsattPassordRequired, this, "PersonType, Employee.Password", null, null));
                    break;
                case PersonTypeEnum.EmployeeAndManagerWithAccessToDashboard:

                    if (string.IsNullOrEmpty(Employee.Username))
                        resultList.Add(new ValidationResult(WinTid.Validation_PersonCargo_PersonType_AnsattBrukernavnRequired, this, "PersonType, Employee.Username", null, null));
                    if (string.IsNullOrEmpty(Employee.Password))
                        resultList.Add(new ValidationResult(WinTid.Validation_PersonCargo_PersonType_AnsattPassordRequired, this, "PersonType, Employee.Password", null, null));
                    break;
                // These types put no extra requirements on the login fields.
                case PersonTypeEnum.EmployeeWhoUsesOnlyRegisteredTerminal:
                case PersonTypeEnum.Manager:
                    // intentionally empty
                    break;
            }


            if (resultList.Count > 0)
                results.AddResult(new ValidationResult(WinTid.Validation_PersonCargo_PersonType, this, "PersonType", null, null, resultList));
        }

        /// <summary>
        /// Public way to recompute the type after positions or sides change, for example after
        /// AddNewAnsattToBruker.
        /// </summary>
        public void UpdatePersonType()
        {
            SetPersonType();
        }
    }
}
