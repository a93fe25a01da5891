namespace Calmeria.Cargo
{
    /// <summary>
    /// All four enums here start at 1, so a default 0 matches no update method.
    /// </summary>
    public enum OppdateringsmetodeKostnadsted
    {
        OppdatertKstedDagenStarterMed = 1,
        OppdatertVaktKsted = 2,
        OppdatertSistBrukteKsted = 3,
        DagenStarterMed = OppdatertKstedDagenStarterMed,
        FromCurrentDay = OppdatertKstedDagenStarterMed,
        FromTimeEmployee = OppdatertVaktKsted,
        LastUsed = OppdatertSistBrukteKsted,
        SistBrukte = OppdatertSistBrukteKsted,
        Vakt = OppdatertVaktKsted,
    }

    public enum OppdateringsmetodeProdukjson
    {
        OppdatertJobbenDagenStarterMed = 1,
        OppdatertVaktJobb = 2,
        OppdatertSistBrukteJobb = 3,
        DagenStarterMed = OppdatertJobbenDagenStarterMed,
        FromCurrentDay = OppdatertJobbenDagenStarterMed,
        FromTimeEmployee = OppdatertVaktJobb,
        LastUsed = OppdatertSistBrukteJobb,
        SistBrukte = OppdatertSistBrukteJobb,
        Vakt = OppdatertVaktJobb,
    }

    public enum OppdateringsmetodeSum
    {
        OppdaterUtFraTilstedeTid = 1,
        ResultatLikOppmoteresultat = 2,
        AttendanceResult = ResultatLikOppmoteresultat,
        LikOppmoteresultat = ResultatLikOppmoteresultat,
        UtfraTilstedetid = OppdaterUtFraTilstedeTid,
        WorkHourResult = OppdaterUtFraTilstedeTid,
    }

    public enum OppdateringsmetodeTillegg
    {
        TilleggsresultatLikTilstedetiden = 1,
        TilleggresultatLikOppmoteresultat = 2,
        AttendanceResult = TilleggresultatLikOppmoteresultat,
        LikOppmoteresultat = TilleggresultatLikOppmoteresultat,
        LikTilstedetiden = TilleggsresultatLikTilstedetiden,
        WorkHourResult = TilleggsresultatLikTilstedetiden,
    }
}
