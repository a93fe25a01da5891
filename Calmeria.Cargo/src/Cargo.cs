/*
 * Defines serializable data carriers that move report parameters and report result rows between
 * parts of the program, with no logic beyond defaults, one derived property and change tracking.
 * Each class derived from RapportCargoBase describes a report request: its constructor sets the
 * inherited _rapportType, so a receiver can tell which report the object asks for, and the other
 * properties are filters the caller fills in afterwards. The other classes are result rows,
 * several preloaded with sentinel values such as -1, MinValue or
 * PublicConstants.DATETIME_MINVALUE_FOR_WINTID(), which readers can compare against to detect a
 * field that was never assigned. AttendanceReportResultsCargo alone tracks edits: its setters
 * raise IsChanged, and that flag and IsNew are left for callers to read and reset.
 */
using System;
using System.Collections.Generic;
using SupportLibrary.SupportLib;
using Calmeria.Cargo.Felles;
using Calmeria.Cargo.Grunndata;

namespace Calmeria.Cargo
{
    /// <summary>
    /// Holds a project number and name, seven string values in the properties Mandag through
    /// Sondag, plus FakturaTekst, KategoriNr and a SkjulFerdigProsjekt flag. [Serializable] lets
    /// the runtime serialize the private fields by name, so renaming or retyping a field can break
    /// deserializing data serialized with the old shape.
    /// </summary>
    [Serializable()]
    public class ProsjektTimerUkeCargo
    {

        private string _prosjektNavn;
        private string _mandag;
        private string _tirsdag;
        private string _onsdag;
        private string _torsdag;
        private string _fredag;
        private string _lordag;
        private string _sondag;
        /// <summary>
        /// Backs the ProsjektNr property, so the field and the property have different names;
        /// search for both when tracing the project number.
        /// </summary>
        private Int64 _jobbnr;
        /// <summary>
        /// Backs SkjulFerdigProsjekt and stays false unless the full constructor or the setter
        /// supplies a value.
        /// </summary>
        private Boolean _skjulFerdigeProsjekt;
        private string _fakturaTekst;
        private string _kategoriNr;



        /// <summary>
        /// Leaves every string null, _jobbnr at 0 and the flag false, so callers using this
        /// constructor must set the properties afterwards or cope with nulls.
        /// </summary>
        public ProsjektTimerUkeCargo() { }

        /// <summary>
        /// Copies each argument into its field without checks. jobbnr comes first and prosjektnavn
        /// second, then the seven day strings from Mandag to Sondag; because they are all strings,
        /// swapping two of them still compiles and goes unnoticed.
        /// </summary>
        public ProsjektTimerUkeCargo(Int64 jobbnr, string prosjektnavn, string mandag, string tirsdag, string onsdag, string torsdag, string fredag, string lordag, string sondag, bool skjulFerdigeProsjekt, string fakturaTekst, string kategoriNr)
        {
            _mandag = mandag;
            _tirsdag = tirsdag;
            _onsdag = onsdag;
            _torsdag = torsdag;
            _fredag = fredag;
            _lordag = lordag;
            _sondag = sondag;

            _jobbnr = jobbnr;
            _prosjektNavn = prosjektnavn;
            _skjulFerdigeProsjekt = skjulFerdigeProsjekt;
            _fakturaTekst = fakturaTekst;
            _kategoriNr = kategoriNr;
        }

        /// <summary>
        /// Sets only the number and name; the seven day strings, FakturaTekst and KategoriNr stay
        /// null and SkjulFerdigProsjekt stays false, so code reading a day value from such an
        /// instance must handle null.
        /// </summary>
        public ProsjektTimerUkeCargo(Int64 jobbnr, string prosjektnavn)
        {
            _jobbnr = jobbnr;
            _prosjektNavn = prosjektnavn;

        }

        public bool SkjulFerdigProsjekt
        {
            get { return _skjulFerdigeProsjekt; }
            set { _skjulFerdigeProsjekt = value; }
        }

        public Int64 ProsjektNr
        {
            get { return _jobbnr; }
            set { _jobbnr = value; }
        }

        public string ProsjektNavn
        {
            get { return _prosjektNavn; }
            set { _prosjektNavn = value; }
        }

        /// <summary>
        /// The day values are free-form text; no format is enforced, so turning them into numbers
        /// is left to the code that reads them.
        /// </summary>
        public string Mandag
        {
            get { return _mandag; }
            set { _mandag = value; }
        }

        public string Tirsdag
        {
            get { return _tirsdag; }
            set { _tirsdag = value; }
        }

        public string Onsdag
        {
            get { return _onsdag; }
            set { _onsdag = value; }
        }

        public string Torsdag
        {
            get { return _torsdag; }
            set { _torsdag = value; }
        }

        public string Fredag
        {
            get { return _fredag; }
            set { _fredag = value; }
        }

        public string Lordag
        {
            get { return _lordag; }
            set { _lordag = value; }
        }

        public string Sondag
        {
            get { return _sondag; }
            set { _sondag = value; }
        }

        public string FakturaTekst
        {
            get { return _fakturaTekst; }
            set { _fakturaTekst = value; }
        }

        public string KategoriNr
        {
            get { return _kategoriNr; }
            set { _kategoriNr = value; }
        }

    }



    /// <summary>
    /// Carries one employee's identity, department text, name parts, Email and StartDato. AnsattNr
    /// and ExternalEmployeeId are both Int64, so passing one in place of the other compiles without
    /// complaint.
    /// </summary>
    [Serializable()]
    public class UavleverteUkerCargo
    {
        /// <summary>
        /// With the parameterless constructor these fields keep their defaults: ids 0, strings null
        /// and _startDato equal to DateTime.MinValue.
        /// </summary>
        Int64 _ansattNr;
        Int64 _externalEmployeeId;
        string _avdeling;
        string _ansattFornavn;
        string _ansattEtternavn;
        DateTime _startDato;

        public UavleverteUkerCargo()
        {

        }
        /// <summary>
        /// Parameter order differs from field order: email sits between etternavn and startDato,
        /// and externalEmployeeId comes last; email goes to the Email auto-property rather than to
        /// a declared field.
        /// </summary>
        public UavleverteUkerCargo(Int64 ansattNr, string avdeling, string fornavn, string etternavn, string email, DateTime startDato, Int64 externalEmployeeId)
        {
            _ansattNr = ansattNr;
            _avdeling = avdeling;
            _ansattFornavn = fornavn;
            _ansattEtternavn = etternavn;
            _startDato = startDato;
            _externalEmployeeId = externalEmployeeId;
            Email = email;
        }

        public Int64 AnsattNr
        {
            get { return _ansattNr; }
            set { _ansattNr = value; }
        }
        public Int64 ExternalEmployeeId
        {
            get { return _externalEmployeeId; }
            set { _externalEmployeeId = value; }
        }

        public string Avdeling
        {
            get { return _avdeling; }
            set { _avdeling = value; }
        }

        public string Fornavn
        {
            get { return _ansattFornavn; }
            set { _ansattFornavn = value; }
        }

        public string Etternavn
        {
            get { return _ansattEtternavn; }
            set { _ansattEtternavn = value; }
        }

        /// <summary>
        /// Auto-property, the only member of this class without an explicit field; it stays null
        /// unless set.
        /// </summary>
        public string Email
        {
            get;
            set;
        }

        public DateTime StartDato
        {
            get { return _startDato; }
            set { _startDato = value; }
        }

    }

    /// <summary>
    /// Request parameters for RapportTypeEnum.AbsencePercentReport. DepartmentList,
    /// CalculationSchemaList and UserId start null and SetupId starts at 0, so a consumer gets null
    /// rather than an empty list when the caller sets nothing.
    /// </summary>
    [Serializable()]
    public class AbsencePercentReportCargo : RapportCargoBase
    {
        private RelationCargoList<AvdelingCargo> _departmentList;
        private Int32 _setupId;
        private GeneriskIdOgVerdiListe<Int32, String> _calculationSchemaList;
        /// <summary>
        /// No constructor assigns this, so GroupBy starts at the enum's zero value.
        /// </summary>
        private AbsencePercentReportGroupByEnum _groupBy;
        private String _userId;

        public AbsencePercentReportCargo()
        {
            // No constructor here takes a report type, so each new instance starts as
            // AbsencePercentReport.
            _rapportType = RapportTypeEnum.AbsencePercentReport;
        }

        public RelationCargoList<AvdelingCargo> DepartmentList
        {
            get { return _departmentList; }
            set { _departmentList = value; }
        }

        public Int32 SetupId
        {
            get { return _setupId; }
            set { _setupId = value; }
        }

        public GeneriskIdOgVerdiListe<Int32, String> CalculationSchemaList
        {
            get { return _calculationSchemaList; }
            set { _calculationSchemaList = value; }
        }

        public AbsencePercentReportGroupByEnum GroupBy
        {
            get { return _groupBy; }
            set { _groupBy = value; }
        }

        public String UserId
        {
            get { return _userId; }
            set { _userId = value; }
        }
    }

    /// <summary>
    /// Request parameters for RapportTypeEnum.AbsenceReportDetailed, adding an absence code list
    /// and a category list; both start null.
    /// </summary>
    [Serializable()]
    public class AbsenceReportCargo : RapportCargoBase
    {
        private IdOgStrengListe _absenceCodesList;
        private KategoriListe _absenceCategoryList;

        public AbsenceReportCargo()
        {
            _rapportType = RapportTypeEnum.AbsenceReportDetailed;
        }

        public IdOgStrengListe AbsenceCodesList
        {
            get { return _absenceCodesList; }
            set { _absenceCodesList = value; }
        }

        public KategoriListe AbsenceCategoryList
        {
            get { return _absenceCategoryList; }
            set { _absenceCategoryList = value; }
        }
    }

    /// <summary>
    /// One row of an absence report. Values come in three sets: the ones suffixed Original, the
    /// ones with no suffix, and the ones suffixed All, which have their own FromDateAll and
    /// ToDateAll period. The Summary properties and the CountTotal flags are not set by either
    /// constructor.
    /// </summary>
    [Serializable()]
    public class AbsenceReportResultsCargo
    {
        #region Constructors

        /// <summary>
        /// Leaves the property initializers in force: PositionId -1, DepartmentNo Int64.MinValue,
        /// AbsenceCodeNo Int32.MinValue, strings empty and the four dates at
        /// DATETIME_MINVALUE_FOR_WINTID(); the numeric totals stay 0.
        /// </summary>
        public AbsenceReportResultsCargo() { }

        /// <summary>
        /// Property initializers run before this body, so every default is overwritten by an
        /// argument, and passing null for a string stores null, not String.Empty. Argument order
        /// matters: departmentName comes before departmentNrAlpha, and fromDate and toDate fill
        /// FravaerFraDato and FravaerTilDato.
        /// </summary>
        public AbsenceReportResultsCargo(int employeeId, Int64 positionId, String employeeName, Int64 departmentNo, String departmentName, String departmentNrAlpha,
                                          Int32 absenceCodeNo, String absenceCodeName, DateTime fromDate, DateTime toDate, Double absencePercentage, Double absenceHoursOriginal, Double absenceDaysOriginal, Int32 absenceDaysTotalOriginal,
                                          Double absenceHours, Double absenceDays, Int32 absenceDaysTotal, DateTime fromDateAll, DateTime toDateAll, Double absenceHoursAll, Double absenceDaysAll, Int32 absenceDaysTotalAll, Int64 externalEmployeeId)
        {
            this.EmployeeId = employeeId;
            this.PositionId = positionId;
            this.EmployeeName = employeeName;
            this.DepartmentNo = departmentNo;
            this.DepartmentNrAlpha = departmentNrAlpha;
            this.DepartmentName = departmentName;
            this.AbsenceCodeNo = absenceCodeNo;
            this.AbsenceCodeName = absenceCodeName;
            this.FravaerFraDato = fromDate;
            this.FravaerTilDato = toDate;
            this.AbsencePercentage = absencePercentage;
            this.AbsenceHoursOriginal = absenceHoursOriginal;
            this.AbsenceDaysOriginal = absenceDaysOriginal;
            this.AbsenceDaysTotalOriginal = absenceDaysTotalOriginal;

            this.AbsenceHours = absenceHours;
            this.AbsenceDays = absenceDays;
            this.AbsenceDaysTotal = absenceDaysTotal;

            this.FromDateAll = fromDateAll;
            this.ToDateAll = toDateAll;
            this.AbsenceHoursAll = absenceHoursAll;
            this.AbsenceDaysAll = absenceDaysAll;
            this.AbsenceDaysTotalAll = absenceDaysTotalAll;
            this.ExternalEmployeeId = externalEmployeeId;
        }

        #endregion

        #region Public properties

        /// <summary>
        /// These initializers give sentinels rather than zero: -1 for PositionId and MinValue for
        /// the department and absence code numbers, so a row built with the parameterless
        /// constructor can be told apart from one holding a real 0.
        /// </summary>
        public Int64 PositionId { get; set; } = -1;
        public String EmployeeName { get; set; } = String.Empty;
        public Int64 DepartmentNo { get; set; } = Int64.MinValue;
        public String DepartmentName { get; set; } = String.Empty;
        public String DepartmentNrAlpha { get; set; } = String.Empty;
        public Int32 AbsenceCodeNo { get; set; } = Int32.MinValue;
        public String AbsenceCodeName { get; set; } = String.Empty;
        /// <summary>
        /// The sentinel date comes from a method call rather than a constant; each date initializer
        /// calls it when an instance is created, and FromDateAll and ToDateAll use it as well.
        /// </summary>
        public DateTime FravaerFraDato { get; set; } = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
        public DateTime FravaerTilDato { get; set; } = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();

        /// <summary>
        /// EmployeeId is Int32 while PositionId and ExternalEmployeeId are Int64, and the
        /// constructor takes employeeId as int, so a wider id cannot be passed through it.
        /// </summary>
        public int EmployeeId { get; set; }
        public Double AbsencePercentage { get; set; }
        public Double AbsenceHoursOriginal { get; set; }
        public Double AbsenceHours { get; set; }
        public Double AbsenceDaysOriginal { get; set; }
        public Double AbsenceDays { get; set; }
        public Int32 AbsenceDaysTotalOriginal { get; set; }
        public Int32 AbsenceDaysTotal { get; set; }

        public DateTime FromDateAll { get; set; } = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
        public DateTime ToDateAll { get; set; } = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
        public Double AbsenceHoursAll { get; set; }
        /// <summary>
        /// The Summary properties for the employee, absence and report levels have no constructor
        /// parameter and start at 0; they are filled only by setting them directly.
        /// </summary>
        public Double AbsenceHoursSummaryEmployee { get; set; }
        public Double AbsenceHoursSummaryAbsence { get; set; }
        public Double AbsenceHoursSummaryReport { get; set; }
        public Double AbsenceDaysAll { get; set; }
        public Double AbsenceDaysSummaryEmployee { get; set; }
        public Double AbsenceDaysSummaryAbsence { get; set; }
        public Double AbsenceDaysSummaryReport { get; set; }
        public Int32 AbsenceDaysTotalAll { get; set; }
        public Int32 AbsenceDaysTotalSummaryEmployee { get; set; }
        public Int32 AbsenceDaysTotalSummaryAbsence { get; set; }
        public Int32 AbsenceDaysTotalSummaryReport { get; set; }
        /// <summary>
        /// Both flags default to false and no constructor sets them.
        /// </summary>
        public bool CountTotalAbsenceCodes { get; set; }
        public bool CountTotalEmployee { get; set; }
        public Int64 ExternalEmployeeId { get; set; }
        #endregion

    }



    /// <summary>
    /// A row of absence statistics for an employee or a group, with MuligeDagsverk, four pairs of
    /// FravaerVarighet and ProsentVarighet values, TilSammen, BetaltAvBedrift, ProsentTilSammen and
    /// the IsNewGroup and IsSummaryGroup markers. Nothing here derives the percentages from the
    /// amounts; each value is stored exactly as set, so keeping them consistent is up to the code
    /// that fills the row.
    /// </summary>
    [Serializable()]
    public class AbsenceStatisticsResultsCargo
    {

        #region Private fields

        /// <summary>
        /// Defaults: _employeeNo -1, _gruppeNo Int64.MinValue and the names String.Empty.
        /// _gruppering has no initializer, so it starts null while the other strings start empty.
        /// </summary>
        private Int64 _employeeNo = -1;
        private String _employeeName = String.Empty;
        /// <summary>
        /// Starts at GenderEnum's zero value.
        /// </summary>
        private GenderEnum _kjonn;
        private String _gruppering;
        private Int64 _gruppeNo = Int64.MinValue;
        private String _gruppeName = String.Empty;
        private Int32 _gjsnittligAntallAnsatte;
        private Double _muligeDagsverk;
        private Double _fravaerVarighet1;
        private Double _prosentVarighet1;
        private Double _fravaerVarighet2;
        private Double _prosentVarighet2;
        private Double _fravaerVarighet3;
        private Double _prosentVarighet3;
        private Double _fravaerVarighet4;
        private Double _prosentVarighet4;
        private Double _tilSammen;
        private Double _betaltAvBedrift;
        private Double _prosentTilSammen;
        private bool _isNewGroup;
        private bool _isSummaryGroup;


        #endregion

        #region Constructors

        /// <summary>
        /// The only constructor; every value is assigned through the properties afterwards.
        /// </summary>
        public AbsenceStatisticsResultsCargo()
        {

        }

        #endregion

        #region Public properties

        public Int64 EmployeeNo
        {
            get { return _employeeNo; }
            set { _employeeNo = value; }
        }

        public String EmployeeName
        {
            get { return _employeeName; }
            set { _employeeName = value; }
        }

        public GenderEnum Kjonn
        {
            get { return _kjonn; }
            set { _kjonn = value; }
        }

        public String Gruppering
        {
            get { return _gruppering; }
            set { _gruppering = value; }
        }

        public Int64 GruppeNo
        {
            get { return _gruppeNo; }
            set { _gruppeNo = value; }
        }

        public String GruppeName
        {
            get { return _gruppeName; }
            set { _gruppeName = value; }
        }

        public Int32 GjsnittligAntallAnsatte
        {
            get { return _gjsnittligAntallAnsatte; }
            set { _gjsnittligAntallAnsatte = value; }
        }

        public Double MuligeDagsverk
        {
            get { return _muligeDagsverk; }
            set { _muligeDagsverk = value; }
        }

        public Double FravaerVarighet1
        {
            get { return _fravaerVarighet1; }
            set { _fravaerVarighet1 = value; }
        }

        public Double ProsentVarighet1
        {
            get { return _prosentVarighet1; }
            set { _prosentVarighet1 = value; }
        }

        public Double FravaerVarighet2
        {
            get { return _fravaerVarighet2; }
            set { _fravaerVarighet2 = value; }
        }

        public Double ProsentVarighet2
        {
            get { return _prosentVarighet2; }
            set { _prosentVarighet2 = value; }
        }

        public Double FravaerVarighet3
        {
            get { return _fravaerVarighet3; }
            set { _fravaerVarighet3 = value; }
        }

        public Double ProsentVarighet3
        {
            get { return _prosentVarighet3; }
            set { _prosentVarighet3 = value; }
        }

        public Double FravaerVarighet4
        {
            get { return _fravaerVarighet4; }
            set { _fravaerVarighet4 = value; }
        }

        public Double ProsentVarighet4
        {
            get { return _prosentVarighet4; }
            set { _prosentVarighet4 = value; }
        }

        public Double TilSammen
        {
            get { return _tilSammen; }
            set { _tilSammen = value; }
        }

        public Double BetaltAvBedrift
        {
            get { return _betaltAvBedrift; }
            set { _betaltAvBedrift = value; }
        }

        public Double ProsentTilSammen
        {
            get { return _prosentTilSammen; }
            set { _prosentTilSammen = value; }
        }

        public bool IsNewGroup
        {
            get { return _isNewGroup; }
            set { _isNewGroup = value; }
        }

        public bool IsSummaryGroup
        {
            get { return _isSummaryGroup; }
            set { _isSummaryGroup = value; }
        }

        #endregion


    }



    /// <summary>
    /// Request parameters for RapportTypeEnum.AbsenceStatisticsSSBReport. Year and Quarter are
    /// strings and are neither parsed nor range-checked here. AbsenceCodes and CategoryCodes start
    /// null, not empty, so a consumer that iterates them must check for null.
    /// </summary>
    [Serializable()]
    public class AbsenceStatisticsSSBReportCargo : RapportCargoBase
    {
        /// <summary>
        /// Starts at EgenmeldingsTypeEnum's zero value until set.
        /// </summary>
        private EgenmeldingsTypeEnum _absenceType;
        private string _year;
        private string _quarter;
        private List<int> _absenceCodes;
        private List<int> _categoryCodes;

        public AbsenceStatisticsSSBReportCargo()
        {
            _rapportType = RapportTypeEnum.AbsenceStatisticsSSBReport;
        }

        public EgenmeldingsTypeEnum AbsenceType
        {
            get { return _absenceType; }
            set { _absenceType = value; }
        }

        public string Year
        {
            get { return _year; }
            set { _year = value; }
        }

        public string Quarter
        {
            get { return _quarter; }
            set { _quarter = value; }
        }

        public List<int> AbsenceCodes
        {
            get { return _absenceCodes; }
            set { _absenceCodes = value; }
        }

        public List<int> CategoryCodes
        {
            get { return _categoryCodes; }
            set { _categoryCodes = value; }
        }
    }




    /// <summary>
    /// The parameterless constructor uses RapportTypeEnum.AmlRapport, while the other accepts any
    /// RapportTypeEnum, so the same parameter set can be sent under a different report type.
    /// ReportType is a RapportVisningEnum and is independent of the inherited _rapportType despite
    /// the similar name.
    /// </summary>
    [Serializable()]
    public class AmlRapportCargo : RapportCargoBase
    {
        public AmlRapportCargo()
        {
            _rapportType = RapportTypeEnum.AmlRapport;
        }
        /// <summary>
        /// Stores whatever type the caller passes; nothing checks which value it is.
        /// </summary>
        public AmlRapportCargo(RapportTypeEnum reportType)
        {
            this._rapportType = reportType;
        }
        /// <summary>
        /// OppsettId defaults to 0 and the boolean options to false.
        /// </summary>
        public int OppsettId { get; set; }
        public bool ShowOnlyExceeded { get; set; }
        public bool ShowUserHandledComments { get; set; }
        public RapportVisningEnum ReportType { get; set; }
        public bool ShowDepartmentAndEmployeeOnAllLines { get; set; }
    }

    /// <summary>
    /// Adds no parameters; it only marks the request with
    /// RapportTypeEnum.AnsattProsjektTimerRapport, and everything else comes from RapportCargoBase.
    /// </summary>
    [Serializable()]
    public class AnsattProsjektTimerRapportCargo : RapportCargoBase
    {
        public AnsattProsjektTimerRapportCargo()
        {
            _rapportType = RapportTypeEnum.AnsattProsjektTimerRapport;
        }
    }


    /// <summary>
    /// Request parameters for RapportTypeEnum.AttendanceReport with one extra option,
    /// DisplayHours60.
    /// </summary>
    [Serializable()]
    public class AttendanceReportCargo : RapportCargoBase
    {
        private Boolean _displayHours60;

        public AttendanceReportCargo()
        {
            _rapportType = RapportTypeEnum.AttendanceReport;
            // Matches the bool default; DisplayHours60 is off unless a caller sets it.
            _displayHours60 = false;
        }

        public Boolean DisplayHours60
        {
            get { return _displayHours60; }
            set { _displayHours60 = value; }
        }
    }

    /// <summary>
    /// One attendance report line; the IsWeekSummary, IsEmployeeHeader and IsEmployeeSummary flags
    /// tell which kind of line it is. It implements IPersistable and keeps two state flags: IsNew,
    /// true from creation, and IsChanged, raised by a setter only when the new value differs from
    /// the stored one.
    /// </summary>
    [Serializable()]
    public class AttendanceReportResultsCargo : Calmeria.Cargo.Felles.IPersistable
    {
        #region Fields

        /// <summary>
        /// _lonnsNummer is the only field whose property setter never touches _isChanged.
        /// </summary>
        private String _lonnsNummer;
        /// <summary>
        /// The -1 defaults for both ids hold only with the parameterless constructor; the full
        /// constructor overwrites them.
        /// </summary>
        private Int64 _positionId = -1;
        private Int64 _externalEmployeeId = -1;
        private String _employeeName;
        private Int32 _departmentNo;
        private Int64 _personNo;
        private Double _ansattFerieTatt;
        private Double _ansattFerieRettTil;
        private Int32 _ansattFerieDagerTimer;
        private Double _ansattFerieRettTilIfjor;
        private String _departmentName;
        private DateTime _calendarDate;
        private String _calendarDateName;
        private Int32 _ferieOverfortAar;
        private Int32 _weekNo;
        private Int64 _overtimeCode;
        private Int32 _ansattDatoMskjema;
        private DateTime _schemaHours;
        private Boolean _isWeekSummary;
        private Boolean _isEmployeeHeader;
        private Boolean _isEmployeeSummary;
        private Boolean _isChanged;
        /// <summary>
        /// Neither constructor and no setter other than IsNew changes _isNew, so every instance
        /// counts as new until a caller sets IsNew to false.
        /// </summary>
        private Boolean _isNew = true;


        #endregion

        #region Constructors

        /// <summary>
        /// Leaves _isChanged false and _isNew true. Later assignments raise _isChanged only when
        /// they differ from these defaults: PositionId = -1 leaves the flag false, while PositionId
        /// = 5 sets it.
        /// </summary>
        public AttendanceReportResultsCargo()
        {
        }

        /// <summary>
        /// Writes straight to the fields and bypasses the setters, so loading a row through this
        /// constructor does not mark it changed; the explicit _isChanged = false restates that. The
        /// three row-kind flags are not parameters and stay false, and the mSkjema argument is
        /// stored in _ansattDatoMskjema.
        /// </summary>
        public AttendanceReportResultsCargo(String lonnsNummer, Int64 positionId, Int64 externalEmployeeId, String employeeName, Int32 departmentNo, Int64 personNo, Double ansattFerieTatt, Double ansattFerieRettTil,
                                            Int32 ansattFerieDagerTimer, Double ansattFerieRettTilIfjor, Int32 ferieOverfortAar, String departmentName, DateTime calendarDate, String calendarDateName, Int32 weekNo, Int64 overtimeCode, Int32 mSkjema, DateTime schemaHours)
        {
            _lonnsNummer = lonnsNummer;
            _positionId = positionId;
            _externalEmployeeId = externalEmployeeId;
            _employeeName = employeeName;
            _departmentNo = departmentNo;
            _personNo = personNo;
            _ansattFerieTatt = ansattFerieTatt;
            _ansattFerieRettTil = ansattFerieRettTil;
            _ansattFerieDagerTimer = ansattFerieDagerTimer;
            _ansattFerieRettTilIfjor = ansattFerieRettTilIfjor;
            _ferieOverfortAar = ferieOverfortAar;
            _departmentName = departmentName;
            _calendarDate = calendarDate;
            _calendarDateName = calendarDateName;
            _weekNo = weekNo;
            _overtimeCode = overtimeCode;
            _ansattDatoMskjema = mSkjema;
            _schemaHours = schemaHours;
            _isChanged = false;
        }

        #endregion

        #region Public properties

        public String LonnsNummer
        {
            get
            {
                return _lonnsNummer;
            }
            set
            {
                _lonnsNummer = value;
            }
        }
        /// <summary>
        /// Check if changed, avoid settingto value again and change flag
        /// </summary>
        public Int64 PositionId
        {
            get
            {
                return _positionId;
            }
            set
            {
                // Compares before assigning, so setting the same value again leaves _isChanged as
                // it was; the same pattern repeats in every setter below.
                if (value != _positionId)
                {
                    _positionId = value;
                    _isChanged = true;
                }
            }
        }

        /// <summary>
        /// Check if changed, avoid settingto value again and change flag
        /// </summary>
        public Int64 ExternalEmployeeId
        {
            get
            {
                return _externalEmployeeId;
            }
            set
            {
                if (value != _externalEmployeeId)
                {
                    _externalEmployeeId = value;
                    _isChanged = true;
                }
            }
        }

        /// <summary>
        /// Check if changed, avoid settingto value again and change flag
        /// </summary>
        public String EmployeeName
        {
            get
            {
                return _employeeName;
            }
            set
            {
                // String != compares contents, so an equal string held in a different instance
                // does not flag a change, while null and String.Empty count as different.
                if (value != _employeeName)
                {
                    _employeeName = value;
                    _isChanged = true;
                }
            }
        }

        /// <summary>
        /// Check if changed, avoid settingto value again and change flag
        /// </summary>
        public Int32 DepartmentNo
        {
            get
            {
                return _departmentNo;
            }
            set
            {
                if (value != _departmentNo)
                {
                    _departmentNo = value;
                    _isChanged = true;
                }
            }
        }

        /// <summary>
        /// Check if changed, avoid settingto value again and change flag
        /// </summary>
        public Int64 PersonNo
        {
            get
            {
                return _personNo;
            }
            set
            {
                if (value != _personNo)
                {
                    _personNo = value;
                    _isChanged = true;
                }
            }
        }

        /// <summary>
        /// Check if changed, avoid settingto value again and change flag
        /// </summary>
        public Double AnsattFerieTatt
        {
            get
            {
                return _ansattFerieTatt;
            }
            set
            {
                // For Double, != is true whenever either side is NaN, so assigning NaN raises
                // _isChanged every time, even when the field already holds NaN.
                if (value != _ansattFerieTatt)
                {
                    _ansattFerieTatt = value;
                    _isChanged = true;
                }
            }
        }

        /// <summary>
        /// Check if changed, avoid settingto value again and change flag
        /// </summary>
        public Double AnsattFerieRettTil
        {
            get
            {
                return _ansattFerieRettTil;
            }
            set
            {
                if (value != _ansattFerieRettTil)
                {
                    _ansattFerieRettTil = value;
                    _isChanged = true;
                }
            }
        }

        /// <summary>
        /// Check if changed, avoid settingto value again and change flag
        /// </summary>
        public Int32 AnsattFerieDagerTimer
        {
            get
            {
                return _ansattFerieDagerTimer;
            }
            set
            {
                if (value != _ansattFerieDagerTimer)
                {
                    _ansattFerieDagerTimer = value;
                    _isChanged = true;
                }
            }
        }

        /// <summary>
        /// Check if changed, avoid settingto value again and change flag
        /// </summary>
        public Double AnsattFerieRettTilIfjor
        {
            get
            {
                return _ansattFerieRettTilIfjor;
            }
            set
            {
                if (value != _ansattFerieRettTilIfjor)
                {
                    _ansattFerieRettTilIfjor = value;
                    _isChanged = true;
                }
            }
        }

        /// <summary>
        /// Check if changed, avoid settingto value again and change flag
        /// </summary>
        public Int32 FerieOverfortAar
        {
            get
            {
                return _ferieOverfortAar;
            }
            set
            {
                if (value != _ferieOverfortAar)
                {
                    _ferieOverfortAar = value;
                    _isChanged = true;
                }
            }
        }

        /// <summary>
        /// Check if changed, avoid settingto value again and change flag
        /// </summary>
        public String DepartmentName
        {
            get
            {
                return _departmentName;
            }
            set
            {
                if (value != _departmentName)
                {
                    _departmentName = value;
                    _isChanged = true;
                }
            }
        }

        /// <summary>
        /// Check if changed, avoid settingto value again and change flag
        /// </summary>
        public Int32 AnsattDatoMskjema
        {
            get
            {
                return _ansattDatoMskjema;
            }
            set
            {
                if (value != _ansattDatoMskjema)
                {
                    _ansattDatoMskjema = value;
                    _isChanged = true;
                }
            }
        }

        /// <summary>
        /// Check if changed, avoid settingto value again and change flag
        /// </summary>
        public DateTime SchemaHours
        {
            get
            {
                return _schemaHours;
            }
            set
            {
                // DateTime equality compares ticks only, so a value that differs only in
                // DateTimeKind is treated as unchanged and does not raise the flag.
                if (value != _schemaHours)
                {
                    _schemaHours = value;
                    _isChanged = true;
                }
            }
        }

        /// <summary>
        /// Check if changed, avoid settingto value again and change flag
        /// </summary>
        public DateTime CalendarDate
        {
            get
            {
                return _calendarDate;
            }
            set
            {
                if (value != _calendarDate)
                {
                    _calendarDate = value;
                    _isChanged = true;
                }
            }
        }

        /// <summary>
        /// Check if changed, avoid settingto value again and change flag
        /// </summary>
        public String CalendarDateName
        {
            get
            {
                return _calendarDateName;
            }
            set
            {
                if (value != _calendarDateName)
                {
                    _calendarDateName = value;
                    _isChanged = true;
                }
            }
        }

        /// <summary>
        /// Check if changed, avoid settingto value again and change flag
        /// </summary>
        public Int32 WeekNo
        {
            get
            {
                return _weekNo;
            }
            set
            {
                if (value != _weekNo)
                {
                    _weekNo = value;
                    _isChanged = true;
                }
            }
        }

        /// <summary>
        /// Check if changed, avoid settingto value again and change flag
        /// </summary>
        public Int64 OvertimeCode
        {
            get
            {
                return _overtimeCode;
            }
            set
            {
                if (value != _overtimeCode)
                {
                    _overtimeCode = value;
                    _isChanged = true;
                }
            }
        }

        /// <summary>
        /// Check if changed, avoid settingto value again and change flag
        /// </summary>
        public Boolean IsWeekSummary
        {
            get
            {
                return _isWeekSummary;
            }

            set
            {
                // The row-kind flags are tracked like data, so turning a line into a week summary
                // also marks it changed.
                if (value != _isWeekSummary)
                {
                    _isWeekSummary = value;
                    _isChanged = true;
                }
            }
        }

        /// <summary>
        /// Check if changed, avoid settingto value again and change flag
        /// </summary>
        public Boolean IsEmployeeHeader
        {
            get
            {
                return _isEmployeeHeader;
            }
            set
            {
                if (value != _isEmployeeHeader)
                {
                    _isEmployeeHeader = value;
                    _isChanged = true;
                }
            }
        }

        /// <summary>
        /// Check if changed, avoid settingto value again and change flag
        /// </summary>
        public Boolean IsEmployeeSummary
        {
            get
            {
                return _isEmployeeSummary;
            }
            set
            {
                if (value != _isEmployeeSummary)
                {
                    _isEmployeeSummary = value;
                    _isChanged = true;
                }
            }
        }

        public bool IsChanged
        {
            // Returns the flag as it stands; this setter is the only way to bring it back to false
            // once a property setter has raised it.
            get { if (_isChanged) return true; else return false; }
            set { _isChanged = value; }
        }

        public bool IsNew
        {
            // Same shape as IsChanged; this setter is the only code that can clear _isNew.
            get { if (_isNew) return true; else return false; }
            set { _isNew = value; }
        }
        #endregion


    }



    /// <summary>
    /// Adds no parameters; it only marks the request with
    /// RapportTypeEnum.EmployeeInformationReport.
    /// </summary>
    [Serializable()]
    public class EmployeeInfoReportCargo : RapportCargoBase
    {
        public EmployeeInfoReportCargo()
        {
            _rapportType = RapportTypeEnum.EmployeeInformationReport;
        }
    }

    /// <summary>
    /// A per-week totals row holding WeekNumber and the absence, attendance and planned-hours
    /// totals, all 0 until set; nothing here checks that the totals agree with one another.
    /// </summary>
    [Serializable()]
    public class EmployeesWorkloadReportCargo
    {
        #region Constructors

        public EmployeesWorkloadReportCargo()
        {

        }

        #endregion

        #region Public properties

        public int WeekNumber { get; set; }
        public double AbsenceTotal { get; set; }
        public double AttendanceTotal { get; set; }
        public double PlannedHoursTotal { get; set; }

        #endregion

    }

    /// <summary>
    /// Pairs a SkjemaNr and an AnsattNr with two DateTime values, SkjemaArbLengde and Dato.
    /// </summary>
    [Serializable()]
    public class EmployeeWorkHourCargo
    {
        /// <summary>
        /// Sentinel defaults for the parameterless constructor: SkjemaNr Int32.MinValue and
        /// AnsattNr -1.
        /// </summary>
        Int32 _skjemaNr = Int32.MinValue;
        Int64 _ansattNr = -1;
        DateTime _skjemaArbLengde = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
        /// <summary>
        /// The default for Dato is three hours after the sentinel used for SkjemaArbLengde, so
        /// comparing Dato against DATETIME_MINVALUE_FOR_WINTID() alone will not detect a default
        /// Dato. For example, if the sentinel is midnight, the default Dato is 03:00 on the same
        /// day.
        /// </summary>
        DateTime _dato = PublicConstants.DATETIME_MINVALUE_FOR_WINTID().AddHours(3);


        public EmployeeWorkHourCargo()
        {
        }

        /// <summary>
        /// Overwrites all four defaults with the arguments, without checks.
        /// </summary>
        public EmployeeWorkHourCargo(Int32 skjemaNr, Int64 ansattNr, DateTime skjemaArbLengde, DateTime dato)
        {
            _skjemaNr = skjemaNr;
            _ansattNr = ansattNr;
            _skjemaArbLengde = skjemaArbLengde;
            _dato = dato;
        }

        public Int32 SkjemaNr
        {
            get { return _skjemaNr; }
            set { _skjemaNr = value; }
        }

        public Int64 AnsattNr
        {
            get { return _ansattNr; }
            set { _ansattNr = value; }
        }
        public DateTime SkjemaArbLengde
        {
            get { return _skjemaArbLengde; }
            set { _skjemaArbLengde = value; }
        }
        public DateTime Dato
        {
            get { return _dato; }
            set { _dato = value; }
        }
    }

    /// <summary>
    /// A result row with employee, position and department identity, the counters Number and
    /// Approved, and optional position and department managers. Every member is an auto-property
    /// with no initializer, so strings start null and numbers start at 0.
    /// </summary>
    [Serializable()]
    public class GodkjenningRapportResultsCargo
    {
        #region Constructors

        public GodkjenningRapportResultsCargo()
        {
        }

        #endregion

        #region Public properties

        public long EmployeeNo
        {
            get;
            set;
        }

        public long PositionId
        {
            get;
            set;
        }

        public string EmployeeName
        {
            get;
            set;
        }

        public int DepartmentNo
        {
            get;
            set;
        }

        public string DepartmentNoAlfa
        {
            get;
            set;
        }

        public string DepartmentName
        {
            get;
            set;
        }

        public int Number
        {
            get;
            set;
        }

        public int Approved
        {
            get;
            set;
        }
        /// <summary>
        /// Nullable, unlike the other ids, so a row can hold no value here rather than 0; the
        /// matching Name properties are separate and may be null whether or not the id is set.
        /// </summary>
        public int? PositionManagerId
        {
            get;
            set;
        }

        public int? DepartmentManagerId
        {
            get;
            set;
        }

        public string PositionManagerName
        {
            get;
            set;
        }

        public string DepartmentManagerName
        {
            get;
            set;
        }
        #endregion

    }



    /// <summary>
    /// Adds no parameters; it only marks the request with RapportTypeEnum.FerieRapport.
    /// </summary>
    [Serializable()]
    public class FerieRapportCargo : RapportCargoBase
    {
        public FerieRapportCargo()
        {
            _rapportType = RapportTypeEnum.FerieRapport;
        }

    }


    /// <summary>
    /// Request parameters for RapportTypeEnum.AbsenceStatisticsReport: AvdelingListe, FirmList and
    /// StillingsKategoriListe, plus OppsettId, VisGruppe and BrukerId. The lists start null until
    /// set.
    /// </summary>
    [Serializable()]
    public class FravaersStatistikkCargo : RapportCargoBase
    {
        private GeneriskIdOgVerdiListe<Int32, String> _avdelingListe;
        private GeneriskIdOgVerdiListe<Int32, String> _firmList;
        private Int32 _oppsettId;
        private GeneriskIdOgVerdiListe<Int32, String> _stillingsKategoriListe;
        private FravaerStatistsikkGrupperingEnum _visGruppe;
        private String _brukerId;

        public FravaersStatistikkCargo()
        {
            _rapportType = RapportTypeEnum.AbsenceStatisticsReport;
        }

        public GeneriskIdOgVerdiListe<Int32, String> AvdelingListe
        {
            get { return _avdelingListe; }
            set { _avdelingListe = value; }
        }

        public GeneriskIdOgVerdiListe<Int32, String> FirmList
        {
            get { return _firmList; }
            set { _firmList = value; }
        }

        public Int32 OppsettId
        {
            get { return _oppsettId; }
            set { _oppsettId = value; }
        }

        public GeneriskIdOgVerdiListe<Int32, String> StillingsKategoriListe
        {
            get { return _stillingsKategoriListe; }
            set { _stillingsKategoriListe = value; }
        }

        /// <summary>
        /// Computed on each read: it returns StillingsKategoriListe only when VisGruppe is
        /// StillingsKategori and null otherwise. For example, if VisGruppe holds any other
        /// grouping, a filled StillingsKategoriListe is still reported as null here. It has no
        /// setter and no backing field, so only the underlying list and VisGruppe are stored.
        /// </summary>
        public GeneriskIdOgVerdiListe<Int32, String> PositionCategoryListFiltered
        {
            get
            {
                return VisGruppe == FravaerStatistsikkGrupperingEnum.StillingsKategori ? StillingsKategoriListe : null;
            }
        }

        public FravaerStatistsikkGrupperingEnum VisGruppe
        {
            get { return _visGruppe; }
            set { _visGruppe = value; }
        }

        public String BrukerId
        {
            get { return _brukerId; }
            set { _brukerId = value; }
        }

    }


    [Serializable()]
    public class GodkjenningRapportCargo : RapportCargoBase
    {
        /// <summary>
        /// The constructor starts this as an empty list, so callers can add status values straight
        /// away, though the setter can still replace it with null.
        /// </summary>
        private List<Int32> _godkjenningStatusList;

        public GodkjenningRapportCargo()
        {
            _godkjenningStatusList = new List<Int32>();
            _rapportType = RapportTypeEnum.GodkjenningsRapport;
        }

        public List<Int32> GodkjenningStatusList
        {
            get { return _godkjenningStatusList; }
            set { _godkjenningStatusList = value; }
        }
    }

    /// <summary>
    /// Adds no parameters; it only marks the request with RapportTypeEnum.IndataReport.
    /// </summary>
    [Serializable()]
    public class IndataReportCargo : RapportCargoBase
    {
        public IndataReportCargo()
        {
            _rapportType = RapportTypeEnum.IndataReport;
        }
    }

}
