/*
 * Eight correction kinds numbered 0 to 7 without gaps; IngenKorreksjon is 0, so an unset value
 * reads as no correction.
 */
namespace Calmeria.Cargo
{
    public enum KorrigeringsTypeEnum
    {
        IngenKorreksjon = 0,
        NyRegistrering = 1,
        EndretRegistrering = 2,
        SlettetRegistrering = 3,
        EndretMonstringSkjema = 4,
        EndretProdSkjema = 5,
        endretKorrigertTileKorToSluttid = 6,
        endretTilKorToSluttid = 7,
    }
}
