/*
 * Lists replacement candidates for a published shift, and the published shifts a position could
 * take. ListShiftReplacements validates the options and loads candidates for the current user.
 * When a shift id is given, it attaches AML predictions, which can also turn off candidate
 * visibility. It then drops candidates according to the AML and published-visibility filters. The
 * available-shift methods load shifts for a position in a date range and wrap each one with that
 * position id, optionally grouping them by date. Public overloads pass no transaction, while
 * internal overloads take an existing transaction helper.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Calmeria.Cargo.Shared;
using Calmeria.Cargo.Staffing.WorkSchedule;
using Calmeria.Cargo.Staffing.WorkSchedule.Overview;
using Calmeria.Cargo.Staffing.WorkSchedule.Replacement;
using Calmeria.DataAccess.Staffing.WorkSchedule;
using SupportLibrary.Data;
using SupportLibrary.Exceptions;
using SupportLibrary.Logging;

namespace Calmeria.Service.Staffing.WorkSchedule;

[Log]
public class ShiftReplacementService : WorkScheduleBaseService
{
    private readonly WorkScheduleOverviewDetailService _overviewDetailSvc;

    /// <summary>
    /// Each access to this property builds a new WorkScheduleReplacementSqlDb instance.
    /// </summary>
    private static WorkScheduleReplacementSqlDb _workScheduleReplacementSqlDb => new WorkScheduleReplacementSqlDb();

    public ShiftReplacementService(ITaskHandler taskHandler = null) : base()
    {
        // The overview detail service receives the optional task handler and is later handed to
        // every ReplacementAmlCalculator.
        _overviewDetailSvc = new WorkScheduleOverviewDetailService(taskHandler);
    }

    public List<ReplacementModel> ListShiftReplacements(ReplacementListingOptions options)
    {
        return ListShiftReplacements(options, null);
    }

    internal List<ReplacementModel> ListShiftReplacements(ReplacementListingOptions options, ITransactionHelper transaction)
    {
        return DataHelper.TransactionWrapper(transaction, t =>
        {
            // Validation runs inside the wrapper, before any query.
            options.Validate();
            var currentUserId = AuditLogService.GetIdentity().BrukerId;
            var substitutions = _workScheduleReplacementSqlDb.ListSubstitutionsForOptions(options, currentUserId, t);
            // This must run before the filters below, because both filters read AmlInfo and
            // CanSeePublishedShift as set here.
            AttachAmlPredictionsForReplacements(options, substitutions, t);

            if (!options.Filters.ShowWithAmlViolations)
            {
                // Because of the null-conditional chain, a candidate with no AmlInfo or no
                // Violations compares null > 0, which is false, so it is kept.
                substitutions.RemoveAll(x => x.AmlInfo?.Violations?.Count > 0);
            }
            if (options.Filters.OnlyShowPublishedEmployees)
            {
                substitutions.RemoveAll(x => !x.CanSeePublishedShift);
            }

            return substitutions;
        });
    }

    private void AttachAmlPredictionsForReplacements(ReplacementListingOptions options, List<ReplacementModel> substitutions, ITransactionHelper t)
    {
        // With no candidates or no shift id, nothing is attached: AmlInfo and CanSeePublishedShift
        // stay as loaded.
        if (substitutions.Count == 0 || options.ShiftId == null)
        {
            return;
        }

        var shiftTypeId = WorkScheduleReplacementSqlDb.GetShiftTypeIdForShift(options.ShiftId.Value, t);
        if (shiftTypeId == null)
        {
            // A missing shift type aborts the whole listing with a validation error carrying the
            // resource name ShiftNoLongerExists.
            throw new ValidationException("This shift id no longer exists, perhaps its already assigned or unpublished") { ResourceName = "ShiftNoLongerExists" };
        }

        var replacedShiftListingStatuses = _workScheduleReplacementSqlDb.GetListingStatusesForPublishedShift(options.ShiftId.Value, t);

        // The calculator is built once from all candidates and then queried per candidate for the
        // filter date.
        var amlCalc = new ReplacementAmlCalculator(_overviewDetailSvc, options, substitutions, shiftTypeId.Value, t);
        foreach (var replacementModel in substitutions)
        {
            replacementModel.AmlInfo = amlCalc.GetReplacementAmlInfo(replacementModel.PositionId, replacementModel.EmployeeId, options.Filters.Date);

            // If there are AML violations, and the replaced shift was not published to employees breaking AML, the employee cannot see the published shift.
            var employeeCanSeePublishedShift = replacementModel.AmlInfo?.Violations?.Count > 0 && !replacedShiftListingStatuses.Contains(EmployeeListingStatus.BreaksAml);
            // Reuses the AML check above: CanSeePublishedShift is cleared when the candidate has
            // violations and the listing statuses lack BreaksAml. Being AND-ed with the stored
            // value, it can only turn visibility off, never on.
            replacementModel.CanSeePublishedShift = !employeeCanSeePublishedShift && replacementModel.CanSeePublishedShift;
        }
    }

    public static Dictionary<DateTime, List<PublishedShiftDataForPosition>> ListAvailableShiftsForPositionGroupedByDate(long positionId, DateTime fromDate, DateTime toDate)
    {
        return ListAvailableShiftsForPositionGroupedByDate(positionId, fromDate, toDate, null);
    }

    internal static Dictionary<DateTime, List<PublishedShiftDataForPosition>> ListAvailableShiftsForPositionGroupedByDate(long positionId, DateTime fromDate, DateTime toDate, ITransactionHelper transaction)
    {
        return DataHelper.TransactionWrapper(transaction, t =>
        {
            // The dictionary is keyed by the published shift's Date, and each list keeps query
            // order. For example, three shifts on two dates give two keys. No shifts give an empty
            // dictionary.
            return ListAvailableShiftsForPosition(positionId, fromDate, toDate, t)
                .GroupBy(shiftData => shiftData.Shift.OverviewData.PublishedShift.Date)
                .ToDictionary(grouping => grouping.Key, grouping => grouping.ToList());
        });
    }

    public static List<PublishedShiftDataForPosition> ListAvailableShiftsForPosition(long positionId, DateTime fromDate, DateTime toDate)
    {
        return ListAvailableShiftsForPosition(positionId, fromDate, toDate, null);
    }

    internal static List<PublishedShiftDataForPosition> ListAvailableShiftsForPosition(long positionId, DateTime fromDate, DateTime toDate, ITransactionHelper transaction)
    {
        return DataHelper.TransactionWrapper(transaction, t =>
        {
            // Every loaded shift is paired with the requested positionId.
            return (from shift in _workScheduleReplacementSqlDb.ListAvailableShiftsForPosition(positionId, fromDate, toDate, t)
                    select new PublishedShiftDataForPosition(shift, positionId))
                .ToList();
        });
    }
}
