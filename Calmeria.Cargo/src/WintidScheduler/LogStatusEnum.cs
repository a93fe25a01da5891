namespace Calmeria.Cargo.WintidScheduler
{
    /// <summary>
    /// Log statuses
    /// </summary>
    public enum LogStatusEnum
    {
        /// <summary>
        /// Program finished without any faults.
        /// </summary>
        Ok = 0,
        /// <summary>
        /// Program received errors. The status cannot be Error ever since, regardless of subsequent
        /// errors (which are rare after the first fatal exception occurs).
        /// </summary>
        Warning = 1,
        /// <summary>
        /// There were serious errors which interrupted the calculation.
        /// </summary>
        Error = 2
    }
}
