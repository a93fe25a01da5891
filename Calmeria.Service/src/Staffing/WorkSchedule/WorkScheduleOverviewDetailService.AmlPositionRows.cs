/*
 * Builds the AML row lists for schedule positions, with variants that filter by department or by
 * firm. Each variant reads the per-user overview cache and keeps its assigned rows. It then adds
 * an empty employee row for every cached position assignment that has no row yet but is active in
 * the buffered option interval. Last, it applies the optional id filter and wraps each row for AML
 * use. It also holds helpers that drop a user's cached listing data, and a map of absence codes
 * keyed by int.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Caching;
using System.Runtime.CompilerServices;
using Calmeria.Cargo;
using Calmeria.Cargo.Sikkerhet;
using Calmeria.Cargo.Staffing.WorkSchedule;
using Calmeria.DataAccess.Staffing.WorkSchedule;
using SupportLibrary.Data;
using SupportLibrary.Logging;
using SupportLib = SupportLibrary.SupportLib;

namespace Calmeria.Service.Staffing.WorkSchedule
{
    public partial class WorkScheduleOverviewDetailService : WorkScheduleBaseDetailService
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private List<WorkScheduleRowForAml> GetPositionRowsForAml(AmlViolationsOptions options, ITransactionHelper t)
        {
            // The rows, the position assignments and the filter lookups all come from this one
            // cache object, so the rows and assignments it combines are read from the same cache
            // instance.
            var usersCache = GetUsersCacheOrAdd(false, t);

            var existingRows = usersCache.RowsWithAccess
                .Where(x => !x.IsUnassigned)
                .ToList();

            // These extra rows let positions that have no overview row still take part in the AML
            // check.
            var positionRowsWithoutOverviewData = GetAssignedPositionRowWithoutData(usersCache, options, existingRows);

            return GetFilteredRowsOfDepartmentsFromAmlOptions(existingRows, positionRowsWithoutOverviewData, options, usersCache);
        }
        
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private List<WorkScheduleRowForAml> GetPositionRowsForAmlFirms(AmlViolationsOptions options, ITransactionHelper t)
        {
            var usersCache = GetUsersCacheOrAdd(false, t);

            var existingRows = usersCache.RowsWithAccess
                .Where(x => !x.IsUnassigned)
                .ToList();

            var positionRowsWithoutOverviewData = GetAssignedPositionRowWithoutData(usersCache, options, existingRows);

            // Same steps as the department variant. Only the final filter differs, and it matches
            // the assignment's firm instead.
            return GetFilteredRowsOfFirmsFromAmlOptions(existingRows, positionRowsWithoutOverviewData, options, usersCache);
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static List<WorkScheduleRowForAml> GetFilteredRowsOfDepartmentsFromAmlOptions(
            List<WorkScheduleRow> existingRows,
            List<WorkScheduleRow> positionRowsWithoutOverviewData, AmlViolationsOptions options,
            UsersOverviewCaches usersCache)
        {
            // Union is lazy and removes duplicates by the row type's equality. The added rows
            // never share a position id with the existing rows, because those ids are skipped when
            // the added rows are built.
            var combinedRows = existingRows.Union(positionRowsWithoutOverviewData);

            // Refers to data coming from Sluttstatistikk and Lontilskudd. The users can choose between departments defined
            // in Sluttstatistikk and Lontilskudd. These are a list of ints.
            if (options.Filters?.DepartmentIds?.Any() == true)
            {
                combinedRows = combinedRows
                    .Where(position =>
                    {
                        // Every row is expected to carry a position id that is a key in
                        // PositionAssignments. The indexer and Nullable.Value both throw
                        // otherwise.
                        var positionAssignment = usersCache.PositionAssignments[position.PositionId!.Value];
                        return options.Filters.DepartmentIds.Contains(positionAssignment.Department);
                    });
            }

            // The deferred Union and Where run only here, when the list is filled.
            return
            [
                ..combinedRows.Select(x => new WorkScheduleRowForAml(x))
            ];
        }
        
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static List<WorkScheduleRowForAml> GetFilteredRowsOfFirmsFromAmlOptions(
            List<WorkScheduleRow> existingRows,
            List<WorkScheduleRow> positionRowsWithoutOverviewData, AmlViolationsOptions options,
            UsersOverviewCaches usersCache)
        {
            var combinedRows = existingRows.Union(positionRowsWithoutOverviewData);

            // Refers to data coming from Sluttstatistikk and Lontilskudd. The users can choose between firms defined
            // in Sluttstatistikk and Lontilskudd. These are a list of ints.
            if (options.Filters?.FirmIds?.Any() == true)
            {
                combinedRows = combinedRows
                    .Where(position =>
                    {
                        var positionAssignment = usersCache.PositionAssignments[position.PositionId!.Value];
                        return options.Filters.FirmIds.Contains(positionAssignment.Firm);
                    });
            }

            return
            [
                ..combinedRows.Select(x => new WorkScheduleRowForAml(x))
            ];
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static List<WorkScheduleRow> GetAssignedPositionRowWithoutData(
            UsersOverviewCaches usersCache,
            AmlViolationsOptions options, List<WorkScheduleRow> existingRows)
        {
            // The set holds nullable ids, so an existing row with no position id adds null. Null
            // never matches an assignment key.
            var existingPositionIds = existingRows
                .Select(x => x.PositionId)
                .ToHashSet();

            // The buffered interval, rather than the bare option dates, decides which assignments
            // count as active.
            var viewInterval = GetDateIntervalWithBuffer(options);

            var positionRowsWithoutOverviewData = new List<WorkScheduleRow>();
            foreach (var kvPair in usersCache.PositionAssignments)
            {
                if (existingPositionIds.Contains(kvPair.Key))
                {
                    continue;
                }

                // For example, with assignments 10, 11 and 12, an existing row for 10, 11 active
                // and 12 not: one empty row is made, for 11.
                if (kvPair.Value.IsActiveWithinInterval(viewInterval.Start, viewInterval.End))
                {
                    // The empty row has only a position id and the Employee type. Nothing else
                    // about the position is filled in.
                    var emptyRow = new WorkScheduleRow()
                    {
                        PositionId = kvPair.Key,
                        Type = WorkScheduleRowType.Employee
                    };
                    positionRowsWithoutOverviewData.Add(emptyRow);
                }
            }

            return positionRowsWithoutOverviewData;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void RemoveCacheForUser(string username)
        {
            // Only the listing memory cache entry is removed here.
            RemoveListingMemoryCacheForUser(username);
        }
        
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static void RemoveUsersCacheForUser(string username)
        {
            // List is either generated from overview cache or listing cache, so it is enough to remove that from the cache.
            var cacheName = GetListingCacheNameForUser(CacheName, username);
            // The entry name is built from the shared CacheName and the username, so only that
            // user's entry goes.
            MemoryCache.Remove(cacheName);
        }

        private partial class NonStaffingDataMaps
        {
            /// <summary>
            /// Absence code cargo objects, keyed by an int.
            /// </summary>
            public Dictionary<int, FravaerskodeCargo> AbsenceCodesList { get; set; }
        }
    }
}
