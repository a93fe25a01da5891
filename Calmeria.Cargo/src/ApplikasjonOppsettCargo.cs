/*
 * Holds one application setup as a serializable object with per-field change tracking, and wraps
 * that setup together with its code lists, result setup list and notification entries. Each
 * tracked setter on the setup writes its field and raises one shared changed flag. The IsChanged
 * getters pull changes upward: the setup copies its menu list's flag, and the wrapper copies the
 * flags of the setup and its lists. Writing false to IsChanged pushes the clear downward to the
 * same objects, so a caller clears it once after saving. The two exception types report a period
 * list or a setup that could not be found.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Calmeria.Cargo.Konfigurasjon;
using SupportLibrary.Exceptions;
using SupportLibrary.SupportLib;

namespace Calmeria.Cargo
{
    /// <summary>
    /// Serializable data holder for one application setup. Every tracked setter sets the changed
    /// flag only when the new value differs from the stored one, so assigning the same value again
    /// never marks the setup as changed.
    /// </summary>
    [Serializable()]
    public class ApplikasjonOppsettCargo : IOppsett
    {
        /// <summary>
        /// The parameterless constructor keeps the field defaults: OppsettId -1 (so IsNew is true),
        /// a 30 session timeout, language "nb-no" and an empty menu list, so MenyListe is never
        /// null here.
        /// </summary>
        public ApplikasjonOppsettCargo()
        {
            // A list created here can later be swapped through MenyListe without the setup reading
            // as changed, because that setter leaves the changed flag alone.
            _menyListe = new IdOgStrengListe();
        }
        /// <summary>
        /// This constructor does not create a menu list, so MenyListe stays null until it is
        /// assigned. The changed flag starts false, so a setup loaded with these values reads as
        /// unchanged.
        /// </summary>
        public ApplikasjonOppsettCargo(int oppsettId,
                                       int startSide,
                                       bool tilgangTilGodkjenning,
                                       bool tilgangTilKorrigering,
                                       bool gangtidLeggsBarePaaInn,
                                       int gangtidInn,
                                       int gangtidUt,
                                       int startUpTimeTerminal,
                                       int sessionTimeOut,
                                       int nrOfDaysForHistoricalEditing,
                                       bool brukerTillegg,
                                       bool accessToMaintenanceExtras,
                                       string spraakKode,
                                       string navn,
                                       string brukerId,
                                       DateTime sistEndret,
                                       bool kanBrukesAvAndre,
                                       string lastModifiedBy,
                                       bool maaHaStemplingFoerGodkjenning,
                                       bool minWinTidForVisuallyImpaired,
                                       bool showJobResultsInMinWinTid,
                                       bool showKstedResultsInMinWinTid,
                                       bool includeManagerFunctionality,
                                       bool allowInternetAccess,
                                       bool allowEditCalculationScheme,
                                       bool mandatoryCorrectionComment,
                                       bool isManagerSetup,
                                       int overviewCategory1,
                                       int overviewCategory2,
                                       int overviewCategory3,
                                       int overviewCategory4,
                                       bool sendAbsencesToOutlook,
                                       bool sendAbsencesToOutlookAfterManagerApproval,
                                       bool emailNotificationOnSaveAbsence,
                                       bool isStaffingEmployee,
                                       bool accessToEmployeeStatuses,
                                       bool accessToAllEmployeesInStatus,
                                       bool canEnterSelfDefinedInfo,
                                       bool enableAMLStatusDisplay,
                                       bool twoFactorAuthRequired,
                                       bool allowOnlyRegistrationFromInternet,
                                       bool canEditChildren,
                                       int? defaultDashboardSetup)
        {
            // Every field is written directly instead of through its property. None of the
            // old-versus-new comparisons run, and none of these assignments raise the changed
            // flag.
            _oppsettId = oppsettId;
            _startSide = startSide;
            _tilgangTilGodkjenning = tilgangTilGodkjenning;
            _tilgangTilKorrigering = tilgangTilKorrigering;
            _gangtidLeggsBarePaaInn = gangtidLeggsBarePaaInn;
            _gangtidInn = gangtidInn;
            _gangtidUt = gangtidUt;
            _startUpTimeTerminal = startUpTimeTerminal;
            _brukerTillegg = brukerTillegg;
            _accessToMaintenanceExtras = accessToMaintenanceExtras;
            // Whatever is passed replaces the "nb-no" default, including null. Spraakkode then
            // returns exactly that value.
            _spraakkode = spraakKode;
            _navn = navn;
            // BrukerJobb and BrukerKostnadssted are always false after this constructor, whatever
            // the stored setup held; their setters can still change them afterwards.
            _brukerJobb = false; // denne er ikke i bruk lenger
            // No range check is made, so 0 or a negative timeout replaces the default of 30
            // unchanged.
            _sessionTimeOut = sessionTimeOut;
            _nrOfDaysForHistoricalEditing = nrOfDaysForHistoricalEditing;
            _brukerKostnadssted = false; // denne er ikke i bruk lenger
            _brukerId = brukerId;
            // Set after the plain field assignments, which bypass the setters, so the freshly
            // built object starts unchanged.
            _isChanged = false;
            // Written to the field because the SistEndret setter raises the changed flag on every
            // call, even when the date is the same.
            _sistEndret = sistEndret;
            _kanBrukesAvAndre = kanBrukesAvAndre;
            _lastModifiedBy = lastModifiedBy;
            _maaHaStemlingFoerGodkjenning = maaHaStemplingFoerGodkjenning;
            _minWinTidForVisuallyImpaired = minWinTidForVisuallyImpaired;
            _showJobResultsInMinWinTid = showJobResultsInMinWinTid;
            _showKstedResultsInMinWinTid = showKstedResultsInMinWinTid;
            _includeManagerFunctionality = includeManagerFunctionality;
            _allowInternetAccess = allowInternetAccess;
            _allowEditCalculationScheme = allowEditCalculationScheme;
            _mandatoryCorrectionComment = mandatoryCorrectionComment;
            // Stored independently of accessToAllEmployeesInStatus. The two are combined only when
            // AccessToAllEmployeesInStatus is read, so the order of these two assignments has no
            // effect.
            _isManagerSetup = isManagerSetup;
            _overviewCategory1 = overviewCategory1;
            _overviewCategory2 = overviewCategory2;
            _overviewCategory3 = overviewCategory3;
            _overviewCategory4 = overviewCategory4;
            _sendAbsencesToOutlook = sendAbsencesToOutlook;
            _sendAbsencesToOutlookAfterManagerApproval = sendAbsencesToOutlookAfterManagerApproval;
            _emailNotificationOnSaveAbsence = emailNotificationOnSaveAbsence;
            _isStaffingEmployee = isStaffingEmployee;
            _accessToEmployeeStatuses = accessToEmployeeStatuses;
            _accessToAllEmployeesInStatus = accessToAllEmployeesInStatus;
            _canEnterSelfDefinedInfo = canEnterSelfDefinedInfo;
            _enableAMLStatusDisplay = enableAMLStatusDisplay;
            _twoFactorAuthRequired = twoFactorAuthRequired;
            _allowOnlyRegistrationFromInternet = allowOnlyRegistrationFromInternet;
            _canEditChildren = canEditChildren;
            // A null value is stored as it is. DefaultDashboardSetup later compares nullable
            // values, where null against null counts as equal.
            _defaultDashboardSetup = defaultDashboardSetup;
        }

        #region PRIVATE MEMBERS

        /// <summary>
        /// Each backing field is read and written by one property of similar name. The full
        /// constructor assigns every one of them except _menyListe.
        /// </summary>
        private int _startSide;
        private bool _tilgangTilGodkjenning;
        private bool _tilgangTilKorrigering;
        private int _gangtidInn;
        private int _gangtidUt;
        private int _startUpTimeTerminal;
        private bool _gangtidLeggsBarePaaInn;
        /// <summary>
        /// These defaults apply only through the parameterless constructor; the full constructor
        /// overwrites them.
        /// </summary>
        private int _sessionTimeOut = 30;
        private int _nrOfDaysForHistoricalEditing;
        private bool _brukerKostnadssted;
        private bool _brukerJobb;
        private bool _brukerTillegg;
        private bool _accessToMaintenanceExtras;
        private string _spraakkode = "nb-no";
        private string _navn;
        private string _brukerId;
        /// <summary>
        /// Null after the full constructor until MenyListe is assigned. IsChanged checks for null
        /// before asking the list for its flag.
        /// </summary>
        private IdOgStrengListe _menyListe;
        /// <summary>
        /// -1 marks a setup that has not yet been given an id; IsNew depends on this exact value.
        /// </summary>
        private int _oppsettId = -1;
        private bool _kanBrukesAvAndre;
        private string _lastModifiedBy;
        private bool _maaHaStemlingFoerGodkjenning;
        private bool _minWinTidForVisuallyImpaired;
        private bool _includeManagerFunctionality;
        private bool _showJobResultsInMinWinTid;
        private bool _showKstedResultsInMinWinTid;
        private bool _sendAbsencesToOutlook;
        private bool _sendAbsencesToOutlookAfterManagerApproval;
        private bool _allowInternetAccess;
        private bool _allowOnlyRegistrationFromInternet;
        private bool _allowEditCalculationScheme;
        private bool _mandatoryCorrectionComment;
        private bool _isManagerSetup;
        private int _overviewCategory1;
        private int _overviewCategory2;
        private int _overviewCategory3;
        private int _overviewCategory4;
        private int? _defaultDashboardSetup;
        private bool _emailNotificationOnSaveAbsence;
        private bool _canEnterSelfDefinedInfo;
        /// <summary>
        /// Shared by all tracked setters, which only ever set it to true. Only the constructors and
        /// the IsChanged setter can set it back to false.
        /// </summary>
        private bool _isChanged;
        /// <summary>
        /// The start value is the WinTid minimum date rather than DateTime.MinValue, so code
        /// comparing against "never changed" must use the same constant.
        /// </summary>
        private DateTime _sistEndret = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
        private bool _isStaffingEmployee;
        private bool _accessToEmployeeStatuses;
        private bool _accessToAllEmployeesInStatus;
        private bool _twoFactorAuthRequired;
        private bool _enableAMLStatusDisplay;
        private bool _canEditChildren;

        #endregion

        #region PUBLIC PROPERTIES

        /// <summary>
        /// Changing the id marks the setup as changed and also moves IsNew. For example, giving a
        /// new setup id 12 makes IsNew false, and writing -1 back makes it true again.
        /// </summary>
        public int OppsettId
        {
            get { return _oppsettId; }
            set
            {
                if (value != _oppsettId)
                {
                    _oppsettId = value;
                    _isChanged = true;
                }
            }
        }

        /// <summary>
        /// Like the other tracked flags, this one changes IsChanged only when the new value
        /// differs. For example, writing true over true leaves the setup unchanged.
        /// </summary>
        public bool IsStaffingEmployee
        {
            get { return _isStaffingEmployee; }
            set
            {
                if (value != _isStaffingEmployee)
                {
                    _isStaffingEmployee = value;
                    _isChanged = true;
                }
            }
        }

        public bool AccessToEmployeeStatuses
        {
            get { return _accessToEmployeeStatuses; }
            set
            {
                if (value != _accessToEmployeeStatuses)
                {
                    _accessToEmployeeStatuses = value;
                    _isChanged = true;
                }
            }
        }

        /// <summary>
        /// Reads true only when the setup is also a manager setup. The stored flag is kept as set,
        /// so turning IsManagerSetup off and on again restores the earlier answer without another
        /// write here.
        /// </summary>
        public bool AccessToAllEmployeesInStatus
        {
            get { return _accessToAllEmployeesInStatus && IsManagerSetup; }
            set
            {
                // The comparison uses the stored field, not the combined getter. Example: stored
                // false and IsManagerSetup false; setting true stores true and marks the setup
                // changed, yet reading the property still returns false.
                if (value != _accessToAllEmployeesInStatus)
                {
                    _accessToAllEmployeesInStatus = value;
                    _isChanged = true;
                }
            }
        }

        public int? DefaultDashboardSetup
        {
            get { return _defaultDashboardSetup; }
            set
            {
                // The lifted != on int? treats null against 5 as different, so the setup is marked
                // changed. Null against null is equal and leaves the flag alone.
                if (value != _defaultDashboardSetup)
                {
                    _defaultDashboardSetup = value;
                    _isChanged = true;
                }
            }
        }

        public bool TwoFactorAuthRequired
        {
            get { return _twoFactorAuthRequired; }
            set
            {
                if (value != _twoFactorAuthRequired)
                {
                    _twoFactorAuthRequired = value;
                    _isChanged = true;
                }
            }
        }

        /// <summary>
        /// The setup counts as changed when its own fields changed or when the menu list reports a
        /// change. Reading the property copies a menu-list change into the local flag, so after
        /// that the setup stays changed even if only the list's flag is cleared later.
        /// </summary>
        public bool IsChanged
        {
            get
            {
                // The menu list is asked for its flag on every read. A change in the list made
                // after the setup was cleared is therefore picked up by the next read.
                if (_menyListe != null && _menyListe.IsChanged)
                {
                    _isChanged = true;
                }
                return _isChanged;
            }
            set
            {
                // Clearing the flag also clears the menu list's flag; otherwise the next read
                // would set the setup back to changed. Setting it to true leaves the list's flag
                // as it is.
                if (!value && _menyListe != null)
                {
                    _menyListe.IsChanged = false;
                }
                _isChanged = value;
            }
        }

        public bool TilgangTilGodkjenning
        {
            get { return _tilgangTilGodkjenning; }
            set
            {
                if (value != _tilgangTilGodkjenning)
                {
                    _tilgangTilGodkjenning = value;
                    _isChanged = true;
                }
            }
        }

        public bool TilgangTilKorrigering
        {
            get { return _tilgangTilKorrigering; }
            set
            {
                if (value != _tilgangTilKorrigering)
                {
                    _tilgangTilKorrigering = value;
                    _isChanged = true;
                }
            }
        }

        /// <summary>
        /// The full constructor always leaves this false. Setting it to true afterwards is a real
        /// change and marks the setup as changed.
        /// </summary>
        public bool BrukerKostnadssted
        {
            get { return _brukerKostnadssted; }
            set
            {
                if (value != _brukerKostnadssted)
                {
                    _brukerKostnadssted = value;
                    _isChanged = true;
                }
            }
        }

        /// <summary>
        /// Same rule as BrukerKostnadssted: the full constructor leaves this false, so writing true
        /// here marks the setup as changed.
        /// </summary>
        public bool BrukerJobb
        {
            get { return _brukerJobb; }
            set
            {
                if (value != _brukerJobb)
                {
                    _brukerJobb = value;
                    _isChanged = true;
                }
            }
        }

        public bool BrukerTillegg
        {
            get { return _brukerTillegg; }
            set
            {
                if (value != _brukerTillegg)
                {
                    _brukerTillegg = value;
                    _isChanged = true;
                }
            }
        }

        public bool AccessToMaintenanceExtras
        {
            get => _accessToMaintenanceExtras;
            set
            {
                if (value != _accessToMaintenanceExtras)
                {
                    _accessToMaintenanceExtras = value;
                    _isChanged = true;
                }
            }
        }

        /// <summary>
        /// No check is made that the value names an existing page. Any int is stored, and only a
        /// different value marks the setup as changed.
        /// </summary>
        public int StartSide
        {
            get { return _startSide; }
            set
            {
                if (value != _startSide)
                {
                    _startSide = value;
                    _isChanged = true;
                }
            }
        }

        public bool GangtidLeggesBarePaaInn
        {
            get { return _gangtidLeggsBarePaaInn; }
            set
            {
                if(value != _gangtidLeggsBarePaaInn)
                {
                    _gangtidLeggsBarePaaInn = value;
                    _isChanged = true;
                };
            }
        }

        /// <summary>
        /// Stored as given with no range check. GangtidUt and GangtidLeggesBarePaaInn are kept in
        /// separate fields and are not adjusted when this one changes.
        /// </summary>
        public int GangtidInn
        {
            get { return _gangtidInn; }
            set
            {
                if (value != _gangtidInn)
                {
                    _gangtidInn = value;
                    _isChanged = true;
                }
            }
        }

        public int GangtidUt
        {
            get { return _gangtidUt; }
            set
            {
                if (value != _gangtidUt)
                {
                    _gangtidUt = value;
                    _isChanged = true;
                }
            }
        }

        public int StartUpTimeTerminal
        {
            get { return _startUpTimeTerminal; }
            set
            {
                if (value != _startUpTimeTerminal)
                {
                    _startUpTimeTerminal = value;
                    _isChanged = true;
                }
            }
        }

        /// <summary>
        /// No bounds are enforced. For example, writing 0 over the default 30 is stored and marks
        /// the setup as changed.
        /// </summary>
        public int SessionTimeOut
        {
            get { return _sessionTimeOut; }
            set
            {
                if (value != _sessionTimeOut)
                {
                    _sessionTimeOut = value;
                    _isChanged = true;
                }
            }
        }

        /// <summary>
        /// Any int is accepted, including negative numbers. Only the comparison with the stored
        /// value decides whether the setup is marked as changed.
        /// </summary>
        public int NrOfDaysForHistoricalEditing
        {
            get { return _nrOfDaysForHistoricalEditing; }
            set
            {
                if (value != _nrOfDaysForHistoricalEditing)
                {
                    _nrOfDaysForHistoricalEditing = value;
                    _isChanged = true;
                }
            }
        }

        public string Spraakkode
        {
            get { return _spraakkode; }
            set
            {
                // String != compares the contents ordinally and is case-sensitive. "NB-NO" against
                // "nb-no" counts as a change, and so do null against "" and "" against null.
                if (value != _spraakkode)
                {
                    _spraakkode = value;
                    _isChanged = true;
                }
            }
        }

        public string Navn
        {
            get { return _navn; }
            set
            {
                // Uses the same ordinal string comparison as Spraakkode. Assigning an equal string
                // in a new instance does not mark the setup as changed.
                if (value != _navn)
                {
                    _navn = value;
                    _isChanged = true;
                }
            }
        }

        public string BrukerId
        {
            get { return _brukerId; }
            set
            {
                // Null and empty strings are different values here, so swapping one for the other
                // marks the setup as changed.
                if (value != _brukerId)
                {
                    _brukerId = value;
                    _isChanged = true;
                }
            }
        }

        /// <summary>
        /// Replacing the menu list does not mark the setup as changed; only a change reported by
        /// the list itself does.
        /// </summary>
        public IdOgStrengListe MenyListe
        {
            // Returns the live list object rather than a copy. Edits made through it reach
            // IsChanged only through the list's own changed flag.
            get { return _menyListe; }
            set { _menyListe = value; }
        }

        /// <summary>
        /// True only while OppsettId is still -1; any other id, including 0, counts as an existing
        /// setup.
        /// </summary>
        public bool IsNew
        {
            get
            {
                if (_oppsettId == -1)
                    return true;
                return false;
            }
        }

        /// <summary>
        /// Unlike the other setters, this one marks the setup as changed even when the same date is
        /// assigned again.
        /// </summary>
        public DateTime SistEndret
        {
            get { return _sistEndret; }
            set
            {
                // Because every write raises the flag, a caller that stamps the date during a save
                // has to do so before clearing IsChanged. Otherwise the setup reads as changed
                // straight after saving.
                _sistEndret = value;
                _isChanged = true;
            }
        }

        public bool KanBrukesAvAndre
        {
            get { return _kanBrukesAvAndre; }
            set
            {
                if (value != _kanBrukesAvAndre)
                {
                    _kanBrukesAvAndre = value;
                    _isChanged = true;
                }
            }
        }

        public string LastModifiedBy
        {
            get { return _lastModifiedBy; }
            set
            {
                // Compared like the other strings, by content and case. Writing the same user name
                // again leaves the changed flag as it was.
                if (value != _lastModifiedBy)
                {
                    _lastModifiedBy = value;
                    _isChanged = true;
                }
            }
        }

        /// <summary>
        /// The property name and the field name are spelled differently. The setter still follows
        /// the same compare-then-flag pattern as the rest.
        /// </summary>
        public bool MaaHaStemplingFoerGodkjenning
        {
            get { return _maaHaStemlingFoerGodkjenning; }
            set
            {
                if (value != _maaHaStemlingFoerGodkjenning)
                {
                    _maaHaStemlingFoerGodkjenning = value;
                    _isChanged = true;
                }
            }
        }

        public bool MinWinTidForVisuallyImpaired
        {
            get { return _minWinTidForVisuallyImpaired; }
            set
            {
                if (value != _minWinTidForVisuallyImpaired)
                {
                    _minWinTidForVisuallyImpaired = value;
                    _isChanged = true;
                }
            }
        }

        public bool IncludeManagerFunctionality
        {
            get { return _includeManagerFunctionality; }
            set
            {
                if (value != _includeManagerFunctionality)
                {
                    _includeManagerFunctionality = value;
                    _isChanged = true;
                }
            }
        }

        public bool ShowJobResultsInMinWinTid
        {
            get { return _showJobResultsInMinWinTid; }
            set
            {
                if (value != _showJobResultsInMinWinTid)
                {
                    _showJobResultsInMinWinTid = value;
                    _isChanged = true;
                }
            }
        }

        public bool ShowKstedResultsInMinWinTid
        {
            get { return _showKstedResultsInMinWinTid; }
            set
            {
                if (value != _showKstedResultsInMinWinTid)
                {
                    _showKstedResultsInMinWinTid = value;
                    _isChanged = true;
                }
            }
        }

        public bool AllowInternetAccess
        {
            get { return _allowInternetAccess; }
            set
            {
                if (value != _allowInternetAccess)
                {
                    _allowInternetAccess = value;
                    _isChanged = true;
                }
            }
        }

        public bool AllowOnlyRegistrationFromInternet
        {
            get { return _allowOnlyRegistrationFromInternet; }
            set
            {
                if (value != _allowOnlyRegistrationFromInternet)
                {
                    _allowOnlyRegistrationFromInternet = value;
                    _isChanged = true;
                }
            }
        }

        public bool AllowEditCalculationScheme
        {
            get { return _allowEditCalculationScheme; }
            set
            {
                if (value != _allowEditCalculationScheme)
                {
                    _allowEditCalculationScheme = value;
                    _isChanged = true;
                }
            }
        }

        public bool MandatoryCorrectionComment
        {
            get { return _mandatoryCorrectionComment; }
            set
            {
                if (value != _mandatoryCorrectionComment)
                {
                    _mandatoryCorrectionComment = value;
                    _isChanged = true;
                }
            }
        }

        /// <summary>
        /// Turning this off also makes AccessToAllEmployeesInStatus read false, without raising the
        /// flag a second time. The stored value behind that property is left untouched.
        /// </summary>
        public bool IsManagerSetup
        {
            get { return _isManagerSetup; }
            set
            {
                if (value != _isManagerSetup)
                {
                    _isManagerSetup = value;
                    _isChanged = true;
                }
            }
        }

        /// <summary>
        /// Each of the four overview categories is a separate int with no range check. Changing one
        /// of them does not affect the other three.
        /// </summary>
        public int OverviewCategory1
        {
            get { return _overviewCategory1; }
            set
            {
                if (value != _overviewCategory1)
                {
                    _overviewCategory1 = value;
                    _isChanged = true;
                }
            }
        }

        public int OverviewCategory2
        {
            get { return _overviewCategory2; }
            set
            {
                if (value != _overviewCategory2)
                {
                    _overviewCategory2 = value;
                    _isChanged = true;
                }
            }
        }

        public int OverviewCategory3
        {
            get { return _overviewCategory3; }
            set
            {
                if (value != _overviewCategory3)
                {
                    _overviewCategory3 = value;
                    _isChanged = true;
                }
            }
        }

        public int OverviewCategory4
        {
            get { return _overviewCategory4; }
            set
            {
                if (value != _overviewCategory4)
                {
                    _overviewCategory4 = value;
                    _isChanged = true;
                }
            }
        }

        /// <summary>
        /// Stored independently of SendAbsencesToOutlookAfterManagerApproval. Nothing here keeps
        /// the two consistent when one of them changes.
        /// </summary>
        public bool SendAbsencesToOutlook
        {
            get { return _sendAbsencesToOutlook; }
            set
            {
                if (value != _sendAbsencesToOutlook)
                {
                    _sendAbsencesToOutlook = value;
                    _isChanged = true;
                }
            }
        }

        public bool SendAbsencesToOutlookAfterManagerApproval
        {
            get { return _sendAbsencesToOutlookAfterManagerApproval; }
            set
            {
                if (value != _sendAbsencesToOutlookAfterManagerApproval)
                {
                    _sendAbsencesToOutlookAfterManagerApproval = value;
                    _isChanged = true;
                }
            }
        }

        public bool EmailNotificationOnSaveAbsence
        {
            get { return _emailNotificationOnSaveAbsence; }
            set
            {
                if (value != _emailNotificationOnSaveAbsence)
                {
                    _emailNotificationOnSaveAbsence = value;
                    _isChanged = true;
                }
            }
        }

        /// <summary>
        /// The property name differs from the field and the constructor parameter, but the same
        /// compare-then-flag rule applies.
        /// </summary>
        public bool CanEnterSelfDefinedInformation
        {
            get { return _canEnterSelfDefinedInfo; }
            set
            {
                if (value != _canEnterSelfDefinedInfo)
                {
                    _canEnterSelfDefinedInfo = value;
                    _isChanged = true;
                }
            }
        }

        public bool EnableAMLStatusDisplay
        {
            get { return _enableAMLStatusDisplay; }
            set
            {
                if (value != _enableAMLStatusDisplay)
                {
                    _enableAMLStatusDisplay = value;
                    _isChanged = true;
                }
            }
        }

        /// <summary>
        /// This is the last tracked setter. As with the others, writing the value already stored
        /// leaves IsChanged untouched.
        /// </summary>
        public bool CanEditChildren
        {
            get { return _canEditChildren; }
            set
            {
                if (value != _canEditChildren)
                {
                    _canEditChildren = value;
                    _isChanged = true;
                }
            }
        }

        #endregion

        /// <summary>
        /// Always reports the type that includes relations, although this class holds only the
        /// setup without its lists.
        /// </summary>
        public string OppsettType
        {
            // Enum ToString returns the member's name, so callers receive that name as text and
            // not its numeric value.
            get { return oppsettCargoTypeEnum.ApplicationSettingsWithRelations.ToString(); }
        }
    }

    /// <summary>
    /// Groups an application setup with the code lists, result setup list and notification settings
    /// that belong to it, and tracks changes across all of them.
    /// </summary>
    [Serializable()]
    public class ApplikasjonOppsettMedRelasjonerCargo
    {
        /// <summary>
        /// Leaves every property null and the flag false. The setup and the four code lists must be
        /// assigned before IsChanged is read or written, since both accessors use them without null
        /// checks.
        /// </summary>
        public ApplikasjonOppsettMedRelasjonerCargo()
        {

        }

        /// <summary>
        /// Every list is stored as given. IsChanged reads the setup and four of the lists without
        /// null checks, so all of them must be set before change tracking is used.
        /// </summary>
        public ApplikasjonOppsettMedRelasjonerCargo(ApplikasjonOppsettCargo aoc,
            IdOgStrengListe otKodeListe,
            IdOgStrengListe fravaerKodeListe,
            StringIdOgStringListe variableTilleggListe,
            StringIdOgStringListe stemplingTypeListe,
            ResultatOppsettListe resultatOppsettListe,
            List<ApplikasjonOppsettNotifCargo> notifications)
        {
            // The setup object and the notification list are reference types, so the wrapper and
            // the caller share them. Later edits made through either side are seen by both.
            ApplikasjonOppsettCargoUtenRelasjoner = aoc;
            OTKodeliste = otKodeListe;
            FravaerKodeListe = fravaerKodeListe;
            VariableTilleggListe = variableTilleggListe;
            StemplingTypeListe = stemplingTypeListe;
            ResultatOppsettListe = resultatOppsettListe;
            Notifications = notifications;
            // Set last so the grouping starts unchanged, although the setup and lists passed in
            // keep their own flags.
            _isChanged = false;
        }

        #region PRIVATE MEMBERS

        /// <summary>
        /// A sticky flag: once the getter has seen a change in any contained object, it stays true
        /// until false is written to IsChanged.
        /// </summary>
        private bool _isChanged;

        #endregion

        #region PUBLIC PROPERTIES

        public ApplikasjonOppsettCargo ApplikasjonOppsettCargoUtenRelasjoner { get; set; }

        public bool IsChanged
        {
            get
            {
                // Notifications are not checked here, so changes made only in them do not make
                // the grouping read as changed.
                if (ApplikasjonOppsettCargoUtenRelasjoner.IsChanged ||
                    (ResultatOppsettListe != null && ResultatOppsettListe.IsChanged) ||
                    OTKodeliste.IsChanged ||
                    FravaerKodeListe.IsChanged ||
                    VariableTilleggListe.IsChanged ||
                    StemplingTypeListe.IsChanged)
                {
                    // Example: only FravaerKodeListe reports a change. The grouping then reads
                    // true, and it keeps reading true even after that list's flag is cleared
                    // directly. It only reads false again after false is written to this property.
                    _isChanged = true;
                }
                return _isChanged;
            }
            set
            {
                // Clearing cascades to the setup and to every list; setting true changes only the
                // local flag.
                if (!value)
                {
                    // Writing false here also clears the setup's menu list through the setup's own
                    // setter. The Notifications list has no flag, so nothing is cleared there.
                    ApplikasjonOppsettCargoUtenRelasjoner.IsChanged = false;
                    OTKodeliste.IsChanged = false;
                    FravaerKodeListe.IsChanged = false;
                    VariableTilleggListe.IsChanged = false;
                    StemplingTypeListe.IsChanged = false;
                    ResultatOppsettListe.IsChanged = false;
                }
                // Writing true sets only this local flag. The setup and the lists keep their own
                // flags, so reading them directly may still show false.
                _isChanged = value;
            }
        }

        public IdOgStrengListe OTKodeliste { get; set; }

        public IdOgStrengListe FravaerKodeListe { get; set; }

        public StringIdOgStringListe VariableTilleggListe { get; set; }

        public StringIdOgStringListe StemplingTypeListe { get; set; }

        public ResultatOppsettListe ResultatOppsettListe { get; set; }
        
        /// <summary>
        /// Neither constructor assigns this list, and IsChanged ignores it. Changes to it are never
        /// reported as changes to the grouping.
        /// </summary>
        public List<int> AvailableCalculationSchemeIds { get; set; }
        public List<ApplikasjonOppsettNotifCargo> Notifications { get; set; }

        /// <summary>
        /// A notification type with no entry in the list counts as enabled; when there are several
        /// entries for a type, only the first one decides. Notifications must not be null.
        /// </summary>
        public bool NotificationEnabled(NotificationTypeEnum notificationType)
        {
            // The cast compares the enum's numeric value with the stored int. Example: with an
            // empty list, Exists is false and the method returns true without calling First.
            return !Notifications.Exists(x => x.NotificationType == (int) notificationType) ||
                   Notifications.First(x => x.NotificationType == (int)notificationType).Enabled;
        }

        #endregion
    }

    /// <summary>
    /// Thrown when a period list cannot be found. The protected constructor lets the exception be
    /// rebuilt when it is deserialized.
    /// </summary>
    [Serializable()]
    public class CouldNotFindPeriodListException : WinTidApplicationException 
    {
        /// <summary>
        /// Hands the serialized data to the base exception, so the base class restores its state
        /// during deserialization.
        /// </summary>
        protected CouldNotFindPeriodListException
            (System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }

        public CouldNotFindPeriodListException() { }

        /// <summary>
        /// Only the inner exception is passed on. The message comes from whatever the base class
        /// builds.
        /// </summary>
        public CouldNotFindPeriodListException(Exception inner) : base(inner) { }

        public CouldNotFindPeriodListException(string message) : base(message) { }
        public CouldNotFindPeriodListException(string message, Exception inner) : base(message, inner) { }
    }

    /// <summary>
    /// Thrown when a setup cannot be found. The protected constructor lets the exception be rebuilt
    /// when it is deserialized.
    /// </summary>
    [Serializable()]
    public class CouldNotFindSetupException : WinTidApplicationException
    {
        /// <summary>
        /// Hands the serialized data to the base exception in the same way as
        /// CouldNotFindPeriodListException.
        /// </summary>
        protected CouldNotFindSetupException
            (System.Runtime.Serialization.SerializationInfo info,
            System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
        {
        }

        public CouldNotFindSetupException() { }

        public CouldNotFindSetupException(Exception inner) : base(inner) { }

        public CouldNotFindSetupException(string message) : base(message) { }
        /// <summary>
        /// Carries both a message and the inner exception to the base class, so the original cause
        /// stays attached when this exception is thrown.
        /// </summary>
        public CouldNotFindSetupException(string message, Exception inner) : base(message, inner) { }
    }
}
