/*
 * Keeps a pool of ProcessManager instances between a minimum and a maximum count and hands each
 * work order to one available manager. A semaphore counts the managers waiting in the available
 * queue. Each Ready event enqueues its manager and releases one count, and ExecuteCommand takes a
 * count before it dequeues. New managers are created on demand but join the queue only after their
 * own Ready event. Managers over the memory limit are replaced when they become ready, exited ones
 * are removed, and each Finished event is forwarded as WorkOrderFinished.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using Calmeria.Cargo.Beregning;
using log4net;
using SupportLibrary.Exceptions;
using SupportLibrary.Logging;

namespace Calmeria.Service.Beregning
{
    public class ProcessQueue : IDisposable
    {
        private static readonly ITraceLog Log = LogHelper.GetTraceLogger(typeof(ProcessQueue));

        private readonly List<ProcessManager> _processManagerList;
        private readonly Queue<ProcessManager> _availableProcessManagerQueue;
        private readonly ProcessQueueSettings _settings;
        private readonly object _lock = new object();
        /// <summary>
        /// Starts at zero with a ceiling of MaxProcessCount, and is replaced by KillAllProcesses.
        /// </summary>
        private Semaphore _semaphore;
        private Action<WorkOrder> _executeCommandDelegate;
        private AutoResetEvent _asyncExecuteSignal;

        public ProcessQueue(ProcessQueueSettings settings)
        {
            if (settings == null)
            {
                throw new ArgumentNullException(nameof(settings));
            }

            // Normalizes the caller's settings object in place: Min 0 and Max 0 become 1 and 1,
            // and Min 3 with Max 2 raises Max to 3.
            if (settings.MinProcessCount <= 0)
            {
                settings.MinProcessCount = 1;
            }

            settings.MaxProcessCount = Math.Max(settings.MinProcessCount, settings.MaxProcessCount);
            _settings = settings;

            _processManagerList = new List<ProcessManager>(_settings.MaxProcessCount);
            _availableProcessManagerQueue = new Queue<ProcessManager>(_settings.MaxProcessCount);
            _semaphore = new Semaphore(0, _settings.MaxProcessCount);
        }

        public int AvailableProcessesCount => _availableProcessManagerQueue.Count;

        public int TotalProcessesCount => _processManagerList.Count;

        public int[] TotalProcessesIdList
        {
            get
            {
                lock (_lock)
                {
                    return _processManagerList.Select(x => x.ProcessId).ToArray();
                }
            }
        }

        public void SpawnMinProcesses()
        {
            // Computed outside the lock; a zero or negative count creates nothing, and each
            // ProcessManager constructor starts its process at once.
            var count = _settings.MinProcessCount - _processManagerList.Count;
            for (var i = 0; i < count; i++)
            {
                Log.Debug("Creating a process.");
                var processManager = CreateAndConfigureProcessManager();
                lock (_lock)
                {
                    _processManagerList.Add(processManager);
                }
            }
        }

        public void ExecuteCommand(WorkOrder workOrder)
        {
            Log.TraceEntry(workOrder);
            lock (_lock)
            {
                // A new manager is not usable until its child reports ready, so the caller still
                // waits on the semaphore and may receive whichever manager becomes ready first.
                if (_availableProcessManagerQueue.Count == 0 && _processManagerList.Count < _settings.MaxProcessCount)
                {
                    _processManagerList.Add(CreateAndConfigureProcessManager());
                }
            }

            Log.Debug($"Attempting to get process. Waiting {_settings.TimeToWaitForProcessToBecomeAvailableInMs} ms.");
            
            // A timeout of 0 waits without limit.
            if (_settings.TimeToWaitForProcessToBecomeAvailableInMs == 0 ? !_semaphore.WaitOne() : !_semaphore.WaitOne(_settings.TimeToWaitForProcessToBecomeAvailableInMs))
            {
                throw new WinTidApplicationException("No ProcessManager available: MaxProcessCount and maximum waiting time reached.");
            }

            ProcessManager processManager;
            Log.Debug($"Executing command. Waiting {_settings.ProcessManagerSettings.TimeToWaitForCommandToExecuteInMs} ms.");
            lock (_lock)
            {
                // Each semaphore count taken here pairs with one Enqueue in ProcessManagerReady.
                processManager = _availableProcessManagerQueue.Dequeue();
            }

            // Runs synchronously on the calling thread; the manager returns to the queue through
            // its Ready event when the command completes.
            processManager.ExecuteCommand(workOrder);
            Log.TraceExit();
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
            // Serializes asynchronous calls in the same way as ProcessManager, so only one Begin
            // call is in flight until EndExecuteCommand is called.
            _asyncExecuteSignal.WaitOne();
            _executeCommandDelegate = ExecuteCommand;
            return _executeCommandDelegate.BeginInvoke(workOrder, callback, state);
        }

        public void EndExecuteCommand(IAsyncResult result)
        {
            try
            {
                _executeCommandDelegate.EndInvoke(result);
            }
            finally
            {
                _executeCommandDelegate = null;
                _asyncExecuteSignal.Set();
            }
        }

        public void KillAllProcesses()
        {
            ClearProcesses();
            // A fresh semaphore drops counts that were released for managers now disposed.
            _semaphore = new Semaphore(0, _settings.MaxProcessCount);
        }

        private ProcessManager CreateAndConfigureProcessManager()
        {
            var processManager = new ProcessManager(_settings.ProcessManagerSettings);

            processManager.Ready += ProcessManagerReady;
            processManager.Finished += ProcessManagerFinished;
            processManager.Exited += ProcessManagerExited;

            return processManager;
        }

        private void ProcessManagerReady(object sender, EventArgs e)
        {
            Log.TraceEvent("Ready raised.");
            var processManager = (ProcessManager)sender;
            // Refresh discards the cached process values so WorkingSet64 is current; a limit of
            // 500 MB compares against 524,288,000 bytes, and 0 turns the check off.
            processManager.Process.Refresh();
            var process = processManager.Process;
            if (_settings.MaxProcessSizeInMb != 0 && process.WorkingSet64 >= _settings.MaxProcessSizeInMb * Math.Pow(1024, 2))
            {
                Log.Debug($"Process memory size is {process.PrivateMemorySize64} bytes - exceeding the maximum size ({_settings.MaxProcessSizeInMb} bytes). Process will be disposed.");

                // Unsubscribing before Dispose kills the child keeps ProcessManagerExited from
                // handling that exit; SpawnMinProcesses then refills only up to MinProcessCount.
                processManager.Ready -= ProcessManagerReady;
                processManager.Finished -= ProcessManagerFinished;
                processManager.Exited -= ProcessManagerExited;
                processManager.Dispose();
                lock (_lock)
                {
                    _processManagerList.Remove(processManager);
                }

                SpawnMinProcesses();
                return;
            }

            lock (_lock)
            {
                _availableProcessManagerQueue.Enqueue(processManager);
            }

            _semaphore.Release();
        }

        private void ProcessManagerExited(object sender, ProcessExitedArgs e)
        {
            Log.TraceEvent("Exited raised.");
            var processManager = (ProcessManager)sender;
            processManager.Ready -= ProcessManagerReady;
            processManager.Finished -= ProcessManagerFinished;
            processManager.Exited -= ProcessManagerExited;

            lock (_lock)
            {
                _processManagerList.Remove(processManager);
            }

            // A ready manager sits in the available queue with a released count, so one count is
            // taken back, waiting up to 500 ms, before the manager is removed from the queue.
            if (e.WasReady && _semaphore.WaitOne(500))
            {
                lock (_lock)
                {
                    _availableProcessManagerQueue.Remove(processManager);
                }
            }

            processManager.Dispose();
        }

        private void ProcessManagerFinished(object sender, WorkOrderFinishedArgs e)
        {
            Log.TraceEvent("Finished raised.");
            RaiseWorkOrderFinished(e.WorkOrder);
        }

        private void RaiseWorkOrderFinished(WorkOrder workOrder)
        {
            if (WorkOrderFinished != null)
            {
                Log.TraceEvent("Raising WorkOrderFinished.");
                WorkOrderFinished(this, new WorkOrderFinishedArgs(workOrder));
            }
        }

        public event EventHandler<WorkOrderFinishedArgs> WorkOrderFinished;

        /// <summary>
        /// Disposing each manager kills any child still running, busy or idle.
        /// </summary>
        private void ClearProcesses()
        {
            lock (_lock)
            {
                _availableProcessManagerQueue.Clear();
                foreach (var processManager in _processManagerList)
                {
                    processManager.Dispose();
                }

                _processManagerList.Clear();
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }

        ~ProcessQueue()
        {
            // Dispose(false) takes no action, so the processes are cleared only through Dispose()
            // or KillAllProcesses.
            Dispose(false);
        }

        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                ClearProcesses();
            }
        }
    }
}
