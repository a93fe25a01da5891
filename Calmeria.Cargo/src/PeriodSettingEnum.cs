/*
 * Values 0, 1 and 4; Ingen is 4, leaving 2 and 3 unused.
 */
namespace Calmeria.Cargo
{
    public enum PeriodSettingEnum
    {
        Current = 0,
        Previous = 1,
        Ingen = 4,
    }
}
