/*
 * Turns absence data into OverviewAbsence items for the calendar overview, and gathers rows for
 * the violation checks. Absence results, absence registrations, planned absences and sick leave
 * each have a converter that sets the name, item type and position, plus a planned window when one
 * is available. For registrations and results, the window comes from the two-argument
 * GetPlannedAbsenceInfoForDay lookup by position and date. Plan times are turned into local time,
 * and full-day plans are rounded outward to midnight by the two sanitize helpers. The day-based
 * variants read one WorkScheduleDay's non-staffing data and the NonStaffingDataMaps lookups, and
 * yield at most one item. The last two methods count departments or positions on the caller's
 * transaction, then return rows or null.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using MethodBoundaryAspect.Fody.Attributes;
using SupportLibrary.Data;
using SupportLibrary.Logging;
using SupportLibrary.SupportLib;
using Calmeria.Cargo;
using Calmeria.Cargo.Fravaer;
using Calmeria.Cargo.Registrering;
using Calmeria.Cargo.Resultat;
using Calmeria.Cargo.Staffing;
using Calmeria.Cargo.Staffing.WorkSchedule;
using Calmeria.Cargo.Staffing.WorkSchedule.Overview;

namespace Calmeria.Service.Staffing.WorkSchedule
{
    /// <summary>
    /// Service for generating working schedule overview for calendar views.
    /// </summary>
    public partial class WorkScheduleOverviewDetailService : WorkScheduleBaseDetailService
    {
        /// <summary>
        /// Gets a the full day absence for the day would return null if not exactly one absence was found.
        /// </summary>
        /// <param name="orderedRegistrations">The ordered registrations.</param>
        /// <returns></returns>
        private static RegistreringCargo GetFullDayAbsenceRegistration(IOrderedEnumerable<RegistreringCargo> orderedRegistrations)
        {
            // Returns null unless exactly one registration matches. A full-day absence is a
            // registration with an absence code and none of
            // the on-call, break, go-home or free start/stop times set.
            var matches = orderedRegistrations.Where(
                registration =>
                    registration.Registeringstype == (int)RegistreringsTypeKodeKonstanter.Fraevaer &&
                    !String.IsNullOrWhiteSpace(registration.FravaerskodeKode) &&
                    registration.Tilkallingstid == null &&
                    registration.Befrem == null &&
                    registration.Hjemgang == null &&
                    registration.Fristart == null &&
                    registration.Fristopp == null)
                .Take(2).ToList();
            // Take(2) stops the scan at a second match, because two matches are enough to tell one
            // from many. Zero matches and two or more both end in null.
            return matches.Count == 1 ? matches[0] : null;
        }

        /// <summary>
        /// Converts the already gathered absence results to overview events.
        /// </summary>
        /// <param name="absenceResults">The absence results.</param>
        /// <param name="absenceCodesList">The absence codes list.</param>
        /// <returns></returns>
        private IEnumerable<OverviewAbsence> ConvertAbsenceResultsToOverviewAbsences(
            IEnumerable<DailyResultCargoMini> absenceResults, Dictionary<int, FravaerskodeCargo> absenceCodesList)
        {
            // Builds one overview item for each result, in input order, so an empty input gives an
            // empty list.
            var response = new List<OverviewAbsence>();
            foreach (var absenceResult in absenceResults)
            {
                // The absence name is read with the dictionary indexer, so every FraavaerID in the
                // results must be a key in absenceCodesList, or a KeyNotFoundException is thrown.
                var convertedAbsence = new OverviewAbsence()
                {
                    AbsenceName = absenceCodesList[absenceResult.FraavaerID].Navn,
                    AbsenceItemType = OverviewAbsenceItemType.Absence,
                    PositionId = absenceResult.StillingID
                };
                // The planned window is looked up by the result's own position and the date part
                // of its day. When no plan is found, PlannedFrom and PlannedTo stay unset.
                var plannedAbsenceForDay = GetPlannedAbsenceInfoForDay(absenceResult.StillingID, absenceResult.DayResult.Date);
                if (plannedAbsenceForDay != null)
                {
                    // Adding the date part and the time-of-day part back together gives the same
                    // values as From and To. The item carries the plan's window as the lookup
                    // returned it, with no rounding.
                    var plannedAbsenceOpenStartDate = plannedAbsenceForDay.From.Date;
                    var plannedAbsenceOpenEndDate = plannedAbsenceForDay.To.Date;
                    convertedAbsence.PlannedFrom = plannedAbsenceOpenStartDate.Add(plannedAbsenceForDay.From.TimeOfDay);
                    convertedAbsence.PlannedTo = plannedAbsenceOpenEndDate.Add(plannedAbsenceForDay.To.TimeOfDay);
                }

                response.Add(convertedAbsence);
            }

            return response;
        }

        /// <summary>
        /// Converts the absence registrations to overview absences.
        /// </summary>
        /// <param name="positionId">The position identifier.</param>
        /// <param name="date">The date.</param>
        /// <param name="absenceRegistrations">The absence registrations.</param>
        /// <param name="t"></param>
        /// <returns></returns>
        private IEnumerable<OverviewAbsence> ConvertAbsenceRegistrationsToOverviewAbsences(
            long positionId, DateTime date,
            Dictionary<long, RegistreringsListe> absenceRegistrations, ITransactionHelper t)
        {
            // Each dictionary entry adds at most one item. The entry key is not read, and position
            // and date come from the parameters.
            var response = new List<OverviewAbsence>();
            foreach (var absenceRegistration in absenceRegistrations)
            {
                // Only the earliest registration of each list is converted. The list is found
                // through WorkScheduleRule for the AbsenceNew row type on the given date, within
                // transaction t.
                var firstAbsence =
                    WorkScheduleRule.GetEarliestRegistration(AsignmentRowTypes.AbsenceNew, -1, 0,
                        absenceRegistration.Value, date, t);

                // Entries with no earliest registration, or whose earliest one has no absence
                // code, are skipped without adding an item.
                if (firstAbsence != null && firstAbsence.Fravaerskode != null)
                {
                    // The lookup uses only positionId and date, so every item from one call gets
                    // the same planned window.
                    var plannedAbsenceForDay = GetPlannedAbsenceInfoForDay(positionId, date);
                    // The name is read from the absence code row by its NAVN key and cast to
                    // string.
                    var convertedAbsence = new OverviewAbsence()
                    {
                        AbsenceName = (string)firstAbsence.Fravaerskode[FravaerskodeKonstanter.NAVN],
                        AbsenceItemType = OverviewAbsenceItemType.Absence,
                        PositionId = positionId
                    };
                    // As in the result converter, From and To are rebuilt from their date and time
                    // parts, which leaves their values unchanged.
                    if (plannedAbsenceForDay != null)
                    {
                        var plannedAbsenceOpenStartDate = plannedAbsenceForDay.From.Date;
                        var plannedAbsenceOpenEndDate = plannedAbsenceForDay.To.Date;
                        convertedAbsence.PlannedFrom = plannedAbsenceOpenStartDate.Add(plannedAbsenceForDay.From.TimeOfDay);
                        convertedAbsence.PlannedTo = plannedAbsenceOpenEndDate.Add(plannedAbsenceForDay.To.TimeOfDay);
                    }

                    response.Add(convertedAbsence);
                }
            }

            return response;
        }

        /// <summary>
        /// Converts the absence registrations to overview absences
        /// </summary>
        /// <param name="absenceRegistrations"></param>
        /// <param name="date"></param>
        /// <param name="absenceCodeList"></param>
        /// <param name="normalWorkHours"></param>
        /// <returns></returns>
        private IEnumerable<OverviewAbsence> ConvertAbsenceRegistrationsToOverviewAbsences(
            IEnumerable<RegistreringCargo> absenceRegistrations, DateTime date,
            Dictionary<int, FravaerskodeCargo> absenceCodeList, DateTimeInterval? normalWorkHours)
        {
            var response = new List<OverviewAbsence>();
            // With no registrations the method returns an empty list without calling
            // WorkScheduleRule.
            if (absenceRegistrations.Any())
            {
                // WorkScheduleRule picks and orders the registrations to show for this date, given
                // the optional normal work hours. The loop below walks them in that order.
                var orderedRegistrations = WorkScheduleRule.GetAbsenceRegistrationsToShow(absenceRegistrations, date, normalWorkHours);
                // When exactly one full-day absence is among the shown registrations, its code
                // overrides every other registration's code in the loop.
                var fullDayAbsenceRegistration = GetFullDayAbsenceRegistration(orderedRegistrations);
                foreach (var registration in orderedRegistrations)
                {
                    // Without a full-day absence, each registration uses its own code. With one,
                    // the full-day code is used, while position and planned window still come from
                    // the current registration.
                    int? absenceCode = fullDayAbsenceRegistration != null ? fullDayAbsenceRegistration.FravaerskodeId : registration.FravaerskodeId;
                    // Registrations without a code add nothing and the loop moves on. In the
                    // full-day case the code is the same on every pass, so either the first pass
                    // adds an item or none does.
                    if (absenceCode != null)
                    {
                        // The cast is sound because of the null check above. The code must still
                        // be a key in absenceCodeList, or the indexer throws.
                        var convertedAbsence = new OverviewAbsence()
                        {
                            AbsenceName = absenceCodeList[(int)absenceCode].Navn,
                            AbsenceItemType = OverviewAbsenceItemType.Absence,
                            PositionId = registration.StillingId
                        };
                        // The plan lookup uses the registration's own position and the date part
                        // of its registration time, not the date parameter.
                        var plannedAbsenceForDay = GetPlannedAbsenceInfoForDay(registration.StillingId,
                            registration.RegistreringsTid.Date);
                        if (plannedAbsenceForDay != null)
                        {
                            var plannedAbsenceOpenStartDate = plannedAbsenceForDay.From.Date;
                            var plannedAbsenceOpenEndDate = plannedAbsenceForDay.To.Date;
                            convertedAbsence.PlannedFrom = plannedAbsenceOpenStartDate.Add(plannedAbsenceForDay.From.TimeOfDay);
                            convertedAbsence.PlannedTo = plannedAbsenceOpenEndDate.Add(plannedAbsenceForDay.To.TimeOfDay);
                        }

                        response.Add(convertedAbsence);

                        // A full-day absence yields exactly one item, for the first shown
                        // registration, so the day appears as a single absence. Example: three
                        // shown registrations, one of them full-day, give one item named after the
                        // full-day code.
                        if (fullDayAbsenceRegistration != null)
                        {
                            break;
                        }
                    }
                }
            }

            return response;
        }

        /// <summary>
        /// Gets planned absence info for day given position id and date
        /// </summary>
        /// <param name="positionId"></param>
        /// <param name="dayWithNonStaffingData"></param>
        /// <param name="date"></param>
        /// <param name="nonStaffingDataMaps"></param>
        /// <returns></returns>
        private IEnumerable<OverviewAbsence> GetPlannedAbsenceInfoForDay(long positionId,
            WorkScheduleDay dayWithNonStaffingData, DateTime date, NonStaffingDataMaps nonStaffingDataMaps)
        {
            // Reads the position's non-staffing data from the given day. The date parameter plays
            // no part in the result.
            var nonStaffingData =
                dayWithNonStaffingData.GetNonStaffingDataForPosition(positionId);

            // Yields nothing when the position has no absence on that day. Being an iterator, the
            // body only runs when the caller enumerates it.
            if (nonStaffingData.HasAbsence())
            {
                // Only the first absence event is used, so the sequence holds at most one item.
                var absence = nonStaffingData.FravaerEventProperties.Item1.First();
                // The code name comes from the prefilled AbsenceCodeDictionary through the
                // repository's ReadByIdSingle, read by its NAVN key.
                var absenceCodeName =
                    new FravaerskodeRepository().ReadByIdSingle(absence.FravaerskodeID,
                        nonStaffingDataMaps.AbsenceCodeDictionary)[FravaerskodeKonstanter.NAVN].ToString();

                // The plan must be present in AbsencePlanDictionary under the event's
                // FravaerPlanID, or the indexer throws.
                var plannedAbsence =
                    nonStaffingDataMaps.AbsencePlanDictionary[absence.FravaerPlanID];
                var plannedAbsenceFrom = GetSanitizedPlannedAbsenceFromDateTime(plannedAbsence);

                // Both ends are built from the local date of the plan start, with the time of day
                // dropped. PlannedFrom is that midnight and PlannedTo is 166 minutes later.
                // Example: a plan starting 2024-03-04 14:00 gives 2024-03-04 00:00 to 02:46.
                var overviewAbsence = new OverviewAbsence()
                {
                    AbsenceItemType = OverviewAbsenceItemType.PlannedAbsence,
                    AbsenceName = absenceCodeName,
                    PositionId = positionId,
                    PlannedFrom = new DateTime(plannedAbsenceFrom.Year, plannedAbsenceFrom.Month, plannedAbsenceFrom.Day,
                        0, 0, 0),
                    PlannedTo = new DateTime(plannedAbsenceFrom.Year, plannedAbsenceFrom.Month, plannedAbsenceFrom.Day,
                        0, 0, 0).AddMinutes(166),
                };

                yield return overviewAbsence;
            }
        }

        /// <summary>
        /// Converts the planned absence.
        /// </summary>
        /// <param name="plannedAbsence">The planned absence.</param>
        /// <param name="absenceName">Name of the absence.</param>
        /// <returns></returns>
        public OverviewAbsence ConvertPlannedAbsenceToOverviewAbsence(FravaersPlanCargo plannedAbsence,
            string absenceName)
        {
            // Both ends are rounded outward to whole days, so a full-day plan always spans whole
            // local days, from midnight to midnight.
            var plannedAbsenceToTime = GetSanitizedPlannedAbsenceToDateTime(plannedAbsence);
            // For a plan that is not full-day, both ends keep their exact local time.
            var plannedAbsenceFromTime = GetSanitizedPlannedAbsenceFromDateTime(plannedAbsence);

            // Rebuilding each DateTime from year to second drops milliseconds and leaves the Kind
            // as Unspecified. PositionId is filled from the plan's AnsattNr.
            var overviewAbsence = new OverviewAbsence()
            {
                AbsenceItemType = OverviewAbsenceItemType.PlannedAbsence,
                AbsenceName = absenceName,
                PositionId = plannedAbsence.AnsattNr,
                PlannedFrom = new DateTime(plannedAbsenceFromTime.Year, plannedAbsenceFromTime.Month,
                    plannedAbsenceFromTime.Day, plannedAbsenceFromTime.Hour, plannedAbsenceFromTime.Minute,
                    plannedAbsenceFromTime.Second),
                PlannedTo = new DateTime(plannedAbsenceToTime.Year, plannedAbsenceToTime.Month, plannedAbsenceToTime.Day,
                    plannedAbsenceToTime.Hour, plannedAbsenceToTime.Minute,
                    plannedAbsenceToTime.Second),
            };

            return overviewAbsence;
        }

        /// <summary>
        /// Gets the sanitized planned absence from date time.
        /// </summary>
        /// <param name="plannedAbsence">The planned absence.</param>
        /// <returns></returns>
        public static DateTime GetSanitizedPlannedAbsenceFromDateTime(FravaersPlanCargo plannedAbsence)
        {
            // Plans that are not full-day are returned in local time with no rounding. The
            // conversion depends on the server's time zone.
            var plannedAbsenceFromTime = plannedAbsence.FraTid.ToLocalTime();
            if (plannedAbsence.IsAllDayAbsence)
            {
                 // For a full-day plan, a start with a time part is moved back to midnight of the
                 // same day, so the day it falls in is counted. Example: 2024-03-04 14:00 becomes
                 // 2024-03-04 00:00, while 2024-03-04 00:00 stays as it is.
                 plannedAbsenceFromTime = plannedAbsence.FraTid.ToLocalTime().TimeOfDay == TimeSpan.Zero
                    ? plannedAbsence.FraTid.ToLocalTime()
                    : plannedAbsence.FraTid.ToLocalTime().Date;
                 // Both ternary branches already land on the local date, and this step sets the
                 // time to midnight. The result has an Unspecified Kind.
                 plannedAbsenceFromTime = new DateTime(plannedAbsenceFromTime.Year, plannedAbsenceFromTime.Month, plannedAbsenceFromTime.Day,
                     0, 0, 0);
            }

            return plannedAbsenceFromTime;
        }

        /// <summary>
        /// Gets the sanitized planned absence to date time.
        /// </summary>
        /// <param name="plannedAbsence">The planned absence.</param>
        /// <returns></returns>
        public static DateTime GetSanitizedPlannedAbsenceToDateTime(FravaersPlanCargo plannedAbsence)
        {
            // As with the start, plans that are not full-day return the local end time unchanged.
            var plannedAbsenceToTime = plannedAbsence.TilTid.ToLocalTime();
            if (plannedAbsence.IsAllDayAbsence)
            {
                // The end is rounded outward like the start: a full-day end with a time part
                // moves to the next midnight, so the day it falls in is counted. Example:
                // 2024-03-08 10:00 becomes 2024-03-09 00:00.
                plannedAbsenceToTime = plannedAbsence.TilTid.ToLocalTime().TimeOfDay == TimeSpan.Zero
                    ? plannedAbsence.TilTid.ToLocalTime()
                    : plannedAbsence.TilTid.ToLocalTime().AddDays(1);
                // Truncates to midnight of whichever date the ternary chose. An end that is
                // already at midnight keeps its own date, so it is not pushed a day further.
                plannedAbsenceToTime = new DateTime(plannedAbsenceToTime.Year, plannedAbsenceToTime.Month,
                    plannedAbsenceToTime.Day, 0, 0, 0);
            }

            return plannedAbsenceToTime;
        }

        /// <summary>
        /// Gets sick leave info for day given position id and date
        /// </summary>
        /// <param name="positionId"></param>
        /// <param name="dayWithNonStaffingData"></param>
        /// <param name="date"></param>
        /// <param name="nonStaffingDataMaps"></param>
        /// <returns></returns>
        private IEnumerable<OverviewAbsence> GetSickLeaveInfoForDay(long positionId, WorkScheduleDay dayWithNonStaffingData,
            DateTime date, NonStaffingDataMaps nonStaffingDataMaps)
        {
            // Works like the planned-absence day variant, but reads the sick-leave events, and it
            // yields at most one item.
            var nonStaffingData =
                dayWithNonStaffingData.GetNonStaffingDataForPosition(positionId);

            if (nonStaffingData.HasSickLeave())
            {
                // Only the first sick-leave event is converted. Its FravaeravvikID is resolved
                // through AbsenceSickLeaveDictionary.
                var sickLeave = nonStaffingData.AvvikhaendelseEventProperties.Item1.First();
                var absenceInfo =
                    new FravaeravvikRepository().ReadByIdSingle(sickLeave.FravaeravvikID,
                        nonStaffingDataMaps.AbsenceSickLeaveDictionary);

                var sickLeaveName = absenceInfo[FravaeravvikKonstanter.NAVN].ToString();

                // Unlike the planned variant, the window starts at midnight of the date parameter
                // and ends 166 minutes later. Example: 2024-03-04 gives 00:00 to 02:46.
                var overviewAbsence = new OverviewAbsence()
                {
                    AbsenceItemType = OverviewAbsenceItemType.SickLeave,
                    AbsenceName = sickLeaveName,
                    PositionId = positionId,
                    PlannedFrom = new DateTime(date.Year, date.Month, date.Day, 0, 0, 0),
                    PlannedTo = new DateTime(date.Year, date.Month, date.Day, 0, 0, 0).AddMinutes(166),
                };

                yield return overviewAbsence;
            }
        }

        /// <summary>
        /// Converts the sick leave.
        /// </summary>
        /// <param name="sickLeaveCargo">The sick leave cargo.</param>
        /// <param name="sickLeaveName">Name of the sick leave.</param>
        /// <returns></returns>
        public OverviewAbsence ConvertSickLeaveToOverviewAbsence(AnsattAvvikCargo sickLeaveCargo,
            string sickLeaveName)
        {
            // Both ends are only converted to local time, never rounded to whole days. The rebuild
            // below drops milliseconds and leaves the Kind as Unspecified.
            var sickLeaveFromTime = sickLeaveCargo.FraTid.ToLocalTime();
            var sickLeaveToTime = sickLeaveCargo.TilTid.ToLocalTime();

            var overviewAbsence = new OverviewAbsence()
            {
                AbsenceItemType = OverviewAbsenceItemType.SickLeave,
                AbsenceName = sickLeaveName,
                PositionId = sickLeaveCargo.StillingId,
                PlannedFrom = new DateTime(sickLeaveFromTime.Year, sickLeaveFromTime.Month, sickLeaveFromTime.Day,
                    sickLeaveFromTime.Hour, sickLeaveFromTime.Minute,
                    sickLeaveFromTime.Second),
                PlannedTo = new DateTime(sickLeaveToTime.Year, sickLeaveToTime.Month, sickLeaveToTime.Day,
                    sickLeaveToTime.Hour, sickLeaveToTime.Minute,
                    sickLeaveToTime.Second),
            };

            return overviewAbsence;
        }

        /// <summary>
        /// Rows are returned only when the department search by options.DepartmentId reports
        /// exactly one hit. Otherwise the method returns null, so callers must handle null.
        /// </summary>
        private List<WorkScheduleRowForAml> GetDepartmentRowsToValidateForAllViolations(AmlViolationsOptions options, ITransactionHelper t)
        {
            // The repository is built on the caller's transaction helper t, so the read runs in
            // the same transaction as the rest of the check.
            DepartmentRepository departmentRepository = new DepartmentRepository(null, t);
            var resultParameterStructure = departmentRepository.ReadBySearchCriteriaSingle(
                new DepartmentSearchCriteriaCargo() { AvdelingId = options.DepartmentId },
                DepartmentSearchCriteriaCargo.Transpose.RESULTPARAMETER) as ResultParameterCargo;

            // Totalt is the hit count in the result-parameter structure. The rows are then built
            // from that same structure.
            if (resultParameterStructure.Totalt == 1)
                return GetRowsForAmlFromDepartments(resultParameterStructure, t);

            return null;
        }

        /// <summary>
        /// Rows are returned when the position search by options.FirmaId has one or more hits. With
        /// zero hits the method returns null.
        /// </summary>
        private List<WorkScheduleRowForAml> GetFirmRowsToValidateForAllViolations(AmlViolationsOptions options, ITransactionHelper t)
        {
            // Like the department variant, the repository uses the caller's transaction helper t.
            PositionRepository positionRepository = new PositionRepository(null, t);
            var resultParameterStructure = positionRepository.ReadBySearchCriteriaSingle(
                new PositionSearchCriteriaCargo() { FirmaId = options.FirmaId },
                PositionSearchCriteriaCargo.Transpose.RESULTPARAMETER) as ResultParameterCargo;

            // Any positive count passes here, while the department variant needs exactly one hit.
            if (resultParameterStructure.Totalt > 0)
                return GetRowsForAmlFromPositions(resultParameterStructure, t);

            return null;
        }
    }
}
