using System;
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

            var refused = Assert.Throws<ValidationException>(() => service.AssignToUnpublishedShift(
                new AssignShiftOptions(0) { PositionId = 7, UnpublishedRowId = 3 }, transaction));

            Assert.Equal("Can not assign a position to an unpublished shift without giving a schemeId", refused.Message);
        }
    }
}
