/*
 * Two marks, explicitly 0 and 1; FraTerminal is the default value.
 */
namespace Calmeria.Cargo
{
    public enum TilleggMerkEnum
    {
        FraTerminal = 0,
        Manuelt = 1
    }
}
