using System;
using System.Collections.Generic;
using Calmeria.Cargo.Felles;

namespace Calmeria.Cargo.DataCollection;

/// <summary>
/// Raw data read from or written to a stream.
/// </summary>
public class BCommDataEventArgs : EventArgs
{
    public BCommDataEventArgs(string data)
    {
        Data = data;
    }

    public string Data { get; private set; }
}

/// <summary>
/// A record received from a terminal. The handler sets IsHandled when the record was taken care
/// of (the terminal then gets an ACK, else a NAK) and OnlineResponse for a text to show on the
/// terminal.
/// </summary>
public class BCommRegistrationEventArgs : EventArgs
{
    public BCommRegistrationEventArgs(BCommRegistrationStringCargo registration)
    {
        Registration = registration;
    }

    public BCommRegistrationStringCargo Registration { get; private set; }

    public bool IsHandled { get; set; }

    public string OnlineResponse { get; set; }

    public bool HasOnlineResponse
    {
        get { return !string.IsNullOrEmpty(OnlineResponse); }
    }

    /// <summary>
    /// The reply as sent to the terminal: its address, a space and the response text.
    /// </summary>
    public string GetOnlineResponse()
    {
        return Registration.Blokker["adresse"] + " " + OnlineResponse;
    }
}

/// <summary>
/// Data received from or sent to the helper process, with its parsed answer when there is one.
/// </summary>
public class BcommHelperResponseEventArgs : EventArgs
{
    public BcommHelperResponseEventArgs(object response, string data)
    {
        Response = response;
        Data = data;
    }

    public object Response { get; private set; }

    public string Data { get; private set; }
}

/// <summary>
/// The streams a server reported, by name, with whether each is active (null when unknown).
/// </summary>
public class StreamListUpdatedEventArgs : EventArgs
{
    public StreamListUpdatedEventArgs(Guid serverUuid, Dictionary<string, bool?> streams)
    {
        ServerUuid = serverUuid;
        Streams = streams;
    }

    public Guid ServerUuid { get; private set; }

    public Dictionary<string, bool?> Streams { get; private set; }
}

public class StreamListenerStatusChangeEventArgs : EventArgs
{
    public StreamListenerStatusChangeEventArgs(StreamListenerStatus newStatus)
    {
        NewStatus = newStatus;
    }

    public StreamListenerStatus NewStatus { get; private set; }
}

public class StreamStatusChangedEventArgs : EventArgs
{
    public StreamStatusChangedEventArgs(string streamName, bool isRunning)
    {
        StreamName = streamName;
        IsRunning = isRunning;
    }

    public string StreamName { get; private set; }

    public bool IsRunning { get; private set; }
}

/// <summary>
/// The terminals found in a stream, by address.
/// </summary>
public class TerminalsInStreamUpdatedEventArgs : EventArgs
{
    public TerminalsInStreamUpdatedEventArgs(int streamNumber, GeneriskIdOgCargoListeV2<string, TerminalCargo> terminals)
    {
        StreamNumber = streamNumber;
        Terminals = terminals;
    }

    public int StreamNumber { get; private set; }

    public GeneriskIdOgCargoListeV2<string, TerminalCargo> Terminals { get; private set; }
}
