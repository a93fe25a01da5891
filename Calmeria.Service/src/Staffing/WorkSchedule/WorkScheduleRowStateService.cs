/*
 * Reads, saves and deletes work schedule row states, scoped to the current user's identity and to
 * the page type carried in the async context. Listing returns an empty list unless the context
 * page is one of three supported types. Saving checks the page against those three plus the
 * employee-mode scheduler page. Every save stamps each row with the caller's ids and page type,
 * validates it, then updates existing rows and inserts new ones inside one
 * DataHelper.TransactionWrapper call. Each public method passes a null transaction to an internal
 * overload that also accepts an existing one.
 */
using Calmeria.Cargo.Shared;
using Calmeria.Cargo.Staffing.WorkSchedule;
using Calmeria.DataAccess.Staffing.WorkSchedule;
using SupportLibrary.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using SupportLibrary.Exceptions;
using SupportLibrary.Extensions;
using System.Runtime.CompilerServices;
using Calmeria.Cargo.AuditLog;
using Calmeria.Cargo;
using Calmeria.Cargo.AsyncContext;
using SupportLibrary.Logging;

namespace Calmeria.Service.Staffing.WorkSchedule
{
    [Log]
    public class WorkScheduleRowStateService
    {
        private readonly WorkScheduleRowStateSqlDb _rowStatesSqlDb = new WorkScheduleRowStateSqlDb();

        /// <summary>
        /// Page types for which row states are listed; saving accepts these plus the employee-mode
        /// scheduler page.
        /// </summary>
        private static readonly WebHovedMenyEnum[] _supportedPageTypes =
        {
            WebHovedMenyEnum.WorkScheduleOverview,
            WebHovedMenyEnum.WorkSchedule,
            WebHovedMenyEnum.StaffingOverview
        };

        public List<WorkScheduleRowState> ListRowStates(WorkScheduleRowStateFilter filter)
            => ListRowStates(filter, null);

        internal List<WorkScheduleRowState> ListRowStates(WorkScheduleRowStateFilter filter, ITransactionHelper transaction)
        {
            var pageType = AsyncContextHelper.GetPageTypeFromContext();

            // A missing or unsupported page type gives an empty result instead of an error.
            if (pageType == null
                || !_supportedPageTypes.Contains(pageType.Value))
            {
                return new List<WorkScheduleRowState>();
            }

            // The ids come from the audit identity, not from the filter, so a listing covers only
            // the caller's own states.
            var (managerId, employeeId) = GetIds();
            var filterDAL = WorkScheduleRowStateFilterDAL.FromBase(filter, pageType.Value, managerId, employeeId);

            return DataHelper.TransactionWrapper(transaction, t => _rowStatesSqlDb.ListRowStates(filterDAL, t));
        }

        public void SaveRowStates(List<WorkScheduleRowState> rows)
            => SaveRowStates(rows, null);

        internal void SaveRowStates(List<WorkScheduleRowState> rows, ITransactionHelper transaction)
        {
            // A null or empty list is rejected before any identity or context lookup.
            if (rows.IsNullOrEmpty())
            {
                throw new ValidationException("Nothing to save");
            }

            var (managerId, employeeId) = GetIds();
            var pageType = GetPageTypeFromContextOrFail();

            // Ids and page type are overwritten from the server-side identity and context, so
            // values already on the rows are discarded; validation runs afterwards and sees the
            // stamped values.
            rows.ForEach(row =>
            {
                row.ManagerId = managerId;
                row.EmployeeId = employeeId;
                row.PageType = pageType;
                row.Validate();
            });

            DataHelper.TransactionWrapper(transaction, t =>
            {
                // Rows are split by IsNew, and updates run before inserts. For example, three rows
                // with one new give two UpdateRowState calls, then one AddRowStates call holding
                // one row.
                var updRows = rows.Where(x => !x.IsNew).ToList();

                if (updRows.Count > 0)
                {
                    updRows.ForEach(row => _rowStatesSqlDb.UpdateRowState(row, t));
                }

                var insRows = rows.Where(x => x.IsNew).ToList();

                if (insRows.Count > 0)
                {
                    _rowStatesSqlDb.AddRowStates(insRows, t);
                }
            });
        }

        public void DeleteRowStates(List<int> rowStateIds)
            => DeleteRowStates(rowStateIds, null);

        internal void DeleteRowStates(List<int> rowStateIds, ITransactionHelper transaction)
        {
            if (rowStateIds.IsNullOrEmpty())
            {
                throw new ValidationException("Nothing to delete");
            }

            DataHelper.TransactionWrapper(transaction, t => _rowStatesSqlDb.DeleteRowStates(rowStateIds, t));
        }

        public void DeleteRowStatesForSummary(int summaryId)
            => DeleteRowStatesForSummary(summaryId, null);

        internal void DeleteRowStatesForSummary(int summaryId, ITransactionHelper transaction)
        {
            // Removes every state tied to this summary group, whatever its user or page.
            DataHelper.TransactionWrapper(
                transaction, 
                t => _rowStatesSqlDb.DeleteRowStatesForGroup(summaryId, WorkScheduleGroupType.Summary, t));
        }

        public void DeleteRowStatesForDepartment(int departmentId)
            => DeleteRowStatesForDepartment(departmentId, null);

        internal void DeleteRowStatesForDepartment(int departmentId, ITransactionHelper transaction)
        {
            DataHelper.TransactionWrapper(
                transaction, 
                t => _rowStatesSqlDb.DeleteRowStatesForGroup(departmentId, WorkScheduleGroupType.Department, t));
        }

        public void DeleteRowStatesForUser(string managerId, int? employeeId)
            => DeleteRowStatesForUser(managerId, employeeId, null);

        internal void DeleteRowStatesForUser(string managerId, int? employeeId, ITransactionHelper transaction)
        {
            // The manager id and the nullable employee id are passed through unchanged, including
            // when the employee id is null.
            DataHelper.TransactionWrapper(transaction, t => _rowStatesSqlDb.DeleteRowStatesForUser(managerId, employeeId, t));
        }

        #region Private Methods

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static WebHovedMenyEnum GetPageTypeFromContextOrFail()
            => AsyncContextHelper.GetPageTypeFromContextOrFail(_supportedPageTypes
                .Concat(new List<WebHovedMenyEnum> { WebHovedMenyEnum.Staffer_Work_Scheduler_To_Employee_Mode })
                .ToList());


        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static (string managerId, int? employeeId) GetIds()
        {
            var identity = AuditLogService.GetIdentity();
            var managerId = identity.BrukerId;
            var employeeId = identity.EmployeeId;

            // Either id on its own is enough. The call throws only when the manager id is null or
            // empty and there is no employee id.
            if (string.IsNullOrEmpty(managerId) && !employeeId.HasValue)
            {
                throw new ValidationException("User not found!");
            }

            return (managerId, employeeId);
        }
        #endregion
    }
}
