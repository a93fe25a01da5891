namespace Calmeria.Cargo.WintidScheduler
{
    using System;

    /// <summary>
    /// ProgramRunOnceEnum for Programs run once.
    /// </summary>
    public enum ProgramRunOnceEnum
    {
        /// <summary>
        /// The Program is normal.
        /// </summary>
        Normal = 0,
        /// <summary>
        /// The Program run once. RunOnce is a legacy setting which has not been used
        /// but is implemented in .net for backwards compatibility.
        /// Setting RunOnce will result in the program not running at all.
        /// </summary>
        [Obsolete("RunOnce is a legacy setting which has not been used and which is ignored in .net", false)]
        RunOnce = 1,
        /// <summary>
        /// The Program run continuous. Ignored in .net.
        /// </summary>
        [Obsolete("Ignored in .net", false)]
        Continuous = 2,
        /// <summary>
        /// The Program Run Interval.
        /// </summary>
        Interval = 3
    }
}
