/*
 * Service-layer operations for calculation schemes: finding the calendars, calendar cycles,
 * holiday profiles, holiday shift profiles and employees that use a scheme; saving, checking and
 * deleting schema series; and helpers for Gantt time bars, selectable time types and audit-log
 * snapshots. Each public method except AdjustGantTimeList forwards to an internal overload with a
 * null transaction. The internal overload gets a helper from DataHelper.GetTransactionObject and
 * runs the data-layer call, mostly through the shared _beregningskjemaSqlDb. Only when it created
 * the helper itself does it abort the helper on failure and finalize it in finally. Passing an
 * existing ITransactionHelper lets several calls share one unit of work, which
 * SaveListOfSchemaSeries and ReCreateCalculationFormsUsingExtra use. The private helpers near the
 * end run their work as lambdas through DataHelper.TransactionWrapper, and AdjustGantTimeList
 * works purely in memory.
 */
namespace Calmeria.Service.Beregning
{
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using Calmeria.Cargo;
    using Calmeria.Cargo.Beregning;
    using Calmeria.Cargo.Felles;
    using Calmeria.DataAccess;
    using SupportLibrary.Data;
    using SupportLibrary.Exceptions;
    using SupportLibrary.Extensions;
    using SupportLibrary.Logging;

    /// <summary>
    ///     Servicen som administrerer alle funksjoner for Beregningstabeller / beregning_skjema
    /// </summary>
    public partial class BeregningskjemaService : AbstractService
    {
        /// <summary>
        /// Static trace logger shared by all instances; most transaction-handling methods here
        /// bracket their work with TraceEntry and TraceExit and report failures through TraceCatch
        /// before rethrowing.
        /// </summary>
        private static readonly ITraceLog Log = LogHelper.GetTraceLogger(typeof(BeregningskjemaService));

        /// <summary>
        /// Public length limits for a scheme's full name (80) and short name (9); being static
        /// readonly rather than const, they are read at run time and not copied into callers at
        /// compile time.
        /// </summary>
        public static readonly int MaxLengthForSchemeFullName = 80;
        public static readonly int MaxLengthForSchemeShortName = 9;

        /// <summary>
        /// Static string named as the error code for a scheme that is still in use when a delete is
        /// attempted.
        /// </summary>
        public static readonly string ErrorCodeSchemeInUse = "Cant delete a scheme in use";

        #region Metoder

        /// <summary>
        /// Makes room for gantCargo by removing or trimming the other bars in gantList that share
        /// its GantRow. gantCargo itself is neither added nor changed, and icon entries on either
        /// side are never touched. Changes are made in place, on gantList and on the cargo objects
        /// it holds.
        /// </summary>
        public void AdjustGantTimeList(
            RelationCargoList<CalculationGantTimeCargo> gantList,
            CalculationGantTimeCargo gantCargo)
        {
            // Enumerates a new RelationCargoList built from gantList instead of gantList itself,
            // so removing from gantList inside the loop does not modify the collection being
            // enumerated.
            foreach (CalculationGantTimeCargo ganttime in new RelationCargoList<CalculationGantTimeCargo>(gantList))
            {
                // Skips the entry when the new bar is an icon (which makes the whole call a
                // no-op), when the existing entry is an icon, when it sits in another Gantt row,
                // or when it is the new bar itself, so a bar never trims against itself.
                if (gantCargo.IsIcon || ganttime.IsIcon || ganttime.GantRow != gantCargo.GantRow || ganttime == gantCargo)
                {
                    continue;
                }

                // Same effective start and same effective end: the new bar covers exactly this
                // one, so the existing bar is dropped from the original list rather than trimmed.
                if (NewGantSupliesCurrentGant(ganttime, gantCargo))
                {
                    gantList.Remove(ganttime);
                }
                else if (NewGantStartOverlappedCurrentGant(ganttime, gantCargo))
                {
                    // Start-overlap branch. If both bars begin at the same time and day, the
                    // existing bar keeps its tail and now starts where the new one ends; otherwise
                    // it keeps its head. Example: existing 08:00–16:00 and new 08:00–12:00 on day
                    // 1 leaves 12:00–16:00. Time and day are always assigned as a pair from the
                    // same end of gantCargo so the position stays consistent.
                    if (ganttime.StartTime == gantCargo.StartTime && ganttime.StartDay == gantCargo.StartDay)
                    {
                        ganttime.StartTime = gantCargo.EndTime;
                        ganttime.StartDay = gantCargo.EndDay;
                    }
                    else
                    {
                        // Different starts: the existing bar is cut to end where the new bar
                        // starts. Example: existing 08:00–16:00 and new 12:00–18:00 reaching this
                        // branch leaves 08:00–12:00.
                        ganttime.EndTime = gantCargo.StartTime;
                        ganttime.EndDay = gantCargo.StartDay;
                    }
                }
                else if (NewGantEndOverlappedCurrentGant(ganttime, gantCargo))
                {
                    // End-overlap branch, mirroring the one above. Equal end time and day means
                    // the existing bar keeps its head and now ends where the new bar starts.
                    // Example: existing 08:00–16:00 and new 12:00–16:00 gives 08:00–12:00.
                    if (ganttime.EndTime == gantCargo.EndTime && ganttime.EndDay == gantCargo.EndDay)
                    {
                        ganttime.EndTime = gantCargo.StartTime;
                        ganttime.EndDay = gantCargo.StartDay;
                    }
                    else
                    {
                        // Different ends: the existing bar is pushed to start where the new bar
                        // ends. Example: existing 10:00–18:00 and new 06:00–12:00 reaching this
                        // branch leaves 12:00–18:00.
                        ganttime.StartTime = gantCargo.EndTime;
                        ganttime.StartDay = gantCargo.EndDay;
                    }
                }
            }
        }

        /// <summary>
        /// Returns true only when both the effective start and the effective end of the two bars
        /// are equal; any difference in either returns false.
        /// </summary>
        private bool NewGantSupliesCurrentGant(
            CalculationGantTimeCargo originalGantCargo,
            CalculationGantTimeCargo newGantCargo)
        {
            // The effective moment is the time plus (day number − 1) days, so day 1 adds nothing
            // and 08:00 on StartDay 3 becomes StartTime.AddDays(2). Because of this, 23:00 on day
            // 1 and 23:00 on day 2 compare unequal even though the times match.
            if (newGantCargo.StartTime.AddDays((int)newGantCargo.StartDay - 1)
                == originalGantCargo.StartTime.AddDays((int)originalGantCargo.StartDay - 1))
            {
                if (newGantCargo.EndTime.AddDays((int)newGantCargo.EndDay - 1)
                    == originalGantCargo.EndTime.AddDays((int)originalGantCargo.EndDay - 1))
                {
                    return true;
                }
            }

            return false;
        }

        public GeneriskIdOgVerdiListe<int, string> ListCalendarsUsedByCalculationForm(int calculationFormId)
        {
            // Passing null makes the internal overload open, and later finalize, its own
            // transaction.
            return ListCalendarsUsedByCalculationForm(calculationFormId, null);
        }

        public GeneriskIdOgVerdiListe<int, string> ListHolidayProfilesUsedByCalculationForm(int calculationFormId)
        {
            return ListHolidayProfilesUsedByCalculationForm(calculationFormId, null);
        }

        /// <summary>
        /// Chooses between two data-layer queries by the production flag of the current licence.
        /// The licence lookup and the query run on the same helper.
        /// </summary>
        internal GeneriskIdOgVerdiListe<int, string> ListCalendarsUsedByCalculationForm(
            int calculationFormId,
            ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { calculationFormId, transaction });

            GeneriskIdOgVerdiListe<int, string> respons;

            // GetTransactionObject returns the caller's transaction, or a new one when transaction
            // is null. The later blocks test transaction, not helper, so only a helper created
            // here is aborted or finalized here.
            ITransactionHelper helper = DataHelper.GetTransactionObject(transaction);

            // sjekk om bruker har produksjons lisens
            SikkerhetService sikkerhetService = new SikkerhetService();
            // The licence is read before the try block, through the same helper as the query, so
            // both are part of one unit of work.
            LisensCargo lisensCargo = sikkerhetService.HentLisens(helper);

            try
            {
                BeregningskjemaSqlDB db = new BeregningskjemaSqlDB();
                // Only a Produksjon flag equal to true selects the full query; any other value
                // uses the NoProduction variant.
                if (true == lisensCargo.Produksjon)
                {
                    respons = db.ListCalendarsUsedByCalculationForm(calculationFormId, helper);
                }
                else
                {
                    respons = db.ListCalendarsUsedByCalculationFormNoProduction(calculationFormId, helper);
                }
            }
            catch (Exception ex)
            {
                Log.TraceCatch("En feil oppsto ved henting  av CalendarsUsedByCalculationForm, calculationFormId =" + calculationFormId, ex);
                // Aborts only a transaction this method created; a caller-supplied transaction is
                // left for the caller to abort. FinalizeTransaction in finally still runs after
                // Abort.
                if (transaction == null)
                {
                    helper.Abort();
                }

                // A bare throw keeps the original stack trace for the caller.
                throw;
            }
            finally
            {
                // Finalizes on both success and failure, but only for an owned transaction, so a
                // caller's transaction stays open for its later calls.
                if (transaction == null)
                {
                    helper.FinalizeTransaction();
                }
            }

            // Reached only on success, because the catch block always rethrows.
            Log.TraceExit(respons);
            return respons;
        }

        public GeneriskIdOgVerdiListe<int, string> ListCalendarCyclesUsedByCalculationForm(int calculationFormId)
        {
            return ListCalendarCyclesUsedByCalculationForm(calculationFormId, null);
        }

        /// <summary>
        /// Same ownership pattern as the calendar lookup, but with no licence check: one query runs
        /// regardless of licence.
        /// </summary>
        internal GeneriskIdOgVerdiListe<int, string> ListCalendarCyclesUsedByCalculationForm(
            int calculationFormId,
            ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { calculationFormId, transaction });

            GeneriskIdOgVerdiListe<int, string> respons;

            ITransactionHelper helper = DataHelper.GetTransactionObject(transaction);

            try
            {
                respons = new BeregningskjemaSqlDB().ListCalendarCyclesUsedByCalculationForm(
                    calculationFormId,
                    helper);
            }
            catch (Exception ex)
            {
                Log.TraceCatch(
                    $"En feil oppsto ved henting av kalendere i kalender_syklus, beregningsskjema_nr = {calculationFormId}",
                    ex);
                if (transaction == null)
                {
                    helper.Abort();
                }

                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    helper.FinalizeTransaction();
                }
            }

            Log.TraceExit(respons);
            return respons;
        }

        /// <returns>List of <see cref="SchemeUsedByEmployeeCargo"/></returns>
        public List<SchemeUsedByEmployeeCargo> ListEmployeesUsedBySchemeId(int schemeId)
        {
            return ListEmployeesUsedBySchemeId(schemeId, transaction: null);
        }

        /// <summary>
        /// Unlike the calendar lookup, the licence's Produksjon flag is passed to the data layer as
        /// an argument instead of choosing between two queries.
        /// </summary>
        internal List<SchemeUsedByEmployeeCargo> ListEmployeesUsedBySchemeId(int schemeId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { schemeId, transaction });

            var helper = DataHelper.GetTransactionObject(transaction);

            // sjekk om bruker har produksjons lisens
            SikkerhetService sikkerhetService = new SikkerhetService();
            LisensCargo lisensCargo = sikkerhetService.HentLisens(helper);

            try
            {
                var respons = new BeregningskjemaSqlDB().ListEmployeesUsedBySchemeId(schemeId, lisensCargo.Produksjon, helper);

                // Tracing the exit inside the try block means it happens before finally finalizes
                // an owned transaction.
                Log.TraceExit(respons);
                return respons;
            }
            catch (Exception ex)
            {
                Log.TraceCatch("Failure fetching employees using the scheme id", ex);

                if (transaction == null)
                {
                    helper.Abort();
                }

                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    helper.FinalizeTransaction();
                }
            }
        }
        
        /// <summary>
        /// Holiday profiles are looked up with a single query and no licence check; failures are
        /// logged with the form id before cleanup.
        /// </summary>
        internal GeneriskIdOgVerdiListe<int, string> ListHolidayProfilesUsedByCalculationForm(
            int calculationFormId,
            ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { calculationFormId, transaction });

            GeneriskIdOgVerdiListe<int, string> respons;

            ITransactionHelper helper = DataHelper.GetTransactionObject(transaction);

            try
            {
                respons = new BeregningskjemaSqlDB().ListHolidayProfilesUsedByCalculationForm(
                    calculationFormId,
                    helper);
            }
            catch (Exception ex)
            {
                Log.TraceCatch("En feil oppsto ved henting  av HolidayProfilesUsedByCalculationForm, calculationFormId =" + calculationFormId, ex);
                if (transaction == null)
                {
                    helper.Abort();
                }

                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    helper.FinalizeTransaction();
                }
            }

            Log.TraceExit(respons);
            return respons;
        }

        public GeneriskIdOgVerdiListe<int, string> ListHolidayShiftProfilesUsedByCalculationForm(int calculationFormId)
        {
            return ListHolidayShiftProfilesUsedByCalculationForm(calculationFormId, transaction: null);
        }

        /// <summary>
        /// Same pattern, but the catch block has no TraceCatch: it only aborts an owned transaction
        /// and rethrows.
        /// </summary>
        internal GeneriskIdOgVerdiListe<int, string> ListHolidayShiftProfilesUsedByCalculationForm(int calculationFormId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { calculationFormId, transaction });

            ITransactionHelper helper = DataHelper.GetTransactionObject(transaction);

            GeneriskIdOgVerdiListe<int, string> liste;
            try
            {
                BeregningskjemaSqlDB db = new BeregningskjemaSqlDB();
                liste = db.ListHolidayShiftProfilesUsedByCalculationForm(calculationFormId, helper);
            }
            catch
            {
                if (transaction == null)
                {
                    helper.Abort();
                }

                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    helper.FinalizeTransaction();
                }
            }

            Log.TraceExit(liste);
            return liste;
        }
        
        /// <summary>
        /// Reloads each calculation form that uses the given extra, fills in its relations, and
        /// saves its zones and statics again. All forms are handled on one helper, so with an owned
        /// transaction a failure on any form aborts the work done for all of them.
        /// </summary>
        private void ReCreateCalculationFormsUsingExtra(int calculationExtrasId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { calculationExtrasId, transaction });
            ITransactionHelper helper = DataHelper.GetTransactionObject(transaction);
            try
            {
                // Time types are loaded once before the loop and reused for every form instead of
                // being fetched per iteration.
                var calculationTimeTypesCargoes = this.ListCalculationTimeTypesCargo(helper);
                foreach (int calculationFormId in this._beregningskjemaSqlDb.ListCalculationFormUsedByCalculationExtraId(calculationExtrasId, helper))
                {
                    var calculationFormCargo = this.HentBeregningsskjema(calculationFormId, helper);
                    // The relations cargo is built with its flag set to true.
                    // FillUpRelationsForCalculationForm returns the cargo to use next, so the
                    // result is reassigned before saving.
                    var calculationFormWithRelationCargo = new CalculationFormWithRelationsCargo(calculationFormCargo, true);
                    calculationFormWithRelationCargo = this.FillUpRelationsForCalculationForm(calculationFormWithRelationCargo, calculationTimeTypesCargoes, helper);
                    this.SaveZonesAndStaticsForCalculationForm(calculationFormWithRelationCargo, helper);
                }
            }
            catch (Exception ex)
            {
                Log.TraceCatch(ex);
                if (transaction == null)
                {
                    helper.Abort();
                }

                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    helper.FinalizeTransaction();
                }
            }
        }

        #endregion

        #region Schema Series

        // Get Data from repository
        public List<SchemaSeriesCargo> ListSchemaSeries()
        {
            return ListSchemaSeries(null);
        }

        /// <summary>
        /// cargo is either assigned by the data layer or the method throws, so a null return can
        /// only come from _beregningskjemaSqlDb.ListSchemaSeries itself.
        /// </summary>
        internal List<SchemaSeriesCargo> ListSchemaSeries(ITransactionHelper transaction)
        {
            Log.TraceEntry(transaction);

            List<SchemaSeriesCargo> cargo = null;

            ITransactionHelper helper = DataHelper.GetTransactionObject(transaction);

            try
            {
                cargo = _beregningskjemaSqlDb.ListSchemaSeries(helper);
            }
            catch (Exception ex)
            {
                Log.TraceCatch("An error occurred while getting schema series data", ex);
                if (transaction == null)
                {
                    helper.Abort();
                }

                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    helper.FinalizeTransaction();
                }
            }

            Log.TraceExit(cargo);
            return cargo;
        }

        public void SaveListOfSchemaSeries(List<SchemaSeriesCargo> cargoList)
        {
            SaveListOfSchemaSeries(cargoList, null);
        }

        /// <summary>
        /// Saves each series in list order inside one transaction. With an owned transaction, one
        /// failing item aborts the whole batch. An empty list saves nothing, but the owned
        /// transaction is still finalized.
        /// </summary>
        internal void SaveListOfSchemaSeries(List<SchemaSeriesCargo> cargoList, ITransactionHelper transaction)
        {
            Log.TraceEntry(cargoList, transaction);

            ITransactionHelper helper = DataHelper.GetTransactionObject(transaction);

            try
            {
                foreach (var cargo in cargoList)
                {
                    // Writes the returned id back so new entries carry their generated id. helper
                    // is never null here, so SaveSchemaSeries treats it as caller-owned and
                    // neither aborts nor finalizes per item.
                    cargo.SchemarSeriesID = SaveSchemaSeries(cargo, helper);
                }
            }
            catch (Exception ex)
            {
                if (transaction == null)
                {
                    helper.Abort();
                }

                Log.TraceCatch("Error while saving list of Schema Series.", ex);
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    helper.FinalizeTransaction();
                }
            }

            Log.TraceExit();
        }

        public long SaveSchemaSeries(SchemaSeriesCargo cargo)
        {
            return SaveSchemaSeries(cargo, null);
        }

        /// <summary>
        /// Inserts when IsNew and updates otherwise, returning an id in both cases: the data
        /// layer's new id for an insert, or the cargo's existing SchemarSeriesID for an update. The
        /// cargo's id property is not set here; SaveListOfSchemaSeries does that for its items.
        /// </summary>
        internal long SaveSchemaSeries(SchemaSeriesCargo cargo, ITransactionHelper transaction)
        {
            Log.TraceEntry(cargo, transaction);
            long resultId;

            ITransactionHelper helper = DataHelper.GetTransactionObject(transaction);

            try
            {
                if (cargo.IsNew)
                {
                    resultId = _beregningskjemaSqlDb.NewSchemaSeries(cargo, helper);
                }
                else
                {
                    _beregningskjemaSqlDb.UpdateSchemaSeries(cargo, helper);
                    resultId = cargo.SchemarSeriesID;
                }
            }
            catch (Exception ex)
            {
                if (transaction == null)
                {
                    helper.Abort();
                }

                Log.TraceCatch("Error while saving Schema Series.", ex);
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    helper.FinalizeTransaction();
                }
            }
            Log.TraceExit(resultId);
            return resultId;
        }

        public bool CheckIfSchemaSeriesIsInUse(long schemaSeriesId)
        {
            return CheckIfSchemaSeriesIsInUse(schemaSeriesId, null);
        }

        /// <summary>
        /// Returns the data layer's answer unchanged, inside the usual owned-or-joined transaction
        /// handling.
        /// </summary>
        internal bool CheckIfSchemaSeriesIsInUse(long schemaSeriesId, ITransactionHelper transaction)
        {
            Log.TraceEntry(schemaSeriesId, transaction);
            bool result;

            ITransactionHelper helper = DataHelper.GetTransactionObject(transaction);

            try
            {
                result = _beregningskjemaSqlDb.CheckIfSchemaSeriesIsInUse(schemaSeriesId, helper);
            }
            catch (Exception ex)
            {
                if (transaction == null)
                {
                    helper.Abort();
                }

                Log.TraceCatch("Error while checking for existence of schema Series:", ex);
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    helper.FinalizeTransaction();
                }
            }
            Log.TraceExit(result);
            return result;
        }

        public void DeleteSchemaSeries(long schemaSeriesId)
        {
            DeleteSchemaSeries(schemaSeriesId, null);
        }

        /// <summary>
        /// The delete is unconditional at this level; checking whether the series is in use is the
        /// separate CheckIfSchemaSeriesIsInUse call, which a caller can run on the same transaction
        /// first.
        /// </summary>
        internal void DeleteSchemaSeries(long schemaSeriesId, ITransactionHelper transaction)
        {
            Log.TraceEntry(schemaSeriesId, transaction);

            ITransactionHelper helper = DataHelper.GetTransactionObject(transaction);

            try
            {
                _beregningskjemaSqlDb.DeleteSchemaSeries(schemaSeriesId, helper);
            }
            catch (Exception ex)
            {
                if (transaction == null)
                {
                    helper.Abort();
                }

                Log.TraceCatch("Error while deleting schema series.", ex);
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    helper.FinalizeTransaction();
                }
            }
            Log.TraceExit();
        }

        public BeregningsskjemaListe ListSchemaSeriesByBruker(string brukerId)
        {
            return ListSchemaSeriesByBruker(brukerId, null);
        }

        /// <summary>
        /// Returns the user's series-based scheme list when a schema series is defined for
        /// brukerId, and otherwise falls back to ListCalculationSchemas. Both the check and the
        /// chosen query run on the same helper.
        /// </summary>
        internal BeregningsskjemaListe ListSchemaSeriesByBruker(string brukerId, ITransactionHelper transaction)
        {
            Log.TraceEntry(brukerId, transaction);

            ITransactionHelper helper = DataHelper.GetTransactionObject(transaction);

            BeregningsskjemaListe liste;
            try
            {
                // Example: a user with no defined series gets exactly the result of
                // ListCalculationSchemas(helper), the same as any other such user.
                if (true == this._beregningskjemaSqlDb.CheckIfSchemaSeriesIsDefined(brukerId, helper))
                {
                    liste = this._beregningskjemaSqlDb.ListSchemaSeriesByBruker(brukerId, helper);
                }
                else
                {
                    liste = ListCalculationSchemas(helper);
                }
            }
            catch (Exception ex)
            {
                Log.TraceCatch("En feil oppsto ved henting av Kalender", ex);
                if (transaction == null)
                {
                    helper.Abort();
                }

                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    helper.FinalizeTransaction();
                }
            }

            Log.TraceExit(liste);
            return liste;
        }

        #endregion

        public List<SchemeWithWorkingHoursCargo> ListSchemeWithWorkingHoursById(List<int> schemaIds)
        {
            return ListSchemeWithWorkingHoursById(schemaIds, transaction: null);
        }

        /// <summary>
        /// Thin transaction wrapper around ListSchemesWithWorkingHours. Its bare catch block only
        /// aborts an owned transaction and rethrows, with no TraceCatch.
        /// </summary>
        [Log]
        internal List<SchemeWithWorkingHoursCargo> ListSchemeWithWorkingHoursById(List<int> schemaIds, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { schemaIds, transaction });

            ITransactionHelper helper = DataHelper.GetTransactionObject(transaction);

            try
            {
                var result = this.ListSchemesWithWorkingHours(schemaIds, helper);
                Log.TraceExit(result);
                return result;
            }
            catch
            {
                //---clean up
                if (transaction == null)
                {
                    helper.Abort();
                }

                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    helper.FinalizeTransaction();
                }
            }
        }

        #region Private methods

        /// <summary>
        /// Type 101 marks an end of working hours. It counts as the next end when it lies later
        /// than the start, either later in the day on the same day number or on a later day number. Comparing day numbers
        /// is needed because an earlier time of day on a later day is still later.
        /// </summary>
        private bool IsNextWorkingHoursEndThatsLaterThanTheStart(
            CalculationTimesCargo timeCargo,
            CalculationTimesCargo workHoursStartCargo)
        {
            // Strictly later: a 101 on the same day at the same from-time as the start does not
            // count. Example: with a start on day 1 at 22:00, a 101 on day 2 at 06:00 qualifies by
            // day number, while a 101 on day 1 at 21:00 does not.
            return timeCargo.TimeTypeNr == 101
                   && (timeCargo.CalculationTimeDayNumber > workHoursStartCargo.CalculationTimeDayNumber
                       || (timeCargo.CalculationTimeDayNumber == workHoursStartCargo.CalculationTimeDayNumber
                           && timeCargo.CalculationTimeFromTime > workHoursStartCargo.CalculationTimeFromTime));
        }

        #endregion

        /// <summary>
        ///     Henter alle timer en liste med ansatte har fremtidig plan for. MERK: Henter planlagte timer som blir gjort om til
        ///     normal arbeidstid (tidstype 100) IKKE spesialtidstyper som
        ///     pause, kjernetid etc
        /// </summary>
        public double GetFuturePlannedHoursTotal(IEnumerable<long> employeeList, DateTime fromDate, DateTime toDate)
        {
            return GetFuturePlannedHoursTotal(employeeList, fromDate, toDate, null);
        }

        /// <summary>
        /// The total is computed by the data layer and returned as is. No check of fromDate against
        /// toDate happens here, unlike in ListSchemesUsedByEmployeesInDateRange.
        /// </summary>
        internal double GetFuturePlannedHoursTotal(
            IEnumerable<long> employeeList,
            DateTime fromDate,
            DateTime toDate,
            ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { employeeList, fromDate, toDate, transaction });

            ITransactionHelper helper = DataHelper.GetTransactionObject(transaction);

            double time;

            try
            {
                time = _beregningskjemaSqlDb.GetFuturePlannedHoursTotal(employeeList, fromDate, toDate, helper);
            }
            catch (Exception ex)
            {
                Log.TraceCatch(ex);
                if (transaction == null)
                {
                    helper.Abort();
                }

                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    helper.FinalizeTransaction();
                }
            }

            Log.TraceExit(time);
            return time;
        }

        public List<AbsenceCalculationCargo> ListAbsenceCalculationCargoes()
        {
            return ListAbsenceCalculationCargoes(null);
        }

        internal List<AbsenceCalculationCargo> ListAbsenceCalculationCargoes(ITransactionHelper transaction)
        {
            // The trace entry receives an anonymous object wrapping the transaction rather than an
            // object array.
            Log.TraceEntry(new { transaction });

            ITransactionHelper helper = DataHelper.GetTransactionObject(transaction);
            List<AbsenceCalculationCargo> result;
            try
            {
                result = this._beregningskjemaSqlDb.ListAbsenceCalculationCargoes(helper);
            }
            catch (Exception ex)
            {
                Log.TraceCatch(ex);
                if (transaction == null)
                {
                    helper.Abort();
                }

                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    helper.FinalizeTransaction();
                }
            }

            Log.TraceExit(result);
            return result;
        }

        /// <summary>
        /// Liter all calculation ( based on absence ) schemas that are being used in a period
        /// </summary>
        /// <param name="positionList"> Positions who must follow the calculation schema</param>
        /// <param name="start">From  date of the period</param>
        /// <param name="end">To date of the period</param>
        /// <returns>List of scheme ids</returns>
        public List<int> ListSchemasUsedByEmployeesInDateRange(IEnumerable<long> positionList, DateTime start, DateTime end)
        {
            // Forwards to the internal overload, whose name is spelled "Schemes", with a null
            // transaction.
            return this.ListSchemesUsedByEmployeesInDateRange(positionList, start, end, null);
        }

        /// <summary>
        /// Liter all calculation ( based on absence ) schemas that are being used in a period
        /// </summary>
        /// <param name="positionList"> Positions who must follow the calculation schema</param>
        /// <param name="start">From  date of the period</param>
        /// <param name="end">To date of the period</param>
        /// <param name="transaction">Running transaction</param>
        /// <returns>List of scheme ids</returns>
        internal List<int> ListSchemesUsedByEmployeesInDateRange(IEnumerable<long> positionList, DateTime start, DateTime end, ITransactionHelper transaction)
        {   
            // Returns an empty list without querying when positionList is null or empty. An end
            // earlier than start throws ValidationException, while an end equal to start is
            // accepted.
            Log.TraceEntry(new object[] { positionList, start, end, transaction });

            ITransactionHelper helper = DataHelper.GetTransactionObject(transaction);

            try
            {
                //Respons
                List<int> schemasUsedByEmployeeGuidList = new List<int>();

                // validering
                if (end < start)
                {
                    // Thrown inside the try block, so an owned transaction is aborted and
                    // finalized before the exception reaches the caller.
                    throw new ValidationException("From date must be before to date");
                }

                // Materializes the sequence once so it is enumerated a single time; a null
                // positionList becomes an empty list on the next step.
                List<long> positionIdList = positionList != null ? positionList.ToList() : null;

                //Create a list if null otherwise it never be empty
                positionIdList = positionIdList ?? new List<long>();

                //Calnot be empty
                if (!positionIdList.IsNullOrEmpty())                
                {
                    //Get response
                    schemasUsedByEmployeeGuidList = this._beregningskjemaSqlDb.ListSchemasUsedByEmployeesInDateRange(positionIdList.ToList(), start, end, helper);
                }
              
                Log.TraceExit(schemasUsedByEmployeeGuidList);   

                return schemasUsedByEmployeeGuidList;
            }
            catch (Exception ex)
            {
             
                Log.TraceCatch(ex);

                //if the tranaction was initialied on this context abort when that happens
                if (transaction == null)
                {
                    helper.Abort();
                }

                //Let the exception propgate outside the class
                throw;
            }
            finally
            {
                //if the tranaction was initialied on this context finalize it
                if (transaction == null)
                {
                    helper.FinalizeTransaction();
                }
            }
        }

        //---Henter cargo's med lister
        [Log]
        private Calmeria.Cargo.Felles.GeneriskIdOgCargoListe<int, Calmeria.Cargo.Beregning.CalculationTimeTypesCargo> ListSelectableCalculationTimeTypes(ITransactionHelper transaction)
        {
            // Builds the list of time types a user can pick. It fetches all types, drops ids 25,
            // 151, 111, 121 and 101, and gives 150, 110, 120 and 100 the resource names for
            // limited absence, core time, pause and normal working time.
            return DataHelper.TransactionWrapper<Calmeria.Cargo.Felles.GeneriskIdOgCargoListe<int, Calmeria.Cargo.Beregning.CalculationTimeTypesCargo>>(transaction, (t) =>
                            {
                                Calmeria.Cargo.Felles.GeneriskIdOgCargoListe<int, Calmeria.Cargo.Beregning.CalculationTimeTypesCargo> cargoliste = this.ListCalculationTimeTypesCargo(t);

                                //brutt ned kall til to spesialcodingstyper
                                cargoliste.Remove(25);
                                cargoliste.Remove(151);

                                // Only id 150 is guarded with FinnesId; 110, 120 and 100 are read
                                // through the indexer directly, so the fetched list must contain
                                // them.
                                if (cargoliste.FinnesId(150))
                                {
                                    cargoliste[150].BerTidsTyperNavn = Calmeria.Resources.WinTid.LimitedAbsence;
                                }
                                cargoliste.Remove(111);
                                cargoliste[110].BerTidsTyperNavn = Calmeria.Resources.WinTid.CoreTime;

                                cargoliste.Remove(121);
                                cargoliste[120].BerTidsTyperNavn = Calmeria.Resources.WinTid.Pause;

                                cargoliste.Remove(101);
                                cargoliste[100].BerTidsTyperNavn = Calmeria.Resources.WinTid.NormalWorkingTime;

                                return cargoliste;
                            });
        }

        //---Henter cargo's med lister
        [Log]
        private void FillReduserTilleggListe(CalculationExtrasCargo cargo, ITransactionHelper transaction)
        {
            // Fills cargo.ReduserTilleggListe from the extra's name and the ids of the forms that
            // use the extra. The passed cargo is changed in place.
            DataHelper.TransactionWrapper(transaction, (t) =>
                            {
                                //hent ut liste med beregningsskjema som har tilleggId = tilleggId
                                List<int> beregningsskjemaNrListe = this._beregningskjemaSqlDb.ListCalculationFormUsedByCalculationExtraId(cargo.CalculationExtrasID, t);

                                // hvis ingen beregningsskjema bruker tilleget kjøres ikke sql
                                if (beregningsskjemaNrListe.Count > 0)
                                {
                                    cargo.ReduserTilleggListe = this._beregningskjemaSqlDb.ListReduserTillegg(cargo.CalculationExtraName, beregningsskjemaNrListe, t);
                                }
                            });
        }

        /// <summary>
        /// Intern metode for å hente all beregning data for å lage revisjonslogging.
        /// </summary>
        [Log]
        private Calmeria.Cargo.Beregning.CalculationSchemeWithListsAuditLogCargo GetCalculationSchemeWithListsForAuditLog(
            int schemeId,
            ITransactionHelper transaction)
        {
            // Assembles a snapshot for audit logging inside one transaction: the scheme, its
            // extras, rounding, times and zones, all read for schemeId.
            return DataHelper.TransactionWrapper(transaction, (t) =>
                {
                    var schemeCargoes = GetBeregningsskjemaCargoesBySkjemaNr(new List<int> { schemeId }, t);
                    // A missing scheme is treated as an error instead of producing an empty
                    // snapshot; the exception message carries the scheme id.
                    if (!schemeCargoes.Any())
                    {
                        throw new InvalidOperationException(string.Format("Calculation scheme {0} can not be found for audit logging", schemeId));
                    }

                    //fetch cargoes
                    var scheme = schemeCargoes.First();
                    var extraList = this.ListCalculationExtraCargoes(schemeId, t);
                    var roundingList = this._beregningskjemaSqlDb.GetSchemeRoundingBySchemeId(schemeId, t);
                    // Times are wrapped in a new RelationCargoList; the extra, rounding and zone
                    // lists are assigned exactly as returned.
                    var timeList = new RelationCargoList<CalculationTimesCargo>(this.ListCalculationTimesCargo(schemeId, t));
                    var zonesList = this._beregningskjemaSqlDb.GetSchemeZoneBySchemeId(schemeId, t);

                    //create cargo
                    return new Calmeria.Cargo.Beregning.CalculationSchemeWithListsAuditLogCargo
                    {
                        CalculationScheme = scheme,
                        CalculationExtraList = extraList,
                        CalculationRoundingList = roundingList,
                        CalculationTimesList = timeList,
                        CalculationZonesList = zonesList,
                    };
                });
        }
    }
}
