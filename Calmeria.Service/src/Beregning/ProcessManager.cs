/*
 * Runs one child process and drives it line by line through redirected standard input and output.
 * A command is written to stdin, and the caller blocks on an auto-reset event. Meanwhile the
 * output handler collects lines on a reader thread until one contains the end marker, then sets
 * that event. Readiness first comes from a line containing the initialized marker: the hosting
 * process's id is sent once, and Ready is raised. Each completed command parses the collected
 * lines into the work order, then raises Ready and Finished in that order. Process exit sets
 * _isExiting, wakes any waiting command and raises Exited.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using Calmeria.Cargo.Beregning;
using log4net;
using SupportLibrary.Exceptions;
using SupportLibrary.Logging;
namespace Calmeria.Service.Beregning
{
    public class ProcessManager : IDisposable
    {
        private static readonly ITraceLog Log = LogHelper.GetTraceLogger(typeof(ProcessManager));
        private readonly ProcessManagerSettings _settings;
        /// <summary>
        /// Output lines of the command in flight. They are written on the output-reader thread and
        /// read by ExecuteCommand only after the completion signal is set.
        /// </summary>
        private readonly List<string> _dataList = new List<string>();
        /// <summary>
        /// Set either by the end-marker line or by process exit; being auto-reset, each Set
        /// releases a single waiting ExecuteCommand.
        /// </summary>
        private readonly AutoResetEvent _executionCompleteSignal = new AutoResetEvent(false);
        private WorkOrder _currentWorkOrder;
        private Action<WorkOrder> _executeCommandDelegate;
        /// <summary>
        /// Created lazily and initially signalled, so the first BeginExecuteCommand passes straight
        /// through and each later one waits until EndExecuteCommand sets it.
        /// </summary>
        private AutoResetEvent _asyncExecuteSignal;
        /// <summary>
        /// True after the initialized marker or after a command completes, and false while a
        /// command runs; output lines arriving while it is true are discarded.
        /// </summary>
        private bool _isReady;
        private bool _isExiting;
        /// <summary>
        /// Keeps the id line to at most one write, even if the initialized marker appears again.
        /// </summary>
        private bool _processIdSent;
        public ProcessManager(ProcessManagerSettings settings)
        {
            Log.Debug("Starting Process.");
            _settings = settings;
            // Handlers are attached before Start so early output is not missed, and ProcessId is
            // read only after Start because Process.Id needs a started process.
            CreateAndConfigureProcess();
            StartProcess();
            ProcessId = Process.Id;
        }

        public Process Process { get; private set; }

        public int ProcessId { get; }

        public event EventHandler Ready;

        public event EventHandler<WorkOrderFinishedArgs> Finished;

        public event EventHandler<ProcessExitedArgs> Exited;

        public void ExecuteCommand(WorkOrder workOrder)
        {
            ValidateRequest(workOrder);
            // Clearing first keeps lines from a previous command out of this result; _isReady must
            // be false before the write so the output handler collects the reply.
            _dataList.Clear();
            _isReady = false;
            _currentWorkOrder = workOrder;
            Process.StandardInput.WriteLine(workOrder.GetCommand());
            // A timeout of 0 waits without limit; the branch is taken when the wait times out or
            // when it was woken by process exit.
            if ((_settings.TimeToWaitForCommandToExecuteInMs == 0 ? !_executionCompleteSignal.WaitOne() : !_executionCompleteSignal.WaitOne(_settings.TimeToWaitForCommandToExecuteInMs)) || _isExiting)
            {
                if (_isExiting)
                {
                    // On exit the flag is cleared and the work order is returned without
                    // ReturnCode or ReturnMessage being assigned.
                    _isExiting = false;
                    return;
                }

                var errorMsg =
                    $"Process command execution timed out after {_settings.TimeToWaitForCommandToExecuteInMs} milliseconds. Process settings: arguments - {_settings.ProcessStartInfo.Arguments}, working directory - {_settings.ProcessStartInfo.WorkingDirectory}, file name - {_settings.ProcessStartInfo.FileName}";
                Log.Error(errorMsg);
                throw new WinTidApplicationException(errorMsg) { ResourceName = "WinTidFM_Redigering_KlarteIkkeUtforeBeregning" };
            }

            var executionResult = GetExecutionResult();

            // For output lines "0", "Done", "END" this gives ReturnCode 0 and ReturnMessage
            // "Done"; int.Parse throws if the first line is not an integer or no lines were
            // collected.
            workOrder.ReturnCode = int.Parse(executionResult[0]);
            workOrder.ReturnMessage = executionResult[1];

            // Clearing the current work order first means a later Exited reports no work order for
            // this finished command.
            _currentWorkOrder = null;
            _isReady = true;
            RaiseReady();
            RaiseFinished(workOrder);
        }

        public IAsyncResult BeginExecuteCommand(WorkOrder workOrder, AsyncCallback callback, object state)
        {
            if (_asyncExecuteSignal == null)
            {
                lock (this)
                {
                    if (_asyncExecuteSignal == null)
                    {
                        _asyncExecuteSignal = new AutoResetEvent(true);
                    }
                }
            }

            // Blocks the calling thread until the previous asynchronous call has been ended, so at
            // most one BeginInvoke is outstanding per instance.
            _asyncExecuteSignal.WaitOne();
            _executeCommandDelegate = ExecuteCommand;
            return _executeCommandDelegate.BeginInvoke(workOrder, callback, state);
        }

        public void EndExecuteCommand(IAsyncResult result)
        {
            try
            {
                // EndInvoke rethrows any exception from ExecuteCommand; the finally block still
                // releases the signal so the next Begin call is not blocked forever.
                _executeCommandDelegate.EndInvoke(result);
            }
            finally
            {
                _executeCommandDelegate = null;
                _asyncExecuteSignal.Set();
            }
        }

        private void CreateAndConfigureProcess()
        {
            // The Exited event, and so ProcessExited, fires only when EnableRaisingEvents is true
            // in these settings.
            Process = new Process { StartInfo = _settings.ProcessStartInfo, EnableRaisingEvents = _settings.EnableRaisingEvents };
            Process.OutputDataReceived += ProcessOutputDataReceived;
            Process.ErrorDataReceived += ProcessErrorDataReceived;
            Process.Exited += ProcessExited;
        }

        private void StartProcess()
        {
            if (Process == null)
            {
                throw new ArgumentNullException("_process");
            }

            Process.Start();
            // These asynchronous reads, and the writes to StandardInput, need a StartInfo that
            // redirects the standard streams with UseShellExecute off.
            Process.BeginOutputReadLine();
            Process.BeginErrorReadLine();
        }

        private void ProcessOutputDataReceived(object sender, DataReceivedEventArgs e)
        {
            Log.TraceEvent("Data received: " + e.Data);
            // A null Data marks the end of the stream.
            if (e.Data == null)
            {
                return;
            }

            if (_isReady || _isExiting)
            {
                return;
            }

            // Markers are matched as substrings anywhere in the line.
            if (e.Data.Contains(_settings.InitializedCommand))
            {
                if (!_processIdSent)
                {
                    // Sends the prefix followed by the id of this hosting process, not the child's
                    // id.
                    Process.StandardInput.WriteLine("{0} {1}", _settings.ProcessIdParameterPrefix, Process.GetCurrentProcess().Id);
                    _processIdSent = true;
                }

                _isReady = true;
                RaiseReady();
                return;
            }

            // The end-marker line is stored too, so it is always the last entry, and
            // GetExecutionResult leaves it out.
            _dataList.Add(e.Data);
            Log.TraceEvent(e.Data + " added to data list.");

            if (e.Data.Contains(_settings.EndOfExecutionCommand))
            {
                _executionCompleteSignal.Set();
                Log.Debug($"Command completed on process {ProcessId}.");
            }
        }

        private void ProcessErrorDataReceived(object sender, DataReceivedEventArgs e)
        {
            if (e.Data != null)
            {
                Log.Error("Received unexpected data from std error stream. Attempting to continue. Data: " + e.Data);
            }
        }

        private void ProcessExited(object sender, EventArgs e)
        {
            try
            {
                // Reading ExitCode can throw InvalidOperationException, which is logged here
                // rather than stopping the exit handling.
                Log.TraceEvent("Exit received. Exit code: " + Process.ExitCode);
            }
            catch (InvalidOperationException exception)
            {
                Log.TraceCatch("Unable to read exit code.", exception);
            }

            // Set before Exited is raised, so further output is ignored and a waiting
            // ExecuteCommand returns quietly at once.
            _isExiting = true;
            _executionCompleteSignal.Set();
            RaiseExited();
        }

        /// <summary>
        /// Lines "3", "a", "b", "END" give { "3", "a" + NewLine + "b" }. With two lines the loop
        /// does not run and the message stays null, and with none both entries are null.
        /// </summary>
        private string[] GetExecutionResult()
        {
            var result = new string[2];
            if (_dataList.Count > 0)
            {
                result[0] = _dataList[0];

                for (var i = 1; i < _dataList.Count - 1; i++)
                {
                    if (i > 1)
                    {
                        result[1] += Environment.NewLine;
                    }

                    result[1] += _dataList[i];
                }
            }

            return result;
        }

        private void ValidateRequest(WorkOrder workOrder)
        {
            if (Process == null)
            {
                throw new ArgumentNullException("_process");
            }

            if (workOrder == null)
            {
                throw new ArgumentNullException(nameof(workOrder));
            }

            // Rejects both a process that has not yet sent its initialized marker and one that is
            // still running a command.
            if (!_isReady)
            {
                Log.Error($"ProcessManager was not ready to process another command yet.");
                throw new WinTidApplicationException("ProcessManager was not ready to process another command yet.");
            }
        }

        private void RaiseReady()
        {
            if (Ready != null)
            {
                Log.TraceEntry("Ready raised.");
                Ready(this, EventArgs.Empty);
            }
        }

        private void RaiseFinished(WorkOrder workOrder)
        {
            if (Finished != null)
            {
                Log.TraceEntry("Finished raised.");
                Finished(this, new WorkOrderFinishedArgs(workOrder));
            }
        }

        private void RaiseExited()
        {
            if (Exited != null)
            {
                // -1 is reported when the exit code cannot be read.
                var exitCode = -1;
                try
                {
                    exitCode = Process.ExitCode;
                }
                catch (InvalidOperationException exception)
                {
                    Log.TraceCatch("Unable to read exit code.", exception);
                }

                Log.TraceEntry("Exited raised.");
                // Passes the work order in flight (null when idle) and the readiness flag, which
                // the queue uses to tell whether this manager was waiting in its available queue.
                Exited(this, new ProcessExitedArgs(_currentWorkOrder, exitCode, _isReady));
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }

        ~ProcessManager()
        {
            // Dispose(false) takes no action, so the child process is killed only through
            // Dispose().
            Dispose(false);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                try
                {
                    // HasExited throws InvalidOperationException when no process is associated;
                    // that case is logged and the Process object is still disposed.
                    if (!Process.HasExited)
                    {
                        Process.Kill();
                    }
                }
                catch (InvalidOperationException ex)
                {
                    Log.TraceCatch("Unable to get exit status.", ex);
                }
                
                Process.Dispose();
            }
        }
    }
}
