/*
 * Builds the one-line text command for an absence check, adding a short absence code to the
 * employee number and date held by the base work order.
 */
using System;

namespace Calmeria.Cargo.Beregning
{
    [Serializable]
    public class AbsenceWorkOrder : CalculationWorkOrder
    {
        public short AbsenceCode { get; private set; }
        
        const string Command = "SJEKKFRAV";

        public AbsenceWorkOrder(long employeeNumber, DateTime date, short absenceCode) : base(employeeNumber, date)
        {
            AbsenceCode = absenceCode;
        }
        
        public override string GetCommand()
        {
            // The time of day is dropped and the date is written as day, month and four-digit year
            // with no separators, followed by the code.
            return $"{Command} {EmployeeNumber} {Date.Date:ddMMyyyy} {AbsenceCode}";
        }
    }
}
