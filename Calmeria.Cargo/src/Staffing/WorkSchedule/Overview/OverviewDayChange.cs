/*
 * Records one change to a position's day: either a new shift type, optionally with the type it had
 * before, or new mustering and production schemes. The constructor chosen fixes the change type.
 */
using System;
using Newtonsoft.Json;

namespace Calmeria.Cargo.Staffing.WorkSchedule.Overview
{
    public class OverviewDayChange
    {
        /// <summary>
        /// Builds a shift type change; the scheme fields stay null.
        /// </summary>
        public OverviewDayChange(DateTime date, int shiftTypeId)
        {
            Date = date;
            ShiftTypeId = shiftTypeId;
            ChangeType = DayChangeType.ShiftType;
        }
        
        /// <summary>
        /// Builds a scheme change; ShiftTypeId stays null.
        /// </summary>
        public OverviewDayChange(DateTime date, int musteringScheme, int productionScheme)
        {
            Date = date;
            MusteringScheme = musteringScheme;
            ProductionScheme = productionScheme;
            ChangeType = DayChangeType.Scheme;
        }

        public DateTime Date { get; set; }
        public int? ShiftTypeId { get; set; }
        public int? BeforeShiftTypeId { get; set; }
        public int? ManualSchemeOverride { get; set; }
        public int? MusteringScheme { get; set; }
        public int? ProductionScheme { get; set; }
        /// <summary>
        /// Set only by the constructors, so it always matches the constructor that filled the other
        /// fields.
        /// </summary>
        public DayChangeType ChangeType { get; private set; }
    }
}
