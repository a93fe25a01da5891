/*
 * Category kinds 0 to 5, plus two negative values, -10 and -9.
 */
namespace Calmeria.Cargo
{
    public enum KategoriTypeEnum
    {
        Alle = -10,
        UtenEgendefinerteTillegg = -9,
        fleksitid = 0,
        normaltid = 1,
        overtid = 2,
        tillegg = 3,
        fravaer = 4,
        UtenFravaer = 5,
    }
}
