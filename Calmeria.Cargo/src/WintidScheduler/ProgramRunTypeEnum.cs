namespace Calmeria.Cargo.WintidScheduler
{
    /// <summary>
    /// ProgramRunTypeEnum for program run times.
    /// 0= Continuous, 1= Yearly, 2= Monthly, 3= Weekly, 4= Interval
    /// </summary>
    public enum ProgramRunTypeEnum
    {
        /// <summary>
        /// Run Continuously.
        /// </summary>
        Continuous = 0,
        /// <summary>
        /// Run Yearly.
        /// </summary>
        Yearly = 1,
        /// <summary>
        /// Run Monthly.
        /// </summary>
        Monthly = 2,
        /// <summary>
        /// Run Weekly.
        /// </summary>
        Weekly = 3,
        /// <summary>
        /// Run on an Interval. This is only for .net programs
        /// </summary>
        Interval = 4,
    }
}
