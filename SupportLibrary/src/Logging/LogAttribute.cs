using System;
using System.Linq;
using MethodBoundaryAspect.Fody.Attributes;

namespace SupportLibrary.Logging
{
    /// <summary>
    /// The [Log] aspect: traces entry with the arguments, exit with the return value, and a caught
    /// exception, to the logger of the class that declares the method. It runs where a call is
    /// wrapped with it; the exception is not swallowed (FlowBehavior stays Default).
    /// </summary>
    public sealed class LogAttribute : OnMethodBoundaryAspect
    {
        public override void OnEntry(MethodExecutionArgs arg)
        {
            var log = GetLog(arg);
            log?.TraceEntry(arg.Method?.Name, arg.Arguments ?? new object[0]);
        }

        public override void OnExit(MethodExecutionArgs arg)
        {
            var log = GetLog(arg);
            log?.TraceExit(arg.ReturnValue);
        }

        public override void OnException(MethodExecutionArgs arg)
        {
            var log = GetLog(arg);
            log?.TraceCatch(arg.Method?.Name, arg.Exception);
        }

        private static ITraceLog GetLog(MethodExecutionArgs arg)
        {
            var type = arg.Method?.DeclaringType ?? arg.Instance?.GetType();
            return type == null ? null : LogHelper.GetTraceLogger(type);
        }
    }
}
