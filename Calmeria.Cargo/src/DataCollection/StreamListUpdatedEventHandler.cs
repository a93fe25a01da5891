/*
 * Handler signature for updates to a stream list.
 */
namespace Calmeria.Cargo.DataCollection
{
    public delegate void StreamListUpdatedEventHandler(object sender, StreamListUpdatedEventArgs e);
}
