/*
 * Drives a child process line by line over its standard input and output. The constructor hooks
 * the exit, output and error events, starts the process and begins asynchronous reading; a
 * "<READY>" output line raises Ready. ExecuteCommand writes one command and blocks on an
 * AutoResetEvent that the output handler sets when a line containing "<END>" arrives, and
 * BuildResult shapes the collected lines. Dispose, also reached from the exit handler, sends
 * "QUIT", kills the process if it has not exited after 50ms, and raises Disposed.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using SupportLibrary.Logging;

namespace Calmeria.Service.DataCollection
{
    public class ProcessManager : IDisposable
    {
        #region Events

        public event EventHandler Disposed;

        public event EventHandler Ready;

        #endregion

        #region Non-Public Variables

        /// <summary>
        /// Serializes ExecuteCommand; the output handler runs on another thread and does not take
        /// it.
        /// </summary>
        private readonly object _executecommandLock = new object();
        /// <summary>
        /// Reset before each command, so a marker that arrived after an earlier timeout cannot
        /// release the next wait.
        /// </summary>
        private readonly AutoResetEvent _commandCompleted = new AutoResetEvent(false);
        private bool _isProcessingCommand;

        private const string ProcessInitialized = "<READY>";
        private const string EndOfCommand = "<END>";
        private const string ExitCommand = "QUIT";

        private List<string> _dataList;

        #endregion

        #region Constructor(s)

        /// <summary>
        /// The process must redirect standard input, output and error, because commands are written
        /// to StandardInput and both output streams are read asynchronously. Handlers are attached
        /// before reading begins, so the first output line reaches OutPutDataReceived.
        /// </summary>
        [Obsolete("This class is not in use. ", true)]
        public ProcessManager(Process p)
        {
            _log.TraceEntry(new object[]{p});

            p.Exited += this.ExitedEventReceived;
            p.OutputDataReceived += this.OutPutDataReceived;
            p.ErrorDataReceived += this.ErrorDataReceived;

            this.Process = p;
            p.Start();
            p.BeginOutputReadLine();
            p.BeginErrorReadLine();

            Id = p.Id;

            _log.TraceExit();
        }

        #endregion

        #region Public Properties

        public Process Process { get; private set; }

        public int Id { get; private set; }

        public bool IsDisposed { get; private set; }

        public bool IsReady { get; private set; }

        #endregion

        #region Event handler(s)

        /// <summary>
        /// Any non-null line on the error stream while not disposed throws from the event callback.
        /// Null data, which the Process class sends when the stream ends, is only logged.
        /// </summary>
        private void ErrorDataReceived(object sender, DataReceivedEventArgs e)
        {
            if (_log.IsDebugEnabled)
            {
                if (e.Data != null)
                {
                    _log.Debug("Error data received: " + e.Data);
                }
                else
                {
                    _log.Debug("null error data received.");
                }
            }

            if (!this.IsDisposed && e.Data != null)
            {
                throw new NotImplementedException("We received data on the error stream, but " + "are not prepared to handle it.");
            }
        }

        private void OutPutDataReceived(object sender, DataReceivedEventArgs e)
        {
            if (_log.IsDebugEnabled)
            {
                if (e.Data != null)
                {
                    _log.Debug("Data received: " + e.Data);
                }
                else
                {
                    _log.Debug("null data received");
                }
            }

            // Before the first ready marker and outside a command, lines are only scanned for
            // "<READY>" and then dropped. Otherwise each non-null line is kept in _dataList,
            // including the one with "<END>", which releases ExecuteCommand and raises Ready
            // again.
            if (!this.IsReady && !_isProcessingCommand && e.Data != null)
            {
                if (e.Data.Contains(ProcessInitialized))
                {
                    this.OnIsReady();
                }
            }
            else
            {
                if (e.Data != null)
                {
                    _dataList.Add(e.Data);

                    if (e.Data.Contains(EndOfCommand))
                    {
                        this._commandCompleted.Set();
                        this.OnIsReady();
                    }
                }
            }
        }

        protected void OnIsReady()
        {
            _log.Debug(String.Format("{0}: IsReady", this.Id));

            this.IsReady = true;
            if (this.Ready != null)
            {
                EventArgs e = new EventArgs();
                this.Ready(this, e);
            }
        }

        private void ExitedEventReceived(object sender, EventArgs e)
        {
            _log.Debug(String.Format("{0}: No longer ready due to ExitEvent received", this.Id));
            this.IsReady = false;
            this.Dispose();
        }

        #endregion

        #region Command executor

        /// <summary>
        /// A waitTime of 0 waits without limit; any other value is in milliseconds.
        /// NumberOfCommandsExecuted rises before the busy check, so rejected calls are counted too.
        /// On timeout the result is null and false is returned.
        /// </summary>
        internal bool ExecuteCommand(string command, out string[] result, int waitTime)
        {
            _log.TraceEntry(new object[]{command,waitTime});

            bool completed;

            lock(_executecommandLock)
            {
                this.NumberOfCommandsExecuted++;

                if (this.IsDisposed || _isProcessingCommand)
                {
                    throw new InvalidOperationException("Cannot execute commands while not IsReady or while already " + "processing a command.");
                }

                _log.Debug(String.Format("{0}: Ready set to false - executing command", this.Id));
                this.IsReady = false;
                _isProcessingCommand = true;
                _commandCompleted.Reset();
                _dataList = new List<string>();

                _log.Debug(String.Format("Executing command: {0}", command));
                _log.Debug(String.Format("{0}: Executing command: {1}", this.Id, command));

                // Written only after the flags and the new list are in place, so a fast reply is
                // collected into this command's list.
                this.Process.StandardInput.WriteLine(command);

                if (waitTime == 0)
                {
                    completed = _commandCompleted.WaitOne();
                }
                else
                {
                    completed = _commandCompleted.WaitOne(waitTime);
                }

                string[] tmp = this.BuildResult();
                result = completed ? tmp : null;

                _isProcessingCommand = false;
            }

            _log.TraceExit(new object[]{completed,result});
            return completed;
        }

        /// <summary>
        /// Element 0 is the first collected line. Element 1 joins the lines between the first and
        /// the last with Environment.NewLine and leaves out the last, which carries the end marker.
        /// For lines "A", "B", "C", "&lt;END&gt;" the result is "A" and "B" newline "C". With two
        /// or fewer lines element 1 stays null, and with none both elements do.
        /// </summary>
        private string[] BuildResult()
        {
            string[] result = new string[2];

            if (_dataList.Count > 0)
            {
                result[0] = _dataList[0];
                for (int i = 1; i < _dataList.Count - 1; i++)
                {
                    if (i > 1)
                        result[1] += Environment.NewLine;
                    result[1] += _dataList[i];
                }
            }

            return result;
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Runs once, guarded by IsDisposed. The process gets the quit command and 50ms to exit
        /// before it is killed. Process is then cleared, so it is null inside Disposed handlers.
        /// </summary>
        public void Dispose()
        {
            if (!this.IsDisposed)
            {
                _log.Debug("Disposing ProcessManager for Process " + Process.Id);
                this.IsDisposed = true;

                if (this.Process != null && !this.Process.HasExited)
                {
                    this.Process.StandardInput.WriteLine(ExitCommand);
                    Thread.Sleep(50);

                    if (this.Process != null && !this.Process.HasExited)
                    {
                        this.Process.Kill();
                    }
                }

                this.Process = null;

                _log.Debug(String.Format("{0}: Ready set false - disposing.", Id));
                this.IsReady = false;

                if (this.Disposed != null)
                {
                    EventArgs e = new EventArgs();
                    this.Disposed(this, e);
                }
            }
        }

        #endregion

        #region Statistical

        public int NumberOfCommandsExecuted { get; private set; }

        #endregion

        private static readonly ITraceLog _log = LogHelper.GetTraceLogger(typeof(ProcessManager));
    }
}
