using System;

namespace SupportLibrary.Logging
{
    /// <summary>
    /// Where classes get their trace logger: by the type that logs, or by a named log such as a
    /// performance log.
    /// </summary>
    public static class LogHelper
    {
        public static ITraceLog GetTraceLogger(Type type)
        {
            return TraceLogManager.GetLogger(type);
        }

        public static ITraceLog GetTraceLogger(string name)
        {
            return TraceLogManager.GetLogger(name);
        }
    }
}
