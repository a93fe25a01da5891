using System.Collections.Generic;
using SupportLibrary.Data;
using Calmeria.Cargo.AuditLog;
using Calmeria.Cargo.DashboardWidgets;
using Calmeria.DataAccess.Dashboard;
using Calmeria.DataAccess.Dashboard.Widget;
using Calmeria.Service.Dashboard.Widgets;

namespace Calmeria.Service.Dashboard
{
    /// <summary>
    /// What the DashboardService files share: the identity the service acts and audits as, the
    /// user whose dashboards it handles, and the data access.
    /// </summary>
    public partial class DashboardService : AbstractService
    {
        private readonly AuditIdentity _identity;
        private string UserId => _identity?.BrukerId;

        private readonly DashboardSqlDb _dashboardSqlDb = new DashboardSqlDb();
        private readonly WidgetSqlDb _widgetSqlDb = new WidgetSqlDb();
        private readonly AuditLogService _auditLogService = new AuditLogService();

        /// <summary>
        /// Without an identity, the one of the current call (AuditLogService.GetIdentity) is used.
        /// </summary>
        public DashboardService(AuditIdentity identity = null)
        {
            _identity = identity ?? AuditLogService.GetIdentity();
        }

        /// <summary>
        /// Whether a widget of a kind that takes a department setting has this department chosen.
        /// </summary>
        internal bool IsDepartmentUsedByWidgets(int departmentId, ITransactionHelper transaction)
        {
            var widgetTypes = new List<(WidgetType, string)>
            {
                (WidgetType.AbsenceStatistics, WidgetDataKeys.DataKeyDepartmentId),
                (WidgetType.AmlDayViolation, WidgetDataKeys.DataKeyDepartmentId),
                (WidgetType.AmlWeekOverview, WidgetDataKeys.DataKeyDepartmentId),
                (WidgetType.OvertimeStatistics, WidgetDataKeys.DataKeyDepartmentId),
                (WidgetType.VacationBalance, WidgetDataKeys.DataKeyDepartmentId)
            };
            return DataHelper.TransactionWrapper(transaction, t => _dashboardSqlDb.IsDepartmentUsedByWidgets(departmentId, widgetTypes, t));
        }
    }
}
