/*
 * Builds and serves each user's work schedule lookup caches, such as shift types, departments,
 * assigned positions and schemes, from a shared memory cache whose entries expire 15 minutes after
 * creation. GetUsersListingCacheOrAdd names the entry per user and can drop it first;
 * GetOrCreateToCache then returns the cached value or runs CreateUsersBaseCache under a per-key
 * lock. LoadMissingPositionData later tops up an existing cache with positions it lacks, and
 * GetRowsToCalculateForAml joins rows against the cached position and department maps.
 */
using SupportLibrary.Logging;
using Calmeria.Cargo;
using Calmeria.Cargo.Assignments;
using Calmeria.Cargo.Enhet;
using Calmeria.Cargo.Staffing.ShiftType;
using Calmeria.Cargo.Staffing.WorkSchedule;
using Calmeria.DataAccess.Staffing.WorkSchedule;
using SupportLibrary.Data;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Runtime.Caching;
using System.Threading;
using Calmeria.Service.Assignments;
using Calmeria.Cargo.Staffing.WorkSchedule.Overview;





namespace Calmeria.Service.Staffing.WorkSchedule
{
    public partial class WorkScheduleBaseDetailService
    {
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void LoadMissingPositionData(IEnumerable<WorkScheduleRow> rows, UsersWorkScheduleCaches usersCaches,
    ITransactionHelper t)
        {
            // Rows flagged unassigned are skipped before PositionId.Value is read, and only ids
            // not already keyed in PositionAssignments remain; e.g. rows on positions 5 and 7 with
            // 5 cached leave just 7.
            List<long> positionIdsValues = rows.Where(x => !x.IsUnassigned).Select(x => x.PositionId.Value).ToList().Where(x => !usersCaches.PositionAssignments.ContainsKey(x)).ToList();
            // When every position is already cached, nothing is loaded.
            if (positionIdsValues.Count > 0)
            {
                usersCaches.GetPositionDataMapForPositionIdsAndAddMissing(positionIdsValues, t);
            }
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
         protected UsersWorkScheduleCaches GetUsersListingCacheOrAdd(bool emptyCache, string cacheNameForUser,
     ITransactionHelper t)
        {
            string userId = AuditLogService.GetIdentity().BrukerId;

            // Removing the entry first makes the call below rebuild it from scratch instead of
            // returning the old value.
            if (emptyCache)
            {
                _memoryCache.Remove(cacheNameForUser);
            }

            // The factory captures userId and the transaction, and it only runs when no entry
            // exists under the key.
            return GetOrCreateToCache(cacheNameForUser, () => CreateUsersBaseCache(userId, t));
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected List<WorkScheduleRowForAml> GetRowsToCalculateForAml(Dictionary<long, WorkSchedulePosition> positionDataMap, List<WorkScheduleRowForAml> rows, Dictionary<int, Calmeria.Cargo.Enhet.DepartmentNameNrCargo> departmentMap)
        {
            return rows.Select(row =>
            {
                // Rows whose position is not in the map become null here and are dropped by the
                // Where below.
                if (!positionDataMap.TryGetValue(row.PositionId, out WorkSchedulePosition position))
                {
                    return null;
                }
                // Days and ErrorMessage come from the input row, while name, employee and
                // department come from the position; each mapped position needs a DepartmentId
                // that is a key in departmentMap, or the indexer throws.
                return new WorkScheduleRowForAml()
                {
                    Days = row.Days,
                    Department = departmentMap[position.DepartmentId.Value].NameWithId,
                    EmployeeId = position.EmployeeId,
                    ErrorMessage = row.ErrorMessage,
                    Name = position.FullName,
                    PositionId = row.PositionId,
                };
            })
            .Where(x => x != null).ToList();
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private UsersWorkScheduleCaches CreateUsersBaseCache(string userId, ITransactionHelper t) {
            bool isAlphanumeric = _baseDataService.IsDepartmentIdAlphaNumeric(t);

            UsersWorkScheduleCaches result = new UsersWorkScheduleCaches()
            {
                UserId = userId,
            };

            // The shift type map is keyed by Id from a call that is passed an empty id list.
            result.ShiftTypeMap = _shiftTypeService.ListShiftTypesByIds(new List<int> { }, t).ToDictionary(x => x.Id, x => x);
            result.DepartmentMap = _unitService.ListDepartmentNameNrAlfa(t).ToDictionary(x => x.DepartmentId, x => x);
            result.PositionAssignments = _assignmentsService.ListAndCacheAllUserAssignedPositionsAsMiniCargos(userId, false, t, AssignmentQueryType.CalculatedAssignments);
            result.Schemes = ListSchemesForWorkSchedule(t);

            // This must come after PositionAssignments is set, because its keys choose which
            // positions get loaded.
            result.PositionDataMap = result.GetPositionDataMapForPositionIdsAndAddMissing(result.PositionAssignments.Keys, t); 
            result.DepartmentMap.Values.ToList().ForEach(dept => dept.UpdateAlphaState(isAlphanumeric));

            return result;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected T GetOrCreateToCache<T>(string key, Func<T> createItem)
        {
            // A hit is returned without taking any lock.
            if (_memoryCache.Contains(key))
            {
                return ((T)_memoryCache.Get(key));
            }

            var lockObj = _mainCacheLocks.GetOrAdd(key, (k) => new SemaphoreSlim(1, 1));
            lockObj.Wait();
            try
            {
                // The key is checked again under the lock, so a thread that waited while another
                // thread built the item reads that item instead of building it a second time.
                if (!_memoryCache.Contains(key))
                {
                    T item = createItem();

                    // The entry is dropped 15 minutes after it is set; the update callback then
                    // takes its key out of _memoryCacheKeys.
                    _memoryCache.Set(key, item, new CacheItemPolicy()
                    {
                        AbsoluteExpiration = DateTimeOffset.UtcNow.AddMinutes(15),
                        UpdateCallback = (CacheEntryUpdateArguments arguments) =>
                        {
                            _memoryCacheKeys.Remove(arguments.Key);
                        }
                    });

                    if (!_memoryCacheKeys.Contains(key))
                    {
                        _memoryCacheKeys.Add(key);
                    }

                    return item;
                }
                else
                {
                    return ((T)_memoryCache.Get(key));
                }
            }
            finally
            {
                // The semaphore is released before it is removed, so any thread waiting on it
                // still wakes.
                lockObj.Release();
                _mainCacheLocks.TryRemove(key, out _);
            }
        }
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected static string GetListingCacheNameForUser(string listingCachePrefix, string userId)
        {
            // For example, prefix "Listing" and user "u1" give "Listing_u1", so each user gets a
            // separate cache entry.
            return listingCachePrefix + "_" + userId;
        }
    }
}
