/*
 * Three working time kinds numbered 1001 to 1003; a default 0 names none.
 */
namespace Calmeria.Cargo
{
    public enum WorkingTimeTypeEnum
    {
        FlexiTimeWorkingtimeLength = 1001,
        FlexiTimeWithZones,
        FixedWorkingtime
    }
}
