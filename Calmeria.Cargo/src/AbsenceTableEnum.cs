/*
 * Six absence tables with implicit values 0 to 5, in declaration order.
 */
namespace Calmeria.Cargo
{
    public enum AbsenceTableEnum
    {
        AbsenceCheckLeave,
        SelfDeclared,
        SickByDoctor,
        SickChild,
        Vacation,
        VacationWithoutPay
    }
}
