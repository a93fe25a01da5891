/*
 * Builds the paged, filtered and sorted list of position assignments that a manager is editing,
 * and works out how a requested change alters that list: deleting one or all positions, setting
 * read-only state, or adding and removing departments. Lookup data for the manager (positions,
 * employees, department names and the manager's own explicit assignments) is loaded once and kept
 * in a static MemoryCache for 15 minutes per user, together with one assignment cache for each
 * active user. A request runs CalculatePositionAssignmentResultFromOptions, which recalculates all
 * assignments from the current options. It then derives separate adjustment results for
 * delete/read-only and for department changes, merges them into adjusted options and recalculates
 * again. Comparing the first and second calculations gives what was added, adjusted and removed.
 * Many helpers change PositionAssignmentModel objects in place, so the order of the steps matters.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Caching;
using SupportLibrary.Data;
using SupportLibrary.Extensions;
using SupportLibrary.Logging;
using SupportLibrary.SupportLib;
using Calmeria.Cargo;
using Calmeria.Cargo.Assignments;
using Calmeria.Cargo.Ansatt;
using Calmeria.Cargo.Enhet;
using Calmeria.Cargo.Sikkerhet;
using Calmeria.Resources;
using Calmeria.Service.Ansatt;
using Calmeria.Service.Enhet;


namespace Calmeria.Service.Assignments
{
    /// <summary>
    /// Stateless apart from the shared static cache; every request rebuilds its results from
    /// options plus cached lookup data.
    /// </summary>
    public class AssignmentSavingService : AbstractService
    {
        /// <summary>
        /// Each instance has its own AssignmentsService. It is used here only to load the explicit
        /// or authorized assignments of a user when a cache entry is missing.
        /// </summary>
        private readonly AssignmentsService _assignmentsService = new AssignmentsService();
        private static readonly ITraceLog Log = LogHelper.GetTraceLogger(typeof(AssignmentsService));

        /// <summary>
        /// Static and public, so every instance and any outside caller share the same entries. Keys
        /// come from GetAssignmentSavingCacheKeyForUser, one ManagerCacheInstances per manager user
        /// id.
        /// </summary>
        public static readonly MemoryCache MemoryCache = new MemoryCache("AssignmentsSavingServiceCache");

        /// <summary>
        /// Public entry point that runs without an outer transaction, so the internal overload
        /// opens and closes its own.
        /// </summary>
        public List<PositionAssignmentModel> ListPositionModelsForUnwantedPositions(string userId,
            List<long> positionIds)
        {
            return ListPositionModelsForUnwantedPositions(userId, positionIds, null);
        }

        /// <summary>
        /// Turns a list of position ids into assignment models with the same mapping that is used
        /// for the selection. Every id is treated as explicit and full access, and ids missing from
        /// the cached position map are dropped.
        /// </summary>
        internal List<PositionAssignmentModel> ListPositionModelsForUnwantedPositions(string userId,
            List<long> positionIds, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[]
            {
                userId, positionIds, transaction
            });

            // Used as given when the caller passes a transaction. This method only aborts or
            // finalizes it when transaction is null, so a caller's transaction is left for the
            // caller to close.
            var localTransaction = DataHelper.GetTransactionObject(transaction);

            try
            {
                // Returns early with an empty list, so no cache entry is loaded or built for an
                // empty request.
                if (positionIds.IsNullOrEmpty())
                {
                    return new List<PositionAssignmentModel>();
                }

                // resetCache is false here, so an existing cache entry for this user is reused as
                // it is.
                var managerCacheInstances = GetManagerCacheInstancesOrCreate(userId, false, localTransaction);
                // Each id is wrapped as a PositionReadOnlyModel with ReadOnly false before
                // parsing. The returned models therefore all carry full access.
                var positionsFromSelection =
                    ParsePositionsFromSelection(
                        positionIds.Select(x => new PositionReadOnlyModel(x, false)).ToList(), managerCacheInstances);

                Log.TraceExit(positionsFromSelection);
                return positionsFromSelection;
            }
            catch (Exception exception)
            {
                Log.TraceCatch(exception);

                // Rolls back only a transaction this call created itself. A transaction passed in
                // by a caller is left for that caller to abort.
                if (transaction == null)
                {
                    localTransaction.Abort();
                }

                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    localTransaction.FinalizeTransaction();
                }
            }
        }

        /// <summary>
        /// Public entry point without an outer transaction. The internal overload owns the
        /// transaction it opens.
        /// </summary>
        public PositionAssignmentResult GetPositionAssignmentResult(AssignmentsListingOptions options, string userId)
        {
            return GetPositionAssignmentResult(options, userId, null);
        }

        /// <summary>
        /// Main request path: clean up the options, fetch or build the cached data, trim selections
        /// the manager may not keep, then compute the full result. The try/catch/finally follows
        /// the same ownership rule as ListPositionModelsForUnwantedPositions.
        /// </summary>
        internal PositionAssignmentResult GetPositionAssignmentResult(AssignmentsListingOptions options, string userId
            , ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[]
            {
                options, userId, transaction
            });

            var localTransaction = DataHelper.GetTransactionObject(transaction);

            try
            {
                // Runs before the cache lookup, so the options are already cleaned up when they
                // feed key and cache decisions such as ActiveUserId and ResetCache.
                options.SanitizeLists();
                var (managerCacheInstances, activeUsersCache) =
                    GetAssignmentDataFromCacheOrAddIfNone(options, userId, localTransaction);
                // Needs the manager cache, so it can only run after
                // GetAssignmentDataFromCacheOrAddIfNone. It changes options in place before the
                // calculation reads SelectedPositions.
                options.SanitizeSelectedPositionsFromManagersSelfAccess(managerCacheInstances);
                var assignmentResult =
                    CalculatePositionAssignmentResultFromOptions(options, managerCacheInstances, activeUsersCache);
                Log.TraceExit(assignmentResult);
                return assignmentResult;
            }
            catch (Exception exception)
            {
                Log.TraceCatch(exception);

                if (transaction == null)
                {
                    localTransaction.Abort();
                }

                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    localTransaction.FinalizeTransaction();
                }
            }
        }


        /// <summary>
        /// Computes the full result in two passes. First every assignment is calculated from the
        /// current options. Then the delete/read-only changes and the department changes are
        /// derived from that first calculation. Both are merged by
        /// CombineAssignmentResultsWithAdjustmentResults, which recalculates with adjusted options.
        /// The page to show and the combined list of newly added positions come last.
        /// </summary>
        private PositionAssignmentResult CalculatePositionAssignmentResultFromOptions(
            AssignmentsListingOptions options, ManagerCacheInstances managersCache,
            ActiveUsersAssignmentCache activeUsersCache)
        {
            var allAssignments =
                CalculatedPositionAssignmentsFromFromCache(options, managersCache, activeUsersCache);

            // Applies the type filter, the keyword filter and the sort order. The delete/read-only
            // step works on this filtered list, so "remove all" and "set all read-only" only
            // affect what passes the current filter.
            var filteredPositions = ListFilteredOrderedAssignmentPositions(options, allAssignments);

            var changesFromDeleteOrReadOnly = GetAdjustmentResultFromDeletingOrReadOnlyChanges(
                options, filteredPositions);

            // Department changes are checked against the unfiltered list, so positions hidden by
            // the filter are still deleted when their department is removed.
            var changesFromDepartments = AdjustPositionsInSelectionFromDepartmentChanges(options,
                managersCache, allAssignments);

            var combinedAdjustmentResult =
                CombineAssignmentResultsWithAdjustmentResults(
                    changesFromDeleteOrReadOnly, changesFromDepartments, options.PositionIdsWeDontWant,
                    managersCache, allAssignments, options, activeUsersCache);

            var finalAssignmentsAdded =
                ListFinalAssignmentsAdded(combinedAdjustmentResult, options, filteredPositions);

            // Merges the added positions from all three results by position id. Full access wins
            // when the same id appears more than once.
            var positionsAddedOverAll =
                CombineListsOfPositionReadOnlyModelsAssignments(changesFromDepartments.PositionsAdded,
                    changesFromDeleteOrReadOnly.PositionsAdded, combinedAdjustmentResult.PositionsAdded);

            return new PositionAssignmentResult(combinedAdjustmentResult, finalAssignmentsAdded,
                positionsAddedOverAll, options);
        }

        /// <summary>
        /// Picks the page of assignments to return. When the combined result asks for adjusted
        /// assignments, only those are sorted again and cut to the page size from the start,
        /// ignoring CurrentIndex. Otherwise the normal page of the filtered list is returned.
        /// </summary>
        private List<PositionAssignmentModel> ListFinalAssignmentsAdded(
            PositionAdjustmentResult combinedAdjustmentResult, AssignmentsListingOptions options,
            List<PositionAssignmentModel> filteredPositions)
        {
            List<PositionAssignmentModel> finalAssignmentsAdded;

            if (combinedAdjustmentResult.UseAdjustedAssignments)
            {
                var assignmentsFromAdjustedResult = combinedAdjustmentResult.AssignmentsAdded;
                assignmentsFromAdjustedResult = ListOrderedAssignmentPositions(options, assignmentsFromAdjustedResult);
                finalAssignmentsAdded =
                    ListChunkByIndexFromAssignmentPositions(options, assignmentsFromAdjustedResult, false);
            }
            else
            {
                finalAssignmentsAdded =
                    ListChunkByIndexFromAssignmentPositions(options, filteredPositions);
            }

            return finalAssignmentsAdded;
        }

        /// <summary>
        /// Cache key for one manager: user id "abc" gives "AssignmentsCache_adjusting_abc". Both
        /// the builder and ClearMemoryCacheEntriesForUser use it, so they always address the same
        /// entry.
        /// </summary>
        private static string GetAssignmentSavingCacheKeyForUser(string userId)
        {
            return $"AssignmentsCache_adjusting_{userId}";
        }

        /// <summary>
        /// Concatenates three lists and keeps one entry per position id. OrderBy on the bool puts
        /// false first, so a full-access entry wins over a read-only one. Example: id 5 read-only
        /// in list1 and full access in list3 comes back once, with ReadOnly false. Output order
        /// follows the first appearance of each id in the concatenation.
        /// </summary>
        private List<PositionReadOnlyModel> CombineListsOfPositionReadOnlyModelsAssignments(
            List<PositionReadOnlyModel> list1, List<PositionReadOnlyModel> list2,
            List<PositionReadOnlyModel> list3)
        {
            var assignmentsCombined = new List<PositionReadOnlyModel>();

            foreach (var adjustedAssignmentGroup in list1.Concat(list2).Concat(list3)
                .GroupBy(x => x.PositionId))
            {
                var firstWithoutReadOnlyState = adjustedAssignmentGroup.OrderBy(x => x.ReadOnly).First();
                assignmentsCombined.Add(firstWithoutReadOnlyState);
            }

            return assignmentsCombined;
        }

        /// <summary>
        /// Same merge rule as above, for assignment models: one per position id, with the
        /// full-access model chosen when a read-only and a full-access copy share an id.
        /// </summary>
        private List<PositionAssignmentModel> CombineListsOfPositionAssignments(
            List<PositionAssignmentModel> list1, List<PositionAssignmentModel> list2)
        {
            return list1.Union(list2)
                .GroupBy(x => x.PositionId)
                .Select(x => x.OrderBy(y => y.ReadOnly).First())
                .Select(x => x)
                .ToList();
        }

        /// <summary>
        /// Merges the two adjustment results. It works out which unwanted (excluded) ids must
        /// become visible again after deletions, marks the adjustment as DeletedOrAdded when either
        /// result changed anything, and hands everything to GetCombinedAdjustmentResult for the
        /// second calculation.
        /// </summary>
        private PositionAdjustmentResult CombineAssignmentResultsWithAdjustmentResults(
            PositionAdjustmentResult changesFromDeletionOrReadOnly,
            PositionAdjustmentResult changesFromDepartments, List<long> positionIdsWeDontWant,
            ManagerCacheInstances managersCache, List<PositionAssignmentModel> allAssignments,
            AssignmentsListingOptions options, ActiveUsersAssignmentCache activeUsersCache)
        {
            // Deleted ids from both sources go into one set, so an id deleted by both counts once.
            var completeSetOfPositionIdsDeleted = ListMapOfAllPositionIdsRemoved(
                changesFromDeletionOrReadOnly.PositionIdsDeleted, changesFromDepartments.PositionIdsDeleted);


            var positionsToRemove = new List<long>();
            // Only when something is deleted does it need checking whether an employee lost their
            // last explicit assignment. Otherwise no unwanted id is released.
            if (completeSetOfPositionIdsDeleted.Count > 0)
            {
                var positionsToDelete = allAssignments
                    .Where(x => completeSetOfPositionIdsDeleted.Contains(x.PositionId))
                    .ToList();
                positionsToRemove =
                    ListPositionIdsToRemoveFromUnwantedListAfterDeletion(positionsToDelete,
                        positionIdsWeDontWant,
                        managersCache, allAssignments, completeSetOfPositionIdsDeleted);
            }

            // Starts from the delete/read-only result's type. If any add, delete or read-only list
            // in either result is non-empty, it is replaced below by DeletedOrAdded.
            var adjustmentType = changesFromDeletionOrReadOnly.AdjustmentType;
            if (changesFromDepartments.PositionIdsDeleted.Count > 0 ||
                changesFromDepartments.PositionsAdded.Count > 0 ||
                changesFromDeletionOrReadOnly.PositionsAdded.Count > 0
                || changesFromDeletionOrReadOnly.PositionIdsDeleted.Count > 0 ||
                changesFromDepartments.PositionsToChangeReadOnlyOn.Count > 0
                || changesFromDeletionOrReadOnly.PositionsToChangeReadOnlyOn.Count > 0)
            {
                adjustmentType = PositionAdjustmentType.DeletedOrAdded;
            }

            return GetCombinedAdjustmentResult(completeSetOfPositionIdsDeleted, changesFromDepartments,
                positionsToRemove, allAssignments, options, managersCache, activeUsersCache,
                changesFromDeletionOrReadOnly, adjustmentType);
        }

        private HashSet<long> ListMapOfAllPositionIdsRemoved(List<long> positionIdsDeletedFromAdjustment,
            List<long> positionIdsDeletedbyDepartments)
        {
            return new HashSet<long>(positionIdsDeletedFromAdjustment
                .Concat(positionIdsDeletedbyDepartments)
                .Distinct());
        }

        /// <summary>
        /// Builds adjusted options from all changes and recalculates assignments with them. The
        /// recalculated set is compared with the original by position id. Entries present in both
        /// whose type, read-only or read-only-disabled state changed, or that belong to the active
        /// user's employee, are reported as adjusted. New or formerly non-explicit ones are
        /// reported as added. Ids that vanished are reported for removal.
        /// </summary>
        private PositionAdjustmentResult GetCombinedAdjustmentResult(HashSet<long> positionIdsDeleted,
            PositionAdjustmentResult changesFromDepartments,
            List<long> positionsToRemoveFromUnwanted, List<PositionAssignmentModel> allAssignmentsOriginal,
            AssignmentsListingOptions options, ManagerCacheInstances managersCache,
            ActiveUsersAssignmentCache activeUsersCache, PositionAdjustmentResult changesFromDeleteOrReadOnly,
            PositionAdjustmentType adjustmentType)
        {
            var adjustedOptions = GetAdjustedAssignmentListingOptions(positionIdsDeleted, changesFromDepartments,
                positionsToRemoveFromUnwanted, options, changesFromDeleteOrReadOnly);
            var assignmentsAfterAllChanges =
                CalculatedPositionAssignmentsFromFromCache(adjustedOptions, managersCache, activeUsersCache);
            // Filtered and sorted with the adjusted options, so adjusted assignments are checked
            // only among entries that pass the current filter.
            var filteredAssignments =
                ListFilteredOrderedAssignmentPositions(adjustedOptions, assignmentsAfterAllChanges);
            // ToDictionary throws on a duplicate position id. The original list comes from
            // ListPositionsWithAccessElevationAndReadOnlyChanges, which groups by id, so each id
            // appears once.
            var allAssignmentsOriginalMap =
                allAssignmentsOriginal.ToDictionary(x => x.PositionId, x => x);

            var (assignmentsThatMustBeAdjusted, assignmentsThatMustBeAdjustedPositionIdMap) =
                ListAssignmentsThatMustBeAdjustedWithMap(filteredAssignments, allAssignmentsOriginalMap,
                    options.ActiveUserEmployeeId);

            // Uses the unfiltered recalculation, so added assignments can include entries outside
            // the current filter. ListFilteredAssignmentsToAddToViewList narrows them below.
            var assignmentsThatMustBeAdded =
                ListAssignmentsThatMustBeAdded(assignmentsAfterAllChanges, assignmentsThatMustBeAdjustedPositionIdMap,
                    allAssignmentsOriginalMap);

            List<PositionAssignmentModel> assignmentsAdded;
            var assignmentsAdjusted = new List<PositionAssignmentModel>();
            // With a department change, the whole filtered recalculation replaces the list and
            // assignmentsAdjusted stays empty. Otherwise the added and adjusted sets are returned
            // as deltas against the current view.
            if (options.DepartmentsAdded?.Count > 0 || options.DepartmentsRemoved?.Count > 0)
            {
                //changes to department selection should not adjust from current view
                assignmentsAdded = filteredAssignments;
            }
            else
            {
                assignmentsAdded =
                    ListFilteredAssignmentsToAddToViewList(assignmentsThatMustBeAdded, options);
                assignmentsAdjusted =
                    CombineListsOfPositionAssignments(assignmentsThatMustBeAdjusted,
                        changesFromDeleteOrReadOnly.AssignmentsAdjusted);
            }

            var (positionIdsToRemoveFromVisibleAssignments, positionIdsDeletedToReturn) =
                ListPositionIdsDeletedExplicitlyAndFromVisibleList(allAssignmentsOriginal,
                    assignmentsAfterAllChanges, positionIdsDeleted, assignmentsThatMustBeAdjustedPositionIdMap,
                    changesFromDeleteOrReadOnly.PositionsToRemoveFromVisibleAssignments);

            // Only additions that come out as ExplicitAssignment are reported as newly added
            // positions. Those reached through employee access or authorization are not.
            var positionsAdded = assignmentsThatMustBeAdded
                .Where(x => x.Type == PositionAssignmentType.ExplicitAssignment)
                .Select(x => new PositionReadOnlyModel(x.PositionId, x.ReadOnly))
                .ToList();

            return new PositionAdjustmentResult()
            {
                PositionsToRemoveFromVisibleAssignments = positionIdsToRemoveFromVisibleAssignments,
                NrOfResults = assignmentsAfterAllChanges.Count,
                PositionIdsDeleted = positionIdsDeletedToReturn,
                AdjustmentType = adjustmentType,
                AssignmentsAdjusted = assignmentsAdjusted,
                PositionsAdded = positionsAdded,
                AssignmentsAdded = assignmentsAdded,
                PositionsToChangeReadOnlyOn =
                    changesFromDeleteOrReadOnly.PositionsToChangeReadOnlyOn.Concat(changesFromDepartments.PositionsToChangeReadOnlyOn)
                        .ToList(),
                PositionIdsToRemoveFromUnwanted = positionsToRemoveFromUnwanted
            };
        }

        /// <summary>
        /// Returns two id lists. "Deleted" holds original ids that dropped out of the
        /// recalculation, or that were deleted and were explicit, plus every id in
        /// positionIdsDeleted, minus any id reported as adjusted. "Remove from visible" is every
        /// original id missing from the recalculation, joined with the deleted list and
        /// positionIdsToAlsoRemove.
        /// </summary>
        private (List<long> positionIdsToRemoveFromVisibleAssignments, List<long> positionIdsDeletedToReturn)
            ListPositionIdsDeletedExplicitlyAndFromVisibleList(List<PositionAssignmentModel> allAssignmentsOriginal,
                List<PositionAssignmentModel> allRecalculatedAssignments, HashSet<long> positionIdsDeleted,
                HashSet<long> assignmentsThatMustBeAdjustedPositionIdMap, List<long> positionIdsToAlsoRemove)
        {
            var recalculatedAssignmentsPositionIds =
                new HashSet<long>(allRecalculatedAssignments.Select(x => x.PositionId));

            // && binds tighter than ||, so an original entry qualifies when it is missing from the
            // recalculation, or when it was both deleted and explicit. Union then adds the deleted
            // ids themselves and drops duplicates.
            var allOriginalPositionIdsMinusPositionIdsRemovedFromRecalculatedAssignments = allAssignmentsOriginal
                .Where(x => !recalculatedAssignmentsPositionIds.Contains(x.PositionId) ||
                            positionIdsDeleted.Contains(x.PositionId) &&
                            x.Type == PositionAssignmentType.ExplicitAssignment)
                .ToList()
                .Select(x => x.PositionId)
                .Union(positionIdsDeleted)
                .ToList<long>();

            // An id that is reported as adjusted is not also reported as deleted, so the caller
            // does not both update and remove the same row.
            var positionIdsDeletedToReturn =
                allOriginalPositionIdsMinusPositionIdsRemovedFromRecalculatedAssignments
                    .Where(x => !assignmentsThatMustBeAdjustedPositionIdMap.Contains(x)).ToList();

            var unionPositionIdsWithPositionIdsToAlsoRemove = allAssignmentsOriginal
                .Where(x => !recalculatedAssignmentsPositionIds.Contains(x.PositionId))
                .Select(x => x.PositionId)
                .Union(positionIdsDeletedToReturn)
                .Union(positionIdsToAlsoRemove)
                .ToList();

            return (unionPositionIdsWithPositionIdsToAlsoRemove,
                positionIdsDeletedToReturn);
        }

        /// <summary>
        /// Keeps recalculated entries whose original counterpart differs in Type, ReadOnly or
        /// ReadOnlyDisabled. Entries for the active user's employee are always kept, whatever their
        /// state. Entries with no original counterpart are skipped, because
        /// ListAssignmentsThatMustBeAdded handles those. The returned set lets later steps test ids
        /// without scanning the list.
        /// </summary>
        private (List<PositionAssignmentModel>, HashSet<long> assignmentsThatMustBeAdjustedPositionIdMap)
            ListAssignmentsThatMustBeAdjustedWithMap(List<PositionAssignmentModel> filteredPositions,
                Dictionary<long, PositionAssignmentModel> allAssignmentsOriginalMap, int? activeUsersEmployeeId)
        {
            var assignmentsThatMustBeAdjusted = filteredPositions
                .Where(x =>
                {
                    if (!allAssignmentsOriginalMap.TryGetValue(x.PositionId, out var assignment))
                    {
                        //position does no longer exist.
                        return false;
                    }

                    var typeIsConflicting = assignment.Type != x.Type;
                    var readOnlyIsConflicting = assignment.ReadOnly != x.ReadOnly;
                    var readOnlyDisabledIsConflicting = assignment.ReadOnlyDisabled != x.ReadOnlyDisabled;
                    // activeUsersEmployeeId is nullable, so when it is null this comparison with
                    // the int EmpId is false and the rule never triggers.
                    var activeUserHasReadOnlyState = x.EmpId == activeUsersEmployeeId;

                    return typeIsConflicting || readOnlyIsConflicting || readOnlyDisabledIsConflicting || activeUserHasReadOnlyState;
                })
                .ToList();

            var mapOfAssignmentsThatMustBeAdjusted =
                new HashSet<long>(assignmentsThatMustBeAdjusted.Select(x => x.PositionId));

            return (assignmentsThatMustBeAdjusted, mapOfAssignmentsThatMustBeAdjusted);
        }

        /// <summary>
        /// An entry counts as added when it is not already reported as adjusted, and it either did
        /// not exist before or was not an explicit assignment before. Example: a
        /// FromAccessToEmployee entry that was recalculated as ExplicitAssignment and is not in the
        /// adjusted set is reported as added.
        /// </summary>
        private List<PositionAssignmentModel> ListAssignmentsThatMustBeAdded(
            List<PositionAssignmentModel> allRecalculatedAssignments,
            HashSet<long> assignmentsThatMustBeAdjustedPositionIdMap,
            Dictionary<long, PositionAssignmentModel> allAssignmentsOriginalMap)
        {
            return allRecalculatedAssignments.Where(x =>
                !assignmentsThatMustBeAdjustedPositionIdMap.Contains(x.PositionId) &&
                (!allAssignmentsOriginalMap.TryGetValue(x.PositionId, out var a) ||
                 a.Type != PositionAssignmentType.ExplicitAssignment)).ToList();
        }


        /// <summary>
        /// Works on a copy, so the caller's options are not changed. Released unwanted ids are
        /// taken out of the exclusion list. Added positions are merged into the selection with full
        /// access winning, deleted ids are removed, and requested read-only changes are applied
        /// only to ids still selected. The selection is then rebuilt from the map, so its order
        /// follows the dictionary.
        /// </summary>
        private AssignmentsListingOptions GetAdjustedAssignmentListingOptions(
            HashSet<long> positionIdsDeleted,
            PositionAdjustmentResult changesFromDepartments, List<long> positionsToRemoveFromUnwanted,
            AssignmentsListingOptions options, PositionAdjustmentResult changesFromDeleteOrReadOnly)
        {
            var adjustedOptions = options.DeepCopy();
            adjustedOptions.PositionIdsWeDontWant.RemoveAll(x => positionsToRemoveFromUnwanted.Contains(x));

            adjustedOptions.SelectedPositions = CombineListsOfPositionReadOnlyModelsAssignments(
                adjustedOptions.SelectedPositions,
                changesFromDepartments.PositionsAdded,
                changesFromDeleteOrReadOnly.PositionsAdded);
            adjustedOptions.SelectedPositions.RemoveAll(x => positionIdsDeleted.Contains(x.PositionId));

            // ToDictionary is safe here because CombineListsOfPositionReadOnlyModelsAssignments
            // left at most one entry per position id.
            var mapOfAdjustedPositionReadOnlyStates = adjustedOptions.SelectedPositions.ToDictionary(x => x.PositionId,
                x => x.ReadOnly);

            foreach (var positionChangedToReadOnlyOrFullAccess in changesFromDepartments.PositionsToChangeReadOnlyOn
                .Concat(changesFromDeleteOrReadOnly.PositionsToChangeReadOnlyOn))
            {
                // A change for an id that is no longer selected, for example one just deleted, is
                // ignored and does not add it back.
                if (mapOfAdjustedPositionReadOnlyStates.TryGetValue(positionChangedToReadOnlyOrFullAccess.PositionId,
                        out var readOnly)
                    && readOnly != positionChangedToReadOnlyOrFullAccess.ReadOnly)
                {
                    mapOfAdjustedPositionReadOnlyStates[positionChangedToReadOnlyOrFullAccess.PositionId] =
                        positionChangedToReadOnlyOrFullAccess.ReadOnly;
                }
            }

            adjustedOptions.SelectedPositions = mapOfAdjustedPositionReadOnlyStates
                .Select(x => new PositionReadOnlyModel(x.Key, x.Value)).ToList();
            return adjustedOptions;
        }

        /// <summary>
        /// Hides new assignments from the visible list while the request is a read-only or delete
        /// operation. Otherwise they are returned unchanged.
        /// </summary>
        private List<PositionAssignmentModel> ListFilteredAssignmentsToAddToViewList(
            List<PositionAssignmentModel> assignmentsToAdd,
            AssignmentsListingOptions options)
        {
            if (options.PositionToSetReadOnlyOn != null || options.SetAllToReadOnlyState.HasValue)
            {
                return new List<PositionAssignmentModel>();
            }

            if (options.PositionIdDeleted.HasValue || options.RemoveAll)
            {
                return new List<PositionAssignmentModel>();
            }

            return assignmentsToAdd;
        }

        /// <summary>
        /// Returns the manager cache and the cache for the active user, creating the active user's
        /// entry on first use. That entry is added to the cached ManagerCacheInstances itself, so
        /// it lives and expires with the manager's cache entry.
        /// </summary>
        private (ManagerCacheInstances, ActiveUsersAssignmentCache) GetAssignmentDataFromCacheOrAddIfNone(
            AssignmentsListingOptions options, string userId, ITransactionHelper t)
        {
            var managerCacheInstances = GetManagerCacheInstancesOrCreate(userId, options.ResetCache, t);
            // Dictionary keys cannot be null, so a missing ActiveUserId is mapped to an empty
            // string before it is used as a key and passed to the query.
            var activeUserId = options.ActiveUserId == null ? "" : options.ActiveUserId;

            if (!managerCacheInstances.AssignmentsCaches.TryGetValue(activeUserId, out var singleUserCache))
            {
                singleUserCache = new ActiveUsersAssignmentCache
                {
                    AssignmentsOfAuthorizedUser =
                        _assignmentsService.ListAllUserAssignedPositionsAsMiniCargos(activeUserId, t,
                            AssignmentQueryType.AuthorizedAssignments)
                };
                managerCacheInstances.AssignmentsCaches.Add(activeUserId, singleUserCache);
            }

            return (managerCacheInstances, singleUserCache);
        }

        /// <summary>
        /// Fetches the manager's cached data, or builds it by loading the user's explicit
        /// assignments, all department names and every employee with their positions. New entries
        /// expire 15 minutes after creation whether or not they are read. A new entry is built from
        /// the same transaction t that the caller uses.
        /// </summary>
        private ManagerCacheInstances GetManagerCacheInstancesOrCreate(string userId, bool resetCache,
            ITransactionHelper t)
        {
            var key = GetAssignmentSavingCacheKeyForUser(userId);
            // With resetCache the entry is dropped first, so the lookup below misses and
            // everything is loaded again.
            if (resetCache)
            {
                MemoryCache.Remove(key);
            }

            var managerCacheInstances = MemoryCache.Get(key) as ManagerCacheInstances;

            if (managerCacheInstances == null)
            {
                var managePositionsTask = _assignmentsService.ListAllUserAssignedPositionsAsMiniCargos(userId, t
                    , AssignmentQueryType.ExplicitAssignments);

                var departmentService = new EnhetService();
                var employeeService = new EmployeeService();

                var departmentNamesTask =
                    departmentService.ListDepartmentNameNrAlfa(t, null)
                        .ToDictionary(x => x.DepartmentId, x => x.DepartmentName);

                var allEmployeeCargosWithPositions =
                    employeeService.ListAllEmployeeCargosWithPositions(t);

                managerCacheInstances = new ManagerCacheInstances(
                    userId, departmentNamesTask, allEmployeeCargosWithPositions
                    , managePositionsTask);

                // MemoryCache.Add does not overwrite. If another call stored this key in the
                // meantime, that entry stays, and this call goes on using its own freshly built
                // instance.
                MemoryCache.Add(key, managerCacheInstances, new CacheItemPolicy
                {
                    AbsoluteExpiration = DateTimeOffset.UtcNow.AddMinutes(15)
                });
            }

            return managerCacheInstances;
        }

        /// <summary>
        /// Turns the request flags into an adjustment result. Delete (one or all) is checked before
        /// read-only changes, so a delete request ignores read-only flags. With no flag set, an
        /// empty result is returned.
        /// </summary>
        private PositionAdjustmentResult GetAdjustmentResultFromDeletingOrReadOnlyChanges(
            AssignmentsListingOptions options,
            List<PositionAssignmentModel> filteredPositions)
        {
            var deleteOnePosition = options.PositionIdDeleted.HasValue;
            var deleteAll = options.RemoveAll;
            var setAllToReadOnly = options.SetAllToReadOnlyState.HasValue;
            var setOneToReadOnly = options.PositionToSetReadOnlyOn != null;

            if (deleteOnePosition || deleteAll)
            {
                var adjustmentResult = PositionAdjustmentResult.GetEmptyAdjustmentResult();
                adjustmentResult.AdjustmentType = PositionAdjustmentType.DeletedOrAdded;

                var positions = ListPositionsToDeleteFromOptions(filteredPositions, options.PositionIdDeleted,
                    deleteOnePosition);

                // A single delete that matches nothing in the filtered list, but names an excluded
                // id, only removes that row from the visible list. Nothing is reported as deleted.
                if (deleteOnePosition && positions.Count == 0 &&
                    options.PositionIdsWeDontWantMap.Contains(options.PositionIdDeleted!.Value))
                {
                    adjustmentResult.PositionsToRemoveFromVisibleAssignments.Add(options.PositionIdDeleted.Value);
                }

                adjustmentResult.PositionIdsDeleted = positions.Select(x => x.PositionId).ToList();
                return adjustmentResult;
            }

            if (setAllToReadOnly || setOneToReadOnly)
            {
                return GetAdjustmentResultFromReadOnlyChanges(setAllToReadOnly, options,
                    filteredPositions);
            }

            return PositionAdjustmentResult.GetEmptyAdjustmentResult();
        }

        /// <summary>
        /// Builds the read-only adjustment for all filtered positions, or for the one position
        /// named in options. SetAllToReadOnlyState takes precedence when both are set. The
        /// underlying helper changes the matching models in place.
        /// </summary>
        private PositionAdjustmentResult GetAdjustmentResultFromReadOnlyChanges(bool setAllToReadOnly,
            AssignmentsListingOptions options, List<PositionAssignmentModel> filteredPositions)
        {
            var adjustmentResult = PositionAdjustmentResult.GetEmptyAdjustmentResult();
            var positions = setAllToReadOnly
                ? filteredPositions
                : new List<PositionAssignmentModel>()
                {
                    filteredPositions.Find(x => x.PositionId == options.PositionToSetReadOnlyOn!.PositionId)
                };
            var readOnlyStateToSet = setAllToReadOnly
                ? options.SetAllToReadOnlyState!.Value
                : options.PositionToSetReadOnlyOn!.ReadOnly;

            adjustmentResult.AdjustmentType = PositionAdjustmentType.DeletedOrAdded;
            var (assignmentsAdjusted, positionsToChangeReadOnlyOn, positionsAdded) =
                ListPositionAssignmentsAdjustedFromReadOnly(positions, readOnlyStateToSet);

            adjustmentResult.AssignmentsAdjusted = assignmentsAdjusted;
            adjustmentResult.PositionsToChangeReadOnlyOn = positionsToChangeReadOnlyOn;
            adjustmentResult.PositionsAdded = positionsAdded;

            return adjustmentResult;
        }

        /// <summary>
        /// Deleting all takes only enabled explicit assignments from the filtered list. Deleting
        /// one takes an enabled entry with that id, whatever its type. Disabled entries are never
        /// deleted.
        /// </summary>
        private List<PositionAssignmentModel> ListPositionsToDeleteFromOptions(
            List<PositionAssignmentModel> filteredPositions, long? positionIdDeleted, bool deleteOnePosition)
        {
            if (!deleteOnePosition)
            {
                return filteredPositions
                    .Where(x => !x.Disabled && x.Type == PositionAssignmentType.ExplicitAssignment)
                    .ToList();
            }

            return filteredPositions
                .Where(x => !x.Disabled && x.PositionId == positionIdDeleted!.Value)
                .ToList();
        }

        /// <summary>
        /// Sets ReadOnly to setReadOnlyTo on each enabled entry that is not read-only-disabled and
        /// not already in that state, changing the models in place. Non-explicit entries also
        /// become ExplicitAssignment and are collected as changed. Entries that were already
        /// explicit only have their id recorded. The tuple is returned as: changed models, ids of
        /// already-explicit entries, ids of converted entries.
        /// </summary>
        private (List<PositionAssignmentModel>, List<PositionReadOnlyModel>, List<PositionReadOnlyModel>)
            ListPositionAssignmentsAdjustedFromReadOnly(List<PositionAssignmentModel> filteredPositions
                , bool setReadOnlyTo)
        {
            var assignmentsChanged = new List<PositionAssignmentModel>();
            var positionsToChangeReadOnly = new List<PositionReadOnlyModel>();
            var positionsAdded = new List<PositionReadOnlyModel>();

            foreach (var position in filteredPositions
                .Where(x => !x.ReadOnlyDisabled && !x.Disabled && x.ReadOnly != setReadOnlyTo))
            {
                position.ReadOnly = setReadOnlyTo;
                if (position.Type != PositionAssignmentType.ExplicitAssignment)
                {
                    position.Type = PositionAssignmentType.ExplicitAssignment;
                    positionsToChangeReadOnly.Add(new PositionReadOnlyModel(position.PositionId, position.ReadOnly));
                    assignmentsChanged.Add(position);
                }
                else
                {
                    positionsAdded.Add(new PositionReadOnlyModel(position.PositionId, position.ReadOnly));
                }
            }

            return (assignmentsChanged, positionsAdded, positionsToChangeReadOnly);
        }

        /// <summary>
        /// Finds excluded ids to release after a deletion. When an employee loses their last
        /// remaining explicit assignment, all of that employee's excluded positions come back.
        /// Example: employee 7 has explicit position 10, which is deleted, and excluded position
        /// 11. No other explicit assignment of employee 7 remains, so 11 is returned.
        /// </summary>
        private List<long> ListPositionIdsToRemoveFromUnwantedListAfterDeletion(
            List<PositionAssignmentModel> positionsToDelete, List<long> positionIdsWeDontWant,
            ManagerCacheInstances managersCache, List<PositionAssignmentModel> allRemainingPositions,
            HashSet<long> positionIdsDeleted)
        {
            var positionIdsToRemove = new List<long>();
            if (positionIdsWeDontWant.Count == 0)
            {
                return positionIdsToRemove;
            }

            // Counts as remaining only explicit assignments outside the deleted set, so the
            // employees left with a direct assignment can be found.
            var allDirectAssigmentsAfterDelete = allRemainingPositions
                .Where(x => x.Type == PositionAssignmentType.ExplicitAssignment && !positionIdsDeleted.Contains(x.PositionId));
            var remainingEmployeeIds = new HashSet<int>(
                allDirectAssigmentsAfterDelete.Select(x => x.EmpId).Distinct());

            var directAssignmentsToDelete = positionsToDelete
                .Where(x => x.Type == PositionAssignmentType.ExplicitAssignment && !remainingEmployeeIds.Contains(x.EmpId))
                .ToList();

            if (directAssignmentsToDelete.Count == 0)
            {
                return positionIdsToRemove;
            }

            // Looks up each excluded id with the PositionMap indexer, which throws
            // KeyNotFoundException for an id not in the cache. The ids are then grouped by
            // employee.
            var cacheEmployeeMap = positionIdsWeDontWant.Select(x => managersCache.PositionMap[x])
                .GroupBy(x => x.EmployeeId)
                .ToDictionary(x => x.Key, x => x.Select(y => y.PositionId).ToList());

            foreach (var empId in directAssignmentsToDelete
                .Select(x => x.EmpId))
            {
                if (cacheEmployeeMap.TryGetValue(empId, out var unWantedPositions))
                {
                    positionIdsToRemove.AddRange(unWantedPositions.Select(x => x));
                }
            }

            return positionIdsToRemove;
        }

        /// <summary>
        /// Pages through the list. CurrentIndex 0 gives skip 0. Any other index skips CurrentIndex
        /// + 1 items; for example CurrentIndex 19 with NrOfItemsToTake 20 returns items 20 to 39.
        /// With useIndexes false the page always starts at item 0.
        /// </summary>
        private List<PositionAssignmentModel> ListChunkByIndexFromAssignmentPositions(
            AssignmentsListingOptions options,
            List<PositionAssignmentModel> filteredPositions, bool useIndexes = true)
        {
            var skip = !useIndexes || options.CurrentIndex == 0 ? 0 : options.CurrentIndex + 1;
            return filteredPositions
                .Skip(skip)
                .Take(options.NrOfItemsToTake)
                .ToList();
        }

        /// <summary>
        /// The type filter applies only when AssignmentTypeFilter has entries, and the keyword
        /// filter only when Filter has non-whitespace text. The result is always sorted by
        /// ListOrderedAssignmentPositions.
        /// </summary>
        private List<PositionAssignmentModel> ListFilteredOrderedAssignmentPositions(AssignmentsListingOptions options,
            List<PositionAssignmentModel> allAssignments)
        {
            var filteredAssignments = allAssignments;
            if (!options.AssignmentTypeFilter.IsNullOrEmpty())
            {
                filteredAssignments = filteredAssignments
                    .Where(x => options.AssignmentTypeFilter!.Contains(x.Type)).ToList();
            }

            if (!string.IsNullOrWhiteSpace(options.Filter))
            {
                filteredAssignments = ListAssignmentsFilteredByKeyword(options.Filter!, filteredAssignments);
            }

            return ListOrderedAssignmentPositions(options, filteredAssignments);
        }

        /// <summary>
        /// Sorts by the chosen key, with FullName and Description as tie-breakers (FullName alone
        /// when sorting by Description). OrderBy on ReadOnly puts full-access (false) entries
        /// first. An unknown key throws ArgumentOutOfRangeException. Every case builds a new list,
        /// so the in-place Reverse below does not change the list passed in.
        /// </summary>
        private List<PositionAssignmentModel> ListOrderedAssignmentPositions(AssignmentsListingOptions options,
            List<PositionAssignmentModel> filteredAssignments)
        {
            List<PositionAssignmentModel> orderedList = filteredAssignments;
            switch (options.OrderBy)
            {
                case AssignmentOrderKeys.ReadOnly:
                    orderedList = orderedList
                        .OrderBy(x => x.ReadOnly)
                        .ThenBy(x => x.FullName)
                        .ThenBy(x => x.Description).ToList();
                    break;
                case AssignmentOrderKeys.AssignmentType:
                    orderedList = orderedList
                        .OrderBy(x => x.AssignmentTypeName)
                        .ThenBy(x => x.FullName)
                        .ThenBy(x => x.Description)
                        .ToList();
                    break;
                case AssignmentOrderKeys.EmpNo:
                    orderedList = orderedList.OrderBy(x => x.ExtEmpId)
                        .ThenBy(x => x.FullName)
                        .ThenBy(x => x.Description).ToList();
                    break;
                case AssignmentOrderKeys.Name:
                    orderedList = orderedList
                        .OrderBy(x => x.FullName)
                        .ThenBy(x => x.Description).ToList();
                    break;
                case AssignmentOrderKeys.Department:
                    orderedList = orderedList.OrderBy(x => x.Department)
                        .ThenBy(x => x.FullName)
                        .ThenBy(x => x.Description).ToList();
                    break;
                case AssignmentOrderKeys.Description:
                    orderedList = orderedList
                        .OrderBy(x => x.Description)
                        .ThenBy(x => x.FullName)
                        .ToList();
                    break;
                default:
                    throw new ArgumentOutOfRangeException(nameof(options), options.OrderBy, null);
            }

            if (options.OrderReverse)
            {
                orderedList.Reverse();
            }

            return orderedList;
        }

        /// <summary>
        /// Case-insensitive prefix match on the trimmed keyword against the employee number, last
        /// name, first name, department, description or type name. Example: "han" matches last name
        /// "Hansen" but not "Johansen".
        /// </summary>
        private List<PositionAssignmentModel> ListAssignmentsFilteredByKeyword(string word,
            List<PositionAssignmentModel> allAssignments)
        {
            var keyWordSanitized = word.Trim().ToLowerInvariant();
            return allAssignments
                .Where(x =>
                {
                    if (PropetyStartsWithWord(x.ExtEmpId.ToString(), keyWordSanitized))
                        return true;
                    if (PropetyStartsWithWord(x.LastName, keyWordSanitized))
                        return true;
                    if (PropetyStartsWithWord(x.FirstName, keyWordSanitized))
                        return true;
                    if (PropetyStartsWithWord(x.Department, keyWordSanitized))
                        return true;
                    if (PropetyStartsWithWord(x.Description, keyWordSanitized))
                        return true;
                    if (PropetyStartsWithWord(x.AssignmentTypeName, keyWordSanitized))
                        return true;
                    return false;
                })
                .ToList();
        }

        /// <summary>
        /// Trims and lowercases with the invariant culture before StartsWith, so stray whitespace
        /// or case in the data does not prevent a match.
        /// </summary>
        private bool PropetyStartsWithWord(string property, string searchWord)
        {
            return property.Trim().ToLowerInvariant().StartsWith(searchWord);
        }

        /// <summary>
        /// Builds the full assignment list from options and cached data. Selected positions come
        /// first. The other positions of those employees follow as read-only FromAccessToEmployee
        /// entries, then positions the active user holds through authorization. Excluded ids are
        /// dropped, and the duplicates per position id are resolved with access and read-only
        /// rules.
        /// </summary>
        private List<PositionAssignmentModel> CalculatedPositionAssignmentsFromFromCache(
            AssignmentsListingOptions options, ManagerCacheInstances cacheInstance,
            ActiveUsersAssignmentCache activeUsersCache)
        {
            Log.TraceEntry(new object[]
            {
                options, cacheInstance, activeUsersCache
            });

            var positionsFromSelection = ParsePositionsFromSelection(options.SelectedPositions, cacheInstance);
            var otherPositionsOfSelectedEmployees =
                ListOtherNotSelectedPositionsOfSelectedEmployees(cacheInstance, positionsFromSelection);

            var positionsFromOtherManagersAuthorization = ListPositionsFromAuthorizationOfOtherManagers(
                cacheInstance.DepartmentMap,
                options.SelectedPositions, otherPositionsOfSelectedEmployees,
                activeUsersCache.AssignmentsOfAuthorizedUser);

            var positionsToReturn = ListPositionsListCombinedWithoutIdsWeDontNeed(positionsFromSelection,
                otherPositionsOfSelectedEmployees, positionsFromOtherManagersAuthorization,
                options);
            var allPositionsWithMorePrecisePositionTypes =
                ListPositionsWithAccessElevationAndReadOnlyChanges(positionsToReturn, options,
                    cacheInstance.UserAssignmentsExplicit);
            Log.TraceExit(allPositionsWithMorePrecisePositionTypes);
            return allPositionsWithMorePrecisePositionTypes;
        }

        /// <summary>
        /// Returns an empty result when no department was added or removed. Removed departments
        /// report all selected assignments in those departments as deleted. Added departments
        /// report their assignable positions as new when not selected yet. A selected read-only
        /// position that arrives from the department with full access is reported as a read-only
        /// change.
        /// </summary>
        private PositionAdjustmentResult AdjustPositionsInSelectionFromDepartmentChanges(
            AssignmentsListingOptions options, ManagerCacheInstances cacheInstance,
            List<PositionAssignmentModel> positionsFromSelection)
        {
            if (options.DepartmentsAdded.Count == 0 && options.DepartmentsRemoved.Count == 0)
            {
                return PositionAdjustmentResult.GetEmptyAdjustmentResult();
            }

            var result = PositionAdjustmentResult.GetEmptyAdjustmentResult();
            if (options.DepartmentsRemoved.Count > 0)
            {
                // Holds the ids of assignments outside the removed departments. The next statement
                // keeps the ids not in this set, which are exactly those in a removed department.
                var positionsRemovedByDepartmentsMap = new HashSet<long>(
                    positionsFromSelection.Where(x =>
                            !options.DepartmentsRemoved.Contains(x.DeptId))
                        .Select(x => x.PositionId));

                result.PositionIdsDeleted = positionsFromSelection.Where(x =>
                        !positionsRemovedByDepartmentsMap.Contains(x.PositionId))
                    .Select(x => x.PositionId)
                    .ToList();
            }

            var assignmentsAddedFromAddedDepartments = new List<PositionAssignmentModel>();
            if (options.DepartmentsAdded.Count > 0)
            {
                assignmentsAddedFromAddedDepartments = ListPositionsAddedByDepartments(options, cacheInstance);
                var selectedPositionsMap =
                    new Dictionary<long, bool>(options.SelectedPositions.ToDictionary(x => x.PositionId,
                        x => x.ReadOnly));
                result.PositionsAdded =
                    assignmentsAddedFromAddedDepartments.Where(x => !selectedPositionsMap.ContainsKey(x.PositionId))
                        .Select(x => new PositionReadOnlyModel(x.PositionId, x.ReadOnly))
                        .ToList();
                // y is the selected read-only flag, so this picks positions selected read-only
                // that the department brings with full access.
                result.PositionsToChangeReadOnlyOn =
                    assignmentsAddedFromAddedDepartments
                        .Where(x => selectedPositionsMap.TryGetValue(x.PositionId, out var y) &&
                                    y && !x.ReadOnly)
                        .Select(x => new PositionReadOnlyModel(x.PositionId, x.ReadOnly))
                        .ToList();
                result.AssignmentsAdded = assignmentsAddedFromAddedDepartments;
            }

            return result;
        }

        /// <summary>
        /// Builds explicit assignment models for positions from added departments. Read-only comes
        /// from the manager's own explicit assignment on that position. The UserAssignmentsExplicit
        /// indexer finds it because ListPositionsToAddFromDepartmentChanges only returns ids
        /// present there.
        /// </summary>
        private List<PositionAssignmentModel> ListPositionsAddedByDepartments(
            AssignmentsListingOptions options, ManagerCacheInstances cacheInstance)
        {
            var positions = ListPositionsToAddFromDepartmentChanges(options, cacheInstance);
            var assignmentsToReturn = new List<PositionAssignmentModel>();
            foreach (var position in positions)
            {
                var employee = cacheInstance.EmployeeMap[position.EmployeeId];
                var positionDescription = GetPositionDescription(position.Description,
                    position.StartDate, position.EndDate);

                var departmentName = GetDepartmentNameOrFallbackName(cacheInstance.DepartmentMap,
                    position.DepartmentId);
                var readOnly = cacheInstance.UserAssignmentsExplicit[position.PositionId].ReadOnly;

                var positionAssignment =
                    new PositionAssignmentModel(employee.ExternalEmployeeId, employee.EmployeeId, position.PositionId,
                        employee.FirstName, employee.LastName, departmentName, positionDescription, false,
                        position.DepartmentId, readOnly, PositionAssignmentType.ExplicitAssignment, false);

                assignmentsToReturn.Add(positionAssignment);
            }

            return assignmentsToReturn;
        }

        /// <summary>
        /// For each added department found in the cached department map, collects positions that
        /// are not excluded and that the manager holds an explicit assignment on. Unknown
        /// departments are skipped without error.
        /// </summary>
        private List<EmployeePositionCargo> ListPositionsToAddFromDepartmentChanges(
            AssignmentsListingOptions options, ManagerCacheInstances cacheInstance)
        {
            var assignmentsToReturn = new List<EmployeePositionCargo>();

            foreach (var departmentId in options.DepartmentsAdded)
            {
                if (!cacheInstance.DepartmentPositionMap.TryGetValue(departmentId, out var positions))
                {
                    continue;
                }


                var positionIdsWeDontWant = options.PositionIdsWeDontWantMap;

                var positionsFromDepartmentsToAdd =
                    positions.Where(x =>
                            !positionIdsWeDontWant.Contains(x.PositionId) &&
                            cacheInstance.UserAssignmentsExplicit.ContainsKey(x.PositionId)).ToList();

                assignmentsToReturn.AddRange(positionsFromDepartmentsToAdd);
            }

            return assignmentsToReturn;
        }

        /// <summary>
        /// Formats "description (start - end)" with short dates. An end date equal to
        /// PublicConstants.DATETIME_MINVALUE_FOR_WINTID is shown as "...".
        /// </summary>
        private string GetPositionDescription(string description, DateTime startDate, DateTime endDate)
        {
            return
                $"{description} ({startDate.ToShortDateString()} - {(endDate == PublicConstants.DATETIME_MINVALUE_FOR_WINTID() ? "..." : endDate.ToShortDateString())})";
        }

        /// <summary>
        /// Maps selected positions to explicit assignment models that carry the read-only flag of
        /// the selection. Ids missing from the cached position map are logged and filtered out. The
        /// employee lookup uses the EmployeeMap indexer, which throws for an employee id not in the
        /// cache.
        /// </summary>
        private List<PositionAssignmentModel> ParsePositionsFromSelection(
            List<PositionReadOnlyModel> selectedPositions, ManagerCacheInstances cacheInstance)
        {
            return selectedPositions.Select(x =>
            {
                if (!cacheInstance.PositionMap
                    .TryGetValue(x.PositionId, out var employeePositionCargo))
                {
                    Log.TraceEvent(
                        $"Position with Id {x.PositionId} not found in the positions map, ignoring it for assignments");
                    return null;
                }

                var employee = cacheInstance.EmployeeMap[employeePositionCargo.EmployeeId];

                var positionDescription =
                    GetPositionDescription(employeePositionCargo.Description, employeePositionCargo.StartDate,
                        employeePositionCargo.EndDate);

                var departmentName = GetDepartmentNameOrFallbackName(cacheInstance.DepartmentMap,
                    employeePositionCargo.DepartmentId);
                return new PositionAssignmentModel(employee.ExternalEmployeeId, employee.EmployeeId,
                    employeePositionCargo.PositionId,
                    employee.FirstName, employee.LastName, departmentName, positionDescription, false,
                    employeePositionCargo.DepartmentId, x.ReadOnly, PositionAssignmentType.ExplicitAssignment, false);
            }).Where(x => x != null).ToList()!;
        }

        /// <summary>
        /// Concatenates selection, employee-access and authorization entries and removes excluded
        /// ids. Duplicates per id are kept here; ListPositionsWithAccessElevationAndReadOnlyChanges
        /// resolves them.
        /// </summary>
        private List<PositionAssignmentModel> ListPositionsListCombinedWithoutIdsWeDontNeed(
            List<PositionAssignmentModel> positionsFromSelection, List<PositionAssignmentModel> positionsToAddFromEmployeeAccess,
            List<PositionAssignmentModel> positionsToAddFromAuthorize
            , AssignmentsListingOptions options)
        {
            var positionsWeDontWantMap = options.PositionIdsWeDontWantMap;
            return positionsFromSelection
                .Concat(positionsToAddFromEmployeeAccess)
                .Concat(positionsToAddFromAuthorize)
                .Where(x => !positionsWeDontWantMap.Contains(x.PositionId))
                .ToList()
                .DeepCopy();
        }

        /// <summary>
        /// Resolves each position id to one model: the full-access entry when there is one. It
        /// changes that model in place: it may take the type of another entry, get a read-only
        /// state from self access or the user's explicit assignments, and be marked disabled or
        /// read-only-disabled. Entries with id -999999 are skipped and never returned.
        /// </summary>
        private List<PositionAssignmentModel> ListPositionsWithAccessElevationAndReadOnlyChanges(
            List<PositionAssignmentModel> combinedList, AssignmentsListingOptions options,
            Dictionary<long, EmployeeAssignmentCargoMini> explicitAssignmentsForLoggedInUser)
        {
            var cleanedPositionList = new List<PositionAssignmentModel>();
            var positionIdsAdded = new HashSet<long>(options.PositionIdsAdded);
            foreach (var groupByPosition in combinedList.GroupBy(x => x.PositionId))
            {
                var positionWithHighestAccess =
                    groupByPosition.OrderBy(x => x.ReadOnly).First();
                if (positionWithHighestAccess.PositionId == -999999L)
                {
                    continue;
                }

                // An authorization entry that wins while the same id also came from elsewhere
                // takes another entry's type (ExplicitAssignment when present) and is flagged as
                // elevated.
                var shouldSetAssignmentAsAuthorization =
                    positionWithHighestAccess.Type == PositionAssignmentType.FromAuth &&
                    groupByPosition.Count() > 1;
                // For the active user's own employee, read-only follows HasAccessToSelf: with
                // access the entry gets full access, without it read-only.
                var shouldSetReadOnlyFromSelfAccess =
                    !shouldSetAssignmentAsAuthorization &&
                    positionWithHighestAccess.Type != PositionAssignmentType.FromAuth &&
                    options.ActiveUserEmployeeId == positionWithHighestAccess.EmpId;

                if (shouldSetAssignmentAsAuthorization)
                {
                    var explicitAssignment = groupByPosition
                        .Where(x => !ReferenceEquals(x, positionWithHighestAccess))
                        .OrderByDescending(x => x.Type == PositionAssignmentType.ExplicitAssignment)
                        .First();

                    positionWithHighestAccess.Type = explicitAssignment.Type;
                    positionWithHighestAccess.AccessElevatedFromAuth = true;
                }
                else if (shouldSetReadOnlyFromSelfAccess)
                {
                    positionWithHighestAccess.ReadOnly = !options.HasAccessToSelf;
                }

                if (ShouldSetPositionDisabled(positionWithHighestAccess, explicitAssignmentsForLoggedInUser))
                {
                    positionWithHighestAccess.Disabled = true;
                }

                SetPositionReadOnlyIfExplicitAssignmentsDontHaveHigherAccess(positionWithHighestAccess,
                    shouldSetReadOnlyFromSelfAccess, explicitAssignmentsForLoggedInUser, positionIdsAdded);

                positionWithHighestAccess.ReadOnlyDisabled = IsPositionAssignmentReadOnlyDisabled(
                    positionWithHighestAccess, options,
                    explicitAssignmentsForLoggedInUser);
                cleanedPositionList.Add(positionWithHighestAccess);
            }

            return cleanedPositionList;
        }

        /// <summary>
        /// Not disabled when the logged-in user has an explicit assignment on the position itself.
        /// Otherwise disabled unless it is an employee-access entry and the user has an explicit
        /// assignment active today on the same employee.
        /// </summary>
        private bool ShouldSetPositionDisabled(PositionAssignmentModel position,
            Dictionary<long, EmployeeAssignmentCargoMini> explicitAssignmentsForLoggedInUser)
        {
            if (explicitAssignmentsForLoggedInUser.ContainsKey(position.PositionId))
            {
                return false;
            }

            return position.Type != PositionAssignmentType.FromAccessToEmployee ||
                   !explicitAssignmentsForLoggedInUser.Values.Any(x =>
                       x.EmployeeId == position.EmpId && x.IsActiveOn(DateTime.Today));
        }

        /// <summary>
        /// Can only turn full access into read-only. It acts only on enabled, full-access explicit
        /// assignments that are not from self access, not elevated and are listed in
        /// PositionIdsAdded. The read-only state is then copied from the user's own explicit
        /// assignment.
        /// </summary>
        private void SetPositionReadOnlyIfExplicitAssignmentsDontHaveHigherAccess(PositionAssignmentModel positionWithHighestAccess,
            bool shouldSetReadOnlyFromSelfAccess,
            Dictionary<long, EmployeeAssignmentCargoMini> explicitAssignmentsForLoggedInUser,
            HashSet<long> positionIdsAdded)
        {
            if (positionWithHighestAccess.Disabled || shouldSetReadOnlyFromSelfAccess ||
                positionWithHighestAccess.AccessElevatedFromAuth ||
                positionWithHighestAccess.ReadOnly)
            {
                return;
            }

            if (positionWithHighestAccess.Type != PositionAssignmentType.ExplicitAssignment)
            {
                return;
            }


            //position was not explicitly added (and not in DB), but calculated in this cycle
            if (!positionIdsAdded.Contains(positionWithHighestAccess.PositionId))
            {
                return;
            }


            if (explicitAssignmentsForLoggedInUser.TryGetValue(positionWithHighestAccess.PositionId,
                    out var selfAssignmentsForUser))
            {
                //position is read only in our explicit selection, set read only on the adjusted item
                if (selfAssignmentsForUser.ReadOnly)
                {
                    positionWithHighestAccess.ReadOnly = true;
                }
            }
        }

        /// <summary>
        /// The read-only toggle is locked for disabled, own-employee and elevated entries, and for
        /// positions the user has no explicit assignment on. Otherwise it is locked exactly when
        /// the user's own assignment is read-only.
        /// </summary>
        private bool IsPositionAssignmentReadOnlyDisabled(PositionAssignmentModel position,
            AssignmentsListingOptions options,
            Dictionary<long, EmployeeAssignmentCargoMini> explicitAssignmentsForLoggedInUser)
        {
            if (position.Disabled)
            {
                return true;
            }

            if (position.EmpId == options.ActiveUserEmployeeId)
            {
                return true;
            }

            if (position.AccessElevatedFromAuth)
            {
                return true;
            }

            if (!explicitAssignmentsForLoggedInUser.TryGetValue(position.PositionId,
                    out var explicitAssignment))
            {
                return true;
            }

            return explicitAssignment.ReadOnly;
        }

        /// <summary>
        /// Turns the active user's authorized assignments into FromAuth models. The user's
        /// read-only flag and cached department names are kept. An empty or missing dictionary
        /// gives an empty list.
        /// </summary>
        private List<PositionAssignmentModel> ListPositionsFromAuthorizationOfOtherManagers(
            Dictionary<int, string> departmentMap, List<PositionReadOnlyModel> selectedPositions,
            List<PositionAssignmentModel> positionsFromEmployeeAccess,
            Dictionary<long, EmployeeAssignmentCargoMini>
                assignmentsOfAuthorizedUser)
        {
            if (assignmentsOfAuthorizedUser.IsNullOrEmpty())
            {
                return new List<PositionAssignmentModel>();
            }

            return ListFilteredPositionsAuthorizationCanUse(assignmentsOfAuthorizedUser, selectedPositions,
                    positionsFromEmployeeAccess)
                .Select(positionCargo =>
                {
                    var positionDescription =
                        GetPositionDescription(positionCargo.PositionDescription, positionCargo.PositionStartDate,
                            positionCargo.PositionEndDate);

                    var departmentName = GetDepartmentNameOrFallbackName(departmentMap, positionCargo.Department);

                    return new PositionAssignmentModel(positionCargo.ExternalEmployeeId, positionCargo.EmployeeId,
                        positionCargo.PositionId,
                        positionCargo.FirstName, positionCargo.LastName, departmentName,
                        positionDescription, false, positionCargo.Department, positionCargo.ReadOnly,
                        PositionAssignmentType.FromAuth, false);
                }).ToList();
        }

        /// <summary>
        /// Unknown department ids fall back to "{WinTid.ValueNotFound} - {id}", so a missing
        /// department name does not throw.
        /// </summary>
        private string GetDepartmentNameOrFallbackName(Dictionary<int, string> departmentMap, int departmentId)
        {
            if (!departmentMap.ContainsKey(departmentId))
            {
                return $"{WinTid.ValueNotFound} - {departmentId}";
            }

            return departmentMap[departmentId];
        }

        /// <summary>
        /// An authorized position is left out when it is already selected with full access. A
        /// full-access one is kept otherwise. A read-only one is kept only when it is neither
        /// selected nor reached through employee access. The ToDictionary calls throw if a list
        /// holds the same position id twice.
        /// </summary>
        private List<EmployeeAssignmentCargoMini> ListFilteredPositionsAuthorizationCanUse(
            Dictionary<long, EmployeeAssignmentCargoMini> assignmentsOfAuthorizedUser,
            List<PositionReadOnlyModel> selectedPositions,
            List<PositionAssignmentModel> positionsFromEmployeeAccess)
        {
            //the other positions of employee selection with read only state can be overshadowed by a position from authorization that is not read only
            //therefore they will be removed here
            var selectedPositionMap =
                new HashSet<long>(selectedPositions.Select(x => x.PositionId));
            var selectedFullAccessPositions = selectedPositions.Where(x => !x.ReadOnly)
                .ToDictionary(x => x.PositionId, x => x.ReadOnly);
            var positionsFromEmployeeAccessMap = positionsFromEmployeeAccess.ToDictionary(x => x.PositionId,
                x => x.ReadOnly);
            return assignmentsOfAuthorizedUser.Values.Where(x =>
            {
                if (selectedFullAccessPositions.ContainsKey(x.PositionId))
                    return false;
                if (!x.ReadOnly)
                    return true;
                return !(selectedPositionMap.Contains(x.PositionId) ||
                         positionsFromEmployeeAccessMap.ContainsKey(x.PositionId));
            }).ToList();
        }

        /// <summary>
        /// For every distinct selected position active today, collects the employee's other
        /// positions as read-only employee-access entries. positionIdsAdded is shared across the
        /// loop, so an employee with two selected positions adds their other positions only once.
        /// </summary>
        private List<PositionAssignmentModel> ListOtherNotSelectedPositionsOfSelectedEmployees(
            ManagerCacheInstances cacheInstance,
            List<PositionAssignmentModel> positionsFromSelection)
        {
            var selectedPositionIds = new HashSet<long>(positionsFromSelection.Select(x => x.PositionId));
            if (selectedPositionIds == null)
            {
                return new List<PositionAssignmentModel>();
            }

            var positionIdsAdded = new HashSet<long>();
            var positionsAddedFromOtherPositionOfEmployee = new List<PositionAssignmentModel>();


            foreach (var positionId in selectedPositionIds)
            {
                if (!cacheInstance.PositionMap.TryGetValue(positionId, out var positionCargo))
                {
                    // Parsed selections only contain ids found in PositionMap, so this is reached
                    // only if the map and the parsed list disagree.
                    throw new InvalidOperationException($"Did not find positionId {positionId} within positions");
                }

                if (!positionCargo.IsActiveOn(DateTime.Today))
                {
                    continue;
                }

                var otherPositionsOfEmployee = ListOtherNotSelectedPositionsOfEmployee(cacheInstance, positionCargo,
                    positionIdsAdded, selectedPositionIds);

                positionIdsAdded.UnionWith(otherPositionsOfEmployee.Select(x => x.PositionId));
                positionsAddedFromOtherPositionOfEmployee.AddRange(otherPositionsOfEmployee);
            }

            return positionsAddedFromOtherPositionOfEmployee;
        }

        /// <summary>
        /// Adds every position of the employee that is neither selected nor already added, with no
        /// date check. Each becomes read-only with type FromAccessToEmployee. The positionIdsAdded
        /// set passed in is also updated, which prevents duplicates within one call.
        /// </summary>
        private List<PositionAssignmentModel> ListOtherNotSelectedPositionsOfEmployee(
            ManagerCacheInstances cacheInstance,
            EmployeePositionCargo position, HashSet<long> positionIdsAdded,
            HashSet<long> selectedPositionIds)
        {
            var positionAssignments = new List<PositionAssignmentModel>();
            var employee = cacheInstance.EmployeeMap[position.EmployeeId];
            var positionsFromEmployeeToAssign = employee.AllPositions
                .Where(x => !selectedPositionIds.Contains(x.PositionId) &&
                            !positionIdsAdded.Contains(x.PositionId)).Select(x => x.PositionId)
                .ToList();
            foreach (var otherPositionId in positionsFromEmployeeToAssign)
            {
                var otherPosition = employee.GetPositionByPositionId(otherPositionId);
                var positionDescription =
                    GetPositionDescription(otherPosition.Description, otherPosition.StartDate, otherPosition.EndDate);

                var departmentName = GetDepartmentNameOrFallbackName(cacheInstance.DepartmentMap,
                    otherPosition.DepartmentId);

                var positionAssignment =
                    new PositionAssignmentModel(employee.ExternalEmployeeId, employee.EmployeeId, otherPositionId,
                        employee.FirstName, employee.LastName, departmentName, positionDescription, false,
                        otherPosition.DepartmentId, true, PositionAssignmentType.FromAccessToEmployee, false);

                positionIdsAdded.Add(otherPositionId);
                positionAssignments.Add(positionAssignment);
            }

            return positionAssignments;
        }

        /// <summary>
        /// Drops the user's cached entry, so the next request reloads positions, employees and
        /// assignments from the data layer.
        /// </summary>
        public static void ClearMemoryCacheEntriesForUser(string userId)
        {
            var key = GetAssignmentSavingCacheKeyForUser(userId);
            MemoryCache.Remove(key);
        }
    }
}
