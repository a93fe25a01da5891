using System;
using Calmeria.Cargo.Beregning;

namespace Calmeria.Service.Beregning
{
    /// <summary>
    /// Arguments for the ProcessExited event.
    /// </summary>
    public class ProcessExitedArgs : EventArgs
    {
        /// <summary>
        /// Values are only set here; the properties have private setters, so handlers see a fixed
        /// snapshot of the exit. WorkOrder may be null when the order had already finished.
        /// </summary>
        public ProcessExitedArgs(WorkOrder workOrder, int exitCode, bool wasReady)
        {
            WorkOrder = workOrder;
            ExitCode = exitCode;
            WasReady = wasReady;
        }

        /// <summary>
        /// The workorder that was being processed, or null if the WorkOrder has already been finished.
        /// </summary>
        public WorkOrder WorkOrder { get; private set; }

        /// <summary>
        /// The exit code of the managed executable.
        /// </summary>
        public int ExitCode { get; private set; }

        /// <summary>
        /// True if the managed executable was ready for calculations, and false if the ProcessManager process
        /// was forceably closed.
        /// </summary>
        public bool WasReady { get; private set; }
    }
}
