/*
 * Holds a numeric target shared by the summary target types and checks that it lies in range.
 */
using SupportLibrary.Exceptions;

namespace Calmeria.Cargo.Staffing.WorkSchedule.ShiftSummary
{
    public class ShiftSummaryTargetBase
    {
        public const string ErrorTargetValueMismatch = "Target range is incorrect";

        public double Target { get; set; }

        public void Validate()
        {
            // Bounds are inclusive: 0 and 999 pass, while -1 and 999.5 fail with a localized
            // message naming both limits.
            if (Target < 0 || Target > 999)
            {
                throw new ValidationException("Target value range mismatch")
                {
                    LocalizedMessage = string.Format(Calmeria.Resources.WinTid.ValueMustBeBetween, 0, 999),
                    ErrorCode = ErrorTargetValueMismatch
                };
            }
        }
    }
}
