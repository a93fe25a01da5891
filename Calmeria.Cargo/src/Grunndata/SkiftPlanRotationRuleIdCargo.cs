/*
 * Two serializable models pair an overtime rule id with a list of day type id and general rule id
 * pairs.
 */
namespace Calmeria.Cargo.Grunndata
{
    using System;
    using System.Collections.Generic;

    // Class for overtime rule
    [Serializable()]
    public class OvertimeRuleIdModel
    {
        public int OvertimeRuleId { get; set; }
        /// <summary>
        /// Not initialized, so it is null until a caller assigns a list.
        /// </summary>
        public List<WeekdayOvertimeRuleIdModel> WeekdayIdsList { get; set; }
    }

    [Serializable()]
    public class WeekdayOvertimeRuleIdModel
    {
        public int DayTypeId { get; set; }
        public int OtRuleGeneralId { get; set; }
    }
}
