/*
 * Export targets numbered 0 to 30 without gaps, WinTid being 0 and so the default; a new target
 * takes 31. Variants of one target are not adjacent: SpektraMPS1 and 2 are 1 and 2, SpektraMPS is
 * 6, and SpektraMPS3 is 7.
 */
namespace Calmeria.Cargo
{
    public enum MPSExportEnum
    {
        WinTid = 0,
        SpektraMPS1 = 1,
        SpektraMPS2 = 2,
        Teldaro = 3,
        MPSFormula = 4,
        eLogistics = 5,
        SpektraMPS = 6,
        SpektraMPS3 = 7,
        Verftsupport = 8,
        ConcordeMPS = 9,
        PROCIM = 10,
        MultiPlus = 11,
        Baan = 12,
        Formula2 = 13,
        Axapta = 14,
        Formula3 = 15,
        MultiPlus3 = 16,
        MultiPlus4 = 17,
        SAPHR3 = 18,
        SAPPPCO = 19,
        iScala = 20,
        WiseAkkord = 21,
        MultiPlus5 = 22,
        MultiPlus6 = 23,
        Navision = 24,
        Axapta2 = 25,
        Tenrox = 26,
        Baan2 = 27,
        Agresso = 28,
        PDW = 29,
        BaanEfd = 30,
    }
}
