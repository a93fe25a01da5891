/*
 * Reads nested position-then-date maps held by a NonStaffingDataMaps instance to fetch one
 * position's absence results, calculation scheme, result info and shift reserve for a single day.
 * Each lookup returns null when its map is reported null or empty, when the position has no entry,
 * or when that day has no entry. Only the reserve lookup strips the time part of the date, so the
 * other three need a date that already matches their map keys.
 */
using SupportLibrary.Logging;
using Calmeria.Cargo.Staffing.WorkSchedule;
using Calmeria.Cargo.Staffing.WorkSchedule.Overview;
using Calmeria.Cargo.Resultat;
using Calmeria.Cargo.ShiftPlan;
using Dapper;
using Newtonsoft.Json;
using SupportLibrary.Extensions;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq.Expressions;
using System.Runtime;
using System.Runtime.CompilerServices;
using Calmeria.Cargo;

namespace Calmeria.Service.Staffing.WorkSchedule
{
    using Service.Staffing.WorkSchedule;
    public partial class WorkScheduleOverviewDetailService : WorkScheduleBaseDetailService
    {
        /// <summary>
        /// Class to hold all non-staffing data for calculating staffing rows
        /// </summary>
        private partial class NonStaffingDataMaps
        {
            /// <summary>
            /// Absence results are a list per position and day, and null means none were recorded
            /// for that day.
            /// </summary>
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            private List<DailyResultCargoMini>? GetAbsenceResults(long positionId, DateTime date)
            {
                if (_employeeAbsenceResults.IsNullOrEmpty())
                {
                    return null;
                }

                if (_employeeAbsenceResults.TryGetValue(positionId, out var dateMap))
                {
                    // When the date is missing, TryGetValue leaves result at its default, which is
                    // null, so the method returns null without a separate check.
                    dateMap.TryGetValue(date, out var result);
                    return result;
                }

                return null;
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            private AnsattAvvikKalenderCargo? GetCalculationScheme(long positionId, DateTime date)
            {
                if (_empCalculationSchemes.IsNullOrEmpty())
                {
                    return null;
                }

                // The date is used as given, so 2024-03-05 08:00 misses a key stored as 2024-03-05
                // 00:00.
                if (_empCalculationSchemes.TryGetValue(positionId, out var dateMap) && dateMap.TryGetValue(date, out var result))
                {
                    return result;
                }

                return null;
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            private Calmeria.Cargo.Resultat.ResultInfo? GetResultInfo(long positionId, DateTime date)
            {
                if (_positionDateResultMap.IsNullOrEmpty())
                {
                    return null;
                }

                if (_positionDateResultMap.TryGetValue(positionId, out var dateMap) && dateMap.TryGetValue(date, out var result))
                {
                    return result;
                }

                return null;
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            private ShiftReserve? GetReserve(long positionId, DateTime date)
            {
                if (_reserveDates.IsNullOrEmpty())
                {
                    return null;
                }

                _reserveDates.TryGetValue(positionId, out var dateMap);

                // A position key that is present but holds a null inner map also returns null
                // here.
                if (dateMap == null)
                {
                    return null;
                }

                // date.Date drops the time of day, so 08:00 and 00:00 on the same day find the
                // same reserve.
                dateMap.TryGetValue(date.Date, out var result);
                return result;
            }
        }
    }
}
