/*
 * Collects the inputs for rolling a template out over a date range, and checks them in Validate.
 * Validate throws a ValidationException at the first broken rule, in the order written.
 */
using SupportLibrary.Exceptions;
using SupportLibrary.Helpers;
using System;
using System.Collections.Generic;

namespace Calmeria.Cargo.Staffing.WorkSchedule.Template
{
    public class TemplateRollOutOptions
    {
        public long TemplateId { get; set; }

        public DateTime StartDate { get; set; }

        public DateTime EndDate { get; set; }

        /// <summary>
        /// The default of 1 is the lowest value Validate accepts.
        /// </summary>
        public int StartWeek { get; set; } = 1;

        public int? NrOfWeeksForAmlViolationsBuffer { get; set; }

        public List<long> SelectedPositionIds { get; set; }

        public void Validate()
        {
            // A start earlier than TimeProvider's Today() value fails, and a start equal to it
            // passes.
            if (this.StartDate < TimeProvider.CurrentTime.Today())
            {
                throw new ValidationException("Template can't be rolled out in the past!");
            }

            if (this.EndDate < this.StartDate)
            {
                throw new ValidationException("End date can't be earlier than start date when rolling out a template!");
            }

            // An end exactly 400 days after the start passes, and an end 401 days after it fails.
            if (this.EndDate > this.StartDate.AddDays(400))
            {
                throw new ValidationException("The time period for rolling out a template can't exceed 400 days!");
            }

            if (this.StartWeek < 1) 
            {
                throw new ValidationException("Start week has to be at least 1!");
            }
        }
    }
}
