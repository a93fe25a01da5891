/*
 * Builds a work-anniversary milestone on the anniversary date; the description uses a dedicated
 * one-year text when years of service is 1 and a formatted years text for any other count,
 * including 0.
 */
using System;
using Calmeria.Cargo.DashboardWidgets;
using Calmeria.Resources;

namespace Calmeria.Cargo.Enhet
{
    [Serializable]
    public class WorkAnniversaryMilestoneCargo : MilestoneCargo, IWidgetData
    {
        public WorkAnniversaryMilestoneCargo(int employeeId, string name, DateTime anniversaryDate, int yearsOfService, string department)
            : base(employeeId, name, MilestoneWidgetType.WorkAnniversary, anniversaryDate, department, yearsOfService == 1 ? WinTid.EmployedForOneYear : string.Format(WinTid.YearsOfService, yearsOfService))
        {
            YearsOfService = yearsOfService;
        }

        public int YearsOfService { get; set; }
    }
}
