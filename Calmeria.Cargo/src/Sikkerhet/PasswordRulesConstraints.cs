/*
 * Carries minimum and maximum bounds for the numeric settings of a password rule set as plain
 * settable values, with no checks of their own.
 */
namespace Calmeria.Cargo.Sikkerhet
{
    public class PasswordRulesConstraints
    {
        public int MinimumPasswordLengthMaxValue { get; set; }
        public int MinimumPasswordLengthMinValue { get; set; }
        public int UnsuccessfulAttemptsLimitMaxValue { get; set; }
        public int UnsuccessfulAttemptsLimitMinValue { get; set; }
        public int OmittedRequirementsMinValue { get; set; }
        public int OmittedRequirementsMaxValue { get; set; }
        /// <summary>
        /// DaysToChangePassword has only an upper bound here, and every property defaults to 0.
        /// </summary>
        public int DaysToChangePasswordMaxValue { get; set; }
        public int DaysNotToChangePasswordSinceLastChangeMinValue { get; set; }
        public int DaysNotToChangePasswordSinceLastChangeMaxValue { get; set; }
        public int DaysAlertToChangePasswordMinValue { get; set; }
        public int DaysAlertToChangePasswordMaxValue { get; set; }
    }
}
