/*
 * Two sources, int.MinValue and 1; zero names no member.
 */
namespace Calmeria.Cargo
{
    public enum ResultatRegistreringKommerFraEnum
    {
        ResultatFraBeregning = int.MinValue,
        ResultatFraProsjektFordelingEllerTillegg = 1,
    }
}
