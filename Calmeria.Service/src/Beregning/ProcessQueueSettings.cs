using System;

namespace Calmeria.Service.Beregning
{
    /// <summary>
    /// Plain settings holder with no validation; nothing shown here checks that MinProcessCount is
    /// at most MaxProcessCount or that the sizes and waits are positive.
    /// </summary>
    public class ProcessQueueSettings
    {
        /// <summary>
        /// The minimum number of processes to maintain.
        /// </summary>
        public Int32 MinProcessCount { get; set; }

        /// <summary>
        /// The maximum number of processes to maintain. 
        /// </summary>
        public Int32 MaxProcessCount { get; set; }
        
		/// <summary>
		/// If > 0, indicates the maximum size of a process before it is forcibly closed and replaced
		/// with a new process.
		/// </summary>
		public Int32 MaxProcessSizeInMb { get; set; }

        /// <summary>
        /// The time to wait for a process to become available.
        /// </summary>
        public Int32 TimeToWaitForProcessToBecomeAvailableInMs { get; set; }

        /// <summary>
        /// The settings for a new process.
        /// </summary>
        public ProcessManagerSettings ProcessManagerSettings { get; set; }
    }
}
