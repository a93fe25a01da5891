/*
 * Filter values -1 to 1; Alle is -1, so the default is Ubehandlet.
 */
namespace Calmeria.Cargo
{
    public enum FravaersSjekkResultatTypeEnum
    {
        Alle = -1,
        Ubehandlet = 0,
        Behandlet = 1,
    }
}
