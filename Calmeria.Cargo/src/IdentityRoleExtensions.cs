/*
 * Role-array helpers: IsSuperuser holds only for Manager without Employee, e.g. [Manager] is true,
 * [Manager, Employee] false.
 */
using System.Linq;

namespace Calmeria.Cargo
{
    public static class IdentityRoleExtensions
    {
        public static bool HasRole(this IdentityRole[] roles, IdentityRole role)
        {
            return roles.Any(x => x == role);
        }

        public static bool IsSuperuser(this IdentityRole[] roles)
        {
            return roles.Contains(IdentityRole.Manager) && !roles.Contains(IdentityRole.Employee);
        }

    }
}
