/*
 * Runs a command-and-reply client for the BCommHelper over TCP, and can first start and watch
 * local BCommServer and BCommHelper processes. Start brings up the server, or marks an external
 * one Running. StartHelperClient then launches the embedded helper if one is configured and opens
 * the socket, whose BeginRead callback keeps reading while the manager status is Running. Each
 * query or stream command builds an XML HelperCommand and passes it to ExecuteCommand, which
 * writes it and blocks until the read callback has assembled one complete XML document or 20
 * seconds pass; the reply is then parsed with ResponseParser. Manager, server and helper statuses
 * are tracked separately, and each raises its own change event only when its value changes.
 */
using Calmeria.Cargo.DataCollection;
using Calmeria.Cargo.Felles;
using SupportLibrary.Logging;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Security;
using System.Threading;
using Calmeria.Cargo.DataCollection.BCommHelperResponses;
using Calmeria.Cargo.DataCollection.BCommHelperResponses.ReadStream;
using System.Xml;
using System.Xml.Linq;

namespace Calmeria.Service.DataCollection
{
    public class BCommHelperClient: IDisposable, IBCommManager
    {
        /// <summary>
        /// Set by DoReadFromStream once a complete XML document has arrived. ExecuteCommand resets
        /// it before writing and waits on it, and as an auto-reset event it clears itself when that
        /// wait returns.
        /// </summary>
        private readonly AutoResetEvent _receiveWait = new AutoResetEvent(false);
        /// <summary>
        /// Holds the last complete reply, passed from the read callback to ExecuteCommand; it is
        /// cleared before each command is written.
        /// </summary>
        private string _receiveString = "";
        /// <summary>
        /// Collects decoded text across reads until it parses as a whole XML document, e.g.
        /// '&lt;HelperAnswer Sta' is held until a later read adds 'tus="ACK"/&gt;'.
        /// </summary>
        private string _tempreceiveString = "";

        private static readonly ITraceLog Log = LogHelper.GetTraceLogger(typeof (BCommHelperClient));
        private static readonly ITraceLog BcommHelperLog = LogHelper.GetTraceLogger("BCOMMHELPERLOG");

        /// <summary>
        /// Overall state, changed only through OnStatusChange. ExecuteCommand refuses to run unless
        /// it is Running, and the read loop queues its next read only while it is Running.
        /// </summary>
        public ServiceStatusEnum BCommManagerStatus { get; private set; }
        /// <summary>
        /// Set through SetBCommServerStatus so the change event fires; Start marks it Running
        /// directly when the server is not embedded.
        /// </summary>
        public ServiceStatusEnum BCommServerStatus = ServiceStatusEnum.Stopped;
        /// <summary>
        /// Usually set through SetBCommHelperStatus; StopBCommHelper assigns it directly, so no
        /// event is raised from there.
        /// </summary>
        public ServiceStatusEnum BCommHelperStatus = ServiceStatusEnum.Stopped;
        private TcpClient _client;
        private NetworkStream _networkStream;
        /// <summary>
        /// Receive buffer, sized from the socket's ReceiveBufferSize on each connect and reused by
        /// every BeginRead.
        /// </summary>
        private static byte[] _buffer;
        // Keeps the first byte of a character that a read splits until the next read.
        private readonly System.Text.Decoder _decoder = System.Text.Encoding.BigEndianUnicode.GetDecoder();
        private readonly string _clientName;

        private readonly object _bcommLastResponseDateTimeLock = new object();
        private DateTime? _bcommLastResponseDateTime;
        /// <summary>
        /// Time of the last sign of life from the helper. It is set when ExecuteCommand gets an ACK
        /// reply and when OnDataReceived raises DataReceived, and it is null until either happens.
        /// </summary>
        public DateTime? BcommLastResponseDateTime()
        {
            return BcommHeartbeat;
        }

        /// <summary>
        /// Guarded by a lock because the read callback thread and the command thread both write it.
        /// </summary>
        private DateTime? BcommHeartbeat
        {
            get
            {
                lock (_bcommLastResponseDateTimeLock)
                {
                    return _bcommLastResponseDateTime;
                }
            }
            set
            {
                lock (_bcommLastResponseDateTimeLock)
                {
                    _bcommLastResponseDateTime = value;
                }
            }
        }

        /// <summary>
        /// Compared against HelperAnswer.Status in the stream commands; the match is exact and
        /// case-sensitive.
        /// </summary>
        private const string Ack = "ACK";

        private const string Nak = "NAK";

        /// <summary>
        /// Marks the end of a command. ExecuteCommand appends it when it is missing and rejects it
        /// anywhere but the end.
        /// </summary>
        private const string CmdTerminator = "\r\n";

        private const string BCommHelperCommandName = "bcommhelper.bat";
        private const string BCommServerCommandName = "bcommserver.bat";
        /// <summary>
        /// Limits in milliseconds for the readiness polls. With WaitInterval at 250, the helper
        /// gets about 40 checks and the server about 80 before it is reported Stopped.
        /// </summary>
        private const int TimeToWaitForBCommHelperToStart = 10000;
        private const int TimeToWaitForBCommServerToStart = 20000;
        private const int WaitInterval = 250;
        /// <summary>
        /// Serializes ExecuteCommand so that only one command is outstanding and the single reply
        /// slot belongs to it.
        /// </summary>
        readonly object _executeLock = new object();

        /// <summary>
        /// Longest time in milliseconds ExecuteCommand waits for a reply before it gives up and
        /// returns null.
        /// </summary>
        private const int Waittime = 20000;

        private BCommServerProcessManager _bCommServerProcess;
        private BCommHelperProcessManager _bCommHelperProcess;
        /// <summary>
        /// The embedded flags decide whether this class launches and stops the processes itself or
        /// only connects to processes running elsewhere.
        /// </summary>
        private readonly bool _isBCommServerEmbedded;
        private readonly bool _isBCommHelperEmbedded;
        private readonly int _bCommHelperPort;
        private readonly string _bcommServerIp;
        private readonly string _bcommHelperIp;
        private readonly int _bcommServerPort;
        private readonly string _bcommHelperPath;
        private readonly string _bcommServerPath;
        private readonly string _javaPath;
        private readonly string _bcommHelperCommandline;
        private readonly string _bcommServerCommandline;

        public event StreamListUpdatedEventHandler StreamListUpdated;
        public event TerminalsInStreamUpdatedEventHandler TerminalsInStreamUpdated;
        public event BcommHelperResponseEventHandler DataReceived;
        public event BcommHelperResponseEventHandler DataSent;
        public event ServiceStatusChangeEventHandler BCommManagerStatusChanged;
        public event ServiceStatusChangeEventHandler BCommServerStatusChanged;
        public event ServiceStatusChangeEventHandler BCommHelperStatusChanged;


        /// <summary>
        /// Only stores the settings; no process is started and no connection is made until Start or
        /// StartHelperClient is called.
        /// </summary>
        public BCommHelperClient(string clientName, bool isBCommHelperEmbedded, string bCommHelperPath, int bCommHelperPort,
            string bCommHelperIp, bool isBCommServerEmbedded,
            string bCommServerPath, int bCommServerPort, string bCommServerIp,
            string javaPath, string bcommServerCommandline, string bcommHelperCommandline)
        {
            Log.TraceEntry(clientName, isBCommHelperEmbedded, bCommHelperPath, bCommHelperPort, bCommHelperIp,
                isBCommServerEmbedded, bCommServerPath, bCommServerPort, bCommServerIp, javaPath, bcommServerCommandline,
                bcommHelperCommandline);
            BCommManagerStatus = ServiceStatusEnum.Stopped;
            _bCommHelperPort = bCommHelperPort;
            _bcommHelperIp = bCommHelperIp;
            _bcommHelperPath = bCommHelperPath;
            _bcommServerPort = bCommServerPort;
            _bcommServerIp = bCommServerIp;
            _clientName = clientName;
            _bcommServerPath = bCommServerPath;
            _isBCommServerEmbedded = isBCommServerEmbedded;
            _isBCommHelperEmbedded = isBCommHelperEmbedded;
            _javaPath = javaPath;
            _bcommServerCommandline = bcommServerCommandline;
            _bcommHelperCommandline = bcommHelperCommandline;

            Log.TraceExit();
        }

        /// <summary>
        /// Connects to the helper, first launching an embedded helper when one is configured. An
        /// embedded server must already be ready, otherwise the method returns without changing any
        /// status. A SocketException from connecting marks the manager and helper Stopped; other
        /// exceptions reach the caller.
        /// </summary>
        public void StartHelperClient()
        {
            Log.TraceEntry();
            // A ready helper process means an earlier start succeeded, so only the status is
            // refreshed and no second connection is opened.
            if (_bCommHelperProcess != null && _bCommHelperProcess.IsReady)
            {
                Log.Warn(
                    "Calling StartHelperClient while BCommHelper is still running. Will only update status and exit.");
                SetBCommHelperStatus(ServiceStatusEnum.Running);
                Log.TraceExit();
                return;
            }
            try
            {
                // With an external server nothing is checked here; the connection attempt itself
                // shows whether the helper is reachable.
                if (_isBCommServerEmbedded)
                {
                    if (_bCommServerProcess == null || !_bCommServerProcess.IsReady)
                    {
                        Log.Warn(
                            "StartHelperClient() called while an embedded BCommServer is not started or not yet ready. Can't start BCommHelper yet.");
                        Log.TraceExit();
                        return;
                    }
                }
                
                // StartBCommHelper reports failure only through BCommHelperStatus, which is why
                // that status is checked right after the call.
                if (_isBCommHelperEmbedded)
                {
                    StartBCommHelper();
                    if (BCommHelperStatus != ServiceStatusEnum.Running)
                    {
                        Log.Error("BCommHelper did not start. Cannot start BCommHelperClient.");
                        return;
                    }
                }

                
                // Opens the socket and starts the read loop; the helper status is set Running only
                // after this succeeds.
                ConnectToBCommHelper();

                SetBCommHelperStatus(ServiceStatusEnum.Running);
            }
            catch (SocketException ex)
            {
                Log.Error(string.Format("Unable to connect to BCommHelper. Address = {0}, Port = {1}",
                    _bcommServerIp, _bCommHelperPort), ex);
                OnStatusChange(ServiceStatusEnum.Stopped);
                SetBCommHelperStatus(ServiceStatusEnum.Stopped);
            }
            Log.TraceExit();
        }

        /// <summary>
        /// The TcpClient constructor connects synchronously and throws SocketException when nothing
        /// listens at the address. The first BeginRead starts the callback chain that
        /// DoReadFromStream keeps going, and it must be queued before any command is written so
        /// that replies are collected.
        /// </summary>
        private void ConnectToBCommHelper()
        {
            _client = new TcpClient(_bcommHelperIp, _bCommHelperPort);
            _buffer = new byte[_client.ReceiveBufferSize];
            _networkStream = _client.GetStream();
            _networkStream.BeginRead(_buffer, 0, _buffer.Length, DoReadFromStream, _networkStream);
        }

        /// <summary>
        /// Marks the helper Stopped before tearing down the socket. Errors while disposing,
        /// including those from a client that never connected, are only logged. After that it stops
        /// an embedded helper process and sets the manager Stopped.
        /// </summary>
        public void StopHelperClient()
        {
            Log.TraceEntry();
            SetBCommHelperStatus(ServiceStatusEnum.Stopped);
            try
            {
                _networkStream.Dispose();
                _client.Close();
            }
            catch (Exception ex)
            {
                Log.TraceCatch("Caught exception while attempting to stop BCommHelperClient.", ex);
            }
            // Only an embedded helper process is stopped; an external one keeps running.
            if (_isBCommHelperEmbedded)
            {
                StopBCommHelper();
            }

            OnStatusChange(ServiceStatusEnum.Stopped);
            Log.TraceExit();
        }

        /// <summary>
        /// Creates a new server process manager when none is alive, then polls IsReady every 250 ms
        /// for up to 20 seconds. An existing ready process is only reported Running again, and an
        /// existing process that is not yet ready leaves everything unchanged.
        /// </summary>
        public void StartBCommServer()
        {
            Log.TraceEntry();
            Log.Debug("Attempting to start BCommServer process");
            if (_bCommServerProcess == null || _bCommServerProcess.IsDisposed)
            {
                var bcommServerPath = Path.Combine(_bcommServerPath, BCommServerCommandName);
                _bCommServerProcess = new BCommServerProcessManager(bcommServerPath, _bcommHelperPath,_bcommServerIp, _bcommServerPort, _javaPath, _bcommServerCommandline);
                Log.Debug("BCommServer process started. Waiting for BCommServer startup to complete and BCommServer to be ready.");

                var startTime = DateTime.Now;
                // For example, a server that becomes ready after 3.1 s is noticed at the first
                // check after that, about 3.25 s. A server that never becomes ready ends the loop
                // after about 20 s and takes the else branch.
                while (!_bCommServerProcess.IsReady && (DateTime.Now-startTime).TotalMilliseconds < TimeToWaitForBCommServerToStart)
                {
                    Thread.Sleep(WaitInterval);
                }

                if (_bCommServerProcess.IsReady)
                {
                    SetBCommServerStatus(ServiceStatusEnum.Running);
                    Log.Info("BCommServer started and ready.");
                    // Subscribing once the server is ready means a process that ends later resets
                    // the server status and stops the helper client through
                    // _bCommServerProcess_Disposed.
                    _bCommServerProcess.Disposed += _bCommServerProcess_Disposed;
                    // A helper that is still running is stopped whenever the server becomes ready
                    // here.
                    if (BCommHelperStatus == ServiceStatusEnum.Running)
                    {
                        Log.Debug("BCommServer started while BCommHelper was running. stopping bcommhelper");
                        StopBCommHelper();
                    }
                    
                }
                else
                {
                    Log.Warn("BCommServer did not become ready in " + (DateTime.Now-startTime).TotalMilliseconds +
                             "ms. This could mean that it is just slow - " +
                             "or it could mean that the port " + _bcommServerPort +
                             " is already taken. Or that the specified IP " + _bcommServerIp +
                             " is incorrect or has changed. Turn on debug logging for more details."
                        );
                    SetBCommServerStatus(ServiceStatusEnum.Stopped);
                }

            }
            else if (_bCommServerProcess.IsReady)
            {
                SetBCommServerStatus(ServiceStatusEnum.Running);
                Log.Info("BCommServer is ready.");
                _bCommServerProcess.Disposed += _bCommServerProcess_Disposed;
                if (BCommHelperStatus == ServiceStatusEnum.Running)
                {
                    Log.Debug("BCommServer started while BCommHelper was running. stopping bcommhelper");
                    StopBCommHelper();
                }
            }
            Log.TraceExit();
        }

        /// <summary>
        /// Runs when the server process manager is disposed. It clears the field so the next
        /// StartBCommServer creates a new manager, and it stops a running helper client along with
        /// it.
        /// </summary>
        void _bCommServerProcess_Disposed(object sender, EventArgs e)
        {
            Log.Info("BCommServer process ended.");
            _bCommServerProcess = null;
            SetBCommServerStatus(ServiceStatusEnum.Stopped);
            if (BCommHelperStatus == ServiceStatusEnum.Running)
            {
                StopHelperClient();
            }
        }
        /// <summary>
        /// Clears the helper process field so the next StartBCommHelper creates a new manager, and
        /// reports the helper Stopped.
        /// </summary>
        void _bCommHelperProcess_Disposed(object sender, EventArgs e)
        {
            Log.Info("BCommHelper process ended.");
            _bCommHelperProcess = null;
            SetBCommHelperStatus(ServiceStatusEnum.Stopped);
        }

        /// <summary>
        /// Marks the server Stopped before disposing the process manager, then drops the reference;
        /// it does nothing when no live process exists.
        /// </summary>
        public void StopBCommServer()
        {
            Log.TraceEntry();
            if (_bCommServerProcess != null && !_bCommServerProcess.IsDisposed)
            {
                SetBCommServerStatus(ServiceStatusEnum.Stopped);
                _bCommServerProcess.Dispose();
                _bCommServerProcess = null;
            }

            Log.TraceExit();
        }

        /// <summary>
        /// Follows the same pattern as StartBCommServer with a 10 second limit. Here the Disposed
        /// handler is attached right after creation, so the helper can report Stopped even if its
        /// process ends while it is still starting.
        /// </summary>
        private void StartBCommHelper()
        {
            Log.TraceEntry();
            if (_bCommHelperProcess == null || _bCommHelperProcess.IsDisposed)
            {
                var bcommHelperPath = Path.Combine(_bcommHelperPath, BCommHelperCommandName);
                _bCommHelperProcess = new BCommHelperProcessManager(bcommHelperPath, _bcommHelperPath, _bcommServerIp, _bcommServerPort, _bcommHelperIp, _bCommHelperPort, _javaPath, _bcommHelperCommandline);
                _bCommHelperProcess.Disposed += _bCommHelperProcess_Disposed;
                var startTime = DateTime.Now;
                while (!_bCommHelperProcess.IsReady && (DateTime.Now-startTime).TotalMilliseconds < TimeToWaitForBCommHelperToStart)
                {
                    Thread.Sleep(WaitInterval);
                }

                if (_bCommHelperProcess.IsReady)
                {
                    SetBCommHelperStatus(ServiceStatusEnum.Running);
                    Log.Info("BCommHelper started and ready.");
                }
                else
                {
                    Log.Warn("BCommHelper did not become ready in " + (DateTime.Now - startTime).TotalMilliseconds +
                             "ms. This could mean that it is just slow - " +
                             "or it could mean that the port " + _bCommHelperPort +
                             " is already taken. Turn on debug logging for more details.");
                    SetBCommHelperStatus(ServiceStatusEnum.Stopped);
                }
            }
            else if (_bCommHelperProcess.IsReady)
            {
                SetBCommHelperStatus(ServiceStatusEnum.Running);
                Log.Info("BCommHelper started and ready.");
            }

            Log.TraceExit();
        }

        /// <summary>
        /// Disposes only a live helper process and does not clear _bCommHelperProcess itself.
        /// </summary>
        private void StopBCommHelper()
        {
            if (_bCommHelperProcess != null && !_bCommHelperProcess.IsDisposed)
            {
                BCommHelperStatus = ServiceStatusEnum.Stopped;
                _bCommHelperProcess.Dispose();
            }
        }

        /// <summary>
        /// Sets the manager to Starting, brings up the server or assumes an external one is
        /// Running, and then connects the helper client. The manager is set Running once
        /// StartHelperClient returns, and the helper's own outcome shows in BCommHelperStatus.
        /// Commands can be sent only after this, because ExecuteCommand requires Running.
        /// </summary>
        public void Start()
        {
            OnStatusChange(ServiceStatusEnum.Starting);
            if (_isBCommServerEmbedded)
            {
                StartBCommServer();
            }
            else
            {
                SetBCommServerStatus(ServiceStatusEnum.Running);
            }
            StartHelperClient();
            OnStatusChange(ServiceStatusEnum.Running);
        }

        /// <summary>
        /// Closes the helper connection before the server process is stopped.
        /// </summary>
        public void Stop()
        {
            StopHelperClient();
            StopBCommServer();
        }

        /// <summary>
        /// Escapes XML special characters in values placed inside attribute strings, e.g. a stream
        /// name A&amp;B becomes A&amp;amp;B, so the command stays well-formed.
        /// </summary>
        private static string EscapeXml(string value)
        {
            return SecurityElement.Escape(value);
        }

        /// <summary>
        /// Sends one command and returns the raw XML reply, or null when reconnecting fails or no
        /// complete reply arrives within Waittime. It throws InvalidOperationException when the
        /// manager is not Running and ArgumentException when a terminator is misplaced. The command
        /// must be at least four characters long for the terminator check.
        /// </summary>
        private string ExecuteCommand(string command)
        {
            Log.TraceEntry(command);
            string resultString = null;
            lock (_executeLock)
            {
                //Check if the connection to the B-COMM helper needs to be re-established.

                if (_networkStream == null)
                {
                    Log.Info("No network stream available. Attempting to reconnect.");
                    try
                    {
                        this.ConnectToBCommHelper();
                    }
                    catch (Exception ex)
                    {
                        SetBCommHelperStatus(ServiceStatusEnum.Stopped);
                        Log.Warn(string.Format("Failed to connect to B-COMM helper. Unable to send command {0}: {1}",
                            command, ex));
                        Log.TraceExit(resultString);
                        return null;
                    }
                    Log.Info("Connection to B-COMM Helper successful!");
                }

                if (BCommManagerStatus != ServiceStatusEnum.Running)
                {
                    throw new InvalidOperationException(
                        "Can not call ExecuteCommand while BCommHelperClient is not running!");
                }

                // A trailing \r\n must sit in the last four characters. For example,
                // '<HelperCommand ... />\r\n' gives an ending of '/>\r\n', so nothing is appended,
                // while 'abc def' gets \r\n added.
                var ending = command.Substring(command.Length - 4, 4);
                // A terminator before the last four characters would split the command, since the
                // terminator marks its end, so such a command is rejected.
                if (command.Substring(0, command.Length - 4).Contains(CmdTerminator))
                {
                    throw new ArgumentException(
                        "A command can only have a double newline at the very end, as it signifies the end of the command. Command: '" +
                        command + "'");
                }
                if (!ending.Contains(CmdTerminator))
                {
                    // Reached when a terminator straddles the boundary, e.g. \r as the fifth-last
                    // character and \n as the fourth-last. Neither substring holds it whole, but
                    // the full command does.
                    if (command.Contains(CmdTerminator))
                    {
                        throw new ArgumentException(
                            "one character included after double newline. No characters allowed at that point. Command: '" +
                            command + "'");
                    }
                    command += CmdTerminator;
                }
                OnDataSent(command);
                var writeBuffer = BCommHelper.ConvertStringToBigendianUnicode(command);
                // The reply slot and the event are cleared before writing, so a document that
                // arrived earlier cannot be taken as this command's reply.
                lock (_receiveString)
                {
                    _receiveString = "";
                    _receiveWait.Reset();
                }
                BcommHelperLog.Debug("out: " + command);
                Log.Debug("out " + command);
                // Write and Flush run under _executeLock, so the next caller cannot send until
                // this reply is taken or the wait times out.
                _networkStream.Write(writeBuffer, 0, writeBuffer.Length);
                _networkStream.Flush();
                // Blocks this thread only. The BeginRead callback runs on a thread-pool thread and
                // sets _receiveWait from there.
                if (_receiveWait.WaitOne(Waittime, false))
                {
                    //receiveString now contains a whole XML document in string form.
                    resultString = _receiveString;
                    BcommHelperLog.Debug("in: " + resultString);
                    Log.Debug("in:  " + resultString);
                }
                else
                {
                    Log.Warn("BCommhelper did not respond within " + Waittime + "ms.");
                }
            }
            // Any reply containing Status="ACK" refreshes the heartbeat; a NAK or a timeout leaves
            // it unchanged.
            if (!string.IsNullOrEmpty(resultString) && resultString.Contains("Status=\"ACK\""))
            {
                BcommHeartbeat = DateTime.Now;
            }
            Log.TraceExit(resultString);
            return resultString;
        }

        /// <summary>
        /// Builds the terminal list for one stream from a single ReadStream reply. TERMINAL
        /// sections give terminals directly, while each NETWORKADAPTER section covering exactly one
        /// device costs an extra ReadTerminal round trip. Entries are keyed by address, the first
        /// one found wins, and a missing reply yields an empty dictionary.
        /// </summary>
        private Dictionary<string, TerminalCargo> GetTerminalsInStream(int streamno, string streamName)
        {
            Log.Debug(string.Format("Trying to find terminals in stream {0} - {1}", streamno, streamName));
            var terminals = new Dictionary<string, TerminalCargo>();

            var streamInfo = ReadStream(streamName);
            if (streamInfo == null) return terminals;
            // Only the first stream in the reply is read, so the reply must contain at least one
            // stream element.
            var sections = streamInfo.Stream[0].Section;
            foreach (var section in sections)
            {
                // The TERMINAL test comes first, so a section name that contains both words is
                // treated as a terminal.
                if (section.SectionName.Contains("TERMINAL"))
                {
                    if (section.GID == null)
                    {
                        Log.Warn("Ignoring terminal section " + section.SectionName + " after ReadStream on " +
                                 streamName +
                                 " since there is no terminal data. Terminal not added to list of terminals. This was reported as a bug in BCOMM 5.2.1");
                        continue;
                    }
                    // GID and DID must be numeric and fit in Int16; otherwise Int16.Parse throws
                    // and the whole lookup fails.
                    short gid = Int16.Parse(section.GID);
                    short did = Int16.Parse(section.DID);

                    string address = TerminalCargo.GetAddress(gid, did);
                    Log.Debug(string.Format("Found a TERMINAL section for terminal {0} ({1} {2})", address, gid, did));
                    if (terminals.ContainsKey(address))
                    {
                        Log.Debug("That terminal is already in the list. Ignoring.");
                        continue;
                    }

                    bool active;
                    OperatingModeEnum operatingMode;
                    // Only an exact 'Online' makes a terminal active. 'Offline' and any other
                    // value are inactive, and other values get Unknown mode.
                    switch (section.OperatingMode)
                    {
                        case "Online":
                            active = true;
                            operatingMode = OperatingModeEnum.Online;
                            break;
                        case "Offline":
                            active = false; operatingMode = OperatingModeEnum.Offline; break;
                        default:
                            active = false; operatingMode = OperatingModeEnum.Unknown; break;
                    }

                    var terminalLocal = new TerminalCargo(address)
                    {
                        Position = section.Description,
                        Type = section.Type,
                        StreamNumber = streamno,
                        Active =
                            active,
                        OperatingMode
                            = operatingMode,
                        OfflineForRepairs = IsOfflineForRepairs(section)
                    };
                    terminals.Add(terminalLocal.Address, terminalLocal);
                }
                else if (section.SectionName.Contains("NETWORKADAPTER"))
                {
                    // A range such as DIDfrom 03 to DIDto 07 spans several devices and is skipped;
                    // only single-device adapters are queried. The comparison is a plain string
                    // compare.
                    if (section.DIDfrom == null || section.DIDfrom != section.DIDto) continue;
                    Log.Debug("Found a NETWORKADAPTER section for terminal (" + section.GID + " " + section.DIDfrom + "). Attempting to read terminal info.");
                    // GID and DIDfrom are parsed to Int16 and passed to ReadTerminal, which pads
                    // them back into a four-digit address.
                    var terminalInfo = ReadTerminal(streamName, Int16.Parse(section.GID), Int16.Parse(section.DIDfrom));
                    if (terminalInfo?.Terminal == null || terminalInfo.Terminal[0].GID == null)
                    {
                        Log.Debug("Terminalinfo for the terminal was null (or the GID was null). Possibly a network adapter with no terminals, or terminal not logged on to yet. ignoring.");
                        continue;
                    }
                    short gid = Int16.Parse(terminalInfo.Terminal[0].GID);
                    short did = Int16.Parse(terminalInfo.Terminal[0].DID);

                    string address = TerminalCargo.GetAddress(gid, did);
                    Log.Debug(string.Format("Found info on the terminal {0} ({1} {2})", address, gid, did));
                    if (terminals.ContainsKey(address))
                    {
                        Log.Debug("That terminal is already in the list. Ignoring.");
                        continue;
                    }


                    bool active;
                    OperatingModeEnum operatingMode;
                    switch (terminalInfo.Terminal[0].OperatingMode)
                    {
                        case "Online": active = true; operatingMode = OperatingModeEnum.Online; break;
                        case "Offline": active = false; operatingMode = OperatingModeEnum.Offline; break;
                        default: active = false; operatingMode = OperatingModeEnum.Unknown; break;
                    }

                    // The mode comes from the ReadTerminal reply, but OfflineForRepairs is taken
                    // from the adapter section.
                    var terminal = new TerminalCargo(address)
                    {
                        Position = terminalInfo.Terminal[0].Description,
                        Type = terminalInfo.Terminal[0].Type,
                        StreamNumber = streamno,
                        Active = active,
                        OperatingMode = operatingMode,
                        OfflineForRepairs = IsOfflineForRepairs(section)
                    };
                    if (!terminals.ContainsKey(address))
                    {
                        terminals.Add(terminal.Address, terminal);
                    }

                }
            }
            return terminals;
        }

        /// <summary>
        /// True only for exactly 'Y', case-sensitive; a null TemporarilyDisabled throws
        /// NullReferenceException.
        /// </summary>
        private bool IsOfflineForRepairs(HelperAnswerStreamSection section)
        {
            return section.TemporarilyDisabled.Equals("Y");
        }

        /// <summary>
        /// Returns the parsed stream layout, or null on a timeout, a failed reconnect or an
        /// InvalidOperationException from parsing, which is logged with the raw reply.
        /// </summary>
        private HelperAnswer ReadStream(string streamName)
        {
            HelperAnswer response = null;
            var readStreamCommand = String.Format("<HelperCommand Command=\"ReadStream\" Client=\"{0}\" Stream=\"{1}\" />" +
                                 Environment.NewLine, EscapeXml(_clientName), EscapeXml(streamName));
            var responsestring = ExecuteCommand(readStreamCommand);
            if (responsestring != null)
            {
                try
                {
                    response = (HelperAnswer) ResponseParser.Parse(responsestring, (typeof (HelperAnswer)));
                }
                catch (InvalidOperationException ex)
                {
                    Log.TraceCatch(ex);
                    Log.Warn("Error parsing the resultstring: " + responsestring);
                }
            }
            return response;
        }


        /// <summary>
        /// Lists the streams the helper reports for this client name, returning null on failure in
        /// the same way as ReadStream.
        /// </summary>
        private Calmeria.Cargo.DataCollection.BCommHelperResponses.ReadStreams.HelperAnswer ReadStreams()
        {
            Calmeria.Cargo.DataCollection.BCommHelperResponses.ReadStreams.HelperAnswer response = null;
            var readStreamsCommand = String.Format("<HelperCommand Command=\"ReadStreams\" Client=\"{0}\" />" +
                                 Environment.NewLine, EscapeXml(_clientName));
            var responsestring = ExecuteCommand(readStreamsCommand);
            if (responsestring == null) return null;
            try
            {
                response =
                    (Calmeria.Cargo.DataCollection.BCommHelperResponses.ReadStreams.HelperAnswer)
                    ResponseParser.Parse(responsestring,
                        (typeof (Calmeria.Cargo.DataCollection.BCommHelperResponses.ReadStreams.HelperAnswer)));
            }
            catch (InvalidOperationException ex)
            {
                Log.TraceCatch(ex);
                Log.Warn("Error parsing the resultstring: " + responsestring);
            }
            return response;
        }

        /// <summary>
        /// Asks the helper about one stream's status; IsStreamRunning reads ACK as running and NAK
        /// as not running.
        /// </summary>
        private Calmeria.Cargo.DataCollection.BCommHelperResponses.ReadStreamStatus.HelperAnswer ReadStreamStatus(string streamName)
        {
            Calmeria.Cargo.DataCollection.BCommHelperResponses.ReadStreamStatus.HelperAnswer response = null;
            var readStreamStatusCommand = String.Format("<HelperCommand Command=\"ReadStreamStatus\" Client=\"{0}\" Stream=\"{1}\" />" +
                                 Environment.NewLine, EscapeXml(_clientName),
                EscapeXml(streamName));
            var responsestring = ExecuteCommand(readStreamStatusCommand);
            if (responsestring == null) return null;
            try
            {
                response =
                    (Calmeria.Cargo.DataCollection.BCommHelperResponses.ReadStreamStatus.HelperAnswer)
                    ResponseParser.Parse(responsestring,
                        (typeof (Calmeria.Cargo.DataCollection.BCommHelperResponses.ReadStreamStatus.HelperAnswer)));
            }
            catch (InvalidOperationException ex)
            {
                Log.TraceCatch(ex);
                Log.Warn("Error parsing the resultstring: " + responsestring);
            }
            return response;
        }

        private Calmeria.Cargo.DataCollection.BCommHelperResponses.ReadTerminal.HelperAnswer ReadTerminal(string streamName, short gid, short did)
        {
            Calmeria.Cargo.DataCollection.BCommHelperResponses.ReadTerminal.HelperAnswer response = null;
            var readTerminalFormat = "<HelperCommand Command=\"ReadTerminal\" Client=\"{0}\" Stream=\"{1}\" TerminalAddress=\"{2}\" />" +
                                     Environment.NewLine;
            // Each part is zero-padded to two digits, e.g. gid 3 and did 12 give '0312'. PadLeft
            // never truncates, so gid 123 with did 12 gives '12312'.
            var terminaladdress = gid.ToString().PadLeft(2, '0') + did.ToString().PadLeft(2, '0');
            var readTerminalCommand = string.Format(readTerminalFormat, EscapeXml(_clientName), EscapeXml(streamName),
                terminaladdress);
            var responsestring = ExecuteCommand(readTerminalCommand);
            if (responsestring == null) return null;

            try
            {
                response =
                    (Calmeria.Cargo.DataCollection.BCommHelperResponses.ReadTerminal.HelperAnswer)
                    ResponseParser.Parse(responsestring,
                        (typeof(Calmeria.Cargo.DataCollection.BCommHelperResponses.ReadTerminal.HelperAnswer)));
            }
            catch (InvalidOperationException ex)
            {
                Log.TraceCatch(ex);
                Log.Warn("Error parsing the resultstring: " + responsestring);
            }
            return response;
        }

        /// <summary>
        /// Sends the command and only logs the outcome: a NAK is logged, any other status is
        /// ignored, and the caller gets no result.
        /// </summary>
        public void StartStream(string streamName)
        {
            var startStreamFormat = "<HelperCommand Command=\"StartStream\" Client=\"{0}\" Stream=\"{1}\" />" +
                                     Environment.NewLine;
            var startStreamCommand = string.Format(startStreamFormat, EscapeXml(_clientName), EscapeXml(streamName));
            var responsestring = ExecuteCommand(startStreamCommand);
            try
            {
                if (responsestring != null)
                {
                    var responseStatus = ((Calmeria.Cargo.DataCollection.BCommHelperResponses.AckNakResponse.HelperAnswer)
                                          ResponseParser.Parse(responsestring,
                                              (typeof(Calmeria.Cargo.DataCollection.BCommHelperResponses.AckNakResponse.HelperAnswer)))).Status;
                    switch (responseStatus)
                    {
                        case Ack:
                            //Started ok
                            break;
                        case Nak:
                            Log.Warn("Nack response trying to start stream " + streamName);
                            break;
                    }
                }
            }
            catch (InvalidOperationException ex)
            {
                Log.TraceCatch(ex);
                Log.Warn("Error parsing the resultstring: " + responsestring);
            }
        }

        /// <summary>
        /// Starts all streams at once through Stream="*". It returns true only on an ACK, and false
        /// on a NAK, a timeout or a parse failure.
        /// </summary>
        public bool StartAllStreams()
        {
            var retVal = false;
            var startStreamFormat = "<HelperCommand Command=\"StartStream\" Client=\"{0}\" Stream=\"*\" />" +
                                    Environment.NewLine;
            var startStreamCommand = string.Format(startStreamFormat, EscapeXml(_clientName));
            var responsestring = ExecuteCommand(startStreamCommand);
            try
            {
                if (responsestring != null)
                {
                    var responseStatus = ((Calmeria.Cargo.DataCollection.BCommHelperResponses.AckNakResponse.HelperAnswer) 
                                          ResponseParser.Parse(responsestring,
                        (typeof(Calmeria.Cargo.DataCollection.BCommHelperResponses.AckNakResponse.HelperAnswer)))).Status;
                    switch (responseStatus)
                    {
                        case Ack:
                            //Started OK
                            retVal = true;
                            break;
                        case Nak:
                            //Nacked response to the start command.. ignore.
                            break;
                    }
                }
            }
            catch (InvalidOperationException ex)
            {
                Log.TraceCatch(ex);
                Log.Warn("Error parsing the resultstring: " + responsestring);
            }
            return retVal;
        }

        public void StopStream(string streamName)
        {
            //The fleetmap this BCommClient is connected to may contain unknown streams, which will crash bcommhelper.
            //To make sure this will not happen, we check if the stream is a 3 card or longer.
            if (streamName.Length < 3)
            {
                return;
            }

            // Sends StopStream for one stream; a NAK is logged and other statuses are ignored.
            var startStreamFormat = "<HelperCommand Command=\"StopStream\" Client=\"{0}\" Stream=\"{1}\" />" +
                                    Environment.NewLine;
            var stopStreamCommand = string.Format(startStreamFormat, EscapeXml(_clientName), EscapeXml(streamName));
            var responsestring = ExecuteCommand(stopStreamCommand);
            try
            {
                if (responsestring != null)
                {
                    var responseStatus = ((Calmeria.Cargo.DataCollection.BCommHelperResponses.AckNakResponse.HelperAnswer) 
                                          ResponseParser.Parse(responsestring,
                        (typeof(Calmeria.Cargo.DataCollection.BCommHelperResponses.AckNakResponse.HelperAnswer)))).Status;
                    switch (responseStatus)
                    {
                        case Ack:
                            //Stopped ok
                            break;
                        case Nak:
                            Log.Warn("StopStream command for stream " + streamName + " was NACKed.");
                            break;
                    }
                }
            }
            catch (InvalidOperationException ex)
            {
                Log.TraceCatch(ex);
                Log.Warn("Error parsing the resultstring: " + responsestring);
            }
        }

        /// <summary>
        /// Stops all streams through Stream="*" and returns true only on an ACK. Here the
        /// terminator is written literally instead of using Environment.NewLine.
        /// </summary>
        public bool StopAllStreams()
        {
            bool retVal = false;
            string stopStreamCommand = string.Format("<HelperCommand Command=\"StopStream\" Client=\"{0}\" Stream=\"*\" />\r\n", EscapeXml(_clientName));
            string responsestring = ExecuteCommand(stopStreamCommand);
            try
            {
                if (responsestring != null)
                {
                    string status = ((Calmeria.Cargo.DataCollection.BCommHelperResponses.AckNakResponse.HelperAnswer) ResponseParser.Parse(responsestring,
                        (typeof(Calmeria.Cargo.DataCollection.BCommHelperResponses.AckNakResponse.HelperAnswer)))).Status;
                    switch (status)
                    {
                        case Ack:
                            //StoppedOk    
                            retVal = true;
                            break;
                        case Nak:
                            //Nacked response to the stop command. Ignore
                            break;
                    }
                }
            }
            catch (InvalidOperationException ex)
            {
                Log.TraceCatch(ex);
                Log.Warn("Error parsing the resultstring: " + responsestring);
            }
            return retVal;
        }

        /// <summary>
        /// Turns a ReadStreamStatus reply into a bool. ACK means running, while NAK, an unknown
        /// status or no reply all count as not running, the last two with a warning.
        /// </summary>
        public bool IsStreamRunning(string streamName)
        {
            //The fleetmap this BCommClient is connected to may contain unknown streams, which will crash bcommhelper, 
            //if we try to read then stream status.. :P
            //To make sure this will not happen, we check if the stream is a 3 card or longer.
            if (streamName.Length < 3)
            {
                return false;
            }

            var response = ReadStreamStatus(streamName);
            if (response == null)
            {
                Log.Warn("ReadStreamStatus for stream " + streamName + " returned a null response.");
                return false;
            }
            switch (response.Status)
            {
                case Ack:
                    return true;
                case Nak:
                    return false;
                default:
                    Log.Warn("Unknown status returned by ReadStreamStatus: " + response.Status);
                    return false;
            }
        }

        /// <summary>
        /// Read-loop callback. It decodes each chunk and appends it to _tempreceiveString, hands a
        /// complete document to ExecuteCommand, raises DataReceived and queues the next read. A
        /// zero-byte read means the helper closed the socket, so the stream is closed and the
        /// manager marked Stopped.
        /// </summary>
        private void DoReadFromStream(IAsyncResult ar)
        {
            int readCount = 0;
            try
            {
                // When EndRead throws, readCount stays 0. After the catch, the else branch closes
                // the stream and reports Stopped a second time, which OnStatusChange ignores.
                readCount = _networkStream.EndRead(ar);
            }
            catch (System.IO.IOException)
            {
                OnStatusChange(ServiceStatusEnum.Stopped);
                _networkStream.Close();
            }
            catch (ObjectDisposedException)
            {
                OnStatusChange(ServiceStatusEnum.Stopped);
                _networkStream.Close();
            }
            if (readCount != 0)
            {
                var chars = new char[readCount];
                // The shared decoder keeps a trailing odd byte for the next read, so a character
                // split across two reads decodes whole. readCount chars is always enough room,
                // since each character takes two bytes.
                var stringRead = new string(chars, 0, _decoder.GetChars(_buffer, 0, readCount, chars, 0));
                _tempreceiveString += stringRead;
                // The only end-of-reply test is a successful XML parse of everything collected so
                // far, which is repeated on every read.
                if (IsCompleteXmlDocument(_tempreceiveString))
                {
                    lock (_receiveString)
                    {
                        _receiveString = _tempreceiveString;
                        _tempreceiveString = "";
                        stringRead = _receiveString;
                        _receiveWait.Set();
                    }
                }
                // DataReceived gets the raw chunk while a reply is incomplete, and the whole
                // document on the read that completes it.
                OnDataReceived(stringRead);
                try
                {
                    // The loop continues only while the manager is Running. In any other status no
                    // further read is queued and later replies are not collected.
                    if (BCommManagerStatus == ServiceStatusEnum.Running)
                    {
                        _networkStream.BeginRead(_buffer, 0, _buffer.Length, DoReadFromStream, _networkStream);
                    }
                }
                catch (System.IO.IOException)
                {
                    OnStatusChange(ServiceStatusEnum.Stopped);
                    _networkStream.Close();
                }
                catch (ObjectDisposedException)
                {
                    OnStatusChange(ServiceStatusEnum.Stopped);
                    _networkStream.Close();
                }

            }
            else
            {
                _networkStream.Close();
                OnStatusChange(ServiceStatusEnum.Stopped);
            }

        }

        /// <summary>
        /// Returns true when the text parses as one XML document; any XmlException, such as one
        /// from a truncated element, means more data is needed.
        /// </summary>
        private bool IsCompleteXmlDocument(string xmlstring)
        {
            try
            {
                XDocument.Parse(xmlstring);
            }
            catch (XmlException)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Raises BCommManagerStatusChanged only on a real change, so repeated Stopped calls from
        /// the read callback fire it once.
        /// </summary>
        protected void OnStatusChange(ServiceStatusEnum newStatus)
        {
            if (BCommManagerStatus != newStatus)
            {
                Log.Info(string.Format("BCommManager status changed from {0} to {1}.", BCommManagerStatus, newStatus));
                BCommManagerStatus = newStatus;
                if (BCommManagerStatusChanged != null)
                {
                    var e = new
                        ServiceStatusChangedEventArgs(newStatus);
                    BCommManagerStatusChanged(this, e);
                }
            }
        }

        /// <summary>
        /// The heartbeat is refreshed here only when DataReceived has subscribers.
        /// </summary>
        protected void OnDataReceived(string data)
        {
            if (DataReceived != null)
            {
                var e = new BcommHelperResponseEventArgs(null, data);
                BcommHeartbeat = DateTime.Now;
                DataReceived(this, e);
            }
        }

        protected void OnDataSent(string data)
        {
            if (DataSent != null)
            {
                var e = new BcommHelperResponseEventArgs(null, data);
                if (DataSent != null) DataSent(this, e);
            }
        }

        /// <summary>
        /// Fires BCommHelperStatusChanged only when the value changes; SetBCommServerStatus below
        /// follows the same rule for the server.
        /// </summary>
        private void SetBCommHelperStatus(ServiceStatusEnum newStatus)
        {
            if (BCommHelperStatus != newStatus)
            {
                BCommHelperStatus = newStatus;
                OnBCommHelperStatusChange(newStatus);
            }
        }

        private void SetBCommServerStatus(ServiceStatusEnum newStatus)
        {
            if (BCommServerStatus != newStatus)
            {
                BCommServerStatus = newStatus;
                OnBCommServerStatusChange(newStatus);
            }
        }

        protected void OnBCommServerStatusChange(ServiceStatusEnum status)
        {
            if (BCommServerStatusChanged != null)
            {
                var e = new
                    ServiceStatusChangedEventArgs(status);
                BCommServerStatusChanged(this, e);
            }
        }

        protected void OnBCommHelperStatusChange(ServiceStatusEnum status)
        {
            if (BCommHelperStatusChanged != null)
            {
                var e = new
                    ServiceStatusChangedEventArgs(status);
                BCommHelperStatusChanged(this, e);
            }
        }

        /// <summary>
        /// Marks the manager Stopped first so the read callback stops queuing reads, then closes
        /// the stream and disposes any process managers.
        /// </summary>
        public void Dispose()
        {
            OnStatusChange(ServiceStatusEnum.Stopped);
            _networkStream?.Close();
            _bCommHelperProcess?.Dispose();
            _bCommServerProcess?.Dispose();
        }

        /// <summary>
        /// Publishes the running state of each stream whose name contains BCLAN or BCSER, at the
        /// cost of one ReadStreamStatus round trip per stream. No event is raised when ReadStreams
        /// fails or returns no Stream array, and a duplicate stream name makes Dictionary.Add
        /// throw.
        /// </summary>
        public void SendGetStreamsCommand()
        {

            Dictionary<string, bool?> streams = null;
            
            var readStreamsResponse = ReadStreams();
            if (readStreamsResponse?.Stream != null)
            {
                streams = new Dictionary<string, bool?>(readStreamsResponse.Stream.Length);
                foreach (var streamInfo in readStreamsResponse.Stream)
                {
                    var streamName = streamInfo.StreamName;
                    if (streamName.Contains("BCLAN") || streamName.Contains("BCSER"))
                    {
                        var running = IsStreamRunning(streamName);
                        streams.Add(streamName, running);
                    }
                }
            }
            if (StreamListUpdated != null && streams != null)
            {
                StreamListUpdated(this, new StreamListUpdatedEventArgs(Guid.Empty, streams));
            }
        }

        /// <summary>
        /// The stream number is taken from the last two characters, e.g. 'BCLAN07' gives 7. Names
        /// shorter than two characters throw, and endings that are not digits throw
        /// FormatException. The event is raised even when the terminal list is empty.
        /// </summary>
        public void SendGetTerminalsInStreamCommand(string streamName)
        {
            var terminals = new GeneriskIdOgCargoListeV2<string, TerminalCargo>();
            var stream = Int32.Parse(streamName.Substring(streamName.Length - 2, 2));
            var terminalsInStream = GetTerminalsInStream(stream, streamName);
            foreach (var terminal in terminalsInStream)
            {
                terminals.Add(terminal.Value.Address, terminal.Value);
            }
            if (TerminalsInStreamUpdated != null)
                TerminalsInStreamUpdated(this, new TerminalsInStreamUpdatedEventArgs(stream, terminals));
        }

    }
}
