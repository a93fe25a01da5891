/*
 * Three sort orders numbered 1 to 3; zero names no member.
 */
namespace Calmeria.Cargo
{
    public enum FravaerStatistsikkSorteringEnum
    {
        Avdelingsvis = 1,
        HeltidDeltid = 2,
        Ansatt = 3,
    }
}
