/*
 * Builds the per-day overview rows that show, for each position a user follows, a timeline of
 * schema, registration, absence and shift bars, and keeps a per-username cache of
 * HentResepsjonListe status rows. ListDailyStatusOverviews checks the user's setup and fills
 * missing maps. It then collects the positions (assigned, loaned in, job-matched and
 * staffing-related), hands them to ListDailyOverviews, assigns job data and filters the rows.
 * ListDailyOverviews loads every lookup once, from the day before to the day after. For each
 * position it runs SetRegistrationBarListInCargo, whose window comes from
 * GetDateTimeForRegistrationsFetching and GetDateWithDayExtensionFromMaps. Methods taking an
 * ITransactionHelper open, abort and finalize their own transaction only when given null.
 */
using System;
using log4net;
using Newtonsoft.Json;
using Calmeria.Cargo;
using Calmeria.Cargo.Felles;
using Calmeria.Cargo.Fravaer;
using Calmeria.Cargo.Jobb;
using Calmeria.Cargo.Registrering;
using Calmeria.Cargo.Resepsjon;
using Calmeria.Cargo.Resultat;
using Calmeria.Cargo.ShiftPlan;
using Calmeria.Cargo.Sikkerhet;
using Calmeria.DataAccess;
using Calmeria.Service.Ansatt;
using Calmeria.Service.Beregning;
using Calmeria.Service.Fravaer;
using Calmeria.Service.Grunndata;
using Calmeria.Service.Jobb;
using Calmeria.Service.Resultat;
using Calmeria.Service.ShiftService;
using Calmeria.Service.Utlaan;
using SupportLibrary.Data;
using SupportLibrary.Extensions;
using SupportLibrary.Helpers;
using SupportLibrary.Logging;
using SupportLibrary.SupportLib;
using SupportLib = SupportLibrary.SupportLib;
using System.Collections.Generic;
using System.Linq;
using Calmeria.Resources;
using System.Runtime.Caching;
using Calmeria.Cargo.Konfigurasjon;
using Calmeria.Service.Assignments;

namespace Calmeria.Service
{
    /// <summary>
    /// Each instance holds its own instance of every service it calls; only _memoryCache is static
    /// and so shared by all instances.
    /// </summary>
    public class ResepsjonService : AbstractService
    {
        /// <summary>
        /// Compared against shift SubstitutionFor values and overview AnsattNr. A row with this id
        /// always gets HasStaffing, and GetStaffingRelatedPositions adds it when any shift on the
        /// date substitutes for it.
        /// </summary>
        private const long UnknownPositionId = -999999L;

        private static readonly ITraceLog Log = LogHelper.GetTraceLogger(typeof(ResepsjonService));
        /// <summary>
        /// The service fields below are readonly and created with the instance, so each
        /// ResepsjonService works with its own set.
        /// </summary>
        private readonly BeregningskjemaService _bs = new BeregningskjemaService();
        private readonly AnsattTilordningService _ats = new AnsattTilordningService();
        private readonly RegistreringService _rs = new RegistreringService();
        private readonly ResultatService _res = new ResultatService();
        private readonly BrukerService _brukerService = new BrukerService();
        private readonly ShiftService.ShiftService _shiftService = new ShiftService.ShiftService();
        private readonly SikkerhetService _sikkerhetService = new SikkerhetService();
        private readonly KalenderService _kalenderService = new KalenderService();
        private readonly EnhetService _enhetService = new EnhetService();
        private readonly GrunndataService _grunndataService = new GrunndataService();
        private readonly UtlaanService _utlaanService = new UtlaanService();
        private readonly OppsettService _oppsettService = new OppsettService();
        private readonly JobbService _jobbService = new JobbService();
        private readonly ResepsjonSqlDB _sqlDb = new ResepsjonSqlDB();
        private readonly AssignmentsService _assignmentsService = new AssignmentsService();
        /// <summary>
        /// Public and static, so every ResepsjonService instance and any outside caller share the
        /// same entries. Keys come from GetCacheKeyForUsername, and entries are added with a
        /// 15-minute absolute expiry.
        /// </summary>
        public static readonly MemoryCache _memoryCache = new MemoryCache("ReceptionServiceCache");

        /// <summary>
        /// Only traces; every collaborator is created by the field initializers above.
        /// </summary>
        public ResepsjonService()
        {
            Log.TraceEntry();
            Log.TraceExit();
        }

        /// <summary>
        /// Entry point without a transaction; the internal overload opens and finalizes its own.
        /// </summary>
        public DagligAnsattOversiktCargo GetEmployeesDailyOverviewByAnsattType(BrukerInformasjon brukerInfo, long ansattNr, DateTime dato, DagligAnsattOversiktCargo.AnsattTypeEnum ansattType)
        {
            return GetEmployeesDailyOverviewByAnsattType(brukerInfo, ansattNr, dato, ansattType, null);
        }

        /// <summary>
        /// Resolves to the internal overload with no department filter, M-schemas only, no
        /// transaction and no preloaded maps. It sets no job focus, asks for no staffing info, and
        /// requests maintenance on unknown positions, which the user's setup must still allow.
        /// </summary>
        public List<DagligAnsattOversiktCargo> ListDailyStatusOverviewsForDashboard(BrukerInformasjon brukerInfo, DateTime dato)
        {
            return ListDailyStatusOverviews(brukerInfo, dato, null, true, null, null, null, false, false, null, true);
        }

        /// <summary>
        /// Resolves to the internal overload with staffing info requested and maintenance on
        /// unknown positions not requested. The licence can still turn staffing off inside. Given
        /// maps are used where non-null and loaded otherwise.
        /// </summary>
        public List<DagligAnsattOversiktCargo> ListDailyStatusOverviewsForWeb(BrukerInformasjon brukerInfo, DateTime dato,
            List<int> selectedDepartments, bool useOnlyMSchemas, List<BeregningSkjemaSonerCargo> workSchemaZonesCargoMap,
            List<PublishedShiftCargo> publishedShifts, bool isJobFocus, SelectedPfields selectedPfields = null,
            List<JobNrAndNameWithPfields> jobsMap = null, Dictionary<int, string> departmentsMap = null)
        {
            return ListDailyStatusOverviews(brukerInfo, dato, selectedDepartments, useOnlyMSchemas, null,
                workSchemaZonesCargoMap, publishedShifts, isJobFocus, true, selectedPfields, false, jobsMap, departmentsMap);
        }

        /// <summary>
        /// Default web call: M-schemas only, with zones and shifts left null, so
        /// CheckForSetupAndInitialiseMaps loads them.
        /// </summary>
        public List<DagligAnsattOversiktCargo> ListDailyStatusOverviewsForWebByDefault(BrukerInformasjon brukerInfo, DateTime dato,
            bool isJobFocus = false, List<int> selectedDepartments = null)
        {
            return ListDailyStatusOverviewsForWeb(brukerInfo, dato, selectedDepartments, true, null, null, isJobFocus);
        }

        /// <summary>
        /// Returns where the requested day starts (getFromTime true) or ends, moved by the day
        /// extension of the schema in force on a neighbouring day. The overview's own schema
        /// decides which day is read: with DognUtvidelseMinus 1 the start reads the requested day
        /// and the end the next day; otherwise the start reads the previous day and the end the
        /// requested day. Example: a read schema with DognUtvidelse 06:00 and minus 0 gives a start
        /// of 00:00+6h=06:00 and an end of next day 00:00+6h-1s=05:59:59. With minus 1 and 02:00,
        /// the start is the previous day at 22:00 and the end is the requested day at 21:59:59.
        /// </summary>
        internal DateTime GetDateWithDayExtensionFromMaps(DagligAnsattOversiktCargo overviewCargo, ITransactionHelper t,
            AnsattDatoListe allAnsattDatosFromPrevToNext, List<AnsattAvvikKalenderCargo> deviationsMapFromPrevToNext,
            List<BeregningsskjemaCargo> workSchemaMap, List<KalenderDataCargo> calendarDataMap,
            List<AnsattKalenderCargo> positionCalendarsFromPrevToNext, bool getFromTime)
        {
            DateTime dateRequested = overviewCargo.Dato;
            DateTime nextDateFromDateRequested = dateRequested.AddDays(1);
            DateTime dayStartOrEndTimeWithExtensions = getFromTime ? dateRequested : nextDateFromDateRequested;
            DateTime dateToCheckForExtension;
            // DagligResultat must be set. A missing BeregningSkjemaInfo or M-schema makes the
            // comparison false and takes the else branch.
            if (overviewCargo.DagligResultat.BeregningSkjemaInfo?.MSkjemaCargo?.DognUtvidelseMinus == 1)
            {
                dateToCheckForExtension = getFromTime ? dateRequested : nextDateFromDateRequested;
            }
            else
            {
                dateToCheckForExtension = getFromTime ? dateRequested.AddDays(-1) : dateRequested;
            }

            BeregningsskjemaCargo calculationSchemaOnDay = GetCalculationSchemaOnDayFromMap(overviewCargo, t,
            allAnsattDatosFromPrevToNext,
            deviationsMapFromPrevToNext, workSchemaMap, calendarDataMap, positionCalendarsFromPrevToNext,
            dateToCheckForExtension);
            // When no schema is found for the checked day, the boundary stays at midnight of the
            // base day.
            if (calculationSchemaOnDay != null)
            {
                int dayShiftNr = calculationSchemaOnDay.DognUtvidelseMinus;
                int dayShiftHour = calculationSchemaOnDay.DognUtvidelse.Hour;
                int dayShiftMinute = calculationSchemaOnDay.DognUtvidelse.Minute;

                // DognUtvidelseMinus 1 on the read schema moves the boundary back by the
                // extension; any other value moves it forward.
                dayStartOrEndTimeWithExtensions = dayShiftNr == 1
                            ? dayStartOrEndTimeWithExtensions.AddHours(dayShiftHour * -1).AddMinutes(dayShiftMinute * -1)
                            : dayStartOrEndTimeWithExtensions.AddHours(dayShiftHour).AddMinutes(dayShiftMinute);
            }

            // The end is made inclusive by stepping one second back. Example: the 05:59:59 end
            // above sits one second before the 06:00 start that the following day gets from the
            // same schema.
            if (!getFromTime)
                dayStartOrEndTimeWithExtensions = dayStartOrEndTimeWithExtensions.AddSeconds(-1);

            return dayStartOrEndTimeWithExtensions;
        }

        /// <summary>
        /// Resolves the M-schema in force on dateToCheck for the overview's position from the
        /// preloaded maps only. It feeds HentBeregningsSkjema the matching AnsattDato, deviation
        /// and calendar data, or new empty cargos when the maps have none. The result can be null,
        /// and both callers handle that.
        /// </summary>
        internal BeregningsskjemaCargo GetCalculationSchemaOnDayFromMap(DagligAnsattOversiktCargo overviewCargo, ITransactionHelper t, 
            AnsattDatoListe allAnsattDatosFromPrevToNext, List<AnsattAvvikKalenderCargo> deviationsMapFromPrevToNext,
            List<BeregningsskjemaCargo> workSchemaMap, List<KalenderDataCargo> calendarDataMap,
            List<AnsattKalenderCargo> positionCalendarsFromPrevToNext, DateTime dateToCheck)
        {
            // Dates are compared for exact equality, so the time part must match the stored Dato.
            // No match gives a new cargo with AnsattNr -1.
            var ansattDatoForStart = allAnsattDatosFromPrevToNext.Values.FirstOrDefault(x =>
                    x.AnsattNr == overviewCargo.AnsattNr && x.Dato == dateToCheck) ??
                new AnsattDatoCargo
                {
                    AnsattNr = -1
                };
            var ansattAvvikForStart = deviationsMapFromPrevToNext.FirstOrDefault(x =>
                    x.AnsattNr == overviewCargo.AnsattNr && x.Dato == dateToCheck) ??
                new AnsattAvvikKalenderCargo { IsNew = true };

            var kalenderDataForStart = new KalenderDataCargo
            {
                IsNew = true
            };

            // Takes the first calendar in list order whose KalenderFraDato is on or before
            // dateToCheck; -1 means none.
            int positionsCalendarNrOnDay = positionCalendarsFromPrevToNext
                .FirstOrDefault(x =>
                    x.AnsattNr == overviewCargo.AnsattNr &&
                    x.KalenderFraDato <= dateToCheck)?.KalenderNr ?? -1;

            // calendarDataMap is searched by KalenderNr alone, so the entry used is whatever was
            // loaded for the date the map was fetched on. Without one, a new IsNew cargo is
            // passed.
            if (positionsCalendarNrOnDay >= 0 && calendarDataMap.Any(x => x.KalenderNr == positionsCalendarNrOnDay))
            {
                kalenderDataForStart =
                    calendarDataMap.First(x => x.KalenderNr == positionsCalendarNrOnDay);
            }

            // The flag true and the preloaded workSchemaMap are passed straight through; only
            // MSkjemaCargo of the result is returned.
            return _ats.HentBeregningsSkjema(overviewCargo.AnsattNr, dateToCheck, true,
                t, ansattDatoForStart, ansattAvvikForStart, kalenderDataForStart, workSchemaMap).MSkjemaCargo;
        }

        /// <summary>
        /// Sets all the registration within the overview itself - for faster search and more general use.
        /// </summary>
        public void SetRegistrationBarListInCargoWithoutMaps(DagligAnsattOversiktCargo overviewCargo, int defaultJob)
        {
            SetRegistrationBarListInCargoWithoutMaps(overviewCargo, defaultJob, null);
        }

        /// <summary>
        /// Loads, for this one position, the lookups that ListDailyOverviews loads in bulk: zones,
        /// schemas, deviations, calendars, AnsattDato and registrations from the day before to the
        /// day after. It then builds the bars through SetRegistrationBarListInCargo. Failures are
        /// logged here and not rethrown to the caller.
        /// </summary>
        internal void SetRegistrationBarListInCargoWithoutMaps(DagligAnsattOversiktCargo overviewCargo, int defaultJob, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { overviewCargo, defaultJob, transaction });
            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);
            try
            {
                // The queries below take position lists, so this one-item list limits each of them
                // to the overview's position.
                List<long> allowedPositionIds = new List<long>()
                {
                    overviewCargo.AnsattNr
                };
                // The intervals use the date part of Dato, while the schema lookups later compare
                // against overviewCargo.Dato itself.
                DateTime selectedDate = overviewCargo.Dato.Date;
                DateTime prevDate = selectedDate.AddDays(-1);
                DateTime nextDateFromDateRequested = selectedDate.AddDays(1);

                List<BeregningSkjemaSonerCargo> workSchemaZonesCargoMap = _bs.ListBeregningSkjemaSoner(t);
                List<BeregningsskjemaCargo> workSchemaMap = _bs.ListCalculationSchemas(t).Values.Select(x => x).ToList();

                List<AnsattAvvikKalenderCargo> deviationsMapFromPrevToNext =
                    _ats.GetDeviationCalendarsInIntervalForPositionsInList(allowedPositionIds, prevDate, nextDateFromDateRequested, t);
                // Position calendars are fetched up to the day after, the same bound
                // ListDailyOverviews uses.
                List<AnsattKalenderCargo> positionCalendarsFromPrevToNext =
                    _ats.GetPositionCalendarsForPositionList(allowedPositionIds, nextDateFromDateRequested, t);

                // Create a distinct list of calendar nr's
                List<int> uniqueCalendarNrsUsed = new List<int>();
                // With no position calendars the list stays empty, and the calendar query gets no
                // numbers.
                if (positionCalendarsFromPrevToNext.Count > 0)
                {
                    uniqueCalendarNrsUsed =
                        positionCalendarsFromPrevToNext.Select(x => x.KalenderNr).Distinct().ToList();
                }
                // Calendar data is loaded for the selected date only;
                // GetCalculationSchemaOnDayFromMap reuses it for the day before and the day after
                // as well.
                List<KalenderDataCargo> calendarDataMap = _kalenderService.GetCalendarDataForCalendarsInListOnDate(
                    uniqueCalendarNrsUsed, selectedDate, t);

                AnsattDatoListe allAnsattDatosFromPrevToNext = _rs
                    .ListAnsattDato(allowedPositionIds, prevDate,
                    nextDateFromDateRequested, t);

                // The registrations query returns one list per position. The list for this
                // position is taken, or an empty one if it has none.
                RegistreringsListe thisDayRegistrations =
                    _rs.ListRegistrationsForPositionsInIntervalByStempDatoTidAndOrDate(allowedPositionIds, prevDate,
                        nextDateFromDateRequested, t)
                        .FirstOrDefault(x => x.Key == overviewCargo.AnsattNr).Value ?? new RegistreringsListe();

                // Hands over the lists just loaded in place of the bulk maps that
                // ListDailyOverviews would pass.
                SetRegistrationBarListInCargo(overviewCargo, defaultJob, transaction, workSchemaZonesCargoMap,
                    thisDayRegistrations, allAnsattDatosFromPrevToNext, deviationsMapFromPrevToNext, workSchemaMap,
                    calendarDataMap, positionCalendarsFromPrevToNext);
                Log.TraceExit();
            }
            catch (Exception e)
            {
                // The exception is logged and swallowed; an own transaction is aborted here and
                // still finalized in the finally block.
                Log.TraceCatch("Failure settings registrations bar list in cargo", e);
                if (transaction == null)
                    t.Abort();
            }
            finally
            {
                if (transaction == null)
                    t.FinalizeTransaction();
            }
        }

        /// <summary>
        /// Finds the start (getFromTime true) or end of the window of registrations that belong to
        /// the overview's day. It begins at the extended midnight from
        /// GetDateWithDayExtensionFromMaps, then moves it to fit the in and out registrations near
        /// that boundary. A lone registration can pull the boundary to itself. In a longer series,
        /// the first gap between an out and the following in that lasts longer than the schema's
        /// NydagEtter splits the days. SetRegistrationBarListInCargo uses the result to slice the
        /// registrations.
        /// </summary>
        internal DateTime GetDateTimeForRegistrationsFetching(DagligAnsattOversiktCargo overviewCargo,
            ITransactionHelper transaction, RegistreringsListe registrationsMapFromPrevToNext,
            AnsattDatoListe allAnsattDatosFromPrevToNext, List<AnsattAvvikKalenderCargo> deviationsMapFromPrevToNext,
            List<BeregningsskjemaCargo> workSchemaMap, List<KalenderDataCargo> calendarDataMap,
            List<AnsattKalenderCargo> positionCalendarsFromPrevToNext, bool getFromTime)
        {
            DateTime dateRequested = overviewCargo.Dato;
            DateTime prevDate = dateRequested.AddDays(-1);
            DateTime nextDateFromDateRequested = dateRequested.AddDays(1);

            // Three one-day slices are cut from the map, each from one midnight to the next, with
            // the same two flags used throughout the boundary search.
            var registrationsMapForPrevDay =
                _rs.GetRegistrationsForPositionInDateIntervalFromMapByParameters(overviewCargo.AnsattNr,
                    prevDate, dateRequested, registrationsMapFromPrevToNext, false, true);
            var registrationsMapForRequestedDay =
                _rs.GetRegistrationsForPositionInDateIntervalFromMapByParameters(overviewCargo.AnsattNr,
                    dateRequested, nextDateFromDateRequested, registrationsMapFromPrevToNext, false, true);
            var registrationsMapForNextDay =
                _rs.GetRegistrationsForPositionInDateIntervalFromMapByParameters(overviewCargo.AnsattNr,
                    nextDateFromDateRequested, nextDateFromDateRequested.AddDays(1), registrationsMapFromPrevToNext, false, true);

            // Whether the requested day's own schema has DognUtvidelseMinus 1 decides which side
            // of the boundary is searched below.
            var calculationSchemaOnDayForDate = GetCalculationSchemaOnDayFromMap(overviewCargo, transaction, allAnsattDatosFromPrevToNext,
                deviationsMapFromPrevToNext, workSchemaMap, calendarDataMap, positionCalendarsFromPrevToNext, dateRequested);
            bool hasDayShiftForDateRequested = calculationSchemaOnDayForDate?.DognUtvidelseMinus == 1;

            // The pause rule later reads the previous day's schema for a start and the requested
            // day's schema for an end.
            DateTime dateToCheckForExtension = getFromTime ? prevDate : dateRequested;
            DateTime dayStartOrEndTimeWithExtensions = GetDateWithDayExtensionFromMaps(overviewCargo, transaction, allAnsattDatosFromPrevToNext,
                deviationsMapFromPrevToNext, workSchemaMap, calendarDataMap, positionCalendarsFromPrevToNext, getFromTime);

            List<RegistreringCargo> relevantRegistrationsToUse;

            RegistreringCargo lastOutRegistration = null;
            bool setRegistrationsInRev = false;

            // With the minus extension, the boundary lies in the previous day (start) or the
            // requested day (end). Only in or out registrations from that day at or after the
            // boundary can move it, and they are sorted by time.
            if (hasDayShiftForDateRequested)
            {
                relevantRegistrationsToUse = getFromTime ?
                    registrationsMapForPrevDay.Values.Where(x =>
                        (x.IsOutTypeOfRegistration || x.IsInTypeOfRegistration) &&
                        x.RegistrationDateAndTime >= dayStartOrEndTimeWithExtensions)
                        .OrderBy(x => x.RegistrationDateAndTime).ToList() :
                    registrationsMapForRequestedDay.Values.Where(x =>
                        (x.IsOutTypeOfRegistration || x.IsInTypeOfRegistration) &&
                        x.RegistrationDateAndTime >= dayStartOrEndTimeWithExtensions)
                        .OrderBy(x => x.RegistrationDateAndTime).ToList();
            }
            else
            {
                // Without it, the boundary lies after midnight. In or out registrations from the
                // requested day (start) or the next day (end), up to the boundary, are searched in
                // time order.
                relevantRegistrationsToUse = getFromTime ?
                    registrationsMapForRequestedDay.Values.Where(x =>
                        (x.IsOutTypeOfRegistration || x.IsInTypeOfRegistration) &&
                        x.RegistrationDateAndTime <= dayStartOrEndTimeWithExtensions)
                        .OrderBy(x => x.RegistrationDateAndTime).ToList() :
                    registrationsMapForNextDay.Values.Where(x =>
                        (x.IsOutTypeOfRegistration || x.IsInTypeOfRegistration) &&
                        x.RegistrationDateAndTime <= dayStartOrEndTimeWithExtensions)
                        .OrderBy(x => x.RegistrationDateAndTime).ToList();

                // When the neighbouring day (previous for a start, requested for an end) has no
                // registrations, the found ones are reversed in place and added to that day's list
                // with keys from 1. setRegistrationsInRev records this. The walk below then runs
                // latest first, and the final one-second offsets differ.
                var regListToUseForPreviousOrNext = getFromTime ? registrationsMapForPrevDay : registrationsMapForRequestedDay;
                if (regListToUseForPreviousOrNext.Count == 0 && relevantRegistrationsToUse.Count > 0)
                {
                    setRegistrationsInRev = true;
                    int i = 1;
                    relevantRegistrationsToUse.Reverse();
                    relevantRegistrationsToUse.ForEach(x =>
                    {
                        regListToUseForPreviousOrNext.Add(i, x);
                        i++;
                    });
                }

                // When the last entry of the neighbouring day's list is an out, it becomes the
                // starting previous registration. A single found registration is then handled as
                // part of a series.
                if (regListToUseForPreviousOrNext.Count > 0 &&
                    regListToUseForPreviousOrNext.Values.Last().IsOutTypeOfRegistration)
                {
                    lastOutRegistration = regListToUseForPreviousOrNext.Values.Last();
                }
            }

            // Stays true unless the walk finds a gap longer than the pause; in that case the
            // boundary is already final.
            var recalculationNeeded = true;
            // A single registration with no out before it can only clamp or shift the boundary.
            // Which rule applies depends on its direction, on start versus end, and on the minus
            // extension.
            if (relevantRegistrationsToUse.Count == 1 && lastOutRegistration == null)
            {
                var registrationObject = relevantRegistrationsToUse.First();
                var hasUsualRegistrationCode = getFromTime && registrationObject.IsInTypeOfRegistration;
                var hasDayShiftRegistrationCode = !getFromTime && registrationObject.IsOutTypeOfRegistration;
                var hasStartDayRegistrationCodeFromDayShiftInRequestedDay = getFromTime &&
                                                                           registrationObject.IsOutTypeOfRegistration &&
                                                                           hasDayShiftForDateRequested;

                var hasEndDayRegistrationCodeFromDayShiftInRequestedDay = !getFromTime &&
                                                                           registrationObject
                                                                               .IsInTypeOfRegistration &&
                                                                           registrationObject
                                                                               .RegistrationDateAndTime <
                                                                           dayStartOrEndTimeWithExtensions &&
                                                                           !hasDayShiftForDateRequested;

                // For a start, an in takes the earlier of boundary and registration; for an end,
                // an out takes the later. Example without the minus extension: a 06:00 boundary
                // and an in at 05:30 give a start of 05:30.
                if (hasUsualRegistrationCode || hasDayShiftRegistrationCode)
                {
                    dayStartOrEndTimeWithExtensions = hasDayShiftRegistrationCode
                        ? DateTimeHelper.MaxOfDates(dayStartOrEndTimeWithExtensions,
                            registrationObject.RegistrationDateAndTime, true)
                        : DateTimeHelper.MinOfDates(dayStartOrEndTimeWithExtensions,
                            registrationObject.RegistrationDateAndTime, true);
                }
                else if (hasStartDayRegistrationCodeFromDayShiftInRequestedDay)
                {
                    // With the minus extension, a lone out after the boundary on the previous day
                    // closes that day, so the start is set one second after it.
                    dayStartOrEndTimeWithExtensions = registrationObject.RegistrationDateAndTime
                                .AddSeconds(1);
                }
                else if (hasEndDayRegistrationCodeFromDayShiftInRequestedDay)
                {
                    // Without the minus extension, a lone in on the next day before the end
                    // boundary opens the next day, so the end is set one second before it.
                    dayStartOrEndTimeWithExtensions = registrationObject.RegistrationDateAndTime
                                .AddSeconds(-1);
                }
            }
            else if (relevantRegistrationsToUse.Count > 1 ||
                     (relevantRegistrationsToUse.Count == 1 && lastOutRegistration != null))
            {
                // The pause allowed between an out and the next in comes from the schema in force
                // on the previous day (start) or the requested day (end). A missing schema passes
                // default(DateTime) to GetHoursAndMinutesAsDouble.
                var selectedSchemaOnDay = GetCalculationSchemaOnDayFromMap(overviewCargo, transaction, allAnsattDatosFromPrevToNext,
                    deviationsMapFromPrevToNext, workSchemaMap, calendarDataMap, positionCalendarsFromPrevToNext, dateToCheckForExtension);
                double registrationAllowedHoursPause = SupportLib.DatoHelper
                    .GetHoursAndMinutesAsDouble(selectedSchemaOnDay?.NydagEtter ?? default(DateTime));

                // Walks the series, keeping in lastOutRegistration the registration before the
                // current one; only an out followed by an in is tested against the pause. Math.Abs
                // lets the test work in reversed order too. Example with NydagEtter 02:00: an out
                // at 01:00 and an in at 04:00 are 3 hours apart, above 2, so a start becomes 04:00
                // and an end 01:00.
                foreach (var registration in relevantRegistrationsToUse)
                {
                    // The first registration, or the seeded out met again by sequence number, just
                    // becomes the previous one.
                    if (lastOutRegistration == null || registration.Sekvensnummer == lastOutRegistration.Sekvensnummer)
                    {
                        lastOutRegistration = registration;
                    }
                    else if (!lastOutRegistration.IsOutTypeOfRegistration ||
                             (lastOutRegistration.IsOutTypeOfRegistration &&
                              !registration.IsInTypeOfRegistration))
                    {
                        // Any pair other than an out followed by an in only advances the previous
                        // registration.
                        lastOutRegistration = registration;
                    }
                    else
                    {
                        bool isHoursExceedingPauseHours = Math.Abs((registration.RegistrationDateAndTime -
                                                                    lastOutRegistration.RegistrationDateAndTime)
                                                                   .TotalHours) > registrationAllowedHoursPause;
                        if (isHoursExceedingPauseHours)
                        {
                            // The in after the gap opens the day for a start; the out before the
                            // gap closes it for an end.
                            dayStartOrEndTimeWithExtensions = getFromTime
                                ? registration.RegistrationDateAndTime
                                : lastOutRegistration.RegistrationDateAndTime;
                            recalculationNeeded = false;
                            break;
                        }

                        lastOutRegistration = registration;
                    }
                }

                // If the series ended on an in without a long gap, the boundary moves to that in.
                if (recalculationNeeded && lastOutRegistration != null &&
                    lastOutRegistration.IsInTypeOfRegistration)
                {
                    if (hasDayShiftForDateRequested)
                    {
                        // With the minus extension, a start is one second after the in and an end
                        // is the in itself.
                        dayStartOrEndTimeWithExtensions = getFromTime
                            ? lastOutRegistration.RegistrationDateAndTime.AddSeconds(1)
                            : lastOutRegistration.RegistrationDateAndTime;
                    }
                    else
                    {
                        // Without it, the offset depends on walk order. In forward order, a start
                        // is one second after the in and an end is the in. In reversed order, a
                        // start is the in itself and an end is one second before it.
                        dayStartOrEndTimeWithExtensions = lastOutRegistration
                            .RegistrationDateAndTime.AddSeconds(getFromTime ? (setRegistrationsInRev ? 0 : 1) : (setRegistrationsInRev ? -1 : 0));
                    }
                }
            }

            return dayStartOrEndTimeWithExtensions;
        }

        /// <summary>
        /// Replaces StemplingBarListe with bars built from the registrations between the computed
        /// start and end of the day. Status is first reset to UT, then GetRegistrationsBarList sets
        /// it from the registrations. Failures are rethrown after logging, so the caller decides
        /// whether one failure stops the rest.
        /// </summary>
        internal void SetRegistrationBarListInCargo(DagligAnsattOversiktCargo overviewCargo, int defaultJob, ITransactionHelper transaction,
            List<BeregningSkjemaSonerCargo> workSchemaZonesMap, RegistreringsListe registrationsMapFromPrevToNext, 
            AnsattDatoListe allAnsattDatosFromPrevToNext, List<AnsattAvvikKalenderCargo> deviationsMapFromPrevToNext,
            List<BeregningsskjemaCargo> workSchemaMap, List<KalenderDataCargo> calendarDataMap,
            List<AnsattKalenderCargo> positionCalendarsFromPrevToNext)
        {
            Log.TraceEntry(new object[] { overviewCargo, defaultJob, transaction, workSchemaZonesMap,
                registrationsMapFromPrevToNext, allAnsattDatosFromPrevToNext, deviationsMapFromPrevToNext, 
                workSchemaMap, calendarDataMap, positionCalendarsFromPrevToNext});

            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);
            // Captured before any work: whether a schema bar exists decides how bars without an
            // explicit end are closed in GetRegistrationsBarList.
            bool dayHasSchema = overviewCargo.Skjema != null;
            // An exact comparison with DateTime.Today, so only a date-only Dato counts as today.
            bool todaysDate = overviewCargo.Dato == DateTime.Today;

            overviewCargo.Status = "UT";

            // Both boundary searches and the final slice use this deep copy rather than the
            // caller's map, since the boundary search adds entries to a day list it gets back.
            var registrationsMapCopy = registrationsMapFromPrevToNext.DeepCopy();

            try
            {
                // The start search (true) runs first, and the end search (false) then works on the
                // same copy.
                DateTime startDateTimeRegistrationsFetch = GetDateTimeForRegistrationsFetching(overviewCargo, t,
                    registrationsMapCopy,
                    allAnsattDatosFromPrevToNext, deviationsMapFromPrevToNext, workSchemaMap, calendarDataMap,
                    positionCalendarsFromPrevToNext, true);

                DateTime endDateTimeRegistrationsFetch = GetDateTimeForRegistrationsFetching(overviewCargo, t,
                    registrationsMapCopy,
                    allAnsattDatosFromPrevToNext, deviationsMapFromPrevToNext, workSchemaMap, calendarDataMap,
                    positionCalendarsFromPrevToNext, false);

                // The registrations in that window, read from the copy with the same flags as the
                // boundary searches, become the bars.
                var registrationToSetForCargo = _rs.GetRegistrationsForPositionInDateIntervalFromMapByParameters(
                    overviewCargo.AnsattNr,
                    startDateTimeRegistrationsFetch, endDateTimeRegistrationsFetch, registrationsMapCopy, false, true);

                // todaysDate and dayHasSchema decide how open bars are closed.
                overviewCargo.StemplingBarListe = GetRegistrationsBarList(registrationToSetForCargo, overviewCargo, todaysDate, defaultJob, dayHasSchema);
            }
            catch (Exception e)
            {
                Log.TraceCatch("Failure setting the registrations bar list in the overview", e);
                if (transaction == null)
                    t.Abort();
                // Rethrown after an own transaction is aborted. ListDailyOverviews catches this
                // per position and moves on to the next one.
                throw;
            }
            finally
            {
                if (transaction == null)
                    t.FinalizeTransaction();
            }

            Log.TraceExit(overviewCargo);
        }

        /// <summary>
        /// Adds bars for a day that has a schema bar but no registration bars, covering one window
        /// given by shiftStartTime and shiftEndTime. Today it uses the live status row: an
        /// absence-like status gives a B5 bar over the window, and otherwise, once the window has
        /// started, a B2 bar. On other days it adds B3 bars for each absence plan and for a
        /// deviation covering the date. For a past day with neither, it adds a B2 bar, or a B3 bar
        /// if AnsattDato carries a SisteFravaerKode.
        /// </summary>
        internal void AddStatusBarsIfNoRegistrationsAreFound(DagligAnsattOversiktCargo dailyOverviewCargo,
            List<ResepsjonStatusCargo> allStatuses, FravaersPlanListe allAbsencePlans,
            List<AnsattAvvikCargo> allAnsattAvviks, AnsattDatoListe allAnsattDatoes,
            BeregningSkjemaSonerCargo workSchemaZoneCargo, bool freeDay,
            DateTime shiftStartTime, DateTime shiftEndTime, Dictionary<int, string> departmentsMap, 
            PublishedShiftCargo shift = null)
        {
            DateTime currentDate = DateTime.Today;
            DagligStemplingBarCargo registrationBarCargo;

            // Today is decided on the date part. ListDailyOverviews loads statuses only for today
            // and absence plans and deviations only for other days, matching the two branches
            // here.
            if (dailyOverviewCargo.Dato.Date == currentDate)
            {
                ResepsjonStatusCargo employeeStatusCargo =
                    allStatuses.FirstOrDefault(x => x.AnsattNr == dailyOverviewCargo.AnsattNr);

                // A status counts as absence when it is B5, or when it is not B1 and carries an
                // absence code or deviation number. Example: StempType B2 with FravaerskodeID 12
                // gives a B5 bar coded 12.
                if (employeeStatusCargo != null &&
                    ((employeeStatusCargo.StempType != "B1" && (employeeStatusCargo.FravaerskodeID > 0 ||
                                                                employeeStatusCargo.AvvikNr > 0)) ||
                     employeeStatusCargo.StempType == "B5"))
                {
                    registrationBarCargo = new DagligStemplingBarCargo(
                        "B5", shiftStartTime, shiftEndTime,
                        employeeStatusCargo.StempKode.ToString(), true,
                        SupportLib.PublicConstants.STEMPLING_BAR_STYLE, SupportLib.PublicConstants.OVERSIKT_FARGE_FRAVAER,
                        WinTid.WinTid_Generell_Fravaerende, "B5");

                    // The shown code prefers the absence code, then the deviation number, and
                    // keeps StempKode only when neither is set.
                    if (employeeStatusCargo.FravaerskodeID > 0)
                    {
                        registrationBarCargo.StempletKode = employeeStatusCargo.FravaerskodeID.ToString();
                    }
                    else if (employeeStatusCargo.AvvikNr > 0)
                    {
                        registrationBarCargo.StempletKode = employeeStatusCargo.AvvikNr.ToString();
                    }

                    SetBarShiftData(registrationBarCargo, shift, dailyOverviewCargo, departmentsMap);

                    dailyOverviewCargo.StemplingBarListe.Add(registrationBarCargo);

                    freeDay = false;
                    dailyOverviewCargo.Status = "FRAVAER";
                }
                else if (TimeProvider.CurrentTime.Now() > shiftStartTime)
                {
                    // Once the window has started without any registration, a B2 bar covers it;
                    // before the start nothing is added. Without a status row the code is 0.
                    registrationBarCargo = new DagligStemplingBarCargo(
                        "B2", shiftStartTime, shiftEndTime,
                        employeeStatusCargo?.StempKode.ToString() ?? "0", true, SupportLib.PublicConstants.STEMPLING_BAR_STYLE,
                        SupportLib.PublicConstants.OVERSIKT_FARGE_UT, WinTid.Wintid_Resepsjon_AnsattIkkeAnkomet, "B2");

                    SetBarShiftData(registrationBarCargo, shift, dailyOverviewCargo, departmentsMap);

                    dailyOverviewCargo.StemplingBarListe.Add(registrationBarCargo);

                    freeDay = false;
                    dailyOverviewCargo.Status = "UT";
                }
            }
            else
            {
                bool hasAbsence = false;

                // Each absence plan of the position gets its own B3 bar, and any plan sets the
                // status to FRAVAER.
                List<KeyValuePair<int, FravaersPlanCargo>> absencePlansForEmployee =
                    allAbsencePlans.Where(x => x.Value.AnsattNr == dailyOverviewCargo.AnsattNr).ToList();

                if (absencePlansForEmployee.Count > 0)
                {
                    foreach (var absencePlanEmployee in absencePlansForEmployee)
                    {
                        FravaersPlanCargo absencePlanCargo = absencePlanEmployee.Value;

                        DagligStemplingBarCargo registrationBarToCheck =
                            dailyOverviewCargo.StemplingBarListe.Find(bar => bar.StemplingsType == "B4" || bar.StemplingsType == "B1");
                        // A part-day plan uses only the clock times of FraKl and TilKl, placed on
                        // the overview's date.
                        if (absencePlanCargo.IsAllDayAbsence == false)
                        {
                            registrationBarCargo =
                                new DagligStemplingBarCargo(
                                    "B3", dailyOverviewCargo.Dato.Date.Add(absencePlanCargo.FraKl.TimeOfDay),
                                    dailyOverviewCargo.Dato.Date.Add(absencePlanCargo.TilKl.TimeOfDay),
                                    absencePlanCargo.FravaerskodeId.ToString(),
                                    true, SupportLib.PublicConstants.STEMPLING_BAR_STYLE, SupportLib.PublicConstants.OVERSIKT_FARGE_FRAVAER,
                                    WinTid.WinTid_Generell_Fravaerende, "B3");
                        }
                        else if (registrationBarToCheck != null)
                        {
                            // A whole-day plan runs from the zone's absence start up to the start
                            // of the first B4 or B1 bar already in the list.
                            registrationBarCargo = new DagligStemplingBarCargo("B3", workSchemaZoneCargo.FravaerSoneStart,
                                registrationBarToCheck.Start,
                                absencePlanCargo.FravaerskodeId.ToString(), true,
                                SupportLib.PublicConstants.STEMPLING_BAR_STYLE, SupportLib.PublicConstants.OVERSIKT_FARGE_FRAVAER,
                                WinTid.WinTid_Generell_Fravaerende, "B3");
                        }
                        else
                        {
                            // Without such a bar, it spans FravaerSoneStart to FravaerSoneSlutt,
                            // which ListDailyOverviews has already placed on the requested date.
                            registrationBarCargo = new DagligStemplingBarCargo("B3", workSchemaZoneCargo.FravaerSoneStart,
                                workSchemaZoneCargo.FravaerSoneSlutt, absencePlanCargo.FravaerskodeId.ToString(), true,
                                SupportLib.PublicConstants.STEMPLING_BAR_STYLE, SupportLib.PublicConstants.OVERSIKT_FARGE_FRAVAER,
                                WinTid.WinTid_Generell_Fravaerende, "B3");
                        }

                        dailyOverviewCargo.Status = "FRAVAER";

                        SetBarShiftData(registrationBarCargo, shift, dailyOverviewCargo, departmentsMap);

                        dailyOverviewCargo.StemplingBarListe.Add(registrationBarCargo);
                    }

                    freeDay = false;
                    hasAbsence = true;
                }

                // Only the first deviation row for the position is checked. It applies when it
                // starts on or before the date and either ends on or after it or has
                // DATETIME_MINVALUE_FOR_WINTID as TilDato.
                AnsattAvvikCargo avviksCargoForEmployee = allAnsattAvviks.FirstOrDefault(x => x.AnsattNr == dailyOverviewCargo.AnsattNr);
                if (avviksCargoForEmployee != null &&
                    avviksCargoForEmployee.FraDato <= dailyOverviewCargo.Dato &&
                    (avviksCargoForEmployee.TilDato >= dailyOverviewCargo.Dato ||
                     avviksCargoForEmployee.TilDato == SupportLib.PublicConstants.DATETIME_MINVALUE_FOR_WINTID()))
                {
                    DagligStemplingBarCargo registrationBarToCheck =
                        dailyOverviewCargo.StemplingBarListe.Find(bar => bar.StemplingsType == "B4" || bar.StemplingsType == "B1");
                    registrationBarCargo = registrationBarToCheck != null ?
                        new DagligStemplingBarCargo("B3", workSchemaZoneCargo.FravaerSoneStart,
                            registrationBarToCheck.Start,
                            avviksCargoForEmployee.AvvikNr.ToString(), true,
                            SupportLib.PublicConstants.STEMPLING_BAR_STYLE, SupportLib.PublicConstants.OVERSIKT_FARGE_FRAVAER,
                            WinTid.WinTid_Generell_Fravaerende, "B3") :
                        new DagligStemplingBarCargo(
                            "B3", workSchemaZoneCargo.FravaerSoneStart, workSchemaZoneCargo.FravaerSoneSlutt,
                            avviksCargoForEmployee.AvvikNr.ToString(), true,
                            SupportLib.PublicConstants.STEMPLING_BAR_STYLE, SupportLib.PublicConstants.OVERSIKT_FARGE_FRAVAER,
                            WinTid.WinTid_Generell_Fravaerende, "B3");

                    SetBarShiftData(registrationBarCargo, shift, dailyOverviewCargo, departmentsMap);

                    dailyOverviewCargo.StemplingBarListe.Add(registrationBarCargo);

                    dailyOverviewCargo.Status = "FRAVAER";
                    freeDay = false;
                    hasAbsence = true;
                }

                // A past day with no absence and no free day shows its window as a B2 bar.
                // ListDailyOverviews passes extraShiftToUse as freeDay, and that value is false at
                // the call.
                if (dailyOverviewCargo.Dato.Date < currentDate && !hasAbsence && !freeDay)
                {
                    registrationBarCargo = new DagligStemplingBarCargo(
                        "B2", shiftStartTime, shiftEndTime, 0.ToString(), true, SupportLib.PublicConstants.STEMPLING_BAR_STYLE,
                        SupportLib.PublicConstants.OVERSIKT_FARGE_UT, WinTid.Wintid_Resepsjon_AnsattIkkeAnkomet, "B2");

                    dailyOverviewCargo.Status = "UT";

                    // AnsattDato is matched on exact Dato. With a SisteFravaerKode above zero, the
                    // B2 bar is replaced by a B3 bar from the schema bar's start to the window
                    // end, so Skjema must be set.
                    var ansattDato = allAnsattDatoes.FirstOrDefault(x => x.Value.AnsattNr == dailyOverviewCargo.AnsattNr
                                                                        && x.Value.Dato == dailyOverviewCargo.Dato).Value;

                    if (ansattDato?.SisteFravaerKode > 0)
                    {
                        registrationBarCargo = new DagligStemplingBarCargo(
                            "B3", dailyOverviewCargo.Skjema.Start, shiftEndTime, ansattDato.SisteFravaerKode.ToString(),
                            true, SupportLib.PublicConstants.STEMPLING_BAR_STYLE, SupportLib.PublicConstants.OVERSIKT_FARGE_FRAVAER,
                            WinTid.WinTid_Generell_Fravaerende, "B3");
                        dailyOverviewCargo.Status = "FRAVAER";
                    }

                    SetBarShiftData(registrationBarCargo, shift, dailyOverviewCargo, departmentsMap);

                    dailyOverviewCargo.StemplingBarListe.Add(registrationBarCargo);
                }
            }

        }
        /// <summary>
        /// Ties a bar to a published shift when their times match exactly, the bar covers the
        /// shift, or the shift covers the bar; it then copies approval, shift id and a tooltip. The
        /// final BarType follows setBarTypeToReg. True, the default used for status bars, leaves
        /// RegistrationBar. False, used for schema bars, keeps PrimaryShift or AdditionalShift from
        /// the shift type. With no shift, only the flag acts.
        /// </summary>
        private void SetBarShiftData(DagligStemplingBarCargo registrationBar, PublishedShiftCargo shift, DagligAnsattOversiktCargo dailyOverviewCargo,
            Dictionary<int, string> departmentsMap, bool setBarTypeToReg = true)
        {
            if(shift != null)
            {
                // Example: for a shift 08:00-16:00, a bar 07:00-17:00 passes the second test, a
                // bar 09:00-12:00 passes the third, and a bar 07:00-12:00 passes none and gets no
                // shift data.
                bool perfectMatch = registrationBar.Start == shift.FromTime && registrationBar.Slutt == shift.ToTime;
                bool shiftStartEndsToday = registrationBar.Start <= shift.FromTime && registrationBar.Slutt >= shift.ToTime;
                bool shiftEndsToday = registrationBar.Start >= shift.FromTime && registrationBar.Slutt <= shift.ToTime;

                if (perfectMatch || shiftStartEndsToday || shiftEndsToday)
                {
                    registrationBar.Assigned = shift.IsApproved;
                    registrationBar.ShiftId = shift.ShiftId.ToString();
                    // departmentsMap must contain the shift's department, since the dictionary
                    // indexer throws otherwise.
                    registrationBar.Tooltip = _shiftService.GetAdditionalShiftsDescription(shift,
                        dailyOverviewCargo.AnsattNr, dailyOverviewCargo.FirstName, dailyOverviewCargo.LastName,
                        dailyOverviewCargo.PositionsDepartmentId, departmentsMap[shift.DepartmentId]);
                }

                // Set from the shift type even when the times did not match.
                registrationBar.BarType = shift.Type == ShiftTypeEnum.PrimaryShift
                    ? OverviewBarTypeEnum.PrimaryShift
                    : OverviewBarTypeEnum.AdditionalShift;
            }

            if (setBarTypeToReg)
            {
                registrationBar.BarType = OverviewBarTypeEnum.RegistrationBar;
            }
        }

        /// <summary>
        /// Turns the window's registrations, in list order, into bars. Each registration gives one
        /// bar whose style, colour, code, tag and end depend on its type, and a B4 first adds a
        /// locked GHOSTBAR copy before its own bar. B1, B4 and B5 look ahead for the next closing
        /// type. Without one, they end at the schema end, at the current time, or as a one-minute
        /// stub, depending on todaysDate and dayHasSchema. Each handled type overwrites Status, so
        /// it ends as set by the last registration.
        /// </summary>
        internal List<DagligStemplingBarCargo> GetRegistrationsBarList(RegistreringsListe registrationsList, DagligAnsattOversiktCargo overviewCargo, bool todaysDate, int defaultJob, bool dayHasSchema)
        {
            Log.TraceEntry(new object[] { registrationsList, overviewCargo, todaysDate, defaultJob, dayHasSchema });
            // Holds every bar returned, not only GHOSTBAR ones; FE and FA registrations recolour
            // earlier entries in it.
            List<DagligStemplingBarCargo> ghostBars = new List<DagligStemplingBarCargo>();
            // Null or empty input returns an empty list and leaves Status as the caller set it.
            if (registrationsList == null || registrationsList.Count == 0) { 
                Log.TraceExit(ghostBars);
                return ghostBars;
            }

            for (int i = 0; i < registrationsList.Count; i++)
            {
                var registration = registrationsList[i];
                // Fields every bar starts with. A type the switch does not handle is added with
                // only these set and leaves Status unchanged.
                DagligStemplingBarCargo registrationBarCargo = new DagligStemplingBarCargo
                {
                    Sekvensnummer = registration.Sekvensnummer,
                    Start = registration.RegistrationDateAndTime,
                    OriginalRegistrationType = registration.RegistrationType,
                    Laas = false,
                    BarType = OverviewBarTypeEnum.RegistrationBar
                };
                switch (registration.RegistrationType)
                {
                    case "B1":
                        registrationBarCargo.Style = SupportLib.PublicConstants.STEMPLING_BAR_STYLE;
                        // A defaultJob of 3 or more selects OVERSIKT_FARGE_INN_PRODUKJSONANSATT; a
                        // later FE or FA turns earlier bars back to OVERSIKT_FARGE_INN.
                        registrationBarCargo.BarFarge = (defaultJob >= 3) ? SupportLib.PublicConstants.OVERSIKT_FARGE_INN_PRODUKJSONANSATT : SupportLib.PublicConstants.OVERSIKT_FARGE_INN;
                        registrationBarCargo.StempletKode = registration.StempKode.ToString();
                        registrationBarCargo.Tag = WinTid.WinTid_Generell_Inn;
                        registrationBarCargo.StemplingsType = "B1";
                        overviewCargo.Status = "INN";
                        bool foundEnd = false;
                        // The first later B5 or B2 closes the bar; registrations of other types in
                        // between are passed over.
                        for (int o = i + 1; o < registrationsList.Count && !foundEnd; o++)
                        {
                            RegistreringCargo nextRegistration = registrationsList[o];
                            if (nextRegistration.RegistrationType == "B5" || nextRegistration.RegistrationType == "B2")
                            {
                                registrationBarCargo.Slutt = nextRegistration.RegistrationDateAndTime;
                                foundEnd = true;
                            }
                        }
                        // When no closing registration exists on another day, the schema end is
                        // used if the in came before the schema end plus five hours and that end
                        // is still ahead. Otherwise, with a schema and DagligResultat.Beregnet not
                        // 1, the bar gets a one-minute stub; failing that, the end stays unset.
                        if (foundEnd)
                            break;
                        else if (todaysDate)
                        {
                            // Today, an open bar runs to the schema end while that end is still
                            // ahead and the in came before it; otherwise it runs to the current
                            // time.
                            if (dayHasSchema)
                            {
                                if (registration.RegistrationDateAndTime < overviewCargo.Skjema.Slutt && overviewCargo.Skjema.Slutt > TimeProvider.CurrentTime.Now())
                                    registrationBarCargo.Slutt = overviewCargo.Skjema.Slutt;
                                else
                                    registrationBarCargo.Slutt = TimeProvider.CurrentTime.Now();
                            }
                            else
                                registrationBarCargo.Slutt = TimeProvider.CurrentTime.Now();
                        }
                        else if (dayHasSchema && registration.RegistrationDateAndTime < overviewCargo.Skjema.Slutt.AddHours(5)
                                 && overviewCargo.Skjema.Slutt > TimeProvider.CurrentTime.Now())
                            registrationBarCargo.Slutt = overviewCargo.Skjema.Slutt;
                        else if (dayHasSchema && overviewCargo.DagligResultat.Beregnet != 1)
                            registrationBarCargo.Slutt = registrationBarCargo.Start.AddMinutes(1);
                        break;
                    case "B4":
                        foundEnd = false;
                        // Looks back from this registration for a B2 or B5, whose time becomes the
                        // ghost bar's start.
                        for (int o = i; o > 0 && !foundEnd && registrationsList.Count >= o; o--)
                        {
                            RegistreringCargo prevRegistration = registrationsList[o];
                            if (prevRegistration.RegistrationType == "B2" || prevRegistration.RegistrationType == "B5")
                            {
                                registrationBarCargo.Start = prevRegistration.RegistrationDateAndTime;
                                foundEnd = true;
                            }
                        }

                        DateTime startTime = registration.RegistrationDateAndTime;

                        // With no such out, and a schema that started at or before the B4, the
                        // ghost bar starts at the schema start. Otherwise it keeps the B4 time and
                        // so has no length.
                        if (!foundEnd & dayHasSchema && overviewCargo.Skjema.Start <= startTime)
                        {
                            registrationBarCargo.Start = overviewCargo.Skjema.Start;
                        }

                        // The ghost bar is locked, carries Sekvensnummer Int32.MinValue instead of
                        // a registration's number, and runs up to the B4 time in the absence
                        // colour.
                        registrationBarCargo.Sekvensnummer = Int32.MinValue;
                        registrationBarCargo.Laas = true;
                        registrationBarCargo.Style = SupportLib.PublicConstants.STEMPLING_BAR_STYLE;
                        registrationBarCargo.StemplingsType = "GHOSTBAR";
                        registrationBarCargo.Slutt = startTime;
                        registrationBarCargo.StempletKode = registration.RegistrationAbsenceCode.ToString();
                        registrationBarCargo.Tag = WinTid.WinTid_Generell_Fravaerende;
                        registrationBarCargo.BarFarge = SupportLib.PublicConstants.OVERSIKT_FARGE_FRAVAER;
                        // A deep copy is stored before registrationBarCargo is replaced by the B4
                        // bar itself.
                        var ghostBarCopy = registrationBarCargo.DeepCopy();
                        ghostBars.Add(ghostBarCopy);

                        // The B4 bar starts at the registration, carries the absence code and uses
                        // the in colour.
                        registrationBarCargo = new DagligStemplingBarCargo
                        {
                            Sekvensnummer = registration.Sekvensnummer,
                            Laas = false,
                            Style = SupportLib.PublicConstants.STEMPLING_BAR_STYLE,
                            Start = registration.RegistrationDateAndTime,
                            StemplingsType = "B4",
                            StempletKode = registration.RegistrationAbsenceCode.ToString(),
                            Tag = WinTid.WinTid_Generell_Inn,
                            BarFarge = (defaultJob >= 3) ? SupportLib.PublicConstants.OVERSIKT_FARGE_INN_PRODUKJSONANSATT : SupportLib.PublicConstants.OVERSIKT_FARGE_INN
                        };

                        foundEnd = false;
                        // The first later B5 or B2 closes it, as for B1.
                        for (int k = i + 1; k < registrationsList.Count && !foundEnd; k++)
                        {
                            RegistreringCargo nextRegistration = registrationsList[k];
                            if (nextRegistration.RegistrationType == "B5" ||
                                nextRegistration.RegistrationType == "B2")
                            {
                                registrationBarCargo.Slutt = nextRegistration.RegistrationDateAndTime;
                                foundEnd = true;
                            }
                        }

                        // With no closing registration: today, it ends as for B1. On another day
                        // with a schema, it ends at the schema end if that end is still ahead and
                        // the B4 came before it plus five hours; otherwise it gets a one-minute
                        // stub when Beregnet is not 1. On another day without a schema, the end
                        // stays unset.
                        if (!foundEnd)
                        {
                            if (todaysDate)
                            {
                                if (dayHasSchema)
                                {
                                    if (registration.RegistrationDateAndTime < overviewCargo.Skjema.Slutt && overviewCargo.Skjema.Slutt > TimeProvider.CurrentTime.Now())
                                        registrationBarCargo.Slutt = overviewCargo.Skjema.Slutt;
                                    else
                                        registrationBarCargo.Slutt = TimeProvider.CurrentTime.Now();
                                }
                                else
                                    registrationBarCargo.Slutt = TimeProvider.CurrentTime.Now();
                            }
                            else if (dayHasSchema)
                            {
                                if (registration.RegistrationDateAndTime < overviewCargo.Skjema.Slutt.AddHours(5)
                                    && overviewCargo.Skjema.Slutt > TimeProvider.CurrentTime.Now())
                                    registrationBarCargo.Slutt = overviewCargo.Skjema.Slutt;
                                else if (overviewCargo.DagligResultat.Beregnet != 1)
                                {
                                    registrationBarCargo.Slutt = registrationBarCargo.Start.AddMinutes(1);
                                }
                            }
                        }


                        overviewCargo.Status = "INN";
                        break;
                    case "B2":
                        registrationBarCargo.Start = registration.RegistrationDateAndTime;
                        // An out inserted for a forgotten out, not edited since (no version), is
                        // shown as a forgotten out: a one-minute marker with its own style, and no
                        // out colour or code.
                        if (registration.Flagg == (int)RegistreringsFlaggEnum.InnlagtUtPgaGlemtUtRegistrering && registration.StempVersjon <= 0)
                        {
                            registrationBarCargo.Laas = false;
                            registrationBarCargo.StemplingsType = "GLEMTUT";
                            registrationBarCargo.Tag = WinTid.WinTid_Generell_Glemtut;
                            registrationBarCargo.Slutt = registration.RegistrationDateAndTime.AddMinutes(1);
                            registrationBarCargo.Style = SupportLib.PublicConstants.GLEMT_UT_STYLE;
                            overviewCargo.Status = "UT";
                            break;
                        }

                        // A normal out is a zero-length bar at its own time in UT_STYLE.
                        registrationBarCargo.BarFarge = SupportLib.PublicConstants.OVERSIKT_FARGE_UT;
                        registrationBarCargo.StempletKode = registration.StempKode.ToString();
                        registrationBarCargo.Tag = WinTid.WinTid_Generell_Ut;
                        registrationBarCargo.StemplingsType = "B2";
                        registrationBarCargo.Start = registration.RegistrationDateAndTime;
                        registrationBarCargo.Slutt = registration.RegistrationDateAndTime;
                        registrationBarCargo.Style = SupportLib.PublicConstants.UT_STYLE;
                        overviewCargo.Status = "UT";
                        break;
                    case "B3":
                        registrationBarCargo.Style = SupportLib.PublicConstants.STEMPLING_BAR_STYLE;
                        // A B3 registration spans the whole schema bar, so Skjema must be set; the
                        // bar is locked, and Status becomes FRAVAERHELDAG.
                        registrationBarCargo.Start = overviewCargo.Skjema.Start;
                        registrationBarCargo.Slutt = overviewCargo.Skjema.Slutt;
                        registrationBarCargo.BarFarge = SupportLib.PublicConstants.OVERSIKT_FARGE_FRAVAER;
                        registrationBarCargo.StempletKode = registration.RegistrationAbsenceCode.ToString();
                        registrationBarCargo.Tag = WinTid.WinTid_Generell_Fravaerende;
                        registrationBarCargo.StemplingsType = "B3";
                        overviewCargo.Status = "FRAVAERHELDAG";
                        registrationBarCargo.Laas = true;
                        break;
                    case "B5":
                        registrationBarCargo.Style = SupportLib.PublicConstants.STEMPLING_BAR_STYLE;
                        registrationBarCargo.Start = registration.RegistrationDateAndTime;
                        registrationBarCargo.BarFarge = SupportLib.PublicConstants.OVERSIKT_FARGE_FRAVAER;
                        registrationBarCargo.StempletKode = registration.RegistrationAbsenceCode.ToString();
                        registrationBarCargo.Tag = WinTid.WinTid_Generell_Fravaerende;
                        registrationBarCargo.StemplingsType = "B5";
                        overviewCargo.Status = "FRAVAER";

                        foundEnd = false;
                        // The first later B4 or B1 closes the absence bar.
                        for (int k = i + 1; k < registrationsList.Count && !foundEnd; k++)
                        {
                            RegistreringCargo nextRegistration = registrationsList[k];
                            if (nextRegistration.RegistrationType == "B4" ||
                                nextRegistration.RegistrationType == "B1")
                            {
                                registrationBarCargo.Slutt = nextRegistration.RegistrationDateAndTime;
                                foundEnd = true;
                            }
                        }

                        // When nothing closes the bar: an out after the schema end is zero-length,
                        // and one before the schema end runs to it. One exactly at the schema end
                        // runs there on another day, and today it runs to the current time. Other
                        // cases leave the end unset.
                        if (foundEnd)
                            break;

                        if (dayHasSchema && registration.RegistrationDateAndTime > overviewCargo.Skjema.Slutt)
                            registrationBarCargo.Slutt = registration.RegistrationDateAndTime;
                        else if (dayHasSchema && registration.RegistrationDateAndTime < overviewCargo.Skjema.Slutt)
                            registrationBarCargo.Slutt = overviewCargo.Skjema.Slutt;
                        else if (!todaysDate && dayHasSchema)
                            registrationBarCargo.Slutt = overviewCargo.Skjema.Slutt;
                        else if (todaysDate)
                            registrationBarCargo.Slutt = TimeProvider.CurrentTime.Now();
                        registrationBarCargo.Laas = true;
                        break;
                    case "FE":
                        // The marker types from here on each get a one-minute bar at their own
                        // time.
                        registrationBarCargo.Slutt = registration.RegistrationDateAndTime.AddMinutes(1);
                        registrationBarCargo.BarFarge = SupportLib.PublicConstants.OVERSIKT_FARGE_INN;
                        registrationBarCargo.StempletKode = registration.RegistrationJobId.ToString();
                        registrationBarCargo.Tag = WinTid.MinTid_Registrering_btnByttJobb;
                        registrationBarCargo.StemplingsType = "FE";
                        registrationBarCargo.Style = SupportLib.PublicConstants.STEMPLING_BYTTJOBB_STYLE;
                        overviewCargo.Status = "INN";

                        // An FE recolours every bar already in the list from the production colour
                        // to OVERSIKT_FARGE_INN; bars added after it keep their own colour.
                        foreach (var ghostBar in ghostBars)
                        {
                            if (ghostBar.BarFarge == SupportLib.PublicConstants.OVERSIKT_FARGE_INN_PRODUKJSONANSATT)
                            {
                                ghostBar.BarFarge = SupportLib.PublicConstants.OVERSIKT_FARGE_INN;
                            }
                        }
                        break;
                    case "CA":
                        registrationBarCargo.Slutt = registration.RegistrationDateAndTime.AddMinutes(1);
                        registrationBarCargo.BarFarge = SupportLib.PublicConstants.OVERSIKT_FARGE_INN;
                        // CA and CB show StempDelNr as the code.
                        registrationBarCargo.StempletKode = registration.StempDelNr;
                        registrationBarCargo.Tag = WinTid.WinTid_Generell_Tillegg;
                        registrationBarCargo.StemplingsType = "CA";
                        registrationBarCargo.Style = SupportLib.PublicConstants.TILLEGG_STYLE;
                        overviewCargo.Status = "INN";
                        break;
                    case "CB":
                        registrationBarCargo.Slutt = registration.RegistrationDateAndTime.AddMinutes(1);
                        registrationBarCargo.BarFarge = SupportLib.PublicConstants.OVERSIKT_FARGE_INN;
                        registrationBarCargo.StempletKode = registration.StempDelNr;
                        registrationBarCargo.Tag = WinTid.WinTid_Generell_Tillegg;
                        registrationBarCargo.StemplingsType = "CB";
                        registrationBarCargo.Style = SupportLib.PublicConstants.TILLEGG_STYLE;
                        overviewCargo.Status = "INN";
                        break;
                    case "FG":
                        registrationBarCargo.Slutt = registration.RegistrationDateAndTime.AddMinutes(1);
                        registrationBarCargo.BarFarge = SupportLib.PublicConstants.OVERSIKT_FARGE_INN;
                        registrationBarCargo.StempletKode = registration.RegistrationJobId.ToString();
                        registrationBarCargo.Tag = WinTid.Avsluttet;
                        registrationBarCargo.StemplingsType = "FG";
                        registrationBarCargo.Style = SupportLib.PublicConstants.STEMPLING_BYTTJOBB_STYLE;
                        overviewCargo.Status = "INN";
                        break;
                    case "FH":
                        registrationBarCargo.Slutt = registration.RegistrationDateAndTime.AddMinutes(1);
                        registrationBarCargo.BarFarge = SupportLib.PublicConstants.OVERSIKT_FARGE_INN;
                        registrationBarCargo.StempletKode = registration.RegistrationJobId.ToString();
                        registrationBarCargo.Tag = WinTid.MinTid_Registrering_btnByttJobb;
                        registrationBarCargo.StemplingsType = "FH";
                        registrationBarCargo.Style = SupportLib.PublicConstants.STEMPLING_BYTTJOBB_STYLE;
                        overviewCargo.Status = "INN";
                        break;
                    // FB shows no code and uses UT_STYLE while keeping the in colour.
                    case "FB":
                        registrationBarCargo.Slutt = registration.RegistrationDateAndTime.AddMinutes(1);
                        registrationBarCargo.BarFarge = SupportLib.PublicConstants.OVERSIKT_FARGE_INN;
                        registrationBarCargo.Tag = WinTid.Avsluttet;
                        registrationBarCargo.StemplingsType = "FB";
                        registrationBarCargo.Style = SupportLib.PublicConstants.UT_STYLE;
                        overviewCargo.Status = "INN";
                        break;
                    case "FD":
                        registrationBarCargo.Slutt = registration.RegistrationDateAndTime.AddMinutes(1);
                        registrationBarCargo.BarFarge = SupportLib.PublicConstants.OVERSIKT_FARGE_INN;
                        registrationBarCargo.StempletKode = registration.RegistrationJobId.ToString();
                        registrationBarCargo.Tag = WinTid.WinTid_Generell_Avbryt;
                        registrationBarCargo.StemplingsType = "FD";
                        registrationBarCargo.Style = SupportLib.PublicConstants.STEMPLING_BYTTJOBB_STYLE;
                        overviewCargo.Status = "INN";
                        break;
                    case "FC":
                        registrationBarCargo.Slutt = registration.RegistrationDateAndTime.AddMinutes(1);
                        registrationBarCargo.BarFarge = SupportLib.PublicConstants.OVERSIKT_FARGE_INN;
                        registrationBarCargo.StempletKode = registration.RegistrationJobId.ToString();
                        registrationBarCargo.Tag = WinTid.MinTid_Registrering_btnByttJobb;
                        registrationBarCargo.StemplingsType = "FC";
                        registrationBarCargo.Style = SupportLib.PublicConstants.STEMPLING_BYTTJOBB_STYLE;
                        overviewCargo.Status = "INN";
                        break;
                    case "FA":
                        registrationBarCargo.Slutt = registration.RegistrationDateAndTime.AddMinutes(1);
                        registrationBarCargo.BarFarge = SupportLib.PublicConstants.OVERSIKT_FARGE_INN;
                        registrationBarCargo.StempletKode = registration.RegistrationJobId.ToString();
                        registrationBarCargo.Tag = WinTid.MinTid_Registrering_btnByttJobb;
                        registrationBarCargo.StemplingsType = "FA";
                        registrationBarCargo.Style = SupportLib.PublicConstants.STEMPLING_BYTTJOBB_STYLE;
                        overviewCargo.Status = "INN";

                        // Same recolouring of earlier bars as for FE.
                        foreach (var ghostBar in ghostBars)
                        {
                            if (ghostBar.BarFarge == SupportLib.PublicConstants.OVERSIKT_FARGE_INN_PRODUKJSONANSATT)
                            {
                                ghostBar.BarFarge = SupportLib.PublicConstants.OVERSIKT_FARGE_INN;
                            }
                        }
                        break;
                    case "KS":
                        registrationBarCargo.Slutt = registration.RegistrationDateAndTime.AddMinutes(1);
                        registrationBarCargo.BarFarge = SupportLib.PublicConstants.OVERSIKT_FARGE_INN;
                        // KS shows the cost centre id as the code.
                        registrationBarCargo.StempletKode = registration.RegistrationCostCenterId.ToString();
                        registrationBarCargo.Tag = WinTid.MinTid_RedigerDag_lblKostnadssted;
                        registrationBarCargo.StemplingsType = "KS";
                        registrationBarCargo.Style = SupportLib.PublicConstants.BYTT_KS_STYLE;
                        overviewCargo.Status = "INN";
                        break;
                    case "B6":
                        registrationBarCargo.Slutt = registration.RegistrationDateAndTime.AddMinutes(1);
                        registrationBarCargo.BarFarge = SupportLib.PublicConstants.OVERSIKT_FARGE_INN;
                        // B6 shows the overtime code.
                        registrationBarCargo.StempletKode = registration.RegistrationOvertimeCode.ToString();
                        registrationBarCargo.Tag = WinTid.WinTid_Generell_Overtid;
                        registrationBarCargo.StemplingsType = "B6";
                        registrationBarCargo.Style = SupportLib.PublicConstants.OVERTID_STYLE;
                        overviewCargo.Status = "INN";
                        break;
                }

                // Added for every registration, including types the switch does not handle.
                ghostBars.Add(registrationBarCargo);
            }

            Log.TraceExit(ghostBars);
            return ghostBars;
        }

        /// <summary>
        /// Collects positions that hold the approved request on an approved shift relevant to the
        /// view and that are not yet in listOfPositionsAlreadyInList. A shift is relevant when it
        /// substitutes for a listed position or lies in a selected department. With no department
        /// selection every department counts, but additional shifts are skipped. Example: with
        /// selected [5], an approved shift in department 5 approved for unlisted position 40 gives
        /// [40].
        /// </summary>
        internal List<long> GetStaffingRelatedPositions(List<int> selectedDepartments, List<PublishedShiftCargo> publishedShiftsOnDate,
            List<long> listOfPositionsAlreadyInList)
        {
            List<long> toReturn = new List<long>();

            bool noSelectedDepartments = selectedDepartments == null;

            foreach (PublishedShiftCargo shift in publishedShiftsOnDate.Where(x => x.IsApproved))
            {
                if (noSelectedDepartments && shift.Type == ShiftTypeEnum.AdditionalShift)
                    continue;

                // First throws when an approved shift has no approved request, so every approved
                // shift reaching here must carry one.
                ShiftRequestCargo approvedRequest = shift.Requests.First(x => x.IsApproved);
                bool shiftIsSubstitutionForPositionInSelectedDepartment = shift.SubstitutionFor.HasValue && listOfPositionsAlreadyInList.Contains(shift.SubstitutionFor.Value);

                bool activeShiftIsInSelectedDepartment = (noSelectedDepartments || selectedDepartments.Contains(shift.DepartmentId));
                bool positionIsNotAlreadyInTheReturnList = toReturn.Contains(approvedRequest.PositionId) == false;
                bool positionIsNotAlreadyInListOfPositionsAlreadyAdded =
                    listOfPositionsAlreadyInList.Contains(approvedRequest.PositionId) == false;



                if ((shiftIsSubstitutionForPositionInSelectedDepartment || activeShiftIsInSelectedDepartment) &&
                    positionIsNotAlreadyInTheReturnList && positionIsNotAlreadyInListOfPositionsAlreadyAdded)
                {
                    toReturn.Add(approvedRequest.PositionId);
                }
            }

            // UnknownPositionId is added at most once, when any shift, approved or not,
            // substitutes for it.
            if (!toReturn.Contains(UnknownPositionId))
            {
                if (publishedShiftsOnDate.Any(x => x.SubstitutionFor.GetValueOrDefault() == UnknownPositionId))
                {
                    toReturn.Add(UnknownPositionId);
                }
            }

            return toReturn;
        }

        /// <summary>
        /// Builds one overview per position in employeeList, up to
        /// DefaultMaxNrOfDailyOverviewsToDisplay, plus one row per unapproved extra shift when
        /// staffing applies. All lookups are loaded once for every position, covering the day
        /// before to the day after, so the boundary searches have data on both sides. Each
        /// position's overview then gets its daily result, a schema bar from its zone, registration
        /// bars and, when it has none, status bars. A position with no schema zone is kept only if
        /// it has bars.
        /// </summary>
        internal List<DagligAnsattOversiktCargo> ListDailyOverviews(Dictionary<long, EmployeeAssignmentCargo> employeeList,
            DateTime dateRequested, ITransactionHelper transaction, bool useOnlyMSchemas, List<BeregningSkjemaSonerCargo> workSchemaZonesCargoMap, 
            List<PublishedShiftCargo> publishedShifts, bool showStaffingRelatedInfo, List<int> selectedDepartments,
            bool isJobFocus = false, Dictionary<int, string> departmentsMap = null, List<KeyValuePair<int, string>> mgrAssignedDepartmentsMap = null)
        {
            Log.TraceEntry(new object[] { employeeList, dateRequested, transaction, useOnlyMSchemas, workSchemaZonesCargoMap, 
                publishedShifts, showStaffingRelatedInfo, selectedDepartments, mgrAssignedDepartmentsMap});

            FravaersPlanService fravaersPlanService = new FravaersPlanService();
            AvvikService avvikService = new AvvikService();

            DateTime prevDate = dateRequested.Date.AddDays(-1);
            DateTime nextDate = dateRequested.Date.AddDays(1);

            List<DagligAnsattOversiktCargo> returnList = new List<DagligAnsattOversiktCargo>();
            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);

            // Licence checked once; it gates shift loading, HasStaffing and the extra-shift rows.
            bool systemlicense_staffing = _sikkerhetService.HentLisens(t).Staffing;

            // The formatted date is used for the shift, absence and deviation queries;
            // dateRequested itself is used for results and registrations.
            DateTime dateRequestedFormatted = DataHelper.DateTime2dbDateTimeFormat(dateRequested);
            DateTime today = DataHelper.DateTime2dbDateTimeFormat(DateTime.Today);

            List<long> idsOfPositions = employeeList.Values.Select(x => x.PositionId)
                .ToList();
            // With no positions, an empty list is returned before any other query.
            if (idsOfPositions.Count == 0)
            {
                Log.TraceExit();
                return new List<DagligAnsattOversiktCargo>();
            }

            // Negative setup ids are left out of the lookup, so employeeListSetups holds entries
            // only for ids of zero and above.
            List<int> allSetupIdsOfEmployees = employeeList.Values.Select(x => x.SetupId).Where(x => x >= 0).Distinct().ToList();
            Dictionary<int, ApplikasjonOppsettCargo> employeeListSetups =
                _oppsettService.ListApplicationSetupsById(allSetupIdsOfEmployees, t);

            // departmentsMap and the zones are loaded only when the caller gave none.
            departmentsMap = departmentsMap ?? _enhetService.GetDepartmentIdNameMap(t);
            List<BeregningSkjemaSonerCargo> allSkjemaSoner = workSchemaZonesCargoMap ?? _bs.ListBeregningSkjemaSoner(t);
            List<BeregningsskjemaCargo> workSchemaMap = _bs.ListCalculationSchemas(t).Values.Select(x => x).ToList();

            List<AnsattAvvikKalenderCargo> deviationsMapFromPrevToNext =
                _ats.GetDeviationCalendarsInIntervalForPositionsInList(idsOfPositions, prevDate, nextDate, t);
            List<AnsattKalenderCargo> positionCalendarsFromPrevToNext =
                _ats.GetPositionCalendarsForPositionList(idsOfPositions, nextDate, t);

            // Create a distinct list of calendar nr's
            List<int> uniqueCalendarNrsUsed = new List<int>();
            if (positionCalendarsFromPrevToNext.Count > 0)
            {
                uniqueCalendarNrsUsed =
                    positionCalendarsFromPrevToNext.Select(x => x.KalenderNr).Distinct().ToList();
            }
            List<KalenderDataCargo> calendarDataMap = _kalenderService.GetCalendarDataForCalendarsInListOnDate(
                uniqueCalendarNrsUsed, dateRequested, t);

            Dictionary<long, ResultatDagListe> all_resultatMap = _res.GetDayResultsListsForPositions(idsOfPositions, dateRequested, t);

            AnsattDatoListe all_ansattDatoesFromPrevToNext = _rs
                .ListAnsattDato(idsOfPositions, prevDate,
                nextDate, t);

            // Registrations are keyed by position and span the day before to the day after, which
            // SetRegistrationBarListInCargo needs for its boundary searches.
            Dictionary<long, RegistreringsListe> all_registrationMap =
                    _rs.ListRegistrationsForPositionsInIntervalByStempDatoTidAndOrDate(idsOfPositions, prevDate, nextDate, t);

            FravaersPlanListe allAbsencePlans = new FravaersPlanListe();
            List<AnsattAvvikCargo> allAnsattAvviks = new List<AnsattAvvikCargo>();
            List<ResepsjonStatusCargo> allStatuses = new List<ResepsjonStatusCargo>();
            List<PublishedShiftCargo> allRelevantUnassignedShifts = new List<PublishedShiftCargo>();

            if (systemlicense_staffing)
            {
                // Without the staffing licence no shifts are used, even when the caller passed
                // some.
                allRelevantUnassignedShifts = publishedShifts ?? _shiftService.ListPublishedShiftsInIntervalContainingPositionsInList(dateRequestedFormatted, dateRequestedFormatted, null, t);
            }

            // Today uses live statuses. Other days use planned absences and deviations instead,
            // and AddStatusBarsIfNoRegistrationsAreFound reads whichever set was loaded.
            if (dateRequested.Date == today)
            {
                allStatuses = ListAnsattStatus(idsOfPositions, t);
            }
            else
            {
                allAbsencePlans = fravaersPlanService.ListPlannedAbsencesContainingDate(idsOfPositions,
                    dateRequestedFormatted, t, true);
                allAnsattAvviks = avvikService.ListAvviksForPositions(idsOfPositions, dateRequestedFormatted, t);
            }

            bool allowAccessToMaintenanceOnUnknowns =
                _grunndataService.IsPositionHistoryEnabled(t);

            foreach (var cargo in employeeList.Values)
            {
                // Stops adding positions once the cap is reached; extra-shift rows are still
                // appended after the loop.
                if (returnList.Count >= PublicConstants.DefaultMaxNrOfDailyOverviewsToDisplay)
                {
                    ((ILog)Log).Info(string.Format("Arrived at {0} overviews created,", PublicConstants.DefaultMaxNrOfDailyOverviewsToDisplay) +
                        "no more allowed - breaking creation loop");
                    break;
                }

                try
                {
                    // Starts true and turns false once a schema bar is set; at the end it decides
                    // whether a row without bars is dropped.
                    var extraShiftToUse = true;
                    // relevantShift is a primary shift substituting for this position;
                    // substitutedShift is a primary shift this position is approved to work.
                    var relevantShift = allRelevantUnassignedShifts.FirstOrDefault(shift => shift.SubstitutionFor == cargo.PositionId && shift.Type == ShiftTypeEnum.PrimaryShift);
                    PublishedShiftCargo substitutedShift = allRelevantUnassignedShifts.FirstOrDefault(shift => shift.IsApprovedFor(cargo.PositionId) && shift.Type == ShiftTypeEnum.PrimaryShift);

                    ResultatDagListe tempResultateList = all_resultatMap.FirstOrDefault(x =>
                        x.Key == cargo.PositionId).Value ?? new ResultatDagListe();

                    // Exact Dato match, as in GetCalculationSchemaOnDayFromMap; a new cargo with
                    // AnsattNr -1 is used when none exists.
                    var ansattDatoMap = all_ansattDatoesFromPrevToNext.Values.FirstOrDefault(x =>
                            x.AnsattNr == cargo.PositionId && x.Dato == dateRequested) ??
                        new AnsattDatoCargo
                        {
                            AnsattNr = -1
                        };

                    RegistreringsListe registrationsMapFromPrevToNext = all_registrationMap.FirstOrDefault(x => x.Key == cargo.PositionId).Value ?? new RegistreringsListe();
                    // The requested-day registrations for the daily result are read with the flags
                    // true, false, unlike the boundary searches.
                    var registrationsForDateRequested = _rs.GetRegistrationsForPositionInDateIntervalFromMapByParameters(cargo.PositionId,
                        dateRequested, dateRequested, registrationsMapFromPrevToNext, true, false);

                    var ansattAvvikForStart = deviationsMapFromPrevToNext.FirstOrDefault(x =>
                            x.AnsattNr == cargo.PositionId && x.Dato == dateRequested) ??
                        new AnsattAvvikKalenderCargo { IsNew = true };
                    var kalenderDataForStart = new KalenderDataCargo
                    {
                        IsNew = true
                    };

                    // Same calendar choice as in GetCalculationSchemaOnDayFromMap, made for
                    // dateRequested.
                    int positionsCalendarNrOnDay = positionCalendarsFromPrevToNext
                        .FirstOrDefault(x =>
                            x.AnsattNr == cargo.PositionId &&
                            x.KalenderFraDato <= dateRequested)?.KalenderNr ?? -1;

                    if (positionsCalendarNrOnDay >= 0 && calendarDataMap.Any(x => x.KalenderNr == positionsCalendarNrOnDay))
                    {
                        kalenderDataForStart =
                            calendarDataMap.First(x => x.KalenderNr == positionsCalendarNrOnDay);
                    }

                    // Create the overview cargo
                    var dailyOverviewCargo = new DagligAnsattOversiktCargo
                    {
                        DagligResultat = _res.HentDagligResultat(cargo.PositionId, dateRequested, t,
                            useOnlyMSchemas, ansattDatoMap, registrationsForDateRequested,
                            ansattAvvikForStart, kalenderDataForStart, workSchemaMap, tempResultateList),
                        Dato = dateRequested.Date,
                        AnsattNr = cargo.PositionId,
                        EmployeeId = cargo.EmployeeId,
                        ExternalEmployeeId = cargo.ExternalEmployeeId,
                        Navn = DataHelper.GetEmployeeDisplayName(cargo.FirstName, cargo.LastName, cargo.ExternalEmployeeId, allowAccessToMaintenanceOnUnknowns, cargo.PositionId),
                        Avdeling = cargo.Department,
                        FastJobb = cargo.DefaultJob,
                        PublishedShift = relevantShift,
                        SubstitutedShift = substitutedShift,
                        Pfield1 = cargo.Pfield1,
                        Pfield2 = cargo.Pfield2,
                        Pfield3 = cargo.Pfield3,
                        Pfield4 = cargo.Pfield4,
                        Pfield5 = cargo.Pfield5,
                        AssignedToUser = cargo.AssignedToUser,
                        AnsattType = cargo.EmployeeType,
                        FirstName = cargo.FirstName,
                        LastName = cargo.LastName,
                        PositionsDepartmentId = cargo.Department,
                        HasStaffing = (cargo.PositionId == UnknownPositionId) ||
                            (systemlicense_staffing && cargo.SetupId != Int32.MinValue && employeeListSetups[cargo.SetupId].IsStaffingEmployee)
                        // Always set extra shifts on the unknown position
                        // Only get daily staffing info if setup of position has staffing on
                    };

                    // The schema number comes from the result's M-schema. It is overridden by the
                    // approved request's Mskjema when the position works a substituted shift,
                    // which also makes the schema bar a PrimaryShift bar. Int32.MinValue remains
                    // when neither exists.
                    var barType = OverviewBarTypeEnum.Standard;
                    int schemaNr = Int32.MinValue;
                    if (dailyOverviewCargo.DagligResultat.BeregningSkjemaInfo.MSkjemaCargo != null)
                    {
                        schemaNr = dailyOverviewCargo.DagligResultat.BeregningSkjemaInfo.MSkjemaCargo.SkjemaNr;
                    }
                    if (dailyOverviewCargo.HasSubstitutedShift)
                    {
                        schemaNr = substitutedShift.Requests.FirstOrDefault(x => x.IsApproved).Mskjema;
                        barType = OverviewBarTypeEnum.PrimaryShift;
                    }

                    // Local var to hold schema data for the daily overview cargo's from/to schedule
                    BeregningSkjemaSonerCargo workSchemaZone = allSkjemaSoner.FirstOrDefault(bssc => bssc.SkjemaNr == schemaNr);

                    // A zone whose absence start and end both equal DATETIME_MINVALUE_FOR_WINTID
                    // has no times and is treated as missing.
                    if (workSchemaZone != null && workSchemaZone.FravaerSoneStart == workSchemaZone.FravaerSoneSlutt && workSchemaZone.FravaerSoneStart == PublicConstants.DATETIME_MINVALUE_FOR_WINTID())
                    {
                        workSchemaZone = null;
                    }

                    // With the licence, a substituted shift's OriginalMskjema is tried when no
                    // usable zone was found.
                    if (workSchemaZone == null && systemlicense_staffing && substitutedShift != null)
                    {
                        workSchemaZone = allSkjemaSoner.FirstOrDefault(bssc => bssc.SkjemaNr == substitutedShift.OriginalMskjema);
                        barType = OverviewBarTypeEnum.PrimaryShift;
                    }

                    // Create schedule bar cargo based upon the start of the schedule zone
                    if (workSchemaZone != null)
                    {
                        // Only Hour and Minute are kept and placed on dateRequested, and a zone
                        // ending before it starts is moved to end the next day. Example:
                        // 22:00-06:00 becomes 22:00 on the requested day to 06:00 the next. The
                        // zone object is changed in place, but repeating this for another position
                        // on the same date gives the same times.
                        workSchemaZone.FravaerSoneStart = dateRequested.AddHours(workSchemaZone.FravaerSoneStart.Hour).AddMinutes(workSchemaZone.FravaerSoneStart.Minute);
                        workSchemaZone.FravaerSoneSlutt = dateRequested.AddHours(workSchemaZone.FravaerSoneSlutt.Hour).AddMinutes(workSchemaZone.FravaerSoneSlutt.Minute);
                        if (workSchemaZone.FravaerSoneSlutt < workSchemaZone.FravaerSoneStart)
                        {
                            workSchemaZone.FravaerSoneSlutt = workSchemaZone.FravaerSoneSlutt.AddDays(1);
                        }

                        // The schema bar carries the zone's times and schema number, and setting
                        // it as Skjema marks the overview as having a schema.
                        DagligStemplingBarCargo extraShiftBarCargo = new DagligStemplingBarCargo(
                            "SKJEMA", workSchemaZone.FravaerSoneStart, workSchemaZone.FravaerSoneSlutt,
                            workSchemaZone.SkjemaNr.ToString(), true,
                            SupportLib.PublicConstants.SKJEMA_BAR_STYLE, SupportLib.PublicConstants.OVERSIKT_FARGE_SKJEMA,
                            WinTid.WinTid_Generell_Beregningsskjema, "SKJEMA", workSchemaZone.SkjemaNr)
                        {
                            BarType = barType
                        };

                        if (substitutedShift != null)
                        {
                            // false keeps the shift-based bar type on the schema bar.
                            SetBarShiftData(extraShiftBarCargo, substitutedShift, dailyOverviewCargo, departmentsMap, false);
                        }

                        dailyOverviewCargo.Skjema = extraShiftBarCargo;
                        extraShiftToUse = false;
                    }

                    // Registration bars are built whether or not a schema bar exists.
                    SetRegistrationBarListInCargo(dailyOverviewCargo, cargo.DefaultJob,
                        t, allSkjemaSoner, registrationsMapFromPrevToNext, all_ansattDatoesFromPrevToNext,
                        deviationsMapFromPrevToNext,
                        workSchemaMap, calendarDataMap, positionCalendarsFromPrevToNext);

                    bool noRegistrationsFound = dailyOverviewCargo.StemplingBarListe.Count == 0;

                    // Status bars are added only for a day with a schema bar and no registration
                    // bars: first for the schema window, then once per approved additional shift
                    // with that shift's own times.
                    if (!extraShiftToUse && noRegistrationsFound)
                    {
                        AddStatusBarsIfNoRegistrationsAreFound(dailyOverviewCargo, allStatuses, allAbsencePlans, allAnsattAvviks, all_ansattDatoesFromPrevToNext,
                            workSchemaZone, extraShiftToUse, dailyOverviewCargo.Skjema.Start, dailyOverviewCargo.Skjema.Slutt, departmentsMap);

                        foreach (var publishedShift in allRelevantUnassignedShifts.Where(shift => shift.IsApprovedFor(cargo.PositionId) && shift.Type == ShiftTypeEnum.AdditionalShift).ToList())
                        {
                            AddStatusBarsIfNoRegistrationsAreFound(dailyOverviewCargo, allStatuses, allAbsencePlans, allAnsattAvviks, all_ansattDatoesFromPrevToNext,
                                workSchemaZone, extraShiftToUse, publishedShift.FromTime, publishedShift.ToTime, departmentsMap, publishedShift);
                        }
                    }
                    // mgrAssignedDepartmentsMap is read there without a null check, so this call
                    // needs it supplied.
                    SetDailyOverviewDepartmentId(allRelevantUnassignedShifts, selectedDepartments, dailyOverviewCargo, departmentsMap, mgrAssignedDepartmentsMap);

                    // Still true means no schema bar; such an overview is kept only when it has
                    // bars.
                    if (extraShiftToUse)
                    {
                        extraShiftToUse = dailyOverviewCargo.StemplingBarListe.Count == 0;
                    }

                    if(!extraShiftToUse)
                        returnList.Add(dailyOverviewCargo);
                }
                catch (Exception e)
                {
                    // Logs and moves to the next position, so one failing position does not end
                    // the list.
                    Log.TraceCatch("Failure fetching daily overview cargo for employee with positionId " + cargo.PositionId, e);
                    if (transaction == null)
                        t.Abort();
                    continue;
                }
                finally
                {
                    if (transaction == null)
                        t.FinalizeTransaction();
                }
            }
            

            // Extra-shift rows need both the licence and the caller's request. publishedShifts is
            // read directly here, and on the ListDailyStatusOverviews path
            // CheckForSetupAndInitialiseMaps fills it when null.
            if (systemlicense_staffing && showStaffingRelatedInfo)
            {
                List<PublishedShiftCargo> extraShifts = publishedShifts.Where(x => x.IsExtraShift && !x.IsApproved).ToList();
                if (selectedDepartments?.Count > 0)
                {
                    extraShifts = extraShifts.Where(x => selectedDepartments.Contains(x.DepartmentId)).ToList();
                }

                foreach (var extraShift in extraShifts)
                {
                    // The zone comes from Mskjema or else OriginalMskjema, and one of them must
                    // have a zone, since SkjemaNr is read from it.
                    BeregningSkjemaSonerCargo workSchemaZone = allSkjemaSoner.FirstOrDefault(bssc => bssc.SkjemaNr == extraShift.Mskjema) 
                        ?? allSkjemaSoner.FirstOrDefault(bssc => bssc.SkjemaNr == extraShift.OriginalMskjema);

                    DagligStemplingBarCargo extraShiftBarCargo = new DagligStemplingBarCargo(
                            "SKJEMA", extraShift.FromTime, extraShift.ToTime,
                            workSchemaZone.SkjemaNr.ToString(), true,
                            SupportLib.PublicConstants.SKJEMA_BAR_STYLE, SupportLib.PublicConstants.OVERSIKT_FARGE_SKJEMA,
                            WinTid.WinTid_Generell_Beregningsskjema, "SKJEMA", workSchemaZone.SkjemaNr);

                    // The row has long.MinValue as AnsattNr and Int32.MinValue as EmployeeId, no
                    // registration bars, and is marked IsUnassignedShift.
                    var dailyOverviewCargo = new DagligAnsattOversiktCargo
                    {
                        Dato = dateRequested.Date,
                        AnsattNr = long.MinValue,
                        EmployeeId = Int32.MinValue,
                        Navn = $"Extra Shift in department {extraShift.DepartmentId}",
                        Avdeling = extraShift.DepartmentId,
                        FastJobb = 0,
                        PublishedShift = extraShift,
                        Pfield1 = "",
                        Pfield2 = "",
                        Pfield3 = "",
                        Pfield4 = "",
                        Pfield5 = "",
                        AssignedToUser = true,
                        TillatVedlikehold = false,
                        Status = "",
                        AnsattType = DagligAnsattOversiktCargo.AnsattTypeEnum.Egen,
                        Skjema = extraShiftBarCargo,
                        StemplingBarListe = new List<DagligStemplingBarCargo>(),
                        DagligResultat = new DagligResultatCargo(),
                        SubstitutedShift = null,
                        IsUnassignedShift = true
                    };
                    returnList.Add(dailyOverviewCargo);
                }
            }

            Log.TraceExit(returnList);
            return returnList;
        }

        /// <summary>
        /// Decides which department a row is listed under when the position has approved shifts
        /// outside its home department, and builds DeptInfoTooltip. With exactly one selected
        /// department that is not home, the row moves to a department it works in. Otherwise the
        /// first approved shift in a selected department, or in a manager's department when nothing
        /// is selected, decides. The tooltip names the home department when the row moved, lists
        /// the day's shifts per department, and adds normal hours for a standard schema bar.
        /// </summary>
        internal void SetDailyOverviewDepartmentId(
            List<PublishedShiftCargo> publishedShiftsOnDateMap,
            List<int> selectedDepartments, 
            DagligAnsattOversiktCargo dailyOverviewCargo,
            Dictionary<int, string> departmentsMap,
            List<KeyValuePair<int, string>> mgrAssignedDepartmentsMap)
        {
            int employeeDeptId = dailyOverviewCargo.PositionsDepartmentId;
            List<PublishedShiftCargo> shiftsApprovedForEmployee = publishedShiftsOnDateMap
                .Where(shift => shift.IsApprovedFor(dailyOverviewCargo.AnsattNr)).ToList();

            // Home is excluded, so this lists only outside departments with approved shifts; an
            // empty list leaves Avdeling unchanged.
            List<int> departmentIdsPosWorksIn = shiftsApprovedForEmployee
                .Where(x => x.DepartmentId != employeeDeptId)
                .Select(x => x.DepartmentId)
                .Distinct()
                .ToList();

            // Read without a null check, so callers must supply the manager's departments.
            List<int> mgrsAssignedDepartmentIds = mgrAssignedDepartmentsMap.Select(x => x.Key).ToList();

            bool hasDeptInfo = false;
            bool setReplacementFrom = false;

            if (departmentIdsPosWorksIn.Count > 0)
            {
                // With one selected department, the row moves only when that department is not
                // home. Example: home 10 and shifts in 20; selecting [20] gives Avdeling 20 with a
                // ReplacementFrom line naming 10, and selecting [30] also gives 20, the first
                // outside department.
                if (selectedDepartments?.Count == 1)
                {
                    hasDeptInfo = true;
                    var hasEmployeesDeptSelected = selectedDepartments.First() == employeeDeptId;
                    if (!hasEmployeesDeptSelected)
                    {
                        if (departmentIdsPosWorksIn.First() != selectedDepartments.OrderBy(x => x).First())
                        {
                            dailyOverviewCargo.Avdeling = departmentIdsPosWorksIn.First();
                            setReplacementFrom = true;
                        }
                        else
                        {
                            dailyOverviewCargo.Avdeling = selectedDepartments.OrderBy(x => x).First();
                            setReplacementFrom = true;
                        }
                    }
                }
                else
                {
                    hasDeptInfo = true;
                    // Home counts as selected when listed, or, with no selection, when it is among
                    // the manager's departments.
                    var hasEmployeesDeptSelected = selectedDepartments?.Contains(employeeDeptId) == true ||
                                                   (selectedDepartments == null && mgrsAssignedDepartmentIds.Contains(employeeDeptId));

                    // A row has its normal working day at home when it has an M-schema and no
                    // substituted shift.
                    bool overviewHasSchedule = dailyOverviewCargo.DagligResultat?.BeregningSkjemaInfo?.MSkjemaCargo != null && dailyOverviewCargo.SubstitutedShift == null;
                    var hasNormalWorkDayInEmployeesDept = overviewHasSchedule || departmentIdsPosWorksIn.Contains(dailyOverviewCargo.PositionsDepartmentId);
                    // Two cases may move the row: home is selected but has no normal day there, or
                    // home is not selected at all.
                    var shouldBeSetAsInDeptIfPossible = hasEmployeesDeptSelected && !hasNormalWorkDayInEmployeesDept;
                    var shouldBeSetAsDivergentDept = !hasEmployeesDeptSelected;
                    int replacementDeptId = int.MinValue;
                    bool hasShiftInReplacementDept = false;

                    // The first approved shift in a selected department, or in a manager's
                    // department when nothing is selected, supplies the target.
                    foreach (var shift in shiftsApprovedForEmployee)
                    {
                        var shiftDeptId = shift.DepartmentId;
                        hasShiftInReplacementDept = selectedDepartments?.Contains(shiftDeptId) == true ||
                                                    (selectedDepartments == null && mgrsAssignedDepartmentIds.Contains(shiftDeptId));
                        if (hasShiftInReplacementDept)
                        {
                            replacementDeptId = shiftDeptId;
                            break;
                        }
                    }

                    // A movable row goes to that target. An unselected home without such a shift
                    // falls back to the first outside department.
                    if (hasShiftInReplacementDept && (shouldBeSetAsInDeptIfPossible || shouldBeSetAsDivergentDept))
                    {
                        dailyOverviewCargo.Avdeling = replacementDeptId;
                    }
                    else if (shouldBeSetAsDivergentDept)
                    {
                        dailyOverviewCargo.Avdeling = departmentIdsPosWorksIn.First();
                    }

                    // The ReplacementFrom line is added only when the row ends outside its home
                    // department.
                    if ((shouldBeSetAsInDeptIfPossible || shouldBeSetAsDivergentDept) &&
                        dailyOverviewCargo.Avdeling != dailyOverviewCargo.PositionsDepartmentId)
                    {
                        setReplacementFrom = true;
                    }
                }
                
            }
            // A row with EmployeeId -999 gets only the ReplacementResigned text, replacing any
            // tooltip, and the other parts are skipped.
            if (dailyOverviewCargo.EmployeeId == -999)
            {
                dailyOverviewCargo.DeptInfoTooltip = WinTid.WinTid_ShiftPlan_ReplacementResigned ?? "";
                return;
            }
            if (setReplacementFrom)
            {
                // Starts the tooltip with the home department's name, which departmentsMap must
                // contain.
                dailyOverviewCargo.DeptInfoTooltip = WinTid.WinTid_ShiftPlan_ReplacementFrom + " " +
                    departmentsMap[employeeDeptId] + " <br/>";
            }

            if (hasDeptInfo)
            {
                // The shift list is appended whenever outside departments exist; a null
                // DeptInfoTooltip concatenates as empty.
                dailyOverviewCargo.DeptInfoTooltip += GetDailyOverviewOutOfDepartmentInfoTooltip(setReplacementFrom, departmentIdsPosWorksIn, dailyOverviewCargo, departmentsMap, shiftsApprovedForEmployee);
            }
            
            // Normal hours are added only for a schema bar that is not tied to a shift.
            if ((hasDeptInfo || setReplacementFrom) && dailyOverviewCargo.Skjema != null && dailyOverviewCargo.Skjema.BarType == OverviewBarTypeEnum.Standard)
            {
                dailyOverviewCargo.DeptInfoTooltip += GetDailyOverviewNormalWorkHoursOutOfDeptTooltip(dailyOverviewCargo, departmentsMap);
            }
        }

        /// <summary>
        /// Builds the normal-working-time line from the schema bar's clock times, in the current
        /// culture's short time format, with the home department name in bold when the row is
        /// listed under it.
        /// </summary>
        private string GetDailyOverviewNormalWorkHoursOutOfDeptTooltip(DagligAnsattOversiktCargo dailyOverviewCargo, Dictionary<int, string> departmentsMap)
        {

            string normalWorkDeptName = ((dailyOverviewCargo.Avdeling != dailyOverviewCargo.PositionsDepartmentId) ? departmentsMap[dailyOverviewCargo.PositionsDepartmentId] : ("<strong>" + departmentsMap[dailyOverviewCargo.PositionsDepartmentId] + "</strong>")) ?? "";
            return "<br/>" + WinTid.NormalWorkingTime + " " + normalWorkDeptName + ": " +
                    dailyOverviewCargo.Skjema.Start.ToShortTimeString() + " - " + dailyOverviewCargo.Skjema.Slutt.ToShortTimeString();
        }

        /// <summary>
        /// Lists each outside department, sorted by name, with the position's approved shifts there
        /// in start order; the department the row is listed under is bold. Example: shifts
        /// 08:00-12:00 and 13:00-15:00 in one department give Name [08:00 - 12:00], [13:00 - 15:00]
        /// followed by a break. A leading break separates the list from a ReplacementFrom line.
        /// </summary>
        internal string GetDailyOverviewOutOfDepartmentInfoTooltip(bool setReplacementFrom, List<int> departmentIdsPosWorksIn, 
            DagligAnsattOversiktCargo dailyOverviewCargo, Dictionary<int, string> departmentsMap, List<PublishedShiftCargo> shiftsApprovedForPos)
        {
            string toReturn = "";
            if (setReplacementFrom)
            {
                toReturn = "<br/>";
            }


            toReturn += WinTid.WinTid_ShiftPlan_ShiftsToday + ": <br/>";
            // Sorting by name through departmentsMap requires every listed department id to be in
            // the map.
            departmentIdsPosWorksIn = departmentIdsPosWorksIn.OrderBy(x => departmentsMap[x]).ToList();
            foreach (int deptId in departmentIdsPosWorksIn)
            {
                string deptName = departmentsMap[deptId] ?? "";

                if (dailyOverviewCargo.Avdeling == deptId)
                {
                    deptName = "<strong>" + departmentsMap[deptId] + "</strong>";
                }
                var hasInfoOnRegistration = false;

                foreach (var shiftDay in shiftsApprovedForPos.Where(x => x.DepartmentId == deptId).OrderBy(x => x.FromTime))
                {
                    if (hasInfoOnRegistration)
                    {
                        deptName += ",";
                    }
                    deptName += " [" + shiftDay.FromTime.ToShortTimeString() + " - " + shiftDay.ToTime.ToShortTimeString() + "]";
                    if (!hasInfoOnRegistration)
                    {
                        hasInfoOnRegistration = true;
                    }
                }
                toReturn += deptName + " <br/>";
            }

            return toReturn;
        }



        /// <summary>
        /// Builds a single position's overview. The assignment cargo comes from the user's assigned
        /// positions, the loaned-in list, or a direct lookup, by the given type. ListDailyOverviews
        /// then builds the row without staffing extras. Returns null unless exactly one overview
        /// comes back, for example when the position has no schema zone and no bars.
        /// </summary>
        internal DagligAnsattOversiktCargo GetEmployeesDailyOverviewByAnsattType(BrukerInformasjon brukerInfo, long ansattNr, DateTime dato, DagligAnsattOversiktCargo.AnsattTypeEnum ansattType, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { brukerInfo, ansattNr, dato, ansattType, transaction});
            DagligAnsattOversiktCargo cargoToReturn = null;
            EmployeeAssignmentCargo employeeAssignmentCargo = null;
            BrukerService bs = new BrukerService();
            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);

            try
            {
                // The cargo is used without a null check, so ansattType must be one of the three
                // handled values and that source must find the position.
                switch (ansattType)
                {
                    case DagligAnsattOversiktCargo.AnsattTypeEnum.Egen:
                        employeeAssignmentCargo = _assignmentsService.ListUserAssignedPositions(brukerInfo.Bruker.BrukerId, null, t).GetCargoByPositionId(ansattNr);
                        break;
                    case DagligAnsattOversiktCargo.AnsattTypeEnum.Innleid:
                        employeeAssignmentCargo = _utlaanService.ListInnlaanteAnsatte(brukerInfo.Bruker.BrukerId, dato, null, t).HentAnsatt(ansattNr);
                        break;
                    case DagligAnsattOversiktCargo.AnsattTypeEnum.Ukjent:
                        List<long> positionIds = new List<long> { ansattNr };
                        employeeAssignmentCargo = bs.ListAnsatte(positionIds, t).GetCargoByPositionId(ansattNr);
                        break;
                }

                var schemaSones = _bs.ListBeregningSkjemaSoner(t);
                var publishedShifts = _shiftService.ListPublishedShifts(dato, dato, t);
                var departmentsMap = _enhetService.ListDepartmentForUserIdNameMap(brukerInfo.Bruker.BrukerId, t);

                Dictionary<long, EmployeeAssignmentCargo> idAndCargo = new Dictionary<long, EmployeeAssignmentCargo> { { employeeAssignmentCargo.PositionId, employeeAssignmentCargo } };
                // Positional arguments: the user's department map goes in as
                // mgrAssignedDepartmentsMap, while departmentsMap is passed null and so is loaded
                // with all departments inside.
                List<DagligAnsattOversiktCargo> dagligAnsattOversiktCargoList = ListDailyOverviews(idAndCargo, dato, t, true, 
                    schemaSones, publishedShifts, false, null, false, null, departmentsMap);
                if (dagligAnsattOversiktCargoList.Count == 1)
                {
                    cargoToReturn = dagligAnsattOversiktCargoList.First();
                }
            }
            catch (Exception)
            {
                if (transaction == null)
                    t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null)
                    t.FinalizeTransaction();
            }

            Log.TraceExit(cargoToReturn);
            return cargoToReturn;
        }

        /// <summary>
        /// Combines the managing user's pfelt1 to pfelt5 settings with the picked values into five
        /// filter lists. In filtered mode a field keeps only the picked values the setting allows;
        /// otherwise it takes the setting's values as given. AllPfieldsSelected is true only when
        /// every resulting list is empty and no field was picked.
        /// </summary>
        internal SelectedPfields GetSelectedPFieldFiltersForManagingUser(BrukerInformasjon userInfo, SelectedPfields selectedPFields, ITransactionHelper t, bool showBySelectedFilters)
        {
            var toReturn = new SelectedPfields();
            Calmeria.Service.Ansatt.AnsattService ansattService = new Calmeria.Service.Ansatt.AnsattService();

            var filterList = new List<KeyValuePair<string, string>>();
            // An employee user's filters come from the position and are keyed by
            // PfieldType.ToString(), while other users' come from their own setup. Matching below
            // needs keys of the form pfelt1 to pfelt5.
            var managers_settingFilters = userInfo.IsAnsatt ?
                    ansattService.ListPfieldFiltersForPosition(userInfo.AnsattNr, t).Select(x => new KeyValuePair<string, string>(x.PfieldType.ToString(), x.FilterValue)).ToList() :
                    _brukerService.ListPfeltOppsettForBruker(userInfo.Bruker.BrukerId, t).ToList();
            for (int i = 1; i <= 5; i++)
            {
                var currentFilter = managers_settingFilters.FirstOrDefault(x => x.Key == $"pfelt{i}");
                // A missing setting comes back with a null Value and becomes an empty string; * is
                // kept as is.
                if (currentFilter.Value == "*")
                {
                    currentFilter = new KeyValuePair<string, string>($"pfelt{i}", "*");
                }
                else if (currentFilter.Value == null)
                {
                    currentFilter = new KeyValuePair<string, string>($"pfelt{i}", "");
                }

                filterList.Add(currentFilter);
            }


            if (selectedPFields == null)
            {
                selectedPFields = new SelectedPfields();
            }

            for (int i = 1; i <= 5; i++)
            {
                string[] selectedValuesNrList = new string[0];
                switch (i)
                {

                    case 1:
                        selectedValuesNrList = selectedPFields.Pfield1List;
                        break;
                    case 2:
                        selectedValuesNrList = selectedPFields.Pfield2List;
                        break;
                    case 3:
                        selectedValuesNrList = selectedPFields.Pfield3List;
                        break;
                    case 4:
                        selectedValuesNrList = selectedPFields.Pfield4List;
                        break;
                    case 5:
                        selectedValuesNrList = selectedPFields.Pfield5List;
                        break;

                }

                var fieldValuesToUse = new List<string>();


                string currentPFieldName = "pfelt" + i.ToString();
                string selectedPfieldValues = filterList.First(x => x.Key == currentPFieldName).Value;

                // In filtered mode, a picked value is kept only if the manager's setting allows
                // it. The comma-separated setting is split, so only whole values match.
                if (showBySelectedFilters && selectedPfieldValues.Length > 0)
                {
                    if (selectedValuesNrList != null && selectedValuesNrList.Length > 0 && selectedValuesNrList.Length > 0)
                    {
                        foreach (var valueToCheck in selectedValuesNrList)
                        {
                            // Example: a setting of 2,5 with picked values 5 and 7 keeps only 5; a
                            // setting of * keeps both.
                            if (selectedPfieldValues.Split(',').Contains(valueToCheck) || selectedPfieldValues == "*")
                            {
                                fieldValuesToUse.Add(valueToCheck);
                            }
                        }
                    }
                }
                else if (selectedPfieldValues.Length > 0)
                {
                    // In unfiltered mode the setting is used as is, so * becomes a one-item list
                    // holding *.
                    fieldValuesToUse = selectedPfieldValues.Split(',').ToList();
                }

                switch (i)
                {
                    case 1:
                        toReturn.Pfield1List = fieldValuesToUse.ToArray();
                        break;
                    case 2:
                        toReturn.Pfield2List = fieldValuesToUse.ToArray();
                        break;
                    case 3:
                        toReturn.Pfield3List = fieldValuesToUse.ToArray();
                        break;
                    case 4:
                        toReturn.Pfield4List = fieldValuesToUse.ToArray();
                        break;
                    case 5:
                        toReturn.Pfield5List = fieldValuesToUse.ToArray();
                        break;
                }
            }

            // Reads the picked arrays from selectedPFields, which is a new SelectedPfields when
            // the caller passed null.
            toReturn.AllPfieldsSelected = toReturn.Pfield1List.Length == 0 && selectedPFields.Pfield1List == null &&
                                          toReturn.Pfield2List.Length == 0 && selectedPFields.Pfield2List == null &&
                                          toReturn.Pfield3List.Length == 0 && selectedPFields.Pfield3List == null &&
                                          toReturn.Pfield4List.Length == 0 && selectedPFields.Pfield4List == null &&
                                          toReturn.Pfield5List.Length == 0 && selectedPFields.Pfield5List == null;

            return toReturn;
        }


        /// <summary>
        /// Fetches daily status from the database based on users decided overview mode.
        /// <para>OppsettService must first be initialized for the overview mode of the user.</para>
        /// </summary>
        /// <param name="brukerInfo">Information of the user fetching the daily status overview</param>
        /// <param name="date">The date</param>
        /// <param name="selectedDepartments">Selected department ids, if null all departments is selected</param>
        /// <param name="useOnlyMSchemas">Only show M-Schemas when fetching data</param>
        public List<DagligAnsattOversiktCargo> ListDailyStatusOverviews(BrukerInformasjon brukerInfo, DateTime date,
            List<int> selectedDepartments, bool? useOnlyMSchemas, List<BeregningSkjemaSonerCargo> workSchemaZonesCargoMap,
            List<PublishedShiftCargo> publishedShifts, bool isJobFocus, bool getStaffingRelatedInfo,
            SelectedPfields selectedPfields = null, bool allowAccessToMaintenanceOnUnknowns = false,
            List<JobNrAndNameWithPfields> jobsMap = null, Dictionary<int, string> departmentsMap = null)
        {
            // Same as the internal overload, run in its own transaction.
            return ListDailyStatusOverviews(brukerInfo, date, selectedDepartments, useOnlyMSchemas, null,
                workSchemaZonesCargoMap, publishedShifts, isJobFocus, getStaffingRelatedInfo, selectedPfields, allowAccessToMaintenanceOnUnknowns, jobsMap,
                departmentsMap);
        }

        /// <summary>
        /// Fetches daily status from the database based on users decided overview mode.
        /// <para>OppsettService must first be initialized for the overview mode of the user.</para>
        /// </summary>
        /// <param name="brukerInfo">Information of the user fetching the daily status overview</param>
        /// <param name="date">The date</param>
        /// <param name="selectedDepartments">Selected department ids, if null all departments is selected</param>
        /// <param name="useOnlyMSchemas">Only show M-Schemas when fetching data</param>
        internal List<DagligAnsattOversiktCargo> ListDailyStatusOverviews(BrukerInformasjon brukerInfo, DateTime date,
            List<int> selectedDepartments, bool? useOnlyMSchemas, ITransactionHelper transaction,
            List<BeregningSkjemaSonerCargo> workSchemaZonesCargoMap, List<PublishedShiftCargo> publishedShifts, 
            bool isJobFocus, bool getStaffingRelatedInfo, SelectedPfields selectedPfields = null, 
            bool allowAccessToMaintenanceOnUnknowns = false, List<JobNrAndNameWithPfields> jobsMap = null,
            Dictionary<int, string> departmentsMap = null)
        {
            // The order matters: setup and maps first, then positions, staffing additions,
            // overviews and job data, and the filters last, since they read the job data just set.
            Log.TraceEntry(new object[] { brukerInfo, date, transaction, useOnlyMSchemas, selectedDepartments, useOnlyMSchemas, workSchemaZonesCargoMap, publishedShifts,
                isJobFocus, getStaffingRelatedInfo, selectedPfields, allowAccessToMaintenanceOnUnknowns, jobsMap, departmentsMap });
            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);
            try
            {
                // Staffing info needs both the licence and the caller's request.
                getStaffingRelatedInfo = _sikkerhetService.HentLisens(t).Staffing && getStaffingRelatedInfo;

                // Throws CouldNotFindSetupException before any overview work when the user has no
                // daily follow-up setup, and fills the null maps.
                CheckForSetupAndInitialiseMaps(brukerInfo, date,
                    ref workSchemaZonesCargoMap, ref publishedShifts, ref jobsMap, getStaffingRelatedInfo, t);

                DagligOppfoelgingOppsettCargo userDailyFollowUpCargoSetup = (DagligOppfoelgingOppsettCargo)_oppsettService.HentGeneriskOppsett(brukerInfo.Bruker.DagligOppfoelgingOppsettId, t);
                // Whether unknown positions are included, and whether maintenance on them is
                // allowed, both come from the user's setup; maintenance also needs the caller's
                // request.
                bool includeUnknownEmployees = userDailyFollowUpCargoSetup.VisUkjenteSomHarStempletBrukersJobber;
                bool allowMaintenance = allowAccessToMaintenanceOnUnknowns && userDailyFollowUpCargoSetup.TillatVedlikeholdAvUkjente;

                List<long> idsOfAssignedPositions = _assignmentsService.ListPositionIdsOfAssignedEmployees(brukerInfo.Bruker.BrukerId, null, t);
                List<JobNrAndNameWithPfields> listOfJobNrNameAndPfields = null;
                List<KeyValuePair<long, string>> jobNrAndNameList = null;
                LongIdOgStrengListe listOfJobsByFilters = null;
                var mgrsAssignedDepartmentNames = _enhetService.ListDepartmentForUserIdNameMap(brukerInfo.Bruker.BrukerId, t);
                // Besides the positions, this returns through out parameters the job lists that
                // the filter step uses.
                Dictionary<long, EmployeeAssignmentCargo> employeeList = GetPositionsToGetOverviewsFor(idsOfAssignedPositions, brukerInfo,
                    date, t, isJobFocus, includeUnknownEmployees, 
                    out listOfJobNrNameAndPfields, out jobNrAndNameList, out listOfJobsByFilters, selectedPfields, jobsMap,
                    selectedDepartments);

                // The returned ids are the staffing-added positions, which the job-focus filter
                // keeps regardless of jobs.
                List<long> addedPositionIds = AddStaffingRelatedPositionsNotInList(selectedDepartments, publishedShifts,
                    idsOfAssignedPositions, includeUnknownEmployees, date, t, getStaffingRelatedInfo, ref employeeList);

                List<DagligAnsattOversiktCargo> allDailyOverviewCargos = ListDailyOverviews(employeeList, date,
                    t, useOnlyMSchemas.GetValueOrDefault(), workSchemaZonesCargoMap, publishedShifts, getStaffingRelatedInfo,
                    selectedDepartments, isJobFocus, departmentsMap, mgrsAssignedDepartmentNames);

                SetDefaultAndPreviousJobsAndJobsUserHasNoAccessTo(allDailyOverviewCargos, getStaffingRelatedInfo,
                    allowMaintenance, jobsMap, date, t);

                // Job names by job number, for lookups during filtering.
                var namesAndNrMap = jobNrAndNameList.ToDictionary(x => x.Key, x => x.Value);

                FilterWhichOverviewsToShow(allDailyOverviewCargos, isJobFocus, date, 
                    namesAndNrMap, listOfJobsByFilters, addedPositionIds, includeUnknownEmployees);
                Log.TraceExit(allDailyOverviewCargos);
                return allDailyOverviewCargos;
            }
            catch (Exception e)
            {
                Log.TraceCatch("Failure fetching daily overview via bruker id " + brukerInfo.Bruker.BrukerId, e);
                if (transaction == null)
                    t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null)
                    t.FinalizeTransaction();
            }

        }

        /// <summary>
        /// Decides whether a row stays in job-focus mode. It rejects a row with change-job bars
        /// when none of its bars passes CheckIfEmployeeHasAssignedRegistrations. It also rejects an
        /// unassigned row with no matching change-job job, active job or staffing relation.
        /// Otherwise it keeps rows with matching jobs, absence-type bars, an assigned position on
        /// absence, bars without jobs, no bars besides a lone B2, an active job, or a staffing
        /// relation.
        /// </summary>
        private bool CheckIfOverviewPassesJobFocusFilters(DagligAnsattOversiktCargo cargo, LongIdOgStrengListe listOfJobsByFilters,
            Dictionary<long, string> jobNrAndNameMap, DateTime currentTime, DateTime date, List<long> staffingRelationPositions)
        {
            // An active or previous-day job counts only when its number is among the jobs the user
            // may see.
            var hasActiveJob = cargo.ActiveJobData.HasActiveJob &&
                               ((cargo.ActiveJobData.JobNr != null && jobNrAndNameMap.ContainsKey(Convert.ToInt64(cargo.ActiveJobData.JobNr))) ||
                               (cargo.ActiveJobData.PreviousDayJobNr != null && jobNrAndNameMap.ContainsKey(Convert.ToInt64(cargo.ActiveJobData.PreviousDayJobNr))));
            List<long> jobsFromChangeJobRegistrations = cargo.StemplingBarListe.Where(x => x.OriginalRegistrationType == "FE")
                .Select(x => Convert.ToInt64(x.StempletKode))
                .Distinct()
                .ToList();

            // A single B2 bar is treated like no bars at all.
            bool hasNoRegistrationsNearby = cargo.StemplingBarListe.Count == 0 ||
                (cargo.StemplingBarListe.Count == 1 && cargo.StemplingBarListe.First().StemplingsType == "B2");

            bool noAssignedRegistrations =
                jobsFromChangeJobRegistrations.Count == 0 
                && cargo.StemplingBarListe.Count > 0 && !cargo.ActiveJobData.HasActiveJob;

            bool hasAbsenceOrAvraapningOrEvssRegistrations = cargo.StemplingBarListe.Any(x =>
                x.StemplingsType == "A" || x.StemplingsType == "F" || x.StemplingsType == "B3");
            // Only jobs from FE bars are matched here, not the active or previous job.
            bool anyJobsFromRegistrationOrActiveOrPreviousMatchesFilters = listOfJobsByFilters.Keys.Intersect(jobsFromChangeJobRegistrations).Any();
            bool assignedIsOnAbsenceAndIsFetchingAssignedPosition = cargo.AssignedToUser && cargo.Status == "FRAVAER";

            if (!hasNoRegistrationsNearby && jobsFromChangeJobRegistrations.Count > 0 &&
                !CheckIfEmployeeHasAssignedRegistrations(cargo.StemplingBarListe, jobNrAndNameMap, currentTime, currentTime.Date < date.Date))
            {
                return false;
            }

            if (!cargo.AssignedToUser && anyJobsFromRegistrationOrActiveOrPreviousMatchesFilters == false && hasActiveJob == false 
                && staffingRelationPositions.Contains(cargo.AnsattNr) == false)
            {
                return false;
            }

            if (anyJobsFromRegistrationOrActiveOrPreviousMatchesFilters || 
                hasAbsenceOrAvraapningOrEvssRegistrations || assignedIsOnAbsenceAndIsFetchingAssignedPosition ||
                noAssignedRegistrations || hasNoRegistrationsNearby || hasActiveJob || staffingRelationPositions.Contains(cargo.AnsattNr))
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Refills the list in place with the rows that pass. Each row first gets its active job
        /// from its latest change-job bar. Outside job focus, rows passing
        /// EmployeePassesDefaultModeFilters are kept. Any other row is kept if listOfJobsByFilters
        /// exists and the job-focus test passes.
        /// </summary>
        private void FilterWhichOverviewsToShow(List<DagligAnsattOversiktCargo> allDailyOverviewCargos, bool isJobFocus, DateTime date,
            Dictionary<long, string> jobNrAndNameMap, LongIdOgStrengListe listOfJobsByFilters, 
            List<long> staffingRelatedPositions, bool includeUnknownEmployees)
        {
            DateTime currentTime = TimeProvider.CurrentTime.Now();
            // A copy is walked because the caller's list is cleared and refilled.
            var allCargos = new List<DagligAnsattOversiktCargo>(allDailyOverviewCargos);
            allDailyOverviewCargos.Clear();
            foreach (var cargo in allCargos)
            {
                SelectCurrentlyActiveChangeJobRegistrationIfExists(cargo, currentTime, date, jobNrAndNameMap);

                if (!isJobFocus && EmployeePassesDefaultModeFilters(cargo, jobNrAndNameMap, includeUnknownEmployees))
                {
                    allDailyOverviewCargos.Add(cargo);
                    continue;
                }

                if (listOfJobsByFilters != null && CheckIfOverviewPassesJobFocusFilters(cargo, listOfJobsByFilters,
                    jobNrAndNameMap, currentTime, date, staffingRelatedPositions))
                {
                    allDailyOverviewCargos.Add(cargo);
                }
            }
        }

        /// <summary>
        /// Keeps every assigned row and, when unknown positions are not included, every row.
        /// Otherwise it drops only an unknown row that is not loaned in and has no active or
        /// previous-day job the user may see. Such a row must also have no FE bars or at least one
        /// FE outside the user's jobs, and neither an extra published shift nor a substituted
        /// shift.
        /// </summary>
        private bool EmployeePassesDefaultModeFilters(DagligAnsattOversiktCargo cargo, Dictionary<long, string> jobNrAndNameMap, bool includeUnknownEmployees)
        {
            if (cargo.AssignedToUser)
            {
                return true;
            }

            if (!includeUnknownEmployees)
            {
                return true;
            }

            bool noActiveJobNr = cargo.ActiveJobData.JobNr == null || jobNrAndNameMap.ContainsKey(Convert.ToInt64(cargo.ActiveJobData.JobNr)) == false;
            bool noPrevJobNr = cargo.ActiveJobData.PreviousDayJobNr == null ||
                               jobNrAndNameMap.ContainsKey(Convert.ToInt64(cargo.ActiveJobData.PreviousDayJobNr)) == false;
            bool noChangeJobRegistrations = !cargo.StemplingBarListe.Exists(x => x.StemplingsType == "FE")
                                            || cargo.StemplingBarListe.Exists(x => x.StemplingsType == "FE" &&
                                                                                   !jobNrAndNameMap.ContainsKey(
                                                                                       Convert.ToInt64(x
                                                                                           .StempletKode)));
            bool unknownIsReallyUnknown =
                cargo.AssignedToUser == false && cargo.AnsattType != DagligAnsattOversiktCargo.AnsattTypeEnum.Innleid
                && noActiveJobNr && noPrevJobNr && noChangeJobRegistrations
                && (cargo.PublishedShift == null || (cargo.PublishedShift.IsExtraShift == false)) && cargo.SubstitutedShift == null;


            return !unknownIsReallyUnknown;
        }

        /// <summary>
        /// Works out the jobs that match the user's pfield filters, and the positions found on
        /// those jobs in job focus or when unknown positions are included. With all pfields
        /// selected, the whole jobsMap is used. With some filters the job service is asked; with
        /// none, the job lists are empty. The out parameters carry the job lists to the filter
        /// step.
        /// </summary>
        private List<long> GetEmployeesThatMatchJobFilters(ref List<long> positionIdsToGetOverviewsFor,
            BrukerInformasjon brukerInfo, bool isJobFocus, bool includeUnknownEmployees, DateTime date,
            SelectedPfields selectedPfields,
            List<long> allUserAssignedPositionsAsPosIdList, ITransactionHelper t,
            out List<JobNrAndNameWithPfields> listOfJobNrNameAndPfields, out List<KeyValuePair<long, string>> jobNrAndNameList,
            out LongIdOgStrengListe listOfJobsByFilters, List<JobNrAndNameWithPfields> jobsMap)
        {
            // isJobFocus is passed as showBySelectedFilters, so only job focus narrows the picked
            // values by the manager's setting.
            var pfilterList = GetSelectedPFieldFiltersForManagingUser(brukerInfo, selectedPfields, t, isJobFocus);
            var pfilterListToCheckAgainst = GetPfieldsAsPfieldList(pfilterList);

            var allJobsAreToBeUsed = pfilterList.AllPfieldsSelected;
            var noFiltersAreActive = pfilterListToCheckAgainst.TrueForAll(x => x.Count == 0);
            listOfJobNrNameAndPfields = allJobsAreToBeUsed ? jobsMap : (
                                            !noFiltersAreActive ? _jobbService.ListAllJobNumbersAndNamesWithPfieldsThatMatchGivenPfields(
                pfilterListToCheckAgainst, t) : new List<JobNrAndNameWithPfields>());
            jobNrAndNameList = listOfJobNrNameAndPfields.Select(
                x => new KeyValuePair<long, string>(x.Nr, x.Name)).ToList();
            List<long> positionIdsAndActivityOverride = new List<long>();

            listOfJobsByFilters = new LongIdOgStrengListe(jobNrAndNameList);

            // Positions are fetched only in job focus or when unknown positions are included, and
            // only when filters give jobs or all jobs apply; the job lists are returned in every
            // case.
            if (isJobFocus || includeUnknownEmployees)
            {
                if (listOfJobsByFilters.Count > 0 || allJobsAreToBeUsed)
                {
                    positionIdsAndActivityOverride =
                        FetchEmployeesForJobsMatchingFilters(ref positionIdsToGetOverviewsFor, 
                            listOfJobsByFilters, allUserAssignedPositionsAsPosIdList, 
                            includeUnknownEmployees, date, allJobsAreToBeUsed, t);
                }

                return positionIdsAndActivityOverride;
            }

            return new List<long>();
        }

        /// <summary>
        /// Builds the position set: assigned and loaned-in positions minus those loaned out, plus
        /// positions found on matching jobs. Example: assigned 1, 2 and 3, loaned in 4, and loaned
        /// out 2 and 4 give 1, 3 and 4. Each cargo is then marked assigned or not and typed Egen,
        /// Innleid or Ukjent, in that priority.
        /// </summary>
        private Dictionary<long, EmployeeAssignmentCargo> GetPositionsToGetOverviewsFor(List<long> idsOfAssignedPositions,
            BrukerInformasjon brukerInfo, DateTime date, ITransactionHelper t, bool isJobFocus, bool includeUnknownEmployees,
            out List<JobNrAndNameWithPfields> listOfJobNrNameAndPfields, out List<KeyValuePair<long, string>> jobNrAndNameList,
            out LongIdOgStrengListe listOfJobsByFilters, SelectedPfields selectedPfields,
            List<JobNrAndNameWithPfields> jobsMap, List<int> selectedDepartments)
        {
            List<long> idsOfLoanedInList = _utlaanService.ListIdsOfLoanedInPositions(brukerInfo.Bruker.BrukerId, date, null, t);
            List<long> allPositionIdsNotLoanedOut = idsOfAssignedPositions.Concat(idsOfLoanedInList).Distinct().ToList();

            // Loaned-in ids are removed from the loaned-out list, so a position that is both stays
            // in.
            List<long> idsOfLoanedOutPositions = _utlaanService.ListIdsOfLoanedOutPositions(null, brukerInfo.Bruker.BrukerId, date,
                null, t).Except(idsOfLoanedInList).Distinct().ToList();

            List<long> allUserAssignedPositionsAsPosIdList = allPositionIdsNotLoanedOut.Except(idsOfLoanedOutPositions).ToList();
            List<long> positionIdsToGetOverviewsFor = allUserAssignedPositionsAsPosIdList;

            var idsOfEmployeesThatMatchActiveJobFilters = 
                GetEmployeesThatMatchJobFilters(ref positionIdsToGetOverviewsFor, brukerInfo, isJobFocus, includeUnknownEmployees, date,
            selectedPfields, idsOfAssignedPositions, t,
            out listOfJobNrNameAndPfields, out jobNrAndNameList, out listOfJobsByFilters, jobsMap);

            List<long> positionIdsToGetInfoFor = positionIdsToGetOverviewsFor.Concat(idsOfEmployeesThatMatchActiveJobFilters).ToList();

            // The department selection applies to this first fetch only.
            Dictionary<long, EmployeeAssignmentCargo> employeeList =
                GetPositionAccessCargosAccordingToCount(positionIdsToGetInfoFor, date, selectedDepartments, t);

            bool fetchedLoanedOutEmployees = idsOfLoanedInList.Count > 0 || idsOfEmployeesThatMatchActiveJobFilters.Count > 0;
            if (fetchedLoanedOutEmployees)
            {
                // Loaned-in and job-matched positions that the first fetch did not return are
                // fetched again without the department filter and added.
                var ansatteSomIkkeAlleredeErHentetMedVedStempling = 
                    idsOfLoanedInList.Union(idsOfEmployeesThatMatchActiveJobFilters).Distinct().Where(x => !employeeList.ContainsKey(x)).ToList();

                if(ansatteSomIkkeAlleredeErHentetMedVedStempling.Count > 0)
                {
                    GetPositionAccessCargosAccordingToCount(ansatteSomIkkeAlleredeErHentetMedVedStempling, date, null, t).Values.ToList()
                    .ForEach(x => employeeList.Add(x.PositionId, x));
                }
                
            }

            foreach (var employee in employeeList)
            {
                employee.Value.AssignedToUser = idsOfAssignedPositions.Contains(employee.Key);
                if (idsOfAssignedPositions.Contains(employee.Key))
                {
                    employee.Value.EmployeeType = DagligAnsattOversiktCargo.AnsattTypeEnum.Egen;
                }
                else if (idsOfLoanedInList.Contains(employee.Key))
                {
                    employee.Value.EmployeeType = DagligAnsattOversiktCargo.AnsattTypeEnum.Innleid;
                }
                else
                {
                    employee.Value.EmployeeType = DagligAnsattOversiktCargo.AnsattTypeEnum.Ukjent;
                }
            }

            return employeeList;
        }

        /// <summary>
        /// Fetches position cargos by id list when there are at most maxCount ids. Otherwise it
        /// loads everyone in the date interval and departments and filters in memory. Example: 600
        /// ids with the default 500 take the second path. isActiveOnDate false widens the interval
        /// by a day on each side.
        /// </summary>
        private Dictionary<long, EmployeeAssignmentCargo> GetPositionAccessCargosAccordingToCount(List<long> positionsToFetch,
            DateTime date, List<int> selectedDepartments, ITransactionHelper t, int maxCount = 500, bool isActiveOnDate = true)
        {
            Dictionary<long, EmployeeAssignmentCargo> employeeList;
            DateTime from = isActiveOnDate ? date : date.AddDays(-1);
            DateTime to = isActiveOnDate ? date : date.AddDays(1);
            var dateIntervalToCheck = new SupportLibrary.SupportLib.DateTimeInterval(from, to, false);

            if (positionsToFetch.Count > maxCount)
            {
                employeeList = _brukerService.ListAnsatte(null, dateIntervalToCheck, selectedDepartments, t)
                    .Where(x => positionsToFetch.Contains(x.Value.PositionId))
                    .ToDictionary(x => x.Value.PositionId, x => x.Value);
            }
            else
            {
                employeeList = _brukerService.ListAnsatte(positionsToFetch, dateIntervalToCheck, selectedDepartments, t)
                    .ToDictionary(x => x.Value.PositionId, x => x.Value);
            }
            return employeeList;
        }

        /// <summary>
        /// Throws when the user's DagligOppfoelgingOppsettId is Int32.MinValue, then fills each
        /// null map through its ref parameter. A null publishedShifts becomes the day's shifts when
        /// staffing applies and an empty list otherwise.
        /// </summary>
        private void CheckForSetupAndInitialiseMaps(BrukerInformasjon userInfo, DateTime date,
            ref List<BeregningSkjemaSonerCargo> workSchemaZonesCargoMap, 
            ref List<PublishedShiftCargo> publishedShifts,
            ref List<JobNrAndNameWithPfields> jobsMap,
            bool getStaffingRelatedInfo, 
            ITransactionHelper t)
        {
            if (userInfo.Bruker.DagligOppfoelgingOppsettId == int.MinValue)
            {
                CouldNotFindSetupException ex = new Calmeria.Cargo.CouldNotFindSetupException(WinTid.UserHasNoDailyFollow_UpSetup);
                Log.TraceThrow(ex);
                throw ex;
            }

            if (workSchemaZonesCargoMap == null)
            {
                workSchemaZonesCargoMap = _bs.ListBeregningSkjemaSoner(t);
            }

            if (publishedShifts == null)
            {
                publishedShifts = getStaffingRelatedInfo ?
                    _shiftService.ListPublishedShifts(date, date, t) : new List<PublishedShiftCargo>();
            }

            if (jobsMap == null)
            {
                jobsMap = _jobbService.ListAllJobsWithPfields(t);
            }
        }

        /// <summary>
        /// With staffing info, adds to positionsList the positions related through approved shifts
        /// that are not already active in it on the date, and returns the added ids. When unknowns
        /// are excluded, only the user's assigned positions are added. Added cargos are typed Egen
        /// if assigned and Ukjent otherwise.
        /// </summary>
        private List<long> AddStaffingRelatedPositionsNotInList(List<int> selectedDepartments,
            List<PublishedShiftCargo> publishedShifts, List<long> idsOfUserAssignedPositions, bool includeUnknownEmployees,
            DateTime date, ITransactionHelper t, bool getStaffingRelatedInfo, ref Dictionary<long, EmployeeAssignmentCargo> positionsList)
        {
            if (!getStaffingRelatedInfo)
            {
                return new List<long>();
            }
            // Only positions active on the date count as present, so an inactive one can come in
            // again through its shifts.
            List<long> currentlyActivePositionIdsInList = positionsList.Values
                .Where(x => x.IsActiveOn(date))
                .Select(x => x.PositionId).ToList();

            List<long> addedPositionIds = GetStaffingRelatedPositions(selectedDepartments,
                publishedShifts, currentlyActivePositionIdsInList);

            if(!includeUnknownEmployees)
            {
                addedPositionIds = addedPositionIds.Where(x => idsOfUserAssignedPositions.Any(y => y == x)).ToList();
            }

            if (addedPositionIds.Count > 0)
            {
                Dictionary<long, EmployeeAssignmentCargo> listToAdd = GetPositionAccessCargosAccordingToCount(addedPositionIds, date, null, t);

                foreach (var posCargo in listToAdd)
                {
                    posCargo.Value.EmployeeType = idsOfUserAssignedPositions.Any(x => x == posCargo.Key)
                        ? DagligAnsattOversiktCargo.AnsattTypeEnum.Egen
                        : DagligAnsattOversiktCargo.AnsattTypeEnum.Ukjent;
                }

                // Union puts existing entries first, and DistinctBy keeps the first per
                // PositionId, so an existing cargo wins over a fetched one; the ref parameter then
                // points at a new dictionary.
                positionsList = positionsList.Values.Union(listToAdd.Values).DistinctBy(pos => pos.PositionId).ToDictionary(x => x.PositionId, x => x);
            }

            return addedPositionIds;
        }

        /// <summary>
        /// Sets the maintenance flag and job data on every row. With staffing info, every row that
        /// is not Egen gets allowMaintenance; without it, only Ukjent rows do. Rows whose position
        /// has no pfield values then get the previous day's first change-job job from one bulk
        /// query.
        /// </summary>
        private void SetDefaultAndPreviousJobsAndJobsUserHasNoAccessTo(List<DagligAnsattOversiktCargo> allDailyOverviewCargos,
            bool getStaffingRelatedInfo, bool allowMaintenance, List<JobNrAndNameWithPfields> allJobs, DateTime date, ITransactionHelper t)
        {
            List<long> employeesThatDontHaveDefaultJob = new List<long>();

            foreach (var cargo in allDailyOverviewCargos)
            {
                if (getStaffingRelatedInfo)
                {
                    if (cargo.AnsattType != DagligAnsattOversiktCargo.AnsattTypeEnum.Egen)
                    {
                        cargo.TillatVedlikehold = allowMaintenance;
                    }
                }
                else if (cargo.AnsattType == DagligAnsattOversiktCargo.AnsattTypeEnum.Ukjent)
                {
                    cargo.TillatVedlikehold = allowMaintenance;
                }

                // Assign row info about active and previous jobs for each row
                AssignDefaultJobsToEmployeesIfNecessary(cargo, employeesThatDontHaveDefaultJob, allJobs);
            }

            // One query for all rows without a default job, run after the loop.
            if (employeesThatDontHaveDefaultJob.Count > 0)
            {
                List<MiniJobRegistrationCargo> prevDayJobs = _rs.GetPreviousJobForEmployees(employeesThatDontHaveDefaultJob, date, t);
                AssignPreviousJobsToEmployees(prevDayJobs, allDailyOverviewCargos, employeesThatDontHaveDefaultJob);
            }
        }

        /// <summary>
        /// Returns true when a bar's code is a job the user may see, or when an FE or B6 bar falls
        /// in a different minute from the B1 before it. Seconds are removed before comparing, so a
        /// B1 at 08:00:30 and an FE at 08:00:45 match and do not count, while an FE at 08:15
        /// returns true. Unless isPast is true, only bars starting before currentTime are read.
        /// </summary>
        private bool CheckIfEmployeeHasAssignedRegistrations(List<DagligStemplingBarCargo> bars, Dictionary<long, string> jobNrAndNameMap, DateTime currentTime, bool isPast)
        {
            DateTime firstRegForCurrentDay = default(DateTime);
            foreach (var bar in !isPast ? bars.Where(bar => bar.Start < currentTime).ToList() : bars) // isPast == true, does not filter on time
            {
                var currentType = bar.OriginalRegistrationType;

                if (currentType != null)
                {
                    if (currentType.Equals("B1"))
                    {
                        firstRegForCurrentDay = bar.Start.AddSeconds(-bar.Start.Second);
                    }
                    if (currentType.Equals("FE") || currentType.Equals("B6"))
                    {
                        if (firstRegForCurrentDay != default(DateTime) && DateTime.Compare(bar.Start.AddSeconds(-bar.Start.Second), firstRegForCurrentDay) != 0)
                        {
                            return true;
                        }
                        // Reset after each FE or B6, so only the first one after a B1 is compared
                        // with it.
                        firstRegForCurrentDay = default(DateTime);
                    }

                    // Every bar's code is looked up, with Convert.ToInt64 turning a null code into
                    // 0.
                    var hasRegistrationInMap = jobNrAndNameMap.ContainsKey(Convert.ToInt64(bar.StempletKode));
                    if (hasRegistrationInMap)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Sets the row's active job from the latest FE bar, by end time, whose job the user may
        /// see and that ended by a cut-off. The cut-off is the current time for today or a later
        /// date, and the day after the selected date for a past date. FE bars end one minute after
        /// the registration, so an FE at 09:00 counts only from 09:01 today. An existing
        /// ActiveJobData is updated, and its other fields are kept.
        /// </summary>
        private void SelectCurrentlyActiveChangeJobRegistrationIfExists(DagligAnsattOversiktCargo cargo, DateTime currentTime,
            DateTime selectedDate, Dictionary<long, string> jobNrNameMap)
        {
            var fetchingPrevDay = selectedDate.Date < currentTime.Date;
            var timeToFindRegistrationsBefore = currentTime;
            if (fetchingPrevDay)
            {
                timeToFindRegistrationsBefore = selectedDate.AddDays(1);
            }
            List<DagligStemplingBarCargo> changeJobRegistrations = cargo.StemplingBarListe
                .Where(bar => bar.OriginalRegistrationType == "FE"
                                 && bar.Slutt <= timeToFindRegistrationsBefore
                                 && (jobNrNameMap.ContainsKey(Convert.ToInt64(bar.StempletKode)))).ToList();

            if (changeJobRegistrations.Any())
            {
                DagligStemplingBarCargo mostRecentRegistration = changeJobRegistrations.OrderBy(bar => bar.Slutt).Last();

                // The filter above already required the job in the map, so this lookup yields a
                // name here.
                var jobToUse = jobNrNameMap.ContainsKey(Convert.ToInt64(mostRecentRegistration.StempletKode)) ? jobNrNameMap[Convert.ToInt64(mostRecentRegistration.StempletKode)] : null;
                if (jobToUse != null)
                {
                    if (cargo.ActiveJobData == null)
                    {
                        cargo.ActiveJobData = new ActiveJobData(true, jobToUse, mostRecentRegistration.StempletKode, null, null, false);
                    }
                    else
                    {
                        cargo.ActiveJobData.HasActiveJob = true;
                        cargo.ActiveJobData.JobName = jobToUse;
                        cargo.ActiveJobData.JobNr = mostRecentRegistration.StempletKode;
                    }
                }

            }
        }

        /// <summary>
        /// Asks the result service for positions outside the current list that work matching jobs.
        /// With access to all jobs, this is any unknown with a job or registrations on the date;
        /// otherwise it is those on the listed jobs. Without unknowns, the result is limited to the
        /// user's assigned positions.
        /// </summary>
        private List<long> FetchEmployeesForJobsMatchingFilters(ref List<long> positionsIdsToGetOverviewsFor, LongIdOgStrengListe listOfJobsByFilters,
             List<long> userAssignedPositionsAsPositionList, bool includeUnknownEmployees, DateTime date, bool accessToAllJobs, ITransactionHelper t)
        {
            List<long> positionIdsAndActivityOverride;

            if (accessToAllJobs)
            {
                positionIdsAndActivityOverride = _res.ListUnknownsWithAnyJobOrInRegistrationsOnDate(date, true, t).Except(positionsIdsToGetOverviewsFor).ToList();
            }
            else
            {
                positionIdsAndActivityOverride = _res.ListPositionIdsWhoAreOnJobsInListAndNotInPositionList(listOfJobsByFilters, positionsIdsToGetOverviewsFor, date, t, true);
            }


            if (!includeUnknownEmployees)
            {
                positionIdsAndActivityOverride = positionIdsAndActivityOverride.Where(userAssignedPositionsAsPositionList.Contains).ToList();
            }

            return positionIdsAndActivityOverride;
        }

        /// <summary>
        /// Copies the five pfield arrays into lists at indexes 0 to 4, with an empty list for an
        /// empty array. The arrays must be non-null, and GetSelectedPFieldFiltersForManagingUser
        /// sets all five.
        /// </summary>
        private List<List<string>> GetPfieldsAsPfieldList(SelectedPfields filteredPfields)
        {
            List<List<string>> pfilterListToCheckAgainst = new List<List<string>> { new List<string>(), new List<string>(),
                                                                new List<string>(), new List<string>(), new List<string>()};

            if (filteredPfields.Pfield1List.Length > 0)
            {
                pfilterListToCheckAgainst[0] = filteredPfields.Pfield1List.ToList();
            }

            if (filteredPfields.Pfield2List.Length > 0)
            {
                pfilterListToCheckAgainst[1] = filteredPfields.Pfield2List.ToList();
            }
            if (filteredPfields.Pfield3List.Length > 0)
            {
                pfilterListToCheckAgainst[2] = filteredPfields.Pfield3List.ToList();
            }
            if (filteredPfields.Pfield4List.Length > 0)
            {
                pfilterListToCheckAgainst[3] = filteredPfields.Pfield4List.ToList();
            }
            if (filteredPfields.Pfield5List.Length > 0)
            {
                pfilterListToCheckAgainst[4] = filteredPfields.Pfield5List.ToList();
            }

            return pfilterListToCheckAgainst;
        }

        /// <summary>
        /// For rows without a default job, takes the position's first FE registration from the
        /// previous-day list and sets it as the row's previous-day job with hasActiveJob true. Rows
        /// with none keep the ActiveJobData set just before.
        /// </summary>
        private void AssignPreviousJobsToEmployees(List<MiniJobRegistrationCargo> previousJobRegistrations,
            List<DagligAnsattOversiktCargo> allDailyOverviewCargos, List<long> employeesThatDontHaveDefaultJob)
        {
            foreach (var cargo in allDailyOverviewCargos.Where(cargo => employeesThatDontHaveDefaultJob.Contains(cargo.AnsattNr)))
            {
                long? prevDayJob = previousJobRegistrations
                    .FirstOrDefault(r => r.PositionId == cargo.AnsattNr && r.RegistrationType == "FE")?.RegistrationJobNr;
                if (prevDayJob != null)
                {
                    cargo.ActiveJobData = CreateActiveJobDataForCargo(prevDayJob.Value, true, true);
                }
            }
        }

        /// <summary>
        /// A position with any non-empty pfield gets hasActiveJob true and the first job whose five
        /// pfelt values equal its own, or job 0 when none matches. A position with all pfields
        /// empty is listed for the previous-day lookup and gets ActiveJobData without a job. Both
        /// use assigningForPreviousDay true.
        /// </summary>
        private void AssignDefaultJobsToEmployeesIfNecessary(DagligAnsattOversiktCargo cargo,
            List<long> employeesThatDontHaveDefaultJob, List<JobNrAndNameWithPfields> jobNrAndNameWithPfieldsList)
        {
            long jobId = 0;
            bool hasActiveJob = false;
            if (cargo.Pfield1 != "" || cargo.Pfield2 != "" || cargo.Pfield3 != "" || cargo.Pfield4 != "" || cargo.Pfield5 != "")
            {
                hasActiveJob = true;
                jobId = jobNrAndNameWithPfieldsList
                    .Where(j => j.Pfelt1Nr == cargo.Pfield1 && j.Pfelt2Nr == cargo.Pfield2 && j.Pfelt3Nr == cargo.Pfield3 && j.Pfelt4Nr == cargo.Pfield4 && j.Pfelt5Nr == cargo.Pfield5)
                    .Select(j => j.Nr)
                    .FirstOrDefault();
            }
            else
            {
                employeesThatDontHaveDefaultJob.Add(cargo.AnsattNr);
            }
            cargo.ActiveJobData = CreateActiveJobDataForCargo(jobId, hasActiveJob, true);
        }

        /// <summary>
        /// Puts the job number, as a string, in the fifth constructor argument when
        /// assigningForPreviousDay is true and in the third otherwise; job 0 leaves both empty.
        /// </summary>
        private ActiveJobData CreateActiveJobDataForCargo(long jobNr, bool hasActiveJob, bool assigningForPreviousDay)
        {
            var hasActiveJobToUse = hasActiveJob;

            if (assigningForPreviousDay)
            {
                if (jobNr == 0)
                {
                    return new ActiveJobData(hasActiveJob, null, null, null, null, hasActiveJobToUse);
                }
                else
                {
                    return new ActiveJobData(hasActiveJob, null, null, null, jobNr.ToString(), hasActiveJobToUse);
                }
            }
            else
            {
                if (jobNr == 0)
                {
                    return new ActiveJobData(hasActiveJob, null, null, null, null, hasActiveJobToUse);
                }
                else
                {
                    return new ActiveJobData(hasActiveJob, null, jobNr.ToString(), null, null, hasActiveJobToUse);
                }
            }
        }


        /// <summary>
        /// Int32.MinValue as avdelingNr selects all departments in the internal overload.
        /// </summary>
        public List<ResepsjonStatusCargo> HentResepsjonListe(string brukerId, bool includeUnassignedPositions = false)
        {
            return HentResepsjonListe(brukerId, Int32.MinValue, includeUnassignedPositions, null);
        }

        public List<ResepsjonStatusCargo> HentResepsjonListe(string brukerId, int avdelingNr, bool includeUnassignedPositions = false)
        {
            return HentResepsjonListe(brukerId, avdelingNr, includeUnassignedPositions, null);
        }


        /// <summary>
        /// Reads the current status rows for the positions, in an own transaction when none is
        /// given.
        /// </summary>
        internal List<ResepsjonStatusCargo> ListAnsattStatus(List<long> positionIds, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { positionIds, transaction });
            List<ResepsjonStatusCargo> toReturn;
            ResepsjonSqlDB sqlDb = new ResepsjonSqlDB();
            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);

            try
            {
               toReturn = sqlDb.ListAnsattStatus(positionIds, t);
            }
            catch (Exception e)
            {
                Log.TraceCatch("En feil oppsto ved henting av status til ansatte", e);
                if (transaction == null)
                    t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null)
                    t.FinalizeTransaction();
            }
            Log.TraceExit(toReturn);
            return toReturn;
        }

        /// <summary>
        /// One cache entry per username.
        /// </summary>
        private static string GetCacheKeyForUsername(string username)
        {
            return "Reception_Service_Cache_" + username;
        }

        /// <summary>
        /// Drops the user's cached status list, so the next cached call reloads it.
        /// </summary>
        public static void ClearCacheForUsername(string username)
        {
            var key = GetCacheKeyForUsername(username);
            _memoryCache.Remove(key);
        }

        public List<ResepsjonStatusCargo> ListStatusCargosForAssignedPositionsWithCaching(string username,
            List<int> departments, bool includeUnassignedPositions, bool emptyCache, int nrOfItemsToTake, int currentIndex)
        {
            return ListStatusCargosForAssignedPositionsWithCaching(username, departments, includeUnassignedPositions, emptyCache, nrOfItemsToTake, currentIndex, null);
        }

        /// <summary>
        /// Returns the user's status rows from the shared cache and then narrows them to the
        /// requested departments. It reloads them from HentResepsjonListe for all departments when
        /// the cache is empty, holds an empty list, or emptyCache is set. The key is the username
        /// alone, so departments and includeUnassignedPositions do not select separate entries.
        /// </summary>
        internal List<ResepsjonStatusCargo> ListStatusCargosForAssignedPositionsWithCaching(string username,
            List<int> departments, bool includeUnassignedPositions, bool emptyCache, int nrOfItemsToTake, int currentIndex,
            ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { username, departments, includeUnassignedPositions, emptyCache, nrOfItemsToTake, currentIndex, transaction });
            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);
            try
            {

                var key = GetCacheKeyForUsername(username);

                var resepsjonsStatusListe = new List<ResepsjonStatusCargo>();

                // emptyCache forces a reload by removing the entry first.
                if (emptyCache)
                {
                    _memoryCache.Remove(key);
                }
                else
                {
                    resepsjonsStatusListe = (List<ResepsjonStatusCargo>)_memoryCache.Get(key);
                }

                if (resepsjonsStatusListe == null || resepsjonsStatusListe.Count == 0)
                {
                    resepsjonsStatusListe = HentResepsjonListe(username, Int32.MinValue, includeUnassignedPositions, t);

                    // Stored with an absolute expiry 15 minutes from now.
                    _memoryCache.Add(key, resepsjonsStatusListe, new CacheItemPolicy
                    {
                        AbsoluteExpiration = DateTimeOffset.UtcNow.AddMinutes(15)
                    });
                }

                // A department list containing -1 means all departments; otherwise rows are
                // matched on AvdelingNr. Example: [3, 7] keeps rows of departments 3 and 7.
                var avdelingListeRestultat = departments.Contains(-1)
                    ? resepsjonsStatusListe
                    : resepsjonsStatusListe
                        .Where(x => departments.Contains(x.AvdelingNr))
                        .ToList();

                Log.TraceExit(avdelingListeRestultat);
                return avdelingListeRestultat;
            }
            catch (Exception e)
            {
                Log.TraceCatch("Failure listing status cargos for assigned positions and selected departments with caching", e);
                if (transaction == null)
                    t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null)
                    t.FinalizeTransaction();
            }
            
        }

        /// <summary>
        /// True for the listed registration types and false for anything else, including null or
        /// empty. SetAbsenceDataInStatusCargoList leaves rows of these types untouched.
        /// </summary>
        private bool IsPresenceRegistration(string stempType)
        {
            if (string.IsNullOrEmpty(stempType))
                return false;

            switch (stempType)
            {
                case "B1":   // InnStempling
                case "B6":   // InnStemplingOvertid
                case "FA":   // InnStemplingTreMedJobb
                case "CA":   // InnStemplingLonnsTillegg
                case "FC":   // InnStemplingJobb
                case "FE":   // InnStemplingByttJobb
                case "FH":   // InnStemplingArbeidsordre
                case "F0":   // Fradrag
                case "KS":   // KostnadsstedEndret
                case "CB":   // ByttKostnadsSted
                    return true;
                default:
                    return false;
            }
        }
        /// <summary>
        /// Rewrites in place the status rows that are not presence types but carry an absence code
        /// or deviation number, turning them into B5 rows. Code and dates come from the planned
        /// absence when FravaerskodeID is set and from the deviation otherwise. Example: a B2 row
        /// with AvvikNr 4 and no absence code becomes B5 with StempKode 4 and the deviation's
        /// dates.
        /// </summary>
        private void SetAbsenceDataInStatusCargoList(List<ResepsjonStatusCargo> statusCargos)
        {
            foreach (var statusCargo in statusCargos.Where(x => IsPresenceRegistration(x.StempType) == false &&
                     (x.FravaerskodeID > 0 || x.AvvikNr > 0)).ToList())
            {
                if (statusCargo.FravaerskodeID > 0)
                {
                    statusCargo.StempType = "B5"; // OutStempling
                    statusCargo.StempKode = statusCargo.FravaerskodeID;
                    statusCargo.DatoTid = statusCargo.PlanlagtFraDato;
                    statusCargo.ReturDato = statusCargo.PlanlagtTilDato;
                }
                else if (statusCargo.AvvikNr > 0)
                {
                    statusCargo.StempType = "B5";
                    statusCargo.StempKode = statusCargo.AvvikNr;
                    statusCargo.DatoTid = statusCargo.AvvikFraDato;
                    statusCargo.ReturDato = statusCargo.AvvikTilDato;
                }
            }
        }

        /// <summary>
        /// Loads the status rows for all the user's positions or for one department, keeps one row
        /// per position, the one with the latest DatoTid, and applies the absence rewrite. With
        /// equal latest times, the first row in query order wins, since OrderByDescending is
        /// stable.
        /// </summary>
        internal List<ResepsjonStatusCargo> HentResepsjonListe(string brukerId, int avdelingNr, bool includeUnassignedPositions, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { brukerId, avdelingNr, transaction });
            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);
            try
            {
                // includeUnassignedPositions is used only by the all-departments query.
                var resultList = avdelingNr == Int32.MinValue
                    ? _sqlDb.ResepsjonStatusAlle(brukerId, includeUnassignedPositions, t).GroupBy(x => x.AnsattNr).ToList()
                    : _sqlDb.ResepsjonStatusAvdeling(brukerId, avdelingNr, t).GroupBy(x => x.AnsattNr).ToList();

                List<ResepsjonStatusCargo> newResultList = new List<ResepsjonStatusCargo>();

                foreach (var group in resultList)
                {
                    if (group.Count() > 1)
                    {
                        var latest = group.OrderByDescending(x => x.DatoTid).First();
                        newResultList.Add(latest);
                    }
                    else
                    {
                        newResultList.Add(group.First());
                    }
                }

                SetAbsenceDataInStatusCargoList(newResultList);

                Log.TraceExit(newResultList);
                return newResultList;
            }
            catch (Exception e)
            {
                Log.TraceCatch("En feil oppsto ved henting av resepsjonliste til bruker. BrukerId: " + brukerId, e);
                if (transaction == null)
                    t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null)
                    t.FinalizeTransaction();
            }

        }
    }
}
