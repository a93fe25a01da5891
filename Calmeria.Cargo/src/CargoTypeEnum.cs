/*
 * Two cargo kinds, 0 and 1; RegistreringsCargo is the default.
 */
namespace Calmeria.Cargo
{
    public enum CargoTypeEnum
    {
        RegistreringsCargo = 0,
        TilleggCargo = 1,
    }
}
