namespace Calmeria.Cargo.DataCollection
{
    /// <summary>
    /// Raised when a stream listener changes state; Disconnected differs from a deliberate Stop.
    /// </summary>
    public delegate void StreamListenerStatusChangeEventHandler(object sender, StreamListenerStatusChangeEventArgs e);

    public enum StreamListenerStatus
    {
        Connecting,
        Connected,
        Stopped,
        Disconnected,
        Started,
        Stopping
    }
}
