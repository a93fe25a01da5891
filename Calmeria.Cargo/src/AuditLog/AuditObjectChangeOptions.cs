using System.Collections.Generic;

namespace Calmeria.Cargo.AuditLog
{
    public class AuditObjectChangeBase
    {
        /// <summary>
        /// This will always be added to manual changes on the current object
        /// </summary>
        public List<AuditLogDataKey> AuditKeysToAlwaysInclude { get; set; }
        /// <summary>
        /// This will be use the current object if its not changed, one "row" per dictionary item - each row will have the same event/date as well as split by subfields of the viewmodel - depending on the options.
        /// This allows us to see 1 row per dept,employee,admgrp,title in one change all done by the map addional properties will be added to this as well, separate events though if subfields for ex is added to display in the activty viewer
        /// </summary>
        public List<Dictionary<AuditLogDataKey, List<AuditLogCargoData>>> DataMapsToAdd { get; set; }
    }
    public class AuditObjectChangeOptions : AuditObjectChangeBase
    {
        public AuditEventType? ChangeEvent { get; set; }

        public AuditEventType? CreatedEvent { get; set; }

        public AuditEventType? DeletedEvent { get; set; }

        public AuditObjectChangeOptions(AuditEventType changedEvent, AuditEventType createdEvent, AuditEventType deletedEvent)
        {
            ChangeEvent = changedEvent;
            CreatedEvent = createdEvent;
            DeletedEvent = deletedEvent;
        }

        public AuditObjectChangeOptions()
        {
        }

        public static AuditObjectChangeOptions FromAuditListChangeOptions(AuditListChangeOptions options)
        {
            // Copies only the always-include keys; the change, created and deleted events stay
            // null.
            return new AuditObjectChangeOptions() { AuditKeysToAlwaysInclude = options.AuditKeysToAlwaysInclude };
        }

        /// <summary>
        /// Sets only the created and change events, so DeletedEvent stays null.
        /// </summary>
        public static AuditObjectChangeOptions ForNewOrUpdated(AuditEventType changedEvent, AuditEventType createdEvent)
        {
            return new AuditObjectChangeOptions() {CreatedEvent = createdEvent, ChangeEvent = changedEvent };
        }
    }
}
