using System;

namespace Calmeria.Cargo.DataMonitor
{
    /// <summary>
    /// A position and date range touched by a data monitor update (a row of
    /// data_monitor_position). UpdateId is set when the update itself has been saved.
    /// </summary>
    [Serializable]
    public class DataMonitorPosition
    {
        public DataMonitorPosition()
        {
        }

        /// <summary>
        /// A change on a single date: the range starts and ends on that date.
        /// </summary>
        public DataMonitorPosition(long positionId, DateTime date)
            : this(positionId, date, date)
        {
        }

        public DataMonitorPosition(long positionId, DateTime? startDate, DateTime? endDate)
        {
            PositionId = positionId;
            StartDate = startDate;
            EndDate = endDate;
        }

        public long UpdateId { get; set; }

        public long PositionId { get; set; }

        public DateTime? StartDate { get; set; }

        public DateTime? EndDate { get; set; }
    }
}
