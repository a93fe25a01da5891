/*
 * Handler signature for calculation info events.
 */
namespace Calmeria.Cargo.WintidScheduler
{
    public delegate void CalculationInfoEventHandler(object sender, CalculationInfoEventArgs e);
}
