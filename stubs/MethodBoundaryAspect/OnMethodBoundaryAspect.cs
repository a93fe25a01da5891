// Stand-in for the MethodBoundaryAspect.Fody package (not served by any registry), written from this
// code's callers: only the aspect base types. The weaver is a build tool and is not rebuilt, so an
// aspect runs where code calls it, as the expanded wrappers in this code do.
using System;
using System.Reflection;

namespace MethodBoundaryAspect.Fody.Attributes
{
    /// <summary>
    /// How the wrapped call goes on after an aspect handler has run.
    /// </summary>
    public enum FlowBehavior
    {
        Default,
        Continue,
        Return
    }

    /// <summary>
    /// What an aspect handler sees of the call it wraps.
    /// </summary>
    public class MethodExecutionArgs
    {
        public object Instance { get; set; }
        public MethodBase Method { get; set; }
        public object[] Arguments { get; set; }
        public object ReturnValue { get; set; }
        public Exception Exception { get; set; }
        public FlowBehavior FlowBehavior { get; set; }
    }

    [AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Class | AttributeTargets.Method | AttributeTargets.Constructor | AttributeTargets.Property, AllowMultiple = true)]
    public abstract class OnMethodBoundaryAspect : Attribute
    {
        public virtual void OnEntry(MethodExecutionArgs arg)
        {
        }

        public virtual void OnExit(MethodExecutionArgs arg)
        {
        }

        public virtual void OnException(MethodExecutionArgs arg)
        {
        }
    }
}
