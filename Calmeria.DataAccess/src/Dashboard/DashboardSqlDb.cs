/*
 * Reads and writes dashboard setups, the assignment of setups to users, and the widgets of a setup
 * together with their settings. Most methods pass an optional transaction straight to
 * DapperHelper; the DataHelper-based ones pick between the transactional and non-transactional
 * overloads themselves. A user's setup is resolved in three tiers: an explicit assignment row, a
 * default from a manager application setup, then the global default. Widget loading flattens
 * several joined tables per row and rebuilds one object graph per widget.
 */
using Dapper;
using Calmeria.Cargo.DashboardWidgets;
using Calmeria.DataAccess.Shared;
using SupportLibrary.Data;
using SupportLibrary.Exceptions;
using SupportLibrary.Logging;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

namespace Calmeria.DataAccess.Dashboard
{
    [Log]
    public class DashboardSqlDb : AbstractDataAccess
    {
        /// <summary>
        /// Counts rows of widget_settings_custom with data_type 'Number' whose data_value equals
        /// the given value and whose (data_id, widget_type) pair matches any of the given pairs, so
        /// a nonzero count means some widget of a listed type still references the value.
        /// </summary>
        private bool IsValueBeingUsedByWidgetsOfType(int valueToLookFor, List<(WidgetType, string)> widgetTypes, ITransactionHelper t)
        {
            StringBuilder sb = new StringBuilder(
            @"
                SELECT COUNT(*) FROM widget_settings_custom settings
                JOIN dashboard_widgets widget ON settings.widget_id = widget.widget_id
                WHERE settings.data_type = 'Number' AND settings.data_value = @valueToLookFor AND (");

            // One shared parameter for the value, plus two numbered parameters per pair, so the
            // names never clash however many pairs are given.
            var parameters = new List<IDataParameter>() { DataHelper.GetParameter("valueToLookFor", valueToLookFor) };

            bool first = true;
            for (var i = 0; i < widgetTypes.Count; i++)
            {
                var (widgetType, dataId) = widgetTypes[i];

                // For two pairs the loop appends "(settings.data_id = @dataId0 AND
                // widget.widget_type = @widgetType0)OR (settings.data_id = @dataId1 AND
                // widget.widget_type = @widgetType1)" inside the parentheses opened above.
                var innerQuery = $"(settings.data_id = @dataId{i} AND widget.widget_type = @widgetType{i})";
                parameters.Add(DataHelper.GetParameter($"dataId{i}", DataHelper.Null2EmptyString(dataId)));
                // The enum is sent as its name text, which is what widget.widget_type is compared
                // with.
                parameters.Add(DataHelper.GetParameter($"widgetType{i}", widgetType.ToString()));

                if (!first)
                {
                    innerQuery = "OR " + innerQuery;
                }

                sb.Append(innerQuery);

                first = false;
            }

            // Closes the parenthesis opened at the end of the base query, so the OR chain cannot
            // escape the data_type and data_value filters.
            sb.Append(")");

            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            var query = sb.ToString();
            // Without a transaction the helper runs the count on its own; with one, the count sees
            // uncommitted changes made earlier in that transaction.
            var result = t == null
                ? Convert.ToInt32(dataHelper.ExecuteScalar(CommandType.Text, query, parameters.ToArray()))
                : Convert.ToInt32(dataHelper.ExecuteScalar(t, CommandType.Text, query, parameters.ToArray()));

            return result != 0;
        }

        /// <summary>
        /// Checks the department id against whatever widget types and custom-setting keys the
        /// caller supplies.
        /// </summary>
        public bool IsDepartmentUsedByWidgets(int departmentId, List<(WidgetType, string)> widgetTypes, ITransactionHelper transaction)
        {
            return IsValueBeingUsedByWidgetsOfType(departmentId, widgetTypes, transaction);
        }

        /// <summary>
        /// Checks a single pair, AbsenceStatistics with the given data_id.
        /// </summary>
        public bool IsAbsenceStatisticsSetupUsedByWidgets(int setupId, string dataId, ITransactionHelper transaction)
        {
            var widgetTypes = new List<(WidgetType, string)>() { (WidgetType.AbsenceStatistics, dataId) };
            return IsValueBeingUsedByWidgetsOfType(setupId, widgetTypes, transaction);
        }

        public void DeleteDashboardSetup(int setupId, ITransactionHelper t)
        {
            DapperHelper.Execute("DELETE FROM dashboard_setup WHERE setup_id = @setupId", new { setupId }, t);
        }

        public void ResetDefaultStateOnAllSetups(ITransactionHelper t)
        {
            // There is no WHERE clause, so every setup loses its default flag.
            DapperHelper.Execute("UPDATE dashboard_setup SET is_default = 0", t);
        }

        public void UpdateDashboardSetup(DashboardSetup setup, ITransactionHelper t)
        {
            DynamicParameters parameters = new DynamicParameters();
            parameters.Add("SetupName", setup.SetupName);
            parameters.Add("IsDefault", DataHelper.Bool2Int(setup.IsDefault));
            // An empty user id is stored as NULL, which ListDashboardSetups treats as a setup
            // visible to everyone.
            parameters.Add("LimitedToUser", string.IsNullOrEmpty(setup.LimitedToUser) ? null : setup.LimitedToUser);
            parameters.Add("SetupId", setup.SetupId);

            DapperHelper.Execute("UPDATE dashboard_setup SET name = @SetupName, is_default = @IsDefault, limited_to_user = @LimitedToUser WHERE setup_id = @setupId", parameters, t);
        }

        public int SaveDashboardSetup(DashboardSetup setup, ITransactionHelper transaction)
        {
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            // SCOPE_IDENTITY returns the identity generated by this INSERT in the same scope and
            // writes it into the InputOutput parameter @Seq.
            const string commandText = @"INSERT INTO dashboard_setup (name, is_default, limited_to_user) VALUES (@SetupName, @IsDefault, @LimitedToUser) SELECT @Seq = SCOPE_IDENTITY()";
            IDataParameter[] parameters =
            {
                DataHelper.GetParameter("SetupName", setup.SetupName),
                DataHelper.GetParameter("IsDefault", DataHelper.Bool2Int(setup.IsDefault)),
                DataHelper.GetParameter("LimitedToUser", DataHelper.EmptyString2Null(setup.LimitedToUser)),
                DataHelper.GetParameter("Seq", GeneralDbType.Int, 8, ParameterDirection.InputOutput, false, 0, 0,
                                        "dashboard_setup.currval", DataRowVersion.Current, -1)
            };
            if (transaction == null)
            {
                dataHelper.ExecuteNonQuery(CommandType.Text, commandText, parameters);
            }
            else
            {
                dataHelper.ExecuteNonQuery(transaction, CommandType.Text, commandText, parameters);
            }

            // @Seq is the last array element, so its value after execution is the new setup_id.
            return (int)parameters[parameters.Count() - 1].Value;
        }

        public int? GetUsersExplicitDashboardSetup(string userId, ITransactionHelper t)
        {
            // Returns null when the user has no assignment row; Dapper's QuerySingleOrDefault
            // throws if more than one row matches.
            return DapperHelper.QuerySingleOrDefault<int?>("SELECT setup_id FROM dashboard_setup_assignment WHERE user_id = @userId", new { userId = userId }, t);
        }

        public int? GetUsersDashboardSetup(string userId, ITransactionHelper t)
        {
            // Priority 1 is the user's own assignment, 2 is the default_dashboard_setup of the
            // ApplikasjonOppsett the user's bruker row points to when IsManagerSetup = 1, and 3 is
            // any setup flagged is_default; TOP 1 with ORDER BY priority_level picks the most
            // specific one that exists. The result is null if all three are empty.
            return DapperHelper.QuerySingleOrDefault<int?>(@"SELECT TOP 1 setup_id FROM (
            SELECT setup_id, 1 as priority_level FROM dashboard_setup_assignment WHERE user_id = @userId
            UNION
            SELECT ao.default_dashboard_setup, 2 as priority_level FROM ApplikasjonOppsett ao JOIN bruker br ON br.ApplikasjonsOppsettId = ao.OppsettId AND
                ao.IsManagerSetup = 1 AND ao.default_dashboard_setup IS NOT NULL AND br.bruker_id = @userId
            UNION
            SELECT setup_id, 3 as priority_level FROM dashboard_setup WHERE is_default = 1) A ORDER BY A.priority_level",
                new { userId = userId }, t);
        }

        public void SaveUsersDashboardSetup(int setupId, string userId, ITransactionHelper t)
        {
            DapperHelper.Execute("INSERT INTO dashboard_setup_assignment (setup_id, user_id) VALUES (@setupId, @userId)", new { setupId, userId }, t);
        }

        public void DeleteUsersDashboardSetup(string userId, ITransactionHelper t)
        {
            DapperHelper.Execute("DELETE FROM dashboard_setup_assignment WHERE user_id = @userId", new { userId }, t);
        }

        public bool IsSetupInUse(int setupId, ITransactionHelper t)
        {
            var result = DapperHelper.QuerySingleOrDefault<int?>("SELECT COUNT(*) FROM dashboard_setup_assignment WHERE setup_id = @setupId", new { setupId }, t);
            // A null result compares as false, so a missing count reads as not in use.
            return result > 0;
        }

        public List<WidgetCargo> ListWidgetWithSettingsForSetup(int setupId, ITransactionHelper t)
        {
            // Both LEFT JOINs keep widgets that have no settings; a widget with N custom settings
            // comes back as N rows, each repeating the widget and settings columns.
            string selectWidgetsQuery = @"
            SELECT widget.widget_id as Id, widget.widget_type, widget.x_pos as PositionX, widget.y_pos as PositionY, widget.width, widget.height,
                settings.widget_id, settings.display_type as WidgetDisplayType, settings.auto_refresh, settings.show_manual_refresh, settings.refresh_interval, settings.custom_name,
                settings.custom_description, settings.show_filter, settings.order_key, settings.ordered_asc as OrderType, settings.row_unique_prop,
                custom_settings.widget_id, custom_settings.data_id, custom_settings.data_value as Value, custom_settings.data_type
            FROM dashboard_widgets widget
            LEFT JOIN widget_settings settings ON settings.widget_id = widget.widget_id
            LEFT JOIN widget_settings_custom custom_settings ON custom_settings.widget_id = widget.widget_id
            WHERE setup_id = @setupId
            ORDER BY widget.setup_id, widget.widget_id, widget.widget_type";

            var widgetDictionary = new Dictionary<int, WidgetCargo>();

            // Uses t.Connection directly, so unlike most other methods here this one needs a
            // non-null transaction.
            var list = t.Connection.Query<WidgetCargo, WidgetPositionData, WidgetSettings, WidgetTableOptions, WidgetCustomSettings, WidgetCargo>(
                selectWidgetsQuery,
                (widget, position, settings, table, customSettings) =>
                {
                    // The first row of a widget builds its object graph; later rows for the same
                    // Id reuse the stored instance and only add their custom setting.
                    if (!widgetDictionary.TryGetValue(widget.Id, out WidgetCargo currentWidget))
                    {
                        widget.PositionData = position;
                        widget.Settings = settings;
                        // When the LEFT JOIN finds no widget_settings row, Dapper passes null for
                        // settings, so the table options cannot be attached.
                        if (widget.Settings != null)
                        {
                            widget.Settings.TableOptions = table;
                        }
                        widget.CustomSettings = new List<WidgetCustomSettings>();
                        widgetDictionary[widget.Id] = widget;
                        currentWidget = widget;
                    }

                    // A null customSettings means the widget has no custom settings row; it is
                    // skipped so the list stays empty rather than containing null.
                    if (customSettings != null)
                    {
                        currentWidget.CustomSettings.Add(customSettings);
                    }


                    return currentWidget;
                },
                new { setupId },
                t.Transaction,
                true,
                // Still need to pass the id's as seperate columns so SQL recognises them as mapping points.
                "Id, PositionX, widget_id, show_filter, widget_id"
            )
            .Distinct()
            .ToList();

            return list;
        }

        public List<DashboardSetupSelectable> ListDashboardSetups(string userId, ITransactionHelper t)
        {
            string query = @"
            SELECT 
                dashboard_setup.setup_id, 
                name as SetupName, 
                is_default, 
                limited_to_user, 
                MAX(CASE WHEN dsa.user_id IS NOT NULL THEN 1 ELSE 0 END) as is_in_use 
            FROM 
                dashboard_setup 
            LEFT JOIN 
                dashboard_setup_assignment dsa 
            ON 
                dsa.setup_id = dashboard_setup.setup_id 
            WHERE 
                limited_to_user IS NULL {0} 
            GROUP BY 
                dashboard_setup.setup_id, 
                name, 
                is_default, 
                limited_to_user 
            ORDER BY 
                name";

            DynamicParameters param = new DynamicParameters();

            // With a null userId the placeholder becomes empty and only setups with no user
            // restriction are listed. With a userId, setups limited to that user are listed as
            // well.
            string asLimitedUserString = "";
            if (userId != null)
            {
                param.Add("userId", userId);
                asLimitedUserString = "OR limited_to_user = @userId";
            }

            // String.Format only inserts the fixed OR clause; the user id itself travels as the
            // @userId parameter.
            return DapperHelper.Query<DashboardSetupSelectable>(String.Format(query, asLimitedUserString), param, t).ToList();
        }

        public DashboardSetup GetDashboardSetup(int setupId, ITransactionHelper t)
        {
            // Returns null when no setup has the id.
            return DapperHelper.QuerySingleOrDefault<DashboardSetup>("SELECT setup_id, name as SetupName, is_default, limited_to_user FROM dashboard_setup WHERE setup_id = @setupId", new { setupId }, t);
        }
    }
}
