/*
 * Models one schedule day with its shifts and optional template, overview and summary data. It
 * also provides guards that are run before saving, publishing or assigning shifts.
 */
using System;
using System.Collections.Generic;
using Calmeria.Cargo.Shared;
using Calmeria.Cargo.Staffing.WorkSchedule.Overview;
using Calmeria.Cargo.Staffing.WorkSchedule.ShiftSummary;
using Calmeria.Cargo.Staffing.WorkSchedule.Template;
using SupportLibrary.Exceptions;
using SupportLibrary.Extensions;
using SupportLibrary.Helpers;

namespace Calmeria.Cargo.Staffing.WorkSchedule
{
    [Serializable]
    public class WorkScheduleDay : BaseCargo<long>
    {
        public long RowId { get; set; } = -1;
        public DayTemplateData TemplateData { get; set; }
        public DayOverviewData OverviewData { get; set; }
        public DaySummaryData SummaryData { get; set; }
        public List<WorkScheduleShift> Shifts { get; set; } = new List<WorkScheduleShift>();

        public void SetNewId(long newId)
        {
            Id = newId;
            // Shifts hold the day id as DayId, so each shift is repointed when the day gets a new
            // id. Setting Id alone would leave the shifts referring to the old id.
            Shifts.ForEach(x => x.DayId = Id);
        }

        public void Validate()
        {
            if (Shifts.IsNullOrEmpty())
            {
                throw new ValidationException("Cant save a day without any shifts");
            }
        }

        public void ValidateShiftCanBePublishedOnDay()
        {
            ValidateShiftNotOnPastDate("Can't publish shifts on past dates", "CantPublishShiftOnPastDate");
        }

        public void ValidateShiftCanBeAssignedOnDay()
        {
            ValidateShiftNotOnPastDate("Can't assign shifts on past dates", "CantAssignShiftOnPastDate");
        }
        
        void ValidateShiftNotOnPastDate(string message, string translation)
        {
            // OverviewData must be set. A date equal to today passes and only strictly earlier
            // dates throw. The exception carries the given translation key in ResourceName.
            if (OverviewData.Date < TimeProvider.CurrentTime.Today())
            {
                var exception = new ValidationException(message);
                exception.ResourceName = translation;
                throw exception;
            }
        }
    }
}
