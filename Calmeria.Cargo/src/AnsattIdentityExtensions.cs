/*
 * Builds an AnsattIdentity from an employee and one of their positions: person data comes from the
 * employee, setup ids and description from the position.
 */
using Calmeria.Cargo.Ansatt;

namespace Calmeria.Cargo
{
    public static class AnsattIdentityExtensions
    {
        /// <summary>
        /// passwordExpires defaults to -1 and becomes the identity's password deadline.
        /// </summary>
        public static AnsattIdentity ToAnsattIdentity(this EmployeeCargo employee, EmployeePositionCargo position, IdentityRole[] roles, int passwordExpires = -1, IdentityRole activeRole = IdentityRole.Employee)
        {
            return new AnsattIdentity(employee.Name, position.PositionId, employee.Username, employee.Password, position.SetupId,
                position.ProjectSetupId, passwordExpires, employee.EmployeeId, roles, position.Description, activeRole);
        }
    }

}
