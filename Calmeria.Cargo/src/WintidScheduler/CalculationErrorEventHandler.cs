/*
 * Handler signature for calculation error events.
 */
namespace Calmeria.Cargo.WintidScheduler
{
    public delegate void CalculationErrorEventHandler(object sender, CalculationErrorEventArgs e);
}
