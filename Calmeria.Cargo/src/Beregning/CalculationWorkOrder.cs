using System;

namespace Calmeria.Cargo.Beregning
{
    /// <summary>
    /// A work order to queue calculations to be manually calculated for a 
    /// given employee.
    /// </summary>
    [System.Serializable]
    public class CalculationWorkOrder : WorkOrder
    {
        private const string Command = "BEREGNINNLES";

        /// <summary>
        /// The employees for which the order is being generated.
        /// </summary>
        public long EmployeeNumber { get; private set; }

        /// <summary>
        /// The date for which the calculation must be performed.
        /// </summary>
        public DateTime Date { get; private set; }

        public CalculationWorkOrder(long employeeNumber, DateTime date)
        {
            EmployeeNumber = employeeNumber;
            Date = date;
        }

        /// <inheritdoc />
        public override string GetCommand()
        {
            // The resulting command looks like "BEREGNINNLES 1234 05032024". The time of day is
            // dropped and the date is formatted with the current culture's calendar.
            return $"{Command} {EmployeeNumber} {Date.Date.ToString("ddMMyyyy")}";
        }
    }
}
