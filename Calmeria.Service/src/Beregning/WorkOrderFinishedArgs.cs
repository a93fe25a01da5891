using System;
using Calmeria.Cargo.Beregning;

namespace Calmeria.Service.Beregning
{
    /// <summary>
    /// Args given to the WorkOrderFinished.
    /// </summary>
    public class WorkOrderFinishedArgs : EventArgs
    {
        /// <summary>
        /// The work order is stored as given and cannot be replaced afterwards because the setter
        /// is private.
        /// </summary>
        public WorkOrderFinishedArgs(WorkOrder workOrder)
        {
            WorkOrder = workOrder;
        }

        /// <summary>
        /// The WorkOrder that was being executed.
        /// </summary>
        public WorkOrder WorkOrder { get; private set; }
    }
}
