/*
 * Manager contract with Start and Stop, a status property with a change event, and writing to a
 * terminal by stream name. WriteToTerminal returns bool?, so null needs its own handling, while
 * registrations, notifications, queries and stream status arrive as events.
 */
using Calmeria.Cargo.DataCollection;

namespace Calmeria.Service.DataCollection {
    public interface ITerminalManager {
        void Start();
        void Stop();
        ServiceStatusEnum TerminalManagerStatus { get; }
        event ServiceStatusChangeEventHandler TerminalManagerStatusChanged;
        bool? WriteToTerminal(string streamName, string data, bool expectResponse);


        event BCommRegistrationEventHandler RegistrationReceived;
        event BCommRegistrationEventHandler StatusNotificationReceived;
        event BCommRegistrationEventHandler QueryRequested;
        event StreamStatusChangedEventHandler StreamStatusChanged;
    }
}
