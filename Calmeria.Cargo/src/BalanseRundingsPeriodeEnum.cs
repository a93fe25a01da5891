/*
 * Two rounding period kinds; Valgfri is 0 and Uke follows as 1.
 */
namespace Calmeria.Cargo
{
    public enum BalanseRundingsPeriodeEnum
    {
        Valgfri = 0,
        Uke
    }
}
