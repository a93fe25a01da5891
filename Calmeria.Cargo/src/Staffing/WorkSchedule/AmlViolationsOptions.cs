/*
 * Bundles the input for an AML violation check: the rows to check plus either overview settings (a
 * date range) or template settings (a setup id and a template id). Each of the two static
 * factories fills Rows and exactly one of OverviewOptions or TemplateOptions, leaving the other
 * null, so the mode can be told by which one is set. Neither factory sets Filters, so it stays
 * null until a caller assigns it.
 */
using SupportLibrary.SupportLib;
using System;
using System.Collections.Generic;

namespace Calmeria.Cargo.Staffing.WorkSchedule
{
    public class AmlViolationsOptions
    {
        public static AmlViolationsOptions ForOverview(List<WorkScheduleRowForAml> rows, DateTime startDate, DateTime endDate)
        {
            return new AmlViolationsOptions
            {
                Rows = rows,
                OverviewOptions = new AmlOverviewViolationOptions
                {
                    StartDate = startDate,
                    EndDate = endDate
                }
            };
        }

        /// <summary>
        /// templateId is -1 when not passed. The factory always writes a value, so the nullable
        /// TemplateId is never left null by this path.
        /// </summary>
        public static AmlViolationsOptions ForTemplate(List<WorkScheduleRowForAml> rows, int amlSetupId, long templateId = -1)
        {
            return new AmlViolationsOptions
            {
                Rows = rows,
                TemplateOptions = new AmlTemplateViolationOptions
                {
                    AmlSetupId = amlSetupId,
                    TemplateId = templateId,
                }
            };
        }

        public List<WorkScheduleRowForAml> Rows { get; set; }
        public AmlOverviewViolationOptions OverviewOptions { get; set; }
        public AmlTemplateViolationOptions TemplateOptions { get; set; }

        public AmlViolationFilters Filters { get; set; }
    }

    public class AmlViolationFilters
    {
        public List<int> DepartmentIds { get; set; }
        public List<int> FirmIds { get; set; }

        /// <summary>
        /// Option for whether or not to keep AML results without any violations on them. This is most relevant for RPC:AmlOverview
        /// </summary>
        public bool KeepResultsWithoutViolations { get; set; }
    }

    public class AmlOverviewViolationOptions
    {
        /// <summary>
        /// ForOverview does not set this, so it stays 0 unless a caller assigns it.
        /// </summary>
        public int NrOfWeeksForBuffer { get; set; }
        public DateTime StartDate { get; set; }
        public DateTime EndDate { get; set; }
    }

    public class AmlTemplateViolationOptions
    {
        public long? TemplateId { get; set; }
        public int AmlSetupId { get; set; }
        /// <summary>
        /// For if template start should be modified
        /// </summary>
        public int StartDayNr { get; set; }
        /// <summary>
        /// For if template end should be modified
        /// </summary>
        public int EndDayNr { get; set; }
    }
}
