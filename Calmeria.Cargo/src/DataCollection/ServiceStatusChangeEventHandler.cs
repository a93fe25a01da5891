/*
 * Handler signature for service status changes, plus six service states from Starting (0) to
 * NoAccess (5).
 */
namespace Calmeria.Cargo.DataCollection
{
    public delegate void ServiceStatusChangeEventHandler(object sender, ServiceStatusChangedEventArgs e);

    public enum ServiceStatusEnum
    {
        Starting,
        Running,
        Paused,
        Stopping,
        Stopped,
        NoAccess
    }
}
