/*
 * Three scopes numbered 1 to 3; zero names no member.
 */
namespace Calmeria.Cargo
{
    public enum OvertimeAppliesTo
    {
        WholeDay = 1,
        BeforeWorkHours = 2,
        AfterWorkHours = 3,
    }
}
