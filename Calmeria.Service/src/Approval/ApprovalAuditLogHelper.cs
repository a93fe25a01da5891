/*
 * Builds audit log entries for approval changes. The instance path takes an
 * ApprovalAuditLogHelperMap and compares original and updated entries for each position id. For
 * each position with changes, it adds the period start and end dates, the approved job and the
 * updated dates. It then creates one Approval or Unapproval entry for that position. The static
 * helpers build per-day entries, append cost center lists, merge date changes into a log data list
 * and format an approval status as its integer.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Calmeria.Cargo;
using Calmeria.Cargo.Approval;
using Calmeria.Cargo.AuditLog;
using Calmeria.Cargo.Sikkerhet;
using Calmeria.DataAccess.Sikkerhet;
using Calmeria.DataAccess.Prosjekt;
using SupportLibrary.Extensions;
using SupportLibrary.SupportLib;
using Calmeria.Service.Sikkerhet;
using System.Transactions;
using Calmeria.Cargo.Prosjekt;
using Calmeria.Cargo.Felles;
namespace Calmeria.Service.Approval
{
    public class ApprovalAuditLogHelper
    {
        /// <summary>
        /// Every instance method reads from this map: the position ids, the original and updated
        /// lists, the date range, the job and the approval level.
        /// </summary>
        public ApprovalAuditLogHelperMap ApprovalDataMap { get; set; }


        public ApprovalAuditLogHelper(ApprovalAuditLogHelperMap approvalDataMap)
        {
            ApprovalDataMap = approvalDataMap;
        }
        /// <summary>
        /// Returns one entry per position whose original and updated state differ. Positions
        /// without changes add nothing, so an empty list means no differences were found.
        /// </summary>
        public List<AuditLogCargo> HandleProjectWeekApproval()
        {
            List<AuditLogCargo> returnList = new List<AuditLogCargo>();
            foreach (var posId in ApprovalDataMap.PositionsIdList)
            {
                // After filtering to one id, DistinctBy on that same id keeps at most the first
                // matching element, so a single record per side is compared.
                var originalStateForDay = ApprovalDataMap.OriginalList
                    .Where(x=>x.PositionId == posId)
                .DistinctBy(x => x.PositionId);
                var updatedStateForDay = ApprovalDataMap.UpdatedList
                    .Where(x => x.PositionId == posId)
                .DistinctBy(x => x.PositionId);
                var auditData = originalStateForDay.GetAuditChangesForList(updatedStateForDay, 
                    AuditListChangeOptions.ForSingleChange((AuditLogDataKey)121));
                if (auditData.Any())
                {
                    // These three calls write into the same change dictionary. The period keys and
                    // DateApproved are added with Dictionary.Add, which throws if the changes
                    // already hold those keys.
                    GetPeriodStartAndEndLogData(auditData);
                    GetProjectApprovedLogData(auditData);
                    GetProjectApprovedDatesLogData(auditData);
                    // The event is Unapproval only when the map's approval level is NotApproved;
                    // any other level logs Approval.
                    var logEntry = AuditLogService.CreateAuditLogEntry(AuditIdentity.FromPosition(posId), ApprovalDataMap.ApprovalLevelToUse == ApprovalStatusEnum.NotApproved
                        ? AuditEventType.Unapproval : AuditEventType.Approval, auditData, null);
                    returnList.Add(logEntry);
                }
            }
            return returnList;


        }

        public static AuditLogCargo GetAuditLogCargoForApprovalDay(
            ApprovalCargo cargo,
            AuditLogDataList logData,
            ApprovalStatusEnum originalApprovalLevel)
        {
            ApprovalStatusEnum updatedStatus = cargo.ApprovalStatus;

            // Compares the enum integer values. An updated status equal to or above the original
            // is an approval: original 1 and updated 2 gives ProjectWeekApproval, while original 2
            // and updated 1 gives ProjectWeekUnApproval.
            AuditEventType eventType = (int)originalApprovalLevel <= (int)updatedStatus ?
                AuditEventType.ProjectWeekApproval :
                AuditEventType.ProjectWeekUnApproval;

            // An existing ProjectApprovalLevel entry is kept. Only when it is absent are the old
            // and new status numbers added as strings.
            if (!logData.Data.ContainsKey(AuditLogDataKey.ProjectApprovalLevel))
            {
                logData.Add(AuditLogDataKey.ProjectApprovalLevel, new AuditLogCargoData(
                    GetApprovalStatusNrAsString(originalApprovalLevel),
                    GetApprovalStatusNrAsString(cargo.ApprovalStatus)));
            }
            return AuditLogService.CreateAuditLogEntry(
                AuditIdentity.FromPosition(cargo.PositionId), eventType,
                logData.Data, cargo.Date);
        }

        public static void HandleAddingAffectedCostCentersToAuditLogs(List<long> affectedCostCenters,
            AuditLogDataList logData, Dictionary<long, string> costCenterMap)
        {
            // Removes duplicates so each cost center is logged once, with indices 0, 1, 2 in
            // first-seen order. The new list replaces only the local parameter, so the caller's
            // list stays unchanged.
            affectedCostCenters = affectedCostCenters.Distinct().ToList();
            int index = 0;
            foreach (var costcenter in affectedCostCenters)
            {
                // Every id must be a key in costCenterMap, or the indexer throws
                // KeyNotFoundException. The text is "id: name", so 42 and "Sales" give "42:
                // Sales".
                var name = costCenterMap[costcenter];
                var cargoDataKP = new AuditLogCargoData(null, string.Format("{0}: {1}", costcenter, name), index.ToString());
                logData.AddToList(AuditLogDataKey.CostCentersAffected, cargoDataKP);
                index++;

            }
        }

        public static void AddLogEntryForApprovalDate(
            AnsattDatoCargo dateCargo,
            AnsattDatoCargo originalDateCargo,
            AuditLogDataList logData)
        {
            // Diffs dateCargo against the original cargo's audit data and merges each key into
            // logData with AddOrReplace.
            var auditLogData =
                dateCargo.AuditLogDataChanges(originalDateCargo.GetAuditData());
            foreach (var obj in auditLogData)
            {
                logData.AddOrReplace(obj.Key, obj.Value);
            }
        }

        public static string GetApprovalStatusNrAsString(ApprovalStatusEnum status)
        {
            // Returns the numeric enum value as text, so a status with value 2 becomes "2".
            return ((int)status).ToString();
        }

        void GetPeriodStartAndEndLogData(Dictionary<AuditLogDataKey, List<AuditLogCargoData>> logData)
        {
                    logData.Add(AuditLogDataKey.PeriodStartDate, new List<AuditLogCargoData>
                                    {
                                        new AuditLogCargoData(null, ApprovalDataMap.DateRange.Start.ToAuditString())
                                    });
                    logData.Add(AuditLogDataKey.PeriodEndDate, new List<AuditLogCargoData>
                                    {
                                        new AuditLogCargoData(null, ApprovalDataMap.DateRange.End.ToAuditString())
                                    });
        }
        void GetProjectApprovedDatesLogData(Dictionary<AuditLogDataKey, List<AuditLogCargoData>> logData)
        {
            var datesApproved = new List<AuditLogCargoData>();
            var index = 0;
            // Iterates the whole UpdatedList in order with a running index, so three entries give
            // indices 0, 1 and 2.
            foreach (var cargo in ApprovalDataMap.UpdatedList)
            {
                datesApproved.Add(new AuditLogCargoData(null, cargo.Date.ToAuditString(), index));
                index++;
            }
            logData.Add(AuditLogDataKey.DateApproved, datesApproved);
        }
        void GetProjectApprovedLogData(Dictionary<AuditLogDataKey, List<AuditLogCargoData>> logData)
        {
            // A one-job map from JobNr to its short cargo lets the diff look up the job name
            // through the JobName selector.
            var jobCargoList = new Dictionary<long, JobCargoShort>
                                    {
                                        {ApprovalDataMap.JobNr,  new JobCargoShort(ApprovalDataMap.JobNr, ApprovalDataMap.Name)}
                                    };

            var currentRelations = new RelationList<string, long>("userId");
            currentRelations.Add("userId", ApprovalDataMap.JobNr);

            // The current relation set holds only JobNr under "userId" and is compared against an
            // empty set. If the result has no ProjectApproved key, logData is left unchanged.
            if (currentRelations.GetAuditChanges<JobCargoShort>(
                    AuditLogDataKey.ProjectApproved,
                    AuditLogDataKey.NONE,
                    AuditLogDataKey.JobId,
                    new RelationList<string, long>(),
                    jobCargoList,
                    new Pair<AuditLogDataKey, Func<JobCargoShort, object>>(AuditLogDataKey.JobName,
                        job => job.Name)).TryGetValue(AuditLogDataKey.ProjectApproved, out var logItems))
            {
                // Uses indexer assignment, so an existing ProjectApproved entry is replaced rather
                // than causing a throw.
                logData[AuditLogDataKey.ProjectApproved] = logItems;
            }

        }
    }
}
