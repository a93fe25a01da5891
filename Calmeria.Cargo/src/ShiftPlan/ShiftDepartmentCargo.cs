using System;
using ProtoBuf;

namespace Calmeria.Cargo.ShiftPlan
{
    /// <summary>
    /// A wrapper for the id of a ShiftCargo and a department
    /// </summary>
    [Serializable()]
    public class ShiftDepartmentCargo
    {
        /// <summary>
        /// Constructor used by LoadAll method
        /// </summary>
        /// <param name="shiftId">The id of the shift</param>
        /// <param name="departmentId">The id of the department the shift the department attached to</param>
        public ShiftDepartmentCargo(long shiftId, int departmentId)
        {
            // No check is made that the shift and department belong together.
            ShiftId = shiftId;
            DepartmentId = departmentId;
        }

        /// <summary>
        /// Parameterless constructor for serializers; both ids are 0 until they are set.
        /// </summary>
        public ShiftDepartmentCargo() { }

        public long ShiftId { get; set; }

        public int DepartmentId { get; set; }
    }
}
