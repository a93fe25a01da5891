/*
 * Checks how MarkAbsenceZoneBeforeAndAfter numbers the rows of one day when the absence zone is
 * the first row. The test builds two consecutive rows, runs the marking, then reads back
 * ForEtterFravaerSone for each row.
 */
using System;
using System.Linq;
using Calmeria.Cargo.Beregning;
using Xunit;

namespace Backend.Tests.Cargo
{
    public class BerBeregningCargoListTests
    {
        [Fact]
        public void RowsAfterAnAbsenceZoneThatOpensTheDayAreMarkedAsAfterAbsence()
        {
            // The absence zone is 00:00-08:00, the first row of the day; 08:00-16:00 follows it.
            var day = new DateTime(2024, 3, 5);
            var rows = new BerBeregningCargoList
            {
                new BerBeregningCargo(day, 1, day, day.AddHours(8), 0, 0, 1, 100, 0, 1, 1, 0, 0, 0, 0, 0),
                new BerBeregningCargo(day, 1, day.AddHours(8), day.AddHours(16), 0, 0, 2, 20, 1, 0, 0, 0, 0, 0, 0, 0)
            };

            rows.MarkAbsenceZoneBeforeAndAfter();

            // The expected values are in list order: 1 for the absence-zone row and 2 for the row
            // that follows it.
            Assert.Equal(new[] { 1, 2 }, rows.Select(x => x.ForEtterFravaerSone));
        }
    }
}
