/*
 * Starts a Java helper process with its addresses and ports filled into a command-line template,
 * then follows it through its output and exit. The constructor attaches the exit, stdout and
 * stderr handlers before starting the process, so no early line is missed. A stdout line with the
 * startup marker sets IsReady and raises Ready. A stdout line containing "Error", or the process
 * exiting, leads to Dispose, which kills the process if it is still running, clears Process and
 * IsReady, and raises Disposed.
 */
namespace Calmeria.Service.DataCollection
{
    using System;
    using SupportLibrary.Logging;
    using System.Diagnostics;
    using System.IO;

    public class BCommHelperProcessManager : IDisposable
    {
        private const string ProcessInitialized = "aiting for connection on local port"; // with a capital W!!
        private const string Error = "Error";

        public BCommHelperProcessManager(string fileName, string workingDirectory, string bCommServerIp, int bCommServerPort, string bCommHelperIp, int bCommHelperPort, string javaPath, string commandline)
        {
            Log.TraceEntry(fileName, workingDirectory, bCommServerIp, bCommServerPort, bCommHelperPort, javaPath, commandline);

            var arguments = string.Format(commandline, bCommHelperIp, bCommHelperPort, bCommServerIp, bCommServerPort);
            Log.Debug("Launching Bcommhelper " + fileName + " in working dir " + workingDirectory + " with parameters: " + arguments);
            // The program run is the java executable in javaPath, and fileName only goes into the
            // log. Redirecting the streams needs UseShellExecute false, and Exited fires only with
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
            // Asynchronous reads can begin only after Start, and the handlers then get one call
            // per line.
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
            // Id is kept apart from Process so it stays readable after Dispose sets Process to
            // null.
            Id = process.Id;

            Log.TraceExit();
        }

        public Process Process { get; private set; }

        public int Id { get; }

        public bool IsDisposed { get; private set; }

        public bool IsReady { get; private set; }

        private static void ErrorDataReceived(object sender, DataReceivedEventArgs e)
        {
            if (e.Data != null)
            {
                Log.Warn("stderr: " + e.Data);
            }
        }

        private void OutPutDataReceived(object sender, DataReceivedEventArgs e)
        {
            // A null Data marks the end of the stream, not an empty line.
            if (e.Data != null)
            {
                if (Log.IsDebugEnabled)
                {
                    Log.Debug("stdout: " + e.Data);
                }

                // Matching is ordinal and case-sensitive. A line holding both the ready marker and
                // "Error" raises Ready first and then disposes.
                if (e.Data.Contains(ProcessInitialized))
                {
                    OnReady();
                }

                // BCommHelper process logs startup failures to stdout rather than via exit value, so we
                // have to watch stdout for "Error" and kill the process.
                if (e.Data.Contains(Error))
                {
                    Log.Error("Error received from BCommHelper. Helper could not be started: " + e.Data);
                    Dispose();
                }
            }
        }

        /// <summary>
        /// This also runs after a Kill, so a disposal that kills the process comes back here for a
        /// second Dispose call.
        /// </summary>
        private void ExitedEventReceived(object sender, EventArgs e)
        {
            Dispose();
        }

        public void Dispose()
        {
            // The flag limits Kill to the first call. The clearing and the Disposed event below
            // run on every call, including repeated ones.
            if (!IsDisposed)
            {
                IsDisposed = true;

                if (Process != null && !Process.HasExited)
                {
                    try
                    {
                        Process.Kill();
                    }
                    catch (Exception ex1)
                    {
                        Log.TraceCatch("Error caught while attempting to kill BCommHelper. Ignored.", ex1);
                    }
                }
            }

            Process = null;
            IsReady = false;

            if (Disposed != null)
            {
                var args = EventArgs.Empty;
                Disposed(this, args);
            }
        }

        public event EventHandler Disposed;

        public event EventHandler Ready;

        private void OnReady()
        {
            IsReady = true;

            if (Ready != null)
            {
                var args = EventArgs.Empty;
                Ready(this, args);
            }
        }

        private static readonly ITraceLog Log = LogHelper.GetTraceLogger(typeof(BCommHelperProcessManager));
    }
}
