using System;

using Calmeria.Cargo.DashboardWidgets;

namespace Calmeria.Cargo.Widgets.EmployeeHeadcount
{
    [Serializable]
    public class EmployeeHeadcountItem : IWidgetData
    {
        /// <summary>
        /// Number of employees that properly "joined" during this date interval.
        /// This means employees that worked continuously from a period prior 
        /// to the given time, and into the end of the time, and were returning 
        /// from vacation during the interval (i.e. returning from unpaid leave,
        /// illness etc) are excluded.
        /// </summary>
        public int NrJoined { get; set; }

        /// <summary>
        /// Number of employees that "left" during this date interval. This means 
        /// the number of employees that previously worked for the company with an 
        /// end date prior to the given time, and ended during this next date interval. 
        /// Also employees that are vacant at the end of the interval are counted,
        /// i.e. not returning from unpaid leave, illness etc.
        /// </summary>
        public int NrLeft { get; set; }

        /// <summary>
        /// Number of employees currently "at work" at the end of the interval. 
        /// If this is zero, it means we have an empty row in our graph.
        /// </summary>
        public int TotalEmployeeCount { get; set; }
        public int MonthNr { get; set; }
        public int YearNr { get; set; }

        public int GroupId { get; set; }
        public string Color { get; set; }
        
        /// <summary>
        /// Throws for a MonthNr outside 1 to 12, which includes the default of 0 on an item that
        /// was never filled.
        /// </summary>
        public DateTime DateTime { get { return new DateTime(YearNr, MonthNr, 1); } }
        
        /// <summary>
        /// The X axis value for one month. Potential Excel bug with format like 2013-1-1.
        /// </summary>
        public string AxisValue { get { return string.Format("{0}-{1}-1", YearNr, MonthNr); } }
    }
}
