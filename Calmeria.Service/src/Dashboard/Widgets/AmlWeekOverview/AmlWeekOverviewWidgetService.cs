/*
 * Builds the "AML week overview" dashboard widget, a table of each employee's work hours and
 * overtime for the current Monday-to-Sunday week. ListCustomOptions offers a department dropdown,
 * a firm dropdown and a radio choice between them. GetWidget lays out the table columns from those
 * options. ListData turns the saved selections into rows: it keeps only the ids found in the
 * user's department or firm maps, fetches AML rows from WorkScheduleOverviewDetailService, and
 * joins them with the user's assignments and the AML setups the rows used. Every data step runs
 * through DataHelper.TransactionWrapper with the caller's transaction, or null from the public
 * overloads.
 */
using Calmeria.Cargo.Shared;
using Itenso.TimePeriod;
using Newtonsoft.Json;
using Pluralize.NET;
using Calmeria.Cargo.AML;
using Calmeria.Cargo.AuditLog;
using Calmeria.Cargo.DashboardWidgets;
using Calmeria.Cargo.DashboardWidgets.WidgetData.AmlWeekOverview;
using Calmeria.Cargo.Enhet;
using Calmeria.Cargo.Sikkerhet;
using Calmeria.Cargo.Staffing.WorkSchedule;
using Calmeria.Resources;
using Calmeria.Service.Staffing.WorkSchedule;
using SupportLibrary.Data;
using SupportLibrary.Extensions;
using SupportLibrary.Helpers;
using SupportLibrary.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Principal;

namespace Calmeria.Service.Dashboard.Widgets.AmlWeekOverview;

[Log]
public class AmlWeekOverviewWidgetService(AuditIdentity identity, ITaskHandler? taskHandler = null) : WidgetServiceBase(identity), IWidgetService
{
    /// <summary>
    /// Falls back to DefaultTaskHandler when none is injected; it is only handed on to
    /// WorkScheduleOverviewDetailService.
    /// </summary>
    private readonly ITaskHandler _taskHandler = taskHandler ?? new DefaultTaskHandler();
    public readonly string Name = WinTid.WEAWeekOverviewWidget;
    public readonly string Description = WinTid.WEAWeekOverviewWidgetDescription;

    /// <summary>
    /// The widget's data window is the week containing TimeProvider's current date, from its Monday
    /// to its Sunday.
    /// </summary>
    public DateTime GetDataStart()
    {
        return TimeProvider.CurrentTime.Today().MondayOfSameWeek();
    }

    public DateTime GetDataEnd()
    {
        return TimeProvider.CurrentTime.Today().SundayOfSameWeek();
    }

    #region IWidgetService

    /// <summary>
    /// The explicit interface members forward to the public and internal members; StartDate and
    /// EndDate are recomputed on each access, so they follow the clock.
    /// </summary>
    DateTime IWidgetService.StartDate => GetDataStart();
    DateTime IWidgetService.EndDate => GetDataEnd();
    string IWidgetService.Name => Name;
    string IWidgetService.Description => Description;
    WidgetDefaultSize IWidgetService.DefaultSize => new WidgetDefaultSize(6, 5);
    WidgetVisualCargo IWidgetService.GetWidget(int widgetId, ITransactionHelper transaction, List<WidgetCustomSettings> settingsOverride) => GetWidget(widgetId, transaction, settingsOverride);
    /// <summary>
    /// Through the interface, options are always built with their department and firm lists filled.
    /// </summary>
    List<IWidgetCustomOption> IWidgetService.ListCustomOptions(ITransactionHelper transaction) => ListCustomOptions(true, transaction);
    List<IWidgetData> IWidgetService.ListData(List<WidgetCustomSettings> customSettings, ITransactionHelper transaction) => ListData(customSettings, transaction);

    #endregion

    public List<IWidgetCustomOption> ListCustomOptions(bool useDataList) => ListCustomOptions(useDataList, null);

    /// <summary>
    /// With useDataList false, no queries run and both maps are empty, so the dropdowns carry only
    /// their structure. The radio option maps each dropdown's DataId to its label, which lets the
    /// chosen entry name the dropdown that applies.
    /// </summary>
    internal List<IWidgetCustomOption> ListCustomOptions(bool useDataList, ITransactionHelper transaction)
    {
        var departments = useDataList ?
            DataHelper.TransactionWrapper(transaction, t => ListUsersDepartmentMap(t)) :
            [];
        var firms = useDataList ?
            DataHelper.TransactionWrapper(transaction, t => ListUsersFirmMap(t)) :
            [];
        var departmentOption = GetWidgetDropdownDepartmentOptions(departments, useDataList);
        var firmOption = GetWidgetDropdownFirmOption(firms, useDataList);
        var radioSelectionOption = GetWidgetRadioButtonOption(new Dictionary<string, string> { { departmentOption.DataId, WinTid.ByDepartments }, { firmOption.DataId, WinTid.ByFirms } }, WinTid.DataSelection);

        return [departmentOption, firmOption, radioSelectionOption];
    }

    public WidgetVisualCargo GetWidget(int widgetId, List<WidgetCustomSettings> settingsOverride) => GetWidget(widgetId, null, settingsOverride);

    /// <summary>
    /// Options are built without data lists, so laying out the widget queries no departments or
    /// firms.
    /// </summary>
    internal WidgetVisualCargo GetWidget(int widgetId, ITransactionHelper transaction, List<WidgetCustomSettings> settingsOverride)
    {
        var customOptions = DataHelper.TransactionWrapper(transaction, t => ListCustomOptions(false, t));
        return ConstructAmlWeekOverviewWidget(customOptions, settingsOverride);
    }

    public List<IWidgetData> ListData(List<WidgetCustomSettings> customSettings) => ListData(customSettings, null);

    internal List<IWidgetData> ListData(List<WidgetCustomSettings> customSettings, ITransactionHelper transaction)
    {
        // Null entries and entries with a null Value are skipped; duplicate ids are kept, since
        // only ContainsKey filtering follows.
        var selectedDepartmentIds = customSettings.IsNullOrEmpty() ? [] : customSettings.Where(x => x != null && x.DataId == WidgetDataKeys.DataKeyDepartmentId && x.Value != null).Select(x => x.GetValueInt()).ToList();
        var selectedFirmIds = customSettings.IsNullOrEmpty() ? [] : customSettings.Where(x => x != null && x.DataId == WidgetDataKeys.DataKeyFirmId && x.Value != null).Select(x => x.GetValueInt()).ToList();

        // With nothing selected, no transaction is opened and the widget gets no rows.
        if (selectedDepartmentIds.Count == 0 && selectedFirmIds.Count == 0)
        {
            return [];
        }
        
        return ListAmlWeekOverviewWidgetData(selectedDepartmentIds, selectedFirmIds, transaction);
    }

    /// <summary>
    /// violationResults is replaced inside the transaction lambda, so it stays empty when none of
    /// the selected ids match.
    /// </summary>
    private List<IWidgetData> ListAmlWeekOverviewWidgetData(List<int> selectedDepartments, List<int> selectedFirms, ITransactionHelper transaction)
    {
        var violationResults = new List<EmployeeAmlWeekOverviewResult>();
        DataHelper.TransactionWrapper(transaction, t =>
        {
            // If user select firms, ignore department selection
            if (selectedFirms.Count > 0)
            {
                // Selected ids missing from the user's firm map are dropped before querying.
                var firmMap = ListUsersFirmMap(t);
                var filteredFirms = selectedFirms.Where(x => firmMap.ContainsKey(x)).ToList();
                if (filteredFirms.Count > 0)
                {
                    violationResults = GetAmlWeekOverviewResult(filteredFirms, null, firmMap, t);
                }
                // Returns even when no firm id survived, so a firm selection never falls back to
                // the department selection and yields no rows.
                return;
            }

            var departmentMap = ListUsersDepartmentMap(t);
            var filteredDepartments = selectedDepartments.Where(x => departmentMap.ContainsKey(x)).ToList();
            if (filteredDepartments.Count > 0)
            {
                violationResults = GetAmlWeekOverviewResult(filteredDepartments, departmentMap, null, t);
            }
        });

        return violationResults.Select(x => (IWidgetData)x).ToList();
    }

    /// <summary>
    /// Loads every position assigned to the current user (_identity.BrukerId) and keeps those whose
    /// PositionId appears in the rows, keyed by PositionId. ToDictionary throws if two kept
    /// assignments share a PositionId.
    /// </summary>
    private Dictionary<long, EmployeeAssignmentCargoMini> ListAssignmentsToUse(List<WorkScheduleRowForAml> wsoViolations, ITransactionHelper t)
    {
        var service = new Service.Assignments.AssignmentsService();
        var assignments = service.ListAndCacheAllUserAssignedPositionsAsMiniCargos(_identity.BrukerId, false, t);
        var assignmentsList = assignments.Values.ToList();
        var positionIdsUsed = wsoViolations.Select(x => x.PositionId).ToHashSet();
        var assignmentsUsed = assignmentsList
            .Where(X => positionIdsUsed.Contains(X.PositionId))
            .ToDictionary(x => x.PositionId, x => x);
        return assignmentsUsed;
    }

    /// <summary>
    /// Whichever map is non-null picks the query: department ids when departmentMap is given,
    /// otherwise firm ids. Both use the current week plus a buffer of 3 weeks, and keep rows
    /// without violations so employees with only work hours still come back.
    /// </summary>
    private List<EmployeeAmlWeekOverviewResult> GetAmlWeekOverviewResult(List<int> selectedIds, Dictionary<int, DepartmentNameNrCargo> departmentMap, Dictionary<int, FirmNameNrCargo> firmMap, ITransactionHelper t)
    {
        var wsoService = new WorkScheduleOverviewDetailService(_taskHandler);
        var wsoViolations = departmentMap != null ? 
            wsoService.GetDepartmentAmlViolations(new AmlViolationsOptions
                {
                    OverviewOptions = new AmlOverviewViolationOptions
                    {
                        NrOfWeeksForBuffer = 3,
                        StartDate = GetDataStart(),
                        EndDate = GetDataEnd()
                    },
                    Filters = new AmlViolationFilters
                    {
                        DepartmentIds = selectedIds,
                        KeepResultsWithoutViolations = true
                    }
                }, t) :
            wsoService.GetFirmAmlViolations(new AmlViolationsOptions
                {
                    OverviewOptions = new AmlOverviewViolationOptions
                    {
                        NrOfWeeksForBuffer = 3,
                        StartDate = GetDataStart(),
                        EndDate = GetDataEnd()
                    },
                    Filters = new AmlViolationFilters
                    {
                        FirmIds = selectedIds,
                        KeepResultsWithoutViolations = true
                    }
                }, t);
        
        // The maps are passed on unchanged, so the null one tells the result factory which
        // grouping applies.
        return CreateWeekViolationsFromAmlResults(wsoViolations, departmentMap, firmMap, t);
    }

    /// <summary>
    /// An empty row list returns early, skipping the setup and assignment queries.
    /// </summary>
    private List<EmployeeAmlWeekOverviewResult> CreateWeekViolationsFromAmlResults(List<WorkScheduleRowForAml> wsoViolations, Dictionary<int, DepartmentNameNrCargo> departments, Dictionary<int, FirmNameNrCargo> firms, ITransactionHelper t)
    {
        if (wsoViolations.Count == 0)
        {
            return [];
        }
        
        var amlSetups = GetUsedAmlSetupsMap(wsoViolations, t);
        var assignments = ListAssignmentsToUse(wsoViolations, t);
        // Each row needs an assignment with its PositionId; otherwise the indexer throws
        // KeyNotFoundException. Rows with neither a violation nor work hours are dropped, and the
        // rest are sorted by name.
        return wsoViolations
            .Select(x => EmployeeAmlWeekOverviewResult.FromWsoAmlResultAndAssignment(assignments[x.PositionId], departments, firms, x, amlSetups))
            .Where(x => x.HasViolationOrWorkHours)
            .OrderBy(x => x.Name)
            .ToList();
    }

    /// <summary>
    /// Maps each AML setup id used by any day of the rows to its setup, so results can show which
    /// rules applied.
    /// </summary>
    private static Dictionary<int, AMLSetupCargo> GetUsedAmlSetupsMap(List<WorkScheduleRowForAml> wsoViolations, ITransactionHelper t)
    {
        var employeeIds = wsoViolations
            .Select(x => x.EmployeeId)
            .Distinct()
            .ToList();
        // Rows with no employees give an empty map without calling OppsettService.
        if (employeeIds.Count == 0)
        {
            return [];
        }
        // Get AMl setup to know what was used.
        var amlSetupIds = wsoViolations
            .SelectMany(x => x.Days)
            .Where(x => x.AmlInfo != null)
            .Select(x => x.AmlInfo.Sums.SetupId)
            .Distinct()
            .ToList();
        var service = new OppsettService();
        // ToDictionary requires ListAmlSetups to return each SetupId once.
        return service.ListAmlSetups(amlSetupIds, null, t).ToDictionary(x => x.SetupId, x => x);
    }

    /// <summary>
    /// Builds the table definition: a filter box, descending sort on Status, and PositionId as each
    /// row's unique key, matching the key used for assignments.
    /// </summary>
    private WidgetVisualCargo ConstructAmlWeekOverviewWidget(List<IWidgetCustomOption> customOptions, List<WidgetCustomSettings> customSettings)
    {
        var tableOptions = new WidgetTableOptions
        {
            ShowFilter = true,
            OrderType = OrderType.Desc,
            OrderKey = nameof(EmployeeAmlWeekOverviewResult.Status),
            RowUniqueProp = nameof(EmployeeAmlWeekOverviewResult.PositionId)
        };
        var widget = new WidgetVisualCargo
        {
            Caption = Name,
            DefaultSettings = WidgetSettings.ForTable(true, 10, true, tableOptions)
        };
        var result = widget;
        var list = new List<WidgetDisplayFormat>
        {
            new(nameof(EmployeeAmlWeekOverviewResult.Name), WinTid.Name, WidgetDataType.String)
        };
        WidgetDisplayFormat format;
        // The second column is Department only when the settings hold a department-id entry; with
        // null settings or a firm selection it is Firm. This mirrors ListData, where a department
        // entry alone selects the department grouping.
        if (customSettings == null || !customSettings.Any(x => x.DataId == WidgetDataKeys.DataKeyDepartmentId))
        {
            format = new WidgetDisplayFormat(nameof(EmployeeAmlWeekOverviewResult.Firm), WinTid.Firm, WidgetDataType.String);
            list.Add(format);
        }
        else
        {
            format = new WidgetDisplayFormat(nameof(EmployeeAmlWeekOverviewResult.Department), WinTid.Department, WidgetDataType.String);
            list.Add(format);
        }
        list.Add(new WidgetDisplayFormat(nameof(EmployeeAmlWeekOverviewResult.WorkHoursWeeklyValue), WinTid.WinTid_Generell_HoursWorkedThisWeek, WidgetDataType.Number));
        list.Add(new WidgetDisplayFormat(nameof(EmployeeAmlWeekOverviewResult.OvertimeWeeklyValue), WinTid.OvertimeThisWeek, WidgetDataType.Number));
        list.Add(new WidgetDisplayFormat(nameof(EmployeeAmlWeekOverviewResult.Overtime4WeekValue), WinTid.Overtime4Weeks, WidgetDataType.Number));
        list.Add(new WidgetDisplayFormat(nameof(EmployeeAmlWeekOverviewResult.OvertimeYTDValue), WinTid.OvertimeYTD, WidgetDataType.Number));
        // Status is shown as a number but left out of text searching.
        list.Add(new WidgetDisplayFormat(nameof(EmployeeAmlWeekOverviewResult.Status), WinTid.Status, WidgetDataType.Number) { DisableSearching = true });
        result.DisplayFormats = list;
        widget.Options = tableOptions;
        widget.CustomOptions = customOptions;
        widget.WidgetType = WidgetType.AmlWeekOverview;
        return widget;
    }
}
