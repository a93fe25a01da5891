/*
 * Handler signature for updates to the set of terminals in a stream.
 */
namespace Calmeria.Cargo.DataCollection
{
    public delegate void TerminalsInStreamUpdatedEventHandler(object sender, TerminalsInStreamUpdatedEventArgs e);
}
