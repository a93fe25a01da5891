/*
 * Checks the SQL text SqlInPartHelper writes: id lists split into IN groups joined by OR, an empty
 * string for no ids, NOT IN lists of quoted dates, and the refusal of a threshold above 2100.
 */
using System;
using System.Linq;
using Calmeria.DataAccess.Shared;
using Xunit;

namespace Backend.Tests.DataAccess
{
    public class SqlInPartHelperTests
    {
        [Fact]
        public void IdsUpToTheThresholdAreSplitIntoInListsOfAThousandJoinedByOr()
        {
            using (var helper = new SqlInPartHelper(null, 200, 2100, "Test"))
            {
                var ids = Enumerable.Range(1, 2100).Select(i => (long)i).ToList();

                string inPart = helper.GetInPart(ids, "ep.position_id");

                // For 2100 ids the expected text has three groups (ids 1–1000, 1001–2000 and
                // 2001–2100), each written as ep.position_id IN (...) with ids separated by commas
                // and no spaces, and the groups joined by " OR ".
                var expected = string.Join(" OR ", new[] { ids.Take(1000), ids.Skip(1000).Take(1000), ids.Skip(2000) }
                    .Select(group => "ep.position_id IN (" + string.Join(",", group) + ")"));
                Assert.Equal(expected, inPart);
            }
        }

        [Fact]
        public void AnEmptyListGivesNoInPart()
        {
            using (var helper = new SqlInPartHelper(null))
            {
                Assert.Equal("", helper.GetInPart(new long[0], "ansatt_nr"));
            }
        }

        [Fact]
        public void DatesToExcludeAreWrittenAsQuotedDatabaseDates()
        {
            using (var helper = new SqlInPartHelper(null))
            {
                // A date with no time still gets 00:00:00, so midnight on one day and 07:30 on the
                // next are written in the same full form.
                string notInPart = helper.GetNotInPart(new[] { new DateTime(2025, 3, 14), new DateTime(2025, 3, 15, 7, 30, 0) }, "dato");

                Assert.Equal("dato NOT IN ('2025-03-14 00:00:00','2025-03-15 07:30:00')", notInPart);
            }
        }

        [Fact]
        public void AThresholdAboveTheParameterLimitOfSqlServerIsRefused()
        {
            // The first test accepts 2100, so the limit sits exactly there; SQL Server allows at
            // most 2100 parameters in one request.
            Assert.Throws<ArgumentException>(() => new SqlInPartHelper(null, 200, 2101));
        }
    }
}
