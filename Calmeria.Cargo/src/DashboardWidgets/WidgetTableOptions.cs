/*
 * Carries a widget table's filter visibility and sort settings, and exposes them for the audit log
 * through the two IAuditable methods.
 */
using Calmeria.Cargo.AuditLog; 
using System.Collections.Generic; 

namespace  Calmeria.Cargo.DashboardWidgets {
/// <summary>
/// Table sort and filter options; RowUniqueProp is left out of the audit.
/// </summary>
[System.Serializable]
    public class WidgetTableOptions : IAuditable, IWidgetOptions
    {
        public bool ShowFilter { get; set; }
        public OrderType OrderType { get; set; }
        /// <summary>
        /// May be null, as in the default table options, so no sort key is set.
        /// </summary>
        public string OrderKey { get; set; }
        public string RowUniqueProp { get; set; }

        public Dictionary<AuditLogDataKey, object> GetAuditData()
        {
            var auditData = this.GetProperties();
            return auditData;
        }

        public string[] ListPropertiesExcludedFromAudit()
        {
            // Uses nameof, so renaming the property keeps this list in step.
            return new string[] { nameof(RowUniqueProp)};
        }
    }
}
