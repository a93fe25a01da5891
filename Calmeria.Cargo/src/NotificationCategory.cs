/*
 * Four severities numbered 0 to 3; Info is the default.
 */
namespace Calmeria.Cargo
{
    public enum NotificationCategory
    {
        Info = 0,
        Warning = 1,
        Error = 2,
        Success = 3,
    }
}
