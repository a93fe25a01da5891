/*
 * Describes an audit-log query: a subject identity filter and a target identity filter, event
 * types, and date windows for when the entry was recorded and when the event applies. It also
 * holds an optional key/before/after data search, ordering and paging. AuditLogFilterIdentity and
 * AuditLogFilterData are the pieces a filter can hold. The Uses… properties report whether each
 * piece actually constrains the query, so a piece that is present but has empty strings counts as
 * unused.
 */
using System;
using System.Collections.Generic;

namespace Calmeria.Cargo.AuditLog
{
    public class AuditLogFilter
    {
        public AuditLogFilter()
        {
        }

        /// <summary>
        /// Wraps the single event type in a one-item list and forwards to the list constructor, so
        /// EventTypes is never null on this path.
        /// </summary>
        public AuditLogFilter(AuditLogFilterIdentity subjectFilter, AuditLogFilterIdentity targetFilter, AuditEventType eventType, AuditLogOrderTypeEnum orderType, bool reverse, int nrToTake, int currentIndex, DateTime? auditFromDate = null, DateTime? auditToDate = null, DateTime? eventAppliesFromDate = null, DateTime? eventAppliesToDate = null, AuditLogFilterData dataFilter = null) 
            : this(subjectFilter, targetFilter, new List<AuditEventType>() { eventType }, orderType, reverse, nrToTake, currentIndex, auditFromDate, auditToDate, eventAppliesFromDate, eventAppliesToDate, dataFilter)
        {

        }

        public AuditLogFilter(AuditLogFilterIdentity subjectFilter, AuditLogFilterIdentity targetFilter, List<AuditEventType> eventTypes, AuditLogOrderTypeEnum orderType, bool reverse, int nrToTake, int currentIndex, DateTime? auditFromDate = null, DateTime? auditToDate = null, DateTime? eventAppliesFromDate = null, DateTime? eventAppliesToDate = null, AuditLogFilterData dataFilter = null)
        {
            SubjectFilter = subjectFilter;
            TargetFilter = targetFilter;
            EventTypes = eventTypes;
            OrderType = orderType;
            Reverse = reverse;
            NrToTake = nrToTake;
            CurrentIndex = currentIndex;
            AuditFromDate = auditFromDate;
            AuditToDate = auditToDate;
            EventAppliesFromDate = eventAppliesFromDate;
            EventAppliesToDate = eventAppliesToDate;
            DataFilter = dataFilter;
        }

        public static AuditLogFilter UnFiltered()
        {
            // Sets no identities and an empty event-type list, orders by AuditDate with Reverse
            // set, and takes up to 1000000 rows starting at index 0.
            return new AuditLogFilter(null, null, new List<AuditEventType>(), AuditLogOrderTypeEnum.AuditDate, true, 1000000, 0);
        }

        public void SetEventType(AuditEventType type)
        {
            // Replaces, rather than appends to, any event types already set.
            EventTypes = new List<AuditEventType>() { type };
        }

        public AuditLogFilterIdentity SubjectFilter { get; set; }
        public AuditLogFilterIdentity TargetFilter { get; set; }

        public AuditLogFilterData DataFilter { get; set; }

        public List<AuditEventType> EventTypes { get; set; }

        public AuditLogOrderTypeEnum OrderType { get; set; }

        public bool Reverse { get; set; }
        /// <summary>
        /// NrToTake and CurrentIndex get no range checks here; UnFiltered sets them to 1000000 and
        /// 0.
        /// </summary>
        public int NrToTake { get; set; }
        public int CurrentIndex { get; set; }
        public DateTime? AuditFromDate { get; set; }
        public DateTime? AuditToDate { get; set; }

        public DateTime? EventAppliesFromDate { get; set; }

        public DateTime? EventAppliesToDate { get; set; }

        /// <summary>
        /// No constructor sets this, so it stays null unless assigned.
        /// </summary>
        public List<long> RestrictToPositionIds { get; set; }

        public bool UsesDataFilter
        {
            get
            {
                // A data filter counts as used only if at least one of its three strings is
                // non-empty; FilterType alone does not make it used.
                if (DataFilter != null && (!string.IsNullOrEmpty(DataFilter.SearchAfter) || !string.IsNullOrEmpty(DataFilter.SearchBefore) || !string.IsNullOrEmpty(DataFilter.SearchKey)))
                {
                    return true;
                }
                return false;
            }
        }

        public bool UsesTargetFilter
        {
            get
            {
                // An identity whose four strings are all null or empty counts as unused, even when
                // its FilterType is set.
                return TargetFilter != null && TargetFilter.FilterIsUsed;
            }
        }
        public bool UsesSubjectFilter
        {
            get
            {
                return SubjectFilter != null && SubjectFilter.FilterIsUsed;
            }
        }
    }

    public class AuditLogFilterData
    {
        public AuditLogFilterData()
        {
        }

        public AuditLogFilterData(AuditLogFilterType filterType, AuditLogDataKey searchKey, string searchBefore, string searchAfter) : this(filterType, searchKey.ToString(), searchBefore, searchAfter)
        {

        }

        /// <summary>
        /// The enum overload above forwards here with searchKey.ToString(), so both paths store the
        /// key as text.
        /// </summary>
        public AuditLogFilterData(AuditLogFilterType filterType, string searchKey, string searchBefore, string searchAfter)
        {
            FilterType = filterType;
            SearchKey = searchKey;
            SearchBefore = searchBefore;
            SearchAfter = searchAfter;
        }

        public AuditLogFilterType FilterType { get; set; }
        public string SearchKey { get; set; }
        public string SearchBefore { get; set; }
        public string SearchAfter { get; set; }
    }

    public class AuditLogFilterIdentity
    {
        /// <summary>
        /// Each factory fills exactly one of the four identity strings and leaves the others null.
        /// For example, ForPosition(type, "42") sets only PositionId, which makes FilterIsUsed
        /// true.
        /// </summary>
        public static AuditLogFilterIdentity ForName(AuditLogFilterType filterType, string name)
        {
            return new AuditLogFilterIdentity(filterType, null, null, null, name);
        }

        public static AuditLogFilterIdentity ForBrukerId(AuditLogFilterType filterType, string brukerId)
        {
            return new AuditLogFilterIdentity(filterType, null, null, brukerId, null);
        }

        public static AuditLogFilterIdentity ForPosition(AuditLogFilterType filterType, string positionId)
        {
            return new AuditLogFilterIdentity(filterType, null, positionId, null, null);
        }

        public static AuditLogFilterIdentity ForEmployee(AuditLogFilterType filterType, string extEmpId)
        {
            return new AuditLogFilterIdentity(filterType, extEmpId, null, null, null);
        }

        public AuditLogFilterIdentity()
        {
        }

        public AuditLogFilterIdentity(AuditLogFilterType filterType, string extEmpId, string positionId, string brukerId, string name)
        {
            FilterType = filterType;
            ExtEmpId = extEmpId;
            PositionId = positionId;
            BrukerId = brukerId;
            Name = name;
        }

        public AuditLogFilterType FilterType { get; set; }
        public string ExtEmpId { get; set; }
        public string PositionId { get; set; }
        public string BrukerId { get; set; }
        public string Name { get; set; }

        public bool FilterIsUsed
        {
            get
            {
                // One non-empty string is enough, so a factory called with a null or empty value
                // yields an unused identity.
                return !string.IsNullOrEmpty(ExtEmpId) || !string.IsNullOrEmpty(PositionId) || !string.IsNullOrEmpty(BrukerId) || !string.IsNullOrEmpty(Name);
            }
        }
    }
}
