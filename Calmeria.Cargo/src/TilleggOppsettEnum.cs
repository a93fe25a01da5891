/*
 * Setup choices with explicit, gapped values; BrukDefault is -1, so a default 0 gives Monstring.
 */
namespace Calmeria.Cargo
{
    public enum TilleggOppsettEnum
    {
        BrukDefault = -1,
        Monstring = 0,
        Kosnadssted = 1,
        Produksjon = 2,
        KostnadsstedOgMonstring = 3,
        JobbOgMonstring = 4,
        IngensVariabeltTillegg = 9,
        Udefinert = 10,
    }
}
