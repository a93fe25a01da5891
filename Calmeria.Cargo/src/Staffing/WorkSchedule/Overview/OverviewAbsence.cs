/*
 * Describes one absence as shown on a day of the overview. Its time of day and approval only apply
 * to some types. The JsonIgnore properties give the absence's full date range, which IsOnDate uses
 * to decide whether it covers a given date.
 */
using System;
using Newtonsoft.Json;
using SupportLibrary.SupportLib;

namespace Calmeria.Cargo.Staffing.WorkSchedule.Overview
{
    public class OverviewAbsence
    {
        public Guid Id { get; set; }
        public string Name { get; set; }

        public AbsenceApprovalStatus ApprovalStatus { get; set; }
        /// <summary>
        /// Only planned absences carry an approval status.
        /// </summary>
        public bool HasApprovalStatus => Type == OverviewAbsenceType.Planned;

        public string FromTime { get; set; }
        public string ToTime { get; set; }
        /// <summary>
        /// Having no from and no to time is what marks the absence as covering the whole day.
        /// </summary>
        public bool IsAllDayAbsence => FromTime == null && ToTime == null;

        public double? SickLeavePercent { get; set; }

        public OverviewAbsenceType Type { get; set; }

        public int AbsenceCodeId { get; set; }
        
        /// <summary>
        /// Sets only the type; every other property keeps its default.
        /// </summary>
        public static OverviewAbsence ForRegistration()
        {
            return new OverviewAbsence
            {
                Type = OverviewAbsenceType.Registration,
            };
        }

        /// <summary>
        /// These three properties stay server-side and are left out of JSON output.
        /// </summary>
        [JsonIgnore]
        public string Description { get; set; }
        [JsonIgnore]
        public DateTime? FromDateTime { get; set; }
        [JsonIgnore]
        public DateTime? ToDateTime { get; set; }

        /// <summary>
        /// A null start counts as covering every date. Otherwise the start day must be on or before
        /// the date, and the end must either equal the constant's value or fall on or after the
        /// date. Example: from day 3 at 10:00 to day 5 at 08:00 covers days 3, 4 and 5. Pass a
        /// midnight value, because a time of day on the last day falls past the end's date part.
        /// </summary>
        public bool IsOnDate(DateTime date)
        {
            return FromDateTime == null || (FromDateTime.Value.Date <= date && (ToDateTime == PublicConstants.DATETIME_MINVALUE_FOR_WINTID() || (ToDateTime.HasValue && ToDateTime.Value.Date >= date)));
        }
    }
}
