/*
 * Handler signature for stream listener status changes, plus four listener states from
 * WaitingForConnection to ConnectionLost.
 */
namespace Calmeria.Cargo.DataCollection
{
    public delegate void StreamListenerStatusChangeEventHandler(object sender, StreamListenerStatusChangeEventArgs e);

    public enum StreamListenerStatus
    {
        WaitingForConnection,
        Connected,
        Stopped,
        ConnectionLost
    }
}
