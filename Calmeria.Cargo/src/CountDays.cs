/*
 * Two day-counting modes; CalenderDays is 0 and so the default.
 */
namespace Calmeria.Cargo
{
    public enum CountDays
    {
        CalenderDays = 0,
        WorkingDays = 1,
    }
}
