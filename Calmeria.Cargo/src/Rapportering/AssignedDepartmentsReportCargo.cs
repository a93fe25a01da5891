/*
 * Holds one row of the assigned departments report, linking a user to a department and an
 * assignment method, as settable properties with no logic.
 */
using System;

namespace Calmeria.Cargo.Rapportering
{
    [Serializable]
    public class AssignedDepartmentsReportCargo
    {
        public String UserId { get; set; }
        public String UserName { get; set; }
        public Int32 DepartmentId { get; set; }
        public String DepartmentIdAlpha { get; set; }
        public String DepartmentName { get; set; }
        public Int64 ExternalEmployeeid { get; set; }
        public Int32 AssignmentMethod { get; set; }

        public AssignedDepartmentsReportCargo()
        {
            
        }

        /// <summary>
        /// Takes externalEmployeeId third, ahead of the department values and unlike the property
        /// order, so positional calls must follow this parameter order.
        /// </summary>
        public AssignedDepartmentsReportCargo(String userId, String userName, Int64 externalEmployeeId, Int32 departmentId, 
                                              String departmentIdAlpha, String departmentName, Int32 assignmentMethod)
        {
            UserId = userId;
            UserName = userName;
            ExternalEmployeeid = externalEmployeeId;
            DepartmentId = departmentId;
            DepartmentIdAlpha = departmentIdAlpha;
            DepartmentName = departmentName;
            AssignmentMethod = assignmentMethod;
        }        
    }
}
