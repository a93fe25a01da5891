/*
 * Day offsets -1, 0 and 1; DenneDag is 0 and so the default.
 */
namespace Calmeria.Cargo
{
    public enum BeregningsskjemaDagnrEnnum
    {
        ForrigeDag = -1,
        DenneDag = 0,
        NesteDag = 1
    }
}
