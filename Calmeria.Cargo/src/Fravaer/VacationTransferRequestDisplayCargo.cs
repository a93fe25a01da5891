using System;

namespace Calmeria.Cargo.Fravaer
{
    /// <summary>
    /// A pending request shown to a manager, with the employee's name and vacation balance.
    /// VacationPlanned and VacationRemainingAfterPlanned are filled in by the service.
    /// </summary>
    [Serializable]
    public class VacationTransferRequestDisplayCargo : VacationTransferRequestCargo
    {
        public string FirstName { get; set; }

        public string LastName { get; set; }

        public bool VacationCountedInDays { get; set; }

        public double VacationAllowanceCurrent { get; set; }

        public double VacationTaken { get; set; }

        public double VacationRemaining { get; set; }

        public double VacationPlanned { get; set; }

        public double VacationRemainingAfterPlanned { get; set; }
    }
}
