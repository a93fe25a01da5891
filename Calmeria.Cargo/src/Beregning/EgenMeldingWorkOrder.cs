using System;

namespace Calmeria.Cargo.Beregning
{
    /// <summary>
    /// A work order to queue up a self declaration check request to determine
    /// if an employee has exceeded the allocation rights for a given absence
    /// code as defined in the Documentation.
    /// </summary>
    [System.Serializable]
    public class EgenMeldingWorkOrder : CalculationWorkOrder
    {
        private const string Command = "HENTANTALLBRUKT";

        /// <summary>
        /// The absence code to check sick leave rights on.
        /// </summary>
        public int AbsenceCode { get; private set; }

        public EgenMeldingWorkOrder(long employeeNumber, DateTime date, int absenceCode) : base(employeeNumber, date)
        {
            this.AbsenceCode = absenceCode;
        }

        /// <inheritdoc />
        public override string GetCommand()
        {
            // This command adds the absence code as a fourth field, for example "HENTANTALLBRUKT
            // 1234 05032024 7". It hides the base command rather than appending to it.
            return $"{Command} {EmployeeNumber} {Date.Date.ToString("ddMMyyyy")} {AbsenceCode}";
        }
    }
}
