using System;

namespace Calmeria.Cargo.Widgets.EmployeeHeadcount
{
    /// <summary>
    /// Start and end dates for a period of employment. A single interval 
    /// has a start and end date. The end date may be left blank (null). 
    /// In this case the employee has not resigned and will begin receiving
    /// a salary under employment at this company, residing in this interval. 
    /// </summary>
    public class EmployeeWorkIntervalInfo
    {
        /// <summary>
        /// The date of first employment. The time part is "something random".
        /// </summary>
        public DateTime StartDate { get; set; }

        /// <summary>
		/// The date of last employment. The time part is "something random". 
        /// E.g. could be 2013-01-01 00:00:00 for an employment from 1 Jan + 11 months.
        /// Can also be null if the employement does not have an end date as of now.
        /// </summary>
        public DateTime? EndDate { get; set; }
    }
}
