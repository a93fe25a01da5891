/*
 * Defines a named shift summary: the shift types it counts, per-weekday default targets, and flags
 * for activity, sharing, read-only state and Gantt visibility. Validate checks the name, then the
 * shift types, then each default target. On the overview page it also checks the sharing rule. It
 * throws a ValidationException at the first rule broken.
 */
using Newtonsoft.Json;
using Calmeria.Cargo.Shared;
using SupportLibrary.Exceptions;
using SupportLibrary.Extensions;
using System.Collections.Generic;
using Calmeria.Resources;

namespace Calmeria.Cargo.Staffing.WorkSchedule.ShiftSummary
{
    public class ShiftSummary : BaseCargo<int>
    {
        public const string ErrorShiftTypesNotSelected = "Shift types are required";

        public string Name { get; set; }

        public List<ShiftTypeInSummary> ShiftTypes { get; set; } = new List<ShiftTypeInSummary>();

        public List<ShiftSummaryTargetDefault> DefaultTargets { get; set; } = new List<ShiftSummaryTargetDefault>();

        public bool IsActive { get; set; }

        public int LocationId { get; set; }

        public bool IsAvailableToOthers { get; set; }

        public bool IsReadonly { get; set; }

        public bool IsHiddenInGantt { get; set; }

        /// <summary>
        /// The order decides which error appears when several rules fail: the name is checked
        /// first.
        /// </summary>
        public void Validate(WebHovedMenyEnum pageType)
        {
            ValidateName();
            ValidateShiftTypes();

            // Each default target must lie in the 0 to 999 range, checked by the base target's
            // Validate.
            if (!DefaultTargets.IsNullOrEmpty())
            {
                DefaultTargets.ForEach(target => target.Validate());
            }

            // The active-versus-shared rule applies only on the overview page, so other pages can
            // save an inactive summary that is still shared.
            if (pageType == WebHovedMenyEnum.WorkScheduleOverview)
            {
                ValidateAvailableSettings();
            }
        }

        private void ValidateAvailableSettings()
        {
            // A summary shared with others must be active.
            if (IsAvailableToOthers && !IsActive)
            {
                throw new ValidationException("Can't make inactive summary available to others")
                {
                    ResourceName = "CantMakeInactiveSummaryAvailableToOthers"
                };
            }
        }

        private void ValidateName()
        {
            // Rejects a null, empty or whitespace-only name and any name over 80 characters, so
            // lengths 1 through 80 pass.
            if (string.IsNullOrWhiteSpace(Name) || Name.Length > 80)
            {
                throw new ValidationException("Name invalid")
                {
                    ResourceName = "SetupNameMustBeBetween1And80Chars"
                };
            }
        }

        private void ValidateShiftTypes()
        {
            // At least one shift type is required; the error code lets callers spot this case.
            if (ShiftTypes.IsNullOrEmpty())
            {
                throw new ValidationException("You must select some shift types")
                {
                    ErrorCode = ErrorShiftTypesNotSelected
                };
            }
        }

    }
}
