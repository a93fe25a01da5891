/*
 * Removes every shift that belongs to the published shift in Context from a schedule overview,
 * then drops rows left without shifts. The overview is changed in place and the same object is
 * returned. Context must be set before FilterOverview runs, because its Id is read first.
 */
using System.Linq;
using Calmeria.Cargo.Staffing.WorkSchedule;
using Calmeria.Cargo.Staffing.WorkSchedule.Overview;
using Calmeria.DataAccess.Shared;
using SupportLibrary.Logging;

namespace Calmeria.Service.Staffing.WorkSchedule
{
	[Log]
	public partial class WorkScheduleOverviewPublishAssignService : WorkScheduleOverviewListService
	{
		/// <summary>
		/// The published shift that <see cref="FilterOverview"/> shows the overview for.
		/// </summary>
		public WorkScheduleOverviewPublishedShift Context { get; set; }

		public override WorkScheduleOverview FilterOverview( WorkScheduleOverview overview )
		{
			var publishedShiftId = this.Context.Id;
			
			// Rows where this published shift appears as an original shift first lose their
			// replacement shifts for it, day by day.
			foreach ( var assignedRow in overview.Rows.Where( row => row.Days.Any( day => day.Shifts != null && day.Shifts.Any( shift =>
			{
				if ( !shift.IsOriginalShift )
				{
					return false;
				}

				return shift.OverviewData?.PublishedShift?.Id == publishedShiftId;
			} ) ) ) )
			{
				foreach ( var replacedDay in assignedRow.Days.Where( day => day.Shifts != null && day.Shifts.Any( shift =>
				{
					if ( shift.IsReplacementShift )
					{
						return shift.OverviewData?.PublishedShift?.Id == publishedShiftId;
					}

					return false;
				} ) ) )
				{
					replacedDay.Shifts.RemoveAll( shift =>
					{
						if ( shift.IsReplacementShift )
						{
							return shift.OverviewData?.PublishedShift?.Id == publishedShiftId;
						}

						return false;
					} );
				}
			}

			// Next, every shift of this published shift, whether original or replacement, is
			// removed from every row.
			foreach ( var row in overview.Rows )
			{
				foreach ( var publishedDay in row.Days.Where( day => day.Shifts != null && day.Shifts.Any( shift =>
				{
					return shift.OverviewData?.PublishedShift?.Id == publishedShiftId;
				} ) ) )
				{
					publishedDay.Shifts.RemoveAll( shift =>
					{
						return shift.OverviewData?.PublishedShift?.Id == publishedShiftId;
					} );
				}
			}

			// A row stays only if some day still has a non-empty shift list, so rows that had no
			// shifts to begin with are dropped too.
			overview.Rows.RemoveAll( row => !row.Days.Any( day => day.Shifts != null && day.Shifts.Any() ) );
			return overview;
		}
	}
}
