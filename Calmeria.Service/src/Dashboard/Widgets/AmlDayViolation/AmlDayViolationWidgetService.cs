/*
 * Builds a dashboard table widget that lists employees whose latest AML calculation reports a
 * violation time, limited to the departments or firms chosen in the widget settings. GetWidget
 * returns the table layout and the option definitions, built without loading data. ListData reads
 * the "DepartmentId" and "FirmId" settings and keeps the identity's positions that are active
 * today in those units. It then runs the AML calculation once per distinct employee and joins unit
 * names and phone numbers into rows. Public overloads pass a null transaction, and the internal
 * ones run their lookups through DataHelper.TransactionWrapper.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Calmeria.Cargo.DashboardWidgets;
using Calmeria.DataAccess.Dashboard.Widget.AmlDayViolation;
using SupportLibrary.Data;
using Calmeria.Cargo.DashboardWidgets.WidgetData;
using Calmeria.Cargo.Shared;
using SupportLibrary.Extensions;
using Calmeria.DataAccess;
using Calmeria.Resources;
using Calmeria.Service.AML;
using Calmeria.Service.Assignments;
using SupportLibrary.Helpers;
using SupportLibrary.Logging;
using SupportLibrary.SupportLib;

namespace Calmeria.Service.Dashboard.Widgets.AmlDayViolation
{
    [LogAttribute]
    public class AmlDayViolationWidgetService : WidgetServiceBase, IWidgetService
    {
        public readonly string Name = WinTid.WEADayViolationWidget;
        public readonly string Description = WinTid.WEADayViolationWidgetDescription;
        /// <summary>
        /// One data-access object per service instance; it supplies the employee phone map used
        /// when rows are built.
        /// </summary>
        private readonly AmlDayViolationSqlDb _amlDayViolationSqlDb = new AmlDayViolationSqlDb();
        private readonly ITaskHandler _taskHandler;

        public AmlDayViolationWidgetService(Cargo.AuditLog.AuditIdentity identity, ITaskHandler taskHandler) : base(identity)
        {
            // A null task handler falls back to DefaultTaskHandler, so
            // CalculateAmlResultsForEmployees always hands a non-null handler to
            // AMLCalculationService.
            _taskHandler = taskHandler ?? new DefaultTaskHandler();
        }

        /// <summary>
        /// The data window starts on the first day of the year that TimeProvider reports as
        /// current.
        /// </summary>
        public DateTime GetDataStart()
        {
            return new DateTime(TimeProvider.CurrentTime.Today().Year, 1, 1);
        }
        /// <summary>
        /// The window ends yesterday, so the current day is excluded.
        /// </summary>
        public DateTime GetDataEnd()
        {
            return TimeProvider.CurrentTime.Today().AddDays(-1);
        }

        DateTime IWidgetService.StartDate => GetDataStart();
        DateTime IWidgetService.EndDate => GetDataEnd();
        string IWidgetService.Name => Name;
        string IWidgetService.Description => Description;
        WidgetDefaultSize IWidgetService.DefaultSize => new WidgetDefaultSize(6, 5);
        WidgetVisualCargo IWidgetService.GetWidget(int widgetId, ITransactionHelper transaction,
            List<WidgetCustomSettings> settingsOverride)
            => GetWidget(widgetId, transaction, settingsOverride);
        /// <summary>
        /// Through the interface, options are always built with their data lists filled.
        /// </summary>
        List<IWidgetCustomOption> IWidgetService.ListCustomOptions(ITransactionHelper transaction)
            => ListCustomOptions(true, transaction);
        List<IWidgetData> IWidgetService.ListData(List<WidgetCustomSettings> customSettings,
            ITransactionHelper transaction)
            => ListData(customSettings, transaction);

        public List<IWidgetCustomOption> ListCustomOptions(bool useDataList)
        {
            return ListCustomOptions(useDataList, null);
        }

        /// <summary>
        /// When useDataList is false, both maps are empty dictionaries and no database call is
        /// made; GetWidget relies on this to get the option definitions cheaply.
        /// </summary>
        internal List<IWidgetCustomOption> ListCustomOptions(bool useDataList, ITransactionHelper transaction)
        {
            var departmentOptions = useDataList ? DataHelper.TransactionWrapper(transaction, t => ListUsersDepartmentMap(t)) : new Dictionary<int, Cargo.Enhet.DepartmentNameNrCargo>();
            var firmOptions = useDataList ? DataHelper.TransactionWrapper(transaction, t => ListUsersFirmMap(t)) : new Dictionary<int, Cargo.Enhet.FirmNameNrCargo>();
            var departmentCustomOption = GetWidgetDropdownDepartmentOptions(departmentOptions, useDataList);
            var firmCustomOption = GetWidgetDropdownFirmOption(firmOptions, useDataList);
            // The radio option maps each dropdown's DataId to a label, so the user picks whether
            // the department or the firm dropdown drives the selection.
            var selectionOption = GetWidgetRadioButtonOption(new Dictionary<string, string>()
            {
                { departmentCustomOption.DataId, WinTid.ByDepartments },
                { firmCustomOption.DataId, WinTid.ByFirms }
            }, WinTid.DataSelection);

            return new List<IWidgetCustomOption>
            {
                departmentCustomOption,
                firmCustomOption,
                selectionOption
            };
        }

        public WidgetVisualCargo GetWidget(int widgetId, List<WidgetCustomSettings> settingsOverride)
        {
            return GetWidget(widgetId, null, settingsOverride);
        }

        internal WidgetVisualCargo GetWidget(int widgetId, ITransactionHelper transaction,
            List<WidgetCustomSettings> settingsOverride)
        {
            // Passing false builds the option shapes without loading the department or firm lists.
            var customOptions = DataHelper.TransactionWrapper(transaction, t => ListCustomOptions(false, t));
            var customSettings = GetCustomSettingsForWidget(widgetId, settingsOverride, transaction);
            // The settings passed here only decide which organisation column the table shows, not
            // which rows are loaded.
            return ConstructAmlDayViolationsWidget(customOptions, customSettings);
        }

        public List<IWidgetData> ListData(List<WidgetCustomSettings> customSettings)
        {
            return ListData(customSettings, null);
        }

        internal List<IWidgetData> ListData(List<WidgetCustomSettings> customSettings, ITransactionHelper transaction)
        {
            // Only settings with DataId "DepartmentId" and a non-null value count, each converted
            // with GetValueInt; a null or empty settings list gives no departments.
            var selectedDepartments = customSettings.IsNullOrEmpty()
                ? new List<int>()
                : customSettings.Where(x => x.DataId == "DepartmentId" && x.Value != null).Select(x => x.GetValueInt())
                    .ToList();
            var selectedFirms = customSettings.IsNullOrEmpty()
                ? new List<int>()
                : customSettings.Where(x => x.DataId == "FirmId" && x.Value != null)
                    .Select(x => x.GetValueInt()).ToList();

            // With no selected unit of either kind, an empty list is returned before any
            // transaction or assignment lookup.
            if (selectedDepartments.Count + selectedFirms.Count == 0)
            {
                return new List<IWidgetData>();
            }

            return ListAmlDayViolationsWidgetData(selectedDepartments, selectedFirms, transaction);
        }
        
        private List<IWidgetData> ListAmlDayViolationsWidgetData(List<int> selectedDepartments, List<int> selectedFirms,
            ITransactionHelper transaction)
        {
            var violationResults = new List<EmployeeAmlDayViolationsResult>();

            DataHelper.TransactionWrapper(transaction, (t) =>
            {
                // Firms take priority. If any firm id is selected, departments are ignored, even
                // when none of the firm ids is in the user's firm map. For example, firms [7] with
                // 7 not in the map and departments [3] give an empty result.
                if (selectedFirms.Count > 0)
                {
                    var firmMap = ListUsersFirmMap(t);
                    // Selected ids are narrowed to those present in the identity's own firm map,
                    // so ids outside it are dropped silently.
                    var firms = selectedFirms.Where(x => firmMap.ContainsKey(x)).ToList();
                    
                    if (firms.Count > 0)
                    {
                        // firmMap is non-empty here because at least one selected id matched it,
                        // which makes GetAmlDayViolationsResult take the firm branch.
                        violationResults = GetAmlDayViolationsResult(firms, null, firmMap, t);
                        return;
                    }
                }
                else
                {
                    var departmentMap = ListUsersDepartmentMap(t);
                    // Same narrowing against the identity's department map; departmentMap is then
                    // passed so rows can resolve department names.
                    var departments = selectedDepartments.Where(x => departmentMap.ContainsKey(x)).ToList();
                    
                    if (departments.Count > 0)
                    {
                        violationResults = GetAmlDayViolationsResult(departments, departmentMap, null, t);
                    }
                }
            });

            return violationResults.Select(x => (IWidgetData)x).ToList();
        }

        private Dictionary<long, Cargo.Sikkerhet.EmployeeAssignmentCargoMini> ListDepartmentAssignmentsToUse(
            List<int> departmentIds, ITransactionHelper t)
        {
            // Loads the assigned positions for the identity's user id through AssignmentsService,
            // without a transaction-independent cache flag (false).
            var assignments = new AssignmentsService()
                .ListAndCacheAllUserAssignedPositionsAsMiniCargos(_identity.BrukerId, false, t).Values.ToList();
            var today = TimeProvider.CurrentTime.Today();
            
            // Keeps positions active today whose Department is among departmentIds, re-keyed by
            // PositionId; a PositionId appearing twice would make ToDictionary throw
            // ArgumentException.
            return assignments
                .Where(x => x.IsActiveOn(today))
                .GroupBy(x => x.Department)
                .ToDictionary(x => x.Key, x => x.ToList())
                .Where(x => departmentIds.Contains(x.Key))
                .SelectMany(x => x.Value)
                .ToDictionary(x => x.PositionId, x => x);
        }

        private Dictionary<long, Cargo.Sikkerhet.EmployeeAssignmentCargoMini> ListFirmAssignmentsToUse(
            List<int> firmIds, ITransactionHelper t)
        {
            var assignments = new AssignmentsService()
                .ListAndCacheAllUserAssignedPositionsAsMiniCargos(_identity.BrukerId, false, t).Values.ToList();
            var today = TimeProvider.CurrentTime.Today();
            
            // Same filter as the department variant, but on the Firm property of each active
            // position.
            return assignments
                .Where(x => x.IsActiveOn(today))
                .GroupBy(x => x.Firm)
                .ToDictionary(x => x.Key, x => x.ToList())
                .Where(x => firmIds.Contains(x.Key))
                .SelectMany(x => x.Value)
                .ToDictionary(x => x.PositionId, x => x);
        }

        private Dictionary<int, Cargo.AML.AMLOnlineCalculationResult> CalculateAmlResultsForEmployees(
            Dictionary<long, Cargo.Sikkerhet.EmployeeAssignmentCargoMini> assignments)
        {
            var amlResults = new Dictionary<int, Cargo.AML.AMLOnlineCalculationResult>();
            // No assignments means no employees, so the AML service is never constructed.
            if (assignments.Count == 0)
            {
                return amlResults;
            }

            // Distinct ids make an employee with several positions get calculated only once; the
            // results are keyed by employee id.
            var employeeIds = assignments.Values.Select(x => x.EmployeeId).Distinct().ToList();
            var now = TimeProvider.CurrentTime.Now();
            // The service is created for today's date, while the state calculation uses the full
            // current time.
            var amlCalculationService = new AMLCalculationService(employeeIds, now.Date, _taskHandler);
            amlResults = amlCalculationService.CalculateLatestEmployeeStates(employeeIds, now);
            return amlResults;
        }

        private List<EmployeeAmlDayViolationsResult> GetAmlDayViolationsResult(List<int> ids,
            Dictionary<int, Cargo.Enhet.DepartmentNameNrCargo> departmentMap, 
            Dictionary<int, Cargo.Enhet.FirmNameNrCargo> firmMap,
            ITransactionHelper t)
        {
            Dictionary<long, Cargo.Sikkerhet.EmployeeAssignmentCargoMini> assignments;
            
            // A null or empty firmMap sends the lookup down the department path.
            if (firmMap?.Count > 0)
            {
                assignments = ListFirmAssignmentsToUse(ids, t);
            }
            else
            {
                assignments = ListDepartmentAssignmentsToUse(ids, t);
            }

            // Returning early here skips both the AML calculation and the phone map query.
            if (assignments.Count == 0)
            {
                return new List<EmployeeAmlDayViolationsResult>();
            }

            var amlResults = CalculateAmlResultsForEmployees(assignments);
            // The phone map is loaded for the identity's assigned users and is only read when rows
            // are created.
            var phoneMap = _amlDayViolationSqlDb.ListEmployeePhoneMapForAssignedUsers(_identity.BrukerId, t);
            
            return GetOrderedDayViolations(CreateDayViolationsList(assignments, amlResults, departmentMap, firmMap, phoneMap));
        }

        private static List<EmployeeAmlDayViolationsResult> CreateDayViolationsList(
            Dictionary<long, Cargo.Sikkerhet.EmployeeAssignmentCargoMini> assignments,
            Dictionary<int, Cargo.AML.AMLOnlineCalculationResult> amlResults,
            Dictionary<int, Cargo.Enhet.DepartmentNameNrCargo> departments,
            Dictionary<int, Cargo.Enhet.FirmNameNrCargo> firms,
            Dictionary<int, string> phoneMap)
        {
            var results = new List<EmployeeAmlDayViolationsResult>();
            // Positions are grouped by employee so each AML result, keyed by employee id, can find
            // all of that employee's positions.
            var assignmentsByEmployee = assignments.Values.GroupBy(x => x.EmployeeId)
                .ToDictionary(x => x.Key, x => x.ToList());
            
            foreach (var amlResult in amlResults)
            {
                // AML results for employees outside the selected positions are skipped.
                if (!assignmentsByEmployee.TryGetValue(amlResult.Key, out var employeeAssignments)) continue;
                
                // Only a set EarliestViolationTime that differs from the min-value constant counts
                // as a violation; both null and that constant mean none.
                if (amlResult.Value.EarliestViolationTime.HasValue &&
                    amlResult.Value.EarliestViolationTime.Value != PublicConstants.DATETIME_MINVALUE_FOR_WINTID())
                {
                    // One row per position, so an employee with two selected positions appears
                    // twice. This fits the table's RowUniqueProp of PositionId.
                    var newEntries = employeeAssignments.Select(position =>
                            EmployeeAmlDayViolationsResult.FromAmlResultAndAssignment(
                                position, amlResult.Value, departments, firms, phoneMap))
                        .ToList();
                    results.AddRange(newEntries);
                }
            }
            return results;
        }

        private static List<EmployeeAmlDayViolationsResult> GetOrderedDayViolations(
            List<EmployeeAmlDayViolationsResult> violations)
        {
            // Rows are sorted by NextViolationAt ascending, with Name breaking ties.
            return violations.OrderBy(x => x.NextViolationAt).ThenBy(x => x.Name).ToList();
        }

        private WidgetVisualCargo ConstructAmlDayViolationsWidget(List<IWidgetCustomOption> customOptions,
            List<WidgetCustomSettings> customSettings)
        {
            // The table starts ordered descending on ViolationSearchText, and PositionId
            // identifies each row.
            var tableOptions = new WidgetTableOptions
            {
                ShowFilter = true,
                OrderType = OrderType.Desc,
                OrderKey = "ViolationSearchText",
                RowUniqueProp = "PositionId"
            };
            var widget = new WidgetVisualCargo()
            {
                Caption = Name,
                DefaultSettings = WidgetSettings.ForTable(true, 10, true, tableOptions)
            };
            var displayFormats = new List<WidgetDisplayFormat>()
            {
                new WidgetDisplayFormat(nameof(EmployeeAmlDayViolationsResult.Name), WinTid.Name)
            };

            // A Department column is shown when any setting has DataId "DepartmentId", otherwise a
            // Firm column. A null settings list counts as false and gives Firm.
            displayFormats.Add(customSettings?.Any(x => x.DataId == "DepartmentId") ?? false
                ? new WidgetDisplayFormat(nameof(EmployeeAmlDayViolationsResult.Department),
                    WinTid.Department)
                : new WidgetDisplayFormat(nameof(EmployeeAmlDayViolationsResult.Firm), WinTid.Firm));

            // The next-violation column is bound to the same property as OrderKey and shown as
            // date and time, so the default sort applies to this column.
            displayFormats.Add(new WidgetDisplayFormat(tableOptions.OrderKey, WinTid.NextViolationAt,
                WidgetDataType.DateAndTime));
            // The Phone property fills the column labelled Actions, and sorting on it is disabled.
            displayFormats.Add(new WidgetDisplayFormat(nameof(EmployeeAmlDayViolationsResult.Phone), WinTid.Actions,
                WidgetDataType.String)
            {
                DisableOrdering = true
            });

            widget.DisplayFormats = displayFormats;
            widget.Options = tableOptions;
            widget.CustomOptions = customOptions;
            widget.WidgetType = WidgetType.AmlDayViolation;

            return widget;
        }
    }
}
