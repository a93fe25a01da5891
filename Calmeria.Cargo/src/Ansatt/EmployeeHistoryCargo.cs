/*
 * Plain serializable record of one employee's year, with a sick-child counting mode and total for
 * that year.
 */
using System;

namespace Calmeria.Cargo.Ansatt
{
    [Serializable]
    public class EmployeeHistoryCargo
    {
        /// <summary>
        /// Leaves every property at its default of zero.
        /// </summary>
        public EmployeeHistoryCargo() { }

        public EmployeeHistoryCargo(int employeeId, int historyYear, int sickChildCountedMode, double sickChildTotal)
        {
            this.EmployeeId = employeeId;
            this.HistoryYear = historyYear;
            this.SickChildCountedMode = sickChildCountedMode;
            this.SickChildTotal = sickChildTotal;
        }

        public int EmployeeId { get; set; }
        public int HistoryYear { get; set; }
        public int SickChildCountedMode { get; set; }
        public double SickChildTotal { get; set; }
    }
}
