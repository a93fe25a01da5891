/*
 * Four absence types numbered 1 to 4; zero names no member.
 */
namespace Calmeria.Cargo
{
    public enum AbsenceTypeEnum
    {
        Sickleave = 1,
        SelfDeclaredSickLeave = 2,
        Vacation = 3,
        Leave = 4
    }
}
