/*
 * Carries a vacation hours balance for one position and date, with optional day results, employee
 * id and calculation state. Three constructors fill progressively more of the eight settable
 * properties.
 */
using System;

namespace Calmeria.Cargo.Resultat
{
    [Serializable]
    public class VacationHoursBalanceCargo
    {
        public VacationHoursBalanceCargo() { }

        /// <summary>
        /// Sets only the correlation id, position id, date and out hours; ResultOutDays,
        /// ResultDays, EmployeeId and CalculationState stay 0.
        /// </summary>
        public VacationHoursBalanceCargo(string positionCorrelationId, long positionId, DateTime date, double resultOutHours)
        {
            PositionCorrelationId = positionCorrelationId;
            PositionId = positionId;
            Date = date;
            ResultOutHours = resultOutHours;
        }

        /// <summary>
        /// Fills all eight properties. resultOutDays and resultDays are adjacent doubles, so
        /// swapping them compiles silently.
        /// </summary>
        public VacationHoursBalanceCargo(string positionCorrelationId, long positionId, DateTime date, double resultOutHours, double resultOutDays, 
            double resultDays, int employeeId, int calculationState)
        {
            PositionCorrelationId = positionCorrelationId;
            PositionId = positionId;
            Date = date;
            ResultOutHours = resultOutHours;
            ResultOutDays = resultOutDays;
            ResultDays = resultDays;
            EmployeeId = employeeId;
            CalculationState = calculationState;
        }

        public string PositionCorrelationId { get; set; }
        public long PositionId { get; set; }
        public DateTime Date { get; set; }
        public double ResultOutHours { get; set; }
        public double ResultOutDays { get; set; }
        public double ResultDays {get; set;}
        public int EmployeeId { get; set; }
        public int CalculationState { get; set; }
    }
}
