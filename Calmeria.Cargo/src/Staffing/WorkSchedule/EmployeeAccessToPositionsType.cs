/*
 * Employee position visibility levels, where FullView is 0 and NotSet comes last at 3.
 */
namespace Calmeria.Cargo.Staffing.WorkSchedule
{
    public enum EmployeeAccessToPositionsType
    {
        FullView = 0,
        OwnDepartment,
        Self,
        NotSet
    }
}
