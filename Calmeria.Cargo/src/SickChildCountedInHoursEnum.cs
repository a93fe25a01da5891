/*
 * Values 0 to 3 line up member by member with SyktBarnTypeEnum's explicit values.
 */
namespace Calmeria.Cargo
{
    public enum SickChildCountedInHoursEnum
    {
        Unspecified, CountedIndays, CountedInHours, Calculated
    }
}
