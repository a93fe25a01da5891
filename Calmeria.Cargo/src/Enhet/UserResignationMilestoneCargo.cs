/*
 * Builds a resignation milestone dated at the end date, describing it with the employment start
 * date, and stores years of service.
 */
using System;
using Calmeria.Cargo.DashboardWidgets;
using Calmeria.Resources;
using SupportLibrary.Extensions;

namespace Calmeria.Cargo.Enhet
{
    [Serializable]
    public class UserResignationMilestoneCargo : MilestoneCargo, IWidgetData
    {
        public UserResignationMilestoneCargo(int employeeId, string name, DateTime startDate, DateTime endDate, string department)
            : base(employeeId, name, MilestoneWidgetType.Resignations, endDate, department, string.Format(WinTid.EmployedSince, startDate.Date.ToWinTidShortDateString()))
        {
            // Counts calendar years only, by subtracting the year parts: a start late in one year
            // and an end early in the next give 1.
            YearsOfService = endDate.Year - startDate.Year;
        }

        public int YearsOfService { get; set; }

        private static string GetDescription(int yearsOfService)
        {
            if (yearsOfService == 1)
            {
                return WinTid.ResignationAfterOneYear;
            }

            if (yearsOfService <= 1)
            {
                return WinTid.Resigns;
            }

            return string.Format(WinTid.ResignationAfterXYears, yearsOfService);
        }
    }
}
