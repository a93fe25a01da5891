/*
 * Direction a date moved; None is 0 and the default value.
 */
namespace Calmeria.Cargo.Ansatt
{
    public enum DateChange
    {
        None,
        Earlier,
        Later
    }
}
