/*
 * Three code kinds numbered 0 to 2; Fravaerskode is the default.
 */
namespace Calmeria.Cargo
{
    public enum KodeTypeEnum
    {
        Fravaerskode = 0,
        Overtidskode = 1,
        OvertidsKoderUtenOppmoteEllerFastVerdi = 2,
    }
}
