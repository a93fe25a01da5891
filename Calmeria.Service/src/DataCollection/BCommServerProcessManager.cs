/*
 * Starts a Java server process from a command-line template and follows it through its output and
 * exit. Handlers are attached before Start so the first lines reach them. A stdout line with the
 * running marker sets IsReady, which is the only readiness signal here because this class has no
 * Ready event. When the process exits, or a caller disposes, the process is killed if it is still
 * running, Process and IsReady are cleared, and Disposed is raised.
 */
namespace Calmeria.Service.DataCollection
{
    using System;
    using SupportLibrary.Logging;
    using System.Diagnostics;
    using System.IO;

    public class BCommServerProcessManager : IDisposable
    {
        private const string ProcessInitialized = " is up and running";

        public BCommServerProcessManager(string fileName, string workingDirectory, string bCommServerIp, int bCommServerPort, string javaPath, string commandline)
        {
            _log.TraceEntry(fileName, workingDirectory, bCommServerIp, bCommServerPort, commandline);

            var arguments = string.Format(commandline, bCommServerIp, bCommServerPort);
            _log.Debug("Launching BcommServer with " + fileName + " in working dir " + workingDirectory + " with parameters: " + arguments);

            // Redirected streams need UseShellExecute false, and Exited fires only with
            // EnableRaisingEvents set.
            var process = new Process
                              {
                                  StartInfo =
                                      {
                                          FileName = Path.Combine(javaPath, "java"),
                                          WorkingDirectory = workingDirectory,
                                          RedirectStandardOutput = true,
                                          RedirectStandardInput = true,
                                          RedirectStandardError = true,
                                          UseShellExecute = false,
                                          CreateNoWindow = true,
                                          Arguments = arguments
                                      },
                                  EnableRaisingEvents = true
                              };

            process.Exited += ExitedEventReceived;
            process.OutputDataReceived += OutPutDataReceived;
            process.ErrorDataReceived += ErrorDataReceived;

            Process = process;
            process.Start();
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            Id = process.Id;

            _log.TraceExit();
            _log.Debug("BCommServer started. Process id = " + process.Id);
        }

        public Process Process { get; private set; }

        /// <summary>
        /// Id is captured at start so it stays readable after Dispose clears Process.
        /// </summary>
        public int Id { get; }

        public bool IsDisposed { get; private set; }

        public bool IsReady { get; private set; }

        private static void ErrorDataReceived(object sender, DataReceivedEventArgs e)
        {
            // Empty stderr lines are skipped along with the null end-of-stream marker.
            if (!string.IsNullOrEmpty(e.Data))
            {
                _log.Warn("stderr: " + e.Data);
            }
        }

        private void OutPutDataReceived(object sender, DataReceivedEventArgs e)
        {
            if (e.Data != null)
            {
                if (_log.IsDebugEnabled)
                {
                    _log.Debug("stdout: " + e.Data);
                }

                // Matching is ordinal and case-sensitive. Once set, IsReady stays true until the
                // process exits or Dispose runs.
                if (e.Data.Contains(ProcessInitialized))
                {
                    IsReady = true;
                }
            }
        }

        private void ExitedEventReceived(object sender, EventArgs e)
        {
            IsReady = false;
            Dispose();
        }

        public void Dispose()
        {
            // The flag limits Kill to the first call. The clearing and the Disposed event run on
            // every call, so the exit that Kill causes raises Disposed a second time.
            if (!IsDisposed)
            {
                IsDisposed = true;
                if (!Process.HasExited)
                {
                    Process.Kill();
                }
            }

            Process = null;
            IsReady = false;

            if (Disposed != null)
            {
                EventArgs e = new EventArgs();
                Disposed(this, e);
            }
        }

        private static readonly ITraceLog _log = LogHelper.GetTraceLogger(typeof(BCommServerProcessManager));

        public event EventHandler Disposed;
    }
}
