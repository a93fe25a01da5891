/*
 * Gives one day's absence percentage for a firm as a widget data point. Year, month and day are
 * stored separately, and DateTime and AxisValue are built from them on each read.
 */
using System;

using Calmeria.Cargo.DashboardWidgets;

namespace Calmeria.Cargo.Widgets.AbsenceStatistics
{
    /// <summary>
    /// Wrapper for firm absence statistics data
    /// </summary>
    [Serializable]
    public class FirmAbsenceStatisticsDataItem : IWidgetData
    {
        public int FirmId { get; set; }
        public string DisplayLabel { get; set; }
        public double PercentAbsent { get; set; }

        public int DayNr { get; set; }
        public int MonthNr { get; set; }
        public int YearNr { get; set; }

        /// <summary>
        /// Throws ArgumentOutOfRangeException when the parts do not form a valid date, such as
        /// while all are still 0.
        /// </summary>
        public DateTime DateTime { get { return new DateTime(YearNr, MonthNr, DayNr); } }
        /// <summary>
        /// Not zero-padded: 2013, 1 and 5 give "2013-1-5".
        /// </summary>
        public string AxisValue { get { return string.Format("{0}-{1}-{2}", YearNr, MonthNr, DayNr); } }

        /// <summary>
        /// Keeps only the date; FirmId is -1, the label null and the percentage 0.
        /// </summary>
        public static FirmAbsenceStatisticsDataItem FromDate(DateTime date)
        {
            return new FirmAbsenceStatisticsDataItem
            {
                FirmId = -1,
                DisplayLabel = null,
                MonthNr = date.Month,
                DayNr = date.Day,
                YearNr = date.Year,
                PercentAbsent = 0
            };
        }
    }
}
