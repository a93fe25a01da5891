/*
 * Loads everything a calculation run reads and writes back what it produces, all through the
 * transaction it is given. Global data is loaded once per manager under a lock, then kept together
 * with the date range it covers: schemes, codes, rules, calendars and system values. Position data
 * is read fresh on each call, with a week of history, the day after the range, and a longer window
 * for absences. SaveResults then replaces the stored rows for the calculated range, table by
 * table, and approved days keep their registration pairs and job rows. SaveMpsEntries matches the
 * new MPS entries against those already transferred, and each named load or save step records its
 * time in milliseconds.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Calmeria.Cargo;
using Calmeria.Cargo.AbsenceCheck;
using Calmeria.Cargo.Ansatt;
using Calmeria.Cargo.Beregning;
using Calmeria.Cargo.Felles;
using Calmeria.Cargo.Fravaer;
using Calmeria.Cargo.Grunndata;
using Calmeria.Cargo.Kalender;
using Calmeria.Cargo.Mps;
using Calmeria.Cargo.Registrering;
using Calmeria.DataAccess;
using Calmeria.DataAccess.AbsenceCheck;
using Calmeria.DataAccess.Fravaer;
using Calmeria.DataAccess.Grunndata;
using Calmeria.DataAccess.Kalender;
using Calmeria.DataAccess.Mps;
using Calmeria.DataAccess.Resultat;
using Calmeria.DataAccess.ShiftPlan;
using SupportLibrary.Data;
using SupportLibrary.Exceptions;
using SupportLibrary.SupportLib;

namespace Calmeria.Service.Beregning
{
    /// <summary>
    /// Loading the calculation data and saving the results, through the data access classes.
    /// </summary>
    public partial class CalculationManager
    {
        /// <summary>Days of results, registrations and employee days loaded before the first day calculated (yesterday's balances, the week so far).</summary>
        private const int DaysOfHistory = 7;

        /// <summary>Days of absence history loaded before the first day calculated (17 weeks, the sick leave periods).</summary>
        private const int DaysOfAbsenceHistory = 119;

        /// <summary>Days of calendar data loaded around the days calculated (the schemes of the day before and after).</summary>
        private const int DaysOfCalendarMargin = 7;

        /// <summary>
        /// Table names passed to ListMultipleAbsenceCodes when the globals are loaded; the two
        /// resulting lists are the last two arguments of CalculationGlobals.
        /// </summary>
        private const string SelfDeclaredSickLeaveCodeTable = "self_declared_sickleave_code";
        private const string SickLeaveCodeTable = "sickleave_code";

        /// <summary>
        /// Guards _globals and its two range fields together, so no caller sees a cache whose range
        /// fields do not match it, and only one load runs at a time.
        /// </summary>
        private readonly object _globalsLock = new object();
        /// <summary>
        /// Shared by every caller of GetGlobals on this manager and null until the first call;
        /// _globalsFrom and _globalsTo hold the range it was loaded for.
        /// </summary>
        private CalculationGlobals _globals;
        private DateTime _globalsFrom;
        private DateTime _globalsTo;

        /// <summary>
        /// Fills the calculation schemes with their times, extras and reduced extras, by scheme number.
        /// </summary>
        partial void LoadCalculationSchemes(ITransactionHelper transaction, Dictionary<int, CalculationFormWithRelationsCargo> schemes);

        /// <summary>
        /// The global data for the dates, loaded once and loaded again only when a later call needs
        /// dates outside those loaded.
        /// </summary>
        private CalculationGlobals GetGlobals(DateTime fromDate, DateTime toDate, ITransactionHelper transaction)
        {
            lock (_globalsLock)
            {
                // A reload is needed only on the first call or when the request reaches past
                // either end of the loaded range; a range inside it reuses the cache as it is.
                if (_globals == null || fromDate < _globalsFrom || toDate > _globalsTo)
                {
                    // The new range is the union of the old range and the requested one, so
                    // earlier callers' dates stay covered. Example: with days 1–10 loaded, a
                    // request for 5–15 reloads 1–15, and a later request for 3–8 loads nothing.
                    var from = _globals == null || fromDate < _globalsFrom ? fromDate : _globalsFrom;
                    var to = _globals == null || toDate > _globalsTo ? toDate : _globalsTo;
                    // The range fields change only after LoadGlobals returns, so a load that
                    // throws leaves the old cache and its range in place.
                    _globals = LoadGlobals(from, to, transaction);
                    _globalsFrom = from;
                    _globalsTo = to;
                }
                // All callers get the same instance; a reload replaces the field but not the
                // instances already handed out.
                return _globals;
            }
        }

        private CalculationGlobals LoadGlobals(DateTime fromDate, DateTime toDate, ITransactionHelper transaction)
        {
            Log.TraceEntry(fromDate, toDate);
            var timing = new ConcurrentDictionary<string, double>();
            // Runs one load and records its elapsed milliseconds under the given name, and a
            // second load with the same name overwrites the first time. The same dictionary goes
            // to CalculationGlobals and to the exit trace.
            T Timed<T>(string name, Func<T> load)
            {
                var stopwatch = Stopwatch.StartNew();
                var value = load();
                timing[name] = stopwatch.Elapsed.TotalMilliseconds;
                return value;
            }

            var t = transaction;
            var grunndata = new GrunndataSqlDb();
            var beregningskjema = new BeregningskjemaSqlDB();
            var kalender = new KalenderSqlDB();
            // Calendar rows are read from seven days before fromDate to seven days after toDate;
            // for example, days 10–12 read days 3–19.
            var calendarDates = new DateTimeInterval(fromDate.AddDays(-DaysOfCalendarMargin), toDate.AddDays(DaysOfCalendarMargin), false);

            // LoadCalculationSchemes is a partial method. If no part of the class implements it,
            // the call is dropped and the dictionary stays empty, which is the case the warning
            // below reports.
            var schemes = Timed("Schemes", () =>
            {
                var loaded = new Dictionary<int, CalculationFormWithRelationsCargo>();
                LoadCalculationSchemes(t, loaded);
                return loaded;
            });
            if (schemes.Count == 0)
            {
                Log.Warn("No calculation schemes were loaded; every day calculated will stop for want of a scheme.");
            }

            // Read once and used for two constructor arguments below, each a dictionary keyed by
            // absence number; ToDictionary throws if two rows share an AbsenceNr.
            var absenceCalculations = Timed("AbsenceCalculations", () => beregningskjema.ListAbsenceCalculationCargoes(t));
            var calendars = Timed("Calendars", () => kalender.ListCalenderCargos(t).Values.ToDictionary(x => x.KalenderNr));
            // For each calendar number, its data rows are grouped by the date part, so a day's
            // rows can be found by date alone.
            var calendarData = Timed("CalendarData", () => calendars.Keys.ToDictionary(x => x, x => kalender
                .ListKalenderData(x, calendarDates.Start.Year, calendarDates.Start, calendarDates.End, t)
                .GroupBy(d => d.Dato.Date).ToDictionary(d => d.Key, d => d.ToList())));
            // Keyed by date, so two year-calendar rows on the same date make ToDictionary throw.
            var yearCalendar = Timed("YearCalendar", () => kalender.ListYearCalendarBetweenDates(calendarDates, t).ToDictionary(x => x.Dato.Date));
            // FsId is cast to EgenmeldingsTypeEnum to key the checks by self-declaration type, and
            // a duplicate FsId throws.
            var absenceChecks = Timed("AbsenceChecks", () => new AbsenceCheckSqlDb().GetAbsenceCheckValues(t).ToDictionary(x => (EgenmeldingsTypeEnum)x.FsId));
            var absenceCodeTables = new FravaersSjekkSqlDB();

            // CalculationGlobals takes its arguments by position, so each list must go in the slot
            // its constructor expects for that list.
            var globals = new CalculationGlobals(fromDate, timing,
                schemes,
                Timed("BreakRules", () => grunndata.ListBreakRestrictions(t)),
                absenceCalculations.ToDictionary(x => x.AbsenceNr),
                Timed("AbsenceCodes", () => new GeneriskIdOgCargoListe<int, FravaerskodeCargo>(new FravaerskodeSqlDB().ListAbsenceCodesInListOrAll(null, t), true)),
                Timed("Categories", () => grunndata.ListKategorierAlle(t)),
                calendars,
                calendarData,
                yearCalendar,
                Timed("OvertimeCodes", () => grunndata.ListOvertimeCodes(t)),
                Timed("SystemValues", () => grunndata.ListWtSystemValuesByKeysOrAll(null, t)),
                Timed("WageGroups", () => grunndata.ListWageGroupsInListOrAll(null, t)),
                Timed("MinMaxRules", () => grunndata.ListMinMaks(t)),
                Timed("RoundingRules", () => grunndata.ListRoundingOff(t)),
                Timed("FlexTimeRules", () => beregningskjema.ListFlexTimeCalculationCargoes(t)),
                absenceCalculations.ToDictionary(x => x.AbsenceNr),
                Timed("Parts", () => grunndata.ListDeler(t)),
                Timed("OvertimeRules", () => grunndata.ListOtRule(t)),
                Timed("OvertimeGeneralRules", () => grunndata.ListOtGeneralRule(t)),
                Timed("OvertimeDayTypes", () => grunndata.ListOtDayType(t)),
                Timed("OvertimeRuleZones", () => grunndata.ListOtRuleZone(t)),
                Timed("SumCategories", () => grunndata.ListSumKategori(t).GroupBy(x => x.HovedNr).ToDictionary(x => x.Key, x => x.ToList())),
                absenceChecks,
                Timed("ReducedExtras", () => beregningskjema.GetReducedExtraList(t).GroupBy(x => x.SkjemaNr).ToDictionary(x => x.Key, x => x.ToList())),
                Timed("Periods", () => PeriodSqlDb.ListPeriods(t).Values.ToList()),
                Timed("DivergingCycles", () => new BalanceRoundingOffSqlDB().GetDivergingCycle(t)),
                Timed("BalanceRoundings", () => new BalanceRoundingOffSqlDB().GetBalanceRoundingOffList(t).GroupBy(x => x.LonnsgruppeNr).ToDictionary(x => x.Key, x => x.ToList())),
                Timed("Companies", () => new FirmaSqlDB().ListFirm(t)),
                Timed("SelfDeclaredSickLeaveCodes", () => absenceCodeTables.ListMultipleAbsenceCodes(SelfDeclaredSickLeaveCodeTable, t)),
                Timed("SickLeaveCodes", () => absenceCodeTables.ListMultipleAbsenceCodes(SickLeaveCodeTable, t)));

            Log.TraceExit(timing);
            return globals;
        }

        /// <summary>
        /// The position with its relations and its calculation data for the days, with history before
        /// them and the day after (shifts over midnight).
        /// </summary>
        /// <param name="previousPositionInChain">When the first day is the position's start, the chain's
        /// previous position, whose results of the day before are the starting balances.</param>
        private static PositionData LoadPositionData(EmployeeCargo employee, EmployeePositionCargo position, DateTime fromDate, DateTime toDate, bool isOnline,
            EmployeePositionCargo previousPositionInChain, ITransactionHelper t)
        {
            var positionId = position.PositionId;
            Log.TraceEntry(positionId, fromDate, toDate, isOnline);
            // A one-element list, because several of the reads below take a list of positions.
            var positions = new List<long> { positionId };
            // Example: for days 10–12, registrations, results, employee days and the other per-day
            // data are read from day 3 to day 13, and absence rows from day -109.
            var dataFrom = fromDate.AddDays(-DaysOfHistory);
            var dataTo = toDate.AddDays(1);
            var absenceFrom = fromDate.AddDays(-DaysOfAbsenceHistory);

            var ansattDb = new AnsattSqlDB();
            var registreringDb = new RegistreringSqlDB();
            var resultatDb = new ResultatKorreksjonSqlDb();
            var jobbDb = new JobbSqlDB();

            // The pfield filters are reshaped into triples of position id, pfield type as text and
            // filter value, the same layout SaveEmployeePositionPfieldFilter stores.
            var pfieldFilters = ansattDb.ListPfieldFiltersForPositionsInList(positions, t).SelectMany(x => x.Value)
                .Select(x => new Triple<long, string, string>(positionId, x.PfieldType.ToString(), x.FilterValue));
            // Read once and used twice: in the position's relations and as a separate list in
            // PositionData.
            var employeeTillegg = ansattDb.ListAnsattTillegg(positionId, t);
            var positionWithRelations = new EmployeePositionCargoWithRelations(position,
                new RelationValueList<long, string, string>(pfieldFilters),
                ansattDb.ListAnsattKalender(positionId, t),
                new ShiftPlanSqlDb().GetEmployeeShiftPlans(positionId, t),
                ansattDb.ListAnsattLonnsgruppe(positionId, t),
                ansattDb.ListFastOvertidskode(positionId, t),
                ansattDb.ListAnsattKSted(positionId, t),
                ansattDb.ListAnsattJobb(positionId, t),
                employeeTillegg,
                ansattDb.ListPositionSubGroups(positionId, t));

            var dailyResults = resultatDb.ListDagligResultaterByDay(positionId, dataFrom, dataTo, t, filterDataByComingFrom: false);
            // The previous position's results for the day before are used only when this position
            // has no results of its own for that day; its own results win.
            if (previousPositionInChain != null)
            {
                var dayBefore = fromDate.AddDays(-1);
                var previousResults = resultatDb.ListDagligResultaterByDay(previousPositionInChain.PositionId, dayBefore, dayBefore, t, filterDataByComingFrom: false);
                if (previousResults.TryGetValue(dayBefore, out var results) && !dailyResults.ContainsKey(dayBefore))
                {
                    dailyResults.Add(dayBefore, results);
                }
            }

            // A position with no employee days in the range gets an empty dictionary below, not a
            // missing one.
            var ansattDato = registreringDb.ListAnsattDatoForPositionsInInterval(positions, dataFrom, dataTo, t);

            // PositionData also takes its arguments by position. Absences and deviations reach
            // back to absenceFrom, while the other per-day lists start at dataFrom, and a missing
            // AnsattData row becomes an empty cargo.
            return new PositionData(positionWithRelations,
                registreringDb.ListRegistrationsForPositionBetweenDates(positionId, dataFrom, dataTo, t).GroupBy(x => x.Dato.Date).ToDictionary(x => x.Key, x => x.ToList()),
                registreringDb.ListRegistrationJobsForPositionBetweenDates(positionId, dataFrom, dataTo, t),
                new FravaersPlanSqlDB().ListPlannedAbsencesOrderedByStartDate(positions, t, true),
                ansattDato.TryGetValue(positionId, out var days) ? days : new Dictionary<DateTime, AnsattDatoCargo>(),
                dailyResults,
                registreringDb.ListAnsattDatoJobbForPosition(positionId, dataFrom, dataTo, t).GroupBy(x => x.Dato.Date).ToDictionary(x => x.Key, x => x.ToList()),
                new AvvikSqlDB().ListAnsattAvvikForPositionInDateRange(positionId, absenceFrom, dataTo, t),
                new AnsattTilordningSqlDB().ListAnsattAvvikKalenderForPositionInDateRange(positionId, dataFrom, dataTo, t),
                new TilleggSqlDB().ListTilleggForPositionInDateRange(positionId, dataFrom, dataTo, t).GroupBy(x => x.Dato.Date).ToDictionary(x => x.Key, x => x.ToList()),
                resultatDb.ListResultatKorreksjonForPosition(positionId, dataFrom, dataTo, t).GroupBy(x => x.Dato.Date).ToDictionary(x => x.Key, x => x.ToList()),
                employeeTillegg.ToList(),
                new FravaerSqlDB().ListCalculatedAbsences(positions, new DateTimeInterval(absenceFrom, dataTo, false), t),
                new MpsSqlDb().ListTransferredMpsEntriesByPositionIdAndDate(positionId, dataFrom, dataTo, t),
                jobbDb.ListStempParForPosition(positionId, dataFrom, dataTo, t),
                jobbDb.ListStempParResultaterForPosition(positionId, dataFrom, dataTo, t),
                GetFixedJob(position, jobbDb, t),
                employee,
                ansattDb.HentAnsattData(position.EmployeeId, t) ?? new AnsattDataCargo(),
                isOnline);
        }

        /// <summary>
        /// The job the position's own P-fields point at (the fixed job), or null when they are empty or no job matches.
        /// </summary>
        private static long? GetFixedJob(EmployeePositionCargo position, JobbSqlDB jobbDb, ITransactionHelper t)
        {
            // A position whose own P-fields are empty has no fixed job, and no job query is made.
            if (position.NoPfields)
            {
                return null;
            }
            var jobs = jobbDb.ListJobberMedPfelter(position.Pfield1Id, position.Pfield2Id, position.Pfield3Id, position.Pfield4Id, position.Pfield5Id, true, t);
            // When several jobs match, the first key in the returned collection's order is taken.
            return jobs.Count > 0 ? jobs.Keys.First() : null;
        }

        /// <summary>
        /// Saves what the days calculated produced, in the given transaction. Days that are approved keep
        /// their registration pairs and job days.
        /// </summary>
        private static void SaveResults(PositionData positionData, CalculationResultCargo cargo, CalculationGlobals globals, ITransactionHelper t)
        {
            // startDate to endDate is the range that was calculated, and each range delete below
            // is limited to it.
            var positionId = positionData.Position.PositionId;
            var startDate = cargo.StartOfCalculationDate;
            var endDate = cargo.CalculationDate;
            var results = cargo.CalculationResultsMap.Values.ToList();
            // Timings go into the cargo's own PersistanceResults dictionary, so the caller can
            // read them after the save.
            var timing = cargo.PersistanceResults.TimingInMs;
            void Timed(string name, Action save)
            {
                var stopwatch = Stopwatch.StartNew();
                save();
                timing[name] = stopwatch.Elapsed.TotalMilliseconds;
            }
            Log.TraceEntry(positionId, startDate, endDate);

            var registreringDb = new RegistreringSqlDB();
            var jobbDb = new JobbSqlDB();
            var tilleggDb = new TilleggSqlDB();
            // Holds only the days in the range that have a loaded employee day with Godkjent 0. A
            // day with no employee day loaded is not in the set, so its registration pairs are
            // neither deleted nor rewritten.
            var unapprovedDays = new HashSet<DateTime>(positionData.AnsattDatoListe
                .Where(x => x.Key >= startDate && x.Key <= endDate && x.Value.Godkjent == 0).Select(x => x.Key));

            Timed("Registrations", () =>
            {
                // Each registration the days produced is saved, and none is deleted first.
                foreach (var registration in results.SelectMany(x => x.Stemplinger).Cast<RegistreringCargo>())
                {
                    registreringDb.LagreRegistrering(registration, t);
                }
            });

            // Employee days first: the job days below belong to them.
            Timed("EmployeeDays", () =>
            {
                foreach (var ansattDato in results.SelectMany(x => x.AnsattDatoListe))
                {
                    registreringDb.LagreAnsattDato(ansattDato, t);
                }
            });

            Timed("DailyResults", () =>
            {
                // The daily results for the whole range are deleted and inserted again as one
                // batch, approved days included. An empty result set leaves the range with no
                // daily results.
                registreringDb.DeletePositionTimeDataDailyResults(positionId, startDate, endDate, t);
                var dailyResults = results.SelectMany(x => x.DagligResultat).ToList();
                if (dailyResults.Count > 0)
                {
                    new ResultatKorreksjonSqlDb().CalculationInsertDagligResultatBatch(dailyResults, t);
                }
            });

            Timed("RegistrationPairs", () =>
            {
                // Pair results are deleted before the pairs, and only on unapproved days, so
                // approved days keep both.
                if (unapprovedDays.Count > 0)
                {
                    jobbDb.DeleteStempParResultaterForPositionOnSpecificDates(positionId, unapprovedDays.ToList(), t);
                    jobbDb.DeleteStempParForPositionOnSpecificDates(positionId, unapprovedDays.ToList(), t);
                }
                // Only the unapproved days' new pairs and pair results are added, chosen by each
                // result's Date.
                foreach (var dayResults in results.Where(x => unapprovedDays.Contains(x.Date)))
                {
                    dayResults.StemplingsPar.ForEach(x => jobbDb.AddStempPar(x, t));
                    dayResults.StemplingsParResultater.ForEach(x => jobbDb.AddStempParResultat(x, t));
                }
            });

            Timed("JobDays", () =>
            {
                // Once the unapproved days' job rows are deleted, the rows still listed are those
                // of approved days.
                registreringDb.DeleteAnsattDatoJobbForPositionInRangeOnUnapprovedDays(positionId, startDate, endDate, t);
                var existing = new HashSet<(DateTime, long)>(registreringDb.ListAnsattDatoJobbForPosition(positionId, startDate, endDate, t).Select(x => (x.Dato.Date, x.JobbNr)));
                // Job days come from both the daily results and the pairs. existing.Add returns
                // false for a pair already seen, so each date and job is inserted only once and
                // none duplicates a kept row. Example: an approved day keeps (day 10, job 5), and
                // a result for the same pair adds nothing.
                var newJobDays = results.SelectMany(x => x.DagligResultat).Select(x => (x.Dato.Date, x.JobbNr))
                    .Union(results.SelectMany(x => x.StemplingsPar).Select(x => (x.Dato.Date, x.JobbNr)))
                    .Where(x => existing.Add(x))
                    .Select(x => new AnsattDatoJobbCargo
                    {
                        IsNew = true,
                        AnsattNr = positionId,
                        Dato = x.Item1,
                        JobbNr = x.Item2,
                        JobbKommerFra = (int)BeregningVerdierEnum.IkkeBeregnet
                    }).ToList();
                if (newJobDays.Count > 0)
                {
                    registreringDb.SaveAnsattDatoJobbCargosInList(newJobDays, t);
                }
            });

            Timed("PartWithdrawals", () =>
            {
                // Part withdrawals are replaced for the whole range, as the daily results are.
                tilleggDb.DeleteFromDelerUttakByPositionInRange(positionId, startDate, endDate, t);
                var withdrawals = results.SelectMany(x => x.DelerUttak).ToList();
                if (withdrawals.Count > 0)
                {
                    tilleggDb.SaveExtraCargosInList(withdrawals, t);
                }
            });

            // The MPS step takes the system values from the globals to find its visibility window.
            Timed("Mps", () => SaveMpsEntries(positionData, results, startDate, endDate, globals.WtSystemListe, t));

            Timed("Actions", () =>
            {
                var fravaersPlanDb = new FravaersPlanSqlDB();
                // SetEndDateOnPlannedAbsenceAction is the only action type handled here. Any other
                // type throws after the earlier steps have already written to the transaction.
                foreach (var action in results.SelectMany(x => x.Actions))
                {
                    if (!(action is SetEndDateOnPlannedAbsenceAction endPlannedAbsence))
                    {
                        throw new WinTidApplicationException("Unknown Calculation action type. (" + action.GetType().Name + ") - we don't know what to do with it!");
                    }
                    fravaersPlanDb.CalculationSetPlannedAbsenceEndDate(endPlannedAbsence.UnikId, endPlannedAbsence.NewEndDate, t);
                }
            });

            Log.TraceExit(timing);
        }

        /// <summary>
        /// Replaces the untransferred MPS entries of the unapproved days within the logging window. An
        /// entry already transferred that the new results no longer hold is cancelled by a negative copy.
        /// </summary>
        private static void SaveMpsEntries(PositionData positionData, List<CalculationResults> results, DateTime startDate, DateTime endDate,
            Dictionary<wtSystemNokkelEnum, WtSystemCargo> wtSystemListe, ITransactionHelper t)
        {
            // Results that differ by less than this count as the same entry; for example, 7.50
            // sent and 7.53 calculated.
            const double tolerance = 0.05;
            var earliestDate = startDate;
            // Without the mps_ber_ant_dager setting the window starts at startDate; with it, at
            // the later of startDate and today minus that many days. Example: 30 days with a
            // startDate 40 days back gives a window that starts 30 days back.
            if (wtSystemListe.TryGetValue(wtSystemNokkelEnum.mps_ber_ant_dager, out var visibility))
            {
                // A value that does not parse counts as 0: the window starts today.
                int.TryParse(visibility.Value, out var visibleDays);
                // DateTime.Today sets the window, not the dates being calculated.
                var visibleFrom = DateTime.Today.AddDays(-visibleDays);
                earliestDate = visibleFrom > startDate ? visibleFrom : startDate;
            }

            // Unlike the set in SaveResults, a day with no loaded employee day counts here as
            // unapproved and falls in the window.
            bool InWindow(DateTime date) => date >= earliestDate && date <= endDate
                && (!positionData.AnsattDatoListe.TryGetValue(date, out var day) || day.Godkjent == 0);

            var newEntries = results.SelectMany(x => x.MpsEntries).Where(x => InWindow(x.Date)).ToList();
            var updated = new List<MpsCargo>();
            // Each transferred entry in the window is matched against the new entries by date,
            // position, job and result.
            foreach (var sent in positionData.MpsListeOverSendte.Where(x => InWindow(x.Date)))
            {
                var same = newEntries.FirstOrDefault(x => x.Date == sent.Date && x.PositionId == sent.PositionId && x.JobId == sent.JobId && Math.Abs(x.Result - sent.Result) < tolerance);
                if (same != null)
                {
                    // A match means the sent entry still holds, so the new one is dropped and
                    // nothing is written for it.
                    newEntries.Remove(same);
                    continue;
                }
                // With no match, the sent entry is flagged NegativeSent and kept for an update,
                // and its negated copy goes in as a new, untransferred entry. Example: 7.5 sent
                // and 8.0 now gives rows of -7.5 and 8.0.
                sent.NegativeSent = true;
                var negative = sent.Copy();
                // SequenceId -1 marks an entry for insertion below.
                negative.SequenceId = -1;
                negative.Result = -negative.Result;
                negative.Quantity = -negative.Quantity;
                negative.Defects = -negative.Defects;
                negative.Transferred = false;
                newEntries.Add(negative);
                updated.Add(sent);
            }

            var mpsDb = new MpsSqlDb();
            // Untransferred rows on the window's unapproved days are removed before the inserts,
            // so a rerun over the same days does not add them twice.
            mpsDb.DeleteUntransferredMpsEntriesByPositionIdAndDateRangeOnUnapprovedDays(positionData.Position.PositionId, earliestDate, endDate, t);
            // Entries with SequenceId -1 are inserted; entries that carry a sequence id, and the
            // flagged sent entries, are updated.
            newEntries.Where(x => x.SequenceId == -1).ToList().ForEach(x => mpsDb.InsertMpsEntry(x, t));
            newEntries.Where(x => x.SequenceId != -1).Concat(updated).ToList().ForEach(x => mpsDb.UpdateMpsEntry(x, t));
        }
    }
}
