/*
 * Seven identity kinds, implicitly numbered from Internal as 0 to Support as 6.
 */
namespace Calmeria.Cargo.AuditLog
{
    public enum IdentityType
    {
        Internal,
        External,
        Employee,
        Superuser,
        Gateway,
        PositionAndRoleSelector,
        Support
    }
}
