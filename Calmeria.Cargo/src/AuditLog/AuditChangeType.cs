/*
 * Explicit values 0 to 2 stay fixed even if members are reordered.
 */
namespace Calmeria.Cargo.AuditLog
{
    public enum AuditChangeType
    {
        Add = 0,

        Update = 1,

        Delete = 2,
    }
}
