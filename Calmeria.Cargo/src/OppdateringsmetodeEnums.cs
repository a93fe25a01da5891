/*
 * Four update-method enums, each numbered from 1, so none has a member at 0. The cost center and
 * production enums run parallel with three methods each, and the last two enums have two each.
 */
namespace Calmeria.Cargo
{
    public enum OppdateringsmetodeKostnadsted
    {
        OppdatertKstedDagenStarterMed = 1,
        OppdatertVaktKsted = 2,
        OppdatertSistBrukteKsted = 3,
    }

    public enum OppdateringsmetodeProdukjson
    {
        OppdatertJobbenDagenStarterMed = 1,
        OppdatertVaktJobb = 2,
        OppdatertSistBrukteJobb = 3,
    }

    public enum OppdateringsmetodeSum
    {
        OppdaterUtFraTilstedeTid = 1,
        ResultatLikOppmoteresultat = 2,
    }

    public enum OppdateringsmetodeTillegg
    {
        TilleggsresultatLikTilstedetiden = 1,
        TilleggresultatLikOppmoteresultat = 2,
    }
}
