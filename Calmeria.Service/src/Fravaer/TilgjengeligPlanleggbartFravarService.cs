using System;
using System.Linq;
using Calmeria.Cargo.Fravaer;
using SupportLibrary.Data;

namespace Calmeria.Service.Fravaer
{
    /// <summary>
    /// The absence that can be planned for positions, as the absence plan shows it: the Gantt data
    /// of FravaersPlanService (planned absences, approved days, days with registrations and the
    /// positions where a new absence would fail validation). That data is built from the
    /// positions' calendars and schemes and is kept per user in FravaersPlanService.MemoryCache.
    /// </summary>
    public class TilgjengeligPlanleggbartFravarService
    {
        /// <summary>
        /// After a position's deviation calendar was replaced on a date, drops every cached absence
        /// plan that shows that position on that date, so the next read builds it again from the
        /// replaced calendar. Nothing is written to the database, so the transaction is not used.
        /// </summary>
        internal void RegenererTilgjengeligePlanlagtFravaer(long positionId, DateTime date, ITransactionHelper transaction)
        {
            var staleCacheNames = FravaersPlanService.MemoryCache
                .Where(x => x.Value is AbsenceGanttCacheModel cache && cache.PositionIds != null && cache.PositionIds.Contains(positionId)
                            && cache.FromDate.Date <= date.Date && date.Date <= cache.ToDate.Date)
                .Select(x => x.Key)
                .ToList();

            foreach (var cacheName in staleCacheNames)
            {
                FravaersPlanService.MemoryCache.Remove(cacheName);
            }
        }
    }
}
