/*
 * Holds one employee record as a mutable data carrier that tracks its own edits. Most property
 * setters compare the new value with the stored one and raise IsChanged when they differ. The full
 * constructor instead writes loaded values straight into fields, derives AnsattFastJobStatus, and
 * then marks the record as unchanged and not new. Validation combines Enterprise Library
 * attributes on the properties with SelfValidation methods that check date order and vacation
 * ranges, where the ranges depend on FeriedagerTimer. The stored FastJobb code and the five Pfelt
 * values are translated to and from the AnsattFastJobStatus enum, and Copy returns a member-wise
 * clone.
 */
using System;
using System.ComponentModel;
using System.Security.Cryptography;

using Calmeria.Cargo.Ansatt;
using Calmeria.Cargo.Felles;
using Calmeria.Resources;
using SupportLibrary;
using SupportLibrary.SupportLib;
using SupportLibrary.Helpers;
using SupportLibrary.Extensions;
using Microsoft.Practices.EnterpriseLibrary.Validation;
using Microsoft.Practices.EnterpriseLibrary.Validation.Validators;
namespace Calmeria.Cargo {
    /// <summary>
    /// Serializable lets the runtime serialize every field, including the readonly originals and
    /// the sentinel defaults. HasSelfValidation makes the Enterprise Library validator also run the
    /// methods marked SelfValidation below, next to the attribute checks on the properties.
    /// </summary>
    [System.Serializable]
    [HasSelfValidation]
    public class AnsattCargo : IPersistable, IPfeltFromCargo {

        /// <summary>
        /// -1 is the starting employee number. It lies inside the -7 to long.MaxValue range that
        /// AnsattNr's validator accepts, so a new record is not rejected for its number alone.
        /// </summary>
        long _ansattNr = -1;
        /// <summary>
        /// Set only by the full constructor to the loaded number, and never touched by the AnsattNr
        /// setter. Comparing OriginalAnsattNr with AnsattNr therefore shows whether the number was
        /// edited after loading. After the default constructor it stays -1.
        /// </summary>
        readonly long _originalAnsattNr = -1;
        /// <summary>
        /// int.MinValue marks a firm that is not yet chosen. The FirmaNr validator accepts only 0
        /// and up, so a record built with the default constructor fails validation until a firm is
        /// set.
        /// </summary>
        int _firmaNr = int.MinValue;
        /// <summary>
        /// Uses the same sentinel and the same rule as _firmaNr, checked by the AvdelingNr range
        /// validator.
        /// </summary>
        int _avdelingNr = int.MinValue;
        /// <summary>
        /// The five Pfelt strings start empty, which NoPfelt treats as unset. Besides their own 0
        /// to 20 length checks, they decide how stored FastJobb codes 0 and 1 are read back.
        /// </summary>
        string _pfelt1Nr = string.Empty;
        string _pfelt2Nr = string.Empty;
        string _pfelt3Nr = string.Empty;
        string _pfelt4Nr = string.Empty;
        string _pfelt5Nr = string.Empty;
        int _adgangsgruppeNr;
        int _lonnartTabellNr;
        string _fornavn = string.Empty;
        string _etternavn = string.Empty;
        /// <summary>
        /// long.MinValue serves as the "no card" starting value. The KortNr validator covers the
        /// whole long range, so this value passes validation.
        /// </summary>
        long _kortNr = long.MinValue;
        string _lonnsNr = string.Empty;
        bool _wintidOffice;
        bool _mintidMobile;
        GenderEnum _kjonn;
        /// <summary>
        /// Starts at 100, the top of the 0 to 100 range allowed by the Deltidsprosent validator.
        /// </summary>
        double _deltidsProsent = 100;
        double _ferieDager;
        string _mailboxNr = string.Empty;
        int _pinkode = int.MinValue;
        DateTime _ansattFraDato = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
        /// <summary>
        /// The end date starts at the value from PublicConstants.DATETIME_MINVALUE_FOR_WINTID().
        /// ValidateAnsattTilDato treats an end date equal to that value as not set and skips the
        /// order check.
        /// </summary>
        DateTime _ansattTilDato = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
        /// <summary>
        /// Captured once from the constructor's end date and exposed as OriginalEmployeeEndDate.
        /// Later AnsattTilDato edits leave it as it was when loaded.
        /// </summary>
        readonly DateTime _originalAnsattTilDato = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
        DateTime? _fodselsDato;
        int _tildeltAntallBrukere;
        int _stillingsKategoriNr = int.MinValue;
        double _ferieOpprinnelig;
        double _vacationDaysWithoutPay;
        double _vacationWithoutPayBalance;
        string _signatur = string.Empty;
        long _personNr = long.MinValue;
        double _ferieTatt;
        double _ferieRettTil;
        DateTime _mailboxDato = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
        string _logginnBrukernavn = string.Empty;
        bool _kanFerdigMelde = true;
        int _kostnadsted = int.MinValue;
        string _oplNr = string.Empty;
        int _oppdeling = int.MinValue;
        string _mailboxSendtAv = string.Empty;
        DateTime _sistEndret = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
        string _sistEndretAv = string.Empty;
        /// <summary>
        /// Starts at code 3 through the constant declared further down. The default constructor
        /// does not derive AnsattFastJobStatus from it, so that property keeps the enum's default
        /// value until UpdateFastJobStatusValuesFromDB runs.
        /// </summary>
        int _fastJobb = Ingenprosduksjonsberegning;
        /// <summary>
        /// Only 0 and 1 pass the FeriedagerTimer validator. The three vacation self-validations
        /// pick their bounds by this value and check nothing for any other value.
        /// </summary>
        int _ferieDagerTimer = 1; // Default er dager
        double _arbeidsdagerPrUke = 5;
        int _legeBevis = 7;
        int _otDisponibleTimer = 200;
        int _otDisponibelGrense = 200;
        /// <summary>
        /// Readonly and exposed only through AnsAnsattNr, so only the full constructor can give it
        /// a value.
        /// </summary>
        readonly long _ansAnsattNr = long.MinValue;
        double _maksSykBarn = double.MinValue;
        DateTime _egenmeldingSperretTilDato = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
        double _rettTilFerieIFjor = double.MinValue;
        bool _erSkiftarbeider;
        int _kstedType;
        int _meldeAntallVrak;
        /// <summary>
        /// -1 is the starting value. The full constructor also turns a loaded int.MinValue into -1,
        /// so a constructed record never holds int.MinValue here unless TilleggsOppsett is later
        /// set to it.
        /// </summary>
        int _tilleggOppsett = -1;
        string _logginnPassord = string.Empty;
        int _oppsettId = int.MinValue;
        string _epostadresse = string.Empty;
        string _phone = string.Empty;
        double _hourlyWage;
        int _prosjektOppsettId = int.MinValue;
        int _ferieOverfoertAar = int.MinValue;

        private string _correlationId;
        private int _managerEmployeeId = int.MinValue;
        private int _employeeId = int.MinValue;
        private string _description = string.Empty;
        private string _externalPositionId;
        /// <summary>
        /// An auto-property. Unlike most properties of this class, setting it does not raise
        /// IsChanged.
        /// </summary>
        public long PositionId { get; set; } = long.MinValue;
        /// <summary>
        /// Readonly and set only by the full constructor. These dates are read through
        /// EmployeeStartDate and EmployeeEndDate, which have no setters.
        /// </summary>
        private readonly DateTime _employeeStartDate = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
        private readonly DateTime _employeeEndDate = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();

        private long _externalEmployeeId;
        /// <summary>
        /// Not among the constructor parameters, so a loaded record holds 0 here until
        /// WeekWorkhours is set.
        /// </summary>
        private double _weekWorkhours;

        /// <summary>
        /// Marks a record that is not yet stored. All fields keep their declared defaults and
        /// IsChanged stays false.
        /// </summary>
        public AnsattCargo() {
            IsNew = true;
        }
        /// <summary>
        /// Loads a stored record. Values go straight into the fields rather than through the
        /// setters, so no comparison runs and IsChanged is not raised while loading.
        /// </summary>
        public AnsattCargo(
            long externalEmployeeId,
            long ansattNr,
            int firmaNr,
            int avdelingNr,
            int adgangsgruppeNr,
            int lonnartTabellNr,
            string pfelt1Nr,
            string pfelt2Nr,
            string pfelt3Nr,
            string pfelt4Nr,
            string pfelt5Nr,
            string fornavn,
            string etternavn,
            long kortNr,
            string lonnsNr,
            GenderEnum kjonn,
            double deltidsProsent,
            double ferieDager,
            string mailboxNr,
            int pinkode,
            DateTime ansattFraDato,
            DateTime ansattTilDato,
            DateTime? fodselsDato,
            int tildeltAntallBrukere,
            int stillingsKategoriNr,
            double ferieOpprinnelig,
            string signatur,
            long personNr,
            double ferieTatt,
            double ferieRettTil,
            DateTime mailboxDato,
            string logginnBrukernavn,
            bool kanFerdigMelde,
            int kostnadsted,
            string oplNr,
            int oppdeling,
            string mailboxSendtAv,
            DateTime sistEndret,
            string sistEndretAv,
            int fastJobb,
            int ferieDagerTimer,
            double arbidsdagerPrUke,
            int legeBevis,
            int otDisponibleTimer,
            int otDisponibelGrense,
            long ansAnsattNr,
            double maksSykBarn,
            DateTime egenmeldingSperretTilDato,
            double rettTilFerieIFjor,
            bool erSkiftarbeider,
            int kstedType,
            int tilleggOppsett,
            string logginnPassord,
            int oppsettId,
            string epostadresse,
            string phone,
            int prosjektOppsettId,
            int ferieOverfoertAar,
            int meldeAntallVrak,
            bool wintidOffice,
            bool mintidMobile,
            int managerEmployeeId,
            int employeeId,
            long positionId,
            string description,
            double vacationDaysWithoutPay,
            double vacationWithoutPayBalance,
            DateTime employeeStartDate,
            DateTime employeeEndDate,
            double hourlyWage,
            string correlationId,
            string externalPositionId
        ) {
            _externalEmployeeId = externalEmployeeId;
            _ansattNr = ansattNr;
            // Takes the same value as _ansattNr. The two differ only after AnsattNr is set later.
            _originalAnsattNr = ansattNr;
            _firmaNr = firmaNr;
            _avdelingNr = avdelingNr;
            _adgangsgruppeNr = adgangsgruppeNr;
            _lonnartTabellNr = lonnartTabellNr;
            _pfelt1Nr = pfelt1Nr;
            _pfelt2Nr = pfelt2Nr;
            _pfelt3Nr = pfelt3Nr;
            _pfelt4Nr = pfelt4Nr;
            _pfelt5Nr = pfelt5Nr;
            _fornavn = fornavn;
            _etternavn = etternavn;
            _kortNr = kortNr;
            _lonnsNr = lonnsNr;
            _kjonn = kjonn;
            _deltidsProsent = deltidsProsent;
            _ferieDager = ferieDager;
            _mailboxNr = mailboxNr;
            _pinkode = pinkode;
            _ansattFraDato = ansattFraDato;
            _ansattTilDato = ansattTilDato;
            _originalAnsattTilDato = ansattTilDato;
            _fodselsDato = fodselsDato;
            _tildeltAntallBrukere = tildeltAntallBrukere;
            _stillingsKategoriNr = stillingsKategoriNr;
            _ferieOpprinnelig = ferieOpprinnelig;
            _signatur = signatur;
            _personNr = personNr;
            _ferieTatt = ferieTatt;
            _ferieRettTil = ferieRettTil;
            _mailboxDato = mailboxDato;
            _logginnBrukernavn = logginnBrukernavn;
            _kanFerdigMelde = kanFerdigMelde;
            _kostnadsted = kostnadsted;
            _oplNr = oplNr;
            _oppdeling = oppdeling;
            _mailboxSendtAv = mailboxSendtAv;
            _sistEndret = sistEndret;
            _sistEndretAv = sistEndretAv;
            _fastJobb = fastJobb;
            // Must run after _fastJobb and all five Pfelt fields are assigned, because it reads
            // FastJobb and NoPfelt. Moved above the Pfelt assignments, it would see empty Pfelt
            // values and read code 0 as ForrigeJobb even when a Pfelt is loaded.
            UpdateFastJobStatusValuesFromDB();
            _ferieDagerTimer = ferieDagerTimer;
            _arbeidsdagerPrUke = arbidsdagerPrUke;
            _legeBevis = legeBevis;
            _otDisponibleTimer = otDisponibleTimer;
            _otDisponibelGrense = otDisponibelGrense;
            _ansAnsattNr = ansAnsattNr;
            _maksSykBarn = maksSykBarn;
            _egenmeldingSperretTilDato = egenmeldingSperretTilDato;
            _rettTilFerieIFjor = rettTilFerieIFjor;
            _erSkiftarbeider = erSkiftarbeider;
            _kstedType = kstedType;
            _wintidOffice = wintidOffice;
            _mintidMobile = mintidMobile;
            // Maps a loaded int.MinValue to the same -1 default the field has. For example,
            // int.MinValue becomes -1 and 4 stays 4.
            _tilleggOppsett = tilleggOppsett == int.MinValue ? -1 : tilleggOppsett;
            _logginnPassord = logginnPassord;
            _oppsettId = oppsettId;
            _epostadresse = epostadresse;
            _phone = phone;
            _prosjektOppsettId = prosjektOppsettId;
            _ferieOverfoertAar = ferieOverfoertAar;
            _meldeAntallVrak = meldeAntallVrak;
            _managerEmployeeId = managerEmployeeId;
            _employeeId = employeeId;
            PositionId = positionId;
            _description = description;
            _vacationDaysWithoutPay = vacationDaysWithoutPay;
            _vacationWithoutPayBalance = vacationWithoutPayBalance;
            _employeeStartDate = employeeStartDate;
            _employeeEndDate = employeeEndDate;
            _hourlyWage = hourlyWage;
            _correlationId = correlationId;
            _externalPositionId = externalPositionId;
            // Marks the freshly loaded record as unchanged and already stored, the opposite of the
            // default constructor's IsNew = true.
            IsChanged = false;
            IsNew = false;
        }

        /// <summary>
        /// Writes the field directly and bypasses LoggInnPassord's setter, so IsChanged is not
        /// raised and the length validator only sees the value at the next validation.
        /// </summary>
        public void SetDefaultPassword(string defaultPassword) {
            _logginnPassord = defaultPassword;
        }


        /// <summary>
        /// Set to true by the default constructor and to false by the full constructor. Nothing
        /// else in this class changes it.
        /// </summary>
        public bool IsNew { get; set; }
        /// <summary>
        /// Inclusive range from -7 to long.MaxValue. For example, -7 and -1 pass, while -8 fails
        /// with the "value must be between" message.
        /// </summary>
        [RangeValidator(-7, RangeBoundaryType.Inclusive, 9223372036854775807, RangeBoundaryType.Inclusive, MessageTemplateResourceType = typeof(WinTid), MessageTemplateResourceName = "Validation_FieldValueMustBeBetween")]
        public long AnsattNr {
            get { return _ansattNr; }
            set {
                // Setters only ever raise the flag and never lower it. Setting a value and then
                // setting it back to the old one still leaves IsChanged true, for example FirmaNr
                // from 3 to 5 and back to 3.
                if (_ansattNr != value) {
                    IsChanged = true;
                }
                _ansattNr = value;
            }
        }
        /// <summary>
        /// Negative values, including the int.MinValue default, fail with the SelectValidElement
        /// message rather than a numeric range message.
        /// </summary>
        [RangeValidator(0, RangeBoundaryType.Inclusive, int.MaxValue, RangeBoundaryType.Inclusive, MessageTemplateResourceType = typeof(WinTid), MessageTemplateResourceName = "SelectValidElement")]
        public int FirmaNr {
            get { return _firmaNr; }
            set {
                if (_firmaNr != value) {
                    IsChanged = true;
                }
                _firmaNr = value;
            }
        }

        [ObjectValidator]
        public int FerieOverfoertAar {
            get { return _ferieOverfoertAar; }
            set {
                if (_ferieOverfoertAar != value) {
                    IsChanged = true;
                }
                _ferieOverfoertAar = value;
            }
        }

        public string EpostAdresse {
            get { return _epostadresse; }
            set {
                if (_epostadresse != value) {
                    IsChanged = true;
                }
                _epostadresse = value;
            }
        }
        /// <summary>
        /// Runs during validation because of HasSelfValidation. It passes EpostAdresse, the shared
        /// results, this record and true to EmailHelper.ValidatePersonEmail, so whatever that
        /// helper reports lands beside the attribute results.
        /// </summary>
        [SelfValidation]
        public void ValidateEmail(ValidationResults results) {
            EmailHelper.ValidatePersonEmail(EpostAdresse, results, this, true);
        }
        public string Phone {
            get { return _phone; }
            set {
                if (_phone != value) {
                    IsChanged = true;
                }
                _phone = value;
            }
        }

        public double HourlyWage {
            get { return _hourlyWage; }
            set {
                // Returns before storing when the new value is within IsEqualToWithinTolerance of
                // the old one, so the stored wage keeps the old value. Deltidsprosent and the
                // other double setters store the new value anyway and only skip the flag.
                if (_hourlyWage.IsEqualToWithinTolerance(value))
                    return;
                _hourlyWage = value;
                IsChanged = true;
            }
        }

        [RangeValidator(0, RangeBoundaryType.Inclusive, int.MaxValue, RangeBoundaryType.Inclusive, MessageTemplateResourceName = "SelectValidElement", MessageTemplateResourceType = typeof(WinTid))]
        public int AvdelingNr {
            get { return _avdelingNr; }
            set {
                if (_avdelingNr != value) {
                    IsChanged = true;
                }
                _avdelingNr = value;
            }
        }

        [ObjectValidator]
        public int OppsettID {
            get { return _oppsettId; }
            set {
                if (_oppsettId != value) {
                    IsChanged = true;
                }
                _oppsettId = value;
            }
        }
        [ObjectValidator]
        public int KostnadsstedType {
            get { return _kstedType; }
            set {
                if (_kstedType != value) {
                    IsChanged = true;
                }
                _kstedType = value;
            }
        }

        /// <summary>
        /// An auto-property that does not raise IsChanged. It is filled by
        /// UpdateFastJobStatusValuesFromDB, and its int value is what
        /// UpdateFastJobFromFastJobStatus expects.
        /// </summary>
        public AnsattFastJobbStatusEnum AnsattFastJobStatus { get; set; }

        /// <summary>
        /// These are the stored FastJobb codes. 0, 1 and 3 are the only values that
        /// UpdateFastJobFromFastJobStatus writes.
        /// </summary>
        private const int Fastogforrigejobb = 0;
        private const int Ingenprosduksjonsberegning = 3;
        private const int Ingenbergeningforstempling = 1;

        [ObjectValidator]
        public int FastJobb {
            get { return _fastJobb; }
            set {
                if (_fastJobb != value) {
                    IsChanged = true;
                }
                _fastJobb = value;
            }
        }

        /// <summary>
        /// Turns a status enum value, passed as int, into the stored code through the FastJobb
        /// setter, so IsChanged is raised if the code changes. Unknown values fall back to 3. For
        /// example, FastJobb gives 0.
        /// </summary>
        public void UpdateFastJobFromFastJobStatus(int fastJobb) {
            // The parameter is compared with enum values cast to int, so callers pass
            // (int)AnsattFastJobStatus and not a stored code. This method does not refresh
            // AnsattFastJobStatus. Call UpdateFastJobStatusValuesFromDB afterwards to see how the
            // new code reads back.
            switch (fastJobb) {
                case (int)AnsattFastJobbStatusEnum.ForrigeJobb:
                    FastJobb = Fastogforrigejobb;
                    break;
                case (int)AnsattFastJobbStatusEnum.FastJobb:
                    FastJobb = Fastogforrigejobb;
                    break;
                case (int)AnsattFastJobbStatusEnum.IngenProduksjonsBeregning:
                    FastJobb = Ingenprosduksjonsberegning;
                    break;
                case (int)AnsattFastJobbStatusEnum.IngenProdBeregningForStempling:
                    FastJobb = Ingenbergeningforstempling;
                    break;
                default:
                    FastJobb = Ingenprosduksjonsberegning;
                    break;
            }
        }

        /// <summary>
        /// The reverse mapping. For example, code 0 with all Pfelt empty gives ForrigeJobb, and
        /// code 0 with Pfelt1 set gives FastJobb. Any code other than 0 or 1 gives
        /// IngenProduksjonsBeregning.
        /// </summary>
        public void UpdateFastJobStatusValuesFromDB() {
            // Reads FastJobb and the Pfelt values, so it must run after those are set. Nothing
            // else in the class recomputes AnsattFastJobStatus when FastJobb or a Pfelt changes
            // later, so callers who change them call this again.
            switch (FastJobb) {
                case Fastogforrigejobb:
                    // FastJobb is saved as 0 as well, so reading it back gives ForrigeJobb
                    // unless at least one Pfelt is non-empty.
                    AnsattFastJobStatus = NoPfelt() ? AnsattFastJobbStatusEnum.ForrigeJobb : AnsattFastJobbStatusEnum.FastJobb;
                    break;
                case Ingenbergeningforstempling:
                    // With a Pfelt set, code 1 reads back as FastJobb. Writing FastJobb back
                    // then stores 0, not 1.
                    AnsattFastJobStatus = NoPfelt() ? AnsattFastJobbStatusEnum.IngenProdBeregningForStempling : AnsattFastJobbStatusEnum.FastJobb;
                    break;
                default:
                    // Code 3 and any other code outside 0 and 1, such as 2 or the int.MinValue
                    // sentinel, all read as IngenProduksjonsBeregning regardless of the Pfelt
                    // values.
                    AnsattFastJobStatus = AnsattFastJobbStatusEnum.IngenProduksjonsBeregning;
                    break;
            }
        }

        private bool NoPfelt() {
            // Null and empty both count as unset, but whitespace counts as set. For example,
            // Pfelt3 = " " makes this return false. It reads through the properties, which return
            // the fields unchanged.
            return string.IsNullOrEmpty(Pfelt1) && string.IsNullOrEmpty(Pfelt2) && string.IsNullOrEmpty(Pfelt3) && string.IsNullOrEmpty(Pfelt4) && string.IsNullOrEmpty(Pfelt5);
        }

        [ObjectValidator]
        public int Kostnadsted {
            get { return _kostnadsted; }
            set {
                if (_kostnadsted != value) {
                    IsChanged = true;
                }
                _kostnadsted = value;
            }
        }

        /// <summary>
        /// Allows 0 to 20 characters. Ruleset "" attaches the check to the default ruleset, which
        /// is the one used when no ruleset name is given.
        /// </summary>
        [StringLengthValidator(0, 20, Ruleset = "", MessageTemplateResourceType = typeof(WinTid), MessageTemplateResourceName = "Validation_FieldMustBeBetween")]
        public string Pfelt1 {
            get { return _pfelt1Nr; }
            set {
                if (_pfelt1Nr != value) {
                    IsChanged = true;
                }
                _pfelt1Nr = value;
            }
        }
        [StringLengthValidator(0, 20, Ruleset = "", MessageTemplateResourceType = typeof(WinTid), MessageTemplateResourceName = "Validation_FieldMustBeBetween")]
        public string Pfelt2 {
            get { return _pfelt2Nr; }
            set {
                if (_pfelt2Nr != value) {
                    IsChanged = true;
                }
                _pfelt2Nr = value;
            }
        }
        [StringLengthValidator(0, 20, Ruleset = "", MessageTemplateResourceType = typeof(WinTid), MessageTemplateResourceName = "Validation_FieldMustBeBetween")]
        public string Pfelt3 {
            get { return _pfelt3Nr; }
            set {
                if (_pfelt3Nr != value) {
                    IsChanged = true;
                }
                _pfelt3Nr = value;
            }
        }
        [StringLengthValidator(0, 20, Ruleset = "", MessageTemplateResourceType = typeof(WinTid), MessageTemplateResourceName = "Validation_FieldMustBeBetween")]
        public string Pfelt4 {
            get { return _pfelt4Nr; }
            set {
                if (_pfelt4Nr != value) {
                    IsChanged = true;
                }
                _pfelt4Nr = value;
            }
        }
        [StringLengthValidator(0, 20, Ruleset = "", MessageTemplateResourceType = typeof(WinTid), MessageTemplateResourceName = "Validation_FieldMustBeBetween")]
        public string Pfelt5 {
            get { return _pfelt5Nr; }
            set {
                if (_pfelt5Nr != value) {
                    IsChanged = true;
                }
                _pfelt5Nr = value;
            }
        }
        [ObjectValidator]
        public int AdgangsGruppeNr {
            get { return _adgangsgruppeNr; }
            set {
                if (_adgangsgruppeNr != value) {
                    IsChanged = true;
                }
                _adgangsgruppeNr = value;
            }
        }
        [ObjectValidator]
        public int LonnartTabellNr {
            get { return _lonnartTabellNr; }
            set {
                if (_lonnartTabellNr != value) {
                    IsChanged = true;
                }
                _lonnartTabellNr = value;
            }
        }
        /// <summary>
        /// Last name first, joined by one space. With an empty Fornavn the result ends in a
        /// trailing space, and nothing is trimmed.
        /// </summary>
        public string Navn => EtterNavn + " " + Fornavn;

        /// <summary>
        /// Allows 1 to 80 characters, so the empty default fails until a first name is set.
        /// EtterNavn below follows the same rule.
        /// </summary>
        [StringLengthValidator(1, 80, Ruleset = "", MessageTemplateResourceType = typeof(WinTid), MessageTemplateResourceName = "Validation_FieldMustBeBetween")]
        public string Fornavn {
            get { return _fornavn; }
            set {
                if (_fornavn != value) {
                    IsChanged = true;
                }
                _fornavn = value;
            }
        }
        [StringLengthValidator(1, 80, Ruleset = "", MessageTemplateResourceType = typeof(WinTid), MessageTemplateResourceName = "Validation_FieldMustBeBetween")]
        public string EtterNavn {
            get { return _etternavn; }
            set {
                if (_etternavn != value) {
                    IsChanged = true;
                }
                _etternavn = value;
            }
        }
        /// <summary>
        /// The range spans every long value, so this validator never reports an error, including
        /// for the long.MinValue default.
        /// </summary>
        [RangeValidator(long.MinValue, RangeBoundaryType.Inclusive, long.MaxValue, RangeBoundaryType.Inclusive, MessageTemplateResourceType = typeof(WinTid), MessageTemplateResourceName = "Validation_FieldValueMustBeBetween")]
        public long KortNr {
            get { return _kortNr; }
            set {
                if (_kortNr != value) {
                    IsChanged = true;
                }
                _kortNr = value;
            }
        }
        [StringLengthValidator(0, 20, Ruleset = "", MessageTemplateResourceType = typeof(WinTid), MessageTemplateResourceName = "Validation_FieldMustBeBetween")]
        public string LonnsNr {
            get { return _lonnsNr; }
            set {
                if (_lonnsNr != value) {
                    IsChanged = true;
                }
                _lonnsNr = value;
            }
        }
        public GenderEnum Kjonn {
            get { return _kjonn; }
            set {
                if (_kjonn != value) {
                    IsChanged = true;
                }
                _kjonn = value;
            }
        }

        /// <summary>
        /// Flags a change only when the new value lies outside IsEqualToWithinTolerance of the old
        /// one, but always stores the new value. The validator allows 0 to 100 inclusive.
        /// </summary>
        [RangeValidator(0d, RangeBoundaryType.Inclusive, 100d, RangeBoundaryType.Inclusive, MessageTemplateResourceType = typeof(WinTid), MessageTemplateResourceName = "Validation_FieldValueMustBeBetween")]
        public double Deltidsprosent {
            get { return _deltidsProsent; }
            set {
                if (!_deltidsProsent.IsEqualToWithinTolerance(value)) {
                    IsChanged = true;
                }
                _deltidsProsent = value;
            }
        }
        [ObjectValidator]
        public double Feriedager {
            get { return _ferieDager; }
            set {
                if (!_ferieDager.IsEqualToWithinTolerance(value)) {
                    IsChanged = true;
                }
                _ferieDager = value;
            }
        }
        [ObjectValidator]
        public int Pinkode {
            get { return _pinkode; }
            set {
                if (_pinkode != value) {
                    IsChanged = true;
                }
                _pinkode = value;
            }
        }
        /// <summary>
        /// The bounds are strings that the validator parses into dates. Values before the lower
        /// bound or after the upper bound are reported with the shared "value must be between"
        /// message.
        /// </summary>
        [DateTimeRangeValidator("1930-01-02", "2200-01-01", MessageTemplateResourceType = typeof(WinTid), MessageTemplateResourceName = "Validation_FieldValueMustBeBetween")]
        public DateTime AnsattFraDato {
            get { return _ansattFraDato; }
            set {
                if (_ansattFraDato != value) {
                    IsChanged = true;
                }
                _ansattFraDato = value;
            }
        }
        /// <summary>
        /// Besides this range, ValidateAnsattTilDato checks that the end date is not before
        /// AnsattFraDato.
        /// </summary>
        [DateTimeRangeValidator("1930-01-02", "2200-01-01", MessageTemplateResourceType =typeof(WinTid), MessageTemplateResourceName = "Validation_FieldValueMustBeBetween")]
        public DateTime AnsattTilDato {
            get { return _ansattTilDato; }
            set {
                if (_ansattTilDato != value) {
                    IsChanged = true;
                }
                _ansattTilDato = value;
            }
        }
        public DateTime? FodselDato {
            get { return _fodselsDato; }
            set {
                if (_fodselsDato != value) {
                    IsChanged = true;
                }
                _fodselsDato = value;
            }
        }
        [ObjectValidator]
        public int TildeltAntallBrukere {
            get { return _tildeltAntallBrukere; }
            set {
                if (_tildeltAntallBrukere != value) {
                    IsChanged = true;
                }
                _tildeltAntallBrukere = value;
            }
        }
        [ObjectValidator]
        public int StillingskategoriNr {
            get { return _stillingsKategoriNr; }
            set {
                if (_stillingsKategoriNr != value) {
                    IsChanged = true;
                }
                _stillingsKategoriNr = value;
            }
        }
        [ObjectValidator]
        public double Ferieopprinelig {
            get { return _ferieOpprinnelig; }
            set {
                if (!_ferieOpprinnelig.IsEqualToWithinTolerance(value)) {
                    IsChanged = true;
                }
                _ferieOpprinnelig = value;
            }
        }
        [ObjectValidator]
        public double VacationDaysWithoutPay {
            get { return _vacationDaysWithoutPay; }
            set {
                if (!_vacationDaysWithoutPay.IsEqualToWithinTolerance(value)) {
                    IsChanged = true;
                }
                _vacationDaysWithoutPay = value;
            }
        }
        [ObjectValidator]
        public double VacationWithoutPayBalance {
            get { return _vacationWithoutPayBalance; }
            set {
                if (!_vacationWithoutPayBalance.IsEqualToWithinTolerance(value)) {
                    IsChanged = true;
                }
                _vacationWithoutPayBalance = value;
            }
        }
        /// <summary>
        /// Allows at most 10 characters. Empty passes.
        /// </summary>
        [StringLengthValidator(0, 10, Ruleset = "", MessageTemplateResourceType = typeof(WinTid), MessageTemplateResourceName = "Validation_FieldMustBeBetween")]
        public string Signatur {
            get { return _signatur; }
            set {
                if (_signatur != value) {
                    IsChanged = true;
                }
                _signatur = value;
            }
        }
        [ObjectValidator]
        public long Personnummer {
            get { return _personNr; }
            set {
                if (_personNr != value) {
                    IsChanged = true;
                }
                _personNr = value;
            }
        }
        [ObjectValidator]
        public double FerieTatt {
            get { return _ferieTatt; }
            set {
                if (!_ferieTatt.IsEqualToWithinTolerance(value)) {
                    IsChanged = true;
                }
                _ferieTatt = value;
            }
        }
        [ObjectValidator]
        public double FerieRettTil {
            get { return _ferieRettTil; }
            set {
                if (!_ferieRettTil.IsEqualToWithinTolerance(value)) {
                    IsChanged = true;
                }
                _ferieRettTil = value;
            }
        }
        [ObjectValidator]
        public DateTime MailboxDato {
            get { return _mailboxDato; }
            set {
                if (_mailboxDato != value) {
                    IsChanged = true;
                }
                _mailboxDato = value;
            }
        }
        /// <summary>
        /// Allows at most one character, so MailboxNr can hold only an empty string or a single
        /// character.
        /// </summary>
        [StringLengthValidator(0, 1, Ruleset = "", MessageTemplateResourceType = typeof(WinTid), MessageTemplateResourceName = "Validation_FieldMustBeBetween")]
        public string MailboxNr {
            get { return _mailboxNr; }
            set {
                if (_mailboxNr != value) {
                    IsChanged = true;
                }
                _mailboxNr = value;
            }
        }
        /// <summary>
        /// Allows 1 to 254 characters, so the empty default fails until a user name is set.
        /// </summary>
        [StringLengthValidator(1, 254, Ruleset = "", MessageTemplateResourceType = typeof(WinTid), MessageTemplateResourceName = "Validation_FieldMustBeBetween")]
        public string LoggInnBrukernavn {
            get {
                // Lowercases again on read, because the full constructor stores the loaded user
                // name as given rather than through this setter.
                return _logginnBrukernavn.ToLower();
            }
            set {
                // Change is detected on the value as given, before trimming and lowercasing. For
                // example, with "abc" stored, setting "ABC" raises IsChanged even though the
                // stored value stays "abc".
                if (_logginnBrukernavn != value) {
                    IsChanged = true;
                }
                _logginnBrukernavn = value.Trim().ToLower();
            }
        }
        public bool KanFerdigMelde {
            get { return _kanFerdigMelde; }
            set {
                if (_kanFerdigMelde != value) {
                    IsChanged = true;
                }
                _kanFerdigMelde = value;
            }
        }
        [StringLengthValidator(0, 40, Ruleset = "", MessageTemplateResourceType = typeof(WinTid), MessageTemplateResourceName = "Validation_FieldMustBeBetween")]
        public string OplNr {
            get { return _oplNr; }
            set {
                if (_oplNr != value) {
                    IsChanged = true;
                }
                _oplNr = value;
            }
        }
        [ObjectValidator]
        public int Oppdeling {
            get { return _oppdeling; }
            set {
                if (_oppdeling != value) {
                    IsChanged = true;
                }
                _oppdeling = value;
            }
        }
        [StringLengthValidator(0, 40, Ruleset = "", MessageTemplateResourceType = typeof(WinTid), MessageTemplateResourceName = "Validation_FieldMustBeBetween")]
        public string MailboxSendAv {
            get { return _mailboxSendtAv; }
            set {
                if (_mailboxSendtAv != value) {
                    IsChanged = true;
                }
                _mailboxSendtAv = value;
            }
        }
        [ObjectValidator]
        public DateTime SistEndret {
            get { return _sistEndret; }
            set {
                if (_sistEndret != value) {
                    IsChanged = true;
                }
                _sistEndret = value;
            }
        }
        [StringLengthValidator(0, 254, Ruleset = "", MessageTemplateResourceType = typeof(WinTid), MessageTemplateResourceName = "Validation_FieldMustBeBetween")]
        public string SistEndretAv {
            get { return _sistEndretAv; }
            set {
                if (_sistEndretAv != value) {
                    IsChanged = true;
                }
                _sistEndretAv = value;
            }
        }
        /// <summary>
        /// Only 0 and 1 are accepted, the two modes the vacation self-validations switch on.
        /// </summary>
        [RangeValidator(0, RangeBoundaryType.Inclusive, 1, RangeBoundaryType.Inclusive, MessageTemplateResourceType = typeof(WinTid), MessageTemplateResourceName = "Validation_FieldValueMustBeBetween")]
        public int FeriedagerTimer {
            get { return _ferieDagerTimer; }
            set {
                if (_ferieDagerTimer != value) {
                    IsChanged = true;
                }
                _ferieDagerTimer = value;
            }
        }
        [ObjectValidator]
        public double ArbeidsdagerPrUke {
            get { return _arbeidsdagerPrUke; }
            set {
                if (!_arbeidsdagerPrUke.IsEqualToWithinTolerance(value)) {
                    IsChanged = true;
                }
                _arbeidsdagerPrUke = value;
            }
        }
        /// <summary>
        /// With Or composition, the value passes when any one of the attached validators accepts
        /// it. The range part alone excludes int.MinValue and allows up to 9999 inclusive. The next
        /// two properties repeat this setup.
        /// </summary>
        [ObjectValidator]
        [RangeValidator(int.MinValue, RangeBoundaryType.Exclusive, 9999, RangeBoundaryType.Inclusive, MessageTemplateResourceType = typeof(WinTid), MessageTemplateResourceName = "Validation_FieldValueMustBeBetween")]
        [ValidatorComposition(CompositionType.Or)] 
        public int LegeBevis {
            get { return _legeBevis; }
            set {
                if (_legeBevis != value) {
                    IsChanged = true;
                }
                _legeBevis = value;
            }
        }
        [ObjectValidator]
        [RangeValidator(int.MinValue, RangeBoundaryType.Exclusive, 9999, RangeBoundaryType.Inclusive, MessageTemplateResourceType = typeof(WinTid), MessageTemplateResourceName = "Validation_FieldValueMustBeBetween")]
        [ValidatorComposition(CompositionType.Or)]
        public int OtDisponibleTimer {
            get { return _otDisponibleTimer; }
            set {
                if (_otDisponibleTimer != value) {
                    IsChanged = true;
                }
                _otDisponibleTimer = value;
            }
        }
        [ObjectValidator]
        [RangeValidator(int.MinValue, RangeBoundaryType.Exclusive, 9999, RangeBoundaryType.Inclusive, MessageTemplateResourceType = typeof(WinTid), MessageTemplateResourceName = "Validation_FieldValueMustBeBetween")]
        [ValidatorComposition(CompositionType.Or)]
        public int OtDisponibelGrense {
            get { return _otDisponibelGrense; }
            set {
                if (_otDisponibelGrense != value) {
                    IsChanged = true;
                }
                _otDisponibelGrense = value;
            }
        }
        /// <summary>
        /// Read-only here. Its value comes only from the full constructor.
        /// </summary>
        public long AnsAnsattNr => _ansAnsattNr;
        [ObjectValidator]
        public double MaksSykBarn {
            get { return _maksSykBarn; }
            set {
                if (!_maksSykBarn.IsEqualToWithinTolerance(value)) {
                    IsChanged = true;
                }
                _maksSykBarn = value;
            }
        }
        [DateTimeRangeValidator("1930-01-02", "2200-01-01", MessageTemplateResourceType = typeof(WinTid), MessageTemplateResourceName = "Validation_FieldValueMustBeBetween")]
        public DateTime EgenmeldingSperretTilDato {
            get { return _egenmeldingSperretTilDato; }
            set {
                if (_egenmeldingSperretTilDato != value) {
                    IsChanged = true;
                }
                _egenmeldingSperretTilDato = value;
            }
        }
        [ObjectValidator]
        public double RettTilFerieIFjor {
            get { return _rettTilFerieIFjor; }
            set {
                if (!_rettTilFerieIFjor.IsEqualToWithinTolerance(value)) {
                    IsChanged = true;
                }
                _rettTilFerieIFjor = value;
            }
        }
        public bool ErSkiftArbeider {
            get { return _erSkiftarbeider; }
            set {
                if (_erSkiftarbeider != value) {
                    IsChanged = true;
                }
                _erSkiftarbeider = value;
            }
        }
        [ObjectValidator]
        public int TilleggsOppsett {
            get { return _tilleggOppsett; }
            set {
                if (_tilleggOppsett != value) {
                    IsChanged = true;
                }
                _tilleggOppsett = value;
            }
        }
        /// <summary>
        /// Allows at most 16 characters. SetDefaultPassword writes the same field without raising
        /// IsChanged.
        /// </summary>
        [StringLengthValidator(0, 16, Ruleset = "", MessageTemplateResourceType = typeof(WinTid), MessageTemplateResourceName = "Validation_FieldMustBeBetween")]
        public string LoggInnPassord {
            get { return _logginnPassord; }
            set {
                if (_logginnPassord != value) {
                    IsChanged = true;
                }
                _logginnPassord = value;
            }
        }
        [ObjectValidator]
        public int ProsjektOppsettID {
            get { return _prosjektOppsettId; }
            set {
                if (_prosjektOppsettId != value) {
                    IsChanged = true;
                }
                _prosjektOppsettId = value;
            }
        }


        /// <summary>
        /// Raised by the setters and set to false by the full constructor. Nothing else in this
        /// class clears it, so a caller that saves the record resets it through this public setter.
        /// </summary>
        public bool IsChanged { get; set; } = false;
        [ObjectValidator]
        public int MeldeAntallVrak {
            get { return _meldeAntallVrak; }
            set {
                if (_meldeAntallVrak != value) {
                    IsChanged = true;
                }
                _meldeAntallVrak = value;
            }
        }

        /// <summary>
        /// Exposes the employee number as it was loaded, to compare with AnsattNr after edits.
        /// </summary>
        public long OriginalAnsattNr => _originalAnsattNr;

        /// <summary>
        /// Exposes the end date as it was loaded, to compare with AnsattTilDato after edits.
        /// </summary>
        public DateTime OriginalEmployeeEndDate => _originalAnsattTilDato;


        public bool WintidOffice {
            get => _wintidOffice;
            set {
                if (_wintidOffice != value) {
                    IsChanged = true;
                }
                _wintidOffice = value;
            }
        }
        public bool MintidMobile {
            get => _mintidMobile;
            set {
                if (_mintidMobile != value) {
                    IsChanged = true;
                }
                _mintidMobile = value;
            }
        }
        public int ManagerEmployeeId {
            get => _managerEmployeeId;
            set {
                if (_managerEmployeeId != value) {
                    IsChanged = true;
                }
                _managerEmployeeId = value;
            }
        }
        public int EmployeeId {
            get => _employeeId;
            set {
                // Returns early on an equal value and otherwise stores and flags. For ints this
                // gives the same result as the compare-then-store pattern used above.
                if (_employeeId == value) {
                    return;
                }
                _employeeId = value;
                IsChanged = true;
            }
        }
        public long ExternalEmployeeId {
            get => _externalEmployeeId;
            set {
                if (_externalEmployeeId == value) {
                    return;
                }
                _externalEmployeeId = value;
                IsChanged = true;
            }
        }
        public string Description {
            get => _description;
            set {
                if (_description == value) {
                    return;
                }
                _description = value;
                IsChanged = true;
            }
        }

        /// <summary>
        /// Backed by _correlationId, the value the constructor receives as correlationId.
        /// </summary>
        public string PositionCorrelationId {
            get { return _correlationId; }
            set {
                if (_correlationId == value) {
                    return;
                }
                _correlationId = value;
                IsChanged = true;
            }
        }
        public string ExternalPositionId {
            get { return _externalPositionId; }
            set {
                if (_externalPositionId == value) {
                    return;
                }
                _externalPositionId = value;
                IsChanged = true;
            }
        }

        public double WeekWorkhours {
            get { return _weekWorkhours; }
            set {
                // Like Deltidsprosent, this stores the new value even within tolerance and raises
                // IsChanged only outside it.
                if (!_weekWorkhours.IsEqualToWithinTolerance(value)) {
                    IsChanged = true;
                }
                _weekWorkhours = value;
            }
        }

        /// <summary>
        /// Both dates are fixed at construction. Neither has a setter, and neither takes part in
        /// change tracking.
        /// </summary>
        public DateTime EmployeeStartDate => _employeeStartDate;
        public DateTime EmployeeEndDate => _employeeEndDate;

        [SelfValidation]
        public void ValidateAnsattTilDato(ValidationResults results) {
            // Reports an error keyed "AnsattFraDatoTilDato" when a set end date lies before the
            // start date. The comparison is strict, so equal dates pass, and an end date one day
            // before the start fails.
            if(AnsattTilDato != PublicConstants.DATETIME_MINVALUE_FOR_WINTID() && AnsattTilDato < AnsattFraDato )
                results.AddResult(new ValidationResult(Calmeria.Resources.WinTid.Validation_FieldFromDateLessThanToDate, this, "AnsattFraDatoTilDato", null, null));
        }
        [SelfValidation]
        public void ValidateRettTilFerie(ValidationResults results) {
            // Picks bounds by mode. In mode 0, -200 to 999 pass with the Timer message on failure.
            // In mode 1, -50 to 200 pass with the Dager message. For example, 300 fails in mode 1
            // but passes in mode 0, and other modes skip the check.
            switch (_ferieDagerTimer) {
                case 0:
                    if (FerieRettTil < -200 || FerieRettTil > 999) {
                        results.AddResult(new ValidationResult(WinTid.Validation_AnsattCargo_RettTilFerieMustBeValidRangeTimer, this, "FerieRettTil", null, null));
                    }
                    break;
                case 1:
                    if (FerieRettTil < -50 || FerieRettTil > 200) {
                        results.AddResult(new ValidationResult(WinTid.Validation_AnsattCargo_RettTilFerieMustBeValidRangeDager, this, "FerieRettTil", null, null));
                    }
                    break;
            }
        }
        [SelfValidation]
        public void ValidateVacationWithoutPay(ValidationResults results) {
            // Uses the same bounds and the same message resources as ValidateRettTilFerie, but
            // reports under the member key "VacationDaysWithoutPay".
            switch (_ferieDagerTimer) {
                case 0:
                    if (VacationDaysWithoutPay < -200 || VacationDaysWithoutPay > 999) {
                        results.AddResult(new ValidationResult(WinTid.Validation_AnsattCargo_RettTilFerieMustBeValidRangeTimer, this, "VacationDaysWithoutPay", null, null));
                    }
                    break;
                case 1:
                    if (VacationDaysWithoutPay < -50 || VacationDaysWithoutPay > 200) {
                        results.AddResult(new ValidationResult(WinTid.Validation_AnsattCargo_RettTilFerieMustBeValidRangeDager, this, "VacationDaysWithoutPay", null, null));
                    }
                    break;
            }
        }
        [SelfValidation]
        public void ValidateOpprinneligFerie(ValidationResults results) {
            // The lower bound here is 0 in both modes, unlike the negative lower bounds allowed
            // for FerieRettTil. For example, -1 fails, while 999 passes only in mode 0.
            switch (_ferieDagerTimer) {
                case 0:
                    if (Ferieopprinelig < 0 || Ferieopprinelig > 999) {
                        results.AddResult(new ValidationResult(WinTid.Validation_AnsattCargo_OpptjentFerieMustBeValidRangeTimer, this, "Ferieopprinelig", null, null));
                    }
                    break;
                case 1:
                    if (Ferieopprinelig < 0 || Ferieopprinelig > 200) {
                        results.AddResult(new ValidationResult(WinTid.Validation_AnsattCargo_OpptjentFerieMustBeValidRangeDager, this, "Ferieopprinelig", null, null));
                    }
                    break;
            }
        }

        /// <summary>
        /// Every field holds a value type or a string, so setters on the copy do not change the
        /// original. The copy keeps IsChanged, IsNew and the readonly original values as they are
        /// in the source.
        /// </summary>
        public AnsattCargo Copy() {
            return (AnsattCargo)MemberwiseClone();
        }
    }
}
