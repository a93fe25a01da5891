/*
 * Carries one assignment row for an employee position: names, department, description, read-only
 * and disabled flags, and the assignment type. The parameterless constructor lets serializers
 * build it, while the full constructor trims the department and description text. The assignment
 * type's display text is looked up from resource strings each time AssignmentTypeName is read.
 */
using Calmeria.Resources;
using System;

namespace Calmeria.Cargo.Assignments
{
    [Serializable]
    public class PositionAssignmentModel
    {
        public PositionAssignmentModel()
        {

        }

        public PositionAssignmentModel(long extEmpId, int empId, long positionId, string firstName, string lastName, string department, string description, bool disabled, int deptId, bool readOnly, PositionAssignmentType type, bool accessElevatedFromAuth)
        {
            ExtEmpId = extEmpId;
            EmpId = empId;
            PositionId = positionId;
            FirstName = firstName;
            LastName = lastName;
            // The null-conditional trim keeps a null department or description null instead of
            // throwing.
            Department = department?.Trim();
            Description = description?.Trim();
            Disabled = disabled;
            DeptId = deptId;
            ReadOnly = readOnly;
            Type = type;
            AccessElevatedFromAuth = accessElevatedFromAuth;
        }

        public long ExtEmpId { get; set; }
        public int EmpId { get; set; }
        public long PositionId { get; set; }

        public string FirstName { get; set; }

        public string LastName { get; set; }

        /// <summary>
        /// Last name comes first, separated by one space: FirstName "A" and LastName "B" give "B
        /// A". A null part becomes empty, so a missing first name leaves a trailing space.
        /// </summary>
        public string FullName { get { return LastName + " " + FirstName; } }

        public string Department { get; set; }

        public string Description { get; set; }

        public bool Disabled { get; set; }

        public int DeptId { get; set; }

        public bool ReadOnly { get; set; }

        public PositionAssignmentType Type { get; set; }
        public string AssignmentTypeName
        {
            get
            {
                return GetAssignmentTypeName(Type);
            }
        }

        public static string GetAssignmentTypeName(PositionAssignmentType type)
        {
            switch (type)
            {
                case PositionAssignmentType.ExplicitAssignment:
                    return WinTid.ExplicitAssignment;

                case PositionAssignmentType.FromAccessToEmployee:
                    return WinTid.FromAccessToEmployee;

                case PositionAssignmentType.FromAuth:
                    return WinTid.FromAuthorizationAssignment;

                default:
                    // Any value other than the three mapped here throws, so a new assignment type
                    // needs a case before AssignmentTypeName can be read for it.
                    throw new NotImplementedException();
            }
        }

        public bool AccessElevatedFromAuth { get; set; }

        public bool ReadOnlyDisabled { get; set; }
    }
}
