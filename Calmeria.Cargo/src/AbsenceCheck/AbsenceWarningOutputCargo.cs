/*
 * Holds one absence warning or error for an employee; it is filled either property by property
 * after the parameterless constructor or all at once by the full constructor.
 */
using System;

namespace Calmeria.Cargo.AbsenceCheck
{
    /// <summary>
    /// One warning or error line for an employee's absence from a given date, with a Processed
    /// marker.
    /// </summary>
    [Serializable]
    public class AbsenceWarningOutputCargo
    {
        public long ExternalEmployeeId { get; set; }
        public int AbsenceCode { get; set; }
        public DateTime AbsenceFromDate { get; set; }
        public string EmployeeName { get; set; }
        public string ErrorMessage { get; set; }
        public DateTime ErrorDate { get; set; }
        public int Processed { get; set; }
        public int EmployeeId { get;set; }

        /// <summary>
        /// Leaves every property at its default, so the string properties stay null until they are
        /// set.
        /// </summary>
        public AbsenceWarningOutputCargo()
        {
                
        }

        /// <summary>
        /// If processed is omitted, Processed is set to 0, the same value the parameterless
        /// constructor leaves it at.
        /// </summary>
        public AbsenceWarningOutputCargo(int employeeId, long externalEmployeeId, int absenceCode, DateTime absenceFromDate,
            string employeeName, string errorMessage, DateTime errorDate, int processed = 0)
        {
            EmployeeId = employeeId;
            ExternalEmployeeId = externalEmployeeId;
            AbsenceCode = absenceCode;
            AbsenceFromDate = absenceFromDate;
            EmployeeName = employeeName;
            ErrorMessage = errorMessage;
            ErrorDate = errorDate;
            Processed = processed;
        }
    }
}
