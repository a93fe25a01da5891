/*
 * Reads and writes calculation times and calculation extras for calculation forms through the SQL
 * data layer, and turns a form's time rows into three sets of Gantt bars. Each public method
 * forwards to an internal overload with a null transaction. The internal overload gets a
 * transaction object from DataHelper and, only when the caller passed null, aborts it on failure
 * and finalizes it afterwards, so a caller that supplies its own transaction keeps control of it.
 * Loaded extras get their reduction lists filled in and IsChanged cleared before they are
 * returned. The private Gantt helpers each filter and sort the same list of times, then pair a
 * start row with a later end row by fixed time-type numbers to build CalculationGantTimeCargo
 * bars.
 */
using Calmeria.Cargo;
using System;
using System.Collections.Generic;
using System.Linq;

using MethodBoundaryAspect.Fody.Attributes;

using SupportLibrary.Logging;
using SupportLibrary.Data;
using SupportLibrary.SupportLib;

using Calmeria.DataAccess;

using Calmeria.Cargo.Felles;
using Calmeria.Resources;
using Calmeria.Cargo.Beregning;
using Google.Authenticator;

namespace Calmeria.Service.Beregning
{
    public partial class BeregningskjemaService : AbstractService
    {
        /// <summary>
        /// Lists the calculation-times from the calculation forms whose numbers are given.
        /// </summary>
        /// <returns></returns>
        internal List<CalculationTimesCargo> ListCalculationTimesCargos(List<int> calculationFromNrs, ITransactionHelper transaction)
        {
            Log.TraceEntry(calculationFromNrs, transaction);
            // The object obtained here is shared by every data call in the method, so all reads in
            // one call see the same transaction.
            var transObj = DataHelper.GetTransactionObject(transaction);
            List<CalculationTimesCargo> result;
            try
            {
                // The whole list of form numbers goes to the data layer in one call; this method
                // neither filters nor deduplicates it.
                result = _beregningskjemaSqlDb.ListCalculationTimeCargos(calculationFromNrs, transObj);
            }
            catch
            {
                if (transaction == null)
                {
                    // Only a transaction this method obtained for a null argument is aborted here;
                    // a caller-supplied one is left for the caller to abort.
                    transObj.Abort();
                }
                // A bare throw rethrows the original exception with its stack trace after any
                // abort.
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    // Runs in finally, so it follows both a successful read and the Abort above;
                    // with a caller transaction nothing is closed, and later calls can keep using
                    // it.
                    transObj.FinalizeTransaction();
                }
            }
            Log.TraceExit(result);
            return result;
        }
        /// <summary>
        /// Lists the calculation-times from the calculation form whose number is given as the
        /// only parameter.
        /// </summary>
        /// <param name="calculationFormNr"></param>
        /// <returns></returns>
        public List<CalculationTimesCargo> ListCalculationTimesCargo(int calculationFormNr)
        {
            return ListCalculationTimesCargo(calculationFormNr, null);
        }

        /// <summary>
        /// Lists the calculation-times from the calculation form whose number is given as the
        /// first parameter.
        /// </summary>
        /// <param name="calculationFormNr"></param>
        /// <param name="transaction"></param>
        /// <returns></returns>
        internal List<CalculationTimesCargo> ListCalculationTimesCargo(int calculationFormNr, ITransactionHelper transaction)
        {
            Log.TraceEntry(calculationFormNr, transaction);
            var transObj = DataHelper.GetTransactionObject(transaction);
            List<CalculationTimesCargo> result;
            try
            {
                // Same ownership pattern as the list overload above, but for a single form number.
                result = _beregningskjemaSqlDb.ListCalculationTimesCargo(calculationFormNr, transObj);
            }
            catch
            {
                if (transaction == null)
                {
                    transObj.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    transObj.FinalizeTransaction();
                }
            }
            Log.TraceExit(result);
            return result;
        }

        public Dictionary<int, List<CalculationTimesCargo>> ListCalculationTimesCargoesForSchemas(IEnumerable<int> schemas)
        {
            return this.ListCalculationTimesCargoesForSchemas(schemas, null);
        }

        internal Dictionary<int, List<CalculationTimesCargo>> ListCalculationTimesCargoesForSchemas(IEnumerable<int> schemas, ITransactionHelper transaction)
        {
            // This overload has no TraceEntry, so only the exit and any caught exception are
            // logged.
            var transObj = DataHelper.GetTransactionObject(transaction);
            Dictionary<int, List<CalculationTimesCargo>> result;
            try
            {
                result = _beregningskjemaSqlDb.ListCalculationTimesCargosForSchemas(schemas, transObj);
            }
            catch (Exception e)
            {
                // The exception is traced before the abort and then rethrown unchanged.
                Log.TraceCatch(e);
                if (transaction == null)
                {
                    transObj.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    transObj.FinalizeTransaction();
                }
            }
            Log.TraceExit(result);
            return result;
        }

        /// <summary>
        /// Lists the calculation-extras included in the calculation form whose number
        /// is given as the only parameter.
        /// </summary>
        /// <param name="calculationFormNr"></param>
        /// <returns></returns>
        public RelationCargoList<CalculationExtraCargo> ListCalculationExtraCargoes(int calculationFormNr)
        {
            return ListCalculationExtraCargoes(calculationFormNr, null);
        }

        /// <summary>
        /// Lists the calculation-extras included in the calculation form whose number
        /// is given as the first parameter. Modified to set parameter IsChanged to false for each retrived CalculationExtraCargo
        /// because the values where fetched from the database that most definitily don't differ from each other, and should
        /// thus not be interpreted as the datas being changed. IF THE METHOD "ListCalculationExtraCargoes" EVER IS CHANGED, so
        /// that it modifies the CalculationExtraCargo's values I propose that the ObjectStatus field should be set to an appropriate
        /// value instead of setting the parameter of IsChanged to false.
        /// </summary>
        /// <param name="schemaNr"></param>
        /// <param name="transaction"></param>
        /// <returns></returns>
        internal RelationCargoList<CalculationExtraCargo> ListCalculationExtraCargoes(int schemaNr, ITransactionHelper transaction)
        {
            Log.TraceEntry(schemaNr, transaction);
            var transObj = DataHelper.GetTransactionObject(transaction);
            RelationCargoList<CalculationExtraCargo> result;
            try
            {
                // The extras are loaded first, and each one is then completed inside the loop on
                // the same transaction.
                result = _beregningskjemaSqlDb.ListCalculationExtraCargoesFromSchemaNr(schemaNr, transObj);
                foreach (CalculationExtraCargo calculationExtraCargo in result)
                {
                    // Each extra needs its own query for its reduction categories, keyed by its
                    // SkjemaNr and BerTillNavn, so a form with n extras costs n + 1 queries.
                    // AddCalculationExtras writes the list with this same pair.
                    calculationExtraCargo.ReducedExtraListe = _beregningskjemaSqlDb.ListReducedExtraReductionCategoryListe(calculationExtraCargo.SkjemaNr, calculationExtraCargo.BerTillNavn, transObj);
                    // Cleared after ReducedExtraListe is assigned, so a freshly loaded extra reads
                    // as unchanged to anything that checks IsChanged later.
                    calculationExtraCargo.IsChanged = false;
                }

            }
            catch
            {
                if (transaction == null)
                {
                    transObj.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    transObj.FinalizeTransaction();
                }
            }
            Log.TraceExit(result);
            return result;
        }

        public void HentReduserTilleggListe(CalculationExtrasCargo cargo)
        {
            // The null transaction makes the internal overload run without a caller-owned
            // transaction.
            HentReduserTilleggListe(cargo, null);
        }

        /// <summary>
        /// Both overloads end in FillReduserTilleggListe with the given transaction; this overload
        /// adds only the Log attribute around that call.
        /// </summary>
        [Log]
        internal void HentReduserTilleggListe(CalculationExtrasCargo cargo, ITransactionHelper transaction)
        {
            this.FillReduserTilleggListe(cargo, transaction);
        }

        public List<ReducedExtraCargo> GetReducedExtraList()
        {
            return this.GetReducedExtraList(null);
        }
        internal List<ReducedExtraCargo> GetReducedExtraList(ITransactionHelper transaction)
        {
            Log.TraceEntry(new { transaction });
            var transObj = DataHelper.GetTransactionObject(transaction);
            List<ReducedExtraCargo> result;
            try
            {
                // A single call with no filter argument; the result is returned as the data layer
                // builds it.
                result = _beregningskjemaSqlDb.GetReducedExtraList(transObj);
            }
            catch (Exception e)
            {
                Log.TraceCatch(e);
                if (transaction == null)
                {
                    transObj.Abort();
                }

                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    transObj.FinalizeTransaction();
                }
            }
            Log.TraceExit(result);
            return result;
        }

        /// <summary>
        /// Retrieves a list of all the CalculationExtrasCargo:es in the system.
        ///  The Collection will already contain the List of All ReducedExtra.
        ///  The extras will also have the IsChanged flag set to false,
        ///  because they where still not changed when retrieved from the database.
        ///  
        ///  ReducedExtraCompleteList is NOT retrieved in this collection.
        /// </summary>
        /// <returns></returns>
        public GeneriskIdOgCargoListe<int, CalculationExtrasCargo> ListCalculationExtrasCargo()
        {
            // Passes no idList, so the internal overload hands null to the data layer as its id
            // filter.
            return ListCalculationExtrasCargo(null);
        }

        public CalculationExtrasCargo GetCalculationExtrasCargoById(int id)
        {
            // Wraps the id in a one-element list so the filtered overload loads only that extra,
            // with its reduction lists filled. FirstOrDefault yields null when no extra has that
            // id.
            return this.ListCalculationExtrasCargo(null, new[] {id}.ToList()).Values.FirstOrDefault();
        }

        /// <summary>
        /// Retrieves a list of all the CalculationExtrasCargo:es in the system.
        /// The Collection will already contain the List of All ReducedExtra.
        /// The extras will also have the IsChanged flag set to false,
        /// because they where still not changed when retrieved from the database.
        /// 
        /// ReducedExtraCompleteList is NOT retrieved in this collection.
        /// </summary>
        /// <returns></returns>
        internal GeneriskIdOgCargoListe<int, CalculationExtrasCargo> ListCalculationExtrasCargo(ITransactionHelper transaction, List<int> idList = null)
        {
            // idList is optional; both public callers pass either null or a single id.
            Log.TraceEntry(idList, transaction);
            var transObj = DataHelper.GetTransactionObject(transaction);
            GeneriskIdOgCargoListe<int, CalculationExtrasCargo> result;
            try
            {
                // The id filter goes to the data layer unchanged, and null is passed through as it
                // is.
                result = _beregningskjemaSqlDb.ListCalculationExtraCargos(idList, transObj);
                foreach (CalculationExtrasCargo calculationExtraCargo in result)
                {
                    // ReducedList comes from a second query per extra, keyed by
                    // CalculationExtrasID.
                    calculationExtraCargo.ReducedList = _beregningskjemaSqlDb.ListCalculationExtraReduced(calculationExtraCargo.CalculationExtrasID, transObj);
                    // transObj is passed on rather than the caller's transaction. The nested call
                    // therefore sees a non-null transaction and does not abort or finalize it
                    // itself, which leaves that to this method.
                    this.HentReduserTilleggListe(calculationExtraCargo, transObj);
                    // Set last, after both lists are assigned, so the loaded extra starts out
                    // unchanged.
                    calculationExtraCargo.IsChanged = false;
                }
            }
            catch
            {
                if (transaction == null)
                {
                    transObj.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    transObj.FinalizeTransaction();
                }
            }
            Log.TraceExit(result);
            return result;
        }

        /// <summary>
        /// Retrieves the Name and id of any possible CalculationExtras
        /// that matches the given list of IDs,
        /// </summary>
        /// <param name="idList">The ids to search for.</param>
        /// <returns></returns>
        public Dictionary<int, string> ListCalculationExtrasNameNrs(List<int> idList = null)
        {
            return this.ListCalculationExtrasNameNrs(null, idList);
        }

        /// <summary>
        /// Retrieves the Name and id of any possible CalculationExtras
        /// that matches the given list of IDs,
        /// </summary>
        /// <param name="transaction"></param>
        /// <param name="idList">The ids to search for.</param>
        /// <returns></returns>
        internal Dictionary<int, string> ListCalculationExtrasNameNrs(ITransactionHelper transaction, List<int> idList = null)
        {
            Log.TraceEntry(idList, transaction);
            var transObj = DataHelper.GetTransactionObject(transaction);
            try
            {
                // Loads the full extras but keeps only id and name, and fills no reduction lists.
                // ToDictionary throws ArgumentException if two extras share a CalculationExtrasID.
                var result = _beregningskjemaSqlDb.ListCalculationExtraCargos(idList, transObj).Values.ToDictionary(x => x.CalculationExtrasID, x => x.CalculationExtraName);
                // Logged inside try, so the trace is written before finally finalizes the
                // transaction.
                Log.TraceExit(result);
                return result;
            }
            catch
            {
                if (transaction == null)
                {
                    transObj.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    transObj.FinalizeTransaction();
                }
            }
        }

        /// <summary>
        /// Retrieves all CalculationExtraReduced:es associated 
        /// with a CalculationExtras.
        /// </summary>
        /// <param name="extraId">The Calculation Extra.</param>
        /// <returns>A CargoCollection.
        /// The Collection contains CalculationExtraReducedCargo items.</returns>

        public GeneriskIdOgCargoListe<int, CalculationExtraReducedCargo> ListCalculationExtraReduced(int extraId)
        {
            return ListCalculationExtraReduced(extraId, null);
        }

        /// <summary>
        /// Retrieves all CalculationExtraReduced:es associated 
        /// with a CalculationExtras.
        /// </summary>
        /// <param name="extraId">The Calculation Extra.</param>
        /// <param name="transaction"></param>
        /// <returns></returns>
        internal GeneriskIdOgCargoListe<int, CalculationExtraReducedCargo> ListCalculationExtraReduced(int extraId, ITransactionHelper transaction)
        {
            Log.TraceEntry(extraId, transaction);
            var transObj = DataHelper.GetTransactionObject(transaction);
            GeneriskIdOgCargoListe<int, CalculationExtraReducedCargo> result;
            try
            {
                // Same query that ListCalculationExtrasCargo uses to fill ReducedList, exposed
                // here on its own.
                result = _beregningskjemaSqlDb.ListCalculationExtraReduced(extraId, transObj);
            }
            catch
            {
                if (transaction == null)
                {
                    transObj.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    transObj.FinalizeTransaction();
                }
            }
            Log.TraceExit(result);
            return result;
        }

        /// <summary>
        /// Deletes the calculation extras given a schema-number.
        /// </summary>
        /// <param name="schemanumber"></param>
        public void DeleteCalculationExtrasWithSchemaNumberGiven(int schemanumber)
        {
            // A null transaction makes the two deletes below share a transaction owned by the
            // internal overload.
            DeleteCalculationExtrasWithSchemaNumberGiven(schemanumber, null);
        }

        /// <summary>
        /// Deletes the calculation extras given a schema-number.
        /// </summary>
        /// <param name="schemanumber"></param>
        /// <param name="transaction"></param>
        internal void DeleteCalculationExtrasWithSchemaNumberGiven(int schemanumber, ITransactionHelper transaction)
        {
            Log.TraceEntry(schemanumber, transaction);
            var transObj = DataHelper.GetTransactionObject(transaction);
            try
            {
                // The reduced-extra rows for the schema are deleted before the extras themselves,
                // on one transaction. When this method owns it, a failure in the second delete
                // aborts the first as well.
                this._beregningskjemaSqlDb.DeleteReducedExtra(schemanumber, transObj);
                this._beregningskjemaSqlDb.DeleteCalculationExtrasWithSchemaNumber(transObj, schemanumber);
            }
            catch
            {
                if (transaction == null)
                {
                    transObj.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    transObj.FinalizeTransaction();
                }
            }
            // Logged only after finally has run, so a thrown exception skips this exit trace.
            Log.TraceExit();

        }

        /// <summary>
        /// Adds the given CalculationExtraCargo to the input calclulation schemaNr.
        /// </summary>
        /// <param name="calculationExtraCargo">The calculationExtra.</param>
        public void AddCalculationExtras(CalculationExtraCargo calculationExtraCargo)
        {
            this.AddCalculationExtras(calculationExtraCargo, null);
        }

        /// <summary>
        /// Adds the given CalculationExtraCargo to the input calclulation schemaNr.
        /// </summary>
        /// <param name="calculationExtraCargo">The calculationExtra.</param>
        /// <param name="transaction"></param>
        internal void AddCalculationExtras(CalculationExtraCargo calculationExtraCargo, ITransactionHelper transaction)
        {
            Log.TraceEntry(calculationExtraCargo, transaction);
            var transObj = DataHelper.GetTransactionObject(transaction);
            try
            {
                // Both writes below go through this local data object and share transObj.
                var bsql = new BeregningskjemaSqlDB();
                bsql.AddCalculationExtras(calculationExtraCargo, transObj);
                // The extra row is written first. Then each category number in ReducedExtraListe
                // gets its own ReducedExtraCargo row carrying the extra's BerTillNavn and
                // SkjemaNr, which are the keys the read path uses to load the list back. An empty
                // list adds only the extra, and a repeated number is inserted once per occurrence.
                foreach (int elem in calculationExtraCargo.ReducedExtraListe)
                {
                    var reducedExtraCargo = new ReducedExtraCargo { BerTillNavn = calculationExtraCargo.BerTillNavn, Reduksjonskategori = elem, SkjemaNr = calculationExtraCargo.SkjemaNr };
                    bsql.NewReducedExtra(reducedExtraCargo, transObj);
                }
            }
            catch
            {
                if (transaction == null)
                {
                    transObj.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    transObj.FinalizeTransaction();
                }
            }
            Log.TraceExit();
        }

        private int CompareCalculationTimesByTimeDate(CalculationTimesCargo x, CalculationTimesCargo y)
        {
            // Puts each row on one timeline by adding (day number - 1) days to its from-time, so
            // day 1 keeps its own time.
            var dateTimeX = x.CalculationTimeFromTime;
            dateTimeX = dateTimeX.AddDays(x.CalculationTimeDayNumber - 1);
            // Example: x on day 2 at 08:00 is shifted one day and compares greater than y on day 1
            // at 22:00, so the result is positive. A day number of 0 would move the time one day
            // back.
            return dateTimeX.CompareTo(y.CalculationTimeFromTime.AddDays(y.CalculationTimeDayNumber - 1));
        }

        private List<CalculationGantTimeCargo> GetCalculationTimesFirstGanttRows(List<CalculationTimesCargo> calculationTimesList, BeregningsskjemaCargo schemeCargo, GeneriskIdOgCargoListe<int, CalculationTimeTypesCargo> timeTypes)
        {
            // SearchByFirstRow picks the rows, which are sorted by date-adjusted start. At equal
            // starts, rows for which IsTypeGantIcon is true come first, because false sorts before
            // true in the ThenBy key.
            var calculationTimes = calculationTimesList.FindAll(SearchByFirstRow)
                                                     .OrderBy(x => x.CalculationTimeFromTimeAdjustedForDate)
                                                     .ThenBy(x => !CalculationGantTimeCargo.IsTypeGantIcon(x.TimeTypeNr))
                                                     .ToList();

            var calculationGantTimeCargos = new List<CalculationGantTimeCargo>();
            for (var i = 0; i < calculationTimes.Count; i++)
            {
                var calculationTime = calculationTimes[i];
                // timeFrom is the value passed as the fifth constructor argument, which the
                // comment further down calls the end time. It starts at the
                // DATETIME_MINVALUE_FOR_WINTID value and keeps it when nothing below assigns it.
                var timeFrom = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
                // The end day defaults to the row's own day.
                var dayTo = (CalculationFormDaysEnum)calculationTime.CalculationTimeDayNumber;
                if (CalculationGantTimeCargo.IsTypeGantIcon(calculationTime.TimeTypeNr))
                {
                    // Icon rows get a fixed span of ten minutes on their own day and skip the
                    // pairing below.
                    timeFrom = calculationTime.CalculationTimeFromTime.AddMinutes(10);
                }
                else
                {
                    // Only when DognUtvidelseMinus is zero is there a default end. It is
                    // DognUtvidelse when there is exactly one non-icon row or this is the last
                    // row, and otherwise the from-time of the last sorted row.
                    if (schemeCargo.DognUtvidelseMinus == 0)
                    {
                        if (calculationTimes.Count(x => !CalculationGantTimeCargo.IsTypeGantIcon(x.TimeTypeNr)) == 1)
                        {
                            timeFrom = schemeCargo.DognUtvidelse;

                        }
                        else
                        {
                            // This is the last element of the sorted list, whatever i is.
                            var previousCalculationTime =
                                calculationTimes[calculationTimes.Count - 1];

                            timeFrom =
                                (i == calculationTimes.Count - 1) ? schemeCargo.DognUtvidelse :
                                     previousCalculationTime.CalculationTimeFromTime;
                        }
                    }

                    var notFoundTo = true;
                    // Scans forward for the first later row whose type is not 123, 125, 130 or
                    // 140. Its start and day overwrite both defaults, and clearing notFoundTo
                    // stops the loop at that match.
                    for (var j = i + 1; (j < calculationTimes.Count) && notFoundTo; j++)
                    {
                        if (
                            calculationTimes[j].TimeTypeNr != 123 &&
                            calculationTimes[j].TimeTypeNr != 125 &&
                            calculationTimes[j].TimeTypeNr != 130 &&
                            calculationTimes[j].TimeTypeNr != 140
                        )
                        {
                            timeFrom = calculationTimes[j].CalculationTimeFromTime;
                            dayTo = (CalculationFormDaysEnum)calculationTimes[j].CalculationTimeDayNumber;
                            notFoundTo = false;
                        }
                    }

                    // Example: rows at 06:00, 14:00 and 22:00 on day 1, none with the skipped
                    // types. The 06:00 bar ends at 14:00 on day 1 and the 14:00 bar at 22:00 on
                    // day 1. The 22:00 bar finds nothing, so with DognUtvidelseMinus at zero it
                    // ends at DognUtvidelse on Tomorrow.
                    if (notFoundTo)
                    {
                        // If no later qualifying row exists, the bar runs into the next day. The
                        // end time stays whatever was set above.
                        dayTo = CalculationFormDaysEnum.Tomorrow;
                    }
                }
                // The start and start day come from the row itself, and the last argument is
                // always the DATETIME_MINVALUE_FOR_WINTID value for first-row bars.
                var newCalculationGantTime = new CalculationGantTimeCargo(
                    calculationTime.CalculationTimesName,
                    timeTypes[calculationTime.TimeTypeNr],
                    calculationTime.CategoryNr,
                    calculationTime.CalculationTimeFromTime,
                    timeFrom,
                    (CalculationFormDaysEnum)calculationTime.CalculationTimeDayNumber,
                    dayTo,
                    calculationTime.CalculationRoundingBefore,
                    calculationTime.CalculationRoundingAfter,
                    PublicConstants.DATETIME_MINVALUE_FOR_WINTID()
                );
                calculationGantTimeCargos.Add(newCalculationGantTime);
            }

            return calculationGantTimeCargos;
        }

        private List<CalculationGantTimeCargo> GetCalculationTimesSecondGanttRows(List<CalculationTimesCargo> calculationTimesList, GeneriskIdOgCargoListe<int, CalculationTimeTypesCargo> timeTypes, ref CalculationGanttTimeResult resultModel)
        {
            // Rows are selected and sorted as for the first rows, but only type 100 rows become
            // bars; any other rows the filter lets through are skipped.
            var calculationTimes = calculationTimesList.FindAll(SearchBySecondRow)
                                                     .OrderBy(x => x.CalculationTimeFromTimeAdjustedForDate)
                                                     .ThenBy(x => !CalculationGantTimeCargo.IsTypeGantIcon(x.TimeTypeNr))
                                                     .ToList();

            var calculationTimeCargos = new List<CalculationGantTimeCargo>();
            for (var i = 0; i < calculationTimes.Count; i++)
            {
                var timeCargo = calculationTimes[i];
                if (timeCargo.TimeTypeNr == 100)
                {
                    // The end is the first type 101 row that has either a higher day number, or
                    // the same day number and a later time.
                    var findtimeCargo =
                        calculationTimesList.Find(
                            c => c.TimeTypeNr == 101
                                && (
                                    c.CalculationTimeDayNumber > timeCargo.CalculationTimeDayNumber
                                    || (c.CalculationTimeDayNumber == timeCargo.CalculationTimeDayNumber
                                        && c.CalculationTimeFromTime > timeCargo.CalculationTimeFromTime)
                                )
                        );
                    // Find searches the unsorted, unfiltered calculationTimesList, so when several
                    // type 101 rows qualify, the one earliest in list order wins. Example: a type
                    // 100 row on day 1 at 22:00 skips a 101 row on day 1 at 06:00 and matches one
                    // on day 2 at 06:00.
                    if (findtimeCargo == null)
                    {
                        // If errorRow not found, don't crash.
                        resultModel.IssueList.Add(WinTid.FailedToFindAbsenceZoneEnd);
                        // The issue goes into resultModel, which is passed by ref, so the caller
                        // sees it alongside the bars. The fallback takes the first type 101 row
                        // anywhere in the list, even one before the start.
                        findtimeCargo =
                                calculationTimesList.Find(
                                    x => x.TimeTypeNr == 101
                                );
                    }

                    // If no type 101 row exists at all, findtimeCargo stays null and the bar gets
                    // the DATETIME_MINVALUE_FOR_WINTID end and day 1.
                    var newCalculationGantTime = new CalculationGantTimeCargo(
                        timeCargo.CalculationTimesName,
                        timeTypes[timeCargo.TimeTypeNr],
                        timeCargo.CategoryNr,
                        timeCargo.CalculationTimeFromTime,
                        findtimeCargo?.CalculationTimeFromTime ?? PublicConstants.DATETIME_MINVALUE_FOR_WINTID(),
                        (CalculationFormDaysEnum)timeCargo.CalculationTimeDayNumber,
                        (CalculationFormDaysEnum)(findtimeCargo?.CalculationTimeDayNumber ?? 1),
                        timeCargo.CalculationRoundingBefore,
                        timeCargo.CalculationRoundingAfter,
                        PublicConstants.DATETIME_MINVALUE_FOR_WINTID()
                    );
                    calculationTimeCargos.Add(newCalculationGantTime);
                }
            }
            return calculationTimeCargos;
        }

        private List<CalculationGantTimeCargo> GetCalculationTimesThirdGanttRows(List<CalculationTimesCargo> calculationTimesList, GeneriskIdOgCargoListe<int, CalculationTimeTypesCargo> timeTypes)
        {
            // Same selection and ordering with SearchByThirdRow. Type 110 pairs with 111 and type
            // 150 with 151; for any other type findtimeCargo stays null.
            var calculationTimes = calculationTimesList.FindAll(SearchByThirdRow)
                                                     .OrderBy(x => x.CalculationTimeFromTimeAdjustedForDate)
                                                     .ThenBy(x => !CalculationGantTimeCargo.IsTypeGantIcon(x.TimeTypeNr))
                                                     .ToList();

            var calculationTimeCargos = new List<CalculationGantTimeCargo>();
            for (var i = 0; i < calculationTimes.Count; i++)
            {
                var timeCargo = calculationTimes[i];
                CalculationTimesCargo findtimeCargo = null;
                if (timeCargo.TimeTypeNr == 110)
                {
                    // Unlike the type 100 search, a candidate qualifies if either its from-time is
                    // greater or its day number is higher. A 111 row with a greater from-time on
                    // an earlier day therefore still matches, and the first such row in list order
                    // is taken.
                    findtimeCargo =
                    calculationTimesList.Find(
                        c => c.TimeTypeNr == 111
                            && (
                                c.CalculationTimeFromTime > timeCargo.CalculationTimeFromTime
                                || c.CalculationTimeDayNumber > timeCargo.CalculationTimeDayNumber
                            )
                        );
                }
                else if (timeCargo.TimeTypeNr == 150)
                {
                    // Same either-or condition as the 110 case, applied to type 151 rows.
                    findtimeCargo =
                        calculationTimesList.Find(
                            c => c.TimeTypeNr == 151
                                && (
                                    c.CalculationTimeFromTime > timeCargo.CalculationTimeFromTime
                                    || c.CalculationTimeDayNumber > timeCargo.CalculationTimeDayNumber
                                )
                        );

                }

                // A row without a matching end produces no bar and, unlike the second rows, adds
                // no issue.
                if (findtimeCargo != null)
                {
                    // The end time and end day both come from the matched row, and the last
                    // argument here is the start row's CalculationRoundingBefore rather than the
                    // DATETIME_MINVALUE_FOR_WINTID value.
                    var calculationGantTime = new CalculationGantTimeCargo(
                        timeCargo.CalculationTimesName,
                        timeTypes[timeCargo.TimeTypeNr],
                        timeCargo.CategoryNr,
                        timeCargo.CalculationTimeFromTime,
                        findtimeCargo.CalculationTimeFromTime,
                        (CalculationFormDaysEnum)timeCargo.CalculationTimeDayNumber,
                        (CalculationFormDaysEnum)findtimeCargo.CalculationTimeDayNumber,
                        timeCargo.CalculationRoundingBefore,
                        timeCargo.CalculationRoundingAfter,
                        timeCargo.CalculationRoundingBefore
                    );
                    calculationTimeCargos.Add(calculationGantTime);
                }
            }
            return calculationTimeCargos;
        }
    }
}
