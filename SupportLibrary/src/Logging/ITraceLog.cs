using System;

namespace SupportLibrary.Logging
{
    /// <summary>
    /// A logger with the usual levels plus the trace levels of TraceLogManager: method entry and
    /// exit, caught and thrown exceptions, and events.
    /// </summary>
    public interface ITraceLog
    {
        bool IsDebugEnabled { get; }
        bool IsInfoEnabled { get; }
        bool IsWarnEnabled { get; }

        void Debug(object message);
        void Debug(object message, Exception exception);
        void DebugFormat(string format, params object[] args);
        void Info(object message);
        void Info(object message, Exception exception);
        void Warn(object message);
        void Warn(object message, Exception exception);
        void Error(object message);
        void Error(object message, Exception exception);
        void Fatal(object message);
        void Fatal(object message, Exception exception);

        /// <summary>Logs entry into the calling method with its arguments.</summary>
        void TraceEntry(params object[] args);
        /// <summary>Logs exit from the calling method.</summary>
        void TraceExit();
        /// <summary>Logs exit from the calling method with the value it returns.</summary>
        void TraceExit(object returnValue);
        void TraceCatch(Exception exception);
        void TraceCatch(string message, Exception exception);
        void TraceThrow(Exception exception);
        void TraceThrow(string message, Exception exception);
        void TraceEvent(string message, params object[] args);
        void TraceWarningMessage(string message);
    }
}
