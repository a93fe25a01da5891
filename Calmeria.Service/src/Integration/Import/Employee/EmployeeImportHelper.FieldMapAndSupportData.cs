/*
 * Supplies the lookup data and field mappings that the employee import conversion works from.
 * FieldMap renames incoming template field names to database column names, and several source
 * names share one target: EngageToDate and PositionEndDate both map to EndDate, and EngageFromDate
 * and PositionStartDate both map to StartDate. GetSupportData reads every lookup list, system
 * value and match setting through one optional transaction and packs them into a single
 * EmployeeImportSupportData. GetConverters hands that object to the employee and position
 * converter sets and merges them into one dictionary keyed by field name. SetupPfieldFilter keeps
 * a five-slot pfield filter list on a dynamic output object, and GetAllDataMapFieldNames lists the
 * position converter keys plus three extra names.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections;
using System.Xml.Serialization;
using System.ServiceModel;
using SupportLibrary.Exceptions;
using Calmeria.Service.Grunndata;
using Calmeria.Service.Kalender;
using Calmeria.Service.Enhet;
using Calmeria.Service.Registrering;
using System.Globalization;
using Calmeria.Service.Jobb;
using Calmeria.Service.Ansatt;
using Calmeria.Cargo.Ansatt;
using Calmeria.Cargo.Enhet;
using Calmeria.Cargo.Felles;
using Calmeria.Cargo.Grunndata;
using Calmeria.Cargo.Jobb;
using Calmeria.Cargo.Kalender;
using Calmeria.Cargo.Kostnadssted;
using SupportLibrary.Logging;
using SupportLibrary.SupportLib;
using SupportLibrary.Data;
using RestSharp;
using System.Net.Http.Headers;
using System.Net.Http;
using Newtonsoft.Json;
using Dapper;
using System.Collections.Concurrent;
using System.Runtime;
using System.Runtime.CompilerServices;
using Calmeria.Cargo;
using System.Data;
using Calmeria.Cargo.Integration.Import.ImportCargo;
using MethodBoundaryAspect;

namespace Calmeria.Service.Integration.Import.Employee
{
    /// <summary>
    /// Holds common functions and details that are shared between the the single and bulk employee import processes. 
    /// </summary>
    public abstract partial class EmployeeImportHelper
    {
        /// <summary>
        /// A logger.
        /// </summary>
        private static readonly ITraceLog Log = TraceLogManager.GetLogger(typeof(EmployeeImportHelper));

        /// <summary>
        /// List that maps the import templata for employee converted from Excel to a JSON object
        /// to the appropriate database column. This handles file migration for employee excel import files.
        /// </summary>
        public static readonly Dictionary<string, string> FieldMap = new Dictionary<string, string>()
        {
            {"ApplicationSetupId","PositionsApplicationSetupId"},
            {"CalendarId","CalendarId"},
            {"CalendarFromDate","CalendarFromDate"},
            {"CardId","CardNumber"},
            {"CostCenterFromDate", "CostCenterFromDate"},
            {"CostCenterLevel1", "CostCenterLevel1"},
            {"CostCenterLevel2", "CostCenterLevel2"},
            {"CostCenterLevel3", "CostCenterLevel3"},
            {"CostCenterLevel4", "CostCenterLevel4"},
            {"CostCenterLevel5", "CostCenterLevel5"},
            {"DateOfBirth","BirthDate"},
            {"DepartmentId", "DepartmentId" },
            {"Email","Email"},
            {"EmployeeId","ExternalEmployeeId"},
            {"EmployeeImportType","EmployeeImportType"},
            {"EngageFromDate","StartDate"},
            {"EngageToDate","EndDate"},
            {"EntitleHoliday", "VacationAllowanceCurrent"},
            {"FirmId","CompanyId"},
            {"FirstName","FirstName"},
            {"FixedOvertimeId", "FixedOvertimeId"},
            {"Initials","Initials"},
            {"IsPrimaryPosition","IsPrimaryPosition"},
            {"PositionCategoryId","PositionCategoryId"},
            {"LastName","LastName"},
            {"NewEmployeeId","NewEmployeeId"},
            {"ManagerEmployeeId", "ManagerExternalEmployeeId"},
            {"OriginalHolidayValue","VacationAllowanceOriginal"},
            {"Password","Password"},
            {"Pfield1","Pfield1Id"},
            {"Pfield1Filter","Pfield1Filter"},
            {"Pfield2","Pfield2Id"},
            {"Pfield2Filter","Pfield2Filter"},
            {"Pfield3","Pfield3Id"},
            {"Pfield3Filter","Pfield3Filter"},
            {"Pfield4","Pfield4Id"},
            {"Pfield4Filter","Pfield4Filter"},
            {"Pfield5","Pfield5Id"},
            {"Pfield5Filter","Pfield5Filter"},
            {"PositionDescription", "Description"},
            {"PositionEndDate","EndDate"},
            {"PositionId","ExternalPositionId"},
            {"PositionStartDate","StartDate"},
            {"ProjectSetupId", "ProjectSetupId" },
            {"WeekWorkHours", "WeekWorkHours" },
            {"Sex","Gender"},
            {"SocialSecurityNumber","SocialSecurityNumber"},
            {"UserName","Username"},
            {"WageGroupId","WageGroupId"},
            {"WageId","SalaryId"},
            {"WageTypeTableId","SalaryTableId"},
            {"WorkPercent","WorkingPercentage"},
            {"Positions","Positions"},
            {"Manager","Manager"},
            {"Phone", "Phone"},
            {"HourlyWage", "HourlyWage"},
            {"VacationAllowanceCurrent"	, "VacationAllowanceCurrent"},
            {"VacationCountedInDays"	, "VacationCountedInDays"},
            {"VacationAllowanceWithoutPay"	, "VacationAllowanceWithoutPay"},
            {"SickChildMaxDays"	, "SickChildMaxDays"},
            {"SickChildMaxHours"	, "SickChildMaxHours"},
            {"SickChildCountedInHours"	, "SickChildCountedInHours"}
        };

        /// <summary>
        /// Replicates CultureInfo.InvariantCulture in static scope to avoid minor performance issues.
        /// </summary>
        private static readonly CultureInfo InvariantProvider = CultureInfo.InvariantCulture;

        /// <summary>
        /// Returns an array containing all the data map field names
        /// </summary>
        /// <returns>All the data map field names</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static string[] GetAllDataMapFieldNames() {
            // Only the keys of the position converters are read here, so null is passed in place
            // of support data. Union also removes duplicates, so a converter key equal to one of
            // the three extra names appears once. PfieldFilterList is the property that
            // SetupPfieldFilter creates on an output object.
            return GetPositionConverters(null).Select(x => x.Key).Union(new List<string>() { "PfieldFilterList", "CostCenterLevel", "DepartmentIdAlpha" }).ToArray();
        }

        /// <summary>
        /// Gets the supplied support data for the converters.
        /// </summary>
        /// <param name="transaction">The database transaction.</param>
        /// <returns>The encapsulated request.</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static EmployeeImportSupportData GetSupportData(ITransactionHelper transaction = null)
        {
            // This method keeps nothing between calls. Each call builds new service objects and
            // repeats every lookup below.
            KalenderService kalenderService = new KalenderService();
            EnhetService enhetService = new EnhetService();
            FirmaService firmaService = new FirmaService();
            GrunndataService grunndataService = new GrunndataService();
            KostnadsstedService kostnadsstedService = new KostnadsstedService();
            AnsattService ansattService = new AnsattService();
            JobbService jobbService = new JobbService();
            OppsettService oppsettService = new OppsettService();

            // Every lookup is passed the same transaction argument, which defaults to null. All
            // reads therefore share whichever transaction the caller supplies.
            var calenders = kalenderService.ListCalender(transaction);
            var companies = firmaService.ListFirm(transaction);
            // Only units of the Avdeling type are listed here. The separate department structure
            // is read further down with ListDepartment.
            var departments = enhetService.ListEnhet(EnhetsTypeEnum.Avdeling, transaction);
            var fixedOvertimeValues = GrunndataService.ListOvertidskode(transaction);
            var costCenters = kostnadsstedService.GetCostCenterLookupCargo(transaction);
            var wageGroups = GrunndataService.ListLonnsgruppe(transaction);
            var wages = ansattService.ListLonnartTabell(transaction);
            // The five pfield lists are fetched one per pfield type, pfelt1 through pfelt5. These
            // match the five slots that SetupPfieldFilter keeps in its filter list.
            var projects1 = jobbService.ListPfeltByType(PfeltTypeEnum.pfelt1, transaction);
            var projects2 = jobbService.ListPfeltByType(PfeltTypeEnum.pfelt2, transaction);
            var projects3 = jobbService.ListPfeltByType(PfeltTypeEnum.pfelt3, transaction);
            var projects4 = jobbService.ListPfeltByType(PfeltTypeEnum.pfelt4, transaction);
            var projects5 = jobbService.ListPfeltByType(PfeltTypeEnum.pfelt5, transaction);
            var applications = oppsettService.ListApplicationSetup(transaction);
            var projectSetups = oppsettService.ListProjectSetup(transaction);
            var departmentStructure = enhetService.ListDepartment(transaction);

            var positionCategoryList = EnhetService.ListStillingKategori(transaction);

            var manualCostAllocationValue = grunndataService.HentWTSystemVerdi(wtSystemNokkelEnum.avdeling_nr_alfa, transaction);
            // Alphanumeric department ids are on only when the system value is exactly "1" (the
            // flag lands in departmentIdAlphanumeric). A missing or empty value, or any other text,
            // leaves it off.
            bool isManualCostAllocation = (!String.IsNullOrEmpty(manualCostAllocationValue) && manualCostAllocationValue == "1");

            // Each of these four flags is the Enabled value of its system setting. When the lookup
            // returns null, the ?. and ?? operators make the flag false instead of throwing.
            bool considerEmploymentDate = grunndataService.GetWtSystemValue(wtSystemNokkelEnum.add_pos_on_dep_chg, transaction)?.Enabled ?? false;
            bool sickChildAllowPayment = grunndataService.GetWtSystemValue(wtSystemNokkelEnum.add_pos_on_pct_chg, transaction)?.Enabled ?? false;
            bool isSickChildLegalRightsPerYear = grunndataService.GetWtSystemValue(wtSystemNokkelEnum.disable_newposition_setting_copy, transaction)?.Enabled ?? false;
            bool allowHourRecordingOutsideSalariedPeriod = grunndataService.GetWtSystemValue(wtSystemNokkelEnum.send_ownerless_data_emails, transaction)?.Enabled ?? false;
            // Stays null when no cutoff date is returned and is passed on unchanged.
            DateTime? snapshotCutoffDate = grunndataService.GetSnapshotCutoffDate(transaction);

            bool isOpenPosition = false;
            string positionSystemValue = grunndataService.HentWTSystemVerdi(wtSystemNokkelEnum.position_history, transaction);
            if (!String.IsNullOrEmpty(positionSystemValue)) {
                // Open positions are on only when the position history value parses as the integer
                // 1 or 2. For example, "2" gives true, while "0", "3", "abc" or an empty value
                // leave the flag false.
                if (int.TryParse(positionSystemValue, out int positionNumber)) {
                    if (positionNumber == 1 || positionNumber == 2)
                        isOpenPosition = true;
                }
            }

            // All three match settings share one type, EmployeeImportCalendarListSetting, even for
            // wage groups and cost centers. The constructor below therefore tells them apart only
            // by their argument position.
            EmployeeImportCalendarListSetting calendarMatchSettings = grunndataService.GetEmployeeImportCalendarSetting(transaction);
            EmployeeImportCalendarListSetting wageGroupMatchSettings = grunndataService.GetEmployeeImportWagegroupSetting(transaction);
            EmployeeImportCalendarListSetting costCenterMatchSettings = grunndataService.GetEmployeeImportCostCenterSetting(transaction);

            // This maps each external employee id to the internal employee id. Employees without
            // an external id are skipped, and when several share one the first is used.
            Dictionary<long, int> externalEmployeeIdAndEmployeeId = new EmployeeService()
                .ListEmployees(transaction)
                .Where(x => x.ExternalEmployeeId != long.MinValue)
                .GroupBy(x => x.ExternalEmployeeId)
                .ToDictionary(g => g.Key, g => g.First().EmployeeId);

            // Arguments are matched to the constructor by position. Many neighbouring arguments
            // are bools or share a type, so swapping two of them would still compile but would put
            // values in the wrong slots.
            return new EmployeeImportSupportData(calenders, companies, fixedOvertimeValues, costCenters, wageGroups, departments, wages,
                                                    projects1, projects2, projects3, projects4, projects5, applications, projectSetups, departmentStructure,
                                                    positionCategoryList, isManualCostAllocation, considerEmploymentDate, sickChildAllowPayment,
                                                    isOpenPosition, isSickChildLegalRightsPerYear, allowHourRecordingOutsideSalariedPeriod, externalEmployeeIdAndEmployeeId, calendarMatchSettings, wageGroupMatchSettings,
                                                    costCenterMatchSettings, snapshotCutoffDate);
        }

        /// <summary>
        /// Workaround for accessing specific elements of a relational value list item
        /// </summary>
        /// <param name="output">The relational value list</param>
        /// <param name="pfield">Which pfield is being accessed</param>
        /// <param name="pfieldValue">The new value for the pfield</param>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void SetupPfieldFilter(dynamic output, int pfield, string pfieldValue)
        {
            // The output must be an object that can be cast to IDictionary<string, object>, such
            // as an ExpandoObject, or the cast fails. The list is created once, on the first
            // pfield set for this output, with five placeholder entries: id -1, the name pfelt1 to
            // pfelt5, and an empty filter.
            if (!((IDictionary<string, object>)output).ContainsKey("PfieldFilterList")) {
                output.PfieldFilterList = new RelationValueList<long, string, string>() {
                    { -1, "pfelt1", string.Empty }, { -1, "pfelt2", string.Empty }, { -1, "pfelt3", string.Empty }, { -1, "pfelt4", string.Empty }, { -1, "pfelt5", string.Empty }
                };
            }

            RelationValueList<long, string, string> withinList = output.PfieldFilterList;
            // The pfield argument is 1-based, so pfield 1 reads index 0 and pfield 5 reads index
            // 4.
            Triple<long, string, string> currentItem = withinList[pfield - 1];

            // The entry is replaced by removing it and inserting a new triple at the same index,
            // which keeps the pfelt1 to pfelt5 order. The names stay distinct because the second
            // value is always carried over. For example, pfield 2 with the value "A*" turns (-1,
            // pfelt2, empty) at index 1 into (-1, pfelt2, "A*").
            withinList.Remove(currentItem);

            // Only the filter text changes. The id and the pfield name come from the current item.
            Triple<long, string, string> updatedItem = new Triple<long, string, string>(currentItem.First, currentItem.Second, pfieldValue);
            withinList.Insert(pfield - 1, updatedItem);
        }

        /// <summary>
        /// Returns a dictionary containing all the data converters for use in the conversion process.
        /// </summary>
        /// <returns>All the data converters</returns>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static Dictionary<string, Action<dynamic, dynamic>> GetConverters(EmployeeImportSupportData supportData)
        {
            // Union compares whole key/value pairs, so it drops only exact duplicates. If both
            // converter sets ever hold the same key with different actions, ToDictionary throws an
            // ArgumentException for the duplicate key. Passing the same supportData to both sets
            // gives every converter the same lookup lists and flags.
            return GetEmployeeConverters(supportData)
                        .Union(GetPositionConverters(supportData))
                        .ToDictionary(x => x.Key, x => x.Value);
        }
    }
}
