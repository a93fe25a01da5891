using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using SupportLibrary.Logging;
using Calmeria.Cargo.DataCollection;

namespace Calmeria.Service.DataCollection
{
    /// <summary>
    /// Owns the TCP listener and one StreamListener per accepted connection; a listener is removed
    /// from the list once it reports Stopped or ConnectionLost.
    /// </summary>
    public class StreamListenerManager : ITerminalManager
    {
        private static readonly ITraceLog Log = LogHelper.GetTraceLogger(typeof (StreamListenerManager));

        /// <summary>
        /// Called whenever a stream listener is started or stopped.
        /// </summary>
        public event ServiceStatusChangeEventHandler TerminalManagerStatusChanged;

        /// <summary>
        /// Raised when a terminal registers; StreamListener registrations are relayed here through
        /// OnReceiveRegistration.
        /// </summary>
        public event BCommRegistrationEventHandler RegistrationReceived;

        /// <summary>
        /// Called when a terminal reports its status
        /// </summary>
        public event BCommRegistrationEventHandler StatusNotificationReceived;

        /// <summary>
        /// Called when the terminal sends an online query.
        /// The data property contains the full B-COMM message.
        /// </summary>
        public event BCommRegistrationEventHandler QueryRequested;

        /// <summary>
        /// For notifying of any stream start or stop event.
        /// </summary>
        public event StreamStatusChangedEventHandler StreamStatusChanged;

        private TcpListener _listener;
        private readonly int _applicationInterfaceListenerPort;
        private List<StreamListener> _streamListeners;

        /// <summary>
        /// Port 3005 is used unless another is given.
        /// </summary>
        public StreamListenerManager(int applicationInterfaceListenerPort = 3005)
        {
            _applicationInterfaceListenerPort = applicationInterfaceListenerPort;
        }

        public ServiceStatusEnum TerminalManagerStatus { get; private set; }

        public ServiceStatusEnum BCommManagerStatus { get; private set; }

        public void Start()
        {
            Log.TraceEntry();

            // Starting is raised before the list is created, so handlers of this event see no
            // stream listeners yet.
            OnStatusChange(ServiceStatusEnum.Starting);
            _streamListeners = new List<StreamListener>();

            try
            {
                // Binding to IPv6Any with IPv6Only off gives one dual-mode socket that accepts
                // both IPv4 and IPv6 clients on the same port.
                _listener = new TcpListener(IPAddress.IPv6Any, _applicationInterfaceListenerPort);
                // Setting this to false to make sure IPv4 connections are also accepted.
                _listener.Server.SetSocketOption(SocketOptionLevel.IPv6, SocketOptionName.IPv6Only, false);
                _listener.Start(20); // Backlog 20
                // Only one accept is outstanding at a time; DoAcceptConnection re-arms it after
                // each connection.
                _listener.BeginAcceptTcpClient(DoAcceptConnection, _listener);
            }
            catch (SocketException ex)
            {
                Log.Fatal(string.Format("Unable to bind to all local IP addresses on port {0}. Terminating. ",
                                _applicationInterfaceListenerPort) +
                          "Check that the configuration is correct and that no other processes are using this port.", ex);
                // Rethrown so the caller fails to start; the status stays at Starting and Started
                // is never raised.
                throw;
            }

            OnStatusChange(ServiceStatusEnum.Running);
            Log.TraceExit();
        }

        public void Stop()
        {
            Log.TraceEntry();

            OnStatusChange(ServiceStatusEnum.Stopping);

            // The listener is stopped first so no new connections are added while existing streams
            // are being stopped.
            _listener.Stop();

            // StopListening raises Stopped, whose handler removes the item from the list, so a
            // copy, taken under the list's lock, is walked.
            StreamListener[] streamListeners;
            lock (_streamListeners)
            {
                streamListeners = _streamListeners.ToArray();
            }
            foreach (var streamListener in streamListeners)
            {
                streamListener.StopListening();
            }

            OnStatusChange(ServiceStatusEnum.Stopped);

            Log.TraceExit();
        }


        /// <returns>The result of the write if the stream existed. Null if stream did not exist.</returns>
        public bool? WriteToTerminal(string streamName, string data, bool expectResponse)
        {
            bool? result = null;

            // Validate that the string is not too short to possibly be a valid command.
            if (data.Length < 5)
            {
                // Five characters is the shortest possible command, e.g. "JJ T4" with a
                // two-character address, a space and a command.
                throw new ArgumentException("Format example: JJ T4. The data to write was too short to be valid.", "data");
            }

            // Handle Norwegian characters.
            data = BCommHelper.ReplaceNorwegianCharacters(data);

            // The first stream with a matching name receives the write; a null result tells the
            // caller no such stream is connected. A copy of the list is walked, so the write is
            // made outside the list's lock.
            StreamListener[] streamListeners;
            lock (_streamListeners)
            {
                streamListeners = _streamListeners.ToArray();
            }
            foreach (var streamListener in streamListeners)
            {
                if (streamListener.StreamName == streamName)
                {
                    result = streamListener.Write(data, expectResponse);
                    break;
                }
            }

            return result;
        }

        private void DoAcceptConnection(IAsyncResult ar)
        {
            Log.TraceEntry(ar);

            var listener = (TcpListener)ar.AsyncState;
            TcpClient tcpClient;
            try
            {
                tcpClient = listener.EndAcceptTcpClient(ar);
            }
            catch (Exception e) when (e is ObjectDisposedException || e is SocketException)
            {
                // Stop closed the listener: the pending accept ends here.
                return;
            }
            // The next accept is queued right away so a slow setup of this client does not block
            // further connections.
            listener.BeginAcceptTcpClient(DoAcceptConnection, listener);

            StreamListener streamListener = new StreamListener(tcpClient);
            streamListener.StatusChanged += StreamListenerStatusChanged;
            streamListener.RegistrationReceived += OnReceiveRegistration;
            streamListener.QueryRequested += OnReceiveQueryRequest;
            // Status notifications are forwarded by handing the public event straight to the
            // stream listener, so only handlers attached at this moment are subscribed.
            streamListener.StatusNotificationReceived += StatusNotificationReceived;
            streamListener.DataReceived += OnReceiveDataFromStream;
            streamListener.DataWrittenToStream += OnDataWrittenToStream;
            // Listening starts before the listener is added to the list, so an immediate status
            // change can try to remove it before it is added.
            streamListener.StartListening();

            // Accept callbacks run on pool threads while other code reads and edits this list, so
            // it is used under its lock.
            lock (_streamListeners)
            {
                _streamListeners.Add(streamListener);
            }

            Log.Debug($"Connection established. {_streamListeners.Count} connections.");
        }

        private void OnReceiveDataFromStream(object sender, BCommDataEventArgs e)
        {
            Log.Debug("Read from stream: " + e.Data);
        }


        private void OnDataWrittenToStream(object sender, BCommDataEventArgs e)
        {
            Log.Debug("Written to stream: " + e.Data);
        }

        public void OnReceiveRegistration(object sender, BCommRegistrationEventArgs e)
        {
            if (RegistrationReceived != null)
            {
                RegistrationReceived(sender, e);
            }
        }

        public void OnReceiveQueryRequest(object sender, BCommRegistrationEventArgs e)
        {
            if (QueryRequested != null)
            {
                QueryRequested(sender, e);
            }
        }

        public void OnStreamStatusChanged(object sender, StreamStatusChangedEventArgs e)
        {
            if (StreamStatusChanged != null)
            {
                StreamStatusChanged(sender, e);
            }
        }

        /// <summary>
        /// This method is triggered when the stream state is changed, even if
        /// the result of the message does not affect the state. For example,
        /// if the stream is started while already running.
        /// </summary>
        private void StreamListenerStatusChanged(object sender, StreamListenerStatusChangeEventArgs e)
        {
            Log.TraceEntry(sender, e);

            // The sender is always a StreamListener because this handler is attached only in
            // DoAcceptConnection.
            var streamListener = (StreamListener)sender;
            Log.Debug($"Stream {streamListener.StreamName} changed status to {e.NewStatus}.");
            switch (e.NewStatus)
            {
                case StreamListenerStatus.Connected:
                    OnStreamStatusChanged(this, new StreamStatusChangedEventArgs(streamListener.StreamName, true));
                    break;
                case StreamListenerStatus.ConnectionLost:
                case StreamListenerStatus.Stopped:
                    Log.Debug($"Stream {streamListener.StreamName} shut down ({e.NewStatus}). Removing it.");
                    // Both ConnectionLost and Stopped drop the stream, so it can no longer be
                    // written to until the terminal reconnects.
                    lock (_streamListeners)
                    {
                        _streamListeners.Remove(streamListener);
                    }
                    OnStreamStatusChanged(this, new StreamStatusChangedEventArgs(streamListener.StreamName, false));
                    break;
            }

            Log.TraceExit();
        }

        /// <summary>
        /// Despite the event name, this tracks BCommManagerStatus; TerminalManagerStatus is never
        /// set here.
        /// </summary>
        protected void OnStatusChange(ServiceStatusEnum newStatus)
        {
            //Only send notification if the status has changed.
            if (BCommManagerStatus != newStatus)
            {
                BCommManagerStatus = newStatus;

                if (TerminalManagerStatusChanged != null)
                {
                    ServiceStatusChangedEventArgs args = new ServiceStatusChangedEventArgs(newStatus);
                    TerminalManagerStatusChanged(this, args);
                }
            }
        }
    }
}
