/*
 * Event handler delegate, generic over T, taking a sender and ImportEventArgs.
 */
namespace Calmeria.Service.Integration.Import {
    public delegate void ImportEventHandler<T>(object sender, ImportEventArgs e);
}
