/*
 * Handler signature for general calculation events.
 */
namespace Calmeria.Cargo.WintidScheduler
{
    public delegate void CalculationEventHandler(object sender, CalculationEventArgs e);
}
