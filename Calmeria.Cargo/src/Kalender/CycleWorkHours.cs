using Calmeria.Cargo.AuditLog;
using Calmeria.Cargo.Felles;
using CalmeriaException = SupportLibrary.Exceptions.ValidationException;
using System;
using System.Linq;

namespace Calmeria.Cargo.Kalender
{
    /// <summary>
    /// Validation helper
    /// </summary>
    [Serializable]
    public class CycleWorkHours
    {
        /// <summary>
        /// Constructor
        /// </summary>
        public CycleWorkHours() { }
        /// <summary>
        /// Employee position % filter for cycle hours check
        /// </summary>
        public double PositionInPercent { get; set; }
        /// <summary>
        /// Full time weekly work hours filter for cycle hours check
        /// </summary>
        public double FullTimeWeekHours { get; set; }
        /// <summary>
        /// Budget hours tolerance 0-1
        /// </summary>
        public double Tolerance { get; set; }
        /// <summary>
        /// Calculated avg hours from calender cycle
        /// </summary>
        public double CalculatedAvgHoursFromCycle { get; set; }

        /// <summary>
        /// Validate cycle work hours
        /// </summary>
        public void Validate()
        {
            // All bounds are inclusive; 168 is the number of hours in a week (24 × 7).
            if (this.FullTimeWeekHours < 0 || this.FullTimeWeekHours > 168)
                throw new CalmeriaException("Full time week hours must be between 0 and 168");
            if (this.PositionInPercent < 0 || this.PositionInPercent > 100)
                throw new CalmeriaException("Position in percent value must be between 0 and 100");
            if (this.Tolerance < 0 || this.Tolerance > 1)
                throw new CalmeriaException("Tolerance must be between 0 and 1");
            if (this.CalculatedAvgHoursFromCycle < 0)
                throw new CalmeriaException("Invalid value for calculated avg hours from cycle");
        }

        /// <summary>
        /// Validates average hours per week for a budget agaist the cycle
        /// </summary>
        /// <exception cref="CalmeriaException"></exception>
        public void ValidateAverageHoursOfPositionAgainstCycleHours(double workingPercentage, double hoursPerWeek, int itemId, string messageBase, string errorCode)
        {
            // no validation for zero-values (not required)
            if (workingPercentage <= 0 || hoursPerWeek <= 0) { return; }
            // Example: 37.5 hours at 80 percent gives 30.00 required hours; a cycle average of
            // 29.6 differs by 0.40, which passes with a tolerance of 0.5 and throws with 0.25.
            var requiredHoursPerWeekAvg = Math.Round((hoursPerWeek / 100) * workingPercentage, 2);
            var avgCycleHoursRounded = Math.Round(this.CalculatedAvgHoursFromCycle, 2);
            // The difference is rounded to 2 decimals before the comparison, so tiny
            // floating-point remainders do not push a result on the boundary over the tolerance.
            if (Math.Round(Math.Abs(avgCycleHoursRounded - requiredHoursPerWeekAvg), 2) > this.Tolerance)
            {
                // the budget hours per week does not match the average hours of the calendar cycle by specified tolerance
                var exc = new CalmeriaException(string.Format(messageBase, requiredHoursPerWeekAvg, itemId, avgCycleHoursRounded));
                // messageBase must take {0} for the required hours, {1} for the item id and {2}
                // for the cycle average.
                exc.ErrorCode = errorCode;
                throw exc;
            }
        }
    }
}
