/*
 * Absence code filter contexts numbered from 1, so the default value 0 names no member.
 */
namespace Calmeria.Cargo.Fravaer
{
    public enum AbsenceCodeFilterEnum
    {
        Registration = 1,
        Maintenance = 2,
        Absence = 3,
        SickLeave = 4,
        AbsenceOverlaps = 5
    }
}
