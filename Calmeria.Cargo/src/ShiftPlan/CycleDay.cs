/*
 * Models one numbered day of a repeating cycle, with mustering and production scheme numbers and
 * names, and derives its week from the day number on every read. Audit logging pairs GetAuditData
 * with an exclusion list, which the derived class extends with its week-rest flag.
 */
using System.Collections.Generic;
using Calmeria.Cargo.AuditLog;
using System;

namespace Calmeria.Cargo.ShiftPlan
{
    public class CycleDay : IAuditable, IEquatable<CycleDay>
    {
        #region public properties

        public string MusteringSchemeName { get; set; }
        public string ProductionSchemeName { get; set; }

        public int DayNr { get; set; }
        public int WeekNr => GetWeekNumberFromDayNumber();

        public string Time { get; set; }
        public int MusteringScheme { get; set; } = int.MinValue;
        public int ProductionScheme { get; set; } = int.MinValue;

        #endregion

        public CycleDay()
        {
        }

        public CycleDay(int dayNr, int musteringSchemeNr, int prodSchemeNr)
        {
            DayNr = dayNr;
            MusteringScheme = musteringSchemeNr;
            ProductionScheme = prodSchemeNr;
        }

        #region private methods

        //Calculate which weeknr the given daynr is in within the given schading cycle
        private int GetWeekNumberFromDayNumber()
        {
            // Decimal division keeps the fraction, so Ceiling rounds up: days 1 to 7 give week 1,
            // day 8 gives week 2, and day 0 gives week 0.
            return (int) Math.Ceiling((decimal) DayNr / 7);
        }

        public bool Equals(CycleDay other)
        {
            // Equality rests on DayNr alone, so days with different schemes compare equal.
            return DayNr == other.DayNr;
        }

        public Dictionary<AuditLogDataKey, object> GetAuditData()
        {
            return this.GetProperties();
        }

        public string[] ListPropertiesExcludedFromAudit()
        {
            return new[] { "MusteringSchemeName", "ProductionSchemeName", "Time" };
        }

        #endregion
    }

    public class CycleDayWithWeekFollow : CycleDay, IAuditable
    {
        #region Public properties

        public bool WeekRestRuleFollowed { get; set; }

        #endregion

        /// <summary>
        /// Declared with new, and IAuditable is re-listed on the class. Calls through IAuditable or
        /// this type get the extended list, while calls through a CycleDay reference still get the
        /// base list.
        /// </summary>
        public new string[] ListPropertiesExcludedFromAudit()
        {
            var excludedProperties = new List<string>(base.ListPropertiesExcludedFromAudit());
            excludedProperties.Add("WeekRestRuleFollowed");
            return excludedProperties.ToArray();
        }
    }
}
