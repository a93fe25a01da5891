// Stand-in for the Microsoft.ApplicationBlocks.ExceptionManagement package (not served by any
// registry), written from this code's callers: Publish reports an exception without throwing it.
using System;
using System.Diagnostics;

namespace Microsoft.ApplicationBlocks.ExceptionManagement
{
    public static class ExceptionManager
    {
        /// <summary>
        /// Writes the exception, with its inner exceptions, to the trace listeners.
        /// </summary>
        public static void Publish(Exception exception)
        {
            if (exception == null)
            {
                throw new ArgumentNullException(nameof(exception));
            }
            Trace.TraceError("{0}", exception);
        }
    }
}
