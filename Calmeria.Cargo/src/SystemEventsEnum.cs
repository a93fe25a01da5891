/*
 * Events run from LogOff at 1 to AccessToRoleDenied at 11, so a default 0 names no event.
 */
namespace Calmeria.Cargo
{
    public enum SystemEventsEnum
    {
        LogOff = 1,
        LogOnFailed,
        LogOnSuccess,
        StartUp,
        ShutDown,
        InvalidPassword,
        UserInactive,
        UserDoesNotExist,
        ApplicationServerNotAvailable,
        AccountDisabled,
        AccessToRoleDenied
    }
}
