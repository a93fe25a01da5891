/*
 * Explicit values 0 to 3, matching SickChildCountedInHoursEnum member for member.
 */
namespace Calmeria.Cargo
{
    public enum SyktBarnTypeEnum
    {
        SyktBarnIkkeSpesifisert = 0,
        SyktBarnIDager = 1,
        SyktBarnITimer = 2,
        Calculated = 3
    }
}
