/*
 * Listener contract for one named stream and client. It starts and stops listening, exposes a
 * status with a change event, and raises incoming data, registrations, notifications and queries
 * as events. Write returns bool?, so callers must handle null apart from true and false.
 */
using Calmeria.Cargo.DataCollection;

namespace Calmeria.Service.DataCollection {
    public interface IStreamListener {
        event BCommDataEventHandler DataWrittenToStream;
        StreamListenerStatus Status { get; }
        string StreamName { get; }
        string ClientName { get; }
        void StartListening();
        void StopListening();

        event BCommRegistrationEventHandler RegistrationReceived;
        event BCommRegistrationEventHandler StatusNotificationReceived;
        event BCommRegistrationEventHandler QueryRequested;
        event StreamListenerStatusChangeEventHandler StatusChanged;
        event BCommDataEventHandler DataReceived;

        bool? Write(string data);
        bool? Write(string data, bool expectResponse);
        void Dispose();
    }
}
