using System;
using System.Collections.Generic;
using System.Linq;
using Calmeria.Cargo;
using Calmeria.Cargo.Approval;
using Calmeria.Cargo.AuditLog;
using Calmeria.Cargo.Prosjekt;
using Calmeria.DataAccess;
using Calmeria.Service.Prosjekt;
using SupportLibrary.Data;
using SupportLibrary.Logging;
using SupportLibrary.SupportLib;

namespace Calmeria.Service.Approval
{
    /// <summary>
    /// Method calls on this class are logged by the Log aspect.
    /// </summary>
    [Log]
    public class ProjectApprovalService
    {
        private readonly ApprovalSqlDB _approvalSqlDB = new ApprovalSqlDB();
        private readonly ProsjektService _projectService = new ProsjektService();

        public void SetProjectWeekApprovalLevelForEmployee(long positionId, long jobNr, DateTime startDate, DateTime endDate, ApprovalStatusEnum approvalStatus)
        {
            SetProjectWeekApprovalLevelForEmployee(positionId, jobNr, startDate, endDate, approvalStatus, null);
        }

        private ApprovalAuditLogHelperMap GenerateApprovalAuditLogHelperMap(long positionId, long jobNr, DateTimeInterval dateRange, List<ProjectApprovalDataForDay> originalList, ApprovalStatusEnum approvalToUse, ITransactionHelper t)
        {
            ResultatService rs = new ResultatService();
            // Reads through the same transaction so it sees the approval level just written but
            // not yet committed.
            var updatedList = rs.GetApprovalDataForPeriod(jobNr, dateRange.Start, dateRange.End, t, positionId, false).ApprovalData;

            // Union of both snapshots so a position that appears only before or only after the
            // change still gets audit entries.
            var allPositions = originalList.Union(updatedList).Select(x => x.PositionId).Distinct();

            // Throws if the original snapshot has no row for this job, so an empty period fails
            // the whole change and rolls back an owned transaction.
            var name = originalList.First(x => x.JobId == jobNr).Name;

            return new ApprovalAuditLogHelperMap
            {
                PositionsIdList = allPositions,
                OriginalList = originalList,
                UpdatedList = updatedList,
                DateRange = dateRange,
                JobNr = jobNr,
                ApprovalLevelToUse = approvalToUse,
                Name = name
            };
        }

        /// <summary>
        /// Overload taking an optional transaction; null means this method owns a new one from
        /// DataHelper.
        /// </summary>
        internal void SetProjectWeekApprovalLevelForEmployee(long positionId, long jobNr, DateTime startDate, DateTime endDate, ApprovalStatusEnum approvalLevelToUse, ITransactionHelper transaction)
        {
            ResultatService rs = new ResultatService();
            var t = DataHelper.GetTransactionObject(transaction);

            try
            {
                var auditLodService = new AuditLogService();

                var originalList = rs.GetApprovalDataForPeriod(jobNr, startDate, endDate, t, positionId, false).ApprovalData;

                // The original snapshot must be read before this write, inside the same
                // transaction, so the audit log can compare before and after states.
                _approvalSqlDB.SetProjectWeekApprovalLevelForEmployee(positionId, jobNr, startDate, endDate, approvalLevelToUse, t);

                var approvalAuditLogHelper = new ApprovalAuditLogHelper(GenerateApprovalAuditLogHelperMap(positionId,
                    jobNr, new DateTimeInterval(startDate, endDate), originalList, approvalLevelToUse, t));

                var list = approvalAuditLogHelper.HandleProjectWeekApproval();
                // Nothing is written to the audit log when the helper finds no differences.
                if (list.Count > 0)
                {
                    auditLodService.SaveNewLogEntriesInList(list, t);
                }
            }
            catch (Exception)
            {
                // Only a transaction created here is aborted or finalized; a caller-supplied one
                // stays open for the caller to manage.
                if (transaction == null)
                {
                    t.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    t.FinalizeTransaction();
                }
            }
        }

        public void DeclineWeek(long positionId, long jobNr, DateTime startDate, DateTime endDate)
        {
            DeclineWeek(positionId, jobNr, startDate, endDate, null);
        }

        internal void DeclineWeek(long positionId, long jobNr, DateTime startDate, DateTime endDate, ITransactionHelper transaction)
        {
            DataHelper.TransactionWrapper(transaction, t =>
            {
                // The denial and its audit entries run first, then the decline date update, all in
                // one transaction.
                SetProjectWeekApprovalLevelForEmployee(positionId, jobNr, startDate, endDate, ApprovalStatusEnum.NotApproved, t);

                _approvalSqlDB.UpdateAnsattDatoOnProjectDecline(positionId, jobNr, startDate, endDate, t);
            });
        }

        public void SetWeekToOkForEmployee(long positionId, long jobNr, DateTime startDate, DateTime endDate, string managerId)
        {
            SetWeekToOkForEmployee(positionId, jobNr, startDate, endDate, managerId, null);
        }

        internal void SetWeekToOkForEmployee(long positionId, long jobNr, DateTime startDate, DateTime endDate, string managerId, ITransactionHelper transaction)
        {
            DataHelper.TransactionWrapper(transaction, t =>
            {
                _projectService.SetProjectWeekOkStatusForEmployee(positionId, jobNr, startDate, endDate, managerId, true, t);
            });
        }
    }
}
