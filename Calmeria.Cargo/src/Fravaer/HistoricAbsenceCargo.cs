/*
 * Holds one employee's absence on one date: the absence code and result, plus optional in and out
 * registration times.
 */
using System;

namespace Calmeria.Cargo.Fravaer
{
    [Serializable]
    public class HistoricAbsenceCargo
    {
        /// <summary>
        /// Takes an int employee id, which is widened into the long EmployeeId.
        /// </summary>
        public HistoricAbsenceCargo(int employeeId, DateTime date, int absenceCode, double absenceResult)
        {
            EmployeeId = employeeId;
            Date = date;
            AbsenceCode = absenceCode;
            AbsenceResult = absenceResult;
        }
        /// <summary>
        /// Leaves AbsenceCode and AbsenceResult at 0 and both registration times null.
        /// </summary>
        public HistoricAbsenceCargo(long employeeId, DateTime date)
        {
            EmployeeId = employeeId;
            Date = date;
        }

        public long EmployeeId { get; set; }
        public DateTime Date { get; set; }
        public DateTime? InRegistration { get; set; }
        public DateTime? OutRegistration { get; set; }
        public int AbsenceCode { get; set; }
        public double AbsenceResult { get; set; }
    }
}
