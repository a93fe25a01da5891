/*
 * Builds a new-hire milestone dated at the start date, describing it with a join-from-to text when
 * an end date exists and a join-from text otherwise.
 */
using System;
using Calmeria.Cargo.DashboardWidgets;
using Calmeria.Resources;
using SupportLibrary.Extensions;

namespace Calmeria.Cargo.Enhet
{
    [Serializable]
    public class NewHireMilestoneCargo : MilestoneCargo, IWidgetData
    {
        public NewHireMilestoneCargo(int employeeId, string name, DateTime startDate, DateTime? endDate, string department)
            : base(employeeId, name, MilestoneWidgetType.NewHires, startDate, department,
                   endDate.HasValue ? string.Format(WinTid.WillJoinFromTo, startDate.Date.ToWinTidShortDateString(), endDate.Value.ToWinTidShortDateString()) : string.Format(WinTid.WillJoin, startDate.ToWinTidShortDateString()))
        {
            // A missing end date is stored as DateTime.MinValue, so callers test against that
            // value instead of null.
            EndDate = (endDate == null ? DateTime.MinValue : endDate.Value);
        }

        public DateTime EndDate { get; set; }
    }
}
