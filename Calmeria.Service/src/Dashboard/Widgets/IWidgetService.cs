using System;
using System.Collections.Generic;
using Calmeria.Cargo.DashboardWidgets;
using SupportLibrary.Data;

namespace Calmeria.Service.Dashboard.Widgets
{
    /// <summary>
    /// One dashboard widget type; each implementation supplies its data and options.
    /// </summary>
    public interface IWidgetService
    {
        String Name { get; }
        String Description { get; }

        /// <summary>
        /// The widget will look for data between these dates
        /// </summary>
        DateTime StartDate { get; }
        /// <summary>
        /// The widget will look for data between these dates
        /// </summary>
        DateTime EndDate { get; }

        /// <summary>
        /// The default physical size of the widget. 
        /// </summary>
        WidgetDefaultSize DefaultSize { get; }

        /// <summary>
        /// A non-null settingsOverride takes the place of stored custom settings.
        /// </summary>
        WidgetVisualCargo GetWidget(Int32 widgetId, ITransactionHelper transaction, List<WidgetCustomSettings> settingsOverride = null);

        List<IWidgetCustomOption> ListCustomOptions(ITransactionHelper transaction);
        List<IWidgetData> ListData(List<WidgetCustomSettings> customSettings, ITransactionHelper transaction);
    }
}
