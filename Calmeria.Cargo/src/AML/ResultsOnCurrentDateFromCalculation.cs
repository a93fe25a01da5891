/*
 * Plain mutable holder for one position's state on the date the current time belongs to: when work
 * started, minutes worked and whether the employee is present.
 */
using System;

namespace Calmeria.Cargo.AML
{
    public class ResultsOnCurrentDateFromCalculation
    {
        public DateTime WorkStart { get; set; }
        public DateTime DateCurrentTimeBelongsTo { get; set; }
        public long PositionId { get; set; }
        public int MinutesWorked { get; set; }
        public bool IsPresent { get; set; }

        public ResultsOnCurrentDateFromCalculation()
        { }

        /// <summary>
        /// positionId comes last here although PositionId is declared third.
        /// </summary>
        public ResultsOnCurrentDateFromCalculation(DateTime workStart, DateTime dateCurrentTimeBelongsTo, int minutesWorked, bool isPresent, long positionId)
        {
            WorkStart = workStart;
            DateCurrentTimeBelongsTo = dateCurrentTimeBelongsTo;
            MinutesWorked = minutesWorked;
            IsPresent = isPresent;
            PositionId = positionId;
        }
    }
}
