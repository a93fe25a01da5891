/*
 * Correction kinds 0 to 3, plus -1; the zero default is IngenKorreksjon.
 */
namespace Calmeria.Cargo
{
    public enum KorreksjonTypeEnum
    {
        FraPeriodeAvrundingEllerImport = -1,
        IngenKorreksjon = 0,
        SettResultaterTilVerdi = 1,
        LeggTilVerdiPaaResultater = 2,
        SettUtresultaterTilVerdi = 3
    }
}
