namespace Calmeria.Cargo.Beregning
{
    using System;

    /// <summary>
    /// Job being sent to a system worker. The derived class must implement the logic around what and how we should communicate with the worker.
    /// </summary>
    [Serializable]
    public abstract class WorkOrder
    {
        /// <summary>
        /// ReturnCode provided by worker to identify whether a error has occured. A negative value means error
        /// </summary>
        public int ReturnCode { get; set; }

        /// <summary>
        /// ReturnMessage provided by worker
        /// </summary>
        public string ReturnMessage { get; set; }

        /// <summary>
        /// Flag to indicate if this job failed when processed by the worker.
        /// </summary>
        /// <returns></returns>
        public bool HasErrors()
        {
            // Zero and positive codes count as success. The default ReturnCode of 0 therefore
            // reads as no error before the worker has answered.
            return ReturnCode < 0;
        }

        /// <summary>
        /// Must be overriden, return what should be executed by worker by the derived class
        /// </summary>
        /// <returns></returns>
        public virtual string GetCommand()
        {
            // The base class returns this message instead of throwing. A subclass that forgets to
            // override would send this text to the worker as its command.
            return "GetCommand() must be overridden in the specific work order class to return the correct command to send to the external program";
        }

        /// <summary>
        /// Logging a work order shows the command it would send.
        /// </summary>
        public override string ToString() => GetCommand();
    }
}
