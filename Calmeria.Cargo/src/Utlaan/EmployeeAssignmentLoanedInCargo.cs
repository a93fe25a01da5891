using System;

namespace Calmeria.Cargo.Utlaan
{
    [Serializable]
    public class EmployeeAssignmentLoanedInCargo
    {
        #region Properties
        /// <summary>
		/// Employee id of the loaned-in employee assignment.
        /// </summary>
        public Int32 EmployeeId { get; set; }

        /// <summary>
		/// Position id of the loaned-in employee assignment.
        /// </summary>
        public Int64 PositionId { get; set; }

        /// <summary>
        /// Department id of the loaned-in employee assignment.
        /// </summary>
        public Int32 DepartmentId { get; set; }

        /// <summary>
        /// Start date of loan
        /// </summary>
        public DateTime StartDate { get; set; }

        /// <summary>
        /// End date of loan
        /// </summary>
        public DateTime EndDate { get; set; }

        #endregion
    }
}
