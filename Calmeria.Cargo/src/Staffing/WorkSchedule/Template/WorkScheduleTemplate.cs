/*
 * Holds a schedule template keyed by the long Id inherited from BaseCargo, with its location,
 * name, status, last-update time, week count and setup id. UpdateCurrentTime stamps LastUpdated
 * from TimeProvider. Validate throws a ValidationException when the name or week count is out of
 * bounds.
 */
using Calmeria.Cargo.Shared;
using SupportLibrary.Exceptions;
using SupportLibrary.Helpers;
using Calmeria.Resources;
using System;

namespace Calmeria.Cargo.Staffing.WorkSchedule.Template
{
    public class WorkScheduleTemplate : BaseCargo<long>
    {
        public WorkScheduleTemplate() { }

        public WorkScheduleTemplate(long templateId, int locationId, string name, WorkScheduleTemplateStatus status,
            DateTime lastUpdated, int numberOfWeeks, int weaSetupId)
        {
            LocationId = locationId;
            Name = name;
            Status = status;
            LastUpdated = lastUpdated;
            NumberOfWeeks = numberOfWeeks;
            WeaSetupId = weaSetupId;

            // The templateId parameter goes into the inherited Id, not into a property of its own.
            Id = templateId;
        }

        public int LocationId { get; set; }

        public string Name { get; set; }

        public WorkScheduleTemplateStatus Status { get; set; }

        public DateTime LastUpdated { get; set; }

        /// <summary>
        /// The default of 1 is the lowest week count Validate accepts.
        /// </summary>
        public int NumberOfWeeks { get; set; } = 1;

        public int WeaSetupId { get; set; }

        public void UpdateCurrentTime()
        {
            LastUpdated = TimeProvider.CurrentTime.Now();
        }

        public void Validate()
        {
            // A null, empty or whitespace-only name fails here, so the length check below never
            // sees null.
            if ( string.IsNullOrWhiteSpace(Name) )
            {
                throw new ValidationException("Missing template Name") {ResourceName = "NameIsRequired"};
            }

            // Whitespace counts toward the length, so 80 characters pass and 81 fail.
            if (Name.Length > 80)
            {
                throw new ValidationException($"Name length must be between 1 and {80} chars")
                {
                    ResourceName = "SetupNameMustBeBetween1And80Chars"
                };
            }

            // The allowed range is 1 to 26 inclusive, so 0 or 27 throws.
            if ( NumberOfWeeks > 26 || NumberOfWeeks < 1 )
            {
                throw new ValidationException("Number of weeks invalid");
            }
        }
    }
}
