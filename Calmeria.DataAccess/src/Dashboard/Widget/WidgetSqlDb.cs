/*
 * Stores dashboard widgets in dashboard_widgets and their settings in widget_settings and
 * widget_settings_custom, all through the caller's transaction. Deletes work either on a list of
 * widget ids or on a whole setup. The setup-based settings deletes find their widgets through
 * dashboard_widgets, so they must run before DeleteWidgetsForSetup or their rows are left behind.
 * SaveWidgetsForSetup inserts the widget rows and writes the generated ids back onto the passed
 * objects, so later calls that read ids from those same objects see them.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Calmeria.Cargo.DashboardWidgets;
using Calmeria.Cargo.Shared;
using Calmeria.DataAccess.Shared;
using SupportLibrary.Data;
using SupportLibrary.Logging;

namespace Calmeria.DataAccess.Dashboard.Widget
{
    [Log]
    public class WidgetSqlDb : AbstractDataAccess
    {
        public void DeleteWidgetsById(List<int> widgetIds, ITransactionHelper t)
        {
            // Dapper expands the list after IN into one parameter per id, which is why @ids is
            // written without parentheses.
            DapperHelper.Execute("DELETE FROM dashboard_widgets WHERE widget_id IN @ids", new { ids = widgetIds },
                t);
        }

        public void DeleteWidgetSettings(List<int> widgetIds, ITransactionHelper t)
        {
            DapperHelper.Execute("DELETE FROM widget_settings WHERE widget_id IN @ids", new { ids = widgetIds }, t);
        }

        public void DeleteWidgetCustomSettings(List<int> widgetIds, ITransactionHelper t)
        {
            DapperHelper.Execute("DELETE FROM widget_settings_custom WHERE widget_id IN @ids", new { ids = widgetIds },
                t);
        }

        public void DeleteWidgetsForSetup(int setupId, ITransactionHelper t)
        {
            // This removes only widget rows, so the two settings deletes for the setup below have
            // to run before it.
            DapperHelper.Execute("DELETE FROM dashboard_widgets WHERE setup_id = @setupId", new { setupId },
                t);
        }

        public void DeleteWidgetCustomSettingsForSetup(int setupId, ITransactionHelper t)
        {
            // The subquery only finds widgets while the setup's rows still exist in
            // dashboard_widgets.
            DapperHelper.Execute(@"DELETE FROM widget_settings_custom WHERE widget_id IN (SELECT widget_id FROM dashboard_widgets WHERE setup_id = @setupId)",
                new { setupId }, t);
        }

        public void DeleteWidgetSettingsForSetup(int setupId, ITransactionHelper t)
        {
            DapperHelper.Execute(@"DELETE FROM widget_settings WHERE widget_id IN (SELECT widget_id FROM dashboard_widgets WHERE setup_id = @setupId)",
                new { setupId }, t);
        }

        public void SaveWidgetSettings(List<WidgetCargo> widgets, ITransactionHelper transaction)
        {

            // Only widgets that carry settings produce a row.
            var settings = widgets.Where(x => x.Settings != null)
                                  .Select(x => WidgetSettingsInternal.FromWidget(x))
                                  .ToList();

            // When no widget carries settings, no insert is sent.
            if (settings.Count == 0)
            {
                return;
            }

            // Column values must stay in the same order as the column list. An ascending sort is
            // stored as 1 and anything else, including missing table options, as 0; blank names
            // and descriptions are trimmed and stored as null.
            BatchInsert("INSERT INTO widget_settings (widget_id, show_filter, order_key, ordered_asc, display_type, auto_refresh, " +
                                "show_manual_refresh, refresh_interval, custom_name, custom_description, row_unique_prop)",
                                    settings, widget => new List<object>
                                    {
                                        widget.WidgetId, widget.TableOptions?.ShowFilter ?? false, widget.TableOptions?.OrderKey, widget.TableOptions?.OrderType == OrderType.Asc ? 1 : 0,
                                        widget.WidgetDisplayType.ToString(), widget.AutoRefresh, widget.ShowManualRefresh,
                                        DataHelper.NullableInt2Null(widget.RefreshInterval),
                                        DataHelper.EmptyString2Null(widget.CustomName?.Trim()), DataHelper.EmptyString2Null(widget.CustomDescription?.Trim()),
                                        DataHelper.EmptyString2Null(widget.TableOptions?.RowUniqueProp)
                                    },
                                    2, transaction);
        }

        /// <summary>
        /// Only position and size change, and widget type and setup stay as stored. If no row has
        /// this widget id, nothing is updated.
        /// </summary>
        public void UpdateWidget(WidgetCargo widget, ITransactionHelper t)
        {
            DapperHelper.Execute("UPDATE dashboard_widgets SET x_pos = @x_pos, y_pos = @y_pos, width = @width, height = @height WHERE widget_id = @widgetId",
                new
                {
                    x_pos = widget.PositionData.PositionX,
                    y_pos = widget.PositionData.PositionY,
                    width = widget.PositionData.Width,
                    height = widget.PositionData.Height,
                    widgetId = widget.Id
                },
                t);
        }

        public void SaveWidgetsForSetup(int setupId, List<WidgetCargo> widgets, ITransactionHelper t)
        {
            // An empty list returns before any insert is sent.
            if (widgets.Count == 0)
            {
                return;
            }

            // Properties lists the inserted columns, and widget_id is the column whose generated
            // value comes back for each item. OnNewId then stores that value on its widget through
            // SetNewId.
            var options = new BatchInsertOptions<WidgetCargo, int>
            {
                BatchSize = 4,
                IdProperty = "widget_id",
                TableName = "dashboard_widgets",
                Properties = new List<string>
                {
                    "setup_id",
                    "widget_type",
                    "x_pos",
                    "y_pos",
                    "width",
                    "height"
                },
                GetParametersFromObject = (cargo) =>
                {
                    // These parameter names match the Properties entries. setup_id is the method
                    // argument, so it is the same for every widget in the batch.
                    return new List<IDataParameter>
                    {
                        DataHelper.GetParameter("setup_id", setupId),
                        DataHelper.GetParameter("widget_type", cargo.WidgetType.ToString()),
                        DataHelper.GetParameter("x_pos", cargo.PositionData.PositionX),
                        DataHelper.GetParameter("y_pos", cargo.PositionData.PositionY),
                        DataHelper.GetParameter("width", cargo.PositionData.Width),
                        DataHelper.GetParameter("height", cargo.PositionData.Height),
                    };
                },
                Items = widgets,
                OnNewId = (cargo, id) => cargo.SetNewId(id),
            };


            BatchInsertAndSetItemIds(options, t);
        }

        public List<WidgetCustomSettings> ListWidgetCustomSettings(int widgetId, ITransactionHelper t)
        {
            // data_value is aliased as Value so that it maps onto the Value property.
            var data = DapperHelper.Query<WidgetCustomSettings>("SELECT data_value as Value, data_type, widget_id, data_id FROM widget_settings_custom WHERE widget_id = @widgetId",
                new
                {
                    widgetId = widgetId
                },
                t);

            return data.ToList();
        }

        public void SaveWidgetCustomSettings(List<WidgetCustomSettings> customSettings, ITransactionHelper transaction)
        {
            if (customSettings.Count > 0)
            {
                // Values follow the column-list order. DataType is stored as its ToString text,
                // and DataId is passed through Null2EmptyString.
                BatchInsert("INSERT INTO widget_settings_custom (widget_id, data_value, data_type, data_id)", customSettings, (settingItem) =>
                    {
                        return new List<object>
                                  {
                                      settingItem.WidgetId, settingItem.Value, settingItem.DataType.ToString(), DataHelper.Null2EmptyString(settingItem.DataId),
                                  };
                    }, 6, transaction
                );
            }
        }
    }
}
