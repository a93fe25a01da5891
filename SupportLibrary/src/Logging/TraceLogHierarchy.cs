/*
 * Makes every named logger of a log4net repository a TraceLogger, so the loggers it hands out can
 * be used as ITraceLog, while the root stays a plain RootLogger. TraceLogger forwards each level
 * to log4net's Logger.Log and passes its own type, so log4net skips this class's frames when it
 * finds the logging location. The trace methods check their level first. Only then do they walk
 * the stack for the caller's name and render the arguments, so a disabled level costs no stack
 * walk.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using log4net.Core;
using log4net.Repository;
using log4net.Repository.Hierarchy;

namespace SupportLibrary.Logging
{
    /// <summary>
    /// The log4net repository that TraceLogManager creates: its loggers are TraceLoggers, so each
    /// one is an ITraceLog.
    /// </summary>
    public class TraceLogHierarchy : Hierarchy
    {
        public TraceLogHierarchy() : base(new TraceLoggerFactory())
        {
        }

        private sealed class TraceLoggerFactory : ILoggerFactory
        {
            /// <summary>
            /// Loggers that set no level of their own inherit the root's Debug level until
            /// configuration sets another.
            /// </summary>
            public Logger CreateLogger(ILoggerRepository repository, string name)
            {
                // A null name asks for the root logger.
                return name == null ? new RootLogger(Level.Debug) : new TraceLogger(name);
            }
        }
    }

    /// <summary>
    /// A log4net logger with the trace levels. The trace messages name the method that called the
    /// trace method.
    /// </summary>
    public class TraceLogger : Logger, ITraceLog
    {
        /// <summary>
        /// Every Log call passes this as the stack boundary, and CallerName uses it to skip this
        /// class's frames, so both need it to be exactly this type.
        /// </summary>
        private static readonly Type DeclaringType = typeof(TraceLogger);

        public TraceLogger(string name) : base(name)
        {
        }

        public bool IsDebugEnabled => IsEnabledFor(Level.Debug);
        public bool IsInfoEnabled => IsEnabledFor(Level.Info);
        public bool IsWarnEnabled => IsEnabledFor(Level.Warn);

        public void Debug(object message) => Log(DeclaringType, Level.Debug, message, null);
        public void Debug(object message, Exception exception) => Log(DeclaringType, Level.Debug, message, exception);

        /// <summary>
        /// The format is applied only when Debug is on, so a disabled logger never pays for it or
        /// throws on a bad format; the plain overloads need no check because Logger.Log checks the
        /// level itself.
        /// </summary>
        public void DebugFormat(string format, params object[] args)
        {
            if (IsDebugEnabled)
            {
                Log(DeclaringType, Level.Debug, string.Format(format, args), null);
            }
        }

        public void Info(object message) => Log(DeclaringType, Level.Info, message, null);
        public void Info(object message, Exception exception) => Log(DeclaringType, Level.Info, message, exception);
        public void Warn(object message) => Log(DeclaringType, Level.Warn, message, null);
        public void Warn(object message, Exception exception) => Log(DeclaringType, Level.Warn, message, exception);
        public void Error(object message) => Log(DeclaringType, Level.Error, message, null);
        public void Error(object message, Exception exception) => Log(DeclaringType, Level.Error, message, exception);
        public void Fatal(object message) => Log(DeclaringType, Level.Fatal, message, null);
        public void Fatal(object message, Exception exception) => Log(DeclaringType, Level.Fatal, message, exception);

        public void TraceEntry(params object[] args)
        {
            if (IsEnabledFor(TraceLogManager.TRACE_ENTRY))
            {
                // From LogAttribute.OnEntry with args ["Save", {42, null}] the message is "Entry
                // LogAttribute.OnEntry(Save, 42, null)", since Format flattens the nested array.
                Log(DeclaringType, TraceLogManager.TRACE_ENTRY, "Entry " + CallerName() + "(" + Format(args) + ")", null);
            }
        }

        public void TraceExit()
        {
            if (IsEnabledFor(TraceLogManager.TRACE_EXIT))
            {
                Log(DeclaringType, TraceLogManager.TRACE_EXIT, "Exit " + CallerName(), null);
            }
        }

        public void TraceExit(object returnValue)
        {
            if (IsEnabledFor(TraceLogManager.TRACE_EXIT))
            {
                Log(DeclaringType, TraceLogManager.TRACE_EXIT, "Exit " + CallerName() + " returns " + Format(returnValue), null);
            }
        }

        /// <summary>
        /// The forwarding overload is also in this class, so CallerName still reaches the outside
        /// caller; a null message adds no suffix.
        /// </summary>
        public void TraceCatch(Exception exception) => TraceCatch(null, exception);

        public void TraceCatch(string message, Exception exception)
        {
            if (IsEnabledFor(TraceLogManager.TRACE_CATCH))
            {
                Log(DeclaringType, TraceLogManager.TRACE_CATCH, "Catch in " + CallerName() + (message == null ? "" : ": " + message), exception);
            }
        }

        public void TraceThrow(Exception exception) => TraceThrow(null, exception);

        public void TraceThrow(string message, Exception exception)
        {
            if (IsEnabledFor(TraceLogManager.TRACE_THROW))
            {
                Log(DeclaringType, TraceLogManager.TRACE_THROW, "Throw in " + CallerName() + (message == null ? "" : ": " + message), exception);
            }
        }

        public void TraceEvent(string message, params object[] args)
        {
            if (IsEnabledFor(TraceLogManager.TRACE_EVENT))
            {
                // E.g. ("Saved", 3) gives "Saved (3)"; with no arguments the message is logged
                // alone.
                var text = args == null || args.Length == 0 ? message : message + " (" + Format(args) + ")";
                Log(DeclaringType, TraceLogManager.TRACE_EVENT, text, null);
            }
        }

        /// <summary>
        /// Unlike the trace methods, this logs at Warn and adds no caller name.
        /// </summary>
        public void TraceWarningMessage(string message) => Log(DeclaringType, Level.Warn, message, null);

        /// <summary>
        /// The first method on the stack outside this class and its interface forwarders.
        /// </summary>
        private static string CallerName()
        {
            // No file information is requested; a missing frame list or no outside frame gives
            // "?".
            var frame = new StackTrace(false).GetFrames()?
                .FirstOrDefault(f => f.GetMethod()?.DeclaringType != DeclaringType);
            MethodBase method = frame?.GetMethod();
            // A method without a declaring type yields ".Name", as a null string concatenates as
            // empty.
            return method == null ? "?" : method.DeclaringType?.Name + "." + method.Name;
        }

        private static string Format(object value)
        {
            if (value == null)
            {
                return "null";
            }
            // Nested object arrays are flattened recursively, e.g. {1, null, {"a"}} gives "1,
            // null, a"; arrays of other element types, such as int[], fall through to ToString.
            if (value is object[] values)
            {
                return string.Join(", ", values.Select(Format));
            }
            return value.ToString();
        }
    }
}
