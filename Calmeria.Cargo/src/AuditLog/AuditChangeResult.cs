/*
 * Pairs the optional event type chosen for an audit comparison with its per-key change map; both
 * are settable so callers can replace the map, and HasChanges is true when the map has any key.
 */
using System.Collections.Generic;

namespace Calmeria.Cargo.AuditLog
{
    public class AuditChangeResult
    {
        public AuditChangeResult(AuditEventType? eventType, Dictionary<AuditLogDataKey, List<AuditLogCargoData>> changedData)
        {
            EventType = eventType;
            ChangedData = changedData;
        }
        
        public AuditEventType? EventType { get; set; }
        public Dictionary<AuditLogDataKey, List<AuditLogCargoData>> ChangedData { get; set; }
        public bool HasChanges => ChangedData.Count > 0;
    }
}
