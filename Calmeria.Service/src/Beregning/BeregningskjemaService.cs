/*
 * Serves calculation-schema data (time types, flextime and absence calculations, zones, rounding
 * rows and schema lists) by passing each read or delete to BeregningskjemaSqlDB. Most operations
 * come as a pair: a public or internal overload that forwards null, and a worker that takes an
 * ITransactionHelper. The worker gets a helper from DataHelper.GetTransactionObject. Only when the
 * caller passed null does it abort that helper on failure and finalize it in finally; a passed-in
 * transaction is left to its owner. The schema-info readers pass one helper down so several reads
 * share a transaction, then join schemas, zones and core-time rounding rows by schema number in
 * memory.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Calmeria.Cargo;
using Calmeria.Cargo.Beregning;
using Calmeria.Cargo.Felles;
using Calmeria.DataAccess;
using SupportLibrary.Data;
using SupportLibrary.Logging;
using SupportLibrary.SupportLib;

namespace Calmeria.Service.Beregning
{
    public partial class BeregningskjemaService : AbstractService
    {
        /// <summary>
        /// Created once in the constructor and used by most methods; several workers instead build
        /// their own BeregningskjemaSqlDB instance for a single call.
        /// </summary>
        private readonly BeregningskjemaSqlDB _beregningskjemaSqlDb;

        /// <summary>
        /// Traces entry and exit around creating the shared data-access instance; no database call
        /// happens here.
        /// </summary>
        public BeregningskjemaService()
        {
            Log.TraceEntry();
            _beregningskjemaSqlDb = new BeregningskjemaSqlDB();
            Log.TraceExit();
        }

        /// <summary>
        /// Public entry point that passes null, so the worker owns the helper it obtains and must
        /// abort or finalize it; the other null-forwarding overloads in this class follow the same
        /// rule.
        /// </summary>
        public GeneriskIdOgCargoListe<int, CalculationTimeTypesCargo> ListCalculationTimeTypesCargoSanitizedForUI()
        {
            return ListCalculationTimeTypesCargoSanitizedForUI(null);
        }

        [Log]
        internal GeneriskIdOgCargoListe<int, CalculationTimeTypesCargo> ListCalculationTimeTypesCargoSanitizedForUI(ITransactionHelper transaction)
        {
            // Reads through the transaction-aware loader, so a caller's transaction is reused and
            // a null one is handled there.
            var CalcTimeCargo = ListCalculationTimeTypesCargo(transaction);

            foreach (var pair in CalcTimeCargo.KeyValueDictionary.ToList())
            {
                // Each value is replaced by a new cargo built from just Id, Name, OriginalTypeId
                // and TypeId, so only those four values reach the constructor; the keys stay the
                // same.
                CalculationTimeTypesCargo cargo = new CalculationTimeTypesCargo(pair.Value.Id, pair.Value.Name, pair.Value.OriginalTypeId, pair.Value.TypeId);
                // The loop runs over a copy of the pairs, because overwriting a value changes the
                // dictionary's version and would end an enumeration of the dictionary itself.
                CalcTimeCargo.KeyValueDictionary[pair.Key] = cargo;
            }
            // The same list object that was loaded is returned, now holding the rebuilt values.
            return CalcTimeCargo;
        }

        public GeneriskIdOgCargoListe<int, CalculationTimeTypesCargo> ListCalculationTimeTypesCargo()
        {
            return ListCalculationTimeTypesCargo(null);
        }

        private GeneriskIdOgCargoListe<int, CalculationTimeTypesCargo> ListCalculationTimeTypesCargo(ITransactionHelper transaction)
        {
            Log.TraceEntry(transaction);
            // The helper is owned here only when transaction is null; that same test decides below
            // whether this method aborts and finalizes it.
            var helper = DataHelper.GetTransactionObject(transaction);

            GeneriskIdOgCargoListe<int, CalculationTimeTypesCargo> result;

            try
            {
                result = _beregningskjemaSqlDb.ListCalculationTimeTypesCargo(helper);
            }
            catch
            {
                // A helper obtained for a null transaction is aborted before the exception is
                // rethrown; a caller's transaction is left untouched so the caller decides its
                // fate.
                if (transaction == null) helper.Abort();
                throw;
            }
            finally
            {
                //We should never have a open transaction after the last db call is completed.
                if (transaction == null) helper.FinalizeTransaction();
            }

            Log.TraceExit(result);

            return result;
        }

        public DateTime HentFravaerSoneStartFraSkjema(int skjemaNr)
        {
            return HentFravaerSoneStartFraSkjema(skjemaNr, null);
        }

        public List<BeregningSkjemaSonerCargo> GetWorkSchemaZonesCargosForSchemasList(List<int> schemaNumbers)
        {
            // Forwards to the filtering reader; a null or empty list applies no filter and returns
            // the full zone list from the data layer.
            return GetWorkSchemaZonesCargosForSchemas(schemaNumbers, null);
        }

        public List<BeregningSkjemaSonerCargo> ListBeregningSkjemaSoner()
        {
            return ListBeregningSkjemaSoner(null);
        }

        public BeregningsskjemaCargo HentBeregningsskjema(int skjemaNr)
        {
            return HentBeregningsskjema(skjemaNr, null);
        }

        public GeneriskIdOgCargoListe<int, FlextimeCalculationCargo> ListFlextimeCalculationCargoes()
        {
            return ListFlextimeCalculationCargoes(null);
        }

        /// <summary>
        /// Public with a transaction parameter, so outside callers can run this read inside their
        /// own transaction; with null, the method ends the helper itself.
        /// </summary>
        public GeneriskIdOgCargoListe<int, FlextimeCalculationCargo> ListFlextimeCalculationCargoes(ITransactionHelper transaction)
        {
            Log.TraceEntry(transaction);

            GeneriskIdOgCargoListe<int, FlextimeCalculationCargo> result;
            ITransactionHelper helper = DataHelper.GetTransactionObject(transaction);
            try
            {
                result = _beregningskjemaSqlDb.ListFlexTimeCalculationCargoes(helper);
            }
            catch (Exception ex)
            {
                Log.TraceCatch("En feil oppsto ved henting av Beregningfleksitid liste.", ex);
                if (transaction == null) helper.Abort();
                throw;
            }
            finally
            {
                //We should never have a open transaction after the last db call is completed.
                if (transaction == null) helper.FinalizeTransaction();
            }

            Log.TraceExit(result);
            return result;
        }

        public void DeleteCalculationTimesWithGivenSchemaNumber(int schemanumber)
        {
            DeleteCalculationTimesWithGivenSchemaNumber(schemanumber, null);
        }


        /// <summary>
        /// When given a caller's transaction, the delete is neither aborted nor finalized here, so
        /// its outcome rests on the caller's later abort or finalize of that transaction.
        /// </summary>
        private void DeleteCalculationTimesWithGivenSchemaNumber(int schemanumber, ITransactionHelper transaction)
        {
            Log.TraceEntry(schemanumber, transaction);

            ITransactionHelper helper = DataHelper.GetTransactionObject(transaction);
            try
            {
                _beregningskjemaSqlDb.DeleteCalculationTimesWithSchemaNumber(schemanumber, helper);
            }
            catch (Exception e)
            {
                Log.TraceCatch("En feil oppstod ved sletting av CalculationTimesCargo .", e);
                if (transaction == null) helper.Abort();
                throw;
            }
            finally
            {
                //We should never have a open transaction after the last db call is completed.
                if (transaction == null) helper.FinalizeTransaction();
            }

            Log.TraceExit();
        }

        public List<AbsenceCalculationCargo> ListAbsenceCalculation()
        {
            return ListAbsenceCalculation(null);
        }

        public List<AbsenceCalculationCargo> ListAbsenceCalculation(ITransactionHelper transaction)
        {
            Log.TraceEntry(transaction);
            List<AbsenceCalculationCargo> result;
            ITransactionHelper helper = DataHelper.GetTransactionObject(transaction);
            try
            {
                // Uses a fresh data-access instance rather than the shared field; either way the
                // query runs on helper.
                var beregningskjemaSqlDb = new BeregningskjemaSqlDB();
                result = beregningskjemaSqlDb.ListAbsenceCalculationCargoes(helper);
            }
            catch (Exception ex)
            {
                Log.TraceCatch("En feil oppsto ved henting av BeregningSkjemaSoner liste.", ex);
                if (transaction == null) helper.Abort();
                throw;
            }
            finally
            {
                //We should never have a open transaction after the last db call is completed.
                if (transaction == null) helper.FinalizeTransaction();
            }

            Log.TraceExit(result);
            return result;
        }

        /// <summary>
        /// Returns the zones unfiltered; GetWorkSchemaZonesCargosForSchemas issues the same
        /// data-layer call and filters the result afterwards.
        /// </summary>
        public List<BeregningSkjemaSonerCargo> ListBeregningSkjemaSoner(ITransactionHelper transaction)
        {
            Log.TraceEntry(transaction);
            List<BeregningSkjemaSonerCargo> result;
            ITransactionHelper helper = DataHelper.GetTransactionObject(transaction);
            try
            {
                var beregningskjemaSqlDb = new BeregningskjemaSqlDB();
                result = beregningskjemaSqlDb.ListBeregningSkjemaSoner(helper);
            }
            catch (Exception ex)
            {
                Log.TraceCatch("En feil oppsto ved henting av BeregningSkjemaSoner liste.", ex);
                if (transaction == null) helper.Abort();
                throw;
            }
            finally
            {
                //We should never have a open transaction after the last db call is completed.
                if (transaction == null) helper.FinalizeTransaction();
            }

            Log.TraceExit(result);
            return result;
        }

        /// <summary>
        /// Henter en BeregningSkjemaSonerCargo fra databasen med gitt skjemaNr,
        /// Vi forventer kun en(den første)
        /// </summary>
        public BeregningSkjemaSonerCargo GetWorkSchemeZone(int schemeNr)
        {
            return GetWorkSchemeZone(schemeNr, null);
        }

        internal BeregningSkjemaSonerCargo GetWorkSchemeZone(int schemeNr, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { schemeNr, transaction });

            ITransactionHelper helper = DataHelper.GetTransactionObject(transaction);
            try
            {
                // int.MinValue short-circuits to null without a database call;
                // GetBeregningSkjemaSonerCargoesList turns that null into an empty list.
                var result = (schemeNr == int.MinValue) ? null : _beregningskjemaSqlDb.GetWorkSchemeZone(schemeNr, helper);

                // Trace exit and return sit inside try, so the finally still finalizes an owned
                // helper after the result has been chosen.
                Log.TraceExit(result);
                return result;
            }
            catch (Exception ex)
            {
                Log.TraceCatch("Failure fetching work scheme zone", ex);
                if (transaction == null) helper.Abort();
                throw;
            }
            finally
            {
                //We should never have a open transaction after the last db call is completed.
                if (transaction == null) helper.FinalizeTransaction();
            }
        }

        /// <summary>
        /// Loads every zone the data layer returns and filters in memory rather than in the query.
        /// </summary>
        internal List<BeregningSkjemaSonerCargo> GetWorkSchemaZonesCargosForSchemas(List<int> schemaNumbers, ITransactionHelper transaction)
        {
            Log.TraceEntry(schemaNumbers, transaction);
            List<BeregningSkjemaSonerCargo> result;
            ITransactionHelper helper = DataHelper.GetTransactionObject(transaction);
            try
            {
                var beregningskjemaSqlDb = new BeregningskjemaSqlDB();
                result = beregningskjemaSqlDb.ListBeregningSkjemaSoner(helper);
                // Example: schemaNumbers [3, 5] keeps only zones whose SkjemaNr is 3 or 5; null or
                // an empty list skips the filter and returns the whole list.
                if (schemaNumbers != null && schemaNumbers.Count > 0)
                    result = result.Where(x => schemaNumbers.Contains(x.SkjemaNr)).ToList();
            }
            catch (Exception ex)
            {
                Log.TraceCatch("En feil oppsto ved henting av BeregningSkjemaSoner cargo.", ex);
                if (transaction == null) helper.Abort();
                throw;
            }
            finally
            {
                //We should never have a open transaction after the last db call is completed.
                if (transaction == null) helper.FinalizeTransaction();
            }
            Log.TraceExit(result);

            return result;
        }

        /// <summary>
        /// The result is a DateTime value, so the data layer's value is passed through as is and
        /// there is no null case to check.
        /// </summary>
        internal DateTime HentFravaerSoneStartFraSkjema(int skjemaNr, ITransactionHelper transaction)
        {
            Log.TraceEntry(skjemaNr, transaction);

            ITransactionHelper helper = DataHelper.GetTransactionObject(transaction);
            DateTime result;
            try
            {
                var beregningskjemaSqlDb = new BeregningskjemaSqlDB();
                result = beregningskjemaSqlDb.HentFravaerSoneStartFraSkjema(skjemaNr, helper);
            }
            catch (Exception ex)
            {
                // The schema number is appended to the trace message so a failed lookup can be
                // tied to its schema.
                Log.TraceCatch("En feil oppsto ved henting av fraværssonestart. Skjemanr: " + skjemaNr, ex);
                if (transaction == null) helper.Abort();
                throw;
            }
            finally
            {
                //We should never have a open transaction after the last db call is completed.
                if (transaction == null) helper.FinalizeTransaction();
            }
            Log.TraceExit(result);

            return result;
        }

        public BeregningsskjemaListe ListCalculationSchemas()
        {
            // Calls the worker directly with two nulls; a call of ListCalculationSchemas(null)
            // would match both the List<int> and the ITransactionHelper overloads.
            return ListCalculationSchemes(null, null);
        }

        public BeregningsskjemaListe ListCalculationSchemas(List<int> schemaIdList)
        {
            return ListCalculationSchemes(schemaIdList, null);
        }

        /// <summary>
        /// Reads with no id filter but inside the caller's transaction; ListSkjemaInfo uses it this
        /// way.
        /// </summary>
        internal BeregningsskjemaListe ListCalculationSchemas(ITransactionHelper transaction)
        {
            return ListCalculationSchemes(null, transaction);
        }

        internal BeregningsskjemaListe ListCalculationSchemes(List<int> schemaIdList, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { schemaIdList, transaction });

            BeregningsskjemaListe result;
            ITransactionHelper helper = DataHelper.GetTransactionObject(transaction);
            try
            {
                var beregningskjemaSqlDb = new BeregningskjemaSqlDB();
                // schemaIdList is passed on unchanged, including null, and the data layer decides
                // how to apply it.
                result = beregningskjemaSqlDb.ListCalculationSchemas(schemaIdList, helper);
            }
            catch (Exception ex)
            {
                Log.TraceCatch("Failure fetching calculation schemas list", ex);
                if (transaction == null) helper.Abort();
                throw;
            }
            finally
            {
                //We should never have a open transaction after the last db call is completed.
                if (transaction == null) helper.FinalizeTransaction();
            }

            Log.TraceExit(result);
            return result;
        }

        internal BeregningsskjemaCargo HentBeregningsskjema(int skjemaNr, ITransactionHelper transaction)
        {
            Log.TraceEntry(skjemaNr, transaction);
            // Starts as null, but try either assigns it or the method throws, so callers such as
            // the single-schema ListSkjemaInfo see null only when the data layer returns null.
            BeregningsskjemaCargo result = null;
            ITransactionHelper helper = DataHelper.GetTransactionObject(transaction);

            try
            {
                result = _beregningskjemaSqlDb.HentBeregningsskjema(skjemaNr, helper);
            }
            catch (Exception ex)
            {
                Log.TraceCatch("En feil oppsto ved henting av BeregningSkjema.", ex);
                if (transaction == null) helper.Abort();
                throw;
            }
            finally
            {
                //We should never have a open transaction after the last db call is completed.
                if (transaction == null) helper.FinalizeTransaction();
            }

            Log.TraceExit(result);
            return result;
        }

        public IEnumerable<BeregningsskjemaCargo> GetBeregningsskjemaCargoesBySkjemaNr(IEnumerable<int> skjemaNrList)
        {
            return GetBeregningsskjemaCargoesBySkjemaNr(skjemaNrList, null);
        }

        internal IEnumerable<BeregningsskjemaCargo> GetBeregningsskjemaCargoesBySkjemaNr(IEnumerable<int> skjemaNrList, ITransactionHelper transaction)
        {
            Log.TraceEntry(skjemaNrList, transaction);
            ITransactionHelper helper = DataHelper.GetTransactionObject(transaction);

            IEnumerable<BeregningsskjemaCargo> result;
            try
            {
                result = _beregningskjemaSqlDb.GetBeregningsskjemaCargoesBySkjemaNr(skjemaNrList, helper);
            }
            catch (Exception ex)
            {
                // Logs the exception without a message text, then follows the same
                // abort-and-rethrow rule as the other workers.
                Log.TraceCatch(ex);
                if (transaction == null) helper.Abort();
                throw;
            }
            finally
            {
                //We should never have a open transaction after the last db call is completed.
                if (transaction == null) helper.FinalizeTransaction();
            }


            Log.TraceExit(result);
            return result;
        }

        public BeregningSkjemaAvrundingCargo HentBeregningSkjemaAvrunding(int skjemaNr, AvrundingTypeTid typeTid)
        {
            return HentBeregningSkjemaAvrunding(skjemaNr, typeTid, null);
        }

        /// <summary>
        /// Returns a single rounding row for one schema and rounding type;
        /// GetBeregningSkjemaAvrundingCargoesList calls it with KjerneTid.
        /// </summary>
        public BeregningSkjemaAvrundingCargo HentBeregningSkjemaAvrunding(int skjemaNr, AvrundingTypeTid typeTid, ITransactionHelper transaction)
        {
            Log.TraceEntry(skjemaNr, typeTid, transaction);

            BeregningSkjemaAvrundingCargo result;
            ITransactionHelper helper = DataHelper.GetTransactionObject(transaction);
            try
            {
                result = _beregningskjemaSqlDb.HentBeregningSkjemaAvrunding(skjemaNr, typeTid, helper);
            }
            catch (Exception ex)
            {
                Log.TraceCatch("En feil oppsto ved henting av BeregningSkjemaAvrunding.", ex);
                if (transaction == null) helper.Abort();
                throw;
            }
            finally
            {
                //We should never have a open transaction after the last db call is completed.
                if (transaction == null) helper.FinalizeTransaction();
            }

            Log.TraceExit(result);

            return result;
        }

        public List<BeregningSkjemaAvrundingCargo> ListBeregningSkjemaAvrunding(int skjemaNr, AvrundingTypeTid typeTid)
        {
            return ListBeregningSkjemaAvrunding(skjemaNr, typeTid, null);
        }

        /// <summary>
        /// Per-schema list backed by ListBeregningSkjemaAvrundingForScheme; the private overload
        /// that takes only typeTid is not limited to one schema number.
        /// </summary>
        internal List<BeregningSkjemaAvrundingCargo> ListBeregningSkjemaAvrunding(int skjemaNr, AvrundingTypeTid typeTid, ITransactionHelper transaction)
        {
            Log.TraceEntry(skjemaNr, typeTid, transaction);

            List<BeregningSkjemaAvrundingCargo> result;
            ITransactionHelper helper = DataHelper.GetTransactionObject(transaction);

            try
            {
                result = _beregningskjemaSqlDb.ListBeregningSkjemaAvrundingForScheme(skjemaNr, typeTid, helper);
            }
            catch (Exception ex)
            {
                Log.TraceCatch("En feil oppsto ved henting av BeregningSkjemaAvrunding.", ex);
                if (transaction == null) helper.Abort();
                throw;
            }
            finally
            {
                //We should never have a open transaction after the last db call is completed.
                if (transaction == null) helper.FinalizeTransaction();
            }

            Log.TraceExit(result);
            return result;
        }

        /// <summary>
        /// ListSkjemaInfo uses this to fetch core-time rounding rows in one query, and
        /// GetSkjemaInfo then matches them to schemas by SkjemaNr.
        /// </summary>
        private List<BeregningSkjemaAvrundingCargo> ListBeregningSkjemaAvrunding(AvrundingTypeTid typeTid, ITransactionHelper transaction)
        {
            Log.TraceEntry(typeTid, transaction);
            List<BeregningSkjemaAvrundingCargo> result;
            ITransactionHelper helper = DataHelper.GetTransactionObject(transaction);

            try
            {
                result = _beregningskjemaSqlDb.ListBeregningSkjemaAvrunding(typeTid, helper);
            }
            catch (Exception ex)
            {
                Log.TraceCatch("En feil oppsto ved henting av BeregningSkjemaAvrunding.", ex);
                if (transaction == null) helper.Abort();
                throw;
            }
            finally
            {
                //We should never have a open transaction after the last db call is completed.
                if (transaction == null) helper.FinalizeTransaction();
            }

            Log.TraceExit(result);
            return result;
        }

        /// <summary>
        /// Reads all schemas, all zones and all core-time rounding rows inside one transaction, then
        /// joins them by schema number in memory.
        /// </summary>
        private List<SkjemaInfoCargo> ListSkjemaInfo(ITransactionHelper transaction)
        {
            Log.TraceEntry(transaction);
            // The three reads below receive helper rather than the original argument, so none of
            // them finalizes it; this method finalizes it once, after all three.
            ITransactionHelper helper = DataHelper.GetTransactionObject(transaction);

            BeregningsskjemaListe beregningsskjemaListe;
            List<BeregningSkjemaSonerCargo> beregningSkjemaSonerCargoesList;
            List<BeregningSkjemaAvrundingCargo> beregningSkjemaAvrundingCargoesList;
            try
            {
                // helper is typed ITransactionHelper, so this picks the transaction overload with
                // no id filter, not the List<int> one.
                beregningsskjemaListe = ListCalculationSchemas(helper);
                beregningSkjemaSonerCargoesList = ListBeregningSkjemaSoner(helper);
                beregningSkjemaAvrundingCargoesList = ListBeregningSkjemaAvrunding(AvrundingTypeTid.KjerneTid, helper);
            }
            catch (Exception ex)
            {
                Log.TraceCatch("Error when getting schemaInfo.", ex);
                if (transaction == null) helper.Abort();
                throw;
            }
            finally
            {
                //We should never have a open transaction after the last db call is completed.
                if (transaction == null) helper.FinalizeTransaction();
            }
            // The join runs after the finally, so it does no database work and holds no
            // transaction owned by this method.
            Log.TraceExit(beregningsskjemaListe);
            return GetSkjemaInfo(beregningsskjemaListe, beregningSkjemaSonerCargoesList, beregningSkjemaAvrundingCargoesList);
        }

        public List<SkjemaInfoCargo> ListSkjemaInfo()
        {
            return ListSkjemaInfo(null);
        }

        public List<BeregningSkjemaAvrundingCargo> ListBeregningSkjemaAvrunding(AvrundingTypeTid avrundingTypeTid)
        {
            return ListBeregningSkjemaAvrunding(avrundingTypeTid, null);
        }

        /// <summary>
        /// Builds the same SkjemaInfoCargo as the all-schemas path, but from one schema, its zone
        /// and its core-time rounding row, all read on one helper.
        /// </summary>
        private SkjemaInfoCargo ListSkjemaInfo(int schemaId, ITransactionHelper transaction)
        {
            Log.TraceEntry(schemaId, transaction);
            ITransactionHelper helper = DataHelper.GetTransactionObject(transaction);

            SkjemaInfoCargo result = null;
            try
            {
                var beregningsskjemaListe = new BeregningsskjemaListe();
                var beregningsskjemaCargo = HentBeregningsskjema(schemaId, helper);
                // An unknown schema yields null without reading zones or rounding rows.
                if (beregningsskjemaCargo != null)
                {
                    // Wrapping the single schema in a BeregningsskjemaListe lets GetSkjemaInfo be
                    // reused unchanged.
                    beregningsskjemaListe.Add(schemaId, beregningsskjemaCargo);

                    var beregningSkjemaSonerCargoesList = GetBeregningSkjemaSonerCargoesList(schemaId, helper);
                    var beregningSkjemaAvrundingCargoesList = GetBeregningSkjemaAvrundingCargoesList(schemaId, helper);
                    var list = GetSkjemaInfo(beregningsskjemaListe, beregningSkjemaSonerCargoesList, beregningSkjemaAvrundingCargoesList);
                    // GetSkjemaInfo emits one entry per schema in the list, so with one schema
                    // added, list[0] is that schema's info.
                    if (list.Count > 0)
                        result = list[0];
                }
            }
            catch (Exception ex)
            {
                Log.TraceCatch("En feil oppsto ved ListSchemaTime liste.", ex);
                if (transaction == null) helper.Abort();
                throw;
            }
            finally
            {
                //We should never have a open transaction after the last db call is completed.
                if (transaction == null) helper.FinalizeTransaction();
            }

            Log.TraceExit(result);
            return result;
        }

        public SkjemaInfoCargo ListSkjemaInfo(int schemaId)
        {
            return ListSkjemaInfo(schemaId, null);
        }

        /// <summary>
        /// Wraps the single core-time rounding row in a list so it fits GetSkjemaInfo; no row gives
        /// an empty list.
        /// </summary>
        private List<BeregningSkjemaAvrundingCargo> GetBeregningSkjemaAvrundingCargoesList(int schemaId, ITransactionHelper transaction)
        {
            Log.TraceEntry(schemaId, transaction);
            ITransactionHelper helper = DataHelper.GetTransactionObject(transaction);

            var list = new List<BeregningSkjemaAvrundingCargo>();
            BeregningSkjemaAvrundingCargo beregningSkjemaAvrunding = null;
            try
            {
                // Only the core-time rounding type is read, which matches what the all-schemas
                // summary uses.
                beregningSkjemaAvrunding = HentBeregningSkjemaAvrunding(schemaId, AvrundingTypeTid.KjerneTid, helper);
            }
            catch (Exception)
            {
                if (transaction == null) helper.Abort();
            }
            finally
            {
                //We should never have a open transaction after the last db call is completed.
                if (transaction == null) helper.FinalizeTransaction();
            }

            // When the lookup set no value, the list stays empty and GetSkjemaInfo keeps the
            // minimum-value defaults for that schema's work-time start and end.
            if (beregningSkjemaAvrunding != null)
                list.Add(beregningSkjemaAvrunding);

            Log.TraceExit(list);
            return list;
        }

        /// <summary>
        /// Wraps the zone from GetWorkSchemeZone in a list; a missing zone, including the
        /// int.MinValue case, gives an empty list.
        /// </summary>
        private List<BeregningSkjemaSonerCargo> GetBeregningSkjemaSonerCargoesList(int schemaId, ITransactionHelper transaction)
        {
            Log.TraceEntry(schemaId, transaction);
            ITransactionHelper helper = DataHelper.GetTransactionObject(transaction);

            try
            {
                var beregningSkjemaSonerCargo = GetWorkSchemeZone(schemaId, helper);

                var list = new List<BeregningSkjemaSonerCargo>();
                if (beregningSkjemaSonerCargo != null)
                    list.Add(beregningSkjemaSonerCargo);

                Log.TraceExit(list);
                return list;
            }
            catch (Exception)
            {
                if (transaction == null) helper.Abort();
                throw;
            }
            finally
            {
                //We should never have a open transaction after the last db call is completed.
                if (transaction == null) helper.FinalizeTransaction();
            }
        }

        /// <summary>
        /// Joins schemas to zones and rounding rows by SkjemaNr like a left join: each schema
        /// yields exactly one SkjemaInfoCargo, in the enumeration order of beregningsskjemaListe,
        /// matched or not.
        /// </summary>
        private List<SkjemaInfoCargo> GetSkjemaInfo(BeregningsskjemaListe beregningsskjemaListe, List<BeregningSkjemaSonerCargo> beregningSkjemaSonerCargoesList, List<BeregningSkjemaAvrundingCargo> beregningSkjemaAvrundingCargoesList)
        {
            Log.TraceEntry(beregningsskjemaListe, beregningSkjemaSonerCargoesList, beregningSkjemaAvrundingCargoesList);
            var list = new List<SkjemaInfoCargo>();
            // These declarations need initial values; the real per-schema defaults are set again
            // at the top of each loop pass.
            var FRAVAER_SONE_START = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
            var FRAVAER_SONE_SLUTT = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
            var ARB_TID_START = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
            var ARB_TID_SLUTT = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
            foreach (var pair in beregningsskjemaListe)
            {
                // Resetting here keeps one schema's times from carrying into the next schema when
                // that one has no match; without it, schema 5 with no zone would show schema 3's
                // zone times.
                FRAVAER_SONE_START = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
                FRAVAER_SONE_SLUTT = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
                ARB_TID_START = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
                ARB_TID_SLUTT = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
                var cargo = pair.Value;
                var skjemaNr = cargo.SkjemaNr;
                var skjemaNavn = cargo.SkjemaNavn;
                var kortSkjemaNavn = cargo.KortSkjemaNavn;
                // Only the hour and minute of SkjemaArbLengde count toward the work length.
                var skjemaArbLengde = ConvertToDouble(cargo.SkjemaArbLengde);

                // If several zones share a SkjemaNr, the last one in the list wins, because each
                // match overwrites the values taken before it.
                foreach (var beregningSkjemaSonerCargo in beregningSkjemaSonerCargoesList)
                {
                    if (beregningSkjemaSonerCargo.SkjemaNr != skjemaNr)
                        continue;

                    FRAVAER_SONE_START = beregningSkjemaSonerCargo.FravaerSoneStart;
                    FRAVAER_SONE_SLUTT = beregningSkjemaSonerCargo.FravaerSoneSlutt;
                }

                // The same last-match-wins rule applies to rounding rows; only FraTid and TilTid
                // are taken from each match.
                foreach (var beregningSkjemaAvrundingCargo in beregningSkjemaAvrundingCargoesList)
                {
                    if (skjemaNr != beregningSkjemaAvrundingCargo.SkjemaNr)
                        continue;

                    ARB_TID_START = beregningSkjemaAvrundingCargo.FraTid;
                    ARB_TID_SLUTT = beregningSkjemaAvrundingCargo.TilTid;
                }
                // Schemas with no match still produce an entry, with the
                // DATETIME_MINVALUE_FOR_WINTID defaults in the missing times.
                var s = new SkjemaInfoCargo(skjemaNr, skjemaNavn, kortSkjemaNavn, skjemaArbLengde, FRAVAER_SONE_START, FRAVAER_SONE_SLUTT, ARB_TID_START, ARB_TID_SLUTT);
                list.Add(s);
            }
            return list;
        }

        /// <summary>
        /// Drops the date and seconds and hands the hour and minute to
        /// DataHelper.KonverterTidString2Double100Deler as text split on ':'. Minutes are not
        /// zero-padded, so 07:30 becomes "7:30" and 07:05 becomes "7:5".
        /// </summary>
        private double ConvertToDouble(DateTime workHours)
        {
            var hstring = workHours.Hour.ToString();
            var mString = workHours.Minute.ToString();
            var retVal = DataHelper.KonverterTidString2Double100Deler(hstring + ":" + mString, ":");
            return retVal;
        }

        /// <summary>
        /// Forwards both arguments unchanged with a null transaction, so the worker owns the helper
        /// it obtains.
        /// </summary>
        public GeneriskIdOgCargoListe<int, CalculationFormWithRelationsCargo> ListCalculationFormWithRelations(string brukerId, bool checkInUse)
        {
            return ListCalculationFormWithRelations(brukerId, checkInUse, null);
        }

    }
}
