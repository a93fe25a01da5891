/*
 * Status label constants for Started, Stopped and Heartbeat.
 */
namespace Calmeria.Service.Monitoring {
    public static class Status {
        public const string Started = "Started";
        public const string Stopped = "Stopped";
        public const string Heartbeat = "Heartbeat";
    }
}
