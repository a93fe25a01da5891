/*
 * Builds the absence and approval details shown for one position on one day of a work schedule
 * overview, using the NonStaffingDataMaps lookups and the UsersOverviewCaches scheme cache.
 * BuildWorkScheduleDay is the entry point: it sets scheme ids, reserve info and approval status on
 * the day, then calls AttachAbsenceInfoToDay. That method compares the date with today to choose
 * which sources to gather: planned absences, today's clock registrations, daily absence results
 * and sick leaves. Each source has its own converter to OverviewAbsence, and the pieces are merged
 * into day.OverviewData.Absences.
 */
using log4net;
using Newtonsoft.Json.Linq;
using Calmeria.Cargo;
using Calmeria.Cargo.Beregning;
using Calmeria.Cargo.Felles;
using Calmeria.Cargo.Fravaer;
using Calmeria.Cargo.Kalender;
using Calmeria.Cargo.Registrering;
using Calmeria.Cargo.Resultat;
using Calmeria.Cargo.Staffing.WorkSchedule;
using Calmeria.Cargo.Staffing.WorkSchedule.Overview;
using Calmeria.DataAccess.Staffing.WorkSchedule;
using SupportLibrary.Data;
using SupportLibrary.Extensions;
using SupportLibrary.SupportLib;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Calmeria.Service.Staffing.WorkSchedule
{
    public partial class WorkScheduleOverviewDetailService : WorkScheduleBaseDetailService
    {
        /// <summary>
        /// Returns null instead of the day when the work-hour filter rejects it. When
        /// canAccessWorkData is false, scheme ids and reserve info are left as they were, the
        /// filter is not applied and the day is always returned.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private WorkScheduleDay BuildWorkScheduleDay(
            WorkScheduleDay day,
            long positionId,
            WorkScheduleOverviewDetailService.NonStaffingDataMaps nonStaffingDataMaps,
            UsersOverviewCaches usersCaches,
            bool canAccessWorkData,
            WorkScheduleFetchOptions options,
            DateTime today)
        {
            DateTime date = day.OverviewData.Date;
            if (canAccessWorkData)
            {
                // The scheme ids are written onto the day before CanUseDayFromWorkHourFilter runs,
                // and that call receives the same day object.
                AnsattAvvikKalenderCargo calculationSchemeForPositionOnDate = nonStaffingDataMaps.GetCalculationSchemeForPositionOnDate(positionId, date);
                day.OverviewData.SchemeId = calculationSchemeForPositionOnDate?.MSkjemaNr;
                day.OverviewData.ProductionSchemeId = calculationSchemeForPositionOnDate?.PSkjemaNr;
                if (!CanUseDayFromWorkHourFilter(day, usersCaches, options))
                    return null;
                day.OverviewData.ReserveInfo = nonStaffingDataMaps.GetReserveInfoForDate(positionId, date);
            }
            ResultInfo forPositionOnDate = nonStaffingDataMaps.GetDateResultForPositionOnDate(positionId, date);
            // A partially approved result overrides its ApprovalStatus. Without a result for the
            // date, ApprovalStatus keeps its previous value.
            if (forPositionOnDate != null)
                day.OverviewData.ApprovalStatus = new ApprovalStatusEnum?(forPositionOnDate.IsPartiallyApproved ? ApprovalStatusEnum.IsPartiallyApproved : forPositionOnDate.ApprovalStatus);
            // Future days and today always get absence info. Past days get it only when
            // CanSeeAmlCalculation() returns true.
            if (date >= today || CanSeeAmlCalculation())
                AttachAbsenceInfoToDay(positionId, day, date, nonStaffingDataMaps, usersCaches, today);
            return day;
        }

        /// <summary>
        /// Only reads the cache and never fetches. It returns null when schemeId is null or the
        /// scheme is not cached, and callers then fall back to whole-day bounds.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private DateTimeInterval? GetNormalWorkHoursForSchemeFromCache(
            int? schemeId,
            DateTime date,
            UsersOverviewCaches usersCaches)
        {
            if (!schemeId.HasValue)
                return new DateTimeInterval?();
            int key = schemeId.Value;
            SchemeWithDetailedWorkHours withDetailedWorkHours;
            return usersCaches.Schemes.TryGetValue(key, out withDetailedWorkHours)
                ? GetNormalWorkHoursForScheme(date, withDetailedWorkHours)
                : new DateTimeInterval?();
        }

        /// <summary>
        /// Chooses sources by the date. Dates after today use planned absences and sick leaves.
        /// Today uses planned absences, then registrations not already covered by a planned
        /// absence, then results only if neither of those exists. Past dates use results and sick
        /// leaves. Example: today, with a planned all-day absence of code 5 and a registration of
        /// code 5, the registration is dropped, results are skipped, and Absences becomes the
        /// planned absence plus any sick leaves.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private void AttachAbsenceInfoToDay(
            long positionId,
            WorkScheduleDay day,
            DateTime date,
            WorkScheduleOverviewDetailService.NonStaffingDataMaps nonStaffingDataMaps,
            UsersOverviewCaches usersCaches,
            DateTime today)
        {
            var normalWorkHours = GetNormalWorkHoursForSchemeFromCache(day.OverviewData.SchemeId, date, usersCaches);
            var dayWithSickLeaves = GetSickLeaveInfoForDay(positionId, day, date, nonStaffingDataMaps);
            IEnumerable<OverviewAbsence> plannedAbsences = null;
            if (date >= today)
                plannedAbsences = GetPlannedAbsenceInfoForDay(positionId, day, date, nonStaffingDataMaps);
            IEnumerable<OverviewAbsence> absenceRegistrations = null;
            if (date == today)
                absenceRegistrations = GetAbsenceRegistrationInfoForDay(positionId, day, date, nonStaffingDataMaps, normalWorkHours, plannedAbsences);
            IEnumerable<OverviewAbsence> absenceResults = null;
            // Planned absences block absence results for today.
            bool hasPlannedAbsences = plannedAbsences != null && plannedAbsences.Any();
            if (date <= today && !hasPlannedAbsences)
            {
                bool any = absenceRegistrations != null && absenceRegistrations.Any();
                if (!any)
                    absenceResults = GetAbsenceResultInfoForDay(positionId, dayWithSickLeaves, date, nonStaffingDataMaps);
            }
            // Registrations replace the list outright. Any other non-empty source starts a fresh
            // list. If every source is empty, Absences keeps whatever the day already held, and
            // nothing is appended below.
            if (absenceRegistrations != null && absenceRegistrations.Any())
                day.OverviewData.Absences = absenceRegistrations.ToList<OverviewAbsence>();
            else if (plannedAbsences != null && plannedAbsences.Any() || absenceResults != null && absenceResults.Any() || dayWithSickLeaves != null && dayWithSickLeaves.Any())
                day.OverviewData.Absences = new List<OverviewAbsence>();
            // The planned sequence is a lazy Select, so each enumeration here and in the
            // registration filter creates new OverviewAbsence objects.
            if (hasPlannedAbsences)
                day.OverviewData.Absences.AddRange(plannedAbsences);
            if (absenceResults != null && absenceResults.Any())
                day.OverviewData.Absences.AddRange(absenceResults);
            if (dayWithSickLeaves == null || !dayWithSickLeaves.Any())
                return;
            day.OverviewData.Absences.AddRange(dayWithSickLeaves);
        }

        /// <summary>
        /// Returns a lazy Where, so the filter runs again on each enumeration. A registration is
        /// hidden when a planned absence has the same code and either covers the whole day or has
        /// exactly the same FromTime and ToTime strings.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private IEnumerable<OverviewAbsence> GetAbsenceRegistrationInfoForDay(
            long positionId,
            WorkScheduleDay dayWithNonStaffingData,
            DateTime date,
            WorkScheduleOverviewDetailService.NonStaffingDataMaps nonStaffingDataMaps,
            DateTimeInterval? normalWorkHours,
            IEnumerable<OverviewAbsence> plannedAbsences)
        {
            List<RegistreringCargo> registrationsForPositionOnDate = nonStaffingDataMaps.GetAbsenceRegistrationsForPositionOnDate(positionId, date);
            // A null or empty registration list yields null rather than an empty sequence.
            return registrationsForPositionOnDate.IsNullOrEmpty()
                ? null
                : ConvertAbsenceRegistrationsToOverviewAbsences(registrationsForPositionOnDate, date, nonStaffingDataMaps.AbsenceCodesList, normalWorkHours).Where
                (absence =>
                {
                    var coveredByPlannedAbsence = plannedAbsences?.Any(p => p.AbsenceCodeId == absence.AbsenceCodeId && (p.IsAllDayAbsence || p.FromTime == absence.FromTime && p.ToTime == absence.ToTime)) == true;
                    return !coveredByPlannedAbsence;
                });
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private IEnumerable<OverviewAbsence> GetAbsenceResultInfoForDay(
            long positionId,
            IEnumerable<OverviewAbsence> sickLeaves,
            DateTime date,
            WorkScheduleOverviewDetailService.NonStaffingDataMaps nonStaffingDataMaps)
        {
            var forPositionOnDate = nonStaffingDataMaps.GetAbsenceResultsForPositionOnDate(positionId, date);
            return CalculateAbsencesToAddFromAbsenceResults(sickLeaves, forPositionOnDate, nonStaffingDataMaps.AbsenceCodesList);
        }
        
        /// <summary>
        /// Drops each result whose code, CategoryNr minus 1000, matches a sick leave's
        /// AbsenceCodeId. For example, CategoryNr 1012 gives code 12 and is skipped when a sick
        /// leave with code 12 exists, so the same absence is not listed twice.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private IEnumerable<OverviewAbsence> CalculateAbsencesToAddFromAbsenceResults(
            IEnumerable<OverviewAbsence> sickLeaves,
            List<DailyResultCargoMini> absenceResults,
            Dictionary<int, FravaerskodeCargo> absenceCodesList)
        {
            // Returns null for a null or empty result list. A non-empty list that is fully
            // filtered out returns an empty sequence.
            if (absenceResults.IsNullOrEmpty())
                return null;
            return ConvertAbsenceResultsToOverviewAbsences(
                from result in absenceResults
                where sickLeaves == null || !sickLeaves.Any(sickLeave =>
                {
                    int absenceCodeId = sickLeave.AbsenceCodeId;
                    int resultAbsenceCodeId = result.CategoryNr - 1000;
                    return absenceCodeId == resultAbsenceCodeId;
                })
                select result, 
                absenceCodesList);
        }

        /// <summary>
        /// The day counts as fully absent when any B3 exists, or when no B4 exists and a B5 falls
        /// exactly on the start of normal work hours or one second after it. Without a scheme, the
        /// start is midnight. Example: hours 08:00–16:00 and a single B5 at 08:00:01 give true. A
        /// B5 at 08:05 gives false.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static bool IsFullDayAbsence(
            IOrderedEnumerable<RegistreringCargo> orderedRegistrations,
            DateTime date,
            DateTimeInterval? normalWorkHours)
        {
            DateTime workHoursStart = normalWorkHours.HasValue
                ? normalWorkHours.Value.Start
                : new DateTime(date.Year, date.Month, date.Day, 0, 0, 0);
            bool startsAtWorkHoursWithoutEnd = orderedRegistrations.FirstOrDefault(x => x.RegistrationType == "B4") == null
                && orderedRegistrations.Any(x => x.RegistrationType == "B5" && (x.DateTime == workHoursStart || x.DateTime == workHoursStart.AddSeconds(1)));
            bool hasFullDayRegistration = orderedRegistrations.Any(x => x.RegistrationType == "B3");
            return startsAtWorkHoursWithoutEnd || hasFullDayRegistration;
        }

        /// <summary>
        /// Takes the earliest B5 or B3 in the given order. If a B5 comes before the B3 that made
        /// the day full, the B5 supplies the code and reason.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static RegistreringCargo GetFullDayAbsenceRegistration(
            IOrderedEnumerable<RegistreringCargo> orderedRegistrations)
        {
            return orderedRegistrations.FirstOrDefault(x => x.RegistrationType == "B5" || x.RegistrationType == "B3");
        }

        /// <summary>
        /// Each result becomes a Registration-typed entry whose from and to are both result.Date.
        /// The name lookup uses the dictionary indexer, so a non-null list must contain every
        /// derived code.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private IEnumerable<OverviewAbsence> ConvertAbsenceResultsToOverviewAbsences(
            IEnumerable<DailyResultCargoMini> absenceResults,
            Dictionary<int, FravaerskodeCargo> absenceCodesList)
        {
            return absenceResults.Select(result => 
            {
                var absenceCodeId = result.CategoryNr - 1000;
                return new OverviewAbsence
                {
                    Type = OverviewAbsenceType.Registration,
                    Name = absenceCodesList?[absenceCodeId]?.FravaerskodeNavn,
                    FromDateTime = result.Date,
                    ToDateTime = result.Date,
                    AbsenceCodeId = absenceCodeId
                };
            });
        }

        /// <summary>
        /// Looks up the scheme and the users cache before checking whether the position has
        /// registrations. Registrations are kept only when Dato.Date equals date, so date must
        /// carry no time part for any to match.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private IEnumerable<OverviewAbsence> ConvertAbsenceRegistrationsToOverviewAbsences(
            long positionId,
            DateTime date,
            Dictionary<long, RegistreringsListe> absenceRegistrations,
            ITransactionHelper t)
        {
            int? schemeId = GetSchemeOnDayFromCacheOrFetch(positionId, date, t);
            UsersOverviewCaches usersCaches = GetUsersCacheOrAdd(false, t, EmployeeAccessToPositionsType.FullView, false);
            if (!absenceRegistrations.ContainsKey(positionId))
                return null;
            var normalWorkHours = GetNormalWorkHoursForSchemeFromCache(schemeId, date, usersCaches);
            var registrationsOnDate = absenceRegistrations[positionId].Values
                .Where(x => x.Dato.Date == date)
                .ToList();
            // A null code list is passed, so Name stays null on every absence this overload
            // produces.
            return ConvertAbsenceRegistrationsToOverviewAbsences(registrationsOnDate, date, null, normalWorkHours);
        }

        /// <summary>
        /// Sorts by DateCountedAs, then RegistrationTimeCountedAs, and pairs each B5 with the next
        /// B4. Registration types other than B5 and B4 are skipped in the pairing loop. Example:
        /// with hours ending 16:00, B5 09:00, B4 11:00 and B5 14:00 give two absences, 09:00–11:00
        /// and 14:00–16:00.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private IEnumerable<OverviewAbsence> ConvertAbsenceRegistrationsToOverviewAbsences(
            IEnumerable<RegistreringCargo> absenceRegistrations,
            DateTime date,
            Dictionary<int, FravaerskodeCargo> absenceCodeList,
            DateTimeInterval? normalWorkHours)
        {
            if (absenceRegistrations == null || !absenceRegistrations.Any())
                return null;
            var overviewAbsences = new List<OverviewAbsence>();
            var orderedRegistrations = absenceRegistrations
                .OrderBy(x => x.DateCountedAs)
                .ThenBy(x => x.RegistrationTimeCountedAs);
            // A full-day match returns one absence spanning only the registration's calendar date,
            // with no FromTime or ToTime.
            if (IsFullDayAbsence(orderedRegistrations, date, normalWorkHours))
            {
                var fullDayRegistration = GetFullDayAbsenceRegistration(orderedRegistrations);
                overviewAbsences.Add(new OverviewAbsence
                {
                    Name = absenceCodeList?[fullDayRegistration.RegistrationAbsenceCode]?.FravaerskodeNavn,
                    Type = OverviewAbsenceType.Registration,
                    AbsenceCodeId = fullDayRegistration.RegistrationAbsenceCode,
                    Description = fullDayRegistration.RegistrationReason,
                    FromDateTime = fullDayRegistration.DateTime.Date,
                    ToDateTime = fullDayRegistration.DateTime.Date
                });
                return overviewAbsences;
            }

            OverviewAbsence currentAbsence = null;
            foreach (var registration in orderedRegistrations)
            {
                if (registration.RegistrationType == "B5")
                {
                    currentAbsence = currentAbsence ?? OverviewAbsence.ForRegistration();
                    // The stored FromDateTime comes from the counted date and time, while the
                    // FromTime text comes from the raw DateTime, so the two can differ.
                    currentAbsence.FromDateTime = registration.DateCountedAs.Add(registration.RegistrationTimeCountedAs.TimeOfDay);
                    currentAbsence.FromTime = registration.DateTime.ToShortTimeString();
                }
                else if (registration.RegistrationType == "B4")
                {
                    currentAbsence = currentAbsence ?? OverviewAbsence.ForRegistration();
                    currentAbsence.ToDateTime = registration.DateCountedAs.Add(registration.RegistrationTimeCountedAs.TimeOfDay);
                    currentAbsence.ToTime = registration.DateTime.ToShortTimeString();
                    currentAbsence.Name = absenceCodeList?[registration.RegistrationAbsenceCode]?.FravaerskodeNavn;
                    currentAbsence.AbsenceCodeId = registration.RegistrationAbsenceCode;
                    currentAbsence.Description = registration.RegistrationReason;
                    overviewAbsences.Add(currentAbsence);
                    currentAbsence = null;
                }
            }
            // A B5 still open after the loop runs to the end of the day. The displayed ToTime and
            // ToDateTime are the end of normal work hours, or 23:59:59 when no scheme is known.
            if (currentAbsence == null)
                return overviewAbsences;
            var lastRegistration = orderedRegistrations.LastOrDefault();
            if (lastRegistration == null)
                return overviewAbsences;
            DateTime workHoursEnd = normalWorkHours.HasValue
                ? normalWorkHours.Value.End
                : new DateTime(date.Year, date.Month, date.Day, 23, 59, 59);
            currentAbsence.ToDateTime = workHoursEnd;
            currentAbsence.ToTime = workHoursEnd.ToShortTimeString();
            // The open absence takes its code and reason from the last registration in sorted
            // order, which may be a type other than the opening B5.
            currentAbsence.Name = absenceCodeList?[lastRegistration.RegistrationAbsenceCode]?.FravaerskodeNavn;
            currentAbsence.AbsenceCodeId = lastRegistration.RegistrationAbsenceCode;
            currentAbsence.Description = lastRegistration.RegistrationReason;
            overviewAbsences.Add(currentAbsence);
            return overviewAbsences;
        }

        /// <summary>
        /// Every planned absence's FravaerskodeId must be present in AbsenceCodesList, because the
        /// indexer is used directly and its result is dereferenced. A null or empty source yields
        /// null.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private IEnumerable<OverviewAbsence> GetPlannedAbsenceInfoForDay(
            long positionId,
            WorkScheduleDay dayWithNonStaffingData,
            DateTime date,
            WorkScheduleOverviewDetailService.NonStaffingDataMaps nonStaffingDataMaps)
        {
            IEnumerable<FravaersPlanCargo> plannedAbsencesForPositionOnDate = nonStaffingDataMaps.GetPlannedAbsencesForPositionOnDate(positionId, date);
            return plannedAbsencesForPositionOnDate == null || !plannedAbsencesForPositionOnDate.Any()
                ? null
                : plannedAbsencesForPositionOnDate.Select(x => ConvertPlannedAbsenceToOverviewAbsence(x, nonStaffingDataMaps.AbsenceCodesList[x.FravaerskodeId].FravaerskodeNavn));
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private OverviewAbsence ConvertPlannedAbsenceToOverviewAbsence(
            FravaersPlanCargo plannedAbsence,
            string absenceName)
        {
            // All-day planned absences get null FromTime and ToTime, and the time-of-day matching
            // in GetAbsenceRegistrationInfoForDay relies on this.
            return new OverviewAbsence
            {
                Name = absenceName,
                ApprovalStatus = plannedAbsence.ApprovalStatus,
                FromDateTime = GetSanitizedPlannedAbsenceFromDateTime(plannedAbsence),
                ToDateTime = GetSanitizedPlannedAbsenceToDateTime(plannedAbsence),
                FromTime = plannedAbsence.IsAllDayAbsence ? null : plannedAbsence.FraKl.ToShortTimeString(),
                ToTime = plannedAbsence.IsAllDayAbsence ? null : plannedAbsence.TilKl.ToShortTimeString(),
                Id = plannedAbsence.UnikId,
                Type = OverviewAbsenceType.Planned,
                AbsenceCodeId = plannedAbsence.FravaerskodeId
            };
        }

        /// <summary>
        /// When FraKl equals the PublicConstants minimum-value sentinel, the result is FromDate
        /// unchanged. Otherwise FraKl's time of day is added to FromDate.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static DateTime GetSanitizedPlannedAbsenceFromDateTime(
            FravaersPlanCargo plannedAbsence)
        {
            return plannedAbsence.FraKl != PublicConstants.DATETIME_MINVALUE_FOR_WINTID() 
                ? plannedAbsence.FromDate.Add(plannedAbsence.FraKl.TimeOfDay) 
                : plannedAbsence.FromDate;
        }

        /// <summary>
        /// Mirrors the from-side rule, using TilKl and ToDate.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private static DateTime GetSanitizedPlannedAbsenceToDateTime(
            FravaersPlanCargo plannedAbsence)
        {
            return plannedAbsence.TilKl != PublicConstants.DATETIME_MINVALUE_FOR_WINTID()
                ? plannedAbsence.ToDate.Add(plannedAbsence.TilKl.TimeOfDay)
                : plannedAbsence.ToDate;
        }

        /// <summary>
        /// Only a null source yields null. An empty source yields an empty sequence, which
        /// AttachAbsenceInfoToDay treats the same as null. Each AvvikNr must be a key in
        /// AbsenceCodesList.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private IEnumerable<OverviewAbsence> GetSickLeaveInfoForDay(
            long positionId,
            WorkScheduleDay dayWithNonStaffingData,
            DateTime date,
            WorkScheduleOverviewDetailService.NonStaffingDataMaps nonStaffingDataMaps)
        {
            var sickLeavesListForPositionOnDate = nonStaffingDataMaps.GetSickLeavesForPositionOnDate(positionId, date);
            return sickLeavesListForPositionOnDate == null
                ? null
                : sickLeavesListForPositionOnDate.Select(x => ConvertSickLeaveToOverviewAbsence(x, nonStaffingDataMaps.AbsenceCodesList[x.AvvikNr].FravaerskodeNavn));
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private OverviewAbsence ConvertSickLeaveToOverviewAbsence(
            AnsattAvvikCargo sickLeaveCargo,
            string sickLeaveName)
        {
            // A value within tolerance of 0 or double.MinValue is shown as 100 percent, and any
            // other value is kept. Example: 50 stays 50, and 0 becomes 100.
            return new OverviewAbsence
            {
                Name = sickLeaveName,
                SickLeavePercent = new double?(sickLeaveCargo.AvvikVerdi.IsEqualToWithinTolerance(0.0) || sickLeaveCargo.AvvikVerdi.IsEqualToWithinTolerance(double.MinValue) ? 100.0 : sickLeaveCargo.AvvikVerdi),
                Type = OverviewAbsenceType.SickLeave,
                AbsenceCodeId = sickLeaveCargo.AvvikNr,
                FromDateTime = sickLeaveCargo.FromDate,
                ToDateTime = sickLeaveCargo.ToDate
            };
        }
    }
}
