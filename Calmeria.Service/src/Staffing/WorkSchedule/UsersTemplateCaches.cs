/*
 * Extends the per-user caches with template details keyed by template id, where a null id is
 * looked up under NewTemplateId.
 */
using Calmeria.Cargo.Staffing.WorkSchedule;
using Calmeria.Cargo.Staffing.WorkSchedule.Template;
using System.Collections.Concurrent;

namespace Calmeria.Service.Staffing.WorkSchedule
{
    public class UsersTemplateCaches : UsersWorkScheduleCaches
    {
        public const int NewTemplateId = -1;

        public ConcurrentDictionary<long, TemplateDetailCache> TemplateCacheMap { get; set; } 
            = new ConcurrentDictionary<long, TemplateDetailCache>();

        /// <summary>
        /// The indexer throws KeyNotFoundException when no entry exists for the resolved id.
        /// </summary>
        public WorkScheduleTemplateWithRows GetTemplateFromCacheById(long? templateId)
        {
            var templateIdToUse = templateId ?? UsersTemplateCaches.NewTemplateId;

            return TemplateCacheMap[templateIdToUse].Template;
        }

        /// <summary>
        /// Copies references, not contents, so the new cache shares its maps with baseCache and
        /// additions made through either one are seen by both. TemplateCacheMap starts empty.
        /// </summary>
        public static UsersTemplateCaches FromBase(UsersWorkScheduleCaches baseCache)
        {
            return new UsersTemplateCaches
            {
                UserId = baseCache.UserId,
                ShiftTypeMap = baseCache.ShiftTypeMap,
                DepartmentMap = baseCache.DepartmentMap,
                PositionAssignments = baseCache.PositionAssignments,
                SkillAssignments = baseCache.SkillAssignments,
                PositionDataMap = baseCache.PositionDataMap,
                Schemes = baseCache.Schemes,
                MultipleManagerAssignmentsMap = baseCache.MultipleManagerAssignmentsMap
            };
        }
    }
}
