/*
 * Carries data monitor updates as a domain event and delivers them to a per-page handler. The
 * handler builds an Id from page type, user name, position id when positive and unique id when
 * given, and keeps the identity data for filtering. Handle drops the updates that this same user,
 * page type and unique id produced. It passes the rest in a new event to the OnUpdate callback and
 * does nothing when none remain.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.Tracing;
using System.Linq;
using Calmeria.Cargo.AuditLog;
using Calmeria.Cargo.DataMonitor;

namespace Calmeria.Cargo.Events
{
    public class PageUpdateEvent : DomainEvent.IDomainEvent
    {

        public PageUpdateEvent(List<DataMonitorUpdate> updates)
        {
            AllUpdates = updates;
        }

        public List<DataMonitorUpdate> AllUpdates { get; set; }
    }

    public class PageUpdateEventHandler : DomainEvent.IHandlesDomainEvent<PageUpdateEvent>
    {
        public AnsattIdentity Identity { get; set; }
        public AuditIdentity AuditIdentity { get; set; }
        public string Id { get; set; }
        public string UniqueId { get; private set; }
        public WebHovedMenyEnum PageType { get; set; }
        public PageUpdateEventHandler(AnsattIdentity identity, AuditIdentity auditIdentity, WebHovedMenyEnum pageType, string uniqueId, Action<PageUpdateEventHandler, PageUpdateEvent> onUpdate)
        {
            Identity = identity;
            AuditIdentity = auditIdentity;
            // For page type P, user u, position 5 and unique id x the Id becomes "P_u_5_x"; a
            // position of 0 or less, or a null unique id, drops that part.
            Id = $"{pageType}_{identity.Brukernavn}";
            if (identity.PositionId > 0)
            {
                Id += "_" + identity.PositionId;
            }
            if (uniqueId != null)
            {
                Id += "_" + uniqueId;
            }
            UniqueId = uniqueId;
            PageType = pageType;
            OnUpdate = onUpdate;
        }

     
        public Action<PageUpdateEventHandler, PageUpdateEvent> OnUpdate { get; set; }

        public void Handle(PageUpdateEvent evt)
        {
            PageUpdateEvent sanitizedEvent = GetSanitizedEvent(evt);
            if (sanitizedEvent == null)
            {
                return;
            }
            // Checked only after filtering, so a missing callback throws only when at least one
            // update survives.
            if (OnUpdate == null)
            {
                throw new InvalidOperationException("OnUpdate handler missing!");
            }

            OnUpdate(this, sanitizedEvent);
        }

        private PageUpdateEvent GetSanitizedEvent(PageUpdateEvent evt)
        {
            // Updates are matched against the creator string derived from this handler's audit
            // identity.
            string createdByForUpdate = DataMonitorUpdate.GetCreatedByFromAuditIdentity(AuditIdentity);
            List<DataMonitorUpdate> sanitized = evt.AllUpdates
                .Where(x =>
                {
                    // An update is kept when its creator, page type or unique id differs from this
                    // handler's; an update with a null page type is always kept.
                    if (x.CreatedBy != createdByForUpdate)
                    {
                        return true;
                    }

                    if (x.PageType == null || x.PageType != PageType)
                    {
                        return true;
                    }
                    if (x.UniqueId != UniqueId)
                    {
                        return true;
                    }

                    return false;
                })
                .ToList();

            // Returning null tells Handle to skip the callback entirely.
            if (sanitized.Count == 0)
            {
                return null;
            }
            return new PageUpdateEvent(sanitized);
        }

    }
}
