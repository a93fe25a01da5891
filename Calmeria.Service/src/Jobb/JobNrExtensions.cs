namespace Calmeria.Service.Jobb
{
    public static class JobNrExtensions
    {
        /// <summary>
        /// A job number names an existing job when it is positive; 0 (no job found) and
        /// long.MinValue (not set) do not.
        /// </summary>
        public static bool Exists(this long jobNr)
        {
            return jobNr > 0;
        }
    }
}
