using System.Diagnostics;

namespace Calmeria.Service.Beregning
{
    /// <summary>
    /// The settings for a new process.
    /// </summary>
    public class ProcessManagerSettings
    {
        /// <summary>
        /// The flag to indicate if the Exited event should raised when the process terminates.
        /// </summary>
        public bool EnableRaisingEvents { get; set; }

        /// <summary>
        /// The output sent to the Output stream by the managed executable when it is ready. If null it will
        /// be considered ready after the time in TimeToWaitForCommandToExecuteInMs has passed.
        /// </summary>
        public string InitializedCommand { get; set; }

        /// <summary>
        /// The output to wait for, for the managed executable to have completed the execution of a workorder.
        /// </summary>
        public string EndOfExecutionCommand { get; set; }

        /// <summary>
        /// The command sent to the managed executable when it is time to exit the process. If null, the option
        /// of sending a Ctrl+C as input to the Output stream is used.
        /// </summary>
        public string ExitExecutionCommand { get; set; }

        /// <summary>
        /// A Prefix to the WorkOrderId which is used as input to the managed executable to point out the WorkOrder
        /// File. The output from StartInfo.WorkingDirectory is added to this to have an unambiguous path.
        /// </summary>
        public string ProcessIdParameterPrefix { get; set; }

        /// <summary>
        /// The amount of time to wait for a command to be executed. If all the commands (InitializedCommand,
        /// EndOfExecutionCommand and ExitExecutionCommand) are null, a process will be considered Ready when an 
        /// Input command was given and the time has passed, and the process will be sent an Exit command when an
        /// output command was given and the time has passed.
        /// </summary>
        public int TimeToWaitForCommandToExecuteInMs { get; set; }

        /// <summary>
        /// The Start Info that will be used for the new process. The Arguments should use {0} as the place to
        /// put the Id.
        /// </summary>
        public ProcessStartInfo ProcessStartInfo { get; set; }
    }
}
