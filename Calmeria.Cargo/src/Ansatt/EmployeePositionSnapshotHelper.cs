/*
 * Turns a snapshot of an employee's positions into a validated list of follow-up actions, plus a
 * readable log. The constructor first fits snapshot dates to the updated employee's employment
 * period and splits positions into kept and deleted. It rejects the change through Fail when any
 * external position ID is empty or when positions sharing a CorrelationId (a chain) overlap. It
 * then compares each chain with the original employee's positions to find ranges that lost
 * coverage, ranges newly covered and gaps, and turns them into data moves, data deletes, in-result
 * updates and absence splits. Later steps read dictionaries and Actions entries filled by earlier
 * ones, so the order of calls in the constructor matters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Itenso.TimePeriod;
using Newtonsoft.Json;
using Calmeria.Cargo.Integration;
using Calmeria.Cargo.ShiftPlan;
using Calmeria.Resources;
using SupportLibrary.Exceptions;
using SupportLibrary.Extensions;
using SupportLibrary.SupportLib;
using ValidationException = SupportLibrary.Exceptions.ValidationException;

namespace Calmeria.Cargo.Ansatt
{
    /// <summary>
    /// All work runs in the constructor and callers read the results from the properties. When the
    /// constructor stops early, every property assigned after that point is still null or empty.
    /// </summary>
    public class EmployeePositionSnapshotHelper
    {
        /// <summary>
        /// Passed on to InResultHelper.TryGetUnambiguousNextPosition when choosing which following
        /// position also needs its accumulated in-results recalculated.
        /// </summary>
        public bool CopyInResultsFromAllChains { get; }
        /// <summary>
        /// Filled in constructor order: position deletions, orphaned-data moves, immovable-data
        /// deletes, retaken-range moves, in-result updates, then absence splits. The in-result step
        /// reads the deletion entries already queued here.
        /// </summary>
        public List<PositionChangeAction> Actions { get; } = new List<PositionChangeAction>();
        /// <summary>
        /// Text trace of every adjustment, candidate and failure, appended in the order the steps
        /// run.
        /// </summary>
        public List<string> Log { get; } = new List<string>();
        /// <summary>
        /// Snapshot positions not flagged IsDeleted after the employee-date adjustments. Unlike
        /// UpdatedPositions, this includes unchanged positions.
        /// </summary>
        public EmployeePositionCargoWithRelations[] Positions { get; set; }
        /// <summary>
        /// For SnapshotImport and SnapshotImportByFirm, this holds the original external IDs absent
        /// from the snapshot. For every other import type, it holds the external IDs of snapshot
        /// positions flagged IsDeleted.
        /// </summary>
        public IEnumerable<string> DeletedExternalPositionIds { get; }
        /// <summary>
        /// Snapshot external IDs not found among the original employee's positions, produced lazily
        /// by Except, so each ID appears once.
        /// </summary>
        public IEnumerable<string> AddedExternalPositionIds { get; }
        public string LastUpdatedBy { get; }
        /// <summary>
        /// Per CorrelationId, the ranges an original position covered but no longer covers. These
        /// are the whole spans of deleted positions plus the cut-off heads and tails of positions
        /// whose dates moved.
        /// </summary>
        public Dictionary<string, List<OrphanRange>> OrphanedDataRanges { get; } = new Dictionary<string, List<OrphanRange>>();
        /// <summary>
        /// External IDs of updated positions whose start date or sanitized end date differs from
        /// the original position with the same external ID.
        /// </summary>
        public IEnumerable<string> UpdatedExternalPositionIds { get; }
        public EmployeeCargo OriginalEmployee { get; }
        /// <summary>
        /// Snapshot positions that are new or changed and not flagged deleted. It is assigned after
        /// the previous-position end-date adjustment, so it sees the trimmed dates.
        /// </summary>
        public EmployeePositionCargoWithRelations[] UpdatedPositions { get; }
        /// <summary>
        /// Snapshot positions flagged IsDeleted, either by the caller or by the employee-date
        /// adjustments in the constructor.
        /// </summary>
        public EmployeePositionCargoWithRelations[] DeletedPositions { get; set; }
        /// <summary>
        /// Localized message written by Fail; it stays null while IsLegalChange is true.
        /// </summary>
        public string FailReason { get; private set; }
        /// <summary>
        /// Per CorrelationId, orphaned ranges that one updated position of the same chain covers.
        /// Despite the tuple names, both IDs stored are external position IDs.
        /// </summary>
        public Dictionary<string, List<(string fromPositionId, string toPositionId, TimeRange orphanedRange)>> CandidateDataTransfers { get; } = new Dictionary<string, List<(string fromPositionId, string toPositionId, TimeRange orphanedRange)>>();
        /// <summary>
        /// Per CorrelationId, orphaned ranges that no updated position in the chain covers. The
        /// positionId element holds the source's external position ID.
        /// </summary>
        public Dictionary<string, List<(string positionId, TimeRange orphanedRange)>> CandidateImmovableDataDeletes { get; } = new Dictionary<string, List<(string positionId, TimeRange orphanedRange)>>();
        /// <summary>
        /// Starts true and only Fail clears it. Every Fail call happens before the first action is
        /// queued, so a false value comes with an empty Actions list.
        /// </summary>
        public bool IsLegalChange { get; private set; } = true;
        /// <summary>
        /// Per CorrelationId, periods the original chain covered but the snapshot chain does not.
        /// Each period ends at midnight after its last uncovered day, unless it runs to
        /// DateTime.MaxValue.
        /// </summary>
        public Dictionary<string, ITimePeriodCollection> GapCandidates { get; set; }
        /// <summary>
        /// Internal PositionId values, not external IDs. The Distinct result is lazy and is
        /// re-evaluated each time it is enumerated.
        /// </summary>
        public IEnumerable<long> PositionIdsToUpdateAccumulatedInResults { get; }

        /// <summary>
        /// importType decides how deletions are detected and whether earlier positions are trimmed.
        /// updatedEmployee, given together with originalEmployee, clamps snapshot positions to its
        /// employment period, and the stretch flag also moves positions that shared the original
        /// employee's start or end. The snapshot objects are modified in place.
        /// </summary>
        public EmployeePositionSnapshotHelper(EmployeeCargo originalEmployee, EmployeePositionCargoWithRelations[] snapshotPositionList, string lastUpdatedBy, EmployeePositionImportTypeEnum importType, bool copyInResultsFromAllChains = false, EmployeeCargo updatedEmployee = null, bool stretchPositionsWithEmployeeDateChanges = false)
        {
            // Just assign some properties first
            CopyInResultsFromAllChains = copyInResultsFromAllChains;
            LastUpdatedBy = lastUpdatedBy;
            OriginalEmployee = originalEmployee;

            // Update dates on updated snapshotPositionList if employee start date  or end date was
            // stretched and strechPositionsWithEmployeeDateChanges is enabled
            HandleUpdatedEmployeeDates(originalEmployee, snapshotPositionList, updatedEmployee, stretchPositionsWithEmployeeDateChanges);

            // Set up position cargo lists
            SetUpPositionsAndDeletedPositions(snapshotPositionList);

            // The original employee's positions are checked first, then the snapshot's. Later
            // steps match positions by external ID, so one empty ID ends the analysis through Fail
            // and return. UpdatedPositions, the ID lists, GapCandidates and
            // PositionIdsToUpdateAccumulatedInResults then stay null.
            List<EmployeePositionCargo> positionsWithoutExternalPositionIdList =
                originalEmployee?.AllPositions.Where(x => string.IsNullOrEmpty(x.ExternalPositionId)).ToList()
                ?? new List<EmployeePositionCargo>();

            if (positionsWithoutExternalPositionIdList.Any())
            {
                Fail(SnapshotFailReasons.PositionMissingExternalPositionId, string.Join(",", positionsWithoutExternalPositionIdList.Select(x => x.PositionId)));
                return;
            }

            // Reads the full snapshot array rather than Positions, so positions flagged deleted
            // must also carry an external ID.
            IEnumerable<EmployeePositionCargoWithRelations> positionsWithoutExternalPositionIdListFromSnapshot = snapshotPositionList
                .Where(x => string.IsNullOrEmpty(x.ExternalPositionId)).ToList();

            if (positionsWithoutExternalPositionIdListFromSnapshot.Any())
            {
                Fail(SnapshotFailReasons.PositionMissingExternalPositionId, string.Join(",", positionsWithoutExternalPositionIdListFromSnapshot.Select(x => x.PositionId)));
                return;
            }
            
            // Both lists come from the full original and snapshot lists, so they can include
            // positions flagged deleted. With no original employee the old list is empty, and
            // every snapshot ID counts as added.
            List<string> oldExternalPositionIDs = originalEmployee == null ? new List<string>() : originalEmployee.AllPositions.Select(_ => _.ExternalPositionId).ToList();
            List<string> newAndUpdatedExternalPositionIDs = snapshotPositionList.Select(_ => _.ExternalPositionId).ToList();

            // Runs before UpdatedPositions and the overlap check, so both see the trimmed end
            // dates. ToList copies only the array of references, so the position objects
            // themselves are changed.
            if (importType == EmployeePositionImportTypeEnum.WithoutImplicitDeletionAndSetsPreviousPositionEndDate)
            {
                SetEndDateOnPreviousPositionIfNextPositionGrowsIntoIt(snapshotPositionList.ToList(), OriginalEmployee);
            }

            // Must be assigned before ListDeletedExternalPositionIdsPerImportType, whose
            // only-position check looks for new entries in this array.
            UpdatedPositions = snapshotPositionList.Where(x => (x.IsNew || x.IsChanged) && !x.IsDeleted).ToArray();

            DeletedExternalPositionIds = ListDeletedExternalPositionIdsPerImportType(importType, oldExternalPositionIDs, newAndUpdatedExternalPositionIDs);

            AddedExternalPositionIds = newAndUpdatedExternalPositionIDs.Except(oldExternalPositionIDs);

            // Only positions present in both the snapshot and the original can appear here. With
            // no original employee the result is empty, so the orphaned-range step never looks up
            // original positions for updated ones.
            UpdatedExternalPositionIds = ListPositionsWithUpdatedStartOrEndDate();

            // On an overlap the analysis stops after Fail, so no orphaned ranges, candidates or
            // actions are produced.
            if (!ValidateNoOverlappingPositionsInAnyChain())
            {
                return;
            }

            // Orphaned ranges feed both candidate searches, and each candidate search feeds its
            // action step. ListPositionsThatNeedAccumulatedInResultsUpdated reads the
            // MarkPositionDeleted actions queued by AddMarkPositionDeletedActions.
            AddOrphanedDataRangesToOrphanedData();
            AddDataMoveCandidates();
            AddMarkPositionDeletedActions();
            AddDataMoveActions();
            AddImmovableDataDeleteCandidates();
            AddImmovableDataDeleteActions();
            UpdateShiftplansAndAnsattTilleggOnUpdatedPositions();
            DetermineRetakenDataRanges();
            PositionIdsToUpdateAccumulatedInResults = ListPositionsThatNeedAccumulatedInResultsUpdated();
            AddUpdateInResultActions();
            // GapCandidates is filled here and read straight away by AddSplitAbsenceActions, so
            // these two calls must stay in this order.
            GenerateGapCandidates();
            AddSplitAbsenceActions();
        }

        /// <summary>
        /// Splits the snapshot by the IsDeleted flag. Positions and DeletedPositions hold the same
        /// objects as the snapshot array, not copies.
        /// </summary>
        private void SetUpPositionsAndDeletedPositions(EmployeePositionCargoWithRelations[] snapshotPositionList)
        {
            DeletedPositions = snapshotPositionList.Where(x => x.IsDeleted).ToArray();
            if (DeletedPositions.Any())
            {
                Log.Add("Positions marked as deleted: " + string.Join(",", DeletedPositions.Select(x => x.ExternalPositionId)));
            }

            Positions = snapshotPositionList.Where(x => !x.IsDeleted).ToArray();
        }

        /// <summary>
        /// Returns before both stretching and clamping when there is no original employee, so
        /// updatedEmployee then has no effect. Stretching moves a boundary only if it matched the
        /// original employee's boundary and that boundary changed, and it can lengthen a position.
        /// For example, when the employee start moves from day 5 to day 1, a position starting on
        /// day 5 moves to day 1, which the later clamp never does.
        /// </summary>
        private void HandleUpdatedEmployeeDates(EmployeeCargo originalEmployee, EmployeePositionCargoWithRelations[] snapshotPositionList, EmployeeCargo updatedEmployee, bool stretchPositionsWithEmployeeDateChanges)
        {
            if (originalEmployee == null)
            {
                return;
            }

            if (stretchPositionsWithEmployeeDateChanges && updatedEmployee != null)
            {
                foreach (var position in snapshotPositionList)
                {
                    // Check if position start date was equal to the original employee date that triggered the stretch
                    if (position.StartDate == originalEmployee.StartDate && updatedEmployee.StartDate != originalEmployee.StartDate)
                    {
                        Log.Add($"Position {position.ExternalPositionId} start date was same as employee startdate {originalEmployee.StartDate:yyyy-MM-dd}, " +
                                $"and since strechPositionsWithEmployeeDateChanges is enabled, position startdate is set to the updated employee startdate {updatedEmployee.StartDate:yyyy-MM-dd}.");
                        position.StartDate = updatedEmployee.StartDate;
                    }

                    // Check if position end date was equal to the original employee date that triggered the stretch
                    if (position.SanitizedEndDate == originalEmployee.SanitizedEndDate && updatedEmployee.SanitizedEndDate != originalEmployee.SanitizedEndDate)
                    {
                        Log.Add($"Position {position.ExternalPositionId} end date was same as employee end date {originalEmployee.SanitizedEndDate:yyyy-MM-dd}, " +
                                $"and since stretchPositionsWithEmployeeDateChanges is enabled, position end date is updated to {updatedEmployee.EndDate:yyyy-MM-dd}.");
                        // Copies the updated employee's EndDate as stored, not its sanitized
                        // value.
                        position.EndDate = updatedEmployee.EndDate;
                    }

                    // Check if the end date on position was before new employee start date or if the position start date was after new employee end date
                    if (position.SanitizedEndDate < updatedEmployee.StartDate || position.StartDate > updatedEmployee.SanitizedEndDate)
                    {
                        Log.Add($"Position {position.ExternalPositionId} is now completely outside the updated employee date range " +
                                $"({updatedEmployee.StartDate:yyyy-MM-dd} to {updatedEmployee.SanitizedEndDate:yyyy-MM-dd}), marking as deleted.");
                        // Positions flagged here still go through the clamp below; the flag alone
                        // keeps them out of Positions.
                        position.IsDeleted = true;
                    }
                }
            }

            if (updatedEmployee == null)
            {
                return;
            }
            
            // Runs whenever both employees are given, with or without stretching, so positions are
            // shrunk into the updated employee's period.
            LimitPositionsByEmploymentDate(snapshotPositionList, updatedEmployee);
        }

        /// <summary>
        /// For each gap in a chain, finds the original position whose dates fully contained the
        /// gap. If that position's updated version is still present, it queues an absence split at
        /// the updated start or end. SingleOrDefault throws if two original positions in the chain
        /// both contain the gap. GapCandidates is empty without an original employee, so
        /// OriginalEmployee is only read here when it exists.
        /// </summary>
        private void AddSplitAbsenceActions()
        {
            foreach (var gapForChain in this.GapCandidates)
            {
                foreach (var gap in gapForChain.Value)
                {
                    var chain = gapForChain.Key;
                    var gapStart = gap.Start;
                    // Gap periods end at midnight after the last uncovered day, so subtracting one
                    // day gives that last day. For example, original day 1 to day 30 and updated
                    // day 1 to day 20 give a gap ending at day 31 00:00, so gapEnd is day 30.
                    var gapEnd =  gap.End.AddDays(-1);
                    var positionFromOriginal =  this.OriginalEmployee.AllPositions.Where(x => x.CorrelationId == chain)
                        .SingleOrDefault(x => x.StartDate <= gapStart && x.SanitizedEndDate >= gapEnd);
                    if (positionFromOriginal != null)
                    {
                        var posId = positionFromOriginal.PositionId;

                        // Looks only among new or changed positions, so a gap whose original
                        // position is absent from UpdatedPositions produces no action.
                        var positionFromUpdated = this.UpdatedPositions.SingleOrDefault(x => x.PositionId == posId);

                        if (positionFromUpdated != null && !positionFromUpdated.IsDeleted)
                        {
                            PositionLocation location;
                            DateTime endDateOnUpdated;
                            // A gap ending before the updated start lies in front of the position,
                            // and endDateOnUpdated then carries the updated StartDate. For
                            // example, original day 1 to day 30 and updated day 5 to day 30 give
                            // gapEnd day 4, so PositionStart is used with day 5. The day 21 to day
                            // 30 gap in the earlier example is not before day 1, so it uses
                            // PositionEnd with EndDate day 20.
                            if(gapEnd < positionFromUpdated.StartDate)
                            {
                                location = PositionLocation.PositionStart;
                                endDateOnUpdated = positionFromUpdated.StartDate;
                            }
                            else
                            {
                                location = PositionLocation.PositionEnd;
                                endDateOnUpdated = positionFromUpdated.EndDate;
                            }
                            this.Actions.Add(new SplitAbsencesInGap(posId, location, endDateOnUpdated));
                            this.Log.Add($"Will split absences on position {positionFromOriginal.ExternalPositionId} {(location ==  PositionLocation.PositionStart ? "Start" : "End")} " +
                                         $"({endDateOnUpdated}) due to a gap created there by the import.");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Clamps every snapshot position to the updated employee's period using sanitized end
        /// dates, including positions already flagged deleted. For an employee from day 5 to day
        /// 20, a position from day 1 with no end becomes day 5 to day 20. A position from day 21 to
        /// day 25 clamps to start 21 and end 20; that range is inverted, so the position is flagged
        /// deleted instead.
        /// </summary>
        private void LimitPositionsByEmploymentDate(EmployeePositionCargoWithRelations[] snapshotPositionList, EmployeeCargo updatedEmployee)
        {
            foreach (var position in snapshotPositionList)
            {
                var adjustedStartDateForEmployee = position.StartDate < updatedEmployee.StartDate
                    ? updatedEmployee.StartDate
                    : position.StartDate;

                var adjustedEndDateForEmployee = position.SanitizedEndDate > updatedEmployee.SanitizedEndDate
                    ? updatedEmployee.SanitizedEndDate
                    : position.SanitizedEndDate;

                if (adjustedStartDateForEmployee <= adjustedEndDateForEmployee)
                {
                    if (position.StartDate != adjustedStartDateForEmployee)
                    {
                        Log.Add($"Position {position.ExternalPositionId} start date {position.StartDate:yyyy-MM-dd} is before updated employee start date {updatedEmployee.StartDate:yyyy-MM-dd}, " +
                                $"shrinking position start date to {adjustedStartDateForEmployee:yyyy-MM-dd}.");
                    }

                    if (position.SanitizedEndDate != adjustedEndDateForEmployee)
                    {
                        Log.Add($"Position {position.ExternalPositionId} end date {position.SanitizedEndDate:yyyy-MM-dd} is after updated employee end date {updatedEmployee.SanitizedEndDate:yyyy-MM-dd}, " +
                                $"shrinking position end date to {adjustedEndDateForEmployee:yyyy-MM-dd}.");
                    }

                    position.StartDate = adjustedStartDateForEmployee;
                    // A clamped end of DateTime.MaxValue is not stored as is; EndDate receives
                    // PublicConstants.DATETIME_MINVALUE_FOR_WINTID() instead, while any other end
                    // is stored directly.
                    position.EndDate = adjustedEndDateForEmployee == DateTime.MaxValue ? PublicConstants.DATETIME_MINVALUE_FOR_WINTID() : adjustedEndDateForEmployee;
                }
                else
                {
                    Log.Add($"Position {position.ExternalPositionId} would become invalid with start date {adjustedStartDateForEmployee:yyyy-MM-dd} and end date {adjustedEndDateForEmployee:yyyy-MM-dd}, " +
                            $"which is an invalid range (start > end). Marking position as deleted.");
                    position.IsDeleted = true;
                }
            }
        }

        /// <summary>
        /// Matches updated positions to original ones by internal PositionId and skips new
        /// positions that have no original. Shift plans and extras are trimmed only when the
        /// sanitized end moved earlier; a later start is not handled here.
        /// </summary>
        private void UpdateShiftplansAndAnsattTilleggOnUpdatedPositions()
        {
            if (OriginalEmployee == null)
            {
                return;
            }

            foreach (var updatedPosition in UpdatedPositions)
            {
                var originalPosition = OriginalEmployee.AllPositions.SingleOrDefault(x => x.PositionId == updatedPosition.PositionId);

                if (originalPosition == null)
                {
                    continue;
                }

                if (originalPosition.SanitizedEndDate > updatedPosition.SanitizedEndDate)
                {
                    FixShiftPlanAssignmentsOnPositionWithUpdatedEndDate(updatedPosition);
                    FixAssociatedCategoryOnPositionWithUpdatedEndDate(updatedPosition);
                }
            }
        }

        /// <summary>
        /// Snapshot import types treat any original external ID missing from the snapshot as
        /// deleted and do not read IsDeleted. A flagged position that is still listed in the
        /// snapshot is therefore not in this result for those types. Other types delete only
        /// flagged positions, throw a ValidationException for a flagged new position, and refuse to
        /// remove the employee's last position.
        /// </summary>
        private IEnumerable<string> ListDeletedExternalPositionIdsPerImportType(EmployeePositionImportTypeEnum importType, List<string> originalExternalPositionIDs, List<string> newAndUpdatedExternalPositionIDs)
        {
            if (importType == EmployeePositionImportTypeEnum.SnapshotImport || importType == EmployeePositionImportTypeEnum.SnapshotImportByFirm)
            {
                return originalExternalPositionIDs.Except(newAndUpdatedExternalPositionIDs);
            }

            var positionsToDelete = new List<string>();

            foreach (var position in DeletedPositions)
            {
                if (position.IsNew)
                {
                    throw new ValidationException(WinTid.CantSetNewPositionDeleted);
                }
                positionsToDelete.Add(position.ExternalPositionId);
            }

            ValidateNotDeletingOnlyPosition(positionsToDelete);

            return positionsToDelete;
        }

        /// <summary>
        /// Throws only when exactly one position is being deleted, the original employee has
        /// exactly one position and no new position arrives. Deleting the only position while
        /// adding a new one passes.
        /// </summary>
        private void ValidateNotDeletingOnlyPosition(List<string> positionsToDelete)
        {
            bool onlyPositionWillBeDeleted = positionsToDelete.Count == 1 && OriginalEmployee.AllPositions.Count == 1;
            bool containsNewPosition = Array.Exists(UpdatedPositions, x => x.IsNew);

            if (onlyPositionWillBeDeleted && !containsNewPosition)
            {
                throw new ValidationException(WinTid.CantDeleteEmployeesOnlyPosition);
            }
        }

        /// <summary>
        /// The action is queued before the lookup, so an ID that is not in Positions still gets an
        /// UpdateInResultOnPosition. The lookup only supplies the external ID for the log line.
        /// </summary>
        private void AddUpdateInResultActions()
        {
            foreach (var positionId in this.PositionIdsToUpdateAccumulatedInResults)
            {
                this.Actions.Add(new UpdateInResultOnPosition(positionId,
                    "Accumulated in results updated due to position changes"));

                var positionToUpdateInResult = Positions.SingleOrDefault(x => x.PositionId == positionId);
                if (positionToUpdateInResult == null)
                {
                    this.Log.Add($"Expected to update in-results on position with internal position_id {positionId}, but was not able " +
                            $"to find it in the available list of positions, so skipping it.");
                    continue;
                }

                var externalPositionId = positionToUpdateInResult.ExternalPositionId;
                this.Log.Add($"Will update in-results on position {externalPositionId}");
            }
        }

        /// <summary>
        /// Queues one TryMoveData per candidate under the original employee's external ID. The
        /// range end is cut to its date, so a range ending at 23:59:59.999 on day 20 is sent as
        /// ending at day 20 00:00, while the start keeps its time.
        /// </summary>
        private void AddDataMoveActions()
        {
            foreach (var candidatesForChain in this.CandidateDataTransfers)
            {
                foreach (var candidateRange in candidatesForChain.Value)
                {
                    var fromExternalPositionId = candidateRange.fromPositionId;
                    var toExternalPositionId = candidateRange.toPositionId;
                    var range = candidateRange.orphanedRange;
                    this.Actions.Add(new TryMoveData(this.OriginalEmployee.ExternalEmployeeId, fromExternalPositionId,
                        toExternalPositionId,
                        new TimeRange(range.Start, range.End.Date), ""));
                }
            }
        }

        /// <summary>
        /// One MarkPositionDeleted per deleted external ID, addressed with the original employee's
        /// external ID.
        /// </summary>
        private void AddMarkPositionDeletedActions()
        {
            foreach (var externalId in this.DeletedExternalPositionIds)
            {
                this.Actions.Add(new MarkPositionDeleted(this.OriginalEmployee.ExternalEmployeeId, externalId, ""));
            }
        }

        /// <summary>
        /// Cuts the range end to its date in the same way as AddDataMoveActions. Each action names
        /// only the source position, because there is no target.
        /// </summary>
        private void AddImmovableDataDeleteActions()
        {
            foreach (var candidateDeleteForChain in this.CandidateImmovableDataDeletes)
            {
                foreach (var tuple in candidateDeleteForChain.Value)
                {
                    var fromExternalPositionId = tuple.positionId;
                    var range = tuple.orphanedRange;
                    this.Actions.Add(new TryDeleteImmovableData(this.OriginalEmployee.ExternalEmployeeId, fromExternalPositionId,
                        new TimeRange(range.Start, range.End.Date), ""));
                }
            }
        }
        
        /// <summary>
        /// Checks each chain of Positions separately, so positions in different chains may overlap.
        /// Each position becomes a range running to the last millisecond of its end day, or to
        /// DateTime.MaxValue when its sanitized end is MaxValue. A position from day 1 to day 10
        /// followed by one from day 11 does not overlap, but a second position starting on day 10
        /// does, because both cover day 10.
        /// </summary>
        private bool ValidateNoOverlappingPositionsInAnyChain()
        {
            foreach (var chain in Positions.GroupBy(x => x.CorrelationId))
            {
                var collection = new TimePeriodCollection();
                foreach (var position in chain.Where(x => !x.IsDeleted))
                {
                    collection.Add(new TimeRange(position.StartDate,
                        position.SanitizedEndDate != DateTime.MaxValue ? position.EndDate.AddDays(1).AddMilliseconds(-1) : DateTime.MaxValue));
                }
                if (collection.HasOverlapsInclusive())
                {
                    Fail(SnapshotFailReasons.PositionsInChainHaveOverlappingDates, chain.Key, string.Join(",", chain.Select(x => x.ExternalPositionId)));
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Pairs updated and original positions by external ID. New positions have no original and
        /// are skipped, and a changed position with identical start and sanitized end dates is
        /// skipped too.
        /// </summary>
        private IEnumerable<string> ListPositionsWithUpdatedStartOrEndDate()
        {
            var result = new List<string>();
            if (OriginalEmployee == null)
            {
                return result;
            }
            foreach (var updated in this.UpdatedPositions)
            {
                var original = this.OriginalEmployee.AllPositions.Find(x => x.ExternalPositionId == updated.ExternalPositionId);
                if (original == null)
                {
                    continue;
                }
                if (original.StartDate != updated.StartDate || original.SanitizedEndDate != updated.SanitizedEndDate )
                {
                    result.Add(original.ExternalPositionId);
                }
            }

            return result;
        }

        /// <summary>
        /// Each updated position that existed before is listed by its original internal PositionId,
        /// even if its dates are unchanged. The next position is searched among original positions
        /// not in UpdatedPositions plus the updated ones, so updated dates take precedence, minus
        /// those with a queued MarkPositionDeleted. A found next position is added only if it is
        /// not new.
        /// </summary>
        private IEnumerable<long> ListPositionsThatNeedAccumulatedInResultsUpdated()
        {
            var result = new List<long>();
            if (this.OriginalEmployee == null)
            {
                return result;
            }
            foreach (var updated in this.UpdatedPositions)
            {
                var original = this.OriginalEmployee.AllPositions.Find(x => x.ExternalPositionId == updated.ExternalPositionId);
                if (original == null)
                {
                    continue;
                }

                // Assume that the original position needs accumulation updating, even if the start/end-dates are the same
                result.Add(original.PositionId);

                // Also check if the next position needs update
                var updatedOrUnchangedPositions = this.OriginalEmployee.AllPositions.Where(x => Array.TrueForAll(this.UpdatedPositions, y => y.PositionId != x.PositionId)).Union(this.UpdatedPositions);
                
                // Reads Actions, so AddMarkPositionDeletedActions must have run first; otherwise a
                // position being deleted could be picked as the next one.
                var markedDeleted = this.Actions.OfType<MarkPositionDeleted>().Select(x => x.ExternalPositionId).ToList();
                var updatedOrUnchangedPositionsExceptOnesMarkedForDeletion = updatedOrUnchangedPositions.Where(x => !markedDeleted.Contains(x.ExternalPositionId));
                if(InResultHelper.TryGetUnambiguousNextPosition(updatedOrUnchangedPositionsExceptOnesMarkedForDeletion, original.PositionId,  this.CopyInResultsFromAllChains, out var nextPosition) && !nextPosition.IsNew)
                {
                    // Next position is the one that will need to be updated
                    result.Add(nextPosition.PositionId);
                }
            }

            // Distinct removes repeated IDs, for example a position that is updated itself and is
            // also the next position of another updated one.
            return result.Distinct();
        }

        /// <summary>
        /// Collects the ranges losing coverage in each chain: deleted positions first, then the
        /// cut-off parts of each position in UpdatedExternalPositionIds. Both lookups use First by
        /// external ID, and they find a match here because that list was built only from IDs
        /// present on both sides.
        /// </summary>
        private void AddOrphanedDataRangesToOrphanedData()
        {
            this.AddDeletedPositionRangesToOrphanedData();
            foreach (var externalPositionId in UpdatedExternalPositionIds)
            {
                var existingPosition = OriginalEmployee.AllPositions.First(x => x.ExternalPositionId == externalPositionId);
                var updatedPosition = UpdatedPositions.First(x => x.ExternalPositionId == externalPositionId);

                foreach (var orphanedRange in GetOrphanedRanges(
                    new DateTimeInterval(existingPosition.StartDate, existingPosition.SanitizedEndDate),
                    new DateTimeInterval(updatedPosition.StartDate, updatedPosition.SanitizedEndDate)))
                {

                    if (!this.OrphanedDataRanges.ContainsKey(existingPosition.CorrelationId))
                    {
                        this.OrphanedDataRanges.Add(existingPosition.CorrelationId, new List<OrphanRange>());
                    }

                    // The range is stored with the original position's chain, internal ID and
                    // external ID, so the later candidate steps can name the source.
                    this.OrphanedDataRanges[existingPosition.CorrelationId].Add(new OrphanRange(existingPosition.PositionId, existingPosition.ExternalPositionId, existingPosition.CorrelationId, (TimeRange)orphanedRange));
                    this.Log.Add($"Found orphaned data range on position {existingPosition.ExternalPositionId} from {orphanedRange.Start:yyyy-MM-dd} to {orphanedRange.End:yyyy-MM-dd}");
                    
                }
            }
        }

        /// <summary>
        /// For each range a chain now covers that its original positions did not, queues a
        /// TryMoveData into every updated, non-deleted position of the chain that overlaps it. The
        /// action names only the receiving position. Retaken ranges and position intervals both end
        /// at midnight after their last day, so the overlap is shortened by one day before it is
        /// queued.
        /// </summary>
        private void DetermineRetakenDataRanges()
        {
            foreach (var candidateRetakeCorrelationGroup in this.GenerateRetakenCandidates())
            {
                var chainId = candidateRetakeCorrelationGroup.Key;
                var affectedPositionsInChain = this.UpdatedPositions
                    .Where(x => x.CorrelationId == chainId && !x.IsDeleted).ToList();

                foreach (var candidateRetakeRange in candidateRetakeCorrelationGroup.Value)
                {
                    bool hasFoundNewOrUpdatedPositionToMoveDataTo = false;

                    foreach (var position in affectedPositionsInChain)
                    {
                        var positionEndDatePlusOneDay = position.SanitizedEndDate != DateTime.MaxValue
                            ? position.EndDate.AddDays(1)
                            : DateTime.MaxValue;
                        var positionInterval = new TimeRange(position.StartDate, positionEndDatePlusOneDay);

                        var intersectStart = candidateRetakeRange.Start > positionInterval.Start ? candidateRetakeRange.Start : positionInterval.Start;
                        var intersectEnd = candidateRetakeRange.End < positionInterval.End ? candidateRetakeRange.End : positionInterval.End;

                        // The strict comparison excludes positions that only touch the retaken
                        // range at a midnight boundary. For example, a chain that originally ended
                        // on day 20 and is extended to day 25 gives the retaken range day 21 to
                        // day 26 00:00. A position from day 1 to day 26 00:00 overlaps it, and day
                        // 21 to day 25 is queued.
                        if (intersectStart < intersectEnd)
                        {
                            hasFoundNewOrUpdatedPositionToMoveDataTo = true;

                            var intersectEndMinusOne = intersectEnd != DateTime.MaxValue ? intersectEnd.AddDays(-1) : DateTime.MaxValue;
                            this.Actions.Add(new TryMoveData(this.OriginalEmployee.ExternalEmployeeId, position.ExternalPositionId, new TimeRange(intersectStart, intersectEndMinusOne),
                                "Ownerlessdata automatically migrated to re-taken date ranges in chain"));
                            this.Log.Add($"Found retaken date to try to move data to position {position.ExternalPositionId} " +
                                         $"between {intersectStart:yyyy-MM-dd} and {intersectEndMinusOne:yyyy-MM-dd}");
                        }
                    }

                    // No action is queued for this range in this case, only the warning.
                    if (!hasFoundNewOrUpdatedPositionToMoveDataTo)
                    {
                        this.Log.Add($"WARNING: Could not find updated position for retaken range in chain {chainId} " +
                                     $"from {candidateRetakeRange.Start:yyyy-MM-dd} to {candidateRetakeRange.End:yyyy-MM-dd}. " +
                                     $"This may occur with single-day positions or when positions are not marked as new/changed.");
                    }
                }
            }
        }

        /// <summary>
        /// Subtracts the original chain's ranges from the snapshot chain's ranges, which leaves the
        /// days that are newly covered. Chains without a CorrelationId are ignored, and with no
        /// original employee nothing is returned, so a new employee gets no retaken moves.
        /// </summary>
        private Dictionary<string, ITimePeriodCollection> GenerateRetakenCandidates()
        {
            var result = new Dictionary<string, ITimePeriodCollection>();
            foreach (var chain in this.Positions.Where(x=> !string.IsNullOrEmpty(x.CorrelationId)).GroupBy(x => x.CorrelationId))
            {
                var correlationId = chain.Key;

                var updatedChainPeriods = this.GetNewAndUpdatedPositions(chain);

                ITimePeriodCollection candidatesOrphanedPeriods = new TimePeriodCollection();
                if (this.OriginalEmployee != null)
                {
                    var originalChainPeriods = this.GetOriginalPositions(correlationId);

                    // The final true tells the subtractor to combine each side's periods before
                    // subtracting. Empty chains are then dropped by the check below.
                    candidatesOrphanedPeriods = new TimePeriodSubtractor<TimeRange>().SubtractPeriods(updatedChainPeriods, originalChainPeriods, true);
                }

                // The subtraction can result in empty candidate composite dates in the collection
                if (candidatesOrphanedPeriods.Any())
                {
                    result.Add(correlationId, candidatesOrphanedPeriods);

                }
            }

            return result;
        }

        /// <summary>
        /// Subtracts the snapshot chain from the original chain to find days no longer covered.
        /// Only chains that still hold a kept, non-new position are examined. The snapshot side
        /// still includes the chain's new positions through GetNewAndUpdatedPositions, so a gap
        /// filled by a new position is not reported.
        /// </summary>
        private void GenerateGapCandidates()
        {
            var result = new Dictionary<string, ITimePeriodCollection>();
            foreach (var chain in this.Positions.Where(x => !string.IsNullOrEmpty(x.CorrelationId) && !x.IsNew && !x.IsDeleted).GroupBy(x => x.CorrelationId))
            {
                var correlationId = chain.Key;

                var updatedChainPeriods = this.GetNewAndUpdatedPositions(chain);

                ITimePeriodCollection candidatesOrphanedPeriods = new TimePeriodCollection();
                if (this.OriginalEmployee != null)
                {
                    var originalChainPeriods = this.GetOriginalPositions(correlationId);

                    candidatesOrphanedPeriods = new TimePeriodSubtractor<TimeRange>().SubtractPeriods(originalChainPeriods, updatedChainPeriods, true);
                }

                // The subtraction can result in empty candidate composite dates in the collection
                if (candidatesOrphanedPeriods.Any())
                {
                    result.Add(correlationId, candidatesOrphanedPeriods);
                    Log.Add($"Found {candidatesOrphanedPeriods.Count} gaps that might need to have absences and sick leaves ended inside positions.");

                }
            }

            // Replaced even when empty, so AddSplitAbsenceActions can iterate it without a null
            // check once the constructor gets this far.
            this.GapCandidates = result;
        }

        /// <summary>
        /// Builds the original chain's ranges with an exclusive end: from the start to midnight
        /// after EndDate, or to DateTime.MaxValue when the position is open-ended. Day 1 to day 10
        /// becomes day 1 00:00 to day 11 00:00, so consecutive positions touch instead of leaving a
        /// one-day hole.
        /// </summary>
        private TimePeriodCollection GetOriginalPositions(string correlationId)
        {
            return new TimePeriodCollection(this.OriginalEmployee.AllPositions
                .Where(x => x.CorrelationId == correlationId)
                .Select(x => new TimeRange(x.StartDate,
                    x.SanitizedEndDate == DateTime.MaxValue ? x.SanitizedEndDate : x.EndDate.AddDays(1)))
            );
        }

        /// <summary>
        /// Uses the same exclusive-end ranges as GetOriginalPositions. It covers every position in
        /// the given group plus every new position of the same chain from Positions, which matters
        /// when the caller's group leaves new positions out.
        /// </summary>
        private TimePeriodCollection GetNewAndUpdatedPositions(IGrouping<string, EmployeePositionCargoWithRelations> chain)
        {
            var newPositions = this.Positions.Where(x => x.IsNew && x.CorrelationId == chain.Key)
                .Select(x => new TimeRange(x.StartDate,
                    x.SanitizedEndDate == DateTime.MaxValue ? x.SanitizedEndDate : x.EndDate.AddDays(1)));

            var result = new TimePeriodCollection(chain.Select(x => new TimeRange(x.StartDate,
                x.SanitizedEndDate == DateTime.MaxValue ? x.SanitizedEndDate : x.EndDate.AddDays(1))));

            return new TimePeriodCollection(newPositions.Union(result));
        }

        /// <summary>
        /// Puts each chain's orphaned ranges and updated-position ranges into one collection and
        /// intersects them, keeping only stretches where ranges overlap. A stretch becomes a
        /// transfer when one updated position of the chain spans it and one orphaned range contains
        /// it. A stretch that no single updated position spans is skipped without a log entry.
        /// </summary>
        private void AddDataMoveCandidates()
        {
            var intersector = new TimePeriodIntersector<TimeRange>();

            foreach (var correlationId in this.OrphanedDataRanges.Keys)
            {
                var updatedIntervals = this.UpdatedPositions
                    .Where(x => x.CorrelationId == correlationId)
                    .Select(x => new TimeRange(x.StartDate, x.SanitizedEndDate != DateTime.MaxValue ? x.SanitizedEndDate.AddDays(1).AddMilliseconds(-1) : DateTime.MaxValue));
                var allOrphanedRanges = new TimePeriodCollection(this.OrphanedDataRanges[correlationId].Select(x => x.Interval).Concat(updatedIntervals));

                // For example, a position that shrinks from day 1–20 to day 1–15 leaves an orphan
                // from day 16 to day 20 00:00. A new position from day 16 to day 30 overlaps it on
                // that stretch, which becomes a move from the first position to the second.
                var intersectedIntervals = intersector.IntersectPeriods(allOrphanedRanges, true);

                // The intersection can result in empty candidate composite dates in the collection
                if (intersectedIntervals.Any())
                {
                    if (!this.CandidateDataTransfers.ContainsKey(correlationId))
                    {
                        this.CandidateDataTransfers.Add(correlationId, new List<(string fromPositionId, string toPositionId, TimeRange orphanedRange)>());
                    }

                    foreach (var timeRange in intersectedIntervals.OfType<TimeRange>())
                    {
                        if (!this.OrphanedDataRanges.TryGetValue(correlationId, out var orphanedRangesList))
                        {
                            throw new WinTidApplicationException($"No orphaned data found on correlation ID {correlationId}. This should not happen.");
                        }
                        // When several positions qualify, the first in array order wins. The end
                        // check uses the date part of the range end, so a range ending at
                        // 23:59:59.999 on day 20 needs a position ending on day 20 or later.
                        var targetPosition = this.UpdatedPositions.FirstOrDefault(x =>
                        {
                            if (x.StartDate <= timeRange.Start)
                            {
                                if (x.SanitizedEndDate >= timeRange.End.Date)
                                {
                                    // Positions in the same chain
                                    return correlationId == x.CorrelationId;
                                }
                            }

                            return false;
                        });

                        if (targetPosition != null)
                        {
                            var sourcePosition = orphanedRangesList.Find(x => x.Interval.Start <= timeRange.Start && x.Interval.End >= timeRange.End);

                            if (sourcePosition == null)
                            {
                                throw new WinTidApplicationException($"No source position found for orphaned data on correlation ID {correlationId}. This should not happen.");
                            }

                            if (!string.IsNullOrEmpty(sourcePosition.ExternalPositionId))
                            {
                                this.CandidateDataTransfers[correlationId].Add((sourcePosition.ExternalPositionId, targetPosition.ExternalPositionId, timeRange));
                                this.Log.Add($"Found a candidate for moving data from position {sourcePosition.ExternalPositionId} to {targetPosition.ExternalPositionId} " +
                                             $"between {timeRange.Start:yyyy-MM-dd} and {timeRange.End:yyyy-MM-dd}");
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Subtracts the chain's updated-position ranges from its orphaned ranges; what remains has
        /// no position in the chain to receive its data. A deleted position from day 1 to day 10
        /// with no overlapping updated position stays whole. If a new position covers day 6
        /// onwards, only day 1 to day 6 00:00 remains.
        /// </summary>
        private void AddImmovableDataDeleteCandidates()
        {
            var subtractor = new TimePeriodSubtractor<TimeRange>();

            foreach (var correlationId in this.OrphanedDataRanges.Keys)
            {
                var updatedIntervals = new TimePeriodCollection(this.UpdatedPositions
                    .Where(x => x.CorrelationId == correlationId)
                    .Select(x => new TimeRange(x.StartDate, x.SanitizedEndDate != DateTime.MaxValue ? x.SanitizedEndDate.AddDays(1).AddMilliseconds(-1) : DateTime.MaxValue))
                    );

                var orphanedIntervals = new TimePeriodCollection(this.OrphanedDataRanges[correlationId].Select(x => x.Interval));
                var subtractedPeriods = subtractor.SubtractPeriods(orphanedIntervals, updatedIntervals, true);

                // The subtraction can result in empty candidate composite dates in the collection, filtering those out here
                if (subtractedPeriods.Any())
                {
                    if (!this.CandidateImmovableDataDeletes.ContainsKey(correlationId))
                    {
                        this.CandidateImmovableDataDeletes.Add(correlationId, new List<(string positionId, TimeRange orphanedRange)>());
                    }

                    foreach (var timeRange in subtractedPeriods.OfType<TimeRange>())
                    {
                        if (!this.OrphanedDataRanges.TryGetValue(correlationId, out var orphanedRangesList))
                        {
                            throw new WinTidApplicationException($"No orphaned data found on correlation ID {correlationId}. This should not happen.");
                        }
                        // Throws when no single orphaned range contains the remaining stretch.
                        var sourcePosition = orphanedRangesList.Find(x => x.Interval.Start <= timeRange.Start && x.Interval.End >= timeRange.End) ?? throw new WinTidApplicationException($"No source position found for orphaned data on correlation ID {correlationId}. This should not happen.");
                        if (!string.IsNullOrEmpty(sourcePosition.ExternalPositionId))
                        {
                            this.CandidateImmovableDataDeletes[correlationId].Add((sourcePosition.ExternalPositionId, timeRange));
                            this.Log.Add($"Found a candidate for deleting immovable data from position {sourcePosition.ExternalPositionId} " +
                                         $"between {timeRange.Start:yyyy-MM-dd} and {timeRange.End:yyyy-MM-dd}");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Each deleted position's whole span becomes orphaned, from StartDate to SanitizedEndDate,
        /// with no day added to the end. The position is looked up in the original by external ID,
        /// and First throws if the ID is not there.
        /// </summary>
        private void AddDeletedPositionRangesToOrphanedData()
        {
            foreach (var externalPositionId in this.DeletedExternalPositionIds)
            {
                var position = this.OriginalEmployee.AllPositions.First(x => x.ExternalPositionId == externalPositionId);
                if (!this.OrphanedDataRanges.ContainsKey(position.CorrelationId))
                {
                    this.OrphanedDataRanges.Add(position.CorrelationId, new List<OrphanRange>());
                }
                this.OrphanedDataRanges[position.CorrelationId].Add(new OrphanRange(position.PositionId, position.ExternalPositionId, position.CorrelationId, new TimeRange(position.StartDate, position.SanitizedEndDate)));
            }
        }

        /// <summary>
        /// A subtraction-based variant of GetOrphanedRanges. When the updated end is earlier, one
        /// day is added to it so that day stays covered. For example, original day 1–20 and updated
        /// day 1–15 give updated end day 16 00:00, leaving day 16 to day 20. The cast requires
        /// every result to be a TimeRange, and the collection is then refilled with the cast items.
        /// </summary>
        public static ITimePeriodCollection GetOrphanedRangesDeprecated(DateTime originalStart, DateTime originalEnd, DateTime updatedStart, DateTime updatedEnd)
        {
            if (updatedEnd < originalEnd)
            {
                updatedEnd = updatedEnd.AddDays(1);
            }

            var result = SubtractUpdatedFromOriginalDateRanges(originalStart, originalEnd, updatedStart, updatedEnd);

            var list = result.Select(x => (TimeRange)x).ToList();
            result.Clear();
            result.AddAll(list);
            return result;
        }

        /// <summary>
        /// Returns up to two ranges: the cut-off tail when the updated end is earlier, and the
        /// cut-off head when the updated start is later. Each range is built from a date and a
        /// TimeSpan, and a negative span still gives a forward range because TimeRange orders its
        /// endpoints. For example, original end day 20 and updated end day 15 give a span of day 16
        /// minus day 20, which is −4 days, so the range is day 16 00:00 to day 20 00:00.
        /// </summary>
        public static ITimePeriodCollection GetOrphanedRanges(DateTimeInterval original, DateTimeInterval updated)
        {
            var res = new List<TimeRange>();

            if (updated.End < original.End)
            {
                var end = updated.End.AddDays(1) - original.End;
                // A tail of exactly one day gives a zero span, which is widened to the whole day.
                // Original end day 20 and updated end day 19 give day 20 00:00 to 23:59:59.999.
                if (end == TimeSpan.Zero)
                {
                    end = TimeSpan.FromDays(1).Subtract(TimeSpan.FromMilliseconds(1));
                }
                res.Add(new TimeRange(original.End, end));
            }

            if (updated.Start > original.Start)
            {
                // Original start day 1 and updated start day 5 give a span of day 5 minus day 2,
                // which is 3 days, so the range is day 1 00:00 to day 4 00:00. An updated start of
                // day 2 hits the zero case and gives all of day 1.
                var start = updated.Start - original.Start.AddDays(1);
                if (start == TimeSpan.Zero)
                {
                    start = TimeSpan.FromDays(1).Subtract(TimeSpan.FromMilliseconds(1));
                }
                res.Add(new TimeRange(original.Start, start));
            }

            return new TimePeriodCollection(res);
        }

        /// <summary>
        /// Removes the updated range from the original range and returns zero, one or two pieces,
        /// with the subtractor's combine flag set.
        /// </summary>
        public static ITimePeriodCollection SubtractUpdatedFromOriginalDateRanges(DateTime originalStart, DateTime originalEnd, DateTime updatedStart, DateTime updatedEnd)
        {
            var original = new TimePeriodCollection
            {
                new TimeRange(originalStart, originalEnd)
            };
            var updated = new TimePeriodCollection
            {
                new TimeRange(updatedStart, updatedEnd)
            };
            
            var subtractor = new TimePeriodSubtractor<TimeRange>();
            return subtractor.SubtractPeriods(original, updated, true);
        }

        /// <summary>
        /// Works on each chain of the snapshot, including unchanged and flagged positions. For each
        /// new or changed position, it looks for the earlier position it starts inside and may end
        /// that one the day before.
        /// </summary>
        private void SetEndDateOnPreviousPositionIfNextPositionGrowsIntoIt(List<EmployeePositionCargoWithRelations> listOfNewAndUpdatedPositionsInternal, EmployeeCargo originalEmployee)
        {
            var listGroupedByCorrelationId = listOfNewAndUpdatedPositionsInternal.GroupBy(x => x.CorrelationId);
            foreach (var chain in listGroupedByCorrelationId)
            {
                // Only set previous position end date when there are multiple positions in the same chain
                if (chain.Count() == 1)
                {
                    continue;
                }

                var newOrChanged = chain.Where(x => x.IsNew || x.IsChanged).ToList();
                foreach (var updatedPosition in newOrChanged)
                {
                    // Find the previous position
                    var previousPosition = FindPreviousPositionForSettingDateOrNull(chain, updatedPosition);

                    if (previousPosition != null)
                    {
                        UpdateEndDateOnPreviousPositionIfUnchanged(originalEmployee, previousPosition, updatedPosition);
                    }
                }
            }
        }

        /// <summary>
        /// Single throws if the previous position's PositionId is not among the original employee's
        /// positions.
        /// </summary>
        private void UpdateEndDateOnPreviousPositionIfUnchanged(EmployeeCargo originalEmployee, EmployeePositionCargoWithRelations previousPosition, EmployeePositionCargoWithRelations updated)
        {
            // Only change previous position end date if either:
            // * The previous position has not been changed (original end date = new end date)
            // * Sanitized end date on previous ends between update start date and update end date
            if (originalEmployee.AllPositions.Single(x => x.PositionId == previousPosition.PositionId).EndDate == previousPosition.EndDate ||
                (previousPosition.SanitizedEndDate >= updated.StartDate && previousPosition.SanitizedEndDate <= updated.SanitizedEndDate))
            {
                // For example, a previous position from day 1 with no end and a new position
                // starting on day 10: the previous EndDate becomes day 9, which removes the
                // overlap the chain check would otherwise reject.
                var newEndDate = updated.StartDate.AddDays(-1);
                previousPosition.EndDate = newEndDate;
                Log.Add($"Previous position {previousPosition.ExternalPositionId} ends on {previousPosition.EndDate:yyyy-MM-dd}, " +
                        $"but the next updated position {updated.ExternalPositionId} starts on {updated.StartDate:yyyy-MM-dd}. " +
                        $"Since import type is WithoutImplicitDeletionAndSetsPreviousPositionEndDate, setting the previous position end date to {newEndDate:yyyy-MM-dd} to avoid overlap.");
            }
        }

        /// <summary>
        /// Extras starting after the new EndDate are removed. Then the latest extra starting on or
        /// before the sanitized end gets TilDato set to the position's EndDate, if it was
        /// open-ended or ran past that end. For example, with the position now ending day 15 and
        /// extras from day 1 (open) and day 18, the day-18 extra is removed and the day-1 extra
        /// ends on day 15. ToList builds the removal set first, so removing inside the loop does
        /// not alter the sequence being enumerated.
        /// </summary>
        private void FixAssociatedCategoryOnPositionWithUpdatedEndDate(EmployeePositionCargoWithRelations position)
        {
            var associatedExtrasAfterPosition = position.AnsattTilleggList.Where(x => x.FromDate > position.EndDate).ToList();

            var associatedExtrasInEnd = position.AnsattTilleggList
                .Where(x => x.FromDate <= position.SanitizedEndDate).OrderByDescending(x => x.FromDate).FirstOrDefault();

            foreach (var extra in associatedExtrasAfterPosition)
            {
                position.AnsattTilleggList.Remove(extra);
                Log.Add($"Removing extra with category {extra.KategoriNr} on position {position.ExternalPositionId} " +
                        $"between {extra.FraDato:yyyy-MM-dd} and {extra.TilDato:yyyy-MM-dd} as it would end up outside the position.");
            }

            if (associatedExtrasInEnd != null)
            {
                if (associatedExtrasInEnd.ToDate.IsWintidOpenEnded() || associatedExtrasInEnd.ToDate > position.SanitizedEndDate)
                {
                    associatedExtrasInEnd.TilDato = position.EndDate;

                    Log.Add($"Setting end date to on extra with category {associatedExtrasInEnd.KategoriNr} " +
                            $"between {associatedExtrasInEnd.FraDato:yyyy-MM-dd} and {associatedExtrasInEnd.TilDato:yyyy-MM-dd} " +
                            $"to the updated position end date {position.EndDate:yyyy-MM-dd}  ");
                }
            }
        }

        /// <summary>
        /// Applies the same trimming to the shift plans in AnsattShiftPlanList. Plans starting
        /// after the new EndDate are removed, and the latest plan starting by the sanitized end is
        /// closed at EndDate when it is open-ended or runs past it. Both selections are made before
        /// any removal.
        /// </summary>
        private void FixShiftPlanAssignmentsOnPositionWithUpdatedEndDate(EmployeePositionCargoWithRelations position)
        {
            var associatedShiftPlansAfterPosition = position.AnsattShiftPlanList.Values
                .Where(x => x.StartDate > position.EndDate).ToList();
            var lastShiftPlanInPosition = position.AnsattShiftPlanList.Values
                .Where(x => x.StartDate <= position.SanitizedEndDate).OrderByDescending(x => x.StartDate).FirstOrDefault();

            foreach (var item in associatedShiftPlansAfterPosition)
            {
                position.AnsattShiftPlanList.Remove(item);
                Log.Add($"Removing shift plan {item.EmployeeShiftPlanNr} starting on {item.StartDate:yyyy-MM-dd} " +
                        $"from position {position.ExternalPositionId} since it would up outside the position.");
            }

            if (lastShiftPlanInPosition != null)
            {
                if (lastShiftPlanInPosition.IsOpenEnded || lastShiftPlanInPosition.EndDate > position.SanitizedEndDate)
                {
                    lastShiftPlanInPosition.EndDate = position.EndDate;

                    Log.Add($"Setting end date on open-ended shiftplan {lastShiftPlanInPosition.EmployeeShiftPlanNr} " +
                            $"on postion {position.ExternalPositionId}");
                }
            }
        }

        /// <summary>
        /// Picks, among the chain's non-new positions that start strictly before the updated one,
        /// the latest-starting one that the updated position starts inside. The updated position
        /// must end no earlier than it, or both must be open-ended. The strict start comparison
        /// excludes the updated position itself. Previous day 1–20 with updated day 10–30
        /// qualifies; updated day 10–15 does not, because it lies wholly inside.
        /// </summary>
        private static EmployeePositionCargoWithRelations FindPreviousPositionForSettingDateOrNull(IGrouping<string, EmployeePositionCargoWithRelations> positions, EmployeePositionCargoWithRelations updated)
        {
            var previouscandidates = positions.Where(prev =>
                prev.StartDate < updated.StartDate

                // Updated position start date should be inside or after the previous positions sanitized end date
                && updated.StartDate <= prev.SanitizedEndDate

                // Updated sanitized end date should be after previous sanitized end date, except when both updated and prev is open ended
                && (prev.SanitizedEndDate <= updated.SanitizedEndDate
                        || (prev.EndDate.IsWintidOpenEnded()) && updated.EndDate.IsWintidOpenEnded())
                    && prev.IsNew == false).OrderByDescending(x => x.StartDate).FirstOrDefault();

            return previouscandidates;
        }

        /// <summary>
        /// Clears IsLegalChange, writes a log line and the localized FailReason, and throws
        /// ArgumentOutOfRangeException for an unknown reason. It does not stop the constructor;
        /// each caller returns right after it.
        /// </summary>
        private void Fail(SnapshotFailReasons reason, params object[] translationParameters)
        {
            IsLegalChange = false;

            switch (reason)
            {
                case SnapshotFailReasons.PositionMissingExternalPositionId:
                    Log.Add($"Some positions are missing External Position Id. Position id's: {translationParameters[0]}");
                    // translationParameters are passed as the format arguments in order. For
                    // overlaps, {0} is the chain's CorrelationId and {1} is the comma-joined list
                    // of external IDs.
                    FailReason = string.Format(WinTid.WinTid_Employee_Position_Snapshot_Validation_Error_Missing_ExternalPositionId, translationParameters);
                    break;
                case SnapshotFailReasons.PositionsInChainHaveOverlappingDates:
                    Log.Add($"Overlapping positions on chain {translationParameters[0]}. Position id's: {translationParameters[1]}");
                    FailReason = string.Format(WinTid.WinTid_Employee_Position_Snapshot_Validation_Error_PositionsInChain_OverlappingDates, translationParameters);
                    break;
                default:
                    Log.Add($"FAILURE: Unkown reason");
                    throw new ArgumentOutOfRangeException(nameof(reason), reason, $"EmployeePositionSnapshot update failed for unknown reason: {reason}");
            }

            Log.Add($"FAILURE: {FailReason}");

            IsLegalChange = false;
        }
    }
}
