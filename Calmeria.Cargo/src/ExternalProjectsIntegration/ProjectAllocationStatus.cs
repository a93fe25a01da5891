/*
 * Approval state as byte flags, so values combine, for example EmployeeApproved|ManagerApproved =
 * 3; NotApproved is 0 and means no flag is set.
 */
namespace Calmeria.Cargo.ExternalProjectsIntegration
{
    using System;

    [Flags]
    public enum ProjectAllocationStatus : byte
    {
        NotApproved = 0,
        EmployeeApproved = 1,
        ManagerApproved = 2,
        Disapproved = 4
    }
}
