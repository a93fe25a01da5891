using System;
using System.Collections.Generic;

namespace Calmeria.Cargo.ShiftPlan
{
    /// <summary>
    /// Cargo class for sending a shift request to a set of employees
    /// </summary>
    [Serializable()]
    public class ShiftRequestModel
    {
        /// <summary>
        /// Contains information on the positions this new shift shall be visible to.
        /// Should always contain at least one element...
        /// </summary>
        public List<ShiftDepartmentCargo> Departments { get; set; }

        /// <summary>
        /// Contains the competences of the DepartmentId this cargo will be visible
        /// to the employee on.
        /// Should contain at least one element.
        /// </summary>
        public List<ShiftCompetenceCargo> Competences { get; set; }

        /// <summary>
        /// Whether this substitution should be published or not
        /// </summary>
        public bool Publish { get; set; }

        /// <summary>
        /// The schema the shift had before the request, kept apart from NewSelectedSchema so both
        /// can be compared.
        /// </summary>
        public ShiftSchemaModel OriginalSchema { get; set; }

        public ShiftSchemaModel NewSelectedSchema { get; set; }
    }
}
