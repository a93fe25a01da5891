/*
 * Holds one employee's vacation balance for a widget row. The unit text and the remaining balance
 * are computed on each read.
 */
using Calmeria.Resources; 

namespace  Calmeria.Cargo.DashboardWidgets.WidgetData.VacationBalance {
public class VacationBalanceResult : IWidgetData
    {
        public int EmployeeId { get; set; }
        public string Name { get; set; }
        public string Department { get; set; }
        public int DepartmentId { get; set; }
        public bool VacationCountedInDays { get; set; }
        public string VacationUnit => VacationCountedInDays ? WinTid.Days : WinTid.Hours;
        public decimal TotalVacation { get; set; }
        public decimal UsedVacation {  get; set; }
        /// <summary>
        /// Subtracts planned vacation from the current remaining balance, so 20 - 5 gives 15. The
        /// result can be negative.
        /// </summary>
        public decimal RemainingVacation => CurrentRemainingVacation - PlannedVacation;
        public decimal CurrentRemainingVacation { get; set; }
        public decimal PlannedVacation { get; set; } 
    }
}
