/*
 * Connects this service to one or more BCOMM servers over RabbitMQ and acts as both terminal
 * manager and BCOMM manager. Starting either side sets up one consumer per configured server UUID
 * for that side's queue type. Replies to getStreams fill a shared map from server UUID to stream
 * names, and replies to getTerminals become terminal cargo raised through events. StartStream,
 * StopStream and SendGetTerminalsInStreamCommand find the owning server in that map, so they do
 * nothing until a getStreams reply listing the stream has arrived. Terminal records are parsed
 * into registrations, dispatched as booking, query or status events, acknowledged from the
 * handler's result, and may get an online reply.
 */
using RabbitMQ.Client.Exceptions;
using Calmeria.Cargo.DataCollection;
using Calmeria.Cargo.Felles;
using Calmeria.Service.DataCollection.Message;
using Calmeria.Service.RabbitMq;
using SupportLibrary.Logging;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Calmeria.Service.DataCollection;

public class MultipleBcommRabbitMqManager : ITerminalManager, IBCommManager, IDisposable
{
    private static readonly ITraceLog Log = LogHelper.GetTraceLogger(typeof(MultipleBcommRabbitMqManager));

    private readonly RabbitMqService _rabbitMqService;
    /// <summary>
    /// Each UUID gets one consumer per queue type on Start, and one getStreams request in
    /// SendGetStreamsCommand.
    /// </summary>
    private readonly Guid[] _serverUuids;
    /// <summary>
    /// Filled only by UpdateStreamList. Until a getStreams reply arrives, stream lookups find
    /// nothing and return Guid.Empty.
    /// </summary>
    private readonly ServerStreamLists _serverStreamLists = new ServerStreamLists();

    public ServiceStatusEnum TerminalManagerStatus { get; private set; }
    public event ServiceStatusChangeEventHandler TerminalManagerStatusChanged;

    public ServiceStatusEnum BCommManagerStatus { get; private set; }
    public event ServiceStatusChangeEventHandler BCommManagerStatusChanged;

    public event BCommRegistrationEventHandler RegistrationReceived;
    public event BCommRegistrationEventHandler StatusNotificationReceived;
    public event BCommRegistrationEventHandler QueryRequested;

    public event StreamStatusChangedEventHandler StreamStatusChanged;

    public DateTime? BcommLastResponseDateTime()
    {
        // Passes the service's nullable value through unchanged.
        return _rabbitMqService.BcommLastResponseDateTime;
    }

    public event StreamListUpdatedEventHandler StreamListUpdated;
    public event TerminalsInStreamUpdatedEventHandler TerminalsInStreamUpdated;

    public MultipleBcommRabbitMqManager(string url, Guid[] serveruuids, string bCommClient)
    {
        Log.TraceEntry(url, serveruuids);
        _serverUuids = serveruuids;
        _rabbitMqService = new RabbitMqService(url, bCommClient);
        // Called on the helper type itself, not on an instance, so it is set before any message is
        // built.
        RabbitMqBcommMessageHelper.SetBCommClient(bCommClient);
        Log.TraceExit();
    }

    void ITerminalManager.Start()
    {
        Log.TraceEntry();
        // If SetupSimpleBCommConsumer throws for any server, the status stays at Starting and
        // Running is never raised.
        OnTerminalManagerStatusChange(ServiceStatusEnum.Starting);

        foreach (var serveruuid in _serverUuids)
        {
            // The last argument is false for terminal consumers and true for BComm consumers in
            // IBCommManager.Start.
            _rabbitMqService.SetupSimpleBCommConsumer(BcommQueueType.Terminal, serveruuid, ReceiveRabbitMqTerminalMessage, false);
        }

        OnTerminalManagerStatusChange(ServiceStatusEnum.Running);
        Log.TraceExit();
    }

    void IBCommManager.Stop()
    {
        Log.TraceEntry();
        OnBCommManagerStatusChange(ServiceStatusEnum.Stopping);

        // Only the BComm-side channels are closed here. The terminal side has its own Stop that
        // closes its own channels.
        _rabbitMqService.CloseBCommServerChannels();

        OnBCommManagerStatusChange(ServiceStatusEnum.Stopped);
        Log.TraceExit();
    }

    public Guid GetBCommServerUuidFromStream(string streamName)
    {
        // SingleOrDefault returns Guid.Empty when no server lists the stream. It throws
        // InvalidOperationException if the same stream name is returned by more than one server.
        return _serverStreamLists.GetGuidsByInnerKey(streamName).SingleOrDefault();
    }

    public void StartStream(string streamName)
    {
        Log.TraceEntry(streamName);

        var streamToStart = streamName;
        // A null streamName throws NullReferenceException here. Example: "7" has length 1, so it
        // becomes "BCLAN7", while "BCLAN7" itself is used unchanged.
        if(streamToStart.Length < 3)
        {
            streamToStart = "BCLAN" + streamName;
            Log.Debug("Stream " + streamName + " is so short we assume it is only the number. Prepending BCLAN and using " + streamToStart + ".");
        }

        // The lookup uses the prefixed name, as stored in the stream lists.
        var serverUuid = GetBCommServerUuidFromStream(streamToStart);
        if(Guid.Empty == serverUuid)
        {
            // The log shows the name as passed in, not the prefixed name that was looked up.
            Log.Info("Specified stream " + streamName + " is not found in the stream list, ignoring StartStream command. This might just mean that we have not yet gotten updated streams from BCOMM");
            return;
        }
        _rabbitMqService.BasicPublish(BcommQueueType.BComm, RabbitMqBcommMessageHelper.StartStream(streamToStart), serverUuid);

        Log.TraceExit();
    }
    public void StopStream(string streamName)
    {
        Log.TraceEntry(streamName);

        var streamToPrint = streamName;
        // Uses the same short-name rule as StartStream, so "7" is looked up and published as
        // "BCLAN7".
        if(streamToPrint.Length < 3)
        {
            streamToPrint = "BCLAN" + streamName;
        }
        var serverUuid = GetBCommServerUuidFromStream(streamToPrint);
        if(Guid.Empty == serverUuid)
        {
            Log.Info("Specified stream " + streamName + " is not found in the stream list, ignoring StopStream command. This might just mean that we have not yet gotten updated streams from BCOMM");
            return;
        }
        _rabbitMqService.BasicPublish(BcommQueueType.BComm, RabbitMqBcommMessageHelper.StopStream(streamToPrint), serverUuid);

        Log.TraceExit();
    }

    public void Dispose()
    {
        Dispose(true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Only releases the managed RabbitMqService. The finalizer passes false, so finalization
    /// releases nothing.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (!disposing)
        {
            return;
        }

        _rabbitMqService?.Dispose();
    }

    ~MultipleBcommRabbitMqManager()
    {
        Dispose(false);
    }

    void IBCommManager.Start()
    {
        Log.TraceEntry();
        OnBCommManagerStatusChange(ServiceStatusEnum.Starting);

        foreach (var serveruuid in _serverUuids)
        {
            _rabbitMqService.SetupSimpleBCommConsumer(BcommQueueType.BComm, serveruuid, ReceiveRabbitMqBcommMessage, true);
        }

        OnBCommManagerStatusChange(ServiceStatusEnum.Running);
        Log.TraceExit();
    }

    protected void OnBCommManagerStatusChange(ServiceStatusEnum newStatus)
    {
        // Handlers run only on a real transition. Setting the same status twice raises the event
        // once.
        if (BCommManagerStatus != newStatus)
        {
            BCommManagerStatus = newStatus;
            if (BCommManagerStatusChanged != null)
            {
                var eventArgs = new ServiceStatusChangedEventArgs(newStatus);
                BCommManagerStatusChanged(this, eventArgs);
            }
        }
    }
    protected void OnTerminalManagerStatusChange(ServiceStatusEnum newStatus)
    {
        if (TerminalManagerStatus != newStatus)
        {
            TerminalManagerStatus = newStatus;
            if (TerminalManagerStatusChanged != null)
            {
                var eventArgs = new ServiceStatusChangedEventArgs(newStatus);
                TerminalManagerStatusChanged(this, eventArgs);
            }
        }
    }

    void ITerminalManager.Stop()
    {
        Log.TraceEntry();
        OnTerminalManagerStatusChange(ServiceStatusEnum.Stopping);

        _rabbitMqService.CloseTerminalChannels();

        OnTerminalManagerStatusChange(ServiceStatusEnum.Stopped);
        Log.TraceExit();
    }

    public bool? WriteToTerminal(string streamName, string data, bool expectResponse)
    {
        Log.TraceEntry(streamName, data, expectResponse);

        // The error text's example "JJ T4" is exactly five characters, so data of that length or
        // longer passes. Null data throws NullReferenceException.
        if (data.Length < 5)
        {
            throw new ArgumentException("Format example: JJ T4. The data to write was too short to be valid.", "data");
        }

        try
        {
            // The server is looked up with the stream name as given, without the short-name
            // prefixing. There is no Guid.Empty check before publishing.
            _rabbitMqService.BasicPublish(BcommQueueType.Terminal, RabbitMqBcommMessageHelper.TerminalMessage(streamName, data, expectResponse), GetBCommServerUuidFromStream(streamName));
        }
        catch (AlreadyClosedException e)
        {
            Log.Warn("Network error sending message to RabbitMQ. Sending failed.", e);
            // Do not attempt to open the channel here, as it has proven to take a heck of a lot of time, even if we
            // attempt the reopen on a new thread. Use an external monitor to restart the service when we are down.
            Log.TraceExit(false);
            // Only AlreadyClosedException is turned into false. Any other exception from
            // publishing propagates to the caller.
            return false;
        }

        Log.TraceExit(true);
        return true;
    }

    public void SendGetStreamsCommand()
    {
        Log.TraceEntry();

        try
        {
            // An AlreadyClosedException on one server ends the loop, so servers after it in
            // _serverUuids get no request in this call.
            foreach (var serveruuid in _serverUuids)
            {
                _rabbitMqService.BasicPublish(BcommQueueType.BComm, RabbitMqBcommMessageHelper.GetStreams(), serveruuid);
            }
        }
        catch (AlreadyClosedException e)
        {
            Log.Warn("Network error sending message to RabbitMQ. Sending failed.", e);
            // Do not attempt to open the channel here, as it has proven to take a heck of a lot of time, even if we
            // attempt the reopen on a new thread. Use an external monitor to restart the service when we are down.
        }
        Log.TraceExit();
    }

    public void SendGetTerminalsInStreamCommand(string streamName)
    {
        Log.TraceEntry(streamName);
        try
        {
            var serverUuid = GetBCommServerUuidFromStream(streamName);
            // An unknown stream returns quietly, and TraceExit is not logged on this path.
            if (Guid.Empty == serverUuid)
            {
                Log.Info("Stream " + streamName + " did not exist in the list of streams for any server. Ignoring SendGetTerminalsInStream command. Probably not yet populated from BCOMM.");
                return;
            }
            _rabbitMqService.BasicPublish(BcommQueueType.BComm, RabbitMqBcommMessageHelper.GetTerminals(streamName), serverUuid);
        }
        catch (AlreadyClosedException e)
        {
            Log.Warn("Network error sending message to RabbitMQ. Sending failed.", e);
            // Do not attempt to open the channel here, as it has proven to take a heck of a lot of time, even if we
            // attempt the reopen on a new thread. Use an external monitor to restart the service when we are down.
        }
        Log.TraceExit();
    }

    public void UpdateStreamList(Message.Message message)
    {
        Log.TraceEntry(message);

        var serveruuid = message.header.sender.serverUUID;
        var streams = new Dictionary<string, bool?>();
        // The reply is expected to carry a "streams" array whose items each have a "name" and an
        // "active" value.
        foreach (var stream in message.response["streams"])
        {
            var name = (string)stream["name"];
            if (name.Contains("BCLAN")|| name.Contains("BCSER")) // relevante streams
            {
                // Add throws if one reply lists the same qualifying name twice.
                streams.Add(name, (bool)stream["active"]);
            }
        }

        // Stored under the replying server's UUID. This is the data GetBCommServerUuidFromStream
        // searches when mapping a stream back to a server.
        _serverStreamLists.ReplaceEntry(serveruuid, streams);

        // The event receives the same dictionary instance that was handed to ReplaceEntry.
        StreamListUpdated?.Invoke(this, new StreamListUpdatedEventArgs(serveruuid, streams));

        Log.TraceExit();
    }

    public void UpdateTerminalsInStream(Message.Message message)
    {
        Log.TraceEntry(message);

        var terminalDictlist = new GeneriskIdOgCargoListeV2<string, TerminalCargo>();
        // All terminals in one reply share the stream number of the sender's stream.
        var streamNumber = message.header.sender.stream.StreamNumber();
        foreach (var terminal in message.response["terminals"])
        {
            var groupId = (short)terminal["groupId"];
            var deviceId = (short)terminal["deviceId"];
            var address = TerminalCargo.GetAddress(groupId, deviceId);
            Log.Debug($"Found a TERMINAL section for terminal {address} ({groupId} {deviceId})");

            // When an address repeats within a reply, the first entry wins and later ones are
            // skipped.
            if (terminalDictlist.ContainsKey(address))
            {
                Log.Debug("That terminal is already in the list. Ignoring.");
                continue;
            }

            bool active;
            OperatingModeEnum operatingmode;
            var operatingModeStr = (string)terminal["operatingMode"];
            // Matching is exact and case-sensitive. Example: "online" falls to default and becomes
            // Unknown and inactive.
            switch (operatingModeStr)
            {
                case "Online":
                    active = true;
                    operatingmode = OperatingModeEnum.Online;
                    break;
                case "Offline":
                    active = false;
                    operatingmode = OperatingModeEnum.Offline;
                    break;
                default:
                    active = false;
                    operatingmode = OperatingModeEnum.Unknown;
                    break;
            }

            var f = new TerminalCargo(address)
            {
                Position = (string)terminal["Description"],
                Type = (string)terminal["type"],
                StreamNumber = streamNumber,
                Active = active,
                OperatingMode = operatingmode,
                OfflineForRepairs = terminal["temporarilyDisabled"]
            };
                
            terminalDictlist.Add(f.Address, f);
        }

        // Raised once per reply, after every terminal has been read, even if the list is empty.
        TerminalsInStreamUpdated?.Invoke(this, new TerminalsInStreamUpdatedEventArgs(streamNumber, terminalDictlist));

        Log.TraceExit();
    }

    public void ReceiveRabbitMqBcommMessage(object sender, SimpleBcommMessageEventArgs args)
    {
        Log.TraceEntry(sender, args);

        var message = args.Message;

        // Messages of any other type pass through without action.
        if (message.header.messageType == "commandResponse")
        {
            switch ((string)message.data["command"])
            {
                case "getStreams":
                    UpdateStreamList(args.Message);
                    break;

                case "getTerminals":
                    UpdateTerminalsInStream(args.Message);
                    break;

                default:
                    // This exception leaves the consumer callback, so the caller of this handler
                    // decides what happens to the message.
                    throw new NotSupportedException("Unknown commandResponse from BCOMM: " + message.data["command"]);
            }
        }

        Log.TraceExit();
    }


    public void ReceiveRabbitMqTerminalMessage(object sender, SimpleBcommMessageEventArgs args)
    {
        Log.TraceEntry(sender, args);

        var message = args.Message;
        var replyTo = message.header.sender.serverUUID;

        if (message.header.messageType == "terminalMessage")
        {
            Log.Debug($"Terminal message received: {message}");
            string rawRecord = message.data["record"];

            // Unparseable records are acknowledged and raise no event, so they are not left
            // pending.
            if (!BCommRegistrationStringCargo.TryParse(rawRecord, out var registration))
            {
                Log.Info("Ignoring terminal record of unknown type: " + rawRecord + " - message ACKed.");
                args.Ack = true;
                Log.TraceExit();
                return;

            }

            var brea = new BCommRegistrationEventArgs(registration);

            HandleRegistrationByType(registration, brea);

            // Whether the message is acknowledged depends only on what the event handler set in
            // IsHandled. Ack is assigned before the online reply is attempted.
            args.Ack = brea.IsHandled;

            // replyTo is the sender's server UUID, so the reply goes back to the server that
            // delivered the record.
            SendOnlineReplyIfNeeded(brea, message, registration, replyTo);
        }
        else
        {
            // Unknown message types are also acknowledged, with null data logged as "null".
            Log.Warn($"Terminal message of unknown type received: {message.header.messageType} Data:{message.data ?? "null"} - Message ACKed.");
            args.Ack = true;
        }

        Log.TraceExit();
    }

    private void SendOnlineReplyIfNeeded(BCommRegistrationEventArgs brea, Message.Message message, BCommRegistrationStringCargo registration, Guid replyTo)
    {
        // A reply is sent only when both conditions hold: the response text is non-empty and the
        // flag is set.
        if (!string.IsNullOrEmpty(brea.OnlineResponse) && brea.HasOnlineResponse)
        {
            Log.Debug("Attempting to send online response.");
            try
            {
                string blokker;
                if (registration.Type == BCommRegistrationStringCargoType.Query)
                {
                    // Query replies are built from the record's "adresse" block, a space, and the
                    // raw OnlineResponse. Other types use GetOnlineResponse instead.
                    blokker = registration.Blokker["adresse"] + " " + brea.OnlineResponse;

                }
                else
                {
                    blokker = brea.GetOnlineResponse();
                }
                // Published on the terminal queue with the stream the record came from.
                _rabbitMqService.BasicPublish(
                    BcommQueueType.Terminal,
                    RabbitMqBcommMessageHelper.OnlineReply(
                        message.header.sender.stream,
                                               blokker
                    ),
                    replyTo
                );
            }
            catch (Exception ex)
            {
                Log.TraceCatch("Error sending online response", ex);
                // Rethrown after logging, so a failed reply surfaces from
                // ReceiveRabbitMqTerminalMessage even though Ack was already set.
                throw;
            }
        }
        else
        {
            Log.Debug("No online response sent.");
        }
    }

    private void HandleRegistrationByType(BCommRegistrationStringCargo registration, BCommRegistrationEventArgs brea)
    {
        // Each type raises exactly one event. With no subscriber attached, the event is not raised
        // and nothing in this method marks brea as handled.
        switch (registration.Type)
        {
            case BCommRegistrationStringCargoType.Booking:
                Log.Debug("Booking received.");
                RegistrationReceived?.Invoke(this, brea);
                break;

            case BCommRegistrationStringCargoType.Query:
                Log.Debug("Query received.");
                QueryRequested?.Invoke(this, brea);
                break;

            case BCommRegistrationStringCargoType.Status:
                Log.Debug("Status received.");
                StatusNotificationReceived?.Invoke(this, brea);
                break;

            default:
                Log.Debug("Unknown registration type received.");
                // Reaching this throws out of ReceiveRabbitMqTerminalMessage before Ack is
                // assigned.
                throw new NotSupportedException(string.Format("Unknown registration type: {0}", registration.Type));
        }
    }

}
