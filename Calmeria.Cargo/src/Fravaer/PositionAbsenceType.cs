/*
 * Absence sources for a position, with implicit values 0 to 3.
 */
namespace Calmeria.Cargo.Fravaer
{
    public enum PositionAbsenceType
    {
        planned_absence,
        sick_leave,
        absence_result_calculated,
        absence_registration
    }
}
