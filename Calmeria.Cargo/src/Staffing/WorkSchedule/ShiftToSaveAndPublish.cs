/*
 * Carries one day with its shift for saving and publishing, and checks that the day holds at least
 * one shift.
 */
using SupportLibrary.Extensions;
using SupportLibrary.Helpers;
using System;
using Calmeria.Cargo.Staffing.WorkSchedule.Overview;

namespace Calmeria.Cargo.Staffing.WorkSchedule
{
    public class ShiftToSaveAndPublish
    {
        public const string DayShiftMustExistError = "A day must exist with a shift on it in order to save and publish it";

        public PublishShiftOptions PublishOptions { get; set; }
        public WorkScheduleDay Day { get; set; }

        /// <summary>
        /// Reads Shifts[0] directly, so Validate must pass first. Only the first shift is compared
        /// with PublishOptions.ShiftId, and neither the day nor that shift may be new.
        /// </summary>
        public bool CanShiftBePublished => !Day.IsNew && !Day.Shifts[0].IsNew && PublishOptions.ShiftId == Day.Shifts[0]?.Id;
        public long PositionId { get; set; }

        public void Validate()
        {
            if (Day == null || Day.Shifts.IsNullOrEmpty())
            {
                throw new InvalidOperationException(DayShiftMustExistError);
            }
        }
    }
}
