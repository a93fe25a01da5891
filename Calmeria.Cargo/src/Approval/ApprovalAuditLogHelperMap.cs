/*
 * Carries the inputs for an approval audit log entry: positions, date range, per-day approval data
 * before and after a change, job number, name and the approval level applied. Data only, no logic.
 */
using Calmeria.Cargo.Fravaer;
using Calmeria.Cargo.Prosjekt;
using SupportLibrary.SupportLib;
using System.Collections.Generic;

namespace Calmeria.Cargo.Approval
{
    public class ApprovalAuditLogHelperMap
    {
        public IEnumerable<long> PositionsIdList { get; set; }
        public DateTimeInterval DateRange { get; set; }
        public List<ProjectApprovalDataForDay> OriginalList { get; set; }
        public List<ProjectApprovalDataForDay> UpdatedList { get; set; }
        public long JobNr { get; set; }
        public string Name { get; set; }
        public ApprovalStatusEnum ApprovalLevelToUse { get; set; }
    }
}
