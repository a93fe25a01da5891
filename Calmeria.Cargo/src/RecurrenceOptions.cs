/*
 * Two recurrence kinds; Weekly is 0 and so the default.
 */
namespace Calmeria.Cargo
{
    public enum RecurrenceOptions
    {
        Weekly = 0,
        Monthly = 1,
    }
}
