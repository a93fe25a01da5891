/*
 * Carries a Guid and an end date as an ICalculationAction. The constructor keeps only the date
 * part, so the stored time is midnight.
 */
using System;

namespace Calmeria.Cargo.Beregning
{
    [Serializable]
    public class SetEndDateOnPlannedAbsenceAction : ICalculationAction
    {
        public Guid UnikId { get; set; }
        public DateTime NewEndDate { get; set; }

        public SetEndDateOnPlannedAbsenceAction(Guid unikId, DateTime newEndDate)
        {
            this.UnikId = unikId;
            this.NewEndDate = newEndDate.Date;
        }
    }
}
