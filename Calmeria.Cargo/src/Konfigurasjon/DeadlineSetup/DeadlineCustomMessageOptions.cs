/*
 * Carries the optional inputs for building a custom deadline message: a deadline date, an approval
 * interval, a deadline type and period options. Each constructor fills only the members it takes
 * and leaves the rest null, so a reader can tell which input was supplied by checking which
 * nullable member has a value. The period options class holds a setup id, a period type and
 * setting, and a map from integer keys to lists of labelled intervals.
 */
using SupportLibrary.SupportLib;
using System;
using System.Collections.Generic;

namespace Calmeria.Cargo.Konfigurasjon.DeadlineSetup
{
    [Serializable]
    public class DeadlineCustomMessageOptions
    {
        public DateTime? DeadlineDate { get; set; }

        public DateTimeInterval? ApprovalPeriod { get; set; }

        public DeadlineType? DeadlineType { get; set; }

        public DeadlineCustomMessagePeriodOptions PeriodOptions { get; set; }

        public DeadlineCustomMessageOptions() { }

        public DeadlineCustomMessageOptions(DateTime date)
        {
            DeadlineDate = date;
        }

        public DeadlineCustomMessageOptions(DateTime date, DeadlineCustomMessagePeriodOptions periodOptions)
        {
            DeadlineDate = date;
            PeriodOptions = periodOptions;
        }

        public DeadlineCustomMessageOptions(DeadlineType deadlineType)
        {
            DeadlineType = deadlineType;
        }

        public DeadlineCustomMessageOptions(DateTimeInterval approvalPeriod)
        {
            ApprovalPeriod = approvalPeriod;
        }
    }

    [Serializable]
    public class DeadlineCustomMessagePeriodOptions
    {
        public DeadlineCustomMessagePeriodOptions() { }

        /// <summary>
        /// Stores the given map as passed, with no null or key check; the parameterless constructor
        /// leaves PeriodMap null.
        /// </summary>
        public DeadlineCustomMessagePeriodOptions(PeriodTypeEnum periodType, PeriodSettingEnum periodSetting, int setupId, Dictionary<int, List<KeyValuePair<string, DateTimeInterval>>> periodMap)
        {
            PeriodType = periodType;
            PeriodSetting = periodSetting;
            SetupId = setupId;
            PeriodMap = periodMap;
        }

        public int SetupId { get; set; }

        public PeriodTypeEnum PeriodType { get; set; }

        /// <summary>
        /// Each integer key maps to a list of string/interval pairs, so one key can carry several
        /// labelled intervals.
        /// </summary>
        public Dictionary<int, List<KeyValuePair<string, DateTimeInterval>>> PeriodMap { get; set; }

        public PeriodSettingEnum PeriodSetting { get; set; }
    }
}
