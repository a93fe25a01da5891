/*
 * Dashboard setup that carries its list of widgets and supplies audit data, leaving the IsNew flag
 * and the widget list out of what gets audited.
 */
using System;
using System.Collections.Generic;
using Calmeria.Cargo.AuditLog;

namespace Calmeria.Cargo.DashboardWidgets
{
    [Serializable]
    public class DashboardSetup : DashboardSetupBase, IAuditable
    {
        public DashboardSetup() : base() { }

        public DashboardSetup(string limitedToUser, int setupId, string name, bool isDefault, List<WidgetCargo> widgets) : base(limitedToUser, setupId, name, isDefault)
        {
            Widgets = widgets;
        }

        /// <summary>
        /// A setup counts as new while SetupId is still -1, the default from the base class, so one
        /// built with the parameterless constructor reports true.
        /// </summary>
        public bool IsNew => SetupId == -1;

        public List<WidgetCargo> Widgets { get; set; }

        public Dictionary<AuditLogDataKey, object> GetAuditData() => this.GetProperties();

        public string[] ListPropertiesExcludedFromAudit()
        {
            return new string[]{ nameof(IsNew), nameof(Widgets) };
        }
    }
}
