/*
 * Reads from the connection with a chain of asynchronous reads. StartListening issues the first
 * BeginRead, and each DoReadLineFromStream callback decodes the bytes, processes complete lines
 * through ProcessData and issues the next read. ProcessData acts by Status: while waiting it
 * parses the log-on line. Once connected it hands ACK/NAK lines to a waiting Write, handles
 * logout, and turns other lines into cargos raised as registration, status or query events.
 * Subscribers set IsHandled, which decides whether ACK or NAK is written back, and may supply an
 * online response written after it. All writes share one lock.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using SupportLibrary.Logging;
using Calmeria.Cargo.DataCollection;

namespace Calmeria.Service.DataCollection
{
    /// <summary>
    /// Serves one TCP connection from the terminal communication server. Lines are CRLF-terminated
    /// and coded as big-endian Unicode. The status moves from WaitingForConnection to Connected
    /// through the log-on line, and then to Stopped.
    /// </summary>
    public class StreamListener : IDisposable, IStreamListener
    {
        #region Variables

        private readonly Stream _stream;
        private readonly byte[] _buffer;
        // Keeps the first byte of a character that a read splits until the next read.
        private readonly Decoder _decoder = Encoding.BigEndianUnicode.GetDecoder();
        /// <summary>
        /// _receiveWait and _receiveString carry an ACK or NAK line from the read callback to a
        /// Write that is waiting for it.
        /// </summary>
        private readonly AutoResetEvent _receiveWait = new AutoResetEvent(false);
        private string _receiveString = "";
        private readonly object _writeLock = new object();
        /// <summary>
        /// Holds registrations handled on this stream, so OnRegistrationReceived can answer a quick
        /// repeat without raising the event again.
        /// </summary>
        private readonly RegistrationQueueList _registrationlist = new RegistrationQueueList();

        private StreamListenerStatus _status;
        /// <summary>
        /// Holds text decoded since the last processed batch; it is cleared only after a read ends
        /// exactly at CRLF.
        /// </summary>
        private StringBuilder _string;
        private const string Ack = "<ACK>";
        private const string Nak = "<NAK>";
        private const string Logout = "<-e>";
        private const string ResponseOk = "R1";
        private const string ResponseError = "R2";
        private static readonly ITraceLog Log = LogHelper.GetTraceLogger(typeof(StreamListener));
        public readonly TcpClient Client;
        #endregion

        #region Events
        /// <summary>
        /// Raised before each line goes to the stream, with the line prefixed by "&lt;-| ".
        /// </summary>
        public event BCommDataEventHandler DataWrittenToStream;
        #endregion

        #region Constructors & Destructors
        /// <summary>
        /// Setting Status here raises StatusChanged, but no handler can be attached yet, so
        /// listeners never see WaitingForConnection through the event.
        /// </summary>
        public StreamListener(TcpClient client)
        {
            this.Client = client;
            this._stream = client.GetStream();
            this._buffer = new byte[client.ReceiveBufferSize];
            this._string = new StringBuilder();
            this.Status = StreamListenerStatus.WaitingForConnection;
        }
        /// <summary>
        /// Leaves the stream, buffer, builder and Client unset and Status at the enum's default,
        /// without raising StatusChanged. Write and Dispose as written here dereference the unset
        /// stream.
        /// </summary>
        protected StreamListener()
        { }
        #endregion

        #region Public methods

        /// <summary>
        /// Only issues the first read; later reads come from DoReadLineFromStream. An IOException
        /// here raises StatusChanged with ConnectionLost but leaves Status unchanged, while
        /// ObjectDisposedException changes Status itself.
        /// </summary>
        public void StartListening()
        {
            Log.TraceEntry();

            if (this.Status == StreamListenerStatus.WaitingForConnection)
            {
                Log.Debug("Streamlistener started. Waiting for connection from BCOMM.");
                try
                {
                    this._stream.BeginRead(this._buffer, 0, this._buffer.Length, DoReadLineFromStream, this._stream);
                }
                catch (IOException exception)
                {
                    Log.Debug("IOException while reading from stream. Stream or BCOMM is " + "probably offline.", exception);
                    this.OnStatusChanged(StreamListenerStatus.ConnectionLost);
                }
                catch (ObjectDisposedException exception)
                {
                    Log.Debug("ObjectDisposedException while reading from stream. " + "Stream or BCOMM is probably offline.", exception);
                    this.Status = StreamListenerStatus.ConnectionLost;
                }
            }
            else
            {
                throw new NotSupportedException("StartListening can only be called when " + "Status = WaitingForConnection.");
            }

            Log.TraceExit();
        }

        /// <summary>
        /// Status is set to Stopped before the stream closes, so StatusChanged fires first. The
        /// pending read then ends with ObjectDisposedException in DoReadLineFromStream.
        /// </summary>
        public void StopListening()
        {
            this.Status = StreamListenerStatus.Stopped;
            this.Dispose();
        }

        public StreamListenerStatus Status
        {
            get { return this._status; }
            // Every assignment raises StatusChanged, even when the value is the same as before.
            private set
            {
                this._status = value;
                this.OnStatusChanged(this._status);
            }
        }

        public string StreamName { get; private set; }

        public string ClientName { get; private set; }

        public event BCommRegistrationEventHandler RegistrationReceived;

        public event BCommRegistrationEventHandler StatusNotificationReceived;

        public event BCommRegistrationEventHandler QueryRequested;

        public event BCommDataEventHandler DataReceived;

        #endregion

        #region Writer method and helpers

        /// <summary>
        /// Writes data on the stream without expecting a response.
        /// </summary>
        /// <param name="data">String to be written on the stream.</param>
        /// <returns>Returns true, as no response has been requested.</returns>
        public bool? Write(string data)
        {
            return this.Write(data, false);
        }

        /// <summary>
        /// Writes data on the stream, optionally waiting for a response.
        /// </summary>
        /// <param name="data">Line to write. Should not included newline characters.</param>
        /// <param name="expectResponse">True if you want the method to wait for 
        /// BCOMM to respond with "ACK" or "NAK". The line "ACK"/"NAK" will not be exposed
        /// as data, but will be used as return result from the method.</param>
        /// <returns>True if no response is expected. If a response is expected, a boolean value will be returned indicating success or failure.</returns>
        public bool? Write(string data, bool expectResponse)
        {
            Log.TraceEntry(new object[] { data, expectResponse });

            bool? result = null;
            lock (_writeLock)
            {
                // A missing CRLF is appended, so every write reaches the peer as one complete
                // line.
                if (false == data.EndsWith("\r\n"))
                {
                    data = data + "\r\n";
                }

                Byte[] buf = BCommHelper.ConvertStringToBigendianUnicode(data);

                Log.Debug(String.Format(DateTime.Now.TimeOfDay.ToString() + " out: {0}", data));

                // The reply slot and the event are cleared before the line is sent. This way a
                // stale ACK/NAK is not taken as the answer, and a fast reply arriving right after
                // the write is kept.
                if (expectResponse)
                {
                    lock (this._receiveString)
                    {
                        this._receiveString = "";
                        this._receiveWait.Reset();
                    }
                }

                try
                {
                    // Subscribers see the line before the bytes go out, even if the write then
                    // fails.
                    this.OnDataWrittenToStream(data);
                    this._stream.Write(buf, 0, buf.Length);
                    this._stream.Flush();
                }
                catch (IOException exception)
                {
                    Log.Debug("IOException while writing to stream. Stream or BCOMM is " + "probably offline.", exception);
                    this.OnStatusChanged(StreamListenerStatus.ConnectionLost);
                    // Dropping expectResponse after a failed write skips the wait, so the method
                    // returns true below.
                    expectResponse = false;
                }
                catch (ObjectDisposedException exception)
                {
                    Log.Debug("ObjectDisposedException while writing to stream. Stream or " + "BCOMM is probably offline.", exception);
                    this.Status = StreamListenerStatus.ConnectionLost;
                    expectResponse = false;
                }

                if (expectResponse)
                {
                    Log.Debug("Expecting a response. Waiting.");

                    // WaitOne waits at most 3000ms for an ACK/NAK line, so a peer that sends another
                    // line first or disconnects does not hold the write lock for ever. The result
                    // stays null if none arrives in time.
                    if (this._receiveWait.WaitOne(3000))
                    {
                        Log.Debug("Write response received: " + this._receiveString);

                        lock (this._receiveString)
                        {
                            if (this._receiveString.StartsWith(Ack))
                            {
                                result = true;
                            }
                            else if (this._receiveString.StartsWith(Nak))
                            {
                                result = false;
                            }
                        }
                    }
                    else
                    {
                        Log.Error("An expected response did not arrive within the timeout " + "window of 3000ms");
                    }

                    Log.TraceExit(result);
                    return result;
                }
            }

            Log.TraceExit(true);
            return true;
        }

        private void OnDataWrittenToStream(string data)
        {
            if (this.DataWrittenToStream != null)
            {
                BCommDataEventArgs eventArgs = new BCommDataEventArgs("<-| " + data);
                this.DataWrittenToStream(this, eventArgs);
            }
        }
        #endregion

        #region Stream parsing method

        /// <summary>
        /// Runs once for each finished read, on a thread the stream chooses. While it runs no other
        /// read of this chain is pending, so lines are processed in arrival order.
        /// </summary>
        private void DoReadLineFromStream(IAsyncResult ar)
        {
            Log.TraceEntry(new object[] { ar });

            int count = 0;
            try
            {
                // An IOException leaves count at 0, so the code below also closes the stream and
                // reports Stopped after ConnectionLost.
                count = this._stream.EndRead(ar);
            }
            catch (IOException)
            {
                Log.Debug("Connection lost.");
                this.OnStatusChanged(StreamListenerStatus.ConnectionLost);
            }
            catch (ObjectDisposedException)
            {
                // StopListening closed the stream: the pending read ends here.
                return;
            }

            if (count != 0)
            {
                // The decoder carries a split byte between reads, so one byte can yield zero
                // characters. An array of count characters is always large enough, because each
                // character takes two bytes.
                char[] chars = new char[count];
                string rawdata = new string(chars, 0, this._decoder.GetChars(this._buffer, 0, count, chars, 0));
                this._string.Append(rawdata);

                // Lines are processed only when the accumulated text ends with CRLF; a read ending
                // mid-line keeps everything for later. For reads of A CRLF B, then C CRLF, nothing
                // is processed after the first read, and the second yields rows "A" and "BC".
                // Empty rows from blank lines are dropped.
                if (this._string.ToString().EndsWith("\r\n"))
                {
                    string[] rows = this._string.ToString().Split(new [] { "\r\n" }, StringSplitOptions.RemoveEmptyEntries);
                    foreach (string row in rows)
                    {
                        Log.Debug(DateTime.Now.TimeOfDay.ToString() + " in:  " + row);
                        try
                        {
                            // Each row is processed on its own, so a failing row is logged and the
                            // rest of the batch still runs.
                            this.ProcessData(row);
                        }
                        catch (Exception exception)
                        {
                            Log.Error("Error processing data received from stream: '" + row + "'", exception);
                        }
                    }

                    this._string = new StringBuilder();
                }

                // The next read is started only while WaitingForConnection or Connected, so after a
                // logout (Stopped) this connection is not read again.
                if (this.Status == StreamListenerStatus.WaitingForConnection || this.Status == StreamListenerStatus.Connected)
                {
                    try
                    {
                        //Start receiving new data
                        this._stream.BeginRead(this._buffer, 0, this._buffer.Length, DoReadLineFromStream, this._stream);
                    }
                    catch (IOException exception)
                    {
                        Log.Debug("IOException while reading from stream. Stream or BCOMM is " + "probably offline.", exception);
                        this.OnStatusChanged(StreamListenerStatus.ConnectionLost);
                    }
                    catch (ObjectDisposedException exception)
                    {
                        Log.Debug("ObjectDisposedException while reading from stream. " + "Stream or BCOMM is probably offline.", exception);
                        this.OnStatusChanged(StreamListenerStatus.ConnectionLost);
                    }
                }
            }
            else
            {
                // Zero bytes means the peer closed its side. Stopped is reported through the event
                // but not stored in Status.
                Log.Debug("0 bytes read from stream. BCOMM has closed the connection. " + "Stopping streamlistener");
                this._stream.Close();
                this.OnStatusChanged(StreamListenerStatus.Stopped);
            }
            Log.TraceExit();
        }
        #endregion

        #region Data processing and processing helper methods

        /// <summary>
        /// Every line, including ACK/NAK and log-on lines, is raised through DataReceived with the
        /// "-&gt;| " prefix before it is handled.
        /// </summary>
        protected void ProcessData(string data)
        {
            Log.TraceEntry(new object[] { data });
            if (this.DataReceived != null)
            {
                BCommDataEventArgs e = new BCommDataEventArgs("->| " + data);
                this.DataReceived(this, e);
            }

            switch (this.Status)
            {
                case StreamListenerStatus.WaitingForConnection:
                    // Log-on lines look like "<-c CLIENT -s STREAM>". The client name runs from
                    // after "-c " to the space before "-s ", and the stream name from after "-s "
                    // to the first ">". Here indexClientName is 1, indexStreamName 11 and
                    // indexLastBracket 20, giving Substring(4, 6) = CLIENT and Substring(14, 6) =
                    // STREAM. The check rejects lines where either name would have a negative
                    // length.
                    if (data.StartsWith("<-c ") && data.Contains(" -s ") && data.Contains(">"))
                    {
                        int indexClientName = data.IndexOf("-c ", StringComparison.Ordinal);
                        int indexStreamName = data.IndexOf("-s ", StringComparison.Ordinal);
                        int indexLastBracket = data.IndexOf(">", StringComparison.Ordinal);
                        if (indexStreamName - 1 < indexClientName + 3 || indexLastBracket < indexStreamName + 3)
                        {
                            throw new FormatException("Malformed log-on information received: " + data);
                        }
                        string clientName = data.Substring(indexClientName + 3, indexStreamName - 1 - (indexClientName + 3));
                        string streamName = data.Substring(indexStreamName + 3, indexLastBracket - (indexStreamName + 3));

                        this.StreamName = streamName;
                        this.ClientName = clientName;
                        // Status becomes Connected before the ACK is written, so StatusChanged
                        // handlers run first and the next line is handled in the Connected state.
                        this.Status = StreamListenerStatus.Connected;

                        this.Write(Ack);
                    }
                    else
                    {
                        // Any other line before log-on throws; DoReadLineFromStream logs it and
                        // keeps reading while the status is still waiting.
                        throw new NotImplementedException("throwing an exception since we are waiting for BComm to log in - but it is sending something other than log-on information: " + data);
                    }
                    break;
                case StreamListenerStatus.Connected:
                    // ACK/NAK lines are not registrations; they only release a Write waiting for a
                    // reply. One that arrives with no Write waiting stays in _receiveString until
                    // the next expecting Write clears it.
                    if (data.StartsWith(Nak) || data.StartsWith(Ack))
                    {
                        Log.Debug("Got ACK/NAK. Setting wait mutex");
                        lock (this._receiveString)
                        {
                            this._receiveString = data;
                            this._receiveWait.Set();
                        }
                    }
                    else
                    {
                        if (data.StartsWith(Logout))
                        {
                            this.Status = StreamListenerStatus.Stopped;
                            this.Write(Ack);
                        }
                        else
                        {
                            // Lines whose second character is '*' are acknowledged and dropped;
                            // lines shorter than two characters still go to the parser.
                            if (data.Length < 2 || data[1] != '*')
                            {
                                BCommRegistrationStringCargo cargo = null;
                                try
                                {
                                    cargo = BCommRegistrationStringCargo.Parse(data);
                                }
                                catch (Exception exception)
                                {
                                    Log.Error("Error parsing booking string: '" + data + "'. Sending <ACK> to BCommServer so we don't hang the stream.", exception);
                                    // cargo stays null: the branch below sends the line's one ACK,
                                    // so the terminal does not resend it forever.
                                }

                                if (cargo != null)
                                {
                                    // A parsed type not listed here is neither raised nor
                                    // answered.
                                    switch (cargo.Type)
                                    {
                                        case BCommRegistrationStringCargoType.Booking:
                                            this.OnRegistrationReceived(cargo);
                                            break;
                                        case BCommRegistrationStringCargoType.Status:
                                            this.OnStatusNotificationReceived(cargo);
                                            break;
                                        case BCommRegistrationStringCargoType.Query:
                                            this.OnQueryRequested(cargo);
                                            break;
                                        default:
                                            break;
                                    }
                                }
                                else
                                {
                                    Log.Error("Registration of an unsupported type was received " + "and discarded (it was acknowledges so as not to hold up " + "the terminal/stream. Registration string: " + data);
                                    this.Write(Ack);
                                }
                            }
                            else
                            {
                                Log.Info("Discarding unknown registration type: " + data);
                                this.Write(Ack);
                            }
                        }
                    }
                    break;
                default:
                    // Reached by rows that follow a logout in the same batch and by any status
                    // other than the two above. DoReadLineFromStream logs the exception for each
                    // such row.
                    throw new NotImplementedException("Should not have data when connection is not connected or waiting for connection. " + "Unexpected data received: " + data);
            }
        }

        /// <summary>
        /// Writes ACK or NAK according to the subscriber's IsHandled. With no subscriber nothing is
        /// written and false is returned.
        /// </summary>
        protected virtual bool OnStatusNotificationReceived(BCommRegistrationStringCargo cargo)
        {
            Log.TraceEntry(new object[] { cargo });

            bool result = false;
            if (this.StatusNotificationReceived != null)
            {
                BCommRegistrationEventArgs eventArgs = new BCommRegistrationEventArgs(cargo);
                this.StatusNotificationReceived(this, eventArgs);

                result = eventArgs.IsHandled;
                if (eventArgs.IsHandled)
                {
                    this.Write(Ack);
                }
                else
                {
                    this.Write(Nak);
                }
            }

            Log.TraceExit(result);
            return result;
        }

        /// <summary>
        /// Works like the status path, but an online response, when set, follows the ACK/NAK as a
        /// separate line, led by the cargo's "adresse" block and a space.
        /// </summary>
        protected virtual bool OnQueryRequested(BCommRegistrationStringCargo cargo)
        {
            Log.TraceEntry(new object[] { cargo });

            bool result = false;
            if (this.QueryRequested != null)
            {
                BCommRegistrationEventArgs eventArgs = new BCommRegistrationEventArgs(cargo);
                this.QueryRequested(this, eventArgs);

                result = eventArgs.IsHandled;
                if (eventArgs.IsHandled)
                {
                    this.Write(Ack);
                }
                else
                {
                    this.Write(Nak);
                }
                if (!string.IsNullOrEmpty(eventArgs.OnlineResponse))
                {
                    this.Write(eventArgs.Registration.Blokker["adresse"] + " " + eventArgs.OnlineResponse);
                }
            }

            Log.TraceExit(result);
            return result;
        }

        /// <summary>
        /// Only raises StatusChanged and does not store the status, so callers that bypass the
        /// Status setter leave Status as it was.
        /// </summary>
        protected virtual void OnStatusChanged(StreamListenerStatus newStatus)
        {
            Log.TraceEntry(new object[] { newStatus });

            if (this.StatusChanged != null)
            {
                StreamListenerStatusChangeEventArgs eventArgs = new StreamListenerStatusChangeEventArgs(newStatus);
                this.StatusChanged(this, eventArgs);
            }

            Log.TraceExit();
        }

        public event StreamListenerStatusChangeEventHandler StatusChanged;

        /// <summary>
        /// A registration string found in the list is ACKed without raising the event if its entry
        /// under the "adresse" block has a TimeStamp at most one second old. With TimeStamp t, a
        /// repeat at t+400ms is caught, since t is not before now minus one second; at t+1500ms the
        /// event is raised again. Otherwise the event decides: handled registrations are ACKed and
        /// added, others are removed and NAKed, and any online response follows. No subscriber
        /// means no reply and false. An exception is logged and returns false.
        /// </summary>
        protected virtual bool OnRegistrationReceived(BCommRegistrationStringCargo cargo)
        {
            Log.TraceEntry(new object[] { cargo });

            bool result = false;
            try
            {
                if (this._registrationlist.Exists(cargo.RegistrationString) && this._registrationlist[cargo.Blokker["adresse"]].TimeStamp >= DateTime.Now.AddSeconds(-1))
                {
                    if (Log.IsDebugEnabled)
                    {
                        Log.Debug(string.Format("Registration {0} has already been processed, {1}ms ", cargo.RegistrationString, (DateTime.Now - this._registrationlist[cargo.Blokker["adresse"]].TimeStamp)) + "ago. Since there is less than 1000ms between them, it is assumed to " + "be a duplicate and will be ignored. Silent confirmation will be sent " + "to terminal.");
                    }
                    result = true;
                    this.Write(Ack);
                }
                else
                {
                    Log.Debug("Adding incoming registration to the list of registrations " + "being processed on this stream: " + cargo.RegistrationString);

                    if (this.RegistrationReceived != null)
                    {
                        BCommRegistrationEventArgs eventArgs = new BCommRegistrationEventArgs(cargo);

                        Log.Debug("Raising RegistrationReceived event.");
                        this.RegistrationReceived(this, eventArgs);
                        Log.Debug(string.Format("Registration processed. Ishandled: {0}, response: {1}", eventArgs.IsHandled, eventArgs.OnlineResponse));

                        if (eventArgs.IsHandled)
                        {
                            Log.Debug("Registration processed - and it was handled, so ACKing the " + "registration so it is removed from the terminal.");
                            this.Write(Ack);
                            // Added after the ACK, so only acknowledged registrations can be
                            // answered as repeats.
                            this._registrationlist.AddRegistration(cargo.RegistrationString);
                        }
                        else
                        {
                            Log.Debug("Registration is not handled. Will be NACK'ed and removed from the " + "registrationlist so that it isn't automatically ACK'ed when it comes again.");
                            this._registrationlist.RemoveRegistration(cargo.RegistrationString);
                            this.Write(Nak);
                        }

                        if (eventArgs.HasOnlineResponse)
                        {
                            string response = eventArgs.GetOnlineResponse();
                            this.Write(response);
                        }

                        result = eventArgs.IsHandled;
                    }
                }
            }
            catch (Exception exp)
            {
                Log.TraceCatch("Unhandled exception occurred while processing registration. Registrationstring = " + cargo.RegistrationString, exp);
            }

            Log.TraceExit(result);
            return result;
        }

        #endregion

        #region Cleanup

        /// <summary>
        /// Only the stream is closed here; Client is not called. Closing the stream ends the
        /// pending read.
        /// </summary>
        public void Dispose()
        {
            this._stream.Close();
            this._stream.Dispose();
        }

        #endregion
    }
}
