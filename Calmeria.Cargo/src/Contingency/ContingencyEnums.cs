/*
 * Three enums, each numbered implicitly from 0 in declaration order, so reordering members changes
 * their integer values.
 */
namespace Calmeria.Cargo.Contingency
{
    public enum AreaManagerStatus
    {
        NotAvailable,
        Available
    }

    public enum EmployeeStatus
    {
        In,
        CheckedInAtMeetingPoint
    }

    public enum RoleInFirm
    {
        FireProtectionManager,
        ResourcePerson,
        MeetingPointManager,
        IndustrialProtectionFire,
        IndustrialProtectionMedical
    }
}
