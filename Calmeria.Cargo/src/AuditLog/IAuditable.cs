using System.Collections.Generic;

namespace Calmeria.Cargo.AuditLog
{
    /// <summary>
    /// Interface for classes that should be auditable.
    /// </summary>
    public interface IAuditable
    {
        /// <summary>
        /// Returns a dictionary of data that is necessary to log in the audit log.
        /// </summary>
        /// <returns>The data as a dictionary of AuditLogDataKey and object.</returns>
        Dictionary<AuditLogDataKey, object> GetAuditData();

        /// <summary>
        /// Returns a list of properties of the IAuditable object that are not to be logged in the audit log. 
        /// </summary>
        /// <returns>Collection of properties excluded from audit logging.</returns>
        string[] ListPropertiesExcludedFromAudit();
    }
}
