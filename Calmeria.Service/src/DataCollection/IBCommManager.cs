/*
 * Disposable manager contract with Start and Stop, a status property with a change event, and
 * starting or stopping streams by name. The command senders return void, so any reply can reach
 * callers only through the events.
 */
using System;
using Calmeria.Cargo.DataCollection;

namespace Calmeria.Service.DataCollection {
    public interface IBCommManager : IDisposable {
        ServiceStatusEnum BCommManagerStatus { get; }
        event ServiceStatusChangeEventHandler BCommManagerStatusChanged;
        void Start();
        void Stop();
        void StartStream(string streamName);
        void StopStream(string streamName);
        void SendGetStreamsCommand();
        void SendGetTerminalsInStreamCommand(string streamName);
        DateTime? BcommLastResponseDateTime();
        event StreamListUpdatedEventHandler StreamListUpdated;
        event TerminalsInStreamUpdatedEventHandler TerminalsInStreamUpdated;
    }
}
