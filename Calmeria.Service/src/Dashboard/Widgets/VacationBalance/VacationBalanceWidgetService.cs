/*
 * Builds a dashboard table widget that lists employee vacation balances for departments the
 * current user can see. GetWidget combines the department dropdown, built without loading
 * department data, with the widget's stored or overriding settings, and returns a table layout
 * sorted by remaining vacation. ListData reads the selected department ids from the settings and
 * drops any that are missing from the user's department map. It then gets the user's assigned
 * employees in the remaining departments and fetches their balances. The data window runs from
 * January 1 of the current year through today.
 */
using System.Collections.Generic;
using System.Linq;
using SupportLibrary.Data;
using SupportLibrary.Extensions;
using SupportLibrary.Helpers;
using Calmeria.Cargo.AuditLog;
using Calmeria.Cargo.DashboardWidgets;
using Calmeria.Cargo.DashboardWidgets.WidgetData.VacationBalance;
using Calmeria.Cargo.Enhet;
using Calmeria.Cargo.Felles;
using Calmeria.Cargo.Sikkerhet;
using Calmeria.Service.Ansatt;
using Calmeria.Service.Assignments;

namespace Calmeria.Service.Dashboard.Widgets.VacationBalance;

public class VacationBalanceWidgetService : WidgetServiceBase, IWidgetService
{
    public VacationBalanceWidgetService(AuditIdentity identity) : base(identity)
    { }

    public string Name => Resources.WinTid.VacationBalanceWidget;

    public string Description =>
        Resources.WinTid.VacationBalanceWidgetDescription;

    /// <summary>
    /// Recomputed on each read from the current time, so a day in March of year Y gives January 1
    /// of year Y.
    /// </summary>
    public System.DateTime StartDate => GetDataStart();

    public System.DateTime EndDate => GetDataEnd();

    public WidgetDefaultSize DefaultSize => new(6, 8);

    private readonly VacationBalanceService _vacationBalanceService = new();

    private readonly AssignmentsService _assignmentsService = new();

    private static System.DateTime GetDataStart()
    {
        var today = TimeProvider.CurrentTime.Today();
        return new System.DateTime(today.Year, 1, 1);
    }

    private static System.DateTime GetDataEnd()
    {
        var today = TimeProvider.CurrentTime.Today();
        return today;
    }

    WidgetVisualCargo IWidgetService.GetWidget(int widgetId, ITransactionHelper transaction,
        List<WidgetCustomSettings> settingsOverride)
    {
        return GetWidget(widgetId, transaction, settingsOverride);
    }

    internal WidgetVisualCargo GetWidget(int widgetId, ITransactionHelper transaction, List<WidgetCustomSettings> settingsOverride)
    {
        // Passing false builds the dropdown from an empty map, so rendering the widget skips the
        // department lookup; only the interface call to ListCustomOptions fills the dropdown with
        // the user's departments.
        var customOptions = DataHelper.TransactionWrapper(transaction,
            t => ListCustomOptions(false, t));

        var customSettings = GetCustomSettingsForWidget(widgetId, settingsOverride, transaction);

        var widget = ConstructVacationBalanceWidget(customOptions, customSettings);

        return widget;
    }

    List<IWidgetCustomOption> IWidgetService.ListCustomOptions(ITransactionHelper transaction)
    {
        // The options editor needs the real department choices, so this path loads the user's
        // department map.
        return ListCustomOptions(true, transaction);
    }

    internal List<IWidgetCustomOption> ListCustomOptions(bool useDataList, ITransactionHelper transaction)
    {
        var departmentsDropdown = GetWidgetDropdownDepartmentOptions(
            useDataList
                ? DataHelper.TransactionWrapper(transaction, t => ListUsersDepartmentMap(t))
                : new(), useDataList);
        var customOptions = new List<IWidgetCustomOption>() { departmentsDropdown };
        return customOptions;
    }

    public List<IWidgetData> ListData(List<WidgetCustomSettings> customSettings, ITransactionHelper transaction)
    {
        // Only settings whose DataId is "DepartmentId" and whose Value is not null count. Null or
        // empty settings give an empty list, and the method returns no rows without opening a
        // transaction.
        var selectedDepartments = customSettings.IsNullOrEmpty() ? new() : customSettings
            .Where(x => x.DataId == "DepartmentId" && x.Value != null).Select(x => x.GetValueInt()).ToList();
        if (selectedDepartments.IsNullOrEmpty())
            return new();
        var result = ListVacationBalanceWidgetData(selectedDepartments, transaction);

        return result;
    }

    private List<IWidgetData> ListVacationBalanceWidgetData(List<int> selectedDepartments, ITransactionHelper transaction)
    {
        var violationResults = new List<VacationBalanceResult>();
        // The department map and the balance query share one transaction. If none of the selected
        // departments is in the user's map, the list stays empty, so departments the user can't
        // see give no rows rather than an error.
        DataHelper.TransactionWrapper(transaction, t =>
        {
            var departmentMap = ListUsersDepartmentMap(t);
            var visibleDepartments = selectedDepartments.Where(x => departmentMap.ContainsKey(x)).ToList();
            if (visibleDepartments.Count > 0)
            {
                violationResults = GetVacationBalanceResult(visibleDepartments, t);
            }
        });

        return violationResults.Select(x => (IWidgetData)x).ToList();
    }

    private List<VacationBalanceResult> GetVacationBalanceResult(List<int> selectedDepartments, ITransactionHelper transaction)
    {
        // The assignments are looked up for this identity's user and the given departments. Only
        // the EmployeeId of each dictionary value is used, and the department list is passed on
        // again to the balance query.
        var assignedEmployees = _assignmentsService.ListUserAssignedEmployees(_identity.BrukerId, selectedDepartments, transaction);
        var employeeIds = assignedEmployees.Values.Select(x => x.EmployeeId).ToList();

        return _vacationBalanceService.GetEmployeesVacationBalance(employeeIds,
            selectedDepartments, transaction);
    }

    private WidgetVisualCargo ConstructVacationBalanceWidget(List<IWidgetCustomOption> customOptions,
        List<WidgetCustomSettings> customSettings)
    {
        // The same options object is placed in both DefaultSettings and Options. OrderKey and
        // RowUniqueProp name properties of the data rows, so they must stay in step with the row
        // type.
        var tableOptions = new WidgetTableOptions()
        {
            ShowFilter = true,
            OrderType = OrderType.Desc,
            OrderKey = "RemainingVacation",
            RowUniqueProp = "EmployeeId"
        };
        var widget = new WidgetVisualCargo()
        {
            Caption = this.Name,
            DefaultSettings = WidgetSettings.ForTable(true, 10, showTitle: true,
                tableOptions: tableOptions),
            DisplayFormats = new List<WidgetDisplayFormat>()
            {
                new("Name", Resources.WinTid.Name, WidgetDataType.String),
                new("Department", Resources.WinTid.Department, WidgetDataType.String),
                new("VacationUnit", Resources.WinTid.VacationUnit, WidgetDataType.String),
                new("TotalVacation", Resources.WinTid.Total, WidgetDataType.Number),
                new("CurrentRemainingVacation", Resources.WinTid.CurrentlyRemaining, WidgetDataType.Number),
                new("UsedVacation", Resources.WinTid.VacationTaken, WidgetDataType.Number),
                new("PlannedVacation", Resources.WinTid.Planned, WidgetDataType.Number),
                new("RemainingVacation", Resources.WinTid.RemainingAfterPlanned, WidgetDataType.Number),

            },
            Options = tableOptions,
            CustomOptions = customOptions,
            WidgetType = WidgetType.VacationBalance
        };

        return widget;
    }
}
