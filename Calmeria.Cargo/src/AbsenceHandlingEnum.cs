/*
 * Two explicit codes, 1001 and 1002; no member is 0, so default(AbsenceHandlingEnum) matches
 * neither.
 */
namespace Calmeria.Cargo
{
    public enum AbsenceHandlingEnum
    {
        AbsenceLimitsByNormaltime = 1001,
        SumOfAbsenceAndNormaltimeLimit = 1002
    }
}
