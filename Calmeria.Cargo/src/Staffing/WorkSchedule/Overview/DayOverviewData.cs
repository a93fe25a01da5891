/*
 * Holds one day's data for an overview row: the date, a holiday name, reserve info, the scheme
 * ids, an approval status and the day's absences.
 */
using System;
using System.Collections.Generic;
using Calmeria.Cargo.ShiftPlan;

namespace Calmeria.Cargo.Staffing.WorkSchedule.Overview
{
    public class DayOverviewData
    {
        public DateTime Date { get; set; }

        public string Holiday { get; set; }
        public ShiftReserve ReserveInfo { get; set; }

        public int? SchemeId { get; set; }
        /// <summary>
        /// When this is null, scheme change tracking uses SchemeId for the production scheme too.
        /// </summary>
        public int? ProductionSchemeId { get; set; }

        public ApprovalStatusEnum? ApprovalStatus { get; set; }

        public List<OverviewAbsence> Absences { get; set; }
    }
}
