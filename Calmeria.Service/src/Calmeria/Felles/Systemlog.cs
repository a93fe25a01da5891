using System;

using SupportLibrary.Logging;

namespace Calmeria.Felles
{
    public class Systemlog
    {
        #region Fields, constructors.
        /// <summary>
        ///  Statisk logging
        /// </summary>
        static private ITraceLog _staticlog;

        /// <summary>
        /// Static constructor
        /// </summary>
        static Systemlog()
        {
            // The logger is created once per process; Log depends on this running before first
            // use.
            _staticlog = LogHelper.GetTraceLogger(typeof(Systemlog));
        }

        /// <summary>
        /// The private constructor prevents instances; all use goes through the static Log method.
        /// </summary>
        private Systemlog()
        {
            _staticlog = LogHelper.GetTraceLogger(typeof(Systemlog));
        }
        #endregion

        #region Public static method
        /// <summary>
        ///     Write data to the system log.
        /// </summary>
        /// <param name="e">
        ///     The method
        /// </param>
        /// <param name="userID">
        ///     The userId calling the method.
        /// </param>
        /// <param name="data">
        ///     Input to the method
        /// </param>
        public static void Log(Enum e, string userID, string data)
        {
            Type type = e.GetType();
            // The output is semicolon separated as enum type; value; user; data, so semicolons
            // inside userID or data change how many fields appear.
            _staticlog.TraceEvent($"{type.Name};{e.ToString()};{userID};{data}");
        }
        #endregion
    }
}
