/*
 * Checks how one item's date range is cut around intervals handed to a position, so that the
 * covered parts go to that position, the rest stays with the item's employee, and no two pieces
 * overlap.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Calmeria.Cargo.Ansatt;
using SupportLibrary.Helpers.CargoInterval;
using SupportLibrary.SupportLib;
using Xunit;

namespace Backend.Tests.SupportLibrary
{
    public class CargoIntervalSplitterTests
    {
        [Fact]
        public void ItemPartlyOverlappingTwoIntervalsIsCutIntoPiecesThatDoNotOverlap()
        {
            // A job 1-30 March; position 7 takes over 5-10 and 20-25 March.
            var job = new AnsattJobbCargo(3, 1, new DateTime(2024, 3, 1), new DateTime(2024, 3, 30));
            var intervals = new List<DateTimeInterval> { new DateTimeInterval(new DateTime(2024, 3, 5), new DateTime(2024, 3, 10)), new DateTimeInterval(new DateTime(2024, 3, 20), new DateTime(2024, 3, 25)) };

            var result = CargoIntervalSplitter.SplitItemsPerIntervalsForPosition(intervals, new List<IDateIntervalSplittable<AnsattJobbCargo>> { job }, 7);

            // Updated and added items are merged and sorted by start date, so the order of the two
            // result lists does not matter.
            var pieces = result.CargosToUpdate.Select(x => x.UpdatedItem).Concat(result.CargosToAdd).Cast<AnsattJobbCargo>()
                .OrderBy(x => x.JobbFraDato).Select(x => $"{x.JobbFraDato:dd}-{x.JobbTilDato:dd} {x.AnsattNr}");
            // 1–30 March minus 5–10 and 20–25 leaves 1–4, 11–19 and 26–30 with AnsattNr 3, while
            // the intervals take 7; boundary days 10 and 20 fall in one piece each.
            Assert.Equal(new[] { "01-04 3", "05-10 7", "11-19 3", "20-25 7", "26-30 3" }, pieces);
            // There is exactly one update, which reshapes the original job; the other four pieces
            // are additions.
            Assert.Same(job, Assert.Single(result.CargosToUpdate).OriginalItem);
        }
    }
}
