/*
 * Tests two paths of WorkScheduleOverviewPublishAssignService that need no database. Assigning a
 * position to an unpublished shift without a scheme id must be refused with a ValidationException
 * before any connection is read. FilterOverview must drop rows whose days hold no shifts and
 * remove the shift linked to the published shift given as Context.
 */
using System;
using System.Collections.Generic;
using Calmeria.Cargo.Staffing.WorkSchedule;
using Calmeria.Cargo.Staffing.WorkSchedule.Overview;
using Calmeria.Service.Staffing.WorkSchedule;
using NSubstitute;
using SupportLibrary.Data;
using SupportLibrary.Exceptions;
using Xunit;

namespace Backend.Tests.Service.Staffing
{
    public class WorkScheduleOverviewPublishAssignServiceTests
    {
        [Fact]
        public void AssigningToAnUnpublishedShiftWithoutASchemeIsRefusedBeforeTheDatabase()
        {
            // A transaction with no database behind it: reaching the database fails with
            // NotSupportedException instead of the refusal.
            var transaction = Substitute.For<ITransactionHelper>();
            transaction.Connection.Returns(_ => throw new NotSupportedException("no database"));
            var service = new WorkScheduleOverviewPublishAssignService(_ => { }, null);

            // The options set PositionId and UnpublishedRowId but leave the scheme id unset, which
            // is the input the expected refusal message names.
            var refused = Assert.Throws<ValidationException>(() => service.AssignToUnpublishedShift(
                new AssignShiftOptions(0) { PositionId = 7, UnpublishedRowId = 3 }, transaction));

            Assert.Equal("Can not assign a position to an unpublished shift without giving a schemeId", refused.Message);
        }

        [Fact]
        public void FilteringSkipsDaysWithoutAShiftListAndDropsThePublishedShift()
        {
            var published = new WorkScheduleOverviewPublishedShift { Id = 5, OriginalShiftId = 10, ReplacementShiftId = 11 };
            var original = new WorkScheduleShift { Id = 10 };
            // Linking the published shift to shift 10 through OverviewData, with OriginalShiftId
            // also 10, marks this shift as the one the filter should drop. Shift 20 has no such
            // link and is expected to stay.
            original.OverviewData.PublishedShift = published;
            var other = new WorkScheduleShift { Id = 20 };
            var rowWithShifts = new WorkScheduleRow
            {
                Days = new List<WorkScheduleDay>
                {
                    new WorkScheduleDay { Shifts = null },
                    new WorkScheduleDay { Shifts = new List<WorkScheduleShift> { original, other } }
                }
            };
            var rowWithoutShifts = new WorkScheduleRow { Days = new List<WorkScheduleDay> { new WorkScheduleDay { Shifts = null } } };
            var service = new WorkScheduleOverviewPublishAssignService(_ => { }, null) { Context = published };

            // The first row keeps a day with shifts and so survives, and its leading day with null
            // Shifts must be passed over without error. The second row has only a null-shift day
            // and is expected to be removed entirely.
            var filtered = service.FilterOverview(new WorkScheduleOverview { Rows = new List<WorkScheduleRow> { rowWithShifts, rowWithoutShifts } });

            var row = Assert.Single(filtered.Rows);
            Assert.Same(rowWithShifts, row);
            Assert.Equal(new[] { other }, row.Days[1].Shifts);
        }
    }
}
