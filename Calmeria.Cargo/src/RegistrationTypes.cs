/*
 * Two-character type codes held in RegistreringCargo.RegistrationType, one distinct string per
 * kind: the B codes cover clocking and absence, the C codes extras, the F codes job steps and KS a
 * cost centre change.
 */
namespace Calmeria.Cargo
{
    /// <summary>
    /// The two-character registration type codes that RegistreringCargo.RegistrationType holds.
    /// </summary>
    public static class RegistrationTypes
    {
        public const string IN = "B1";
        public const string OUT = "B2";
        /// <summary>
        /// Full-day absence.
        /// </summary>
        public const string ABSENCE = "B3";
        public const string IN_ABSENCE = "B4";
        public const string OUT_ABSENCE = "B5";
        public const string OVERTIME = "B6";
        /// <summary>
        /// CA is an extra counted against job production and CB one counted at mustering; the CA
        /// registration also carries the job.
        /// </summary>
        public const string EXTRA_IN_JOB_PRODUCTION = "CA";
        public const string EXTRA_IN_MUSTERING = "CB";
        public const string START_JOB = "FA";
        public const string END_JOB = "FB";
        public const string RESTART_JOB = "FC";
        public const string STOP_JOB = "FD";
        public const string CHANGE_JOB = "FE";
        public const string STOP_JOB_END = "FG";
        public const string CONTINUE_JOB = "FH";
        public const string CHANGE_COST_CENTER = "KS";
    }
}
