/*
 * Derives from WorkScheduleBaseSqlDb so that it can reach FiltersQuery, and checks that filters
 * with both row ids and position ids put an IN condition for each into the combined where text.
 */
using System.Collections.Generic;
using Calmeria.Cargo.Staffing.WorkSchedule;
using Calmeria.DataAccess.Staffing.WorkSchedule;
using Xunit;

namespace Backend.Tests.DataAccess
{
    public class WorkScheduleBaseSqlDbTests : WorkScheduleBaseSqlDb
    {
        [Fact]
        public void RowIdsAndPositionIdsBothFilterTheRows()
        {
            var filters = new WorkScheduleFilters { RowIds = new List<long> { 3 }, PositionIds = new List<long> { 7 } };

            string where = FiltersQuery.FromFilters(filters, null).CombinedFiltersQuery;

            Assert.Contains("row.id IN (3)", where);
            Assert.Contains("row.position_id IN (7)", where);
        }
    }
}
