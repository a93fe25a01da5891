using System;

namespace Calmeria.Cargo.AuditLog
{
    /// <summary>
    /// This class will be used as a "marker"/flag which will be used to exclude all date with a value of 1900.01.01 in
    /// the comparing dictionaries in the LogHelper.
    /// </summary>
    public class DateTime1900
    {
        /// <summary>
        /// Wraps the date without checking or changing it, so a value other than 1900-01-01 is
        /// stored as given.
        /// </summary>
        public DateTime DateTime { get; }

        public DateTime1900(DateTime dateTime)
        {
            DateTime = dateTime;
        }
    }
}
