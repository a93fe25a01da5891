/*
 * Extends the accumulated sums snapshot with follow-up data for a violation: the violation date, a
 * user comment, and who handled it and when. The long constructor forwards its first 33 arguments
 * to the base constructor in the exact base order, then sets the four extra values. Any change to
 * the base parameter list must be mirrored here.
 */
using System;

namespace Calmeria.Cargo.AML
{
    public class AmlCalculationViolationsCargo : AmlAccumulatedSumsCargo
    {
        /// <summary>
        /// Nullable, as is HandledDateTime; the parameterless constructor leaves both null, along
        /// with the two strings.
        /// </summary>
        public DateTime? ViolationDate { get; set; }

        public string UserComment { get; set; }

        public string HandledByUserId { get; set; }

        public DateTime? HandledDateTime { get; set; }

        public AmlCalculationViolationsCargo()
        { }

        /// <summary>
        /// Because it runs through the base constructor, IsChanged and IsNew end up false and
        /// NumberOfHoursBetweenOutAndInRegistration stays 0 here too. Calling the inherited Copy on
        /// the result loses the four extra values.
        /// </summary>
        public AmlCalculationViolationsCargo(
            int employeeId,
            long positionId,
            DateTime calculatedDate,
            bool isFutureSum,
            double overtimeToday,
            double overtimeCurrentWeek,
            double overtimeCurrentWeekStipulated,
            double overtime4Weeks,
            double overtime26Weeks,
            double overtime52Weeks,
            bool violationOvertime1Week,
            bool violationOvertime4Weeks,
            bool violationOvertime26Weeks,
            bool violationOvertime52Weeks,
            double workhoursToday,
            double workhoursCurrentWeek,
            double workhours8WeeksAverageActual,
            double workhours8WeeksAverageStipulated,
            bool violationWorkhoursToday,
            bool violationWorkhoursWeek,
            bool violationWorkhoursWeekStipulated,
            bool violationRestDay,
            double violationRestDayHours,
            bool violationRestWeek,
            double violationRestWeekHours,
            double workhours26WeeksAverage,
            double workhours26WeeksAverageStipulated,
            double workhours52WeeksAverage,
            double workhours52WeeksAverageStipulated,
            bool violation26WeeksAverage,
            bool violation52WeeksAverage,
            bool violationWorkhours8WeeksAverage,
            int setupId,
            DateTime? violationDate,
            string userComment,
            string handledByUserId,
            DateTime? handledDateTime
            ) : base(
                employeeId, positionId, calculatedDate, isFutureSum, overtimeToday, overtimeCurrentWeek,
                overtimeCurrentWeekStipulated, overtime4Weeks, overtime26Weeks, overtime52Weeks,
                violationOvertime1Week, violationOvertime4Weeks, violationOvertime26Weeks,
                violationOvertime52Weeks, workhoursToday, workhoursCurrentWeek, workhours8WeeksAverageActual,
                workhours8WeeksAverageStipulated, violationWorkhoursToday, violationWorkhoursWeek,
                violationWorkhoursWeekStipulated, violationRestDay, violationRestDayHours, violationRestWeek,
                violationRestWeekHours, workhours26WeeksAverage, workhours26WeeksAverageStipulated,
                workhours52WeeksAverage, workhours52WeeksAverageStipulated, violation26WeeksAverage,
                violation52WeeksAverage, violationWorkhours8WeeksAverage, setupId)
        {
            // Stored as given; null is accepted for all four, and nothing checks that
            // HandledDateTime and HandledByUserId are set together.
            ViolationDate = violationDate;
            UserComment = userComment;
            HandledByUserId = handledByUserId;
            HandledDateTime = handledDateTime;
        }
    }
}
