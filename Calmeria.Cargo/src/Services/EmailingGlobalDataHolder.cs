using System;
using System.Collections.Generic;
using Calmeria.Cargo.Ansatt;
using Calmeria.Cargo.Grunndata;
using Calmeria.Cargo.Konfigurasjon.DeadlineSetup;
using SupportLibrary.SupportLib;

namespace Calmeria.Cargo.Services
{
    public class EmailingGlobalDataHolder
    {
        /// <summary>
        /// Mapping containing users of API and positions they can administrate
        /// </summary>
        public Dictionary<string, List<long>> BrukerAssignmentMapping { get; set; }

        /// <summary>
        /// Wage group assignments with their dates
        /// </summary>
        public Dictionary<long, List<KeyValuePair<int, DateTime>>> WageGroupAssignmentMap { get; set; }

        /// <summary>
        /// Wage groups
        /// </summary>
        public Dictionary<int, LonnsgruppeCargo> WageGroupMap { get; set; }

        /// <summary>
        /// Data for periods and year changes
        /// </summary>
        public Dictionary<int, List<KeyValuePair<string, DateTimeInterval>>> PeriodDataMap { get; set; }

        /// <summary>
        /// Deadline setups that are not deleted
        /// </summary>
        public Dictionary<int, DeadlineSetupCargo> DeadlineSetups { get; set; }

        /// <summary>
        /// Mapping from employeeid to the positions associated with each of these
        /// </summary>
        public Dictionary<int, Dictionary<long, PositionsCorrelationIdAndEmploymentDates>> PositionsMap { get; set; }

        /// <summary>
        /// Keyed by position, then by date, giving the approval status of each calculated day.
        /// </summary>
        public Dictionary<long, Dictionary<DateTime, ApprovalStatusEnum>> AllCalculatedDaysMap { get; set; }
    }
}
