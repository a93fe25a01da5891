using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using MethodBoundaryAspect.Fody.Attributes;
using SupportLibrary.Data;
using SupportLibrary.Extensions;
using SupportLibrary.Helpers;
using SupportLibrary.Logging;
using SupportLibrary.SupportLib;
using Calmeria.Cargo;
using Calmeria.Cargo.Fravaer;
using Calmeria.Cargo.Registrering;
using Calmeria.Cargo.Resultat;
using Calmeria.Cargo.ShiftPlan;
using Calmeria.Cargo.Staffing.WorkSchedule;
using Calmeria.Service.Fravaer;
using Calmeria.Service.Kalender;
using Calmeria.Service.Resultat;
using Calmeria.Service.ShiftPlan;

namespace Calmeria.Service.Staffing.WorkSchedule
{
    public partial class WorkScheduleOverviewDetailService : WorkScheduleBaseDetailService
    {
        private partial class NonStaffingDataMaps
        {
            #region Public methods
            /// <summary>
            /// Forwards unchanged to GetRegistrationsForPositionOnDate, so callers get null rather
            /// than an empty list when nothing is stored for the position or date.
            /// </summary>
            [LogAttribute]
            public List<RegistreringCargo> GetAbsenceRegistrationsForPositionOnDate(long positionId, DateTime date)
            {
                return GetRegistrationsForPositionOnDate(positionId, date);
            }
            [LogAttribute]
            public List<DailyResultCargoMini> GetAbsenceResultsForPositionOnDate(long positionId, DateTime date)
            {
                return GetAbsenceResults(positionId, date);
            }
            [LogAttribute]
            public AnsattAvvikKalenderCargo GetCalculationSchemeForPositionOnDate(long positionId, DateTime date)
            {
                return GetCalculationScheme(positionId, date);
            }
            [LogAttribute]
            public ResultInfo GetDateResultForPositionOnDate(long positionId, DateTime date)
            {
                return GetResultInfo(positionId, date);
            }
            [LogAttribute]
            public ShiftReserve GetReserveInfoForDate(long positionId, DateTime date)
            {
                return GetReserve(positionId, date);
            }
            #endregion

            #region Private helpers
            /// <summary>
            /// Plain accessor for the absence-code field keyed by int, paired with
            /// SetAbsenceCodeMap; both only read or replace the reference and never copy the
            /// dictionary.
            /// </summary>
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            private Dictionary<int, FravaerskodeCargo> GetAbsenceCodeMap()
            {
                return _absenceCodeMap;
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            private void SetAbsenceCodeMap(Dictionary<int, FravaerskodeCargo> value)
            {
                _absenceCodeMap = value;
            }

            /// <summary>
            /// Builds a lookup from each record's AnsattNr to calendar day to the sick-leave
            /// records covering that day. One record is added under every day it spans, so a lookup
            /// is a single pair of dictionary hits instead of a range scan per query.
            /// </summary>
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            private Dictionary<long, Dictionary<DateTime, List<AnsattAvvikCargo>>> BuildSickLeaveMap(List<long> positionIdList, DateTime startDate, DateTime endDate, WorkScheduleFetchOptions options, ITransactionHelper t)
            {
                // GroupBy gives one group per AnsattNr, so ToDictionary cannot meet a duplicate
                // key at the outer level.
                return _absenceService.ListAvvikByPositionAndAbsenceCode(positionIdList, options.Filters.AbsenceCodeIds, startDate, endDate, t).GroupBy(x => x.AnsattNr).ToDictionary(
                    grouping => grouping.Key,
                    grouping =>
                    {
                        var dict = new Dictionary<DateTime, List<AnsattAvvikCargo>>();

                        foreach (AnsattAvvikCargo x in grouping)
                        {
                            // Times are dropped and both ends are inclusive: FromDate 3 Mar 14:00
                            // and ToDate 5 Mar 08:00 give keys 3, 4 and 5 Mar. If ToDate falls on
                            // an earlier day than FromDate, the loop never runs and the record
                            // appears under no date.
                            for (DateTime date = x.FromDate.Date; date <= x.ToDate.Date; date = date.AddDays(1))
                            {
                                if (!dict.TryGetValue(date, out List<AnsattAvvikCargo> list))
                                {
                                    // Capacity 1 sizes the list for a single record per day;
                                    // overlapping records on the same day are all appended to that
                                    // day's list.
                                    list = new List<AnsattAvvikCargo>(1);
                                    dict[date] = list;
                                }
                                list.Add(x);
                            }
                        }

                        return dict;
                    }
                );
            }

            /// <summary>
            /// Same day-by-day expansion as BuildSickLeaveMap, applied to planned absences: one
            /// entry per covered day from FromDate.Date to ToDate.Date inclusive, grouped first by
            /// AnsattNr.
            /// </summary>
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            private Dictionary<long, Dictionary<DateTime, List<FravaersPlanCargo>>> BuildPlannedAbsenceMap(List<long> positionIdList, DateTime startDate, DateTime endDate, WorkScheduleFetchOptions options, ITransactionHelper t)
            {
                return _absencePlanService.ListValidPlannedAbsencesByAbsenceCodesAndDateInterval(
                    positionIdList,
                    options.Filters.AbsenceCodeIds,
                    new DateTimeInterval(startDate, endDate, false),
                    t
                ).Values.GroupBy(x => x.AnsattNr).ToDictionary(g => g.Key, g =>
                {
                    var dict = new Dictionary<DateTime, List<FravaersPlanCargo>>();
                    foreach (FravaersPlanCargo x in g)
                    {
                        for (DateTime date = x.FromDate.Date; date <= x.ToDate.Date; date = date.AddDays(1))
                        {
                            if (!dict.TryGetValue(date, out List<FravaersPlanCargo> list))
                            {
                                list = new List<FravaersPlanCargo>(1);
                                dict[date] = list;
                            }
                            list.Add(x);
                        }
                    }
                    return dict;
                });
            }

            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            private (Dictionary<long, Dictionary<DateTime, List<DailyResultCargoMini>>> assumedAbsences, Dictionary<long, Dictionary<DateTime, List<RegistreringCargo>>> registrations)
                BuildAssumedAbsencesAndRegistrations(List<long> positionIdList, List<int> absenceCodeIds, DateTime startDate, DateTime endDate, ITransactionHelper t)
            {
                // Today is taken once so the early return and the clamping below use the same
                // date.
                DateTime today = TimeProvider.CurrentTime.Today();

                // Opførselsregistreringer og antagelser, gjelder kun datoer til og med dagens dato
                if (startDate > today)
                {
                    return (null, null);
                }

                // Clamps the end to today. Example: start 1 May, end 20 May, today 10 May gives
                // rightMargin 10 May, and the results query then spans 30 Apr to 11 May because of
                // the one-day padding on each side.
                DateTime rightMargin = endDate > today ? today : endDate;
                Dictionary<long, List<DailyResultCargoMini>> dailyResults = _resultsService.GetAbsenceResultsForPositionsInList(positionIdList, absenceCodeIds, startDate.AddDays(-1), rightMargin.AddDays(1), t);
                // A null result from the service is passed on as null rather than an empty map.
                // Each position's results are keyed by the date part of their Date, with all
                // results for that day kept together.
                var assumedAbsences = dailyResults == null
                    ? null
                    : dailyResults.ToDictionary(
                        x => x.Key,
                        x => x.Value.GroupBy(y => y.Date.Date).ToDictionary(
                            y => y.Key.Date,
                            y => y.ToList()
                        )
                    );

                Dictionary<long, RegistreringsListe> registrationLists = _registrationService.ListRegistrationsForPositionsInListThatMatchRegistrationTypes(positionIdList, absenceCodeIds, today, rightMargin,
                    new List<string> { "B3", "B4", "B5" },
                    true, t);
                // Builds the same null-preserving, per-position, per-day shape as assumedAbsences,
                // keyed by the date part of each registration's DateTime.
                var registrations = registrationLists == null
                    ? null
                    : registrationLists.ToDictionary(
                    x => x.Key,
                    x => x.Value.Values.GroupBy(y => y.DateTime.Date).ToDictionary(
                        y => y.Key.Date,
                        y => y.ToList()
                    )
                );

                return (assumedAbsences, registrations);
            }

            /// <summary>
            /// Returns null in three cases: when IsNullOrEmpty reports the sick-leave map as empty,
            /// when the position has no entry, or when the date has no entry. A date with a time
            /// part will not match, because the map's keys are midnight dates.
            /// </summary>
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public IEnumerable<AnsattAvvikCargo> GetSickLeavesForPositionOnDate(long positionId, DateTime date)
            {
                if (_sickLeaves.IsNullOrEmpty())
                {
                    return null;
                }

                if (_sickLeaves.TryGetValue(positionId, out var sickLeavesByDate))
                {
                    // When the date is missing, TryGetValue leaves sickLeaves at null, and that
                    // null is what gets returned.
                    sickLeavesByDate.TryGetValue(date, out var sickLeaves);
                    return sickLeaves;
                }
                return null;
            }

            /// <summary>
            /// Mirrors GetSickLeavesForPositionOnDate for planned absences. Callers must handle
            /// null, because no empty sequence is ever returned.
            /// </summary>
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            public IEnumerable<FravaersPlanCargo> GetPlannedAbsencesForPositionOnDate(long positionId, DateTime date)
            {
                if (_empPlannedAbsences.IsNullOrEmpty())
                {
                    return null;
                }

                if (_empPlannedAbsences.TryGetValue(positionId, out var plannedAbsencesPerDate))
                {
                    plannedAbsencesPerDate.TryGetValue(date, out var plannedAbsences);
                    return plannedAbsences;
                }
                return null;
            }
            #endregion

            #region Private methods
            /// <summary>
            /// Same lookup pattern as the other per-date getters, applied to the
            /// absence-registration map. The date must carry no time part to match the stored keys.
            /// </summary>
            [MethodImpl(MethodImplOptions.AggressiveInlining)]
            private List<RegistreringCargo> GetRegistrationsForPositionOnDate(long positionId, DateTime date)
            {
                if (_employeeAbsenceRegistrations.IsNullOrEmpty())
                {
                    return null;
                }

                if (_employeeAbsenceRegistrations.TryGetValue(positionId, out var registrationsPerDate))
                {
                    registrationsPerDate.TryGetValue(date, out var registrations);
                    return registrations;
                }
                return null;
            }
            #endregion
        }
    }
}
