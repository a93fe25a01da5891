using System;
using System.Collections.Generic;
using System.Linq;
using Calmeria.Cargo.AuditLog;
using Calmeria.Cargo.DashboardWidgets;
using Calmeria.Cargo.Shared;
using Calmeria.DataAccess.Dashboard.Widget;
using Calmeria.Service.Dashboard.Widgets.AbsenceStatistics;
using Calmeria.Service.Dashboard.Widgets.AmlDayViolation;
using Calmeria.Service.Dashboard.Widgets.AmlWeekOverview;
using Calmeria.Service.Dashboard.Widgets.DepartmentOvertime;
using Calmeria.Service.Dashboard.Widgets.EmployeeHeadcount;
using Calmeria.Service.Dashboard.Widgets.Milestones;
using Calmeria.Service.Dashboard.Widgets.VacationBalance;
using SupportLibrary.Data;
using SupportLibrary.Exceptions;
using SupportLibrary.Extensions;
using SupportLibrary.Logging;

namespace Calmeria.Service.Dashboard.Widgets;

/// <summary>
/// Method boundaries of this class are intercepted for logging by the aspect.
/// </summary>
[Log]
public class WidgetManager : AbstractService
{
    private readonly AuditIdentity _identity;
    private readonly ITaskHandler _taskHandler;
    /// <summary>
    /// One SQL accessor per manager, used for saving and listing custom settings; widget data
    /// itself comes from the type-specific services.
    /// </summary>
    private readonly WidgetSqlDb _sqlDb = new();

    /// <summary>
    /// The <see cref="WidgetManager"/>  constructor.
    /// </summary>
    /// <param name="identity">
    /// The loggable identity of the state that this instance of the service will be operating under
    /// </param>
    /// <param name="taskHandler">
    /// An optional custom task handler
    /// </param>
    public WidgetManager(
        AuditIdentity identity = null,
        ITaskHandler taskHandler = null
    )
    {
        // When no identity is passed, the one from AuditLogService is used, and every widget
        // service built by this instance shares it.
        _identity = identity ?? AuditLogService.GetIdentity();
        // A DefaultTaskHandler is used when none is given; it reaches only the AML widget
        // services.
        _taskHandler = taskHandler ?? new DefaultTaskHandler();
    }

    /// <summary>
    /// Retrieves all widgets that can be enabled
    /// </summary>
    public List<SelectableWidget> ListSelectableWidgets()
    {
        var widgets = new List<SelectableWidget>();

        // Every WidgetType value is asked for its service, so adding an enum member without a
        // matching case in GetWidgetServiceFromType makes this listing throw for all callers.
        foreach (WidgetType widgetType in Enum.GetValues(typeof(WidgetType)))
        {
            var widgetService = GetWidgetServiceFromType(widgetType);
            // Id -1 with no transaction and no override asks each service for a preview of a new,
            // unsaved widget, so the list shows default content rather than any user's settings.
            var widget = widgetService.GetWidget(-1, null, null);

            widgets.Add(new SelectableWidget(widgetType, widgetService.Name, widgetService.Description,
                widgetService.DefaultSize, widget));
        }

        return widgets;
    }

    /// <summary>
    /// Retrieves a widget service for a defined widget type
    /// </summary>
    /// <param name="widgetType">
    /// The type of widget service to be returned
    /// </param>
    public IWidgetService GetWidgetServiceFromType(WidgetType widgetType)
    {
        // Each call builds a new service instance; only the two AML services receive the task
        // handler. Unmapped values throw NotImplementedException.
        return widgetType switch
        {
            WidgetType.OvertimeStatistics => new OvertimeStatisticsWidgetService(_identity),
            WidgetType.EmployeeHeadcount => new EmployeeHeadcountWidgetService(_identity),
            WidgetType.AbsenceStatistics => new AbsenceStatisticsWidgetService(_identity),
            WidgetType.AmlDayViolation => new AmlDayViolationWidgetService(_identity, _taskHandler),
            WidgetType.AmlWeekOverview => new AmlWeekOverviewWidgetService(_identity, _taskHandler),
            WidgetType.Milestones => new MilestonesWidgetService(_identity),
            WidgetType.VacationBalance => new VacationBalanceWidgetService(_identity),
            _ => throw new NotImplementedException()
        };
    }

    /// <summary>
    /// This method will retrieve a widget object for the provided type
    /// </summary>
    /// <param name="widgetType">
    /// The type of widget to be retrieved
    /// </param>
    /// <param name="widgetId">
    /// Widget Id, used to create a new widget if new. -1 will create a new widget.
    /// </param>
    /// <param name="settingsOverride">
    /// Optional, can be provided to override the generation of a widget with the current values inside of the database
    /// </param>
    /// <returns>
    /// A <see cref="WidgetVisualCargo"/> of the widget type
    /// </returns>
    public WidgetVisualCargo GetWidget(
        WidgetType widgetType,
        int widgetId,
        List<WidgetCustomSettings> settingsOverride = null
    ) => GetWidget(widgetType, widgetId, null, settingsOverride);

    /// <summary>
    /// This method will retrieve a widget object for the provided type
    /// </summary>
    /// <param name="widgetType">
    /// The type of widget to be retrieved
    /// </param>
    /// <param name="widgetId">
    /// Widget Id, used to create a new widget if new. -1 will create a new widget.
    /// </param>
    /// <param name="transaction">
    /// Internal overload, used if the retrieving is done inside a transaction
    /// </param>
    /// <param name="settingsOverride">
    /// Optional, can be provided to override the generation of a widget with the current values inside of the database
    /// </param>
    /// <returns>
    /// A <see cref="WidgetVisualCargo"/> of the widget type
    /// </returns>
    internal WidgetVisualCargo GetWidget(
        WidgetType widgetType,
        int widgetId,
        ITransactionHelper transaction,
        List<WidgetCustomSettings> settingsOverride = null
    )
    {
        // Stays null if the wrapped call does not run the lambda; callers get whatever the service
        // returned otherwise.
        WidgetVisualCargo widget = null;

        IWidgetService widgetService = GetWidgetServiceFromType(widgetType);

        // The service call runs through DataHelper.TransactionWrapper with the caller's
        // transaction, or with null when called through the public overload. The result is
        // captured in the outer variable because this lambda returns nothing.
        DataHelper.TransactionWrapper(transaction, t =>
        {
            widget = widgetService.GetWidget(widgetId, t, settingsOverride);
        });

        return widget;
    }

    /// <summary>
    /// Saves the widget custom settings for any types of widgets
    /// </summary>
    /// <param name="customSettings">
    /// The custom settings which should be saved
    /// </param>
    public void SaveWidgetCustomSettings(List<WidgetCustomSettings> customSettings) => SaveWidgetCustomSettings(customSettings, null);

    /// <summary>
    /// Saves the widget custom settings for any types of widgets
    /// </summary>
    /// <param name="customSettings">
    /// The custom settings which should be saved
    /// </param>
    /// <param name="transaction">
    /// Internal overload, used if the retrieving is done inside a transaction
    /// </param>
    internal void SaveWidgetCustomSettings(List<WidgetCustomSettings> customSettings, ITransactionHelper transaction)
    {
        // The id check runs before the empty check and uses ?. so a null list skips it; null and
        // empty lists then fail as "Nothing to save". A list holding any entry with id 0 or below
        // is refused as a whole, so nothing is saved for the valid entries either.
        if (customSettings?.Any(x => x.WidgetId <= 0) == true)
        {
            throw new ValidationException("Saving widget custom settings requires the widgets to be saved");
        }

        if (customSettings.IsNullOrEmpty())
        {
            throw new ValidationException("Nothing to save");
        }

        DataHelper.TransactionWrapper(transaction, t =>
        {
            _sqlDb.SaveWidgetCustomSettings(customSettings, t);
        });
    }

    /// <summary>
    /// Will list the custom options for a widget type including relevant data for the user.
    /// </summary>
    public List<IWidgetCustomOption> ListWidgetCustomOptionsWithData(WidgetType widgetType) => ListWidgetCustomOptionsWithData(widgetType, null);

    /// <summary>
    /// Will list the custom options for a widget type including relevant data for the user.
    /// </summary>
    internal List<IWidgetCustomOption> ListWidgetCustomOptionsWithData(WidgetType widgetType, ITransactionHelper transaction)
    {
        IWidgetService widgetService = GetWidgetServiceFromType(widgetType);

        // Filled inside the wrapper callback, so it holds the service's result only after the
        // wrapper has run it.
        List<IWidgetCustomOption> customOptions = null;

        DataHelper.TransactionWrapper(transaction, t =>
        {
            customOptions = widgetService.ListCustomOptions(t);
        });

        return customOptions;
    }

    /// <summary>
    /// Will retrieve a list of <see cref="WidgetCustomSettings"/> for a defined widget id, if the user
    /// has a custom saved format of the widget, that will be included.
    /// 
    /// Custom settings must be bound to a widget, therefore a new widget (id <= 0), will throw an error.
    /// </summary>
    public List<WidgetCustomSettings> ListWidgetCustomSettings(int widgetId) => ListWidgetCustomSettings(widgetId, null);

    /// <summary>
    /// Will retrieve a list of <see cref="WidgetCustomSettings"/> for a defined widget id, if the user
    /// has a custom saved format of the widget, that will be included.
    /// 
    /// Custom settings must be bound to a widget, therefore a new widget (id <= 0), will throw an error.
    /// </summary>
    internal List<WidgetCustomSettings> ListWidgetCustomSettings(int widgetId, ITransactionHelper transaction)
    {
        // Custom settings are keyed to a saved widget, so id 0 and negative ids, including the -1
        // used for new widgets, are rejected before any database access.
        if (widgetId <= 0)
        {
            throw new InvalidOperationException("A new widget cant have custom settings");
        }

        // Unlike GetWidget, this wrapper form returns the lambda's value directly.
        return DataHelper.TransactionWrapper(transaction, t =>
        {
            return _sqlDb.ListWidgetCustomSettings(widgetId, t);
        });
    }

    /// <summary>
    /// Will retrieve a list of <see cref="IWidgetData"/> for each element to be shown
    /// for a defined widget type
    /// </summary>
    public List<IWidgetData> ListWidgetData(WidgetType widgetType, List<WidgetCustomSettings> customSettings) => ListWidgetData(widgetType, customSettings, null);

    /// <summary>
    /// Will retrieve a list of <see cref="IWidgetData"/> for each element to be shown
    /// for a defined widget type
    /// </summary>
    internal List<IWidgetData> ListWidgetData(WidgetType widgetType, List<WidgetCustomSettings> customSettings, ITransactionHelper transaction)
    {
        // An unmapped widget type throws here, before any transaction is opened or joined.
        IWidgetService widgetService = GetWidgetServiceFromType(widgetType);

        return DataHelper.TransactionWrapper(transaction, t =>
        {
            return widgetService.ListData(customSettings, t);
        });
    }
}
