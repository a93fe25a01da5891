/*
 * Lists employee registrations and employee-date records for the registration service by
 * forwarding queries to _registreringSqlDb and shaping what comes back. Most public methods pass a
 * null transaction to an internal overload. That overload gets a transaction object from
 * DataHelper and, when it was given none, aborts it on failure and finalizes it afterwards, so a
 * caller that supplies its own transaction keeps control of it. A few methods add logic of their
 * own: splitting very large position lists, choosing the day-extension query, trimming date ranges
 * in memory, and filtering or regrouping lists that were already fetched.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Dynamic.Core;
using Calmeria.Cargo;
using Calmeria.Cargo.Registrering;
using SupportLibrary.Data;
using Calmeria.DataAccess;
using SupportLibrary.Logging;

namespace Calmeria.Service
{
    public partial class RegistreringService:AbstractService
    {
        /// <summary>
        /// Returns the employee-date list for the given positions in the date range, optionally
        /// narrowed by calculation code and approval state. Both branches produce the same set of
        /// rows; they differ only in whether the position filter is applied by the database or here
        /// in memory.
        /// </summary>
        internal AnsattDatoListe ListAnsattDato(List<long> positionsList, DateTime fromDate, DateTime toDate, ITransactionHelper transaction,
            BeregningVerdierEnum? calculationCode = null, bool? isApproved = null)
        {
            Log.TraceEntry(positionsList, fromDate, toDate, transaction, calculationCode, isApproved);
            AnsattDatoListe returnValue;
            // When transaction is null, the object returned here belongs to this method and is
            // finalized in the finally block; otherwise the caller's transaction is used and left
            // open.
            var t = DataHelper.GetTransactionObject(transaction);
            try
            {
                // A null list makes the comparison false, so null goes to the else branch and
                // reaches the query unchanged. Lists of 5000 entries or fewer are passed straight
                // to the query.
                if(positionsList?.Count >5000)
                {
                   // For more than 5000 positions the query runs with no position filter, and the
                   // rows are narrowed afterwards. For example, 6000 ids fetch every row in the
                   // range, and only rows whose AnsattNr is among those 6000 are kept.
                   var ansattDatoListeAll = _registreringSqlDb.ListAnsattDato(null, fromDate, toDate, t, calculationCode, isApproved);
                    // A HashSet makes each membership test constant time and collapses duplicate
                    // ids.
                    var idsMap = new HashSet<long>(positionsList);
                    returnValue = new AnsattDatoListe(ansattDatoListeAll.Values.Where(x => idsMap.Contains(x.AnsattNr)).ToList());
                }
                else
                {
                    returnValue = _registreringSqlDb.ListAnsattDato(positionsList, fromDate, toDate, t,  calculationCode, isApproved);
                }
               
                
            }
            catch (Exception e)
            {
                Log.TraceCatch("En feil oppsto ved henting av ansattdato liste" , e);
                // Only a transaction owned by this method is aborted; a caller's transaction is
                // left for the caller to handle, and the exception is rethrown either way.
                if (transaction == null)
                    t.Abort();
                throw;
            }
            finally
            {
                // Runs after success and after the rethrow alike, so an owned transaction is
                // always finalized, including after an abort.
                if (transaction == null)
                    t.FinalizeTransaction();
            }

            Log.TraceExit(returnValue);
            return returnValue;
        }


        /// <summary>
        /// Public entry with no transaction. The arguments are reordered to match the internal
        /// method, where the position list comes after the transaction.
        /// </summary>
        public Dictionary<long, List<DateTime>> ListUnsubmittedAnsattDatosForPositions(List<long> positionsList, DateTime fromDate, DateTime toDate,
           BeregningVerdierEnum? calculationCode = null, bool? isApproved = null)
        {
           return ListUnsubmittedAnsattDatosInInterval(fromDate, toDate, null, positionsList, calculationCode, isApproved);
        }

        /// <summary>
        /// Returns a map from position id to the dates in the interval that the query reports as
        /// unsubmitted. A null positionsList is passed through to the query as is.
        /// </summary>
        internal Dictionary<long, List<DateTime>> ListUnsubmittedAnsattDatosInInterval(DateTime fromDate, DateTime toDate, ITransactionHelper transaction, 
            List<long> positionsList = null,
             BeregningVerdierEnum? calculationCode = null, bool? isApproved = null)
        {
            Log.TraceEntry(positionsList, fromDate, toDate, transaction, calculationCode, isApproved);
            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);
            try
            {
                var returnValue = _registreringSqlDb.ListUnsubmittedAnsattDatosInInterval(fromDate, toDate,t, positionsList,
                    calculationCode, isApproved);
                Log.TraceExit(returnValue);
                return returnValue;
            }
            catch (Exception ex)
            {
                Log.TraceCatch("Failure listing position-id unsubmitted-date ansatt dato map",ex);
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
        /// This and the following four wrappers add nothing but a null transaction, so each call
        /// runs in a transaction owned by the internal overload.
        /// </summary>
        public RegistreringsListe ListRegistreringerFraDato(long ansattNr, DateTime fraDato)
        {
            return ListRegistreringerFraDato(ansattNr, fraDato, null);
        }

        public RegistreringsListe ListRegistreringerTilDato(long ansattNr, DateTime tilDato)
        {
            return ListRegistreringerTilDato(ansattNr, tilDato, null);
        }

        public RegistreringsListe ListRegistreringerFraOgMedDatoTilOgMedDato(long ansattNr, DateTime fraOgMedDato, DateTime tilOgMedDato)
        {
            return ListRegistreringerFraOgMedDatoTilOgMedDato(ansattNr, fraOgMedDato, tilOgMedDato, null);
        }

        public RegistreringCargo GetRegistreringCargoBySequenceNumber(long sequenceNumber)
        {
            return GetRegistreringCargoBySequenceNumber(sequenceNumber, null);
        }

        public RegistreringsListe ListRegistreringerFraOgMedDatoTilOgMedDatoFraStempDatoTid(long ansattNr, DateTime fraOgMedDato, DateTime tilOgMedDato)
        {
           return ListRegistreringerFraOgMedDatoTilOgMedDatoFraStempDatoTid(ansattNr, fraOgMedDato, tilOgMedDato, null);
        }

        /// <summary>
        /// Forwards all arguments unchanged to
        /// ListRegistrationsOnDateForPositionExpandingWithDognplassering.
        /// </summary>
        [SupportLibrary.Logging.Log]
        public RegistreringsListe ListRegistreringerMedHensynPaaDognUtvidelse(long ansattNr, DateTime dato, bool includePastMidnight, ITransactionHelper transaction)
        {
            return ListRegistrationsOnDateForPositionExpandingWithDognplassering(ansattNr, dato, includePastMidnight, transaction);
        }

        /// <summary>
        /// Picks the query for one employee's day inside DataHelper.TransactionWrapper, which hands
        /// the lambda the transaction to use.
        /// </summary>
        public RegistreringsListe ListRegistreringerMedHensynPaaDognUtvidelse(long ansattNr, DateTime dato, AnsattBeregningSkjemaCargo ansattBeregningSkjema, bool includePastMidnight, ITransactionHelper transaction)
        {
            return DataHelper.TransactionWrapper(transaction, t =>
            {
                // The time of day is dropped, so both paths work from midnight of the requested
                // date.
                var theDate = dato.Date;
                // Only DognUtvidelseMinus equal to 1 selects the negative extension. A null
                // schedule or a null MSkjemaCargo makes the comparison false and falls back to the
                // plain day listing with includePastMidnight.
                if (ansattBeregningSkjema?.MSkjemaCargo?.DognUtvidelseMinus == 1)
                {
                    return ListRegistreringerNegativDognUtvidelse(ansattNr, theDate, ansattBeregningSkjema, t);
                }
                return ListRegistreringer(ansattNr, theDate, includePastMidnight, t);
            });
          
        }

        /// <summary>
        /// Computes when the extended day starts by subtracting only the Hour of DognUtvidelse from
        /// dato; minutes are ignored. For dato at midnight and an Hour of 6, the result is 18:00 on
        /// the previous day, converted with DateTime2dbDateTimeFormat. The caller's check of
        /// DognUtvidelseMinus guarantees MSkjemaCargo is not null here.
        /// </summary>
        private DateTime StartDognutVidelse(AnsattBeregningSkjemaCargo ansCargo, DateTime dato)
        {
            var dagensdognstart = dato.AddHours(-ansCargo.MSkjemaCargo.DognUtvidelse.Hour);
            return DataHelper.DateTime2dbDateTimeFormat(dagensdognstart);
        }

        /// <summary>
        /// Lists one employee's registrations for a day whose start is pulled back into the
        /// previous evening. dato is expected to be midnight, as supplied by the caller above.
        /// </summary>
        internal RegistreringsListe ListRegistreringerNegativDognUtvidelse(long ansattNr, DateTime dato, AnsattBeregningSkjemaCargo ansattBeregningSkjema, ITransactionHelper transaction)
        {
            Log.TraceEntry(ansattNr,dato,ansattBeregningSkjema,transaction);
            var startDognutVidelse = StartDognutVidelse(ansattBeregningSkjema, dato);
            // One second before the next midnight. From midnight, this is 23:59:59 on the same
            // date, so the window ends with the requested day.
            var endTime = dato.AddDays(1) - TimeSpan.FromSeconds(1);

            RegistreringsListe returnValue;
            var t = DataHelper.GetTransactionObject(transaction);
            try
            {
                returnValue = _registreringSqlDb.ListRegistreringerMedDognUtvidelse(ansattNr, dato, startDognutVidelse, endTime, t);
               
   
            }
            catch(Exception e)
            {
                Log.TraceCatch("En feil oppsto ved listing av registreringer til ansatt. Ansattnr: " + ansattNr, e);
                if (transaction == null)
                    t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null)
                    t.FinalizeTransaction();            
            }

            Log.TraceExit(returnValue);
            return returnValue;
        }
        
        public Dictionary<long, RegistreringsListe> ListRegistrationsOnDateForPositionsInList(List<long> positionIds, DateTime dato,bool pastMidnight)
        {
            return ListRegistrationsOnDateForPositionsInList(positionIds, dato, pastMidnight,null);
        }
     
        /// <summary>
        /// Lists registrations for several positions on a single day. The day is passed as both
        /// start and end, and null is passed for the absence code filter.
        /// </summary>
        internal Dictionary<long, RegistreringsListe> ListRegistrationsOnDateForPositionsInList(List<long> positionIds, DateTime dato, bool pastMidnight, ITransactionHelper transaction)
        {
            Log.TraceEntry(positionIds, dato, pastMidnight, transaction);
            Dictionary<long, RegistreringsListe> returnValue;
            var t = DataHelper.GetTransactionObject(transaction);
            try
            {
                returnValue = _registreringSqlDb.ListRegistreringer(positionIds, null, dato.Date, dato.Date, t, pastMidnight);
            }
            catch (Exception ex)
            {
                Log.TraceCatch("Listing registration failed for given positions " , ex);
                if (transaction == null)
                    t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null)
                    t.FinalizeTransaction();
            }
            Log.TraceExit(returnValue);
            return returnValue;
        }

        public Dictionary<long, RegistreringsListe> ListRegistrationsForPositionsInListThatMatchRegistrationTypes(
             List<long> positionIds, List<int> absenceCodeIds,
            DateTime startDate,
            DateTime endDate, List<string> registrationTypes, bool pastMidnight)
        {
            return ListRegistrationsForPositionsInListThatMatchRegistrationTypes(positionIds, absenceCodeIds, startDate, endDate, registrationTypes, pastMidnight, null);
        }
        /// <summary>
        /// Like the single-day listing, but over a range of whole days and restricted to the given
        /// registration types and absence codes. Both dates are truncated to midnight before they
        /// reach the query.
        /// </summary>
        internal Dictionary<long, RegistreringsListe> ListRegistrationsForPositionsInListThatMatchRegistrationTypes(List<long> positionIds,  List<int> absenceCodeIds,
            DateTime startDate,
               DateTime endDate,  List<string> registrationTypes, bool pastMidnight, ITransactionHelper transaction)
        {
            Log.TraceEntry(positionIds, startDate, endDate, registrationTypes, transaction);
            Dictionary<long, RegistreringsListe> returnValue;
            var t = DataHelper.GetTransactionObject(transaction);
            try
            {
                returnValue = _registreringSqlDb.ListRegistreringer(positionIds, absenceCodeIds, startDate.Date, endDate.Date, t, pastMidnight, registrationTypes);
            }
            catch (Exception ex)
            {
                Log.TraceCatch("Listing registration failed for given positions ", ex);
                if (transaction == null)
                    t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null)
                    t.FinalizeTransaction();
            }
            Log.TraceExit(returnValue);
            return returnValue;
        }



        /// <summary>
        /// Public single-employee form of the per-day listing; includePastMidnight defaults to
        /// false.
        /// </summary>
        public RegistreringsListe ListRegistreringer(long ansattNr, DateTime dato, bool includePastMidnight = false)
        {
            return ListRegistreringer(ansattNr, dato, includePastMidnight, null);
        }
        /// <summary>
        /// Reuses the multi-position query with a one-element list.
        /// </summary>
        internal RegistreringsListe ListRegistreringer(long ansattNr, DateTime dato, bool includePastMidnight, ITransactionHelper transaction)
        {
            // FirstOrDefault on an empty dictionary yields a default pair whose Value is null.
            var returnList = ListRegistrationsOnDateForPositionsInList(new List<long>() { ansattNr }, dato, includePastMidnight,
                transaction).FirstOrDefault().Value;
            // An employee with no registrations that day gets an empty list, never null.
            return returnList ?? new RegistreringsListe();
        }

        /// <summary>
        /// Lists one employee's registrations starting at fraDato, using the same transaction
        /// ownership rule as the methods above.
        /// </summary>
        internal RegistreringsListe ListRegistreringerFraDato(long ansattNr, DateTime fraDato, ITransactionHelper transaction)
        {
            Log.TraceEntry(ansattNr, fraDato, transaction);
            RegistreringsListe returnValue;
            var t = DataHelper.GetTransactionObject(transaction);
            try
            {
                returnValue = _registreringSqlDb.ListRegistreringerFraDato(ansattNr, fraDato, t);
            }
            catch (Exception e)
            {
                Log.TraceCatch("En feil oppsto ved listing av registreringer (fradato) til ansatt. Ansattnr: " + ansattNr, e);
                if (transaction == null)
                    t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null)
                    t.FinalizeTransaction();
            }
            Log.TraceExit(returnValue);
            return returnValue;
        }
        
        public List<RegistreringCargo> ListRegistrationsForPositionBetweenDates(long positionId, DateTime fromDate,DateTime toDate)
        {
            return ListRegistrationsForPositionBetweenDates(positionId, fromDate, toDate, null);
        }

        /// <summary>
        /// Only the start date goes to the query. The end date is applied afterwards, in memory.
        /// </summary>
        internal List<RegistreringCargo> ListRegistrationsForPositionBetweenDates(long positionId, DateTime fromDate, DateTime toDate, ITransactionHelper transaction)
        {
            Log.TraceEntry(positionId, fromDate, transaction);
            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);
            List<RegistreringCargo> returnValue;
            try
            {
                returnValue =  _registreringSqlDb.ListRegistrationsForPositionFromDate(positionId, fromDate, t)
                    .Where(x => x.Dato.Date <= toDate.Date).ToList();
            }
            catch (Exception ex)
            {
                Log.TraceCatch(ex);
                if (transaction == null)
                    t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null)
                    t.FinalizeTransaction();
            }
            Log.TraceExit(returnValue);
            return returnValue;
        }

        /// <summary>
        /// Lists one employee's registrations up to tilDato, with the same transaction handling as
        /// the other single-employee queries.
        /// </summary>
        internal RegistreringsListe ListRegistreringerTilDato(long ansattNr, DateTime tilDato, ITransactionHelper transaction)
        {
            Log.TraceEntry(ansattNr, tilDato, transaction);
            RegistreringsListe returnValue;
            var t = DataHelper.GetTransactionObject(transaction);
            try
            {
                returnValue =  _registreringSqlDb.ListRegistreringerTilDato(ansattNr, tilDato, t);
            }
            catch (Exception e)
            {
                Log.TraceCatch("En feil oppsto ved listing av registreringer(tildato) til ansatt. Ansattnr: " + ansattNr, e);
                if (transaction == null)
                    t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null)
                    t.FinalizeTransaction();
            }
            Log.TraceExit(returnValue);
            return returnValue;
        }


        /// <summary>
        /// Lists one employee's registrations between the two dates, with both bounds passed to the
        /// query unchanged.
        /// </summary>
        internal RegistreringsListe ListRegistreringerFraOgMedDatoTilOgMedDato(long ansattNr, DateTime fraOgMedDato, DateTime tilOgMedDato, ITransactionHelper transaction)
        {
            Log.TraceEntry(ansattNr, fraOgMedDato, tilOgMedDato, transaction);
            RegistreringsListe returnValue;
            var t = DataHelper.GetTransactionObject(transaction);
            try
            {
                returnValue =  _registreringSqlDb.ListRegistreringerFraOgMedDatoTilOgMedDato(ansattNr, fraOgMedDato, tilOgMedDato, t);
     
            }
            catch (Exception e)
            {
                Log.TraceCatch("En feil oppsto ved listing av registreringer(fra og med, til og med til ansatt. Ansattnr: " + ansattNr, e);
                if (transaction == null)
                    t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null)
                    t.FinalizeTransaction();
            }
            Log.TraceExit(returnValue);
            return returnValue;
        }

        /// <summary>
        /// Wraps the employee in a one-element list and uses the defaults useStempDatoTid true and
        /// useOriginalParameters false.
        /// </summary>
        internal RegistreringsListe ListRegistreringerFraOgMedDatoTilOgMedDatoFraStempDatoTid(long ansattNr, DateTime fraOgMedDato, DateTime tilOgMedDato,
            ITransactionHelper transaction)
        {
            var returnValue = ListRegistrationsForPositionsInIntervalByStempDatoTidAndOrDate(new List<long>() { ansattNr }, fraOgMedDato, tilOgMedDato,
                transaction);
            // As in ListRegistreringer, an empty result becomes an empty list rather than null.
            return returnValue.FirstOrDefault().Value ?? new RegistreringsListe();
        }


        /// <summary>
        /// Filters an already loaded list in memory and does not query the database.
        /// </summary>
        public RegistreringsListe GetRegistrationsForPositionInDateIntervalFromMapByParameters(long positionId, 
            DateTime fromDateTime, DateTime toDateTime,
            RegistreringsListe registrationsListMap, 
            bool useDato, bool useStempDatoTid)
        {
            var retList = new RegistreringsListe();
            var retIndex = 0;
            // A null registrationsListMap throws a NullReferenceException here.
            foreach (var registration in registrationsListMap.Values)
            {
                bool matchesDWithinDateInterval = true;
                bool matchesSwithinDateInterval = true;
                // The Dato test compares calendar days inclusively, so any time on fromDateTime's
                // or toDateTime's day matches.
                if (useDato)
                {
                    matchesDWithinDateInterval = registration.Dato.Date >= fromDateTime.Date && registration.Dato.Date <= toDateTime.Date;
                }
                // The timestamp test compares full date and time inclusively. With both flags
                // false, every registration passes.
                if (useStempDatoTid)
                {
                    matchesSwithinDateInterval = registration.RegistrationDateAndTime >= fromDateTime && registration.RegistrationDateAndTime <= toDateTime;
                }
                if (matchesSwithinDateInterval && matchesDWithinDateInterval)
                {
                    // Matches are given new keys 0, 1, 2 and so on, in the order Values yields
                    // them. The original keys are not kept, so three matches taken from keys 4, 9
                    // and 12 become 0, 1 and 2.
                    retList.Add(retIndex, registration);
                    retIndex++;
                }
            }

            return retList;
        }

       



        public Dictionary<long, RegistreringsListe> ListRegistrationsWithMatchingPfieldsInIntervalByStempDatoTid(
            SelectedPfields selectedPfields,
            DateTime fromDateTime, 
            DateTime toDateTime)
        {
            return ListRegistrationsWithMatchingPfieldsInIntervalByStempDatoTid(selectedPfields, fromDateTime, toDateTime, null);
        }
        /// <summary>
        /// Lists registrations whose P-fields match the selected values within a timestamp
        /// interval, returned per position.
        /// </summary>
        internal Dictionary<long, RegistreringsListe> ListRegistrationsWithMatchingPfieldsInIntervalByStempDatoTid(
            SelectedPfields selectedPfields,
            DateTime fromDateTime, DateTime toDateTime, ITransactionHelper transaction)
        {
            Log.TraceEntry(selectedPfields, fromDateTime, toDateTime, transaction);

            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);
            try
            {
              
                // An empty array is turned into null, so the query sees the same value for an
                // empty filter as for one that was never given. A null selectedPfields makes all
                // five lists null.
                var pfield1List = selectedPfields?.Pfield1List == null || selectedPfields.Pfield1List.Length < 1 ? null : selectedPfields?.Pfield1List;
                var pfield2List = selectedPfields?.Pfield2List == null || selectedPfields.Pfield2List.Length < 1 ? null : selectedPfields?.Pfield2List;
                var pfield3List = selectedPfields?.Pfield3List == null || selectedPfields.Pfield3List.Length < 1 ? null : selectedPfields?.Pfield3List;
                var pfield4List = selectedPfields?.Pfield4List == null || selectedPfields.Pfield4List.Length < 1 ? null : selectedPfields?.Pfield4List;
                var pfield5List = selectedPfields?.Pfield5List == null || selectedPfields.Pfield5List.Length < 1 ? null : selectedPfields?.Pfield5List;
                var ret =  _registreringSqlDb.ListRegistrationsWithMatchingPfieldsInIntervalByStempDatoTid(pfield1List, pfield2List, pfield3List, pfield4List, pfield5List,
                    fromDateTime, toDateTime, t);

                Log.TraceExit(ret);
                return ret;

            }
            catch (Exception ex)
            {
                Log.TraceCatch("Failure listing registrations matching pfields by stempdatotid", ex);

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
        


        public Dictionary<long, RegistreringsListe> ListRegistrationsForPositionsInIntervalByStempDatoTidAndOrDate(List<long> positionList,
            DateTime fromDateTime, DateTime toDateTime, bool useStempDatoTid = true, bool useOriginalParameters = false)
        {
           return ListRegistrationsForPositionsInIntervalByStempDatoTidAndOrDate(positionList, fromDateTime, toDateTime, null, useStempDatoTid, useOriginalParameters);
        }
  
        /// <summary>
        /// Lists registrations per position in an interval. The two flags are passed to the query
        /// unchanged.
        /// </summary>
        internal Dictionary<long, RegistreringsListe> ListRegistrationsForPositionsInIntervalByStempDatoTidAndOrDate(List<long> positionList,
    DateTime fromDateTime, DateTime toDateTime, ITransactionHelper transaction,
    bool useStempDatoTid = true, bool useOriginalParameters = false)
        {
            Log.TraceEntry(positionList, fromDateTime, toDateTime, transaction, useStempDatoTid, useOriginalParameters);

            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);
            try
            {
                var registrationsByPosition = new Dictionary<long, RegistreringsListe>();
                // A null or empty position list returns an empty dictionary without a query, but
                // the owned transaction is still obtained and finalized.
                if (positionList != null && positionList.Count > 0)
                {
                    registrationsByPosition = _registreringSqlDb.ListRegistrationsForPositionsInIntervalByStempDatoTidAndOrDate(positionList,
                        fromDateTime, toDateTime, t, useStempDatoTid, useOriginalParameters);

                }
                Log.TraceExit(registrationsByPosition);
                return registrationsByPosition;

            }
            catch (Exception ex)
            {
                Log.TraceCatch("Failure listing registrations for positions in interval by stempdatotidand date", ex);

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
        /// Regroups each position's registration list into a map from day to the registrations on
        /// that day. The grouping key is the date part of RegistrationDateAndTime when
        /// useActualDateTime is true; otherwise Dato is used as stored, without truncation. Within
        /// each day, entries keep the order in which Values yields them.
        /// </summary>
        public Dictionary<long, Dictionary<DateTime, List<RegistreringCargo>>>
            GetPositionDateRegistrationMapFromPositionRegistrationListMap(Dictionary<long, RegistreringsListe> positionRegistrationListMap, 
            bool useActualDateTime)
        {
            return positionRegistrationListMap.ToDictionary(x => x.Key, x => x.Value.GroupBy(y =>
              useActualDateTime ? y.Value.RegistrationDateAndTime.Date : y.Value.Dato).ToDictionary(y => y.Key, y => y.Select(z => z.Value).ToList()));
        }


        /// <summary>
        /// Public form with no transaction; it forwards to the overload that takes one.
        /// </summary>
        public Dictionary<long, Dictionary<DateTime, List<RegistreringCargo>>> ListRegistrationsForPositionsInInterval(List<long> positionList, 
            DateTime fromDateTime, DateTime toDateTime)
        {
            return ListRegistrationsForPositionsInInterval(positionList, fromDateTime, toDateTime, null);
        }

       

    }
}
