using System;

namespace Calmeria.Cargo.Fravaer
{
    /// <summary>
    /// An employee's request to carry vacation over into the requested year, one per employee
    /// and year. It is pending until ApprovedDate and ApprovedBy are set. The property names
    /// match the columns of vacation_transfer_request.
    /// </summary>
    [Serializable]
    public class VacationTransferRequestCargo
    {
        public int EmployeeId { get; set; }

        public int RequestedYear { get; set; }

        public DateTime RequestedDate { get; set; }

        /// <summary>
        /// Days or hours, after the employee's vacation unit.
        /// </summary>
        public double RequestedVacationAmount { get; set; }

        public DateTime? ApprovedDate { get; set; }

        /// <summary>
        /// User id of the approving manager.
        /// </summary>
        public string ApprovedBy { get; set; }

        public string UserComment { get; set; }
    }
}
