/*
 * Two schema kinds, explicitly 0 and 1; Monstring is the default.
 */
namespace Calmeria.Cargo
{
    public enum SkjemaTypeEnum
    {
        Monstring = 0,
        Produksjon = 1,
    }
}
