/*
 * Seven job types numbered 0 to 6 without gaps; FastJobb, at 0, is the default.
 */
namespace Calmeria.Cargo
{
    public enum JobbTypeEnum
    {
        FastJobb = 0,
        ForslagTilJobb = 1,
        PersonligJobb = 2,  //hentes ikke ut i job_sp
        IngenProdBeregning = 3,
        ForrigeProsjekt = 4,
        ForslagTilProsjekt = 5,
        IngenForslagTilProsjekt = 6
    }
}
