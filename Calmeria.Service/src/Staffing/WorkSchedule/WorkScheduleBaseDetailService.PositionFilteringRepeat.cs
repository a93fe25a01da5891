/*
 * Narrows and assembles work-schedule rows and positions for one partial service class.
 * EvaluateEarlyPositionIdsGate turns staffing filters into a set of candidate position ids, or a
 * reason why no set is built. CombineRowsWithAssignedPositions takes those ids as its filter: it
 * merges the given rows with positions that have assignments, fetches rows that are missing
 * through FetchWorkSchedule, adds synthetic rows, applies the id filter again, sorts, and logs
 * diagnostics. The position filters share the UsersWorkScheduleCaches lookups and StaffingCache,
 * and each one returns its input untouched when its option is unset. BuildDepartmentRows and
 * ListDepartmentGroupRows group the final rows by department and manager and put active rows
 * first.
 */
using MethodBoundaryAspect.Fody.Attributes;
using Calmeria.Cargo.Staffing.WorkSchedule;
using Calmeria.Cargo.Sikkerhet;
using Calmeria.DataAccess;
using Calmeria.DataAccess.Staffing;
using Calmeria.DataAccess.Staffing.WorkSchedule;
using Calmeria.Service.Sikkerhet;
using SupportLibrary.Data;
using Newtonsoft.Json;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Calmeria.Service.Staffing.WorkSchedule
{
    [Log]
    public partial class WorkScheduleBaseDetailService
    {
        #region Run
        /// <summary>
        /// Collects every position id named by the staffing filters into one deduplicated list, or
        /// leaves the list null and sets a reason. Null filters give NoStaffingPositionFilters. A
        /// parent company number without company ids gives
        /// LaunchCompanyParentWithoutLaunchCompanyIds. If no position-type filter is present, the
        /// reason is also NoStaffingPositionFilters. For example, outputPositionIds [5, 7] and
        /// employeePositionId "7, x, -3, 9" yield {5, 7, 9}: the duplicate 7 collapses, and "x" and
        /// "-3" are skipped.
        /// </summary>
        [Log]
        protected static void EvaluateEarlyPositionIdsGate(
            Calmeria.Cargo.Staffing.WorkSchedule.WorkScheduleFilters filters,
            out List<long> earlyGatePositionIds,
            out WorkScheduleEarlyPositionIdsGateDisabledReason disabledReason)
        {
            // Both out parameters get a value before any early return, as C# requires on every
            // path; None is the result whenever a list can be built.
            earlyGatePositionIds = null;
            disabledReason = WorkScheduleEarlyPositionIdsGateDisabledReason.None;

            // A null filter object is reported with the same reason as a filter object that has no
            // position filters.
            if (filters == null)
            {
                disabledReason = WorkScheduleEarlyPositionIdsGateDisabledReason.NoStaffingPositionFilters;
                return;
            }

            // This check runs before the position filters are looked at, so a parent number
            // without company ids disables the gate even when position ids are also supplied.
            var hasLaunchCompanyParent =
                filters.launchCompanyParentNumber != null && filters.launchCompanyParentNumber.Length > 0;
            var hasLaunchCompanyIds =
                filters.launchCompanyId != null && filters.launchCompanyId.Length > 0;
            if (hasLaunchCompanyParent && !hasLaunchCompanyIds)
            {
                disabledReason = WorkScheduleEarlyPositionIdsGateDisabledReason
                    .LaunchCompanyParentWithoutLaunchCompanyIds;
                return;
            }

            // Each collection counts only when it has at least one element, so an empty list
            // behaves like an absent one.
            var hasOutput = filters.outputPositionIds != null && filters.outputPositionIds.Count > 0;
            var hasIncluded = filters.includedPositionIds != null && filters.includedPositionIds.Count > 0;
            var hasExcluded = filters.excludedPositionIds != null && filters.excludedPositionIds.Count > 0;
            var hasBadge = filters.badgeCode != null && filters.badgeCode.Length > 0;
            // Unlike the other filters, employeePositionIds counts as soon as it is non-null, even
            // when empty. With that as the only filter, no reason is set, the candidate set stays
            // empty and the returned list is null with reason None.
            var hasEmployeePosition =
                !string.IsNullOrWhiteSpace(filters.employeePositionId) || filters.employeePositionIds != null;

            if (!hasOutput && !hasIncluded && !hasExcluded && !hasBadge && !hasEmployeePosition)
            {
                disabledReason = WorkScheduleEarlyPositionIdsGateDisabledReason.NoStaffingPositionFilters;
                return;
            }

            // Excluded ids are added to the candidate set along with output, included, badge and
            // employee ids. The HashSet removes ids that appear in more than one filter, and the
            // final list follows the set's enumeration order, not the input order.
            var candidates = new HashSet<long>();
            if (hasOutput) foreach (var id in filters.outputPositionIds) candidates.Add(id);
            if (hasIncluded) foreach (var id in filters.includedPositionIds) candidates.Add(id);
            if (hasExcluded) foreach (var id in filters.excludedPositionIds) candidates.Add(id);
            // The badgeCode elements are added to the set as position ids in the same way as the
            // other collections.
            if (hasBadge) foreach (var id in filters.badgeCode) candidates.Add(id);
            if (!string.IsNullOrWhiteSpace(filters.employeePositionId))
            {
                // The comma-separated string is parsed piece by piece; pieces that are blank,
                // non-numeric, outside the int range or not positive are dropped without error.
                foreach (var part in filters.employeePositionId.Split(','))
                {
                    if (int.TryParse(part.Trim(), out var id) && id > 0) candidates.Add(id);
                }
            }

            if (filters.employeePositionIds != null)
                foreach (var id in filters.employeePositionIds) candidates.Add(id);

            // The list is assigned only when at least one id was found, so callers see null rather
            // than an empty list for "no gate".
            if (candidates.Count > 0)
                earlyGatePositionIds = candidates.ToList();
        }

        /// <summary>
        /// Builds the final row list for assigned positions. Input rows are indexed by their parsed
        /// PositionId, and when two rows share a position the later one wins. Each assigned
        /// position without a row, and inside the id filter when one is active, is fetched in one
        /// strict FetchWorkSchedule call, capped by a configured limit.
        /// AppendSyntheticRowsForUnmatchedAssignments then fills remaining gaps, the id filter is
        /// applied again, and rows are sorted with active positions first. The disabled reason and
        /// filter count passed in are used only for diagnostics.
        /// </summary>
        [Log]
        protected List<WorkScheduleRow> CombineRowsWithAssignedPositions(
            IEnumerable<WorkScheduleRow> rows,
            Dictionary<long, EmployeeAssignmentCargoMini> positionAssignments,
            List<long> positionIdsFilter,
            WorkScheduleEarlyPositionIdsGateDisabledReason gateDisabledReason,
            int positionIdsFilterCountForDiagnostics
        )
        {
            // Early filtering needs an actual element; a non-null but empty filter list disables
            // it here, although diagnostics still report the gate as applied in that case.
            var isFilteringPositionIdsEarly = positionIdsFilter.NullSafeHasAny();

            // Definer antall rader tidlig basert på positionIds-tilgjengelighet (før indeksering for O(1) drops).
            var consideredAssignedPositionsCount = IsWorkScheduleDiagnosticsEnabled()
                ? (isFilteringPositionIdsEarly
                    ? positionAssignments.Keys.Intersect(positionIdsFilter).Count()
                    : positionAssignments.Count)
                : 0;

            // One row per positive position id; rows without a usable position id never enter this
            // dictionary, so they cannot reach the result.
            var assignedRows = new Dictionary<long, WorkScheduleRow>();
            if (rows.NullSafeHasAny())
            {
                foreach (var row in rows)
                {
                    // A row passes the identity check if it has a department id, a positive
                    // numeric PositionId, or a department or position name. If it has no position
                    // id, it only gets the IsActive update below and is then dropped.
                    var hasPosition = int.TryParse(row.PositionId, out var positionId) && positionId > 0;
                    var hasIdentity = row.DepartmentId > 0 || hasPosition || !string.IsNullOrWhiteSpace(row.DepartmentName) || !string.IsNullOrWhiteSpace(row.PositionName);
                    if (!hasIdentity) continue;
                    // IsActive is only ever raised, never cleared. For example, a row with
                    // IsActive false and a null AssignmentCount becomes active when there is no
                    // early filter, but stays inactive when a filter is active.
                    row.IsActive = row.IsActive || (!isFilteringPositionIdsEarly && !row.AssignmentCount.HasValue);
                    if (hasPosition)
                        assignedRows[positionId] = row;
                }
            }

            // With no assignments there is nothing to fetch, and the synthetic-row step below
            // still runs with whatever rows were indexed.
            if (positionAssignments.NullSafeHasAny())
            {
                var missingPositionIds = new List<long>();
                foreach (var (positionId, assignmentCargo) in positionAssignments)
                {
                    // Positions that already have a row are skipped, and so are positions outside
                    // the active filter. This keeps the fetch limited to what can survive the
                    // final filter pass.
                    if (assignedRows.ContainsKey(positionId)) continue;
                    if (isFilteringPositionIdsEarly && !positionIdsFilter.Contains(positionId)) continue;
                    // Vi legger kun til kandidater til missingPositionIds her. Den faktiske lasten av rader gjøres via FetchWorkSchedule nedenfor.
                    missingPositionIds.Add(positionId);
                }

                // The cap keeps the first N missing ids in dictionary enumeration order. For
                // example, with a limit of 50 and 80 missing ids, only 50 are fetched here.
                var topLimit = GetWorkScheduleAssignedPositionFetchTopLimit();
                if (missingPositionIds.Count > topLimit)
                    missingPositionIds = missingPositionIds.Take(topLimit).ToList();

                if (missingPositionIds.Count > 0)
                {
                    // The fetch request carries only the missing ids in a strict cargo, so the
                    // returned rows are matched back by position id below.
                    var cargo = new WorkScheduleCargo
                    {
                        IsStrict = true,
                        Filter = new WorkScheduleFilters
                        {
                            positionIds = missingPositionIds.ToArray()
                        }
                    };
                    // The null second argument means this call passes nothing beyond the cargo.
                    var fetchedRows = FetchWorkSchedule(cargo, null);
                    if (fetchedRows.NullSafeHasAny())
                    {
                        foreach (var row in fetchedRows)
                        {
                            // Only rows whose position was actually requested are accepted, so
                            // extra rows returned by the fetch cannot add or replace other
                            // positions.
                            if (int.TryParse(row.PositionId, out var positionId) && positionId > 0 && missingPositionIds.Contains(positionId))
                                assignedRows[positionId] = row;
                        }
                    }
                }
            }

            // Skap syntetiske rader for tildelte posisjoner som ikke finnes som arbeidslisterader.
            AppendSyntheticRowsForUnmatchedAssignments(assignedRows, positionAssignments, positionIdsFilter, isFilteringPositionIdsEarly);

            // The filter is applied a second time because rows from the input and from the
            // synthetic step were indexed without checking the filter.
            var rowsToCombine = assignedRows.Values.ToList();
            if (isFilteringPositionIdsEarly)
            {
                rowsToCombine = rowsToCombine.Where(r => int.TryParse(r.PositionId, out var positionId) && positionId > 0 && positionIdsFilter.Contains(positionId)).ToList();
            }

            // The sort is skipped for an empty list, and the empty list is still passed on to
            // diagnostics and returned.
            if (rowsToCombine.Count > 0)
                rowsToCombine = SortRowsWithActivePositionsTop(rowsToCombine);

            // Rows with RowState "Empty" are the ones reported as synthetic. The gate counts as
            // applied for any non-null filter, even an empty one.
            EmitEarlyPositionIdsGateDiagnostics(
                earlyGateApplied: positionIdsFilter != null,
                disabledReason: gateDisabledReason,
                positionIdsFilterCount: positionIdsFilterCountForDiagnostics,
                assignedPositionsConsidered: consideredAssignedPositionsCount,
                syntheticRows: rowsToCombine.Where(r => r.RowState == "Empty").ToList());

            return rowsToCombine;
        }

        /// <summary>
        /// Overload with no gate information: it reports reason None and a filter count of 0. With
        /// the default null filter, diagnostics treat the gate as not applied, so per-row synthetic
        /// logging can occur when debug output is enabled.
        /// </summary>
        [Log]
        protected List<WorkScheduleRow> CombineRowsWithAssignedPositions(
            IEnumerable<WorkScheduleRow> rows,
            Dictionary<long, EmployeeAssignmentCargoMini> positionAssignments,
            List<long> positionIdsFilter = null
        )
        {
            return CombineRowsWithAssignedPositions(
                rows,
                positionAssignments,
                positionIdsFilter,
                WorkScheduleEarlyPositionIdsGateDisabledReason.None,
                positionIdsFilterCountForDiagnostics: 0);
        }

        /// <summary>
        /// Writes one summary line whenever work-schedule diagnostics are enabled. Per-row details
        /// for synthetic rows are written only when debug emission is on, the gate was not applied,
        /// the filter count is zero and at least one assigned position was considered. Because the
        /// caller computes the considered count as 0 when diagnostics are disabled, detailed lines
        /// also require diagnostics.
        /// </summary>
        [Log]
        private static void EmitEarlyPositionIdsGateDiagnostics(
            bool earlyGateApplied,
            WorkScheduleEarlyPositionIdsGateDisabledReason disabledReason,
            int positionIdsFilterCount,
            int assignedPositionsConsidered,
            List<WorkScheduleRow> syntheticRows)
        {
            // Both settings are read before logging so the summary line records them even when the
            // detailed branch returns early.
            var emitDiagnostics = ShouldEmitEarlyPositionGateDebug();
            var skipEarlyStaffingFilter = WorkScheduleConfiguration.SkipEarlyStaffingPositionIdsFilter;
            if (IsWorkScheduleDiagnosticsEnabled())
            {
                DebugLogger.Log(
                    "EarlyPositionIdsGate",
                    $"applied={earlyGateApplied};skipEarlyFilter={skipEarlyStaffingFilter};emitDiag={emitDiagnostics};disabledReason={disabledReason};positionIdsFilterCount={positionIdsFilterCount};assignedPositionsConsidered={assignedPositionsConsidered};syntheticRows={syntheticRows?.Count ?? 0}");
            }
            // Each of these guards ends the method before any per-row output; the summary line
            // above has already been written.
            if (!emitDiagnostics) return;
            if (earlyGateApplied) return;
            // A positive filter count means the ids were known, and zero considered positions
            // means there was nothing to explain, so neither case gets per-row lines.
            if (positionIdsFilterCount > 0 || assignedPositionsConsidered == 0) return;

            if (syntheticRows != null && syntheticRows.Count > 0)
            {
                foreach (var syn in syntheticRows)
                {
                    // Rows without a positive numeric position id are labelled
                    // position_id_missing_or_invalid; every other synthetic row gets the label
                    // "unknown".
                    var branch = !int.TryParse(syn.PositionId, out var synPos) || synPos <= 0
                        ? "position_id_missing_or_invalid"
                        : "unknown";
                    DebugLogger.Log(
                        "EarlyPositionIdsGate",
                        $"Synthetic empty row added for assigned position AssignmentSessionSystemId={syn.AssignmentSessionSystemId};PositionId={syn.PositionId};PositionName={syn.PositionName};DepartmentName={syn.DepartmentName};missingPositionRowBranch={branch}");
                }
            }
        }

        /// <summary>
        /// Filters positions based on positionName, companyName, cardNumber, employeeNumber, and search.
        /// Evaluates matches against concatenated properties (cardName, title, employmentPercent, orgUnitName)
        /// stripped of all spaces and lowercased.
        /// </summary>
        [Log]
        private static List<WorkSchedulePosition> FilterPositionsBySearchText(WorkScheduleFetchOptions options, List<WorkSchedulePosition> positionsToFilter, UsersWorkScheduleCaches usersCaches)
        {
            // Check positionName filter
            var hasPositionFilter = options.PositionName.NullSafeHasAny();
            // All text filters are normalised the same way as the position properties (whitespace
            // removed, lower-cased), so comparisons ignore case and spacing.
            var positionFilter = hasPositionFilter
                ? options.PositionName.Select(s => s.RemoveAllWhiteSpacesToLowerString()).ToList()
                : null;

            // Check companyName filter
            var hasCompanyFilter = !string.IsNullOrWhiteSpace(options.CompanyName);
            var companyFilter = hasCompanyFilter
                ? options.CompanyName.RemoveAllWhiteSpacesToLowerString()
                : null;

            // Check cardNumber filter
            var hasCardNumberFilter = options.WorkCardNumber.NullSafeHasAny();
            var cardNumberFilter = hasCardNumberFilter
                ? options.WorkCardNumber.Select(s => s.RemoveAllWhiteSpacesToLowerString()).ToList()
                : null;

            // Check employeeNumber filter
            var hasEmployeeNumberFilter = !string.IsNullOrWhiteSpace(options.EmployeeNumber);
            var employeeNumberFilter = hasEmployeeNumberFilter
                ? options.EmployeeNumber.RemoveAllWhiteSpacesToLowerString()
                : null;

            // Check search filter
            var hasSearchFilter = !string.IsNullOrWhiteSpace(options.Search);
            var searchFilter = hasSearchFilter
                ? options.Search.RemoveAllWhiteSpacesToLowerString()
                : null;

            // If no text filters, return all positions
            if (!hasPositionFilter && !hasCompanyFilter && !hasCardNumberFilter && !hasEmployeeNumberFilter && !hasSearchFilter ||
                !positionsToFilter.NullSafeHasAny())
            {
                // Because && binds tighter than ||, the input is returned unchanged either when
                // every text filter is unset or when the list is null or empty. A null input
                // therefore comes back as null.
                return positionsToFilter;
            }

            // The assignment map's values are collections, and only their first element is used as
            // the employee id in every branch below.
            var cacheUserIdToUserCardHistory = usersCaches.UserIdToUserCardHistory;
            var cacheUserIdToUser = usersCaches.UserIdToUser;
            var cacheAssignmentSessionSystemIdToAssignment = usersCaches.AssignmentSessionSystemIdToAssignment;

            // Filter positions
            return positionsToFilter.Where(p =>
            {
                // Get properties from position
                var cardName = ((p.RegisteredFirstName ?? "") + (p.RegisteredLastName ?? "")).RemoveAllWhiteSpacesToLowerString();
                var title = (p.PositionName ?? "").RemoveAllWhiteSpacesToLowerString();
                // WorkPercent is compared in its default string form, without whitespace stripping
                // or lower-casing.
                var employmentPercent = p.WorkPercent.ToString();
                var orgUnitName = (p.DepartmentName ?? "").RemoveAllWhiteSpacesToLowerString();

                // Search is a substring test, and it is enough for any one of the collected
                // properties to contain the normalised search text.
                if (hasSearchFilter)
                {
                    // Check against all properties
                    var propertiesToCheck = new List<string> { cardName, title, employmentPercent, orgUnitName };

                    // Hvis søket er numerisk, skal det matche ansattnummer og/eller kortnummer
                    // (samme strippede verdi som i `cardNumber`/`employeeNumber`-filterene).
                    if (searchFilter.IsNumeric())
                    {
                        // A numeric search also adds the employee number and every non-blank card
                        // number in the user's history. Unlike the cardNumber filter, these card
                        // numbers are not checked against validity dates or the card holder's
                        // name.
                        if (p.CorrelationSessionId != null && p.CorrelationSessionId.Value > 0)
                        {
                            if (cacheAssignmentSessionSystemIdToAssignment.TryGetValue(p.CorrelationSessionId.Value, out var employeeIdWrapperForSearch))
                            {
                                var tryGetEmployeeIdForSearch = employeeIdWrapperForSearch != null && employeeIdWrapperForSearch.Count > 0;
                                if (tryGetEmployeeIdForSearch)
                                {
                                    var employeeIdForSearch = employeeIdWrapperForSearch.FirstOrDefault();
                                    if (cacheUserIdToUser.TryGetValue(employeeIdForSearch, out var userForSearch) &&
                                        !string.IsNullOrWhiteSpace(userForSearch.EmployeeNumber))
                                    {
                                        propertiesToCheck.Add(userForSearch.EmployeeNumber.RemoveAllWhiteSpacesToLowerString());
                                    }

                                    if (cacheUserIdToUserCardHistory.TryGetValue(employeeIdForSearch, out var userCardHistoriesForSearch) &&
                                        userCardHistoriesForSearch != null && userCardHistoriesForSearch.Count > 0)
                                    {
                                        foreach (var userCardHistory in userCardHistoriesForSearch)
                                        {
                                            if (!string.IsNullOrWhiteSpace(userCardHistory.CardNumber))
                                                propertiesToCheck.Add(userCardHistory.CardNumber.RemoveAllWhiteSpacesToLowerString());
                                        }
                                    }
                                }
                            }
                        }
                    }

                    // searchFilter is non-null inside this branch, so the fallback to "" is never
                    // used. A position that passes still faces the positionName check below, which
                    // needs an exact normalised match on one of the four properties. A partial
                    // value such as "nurse" therefore does not match the title "Head Nurse". It
                    // also faces the companyName check, which tests a substring of the card
                    // holder's name.
                    if (!propertiesToCheck.Any(prop => prop.Contains(searchFilter ?? "")))
                        return false;
                }

                // All filters are AND operators, so check all filters

                // Check positionName filter
                if (hasPositionFilter && !positionFilter.Contains(cardName) && !positionFilter.Contains(title) && !positionFilter.Contains(employmentPercent) && !positionFilter.Contains(orgUnitName))
                    return false;

                // Check companyName filter
                if (hasCompanyFilter && !cardName.Contains(companyFilter))
                    return false;

                // Check cardNumber filter
                if (hasCardNumberFilter)
                {
                    // Check if position's correlation session has matching card number in history
                    if (p.CorrelationSessionId != null && p.CorrelationSessionId.Value > 0)
                    {
                        // The cardNumber filter rejects the position at each missing link: no
                        // session, no assignment entry, no employee id, or no card history. Only a
                        // history entry that passes both checks below keeps the position.
                        if (cacheAssignmentSessionSystemIdToAssignment.TryGetValue(p.CorrelationSessionId.Value, out var employeeIdWrapper))
                        {
                            var tryGetEmployeeId = employeeIdWrapper != null && employeeIdWrapper.Count > 0;
                            if (tryGetEmployeeId)
                            {
                                var employeeId = employeeIdWrapper.FirstOrDefault();
                                // Check if user has matching card number that was valid at position time
                                if (cacheUserIdToUserCardHistory.TryGetValue(employeeId, out var userCardHistories) && userCardHistories != null)
                                {
                                    var hasMatchingCardNumber = userCardHistories
                                        .Where(uch =>
                                        {
                                            var uchCardName = ((uch.FirstName ?? "") + (uch.LastName ?? "")).RemoveAllWhiteSpacesToLowerString();
                                            // The history entry's name must contain the position's
                                            // registered name. When the registered name is empty,
                                            // every entry passes this step.
                                            return uchCardName.Contains(cardName);
                                        })
                                        .Any(uch =>
                                        {
                                            // Check if card falls within its valid period
                                            var isWithinValidPeriod = (uch.ValidFromUtc == null || uch.ValidFromUtc.Value <= p.ActiveOnDateSqlUtc) &&
                                                     (uch.ValidToUtc == null || uch.ValidToUtc.Value >= p.ActiveOnDateSqlUtc);

                                            if (!isWithinValidPeriod) return false;

                                            var cardNumber = uch.CardNumber?.RemoveAllWhiteSpacesToLowerString() ?? "";
                                            // Card numbers must equal one of the filter values
                                            // exactly after normalisation; a partial card number
                                            // does not match.
                                            return cardNumberFilter.Contains(cardNumber);
                                        });

                                    if (!hasMatchingCardNumber)
                                        return false;
                                }
                                else
                                    return false; // No card history found
                            }
                            else
                                return false; // No employee found
                        }
                        else
                            return false; // No assignment found
                    }
                    else
                        return false; // No valid assignment session
                }

                // Check employeeNumber filter
                if (hasEmployeeNumberFilter)
                {
                    // Check if position's correlation session employee has matching employee number
                    if (p.CorrelationSessionId != null && p.CorrelationSessionId.Value > 0)
                    {
                        // The employeeNumber filter follows the same lookup chain, but its final
                        // test is a substring test. For example, the filter "12" matches the
                        // employee number "0123".
                        if (cacheAssignmentSessionSystemIdToAssignment.TryGetValue(p.CorrelationSessionId.Value, out var employeeIdWrapper))
                        {
                            var tryGetEmployeeId = employeeIdWrapper != null && employeeIdWrapper.Count > 0;
                            if (tryGetEmployeeId)
                            {
                                var employeeId = employeeIdWrapper.FirstOrDefault();
                                // Check if user has matching employee number
                                if (cacheUserIdToUser.TryGetValue(employeeId, out var user))
                                {
                                    // Check if employee number matches (filtered and stripped)
                                    var employeeNumberStripped = user.EmployeeNumber?.RemoveAllWhiteSpacesToLowerString() ?? "";

                                    if (!employeeNumberStripped.Contains(employeeNumberFilter))
                                        return false;
                                }
                                else
                                    return false; // No user found
                            }
                            else
                                return false; // No employee found
                        }
                        else
                            return false; // No assignment found
                    }
                    else
                        return false; // No valid assignment session
                }

                // Reached only when every filter that is set has accepted the position, so the
                // filters combine as AND.
                return true;
            }).ToList();
        }

        /// <summary>
        /// Filters positions based on position, department, and manager filters.
        /// Uses SearchPositionsService to find positions matching the filter criteria,
        /// then filters the input positionsToFilter list based on those positions.
        /// Only applies filters when they are set; returns all positions when no filters are set.
        /// </summary>
        [Log]
        private static List<WorkSchedulePosition> FilterPositionsByPositionOrDepartmentOrManagerFilters(
            WorkScheduleFetchOptions options,
            List<WorkSchedulePosition> positionsToFilter,
            UsersWorkScheduleCaches usersCaches,
            ITransactionHelper t)
        {
            // If no filters are set, return all positions
            var hasDepartmentFilter = options.DepartmentId.NullSafeHasAny();
            // A blank ManagerId counts as unset, and the department and position-id filters count
            // only with at least one element.
            var hasManagerFilter = !string.IsNullOrWhiteSpace(options.ManagerId);
            var hasPositionIdFilter = options.PositionIds.NullSafeHasAny();

            // If no filters are set, return all positions without any filtering
            if (!hasDepartmentFilter && !hasManagerFilter && !hasPositionIdFilter ||
                !positionsToFilter.NullSafeHasAny())
            {
                // Same precedence as in the text filter: the input is returned unchanged, possibly
                // null, when no filter is set or the list is empty.
                return positionsToFilter;
            }

            // Define the relevant filter
            var searchPositionsToFilterOptions = SearchPositionsToFilterOptions.Basic();
            // Without a serialized query from the options, an empty search query list is used, so
            // only the explicit options below narrow the search.
            searchPositionsToFilterOptions.SearchQuery                      = options.ApplyToPositionSearchQuery != null ? SearchPositionsService.ConvertApiSerializedSearchQueryToSearchQuery(options.ApplyToPositionSearchQuery) : new List<Tuple<string, string, string, log4net.Core.Level>>();
            // The row limit is set high so the search result is not truncated before it is matched
            // against the input list.
            searchPositionsToFilterOptions.MaxRows                          = 100000000;
            searchPositionsToFilterOptions.ActiveOnDateSqlUtc               = null; // we filter afterward
            searchPositionsToFilterOptions.Prefetch                         = "PositionMiniCargo";
            searchPositionsToFilterOptions.CurrentUserId                    = -1;
            searchPositionsToFilterOptions.Sorting                          = options.OrderBy.ToMap<SearchPositionsToFilterSortKeys>();
            searchPositionsToFilterOptions.DepartmentId                     = options.DepartmentId;
            searchPositionsToFilterOptions.LaunchCompanyId                  = options.LaunchCompanyId;
            searchPositionsToFilterOptions.LaunchCompanyParentNumber        = options.LaunchCompanyParentNumber;
            searchPositionsToFilterOptions.IncludeActiveFromParentCompanies = options.IncludeActiveFromParentCompanies;
            searchPositionsToFilterOptions.HasEmployeeAssignments           = options.HasEmployeeAssignments;
            searchPositionsToFilterOptions.CustomSearchParameters           = options.CustomSearchParameters;
            searchPositionsToFilterOptions.EmployeePositionId               = options.EmployeePositionId;
            searchPositionsToFilterOptions.EmployeePositionIds              = options.EmployeePositionIds;
            // Position ids are sent as a query string, and an empty string when none are given.
            searchPositionsToFilterOptions.PositionIds                      = options.PositionIds != null ? options.PositionIds.ConvertToSafalQueryString() : "";
            searchPositionsToFilterOptions.ManagerId                        = options.ManagerId;

            // Lookup the relevant positions based on the filter
            var searchResult = new SearchPositionsService(t, null).GetPositions(searchPositionsToFilterOptions);
            // A null search result is treated as no matches, which empties the whole result below.
            var relevantPositions = searchResult?.Rows ?? new List<PositionListRow>();

            // If no matching positions found, return empty result
            if (!relevantPositions.NullSafeHasAny())
            {
                // When filters are set but nothing matches, the result is an empty list, not the
                // input.
                return new List<WorkSchedulePosition>();
            }

            // Get all relevant position IDs from filter query
            var positionIds = relevantPositions.Select(p => p.Id).ToHashSet();
            // Filter the input positions list to only include positions that match the filter criteria
            return positionsToFilter.Where(row =>
            {
                // Search rows match input positions by PositionSystemId; a set gives constant-time
                // lookups per position.
                return positionIds.Contains(row.PositionSystemId);
            }).ToList();
        }

        /// <summary>
        /// Filters positions by required skills using the skill condition XML format.
        /// Loads skills from cache and evaluates skill conditions for each position.
        /// </summary>
        private List<WorkSchedulePosition> FilterPositionsBySkill(
            WorkScheduleFetchOptions options,
            UsersWorkScheduleCaches usersCaches,
            List<WorkSchedulePosition> positionList,
            ITransactionHelper t)
        {
            // Only positions that pass the skill check are added here; this list is returned only
            // when a skill condition is set.
            var filteredPositionList = new List<WorkSchedulePosition>();

            // Only apply skill filtering if skill condition XML is provided
            if (string.IsNullOrWhiteSpace(options.RequiredSkillConditionXml))
            {
                // A blank condition disables the filter and returns the original list instance.
                return positionList;
            }

            // Build dictionary of skills from cache
            var skillsDictionary = StaffingCache.Skills
                .Select(i => i.Value.Data)
                .ToDictionary(k => k.Id, v => v);

            // Once a condition is set, a position is dropped at any missing link: no session, no
            // assignment entry, no employee id, no sessions for that employee, or no passing
            // session.
            foreach (var position in positionList)
            {
                // Positions with a null or non-positive correlation session are excluded, not
                // kept.
                if (position.CorrelationSessionId == null || position.CorrelationSessionId <= 0)
                    continue;

                // Get employee information from usersCaches using CorrelationSessionId
                if (!usersCaches.AssignmentSessionSystemIdToAssignment.TryGetValue(position.CorrelationSessionId.Value, out var employeeIdWrapper))
                    continue;

                if (employeeIdWrapper == null || employeeIdWrapper.Count <= 0)
                    continue;

                // As in the text filters, only the first employee id in the assignment collection
                // is used.
                var employeeId = employeeIdWrapper.FirstOrDefault();

                // Find all assignment sessions this employee has on this WorkSchedulePosition
                var empSessions = usersCaches.UserIdToAssignmentSessions.TryGetValueAsList(employeeId);
                // An employee with no cached sessions cannot be checked, so the position is
                // dropped.
                if (empSessions == null || empSessions.Count == 0)
                    continue;

                // Only the employee's sessions on this same position are checked. If there are
                // none, the loop does not run and the position fails.
                var positionSessionIds = empSessions.Where(es => es.PositionSystemId == position.PositionSystemId).Select(es => es.AssignmentSessionSystemId).ToList();

                // Skill ids not found in the skill dictionary are skipped before the XML condition
                // is evaluated.
                var passesSkillConditions = false;
                // Evaluate skill conditions for each assignment session the employee has on this position
                foreach (var positionSessionId in positionSessionIds)
                {
                    // Get employee skills for this position
                    var employeeSkillIds = Assignments.Lib.Skills.SkillsForWorkSchedule(
                        StaffingCache.SkillSystemIdGroupToSkills,
                        new GetEmployeeSkillsCargo { AssignmentSessionSystemIds = new[] { positionSessionId } },
                        new GetEmployeeSkillsCargo { AssignmentSessionSystemIds = new[] { positionSessionId } },
                        new GetEmployeeSkillsCargo { AssignmentSessionSystemIds = new[] { positionSessionId } },
                        t) ?? new List<long>();

                    // Convert skill IDs to skill cargo objects
                    var employeeSkills = employeeSkillIds
                        .Where(skillsDictionary.ContainsKey)
                        .Select(skillId => skillsDictionary[skillId])
                        .ToList();

                    // Evaluate if employee has the required skills using the skill condition XML
                    var passesCondition = Preassignment.validateXmlConditions(options.RequiredSkillConditionXml, employeeSkills);
                    // One passing session is enough; the loop stops there so no further skill
                    // lookups are made for that position.
                    if (passesCondition)
                    {
                        passesSkillConditions = true;
                        break;
                    }
                }

                // The skill filter keeps the original order of the positions that pass.
                if (passesSkillConditions)
                    filteredPositionList.Add(position);
            }

            return filteredPositionList;
        }

        /// <summary>
        /// Filters positions by ReadOnlyState when FilterPositionReadOnly is true.
        /// Excludes positions with ReadOnlyState == "ReadOnly" or "DisabledReadonly".
        /// </summary>
        private List<WorkSchedulePosition> FilterPositionsByReadOnlyState(
            WorkScheduleFetchOptions options,
            List<WorkSchedulePosition> positionList)
        {
            // Only apply filtering if FilterPositionReadOnly is true
            if (!options.FilterPositionReadOnly)
            {
                // When the flag is off, the same list instance is returned without copying.
                return positionList;
            }

            // Filter out positions with ReadOnlyState == "ReadOnly" or "DisabledReadonly"
            return positionList
                .Where(position =>
                {
                    // Exclude if ReadOnlyState is "ReadOnly" or "DisabledReadonly"
                    var readOnlyState = position.ReadOnlyState;
                    // The comparison is exact and case-sensitive. A null or any other state,
                    // including a differently cased "readonly", keeps the position.
                    var shouldExclude = readOnlyState == "ReadOnly" || readOnlyState == "DisabledReadonly";
                    return !shouldExclude;
                })
                .ToList();
        }

        [Log]
        private WorkScheduleGroup GetUnassignedGroupWithRows(IEnumerable<WorkScheduleRow> unassignedRows, WorkScheduleFetchOptions options)
        {
            // No group is created for a null or empty row set, so callers must handle a null
            // group.
            if (!unassignedRows.NullSafeHasAny())
                return null;

            // Unassigned rows are sorted the same way as the combined rows, with active positions
            // first.
            var sortedUnassignedRows = SortRowsWithActivePositionsTop(unassignedRows);

            // Securing Department and Manager to be TRUE and avoiding confusion for the user in empty state.

            var department = StaffingCache.Departments.Where(d => options.DepartmentId != null && options.DepartmentId.Contains(d.Key)).FirstOrDefault().Value?.Data;
            // FirstOrDefault over key-value pairs yields a default pair whose Value is null when
            // nothing matches, so department and manager become null. ManagerId.ToInt32 converts
            // the string id to the user cache's key type.
            var manager = StaffingCache.Users.Where(u => u.Key == options.ManagerId.ToInt32()).FirstOrDefault().Value?.Data;

            // If department or manager is null, the concatenations still produce a single space,
            // because C# treats null strings as empty in concatenation. The ids and numbers stay
            // null.
            return new WorkScheduleGroup
            {
                DepartmentId = department?.Id,
                DepartmentName = department?.SimpleDepartmentCode + " " + department?.DepartmentName,
                DepartmentNumber = department?.DepartmentNumber,
                ManagerId = manager?.Id,
                ManagerName = manager?.FirstName + " " + manager?.LastName,
                ManagerEmployeeNumber = manager?.EmployeeNumber,
                Rows = sortedUnassignedRows
            };
        }

        /// <summary>
        /// Keeps rows that have a department id or name and groups them by department and manager,
        /// so one department with two managers yields two groups. Groups are sorted by department
        /// name, then by resolved manager name.
        /// </summary>
        [Log]
        protected List<WorkScheduleGroup> BuildDepartmentRows(Dictionary<long, WorkScheduleRow> positionRows, UsersWorkScheduleCaches usersCaches)
        {
            // Each group's rows are keyed again by PositionId converted to a long, and
            // ListDepartmentGroupRows orders them inside the group.
            return positionRows.Values
                .Where(row => row.DepartmentId > 0 || hasStringValue(row.DepartmentName))
                .GroupBy(row => new
                {
                    row.DepartmentId,
                    row.DepartmentName,
                    row.DepartmentNumber,
                    row.ManagerId,
                    row.ManagerEmployeeNumber
                })
                .Select(group => new WorkScheduleGroup
                {
                    DepartmentId = group.Key.DepartmentId,
                    DepartmentName = group.Key.DepartmentName,
                    DepartmentNumber = group.Key.DepartmentNumber,
                    ManagerId = group.Key.ManagerId,
                    ManagerName = resolveUserDisplayName(group.Key.ManagerId, group.Key.ManagerEmployeeNumber, usersCaches),
                    ManagerEmployeeNumber = group.Key.ManagerEmployeeNumber,
                    Rows = ListDepartmentGroupRows(group.ToDictionary(row => row.PositionId.ToInt64(), row => row))
                })
                .OrderBy(group => group.DepartmentName)
                .ThenBy(group => group.ManagerName)
                .ToList();
        }

        [Log]
        private static List<WorkScheduleRow> ListDepartmentGroupRows(Dictionary<long, WorkScheduleRow> positionRowsInDepartment)
        {
            // Rows are ordered by position name and then position number before they are split by
            // active state.
            var sortedRows = positionRowsInDepartment
                .Values
                .OrderBy(row => row.PositionName)
                .ThenBy(row => row.PositionNumber)
                .ToList();

            // Where keeps the sorted order, so active rows and inactive rows each stay ordered by
            // name and number.
            var endStart = sortedRows.Where(row => row.IsActive).ToList();
            var nonActive = sortedRows.Where(row => !row.IsActive).ToList();

            // Active rows come first, followed by inactive rows, so the group list mirrors the
            // active-first order used elsewhere.
            return endStart.Concat(nonActive).ToList();
        }
        #endregion
    }
}
