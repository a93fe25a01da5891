/*
 * Exposes localized text entries as static read-only string properties. Each property looks up one
 * key in the class's ResourceManager, using the culture held in resourceCulture, and returns
 * whatever string that lookup yields. No property keeps state of its own. The only shared inputs
 * are ResourceManager and resourceCulture, so a change to resourceCulture changes the text that
 * every later read returns. No getter caches, formats or substitutes a value. Entries are ordered
 * alphabetically by key with case ignored, which is why keys spelled Wintid_ sit among their
 * WinTid_ neighbours.
 */
namespace Calmeria.Resources
{
    public partial class WinTid
    {
        /// <summary>
        /// The property has no setter. Its text can change only through the resource data stored
        /// under this key or through the value of resourceCulture at the moment of the read.
        /// </summary>
        public static string WinTid_Generell_Sok
        {
            // The getter runs on every read and performs a fresh lookup. No field stores the
            // result, so two reads separated by a change of resourceCulture can return different
            // text.
            get
            {
                // The key literal matches the property name letter for letter. Renaming the
                // property does not touch this string, so the literal, not the property name, is
                // what must agree with the entry in the resource data.
                return ResourceManager.GetString("WinTid_Generell_Sok", resourceCulture);
            }
        }
        /// <summary>
        /// SokAlle and SokIngenTreff are separate keys, not extensions of Sok. A lookup matches the
        /// whole key, so reading WinTid_Generell_Sok returns only the text stored under that exact
        /// key and never the text of either longer one.
        /// </summary>
        public static string WinTid_Generell_SokAlle
        {
            get
            {
                return ResourceManager.GetString("WinTid_Generell_SokAlle", resourceCulture);
            }
        }
        /// <summary>
        /// SokIngenTreff comes after SokAlle because, past the shared Sok stem, A sorts before I.
        /// Like every key here, it is looked up as one complete string and never by its stem.
        /// </summary>
        public static string WinTid_Generell_SokIngenTreff
        {
            get
            {
                return ResourceManager.GetString("WinTid_Generell_SokIngenTreff", resourceCulture);
            }
        }
        /// <summary>
        /// Son follows SokIngenTreff because, comparing Sok with Son, k sorts before n. Keeping a
        /// new key in this sequence means comparing it letter by letter the same way, with case
        /// ignored.
        /// </summary>
        public static string WinTid_Generell_Son
        {
            get
            {
                return ResourceManager.GetString("WinTid_Generell_Son", resourceCulture);
            }
        }
        /// <summary>
        /// Because this getter is static, it can reach only static members, so resourceCulture must
        /// itself be static. The single culture value it holds is shared by every caller of every
        /// property in this class.
        /// </summary>
        public static string WinTid_Generell_Sortering
        {
            get
            {
                return ResourceManager.GetString("WinTid_Generell_Sortering", resourceCulture);
            }
        }
        public static string WinTid_Generell_Staffing
        {
            get
            {
                return ResourceManager.GetString("WinTid_Generell_Staffing", resourceCulture);
            }
        }
        /// <summary>
        /// The getter returns the string exactly as the lookup gives it, with no formatting,
        /// trimming or substitution. Any further shaping of the text is up to the caller.
        /// </summary>
        public static string WinTid_Generell_StaffingLicenseExceededWhenSelectingSetup
        {
            get
            {
                return ResourceManager.GetString("WinTid_Generell_StaffingLicenseExceededWhenSelectingSetup", resourceCulture);
            }
        }
        /// <summary>
        /// WithThisSetup and WhenSelectingSetup share the StaffingLicenseExceeded stem but are
        /// looked up independently. Editing the text of one entry has no effect on what the other
        /// property returns.
        /// </summary>
        public static string WinTid_Generell_StaffingLicenseExceededWithThisSetup
        {
            get
            {
                return ResourceManager.GetString("WinTid_Generell_StaffingLicenseExceededWithThisSetup", resourceCulture);
            }
        }
        public static string WinTid_Generell_Status
        {
            get
            {
                return ResourceManager.GetString("WinTid_Generell_Status", resourceCulture);
            }
        }
        /// <summary>
        /// Statuses sorts after Status because a key that is a prefix of another comes first.
        /// StatusesSelected then follows Statuses for the same reason.
        /// </summary>
        public static string WinTid_Generell_Statuses
        {
            get
            {
                return ResourceManager.GetString("WinTid_Generell_Statuses", resourceCulture);
            }
        }
        public static string WinTid_Generell_StatusesSelected
        {
            get
            {
                return ResourceManager.GetString("WinTid_Generell_StatusesSelected", resourceCulture);
            }
        }
        public static string WinTid_Generell_Sum
        {
            get
            {
                return ResourceManager.GetString("WinTid_Generell_Sum", resourceCulture);
            }
        }
        /// <summary>
        /// The getter adds no substitute text of its own, so the caller receives exactly what the
        /// lookup returns for this key and the current culture.
        /// </summary>
        public static string WinTid_Generell_SykBarnepasser
        {
            get
            {
                return ResourceManager.GetString("WinTid_Generell_SykBarnepasser", resourceCulture);
            }
        }
        public static string WinTid_Generell_SyktBarn
        {
            get
            {
                return ResourceManager.GetString("WinTid_Generell_SyktBarn", resourceCulture);
            }
        }
        public static string WinTid_Generell_TheFollowingPositionsDataWillBeRemoved
        {
            get
            {
                return ResourceManager.GetString("WinTid_Generell_TheFollowingPositionsDataWillBeRemoved", resourceCulture);
            }
        }
        public static string WinTid_Generell_ThePasswordAndConfirmationPasswordDoNotMatch
        {
            get
            {
                return ResourceManager.GetString("WinTid_Generell_ThePasswordAndConfirmationPasswordDoNotMatch", resourceCulture);
            }
        }
        public static string WinTid_Generell_ThePasswordMustBeAtLeastCharactersLong
        {
            get
            {
                return ResourceManager.GetString("WinTid_Generell_ThePasswordMustBeAtLeastCharactersLong", resourceCulture);
            }
        }
        public static string WinTid_Generell_ThisChangeWouldDeleteOnlyPrimaryPosition
        {
            get
            {
                return ResourceManager.GetString("WinTid_Generell_ThisChangeWouldDeleteOnlyPrimaryPosition", resourceCulture);
            }
        }
        public static string WinTid_Generell_ThisDateCantBeSelected
        {
            get
            {
                return ResourceManager.GetString("WinTid_Generell_ThisDateCantBeSelected", resourceCulture);
            }
        }
        public static string WinTid_Generell_ThisDayAlreadyHasAnAbsence
        {
            get
            {
                return ResourceManager.GetString("WinTid_Generell_ThisDayAlreadyHasAnAbsence", resourceCulture);
            }
        }
        /// <summary>
        /// The digit in 2FA is part of the key literal. Lookups compare the whole string, so the
        /// entry in the resource data must have the same characters in the same positions.
        /// </summary>
        public static string WinTid_Generell_ThisUserAlreadyHas2FAEntry
        {
            get
            {
                return ResourceManager.GetString("WinTid_Generell_ThisUserAlreadyHas2FAEntry", resourceCulture);
            }
        }
        public static string WinTid_Generell_ThisZoneIsOverlapping
        {
            get
            {
                return ResourceManager.GetString("WinTid_Generell_ThisZoneIsOverlapping", resourceCulture);
            }
        }
        /// <summary>
        /// Tid comes after ThisZoneIsOverlapping because, with case ignored, the h of This sorts
        /// before the i of Tid. The Ti keys that follow are ordered the same way through Til, Tim
        /// and Tir.
        /// </summary>
        public static string WinTid_Generell_Tid
        {
            get
            {
                return ResourceManager.GetString("WinTid_Generell_Tid", resourceCulture);
            }
        }
        public static string WinTid_Generell_Til
        {
            get
            {
                return ResourceManager.GetString("WinTid_Generell_Til", resourceCulture);
            }
        }
        public static string WinTid_Generell_Tilbake
        {
            get
            {
                return ResourceManager.GetString("WinTid_Generell_Tilbake", resourceCulture);
            }
        }
        public static string WinTid_Generell_Tillegg
        {
            get
            {
                return ResourceManager.GetString("WinTid_Generell_Tillegg", resourceCulture);
            }
        }
        public static string WinTid_Generell_Tilleggbeskrivelse
        {
            get
            {
                return ResourceManager.GetString("WinTid_Generell_Tilleggbeskrivelse", resourceCulture);
            }
        }
        public static string WinTid_Generell_Tilstede
        {
            get
            {
                return ResourceManager.GetString("WinTid_Generell_Tilstede", resourceCulture);
            }
        }
        public static string WinTid_Generell_Timer
        {
            get
            {
                return ResourceManager.GetString("WinTid_Generell_Timer", resourceCulture);
            }
        }
        /// <summary>
        /// TimeZones comes after Timer only when case is ignored. In an ordinal comparison, capital
        /// Z sorts before lower-case r, so this pair shows that the ordering is case-insensitive.
        /// </summary>
        public static string WinTid_Generell_TimeZones
        {
            get
            {
                return ResourceManager.GetString("WinTid_Generell_TimeZones", resourceCulture);
            }
        }
        public static string WinTid_Generell_Tir
        {
            get
            {
                return ResourceManager.GetString("WinTid_Generell_Tir", resourceCulture);
            }
        }
        public static string WinTid_Generell_Tittel
        {
            get
            {
                return ResourceManager.GetString("WinTid_Generell_Tittel", resourceCulture);
            }
        }
        public static string WinTid_Generell_Tomdato
        {
            get
            {
                return ResourceManager.GetString("WinTid_Generell_Tomdato", resourceCulture);
            }
        }
        public static string WinTid_Generell_Tomtid
        {
            get
            {
                return ResourceManager.GetString("WinTid_Generell_Tomtid", resourceCulture);
            }
        }
        /// <summary>
        /// None of these lookups needs an instance of WinTid. The text can be read from static code
        /// without first creating an object of the class.
        /// </summary>
        public static string WinTid_Generell_TooMuchDataSelectDepartment
        {
            get
            {
                return ResourceManager.GetString("WinTid_Generell_TooMuchDataSelectDepartment", resourceCulture);
            }
        }
        public static string WinTid_Generell_Tor
        {
            get
            {
                return ResourceManager.GetString("WinTid_Generell_Tor", resourceCulture);
            }
        }
        public static string WinTid_Generell_TotalsOfClass
        {
            get
            {
                return ResourceManager.GetString("WinTid_Generell_TotalsOfClass", resourceCulture);
            }
        }
        public static string WinTid_Generell_TotalValue
        {
            get
            {
                return ResourceManager.GetString("WinTid_Generell_TotalValue", resourceCulture);
            }
        }
        public static string WinTid_Generell_TreatmentDays
        {
            get
            {
                return ResourceManager.GetString("WinTid_Generell_TreatmentDays", resourceCulture);
            }
        }
        public static string WinTid_Generell_TryReimportAll
        {
            get
            {
                return ResourceManager.GetString("WinTid_Generell_TryReimportAll", resourceCulture);
            }
        }
        public static string WinTid_Generell_TwoFactorAuth
        {
            get
            {
                return ResourceManager.GetString("WinTid_Generell_TwoFactorAuth", resourceCulture);
            }
        }
        public static string WinTid_Generell_Type
        {
            get
            {
                return ResourceManager.GetString("WinTid_Generell_Type", resourceCulture);
            }
        }
        /// <summary>
        /// TypeNumber directly follows Type because the shorter key is a prefix of the longer one.
        /// The same pairing appears with Uke and Ukedag just below.
        /// </summary>
        public static string WinTid_Generell_TypeNumber
        {
            get
            {
                return ResourceManager.GetString("WinTid_Generell_TypeNumber", resourceCulture);
            }
        }
        public static string WinTid_Generell_Uke
        {
            get
            {
                return ResourceManager.GetString("WinTid_Generell_Uke", resourceCulture);
            }
        }
        public static string WinTid_Generell_Ukedag
        {
            get
            {
                return ResourceManager.GetString("WinTid_Generell_Ukedag", resourceCulture);
            }
        }
        public static string WinTid_Generell_UnderstandThatDeletedDataCannotBeRecovered
        {
            get
            {
                return ResourceManager.GetString("WinTid_Generell_UnderstandThatDeletedDataCannotBeRecovered", resourceCulture);
            }
        }
        public static string WinTid_Generell_Unlimited
        {
            get
            {
                return ResourceManager.GetString("WinTid_Generell_Unlimited", resourceCulture);
            }
        }
        /// <summary>
        /// The getter holds no lock and has no mutable field of its own. Concurrent reads meet only
        /// in ResourceManager and resourceCulture, so how they behave together depends on those two
        /// members.
        /// </summary>
        public static string WinTid_Generell_UnrelatedManagerEmployeeSameEmails
        {
            get
            {
                return ResourceManager.GetString("WinTid_Generell_UnrelatedManagerEmployeeSameEmails", resourceCulture);
            }
        }
        public static string WinTid_Generell_UpdateList
        {
            get
            {
                return ResourceManager.GetString("WinTid_Generell_UpdateList", resourceCulture);
            }
        }
        public static string WinTid_Generell_UseSelectedSchemaForGeneratingCycle
        {
            get
            {
                return ResourceManager.GetString("WinTid_Generell_UseSelectedSchemaForGeneratingCycle", resourceCulture);
            }
        }
        public static string WinTid_Generell_Ut
        {
            get
            {
                return ResourceManager.GetString("WinTid_Generell_Ut", resourceCulture);
            }
        }
        public static string WinTid_Generell_Utvalg
        {
            get
            {
                return ResourceManager.GetString("WinTid_Generell_Utvalg", resourceCulture);
            }
        }
        public static string WinTid_Generell_ValidationFailure
        {
            get
            {
                return ResourceManager.GetString("WinTid_Generell_ValidationFailure", resourceCulture);
            }
        }
        public static string WinTid_Generell_Vedlikehold
        {
            get
            {
                return ResourceManager.GetString("WinTid_Generell_Vedlikehold", resourceCulture);
            }
        }
        /// <summary>
        /// The culture passed is the value of resourceCulture at the moment of this call, because
        /// the getter reads it afresh each time rather than capturing it once.
        /// </summary>
        public static string WinTid_Generell_Velg
        {
            get
            {
                return ResourceManager.GetString("WinTid_Generell_Velg", resourceCulture);
            }
        }
        public static string WinTid_Generell_VelgBruker
        {
            get
            {
                return ResourceManager.GetString("WinTid_Generell_VelgBruker", resourceCulture);
            }
        }
        public static string WinTid_Generell_VelgElement
        {
            get
            {
                return ResourceManager.GetString("WinTid_Generell_VelgElement", resourceCulture);
            }
        }
        public static string WinTid_Generell_VelgEnDag
        {
            get
            {
                return ResourceManager.GetString("WinTid_Generell_VelgEnDag", resourceCulture);
            }
        }
        public static string WinTid_Generell_VelgEnFravaerKode
        {
            get
            {
                return ResourceManager.GetString("WinTid_Generell_VelgEnFravaerKode", resourceCulture);
            }
        }
        public static string WinTid_Generell_VelgEnJobb
        {
            get
            {
                return ResourceManager.GetString("WinTid_Generell_VelgEnJobb", resourceCulture);
            }
        }
        public static string WinTid_Generell_VelgEnOTKode
        {
            get
            {
                return ResourceManager.GetString("WinTid_Generell_VelgEnOTKode", resourceCulture);
            }
        }
        public static string WinTid_Generell_VelgEnRegistreringsType
        {
            get
            {
                return ResourceManager.GetString("WinTid_Generell_VelgEnRegistreringsType", resourceCulture);
            }
        }
        /// <summary>
        /// This key starts with Wintid, with a lower-case t, and the property name repeats that
        /// spelling. The literal names the resource entry exactly as written, while the
        /// neighbouring keys use WinTid.
        /// </summary>
        public static string Wintid_Generell_VelgEtGyldigElement
        {
            get
            {
                return ResourceManager.GetString("Wintid_Generell_VelgEtGyldigElement", resourceCulture);
            }
        }
        /// <summary>
        /// With case ignored, VelgEtGyldigElement falls between VelgEnRegistreringsType and
        /// VelgEtKSted because Gy sorts before KS. That is why the differently cased key sits
        /// inside this run rather than at its end.
        /// </summary>
        public static string WinTid_Generell_VelgEtKSted
        {
            get
            {
                return ResourceManager.GetString("WinTid_Generell_VelgEtKSted", resourceCulture);
            }
        }
        public static string WinTid_Generell_VelgEtTillegg
        {
            get
            {
                return ResourceManager.GetString("WinTid_Generell_VelgEtTillegg", resourceCulture);
            }
        }
        public static string WinTid_Generell_VelgOppsett
        {
            get
            {
                return ResourceManager.GetString("WinTid_Generell_VelgOppsett", resourceCulture);
            }
        }
        public static string WinTid_Generell_VelgRapport
        {
            get
            {
                return ResourceManager.GetString("WinTid_Generell_VelgRapport", resourceCulture);
            }
        }
        public static string WinTid_Generell_Velkommen
        {
            get
            {
                return ResourceManager.GetString("WinTid_Generell_Velkommen", resourceCulture);
            }
        }
        public static string WinTid_Generell_Verdi
        {
            get
            {
                return ResourceManager.GetString("WinTid_Generell_Verdi", resourceCulture);
            }
        }
        public static string WinTid_Generell_VisAlle
        {
            get
            {
                return ResourceManager.GetString("WinTid_Generell_VisAlle", resourceCulture);
            }
        }
        public static string WinTid_Generell_Visning
        {
            get
            {
                return ResourceManager.GetString("WinTid_Generell_Visning", resourceCulture);
            }
        }
        public static string WinTid_Generell_Vrak
        {
            get
            {
                return ResourceManager.GetString("WinTid_Generell_Vrak", resourceCulture);
            }
        }
        public static string WinTid_Generell_WarningPendingChangesSaved
        {
            get
            {
                return ResourceManager.GetString("WinTid_Generell_WarningPendingChangesSaved", resourceCulture);
            }
        }
        public static string WinTid_Generell_WarningUnsavedChanges
        {
            get
            {
                return ResourceManager.GetString("WinTid_Generell_WarningUnsavedChanges", resourceCulture);
            }
        }
        public static string WinTid_Generell_WorkHoursAllowedPerDayExceededIfAssigning
        {
            get
            {
                return ResourceManager.GetString("WinTid_Generell_WorkHoursAllowedPerDayExceededIfAssigning", resourceCulture);
            }
        }
        public static string WinTid_Generell_WouldYouAlsoLikeToSetTheEmployeeEndDate
        {
            get
            {
                return ResourceManager.GetString("WinTid_Generell_WouldYouAlsoLikeToSetTheEmployeeEndDate", resourceCulture);
            }
        }
        public static string WinTid_Generell_WrongTwoFactorKeycode
        {
            get
            {
                return ResourceManager.GetString("WinTid_Generell_WrongTwoFactorKeycode", resourceCulture);
            }
        }
        public static string WinTid_Generell_XML
        {
            get
            {
                return ResourceManager.GetString("WinTid_Generell_XML", resourceCulture);
            }
        }
        public static string WinTid_Generell_YouCanOnlyDisableItFromHere
        {
            get
            {
                return ResourceManager.GetString("WinTid_Generell_YouCanOnlyDisableItFromHere", resourceCulture);
            }
        }
        public static string WinTid_Generell_YouDoNotHaveStaffing
        {
            get
            {
                return ResourceManager.GetString("WinTid_Generell_YouDoNotHaveStaffing", resourceCulture);
            }
        }
        public static string WinTid_Generell_YouMustSelectSetup
        {
            get
            {
                return ResourceManager.GetString("WinTid_Generell_YouMustSelectSetup", resourceCulture);
            }
        }
        public static string WinTid_Generell_YourPasswordHasBeenReset
        {
            get
            {
                return ResourceManager.GetString("WinTid_Generell_YourPasswordHasBeenReset", resourceCulture);
            }
        }
        public static string WinTid_Generell_ZoneOutsideSchemaBoundaries
        {
            get
            {
                return ResourceManager.GetString("WinTid_Generell_ZoneOutsideSchemaBoundaries", resourceCulture);
            }
        }
        /// <summary>
        /// Here the keys move from the Generell group to the Godkjenning group. The grouping exists
        /// only in the key text: each getter still makes exactly one lookup and makes no use of its
        /// group.
        /// </summary>
        public static string WinTid_Godkjenning_Ansatt
        {
            get
            {
                return ResourceManager.GetString("WinTid_Godkjenning_Ansatt", resourceCulture);
            }
        }
        public static string WinTid_Godkjenning_AnsattLeder
        {
            get
            {
                return ResourceManager.GetString("WinTid_Godkjenning_AnsattLeder", resourceCulture);
            }
        }
        /// <summary>
        /// AnsattLederOverfort is a key of its own, not a combination of AnsattLeder and Overfort.
        /// The getter does not assemble text from shorter entries.
        /// </summary>
        public static string WinTid_Godkjenning_AnsattLederOverfort
        {
            get
            {
                return ResourceManager.GetString("WinTid_Godkjenning_AnsattLederOverfort", resourceCulture);
            }
        }
        public static string WinTid_Godkjenning_AnsattOverfort
        {
            get
            {
                return ResourceManager.GetString("WinTid_Godkjenning_AnsattOverfort", resourceCulture);
            }
        }
        public static string WinTid_Godkjenning_IkkeGodkjent
        {
            get
            {
                return ResourceManager.GetString("WinTid_Godkjenning_IkkeGodkjent", resourceCulture);
            }
        }
        public static string WinTid_Godkjenning_Leder
        {
            get
            {
                return ResourceManager.GetString("WinTid_Godkjenning_Leder", resourceCulture);
            }
        }
        public static string WinTid_Godkjenning_LederOverfort
        {
            get
            {
                return ResourceManager.GetString("WinTid_Godkjenning_LederOverfort", resourceCulture);
            }
        }
        public static string WinTid_Godkjenning_Overfort
        {
            get
            {
                return ResourceManager.GetString("WinTid_Godkjenning_Overfort", resourceCulture);
            }
        }
        public static string WinTid_Godkjenning_OverskriftUtskrift
        {
            get
            {
                return ResourceManager.GetString("WinTid_Godkjenning_OverskriftUtskrift", resourceCulture);
            }
        }
        /// <summary>
        /// Groups follows Godkjenning because, with case ignored, o sorts before r at the second
        /// letter. The two words share only the leading G.
        /// </summary>
        public static string WinTid_Groups_IncludeInReports
        {
            get
            {
                return ResourceManager.GetString("WinTid_Groups_IncludeInReports", resourceCulture);
            }
        }
        public static string WinTid_HolidayCheck_TooManyMessageEmployee
        {
            get
            {
                return ResourceManager.GetString("WinTid_HolidayCheck_TooManyMessageEmployee", resourceCulture);
            }
        }
        public static string WinTid_HolidayCheck_TooManyMessageManager
        {
            get
            {
                return ResourceManager.GetString("WinTid_HolidayCheck_TooManyMessageManager", resourceCulture);
            }
        }
        public static string WinTid_HolidayReport_PlannedDueHoliday
        {
            get
            {
                return ResourceManager.GetString("WinTid_HolidayReport_PlannedDueHoliday", resourceCulture);
            }
        }
        public static string WinTid_HolidayReport_PlannedHoliday
        {
            get
            {
                return ResourceManager.GetString("WinTid_HolidayReport_PlannedHoliday", resourceCulture);
            }
        }
        /// <summary>
        /// Wintid_HolidaySetup has no middle segment and uses a lower-case t. In case-insensitive
        /// order it sits between HolidayReport and HolidayTransfer, because S falls between R and
        /// T.
        /// </summary>
        public static string Wintid_HolidaySetup
        {
            get
            {
                return ResourceManager.GetString("Wintid_HolidaySetup", resourceCulture);
            }
        }
        public static string WinTid_HolidayTransfer_DiscardedHours
        {
            get
            {
                return ResourceManager.GetString("WinTid_HolidayTransfer_DiscardedHours", resourceCulture);
            }
        }
        /// <summary>
        /// The underscore inside Hourly_Wage is part of the key. A lookup for WinTid_HourlyWage
        /// would ask for a different entry from this one.
        /// </summary>
        public static string WinTid_Hourly_Wage
        {
            get
            {
                return ResourceManager.GetString("WinTid_Hourly_Wage", resourceCulture);
            }
        }
        /// <summary>
        /// The HoyreMeny keys come after Hourly_Wage because, comparing Hou with Hoy, u sorts
        /// before y at the third letter.
        /// </summary>
        public static string WinTid_HoyreMeny_FravaerRapport
        {
            get
            {
                return ResourceManager.GetString("WinTid_HoyreMeny_FravaerRapport", resourceCulture);
            }
        }
        public static string WinTid_HoyreMeny_GaaAkkResultater
        {
            get
            {
                return ResourceManager.GetString("WinTid_HoyreMeny_GaaAkkResultater", resourceCulture);
            }
        }
        public static string WinTid_HoyreMeny_GaaFravaersplan
        {
            get
            {
                return ResourceManager.GetString("WinTid_HoyreMeny_GaaFravaersplan", resourceCulture);
            }
        }
        public static string WinTid_HoyreMeny_GaaResultater
        {
            get
            {
                return ResourceManager.GetString("WinTid_HoyreMeny_GaaResultater", resourceCulture);
            }
        }
        public static string WinTid_HoyreMeny_GaaSykFastFravaer
        {
            get
            {
                return ResourceManager.GetString("WinTid_HoyreMeny_GaaSykFastFravaer", resourceCulture);
            }
        }
        public static string WinTid_HoyreMeny_GaaVedlikehold
        {
            get
            {
                return ResourceManager.GetString("WinTid_HoyreMeny_GaaVedlikehold", resourceCulture);
            }
        }
        public static string WinTid_HoyreMeny_OtBegrunnelseRapport
        {
            get
            {
                return ResourceManager.GetString("WinTid_HoyreMeny_OtBegrunnelseRapport", resourceCulture);
            }
        }
        public static string WinTid_HoyreMeny_OvertidRapport
        {
            get
            {
                return ResourceManager.GetString("WinTid_HoyreMeny_OvertidRapport", resourceCulture);
            }
        }
        public static string WinTid_HoyreMeny_Registreringskorreksjoner
        {
            get
            {
                return ResourceManager.GetString("WinTid_HoyreMeny_Registreringskorreksjoner", resourceCulture);
            }
        }
        public static string WinTid_HoyreMeny_Tilleggsregistreringer
        {
            get
            {
                return ResourceManager.GetString("WinTid_HoyreMeny_Tilleggsregistreringer", resourceCulture);
            }
        }
        /// <summary>
        /// Wintid_ImportExport and the Wintid_ImportType keys below share the lower-case t
        /// spelling. They come before WinTid_IncludeNullValues because, with case ignored, Imp
        /// sorts before Inc.
        /// </summary>
        public static string Wintid_ImportExport
        {
            get
            {
                return ResourceManager.GetString("Wintid_ImportExport", resourceCulture);
            }
        }
        /// <summary>
        /// Each ImportType getter follows the same pattern with its own key, and none of them
        /// refers to the others. A caller choosing among import types therefore has to pick the
        /// property itself.
        /// </summary>
        public static string Wintid_ImportType_Balance
        {
            get
            {
                return ResourceManager.GetString("Wintid_ImportType_Balance", resourceCulture);
            }
        }
        public static string Wintid_ImportType_Employee
        {
            get
            {
                return ResourceManager.GetString("Wintid_ImportType_Employee", resourceCulture);
            }
        }
        public static string Wintid_ImportType_Indata
        {
            get
            {
                return ResourceManager.GetString("Wintid_ImportType_Indata", resourceCulture);
            }
        }
        public static string Wintid_ImportType_Job
        {
            get
            {
                return ResourceManager.GetString("Wintid_ImportType_Job", resourceCulture);
            }
        }
        public static string Wintid_ImportType_OrganizationUnit
        {
            get
            {
                return ResourceManager.GetString("Wintid_ImportType_OrganizationUnit", resourceCulture);
            }
        }
        public static string Wintid_ImportType_Pfield
        {
            get
            {
                return ResourceManager.GetString("Wintid_ImportType_Pfield", resourceCulture);
            }
        }
        /// <summary>
        /// IncludeNullValues, InPercentage and InReportPeriod follow one another only when case is
        /// ignored. The letters c, p and r decide their order, not the capitals in the names.
        /// </summary>
        public static string WinTid_IncludeNullValues
        {
            get
            {
                return ResourceManager.GetString("WinTid_IncludeNullValues", resourceCulture);
            }
        }
        public static string WinTid_InPercentage
        {
            get
            {
                return ResourceManager.GetString("WinTid_InPercentage", resourceCulture);
            }
        }
        public static string WinTid_InReportPeriod
        {
            get
            {
                return ResourceManager.GetString("WinTid_InReportPeriod", resourceCulture);
            }
        }
        /// <summary>
        /// Integration sorts after InReportPeriod because r comes before t at the third letter.
        /// InvalidUrlMessage then follows because t comes before v.
        /// </summary>
        public static string WinTid_Integration_SetupUsedInAutomaticExport
        {
            get
            {
                return ResourceManager.GetString("WinTid_Integration_SetupUsedInAutomaticExport", resourceCulture);
            }
        }
        public static string WinTid_InvalidUrlMessage
        {
            get
            {
                return ResourceManager.GetString("WinTid_InvalidUrlMessage", resourceCulture);
            }
        }
        public static string WinTid_JobReport_FilterResults
        {
            get
            {
                return ResourceManager.GetString("WinTid_JobReport_FilterResults", resourceCulture);
            }
        }
        public static string WinTid_JobReport_ShowMore
        {
            get
            {
                return ResourceManager.GetString("WinTid_JobReport_ShowMore", resourceCulture);
            }
        }
        /// <summary>
        /// WinTid_Leder has no further segment and precedes WinTid_Leder_Ansatte because a key that
        /// is a prefix of another sorts first. A read of this property returns only the text stored
        /// under exactly WinTid_Leder.
        /// </summary>
        public static string WinTid_Leder
        {
            get
            {
                return ResourceManager.GetString("WinTid_Leder", resourceCulture);
            }
        }
        public static string WinTid_Leder_Ansatte
        {
            get
            {
                return ResourceManager.GetString("WinTid_Leder_Ansatte", resourceCulture);
            }
        }
        public static string WinTid_Leder_Ansattutvalg
        {
            get
            {
                return ResourceManager.GetString("WinTid_Leder_Ansattutvalg", resourceCulture);
            }
        }
        public static string WinTid_Leder_ArbLengde
        {
            get
            {
                return ResourceManager.GetString("WinTid_Leder_ArbLengde", resourceCulture);
            }
        }
        public static string WinTid_Leder_AvvikUtskrift
        {
            get
            {
                return ResourceManager.GetString("WinTid_Leder_AvvikUtskrift", resourceCulture);
            }
        }
        public static string WinTid_Leder_Behandlet
        {
            get
            {
                return ResourceManager.GetString("WinTid_Leder_Behandlet", resourceCulture);
            }
        }
        /// <summary>
        /// The btn part of these keys keeps its lower-case letters in the literal. With case
        /// ignored, btnAvbryt falls after Behandlet and before ByttPSkjema, because e, t and y at
        /// the second letter decide the order.
        /// </summary>
        public static string WinTid_Leder_btnAvbryt
        {
            get
            {
                return ResourceManager.GetString("WinTid_Leder_btnAvbryt", resourceCulture);
            }
        }
        public static string WinTid_Leder_btnAvgodkjenn
        {
            get
            {
                return ResourceManager.GetString("WinTid_Leder_btnAvgodkjenn", resourceCulture);
            }
        }
        public static string WinTid_Leder_btnByttMSkjema
        {
            get
            {
                return ResourceManager.GetString("WinTid_Leder_btnByttMSkjema", resourceCulture);
            }
        }
        public static string WinTid_Leder_btnFjern
        {
            get
            {
                return ResourceManager.GetString("WinTid_Leder_btnFjern", resourceCulture);
            }
        }
        public static string WinTid_Leder_btnGodkjenn
        {
            get
            {
                return ResourceManager.GetString("WinTid_Leder_btnGodkjenn", resourceCulture);
            }
        }
        public static string WinTid_Leder_btnGodkjennPeriode
        {
            get
            {
                return ResourceManager.GetString("WinTid_Leder_btnGodkjennPeriode", resourceCulture);
            }
        }
        public static string WinTid_Leder_btnHent
        {
            get
            {
                return ResourceManager.GetString("WinTid_Leder_btnHent", resourceCulture);
            }
        }
        public static string WinTid_Leder_btnLeggTilEndre
        {
            get
            {
                return ResourceManager.GetString("WinTid_Leder_btnLeggTilEndre", resourceCulture);
            }
        }
        public static string WinTid_Leder_btnNullstill
        {
            get
            {
                return ResourceManager.GetString("WinTid_Leder_btnNullstill", resourceCulture);
            }
        }
        public static string WinTid_Leder_btnOk
        {
            get
            {
                return ResourceManager.GetString("WinTid_Leder_btnOk", resourceCulture);
            }
        }
        public static string WinTid_Leder_btnOppdater
        {
            get
            {
                return ResourceManager.GetString("WinTid_Leder_btnOppdater", resourceCulture);
            }
        }
        public static string WinTid_Leder_btnResultatkorreksjon
        {
            get
            {
                return ResourceManager.GetString("WinTid_Leder_btnResultatkorreksjon", resourceCulture);
            }
        }
        public static string WinTid_Leder_btnSok
        {
            get
            {
                return ResourceManager.GetString("WinTid_Leder_btnSok", resourceCulture);
            }
        }
        public static string WinTid_Leder_btnTillegg
        {
            get
            {
                return ResourceManager.GetString("WinTid_Leder_btnTillegg", resourceCulture);
            }
        }
        public static string WinTid_Leder_ByttPSkjema
        {
            get
            {
                return ResourceManager.GetString("WinTid_Leder_ByttPSkjema", resourceCulture);
            }
        }
        public static string WinTid_Leder_ByttSkjemaFor
        {
            get
            {
                return ResourceManager.GetString("WinTid_Leder_ByttSkjemaFor", resourceCulture);
            }
        }
        public static string WinTid_Leder_DognUtv
        {
            get
            {
                return ResourceManager.GetString("WinTid_Leder_DognUtv", resourceCulture);
            }
        }
        /// <summary>
        /// A long key such as this one is handled the same way as a short one. The literal is
        /// passed whole, and its length has no effect on how the getter works.
        /// </summary>
        public static string WinTid_Leder_EmailNotificationsForUnapprovedDay
        {
            get
            {
                return ResourceManager.GetString("WinTid_Leder_EmailNotificationsForUnapprovedDay", resourceCulture);
            }
        }
        public static string WinTid_Leder_FastFravaer
        {
            get
            {
                return ResourceManager.GetString("WinTid_Leder_FastFravaer", resourceCulture);
            }
        }
        public static string WinTid_Leder_Feildato
        {
            get
            {
                return ResourceManager.GetString("WinTid_Leder_Feildato", resourceCulture);
            }
        }
        public static string WinTid_Leder_Flat
        {
            get
            {
                return ResourceManager.GetString("WinTid_Leder_Flat", resourceCulture);
            }
        }
        /// <summary>
        /// Forhaandsvisning sits between Flat and FravaerMedFastVerdi because, at the second
        /// letter, l, o and r put the three keys in that order.
        /// </summary>
        public static string WinTid_Leder_Forhaandsvisning
        {
            get
            {
                return ResourceManager.GetString("WinTid_Leder_Forhaandsvisning", resourceCulture);
            }
        }
        public static string WinTid_Leder_FravaerMedFastVerdi
        {
            get
            {
                return ResourceManager.GetString("WinTid_Leder_FravaerMedFastVerdi", resourceCulture);
            }
        }
        public static string WinTid_Leder_Fravaersmelding
        {
            get
            {
                return ResourceManager.GetString("WinTid_Leder_Fravaersmelding", resourceCulture);
            }
        }
        public static string WinTid_Leder_FravaersnavnOblig
        {
            get
            {
                return ResourceManager.GetString("WinTid_Leder_FravaersnavnOblig", resourceCulture);
            }
        }
        public static string WinTid_Leder_Fravaersvarsler
        {
            get
            {
                return ResourceManager.GetString("WinTid_Leder_Fravaersvarsler", resourceCulture);
            }
        }
        public static string WinTid_Leder_FravaerUtskrift
        {
            get
            {
                return ResourceManager.GetString("WinTid_Leder_FravaerUtskrift", resourceCulture);
            }
        }
        /// <summary>
        /// FraverSomSkalVedlikeholdes, spelled without the a of the Fravaer keys above, sorts after
        /// all of them because a comes before v at the fifth letter.
        /// </summary>
        public static string WinTid_Leder_FraverSomSkalVedlikeholdes
        {
            get
            {
                return ResourceManager.GetString("WinTid_Leder_FraverSomSkalVedlikeholdes", resourceCulture);
            }
        }
        public static string WinTid_Leder_GlemteInnOgUtRegistreringer
        {
            get
            {
                return ResourceManager.GetString("WinTid_Leder_GlemteInnOgUtRegistreringer", resourceCulture);
            }
        }
        public static string WinTid_Leder_Hierarki
        {
            get
            {
                return ResourceManager.GetString("WinTid_Leder_Hierarki", resourceCulture);
            }
        }
        /// <summary>
        /// HistoricalAbsenceApprovedDaysInPeriod comes before
        /// HistoricalAbsenceRegistrationsInPeriod because, after the shared HistoricalAbsence stem,
        /// A sorts before R. The two getters differ only in the key they pass.
        /// </summary>
        public static string WinTid_Leder_HistoricalAbsenceApprovedDaysInPeriod
        {
            get
            {
                return ResourceManager.GetString("WinTid_Leder_HistoricalAbsenceApprovedDaysInPeriod", resourceCulture);
            }
        }
        public static string WinTid_Leder_HistoricalAbsenceRegistrationsInPeriod
        {
            get
            {
                return ResourceManager.GetString("WinTid_Leder_HistoricalAbsenceRegistrationsInPeriod", resourceCulture);
            }
        }
        public static string WinTid_Leder_Kategorivarsler
        {
            get
            {
                return ResourceManager.GetString("WinTid_Leder_Kategorivarsler", resourceCulture);
            }
        }
        public static string WinTid_Leder_KoderKategorier
        {
            get
            {
                return ResourceManager.GetString("WinTid_Leder_KoderKategorier", resourceCulture);
            }
        }
        /// <summary>
        /// mnuNattkjoring sorts between KoderKategorier and mnuSisteEndringer. Between the two mnu
        /// keys, N before S at the fourth letter settles the order.
        /// </summary>
        public static string WinTid_Leder_mnuNattkjoring
        {
            get
            {
                return ResourceManager.GetString("WinTid_Leder_mnuNattkjoring", resourceCulture);
            }
        }
        public static string WinTid_Leder_mnuSisteEndringer
        {
            get
            {
                return ResourceManager.GetString("WinTid_Leder_mnuSisteEndringer", resourceCulture);
            }
        }
        public static string WinTid_Leder_Oppfolging
        {
            get
            {
                return ResourceManager.GetString("WinTid_Leder_Oppfolging", resourceCulture);
            }
        }
        public static string WinTid_Leder_Oppgaver
        {
            get
            {
                return ResourceManager.GetString("WinTid_Leder_Oppgaver", resourceCulture);
            }
        }
        public static string WinTid_Leder_PleaseEnterEmailAddressForCurrentUser
        {
            get
            {
                return ResourceManager.GetString("WinTid_Leder_PleaseEnterEmailAddressForCurrentUser", resourceCulture);
            }
        }
        public static string WinTid_Leder_Prosent
        {
            get
            {
                return ResourceManager.GetString("WinTid_Leder_Prosent", resourceCulture);
            }
        }
        public static string WinTid_Leder_Rapportering
        {
            get
            {
                return ResourceManager.GetString("WinTid_Leder_Rapportering", resourceCulture);
            }
        }
        public static string WinTid_Leder_RedigerDagOverskrift
        {
            get
            {
                return ResourceManager.GetString("WinTid_Leder_RedigerDagOverskrift", resourceCulture);
            }
        }
        public static string WinTid_Leder_Registreringskorreksjoner
        {
            get
            {
                return ResourceManager.GetString("WinTid_Leder_Registreringskorreksjoner", resourceCulture);
            }
        }
        public static string WinTid_Leder_Resultatkorreksjon
        {
            get
            {
                return ResourceManager.GetString("WinTid_Leder_Resultatkorreksjon", resourceCulture);
            }
        }
        public static string WinTid_Leder_Resultattype
        {
            get
            {
                return ResourceManager.GetString("WinTid_Leder_Resultattype", resourceCulture);
            }
        }
        /// <summary>
        /// SkruAvFleks sits between Resultattype and StatusDag: with case ignored, R, then Sk, then
        /// St order the three keys.
        /// </summary>
        public static string WinTid_Leder_SkruAvFleks
        {
            get
            {
                return ResourceManager.GetString("WinTid_Leder_SkruAvFleks", resourceCulture);
            }
        }
        public static string WinTid_Leder_StatusDag
        {
            get
            {
                return ResourceManager.GetString("WinTid_Leder_StatusDag", resourceCulture);
            }
        }
        /// <summary>
        /// Sykefravaer is the last entry here. Keeping the sequence, a key added after it would
        /// have to sort after Sykefravaer when case is ignored.
        /// </summary>
        public static string WinTid_Leder_Sykefravaer
        {
            get
            {
                return ResourceManager.GetString("WinTid_Leder_Sykefravaer", resourceCulture);
            }
        }
    }
}
