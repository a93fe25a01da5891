/*
 * Extends widget settings with the owning widget's id. FromWidget copies the display type, refresh
 * fields, custom texts and table options from a widget's settings. The table and chart display
 * flags are not copied and stay at their defaults.
 */
using Calmeria.Cargo.AuditLog; 
using System; 

namespace  Calmeria.Cargo.DashboardWidgets {
[Serializable]
    public class WidgetSettingsInternal : WidgetSettings, IAuditable
    {
        public WidgetSettingsInternal(WidgetDisplayType widgetDisplayType, bool autoRefresh, int? refreshInterval, bool showManualRefresh, int widgetId, string customName, string customDescription) 
            : base(widgetDisplayType, autoRefresh, refreshInterval, showManualRefresh, customName, customDescription)
        {
            WidgetId = widgetId;
        }

        public static WidgetSettingsInternal FromWidget(WidgetCargo widget)
        {
            var settings = widget.Settings;
            var res = new WidgetSettingsInternal(settings.WidgetDisplayType, settings.AutoRefresh, settings.RefreshInterval, settings.ShowManualRefresh, widget.Id, settings.CustomName, settings.CustomDescription)
            {
                TableOptions = settings.TableOptions
            };
            return res;
        }

        public int WidgetId { get; set; }

        /// <summary>
        /// Because the class lists IAuditable again, interface calls reach this method. As a result
        /// only WidgetId is excluded, and the base class's list is not combined with it.
        /// </summary>
        public new string[] ListPropertiesExcludedFromAudit()
        {
            return new string[] { "WidgetId" };
        }
    }
}
