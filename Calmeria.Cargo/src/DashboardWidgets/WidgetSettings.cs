/*
 * Holds a widget's user settings: display type, refresh behaviour, custom name and description,
 * table options, and separate display flags for tables and for charts. ForTable and ForChart build
 * settings for one display type and fill only that type's flags, leaving the rest at their
 * defaults. Audit data comes from the GetProperties extension, and the table and chart flags are
 * listed as excluded.
 */
using Calmeria.Cargo.AuditLog; 
using System; 
using System.Collections.Generic; 

namespace  Calmeria.Cargo.DashboardWidgets {
[Serializable]
    public class WidgetSettings : IAuditable
    {
        /// <summary>
        /// New instances start with ascending order, no order key and the filter hidden. The
        /// factories and callers can replace this object.
        /// </summary>
        public WidgetTableOptions TableOptions { get; set; } = new WidgetTableOptions()
        {
            OrderKey = null,
            OrderType = OrderType.Asc,
            ShowFilter = false                        
        };

        public WidgetSettings() { }

        /// <summary>
        /// Fills only the shared fields. TableOptions keeps its initializer value, and every table
        /// and chart flag stays false or null.
        /// </summary>
        public WidgetSettings(WidgetDisplayType widgetDisplayType, bool autoRefresh, int? refreshInterval, bool showManualRefresh,
            string customName = null, string customDescription = null)
        {
            WidgetDisplayType = widgetDisplayType;
            AutoRefresh = autoRefresh;
            RefreshInterval = refreshInterval;
            ShowManualRefresh = showManualRefresh;
            CustomName = customName;
            CustomDescription = customDescription;
        }

        /// <summary>
        /// The tableOptions argument always replaces the initializer value, so a call with no
        /// tableOptions leaves TableOptions null.
        /// </summary>
        public static WidgetSettings ForTable(bool autoRefresh = false, int? refreshInterval = null, bool showManualRefresh = false, WidgetTableOptions tableOptions = null,
            bool showIcon = false, int? rowLimit = null, bool showPagination = false, bool showTitle = false)
        {
            return new WidgetSettings(
                widgetDisplayType: WidgetDisplayType.Table,
                autoRefresh: autoRefresh,
                refreshInterval: refreshInterval,
                showManualRefresh: showManualRefresh
                )
            {
                TableOptions = tableOptions,
                ShowIcon = showIcon,
                RowLimit = rowLimit,
                ShowPagination = showPagination,
                ShowTitle = showTitle
            };
        }

        /// <summary>
        /// This factory does not assign TableOptions, so chart settings keep the default from the
        /// initializer.
        /// </summary>
        public static WidgetSettings ForChart(bool autoRefresh = false, int? refreshInterval = null, bool showManualRefresh = false,
            bool showLegend = false, bool showCaption = false, int? captionFontSize = null, int? maxDisplayCount = null, bool showChartDataLabels = false)
        {
            return new WidgetSettings(
                widgetDisplayType: WidgetDisplayType.Chart,
                autoRefresh: autoRefresh,
                refreshInterval: refreshInterval,
                showManualRefresh: showManualRefresh
                )
            {
                ShowLegend = showLegend,
                ShowCaption = showCaption,
                CaptionFontSize = captionFontSize,
                MaxDisplayCount = maxDisplayCount,
                ShowChartDataLabels = showChartDataLabels
            };
        }

        public WidgetDisplayType WidgetDisplayType { get; set; }
        public bool AutoRefresh { get; set; }
        public int? RefreshInterval { get; set; }
        public bool ShowManualRefresh { get; set; }
        public string CustomName { get; set; }
        public string CustomDescription { get; set; }
        // Table display
        public bool ShowIcon { get; set; }
        public int? RowLimit { get; set; }
        public bool ShowPagination { get; set; }
        public bool ShowTitle { get; set; }
        // Chart display
        public bool ShowLegend { get; set; }
        public bool ShowCaption { get; set; }
        public int? CaptionFontSize { get; set; }
        public int? MaxDisplayCount { get; set; }
        public bool ShowChartDataLabels { get; set; }

        /// <summary>
        /// Calls the GetProperties extension on this instance and returns its dictionary unchanged.
        /// </summary>
        public Dictionary<AuditLogDataKey, object> GetAuditData()
        {
            var auditData = this.GetProperties();
            return auditData;
        }

        public string[] ListPropertiesExcludedFromAudit()
        {
            // The table and chart display options have no audit key and stay out of the audit.
            return new string[] { nameof(ShowIcon), nameof(RowLimit), nameof(ShowPagination), nameof(ShowTitle), nameof(ShowLegend),
                nameof(ShowCaption), nameof(CaptionFontSize), nameof(MaxDisplayCount), nameof(ShowChartDataLabels) };
        }
    }
}
