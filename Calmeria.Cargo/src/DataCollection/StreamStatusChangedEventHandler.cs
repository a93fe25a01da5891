/*
 * Handler signature for stream status changes.
 */
namespace Calmeria.Cargo.DataCollection
{
    public delegate void StreamStatusChangedEventHandler(object sender, StreamStatusChangedEventArgs e);
}
