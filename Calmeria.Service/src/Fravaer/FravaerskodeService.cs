/*
 * Wraps FravaerskodeSqlDB to list, fetch, save, delete and check absence codes, most of them as a
 * public overload that passes a null transaction to an internal overload taking an
 * ITransactionHelper. Most internal overloads get their transaction from
 * DataHelper.GetTransactionObject and finalize it, and usually abort it on failure, only when the
 * caller passed null, so a caller's transaction is left for the caller to finish. ListAbsenceCodes
 * and SaveAbsenceCode pass the transaction to DataHelper.TransactionWrapper instead. Single-id
 * lookups and the full list go through ListAbsenceCodesInListOrAll. One list variant also drops
 * two codes whose ids come from system values read through GrunndataService.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using SupportLibrary.Data;
using Calmeria.Cargo;
using Calmeria.Cargo.Felles;
using Calmeria.Cargo.Fravaer;
using Calmeria.DataAccess.Fravaer;
using Calmeria.Service.Grunndata;
using SupportLibrary.Extensions;
using SupportLibrary.Logging;
using MethodBoundaryAspect.Fody.Attributes;


namespace Calmeria.Service.Fravaer
{
    public class FravaerskodeService : AbstractService
    {
        /// <summary>
        /// Static, so the static ListAbsenceCodeNotTomorrowCode overload can log through it as
        /// well.
        /// </summary>
        private static readonly ITraceLog Log = LogHelper.GetTraceLogger(typeof(FravaerskodeService));
        /// <summary>
        /// Shared data-access object used only by ListAbsenceCodesInListOrAll and SaveAbsenceCode;
        /// the other methods create a new FravaerskodeSqlDB for each call.
        /// </summary>
        private readonly FravaerskodeSqlDB _sqlDb = new FravaerskodeSqlDB();
        /// <summary>
        /// Source of the system values that FilterOutTreatmentDayAndAwaitingSick uses to pick the
        /// codes to remove.
        /// </summary>
        private readonly GrunndataService _baseDataService = new GrunndataService();

        #region Constructors

        /// <summary>
        /// Konstruktør for FravaerskodeService
        /// </summary>
        public FravaerskodeService()
        {
            #region Logging

            Log.TraceEntry();

            #endregion Logging

            #region Logging

            Log.TraceExit();

            #endregion Logging
        }//Konstruktør

        #endregion Constructors


        /// <summary>
        /// Hent fellesdata for fravaerskode
        /// </summary>
        /// <returns></returns>
        public GeneriskIdOgCargoListe<int, FravaerskodeCargo> ListAbsenceCodesWithoutTreatmentDayAndAwaitingSick()
        {
            // A null transaction makes the internal overload create its own transaction, finalize
            // it, and abort it on error.
            return ListAbsenceCodesWithoutTreatmentDayAndAwaitingSick(null);
        }




        /// <summary>
        /// Hent fellesdata for fravaerskode
        /// </summary>
        /// <param name="transaction"></param>
        /// <returns></returns>
        internal GeneriskIdOgCargoListe<int, FravaerskodeCargo> ListAbsenceCodesWithoutTreatmentDayAndAwaitingSick(ITransactionHelper transaction)
        {
            #region Logging

            Log.TraceEntry(new[] { transaction });

            #endregion Logging

            // When transaction is null, t is a transaction this method owns and must close;
            // otherwise t belongs to the caller, who finishes it.
            var t = DataHelper.GetTransactionObject(transaction);
            try
            {
                // Uses a fresh FravaerskodeSqlDB with the same query as
                // ListAbsenceCodeNotTomorrowCode, so the two lists differ only by the filtering
                // below.
                var res = new FravaerskodeSqlDB().ListAbsenceCodeNotTomorrowCode(t);

                // Filtering uses the same t, so the system-value reads run in this transaction. It
                // removes entries from res in place rather than building a new list.
                res = FilterOutTreatmentDayAndAwaitingSick(res, t);
                #region Logging

                Log.TraceExit(res);

                #endregion Logging
                return res;
            }
            catch (Exception ex)
            {
                #region Logging

                Log.TraceCatch("En feil oppsto ved henting av Fravaerskode", ex);

                #endregion Logging

                // Only an owned transaction is aborted here; a caller's transaction stays open for
                // the caller to handle, and the bare throw keeps the original stack trace.
                if (transaction == null) t.Abort();
                throw;
            }
            finally
            {
                // Runs after success and after the abort above, so an owned transaction is
                // finalized on every path while a caller's is not touched.
                if (transaction == null) t.FinalizeTransaction();
            }//try
        }//ListAbsenceCodesWithoutTreatmentDayAndAwaitingSick




        /// <summary>
        /// Hent fellesdata for fravaerskode
        /// </summary>
        /// <returns></returns>
        public GeneriskIdOgCargoListe<int, FravaerskodeCargo> ListAbsenceCodeNotTomorrowCode()
        {
            return ListAbsenceCodeNotTomorrowCode(null);
        }




        /// <summary>
        /// Hent fellesdata for fravaerskode
        /// </summary>
        /// <param name="transaction"></param>
        /// <returns></returns>
        internal static GeneriskIdOgCargoListe<int, FravaerskodeCargo> ListAbsenceCodeNotTomorrowCode(ITransactionHelper transaction)
        {
            #region Logging

            Log.TraceEntry(new[] { transaction });

            #endregion Logging

            var t = DataHelper.GetTransactionObject(transaction);
            try
            {
                var res = new FravaerskodeSqlDB().ListAbsenceCodeNotTomorrowCode(t);

                #region Logging

                Log.TraceExit(res);

                #endregion Logging
                return res;
            }
            catch (Exception ex)
            {
                #region Logging

                Log.TraceCatch("En feil oppsto ved henting av Fravaerskode", ex);

                #endregion Logging

                if (transaction == null) t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null) t.FinalizeTransaction();
            }//try
        }//ListAbsenceCodeNotTomorrowCode


        /// <summary>
        /// List absencecodes on id list
        /// </summary>
        /// <param name="absenceCodes"></param>
        /// <returns></returns>
        public GeneriskIdOgCargoListe<int, FravaerskodeCargo> ListAbsenceCodes(List<int> absenceCodes)
        {
            return ListAbsenceCodes(absenceCodes, null);
        }//ListAbsenceCodes


        /// <summary>
        /// List absencecodes on id list
        /// </summary>
        /// <param name="absenceCodes"></param>
        /// <param name="transaction"></param>
        /// <returns></returns>
        [Log]
        internal GeneriskIdOgCargoListe<int, FravaerskodeCargo> ListAbsenceCodes(List<int> absenceCodes, ITransactionHelper transaction)
        {
            // TransactionWrapper receives the caller's transaction and runs the lambda with t, in
            // place of the explicit try/catch/finally used elsewhere in this class.
            return DataHelper.TransactionWrapper(transaction, t =>
            {
                var codes = new GeneriskIdOgCargoListe<int, FravaerskodeCargo>();
                // A null or empty list returns an empty collection without a query; without this
                // guard the call below would treat a null or empty list as a request for every
                // code.
                if (absenceCodes.IsNullOrEmpty()) return codes;

                codes = new GeneriskIdOgCargoListe<int, FravaerskodeCargo>(ListAbsenceCodesInListOrAll(absenceCodes, t), false);

                return codes;
            });
        }//ListAbsenceCodes


        /// <summary>
        /// List absence codes from absence code list. If list is empty, then list all
        /// </summary>
        /// <param name="absenceCodes"></param>
        /// <returns></returns>
        public Dictionary<int, FravaerskodeCargo> ListAbsenceCodesInListOrAll(List<int> absenceCodes)
        {
            return ListAbsenceCodesInListOrAll(absenceCodes, null);
        }


        /// <summary>
        /// List absence codes from absence code list. If list is empty, then list all
        /// </summary>
        /// <param name="absenceCodes"></param>
        /// <param name="transaction"></param>
        /// <returns></returns>
        internal Dictionary<int, FravaerskodeCargo> ListAbsenceCodesInListOrAll(List<int> absenceCodes, ITransactionHelper transaction)
        {
            #region Logging

            Log.TraceEntry(new object[] { absenceCodes, transaction });

            #endregion Logging

            var t = DataHelper.GetTransactionObject(transaction);
            try
            {
                // ListAbsenceCode passes null here to get every code, and GetAbsenceCodeCargoById
                // passes a one-element list to get a single code.
                var absenceCodesDictionary = _sqlDb.ListAbsenceCodesInListOrAll(absenceCodes, t);

                #region Logging

                Log.TraceExit(absenceCodesDictionary);

                #endregion Logging

                return absenceCodesDictionary;
            }
            catch (Exception ex)
            {
                #region Logging

                Log.TraceCatch("Failure listing absence codes", ex);

                #endregion Logging

                if (transaction == null) t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null) t.FinalizeTransaction();
            }
        }


        /// <summary>
        /// List all absence codes
        /// </summary>
        /// <returns></returns>
        public GeneriskIdOgCargoListe<int, FravaerskodeCargo> ListAbsenceCode()
        {
            return ListAbsenceCode(null);
        }


        /// <summary>
        /// List all absence codes
        /// </summary>
        /// <param name="transaction"></param>
        /// <returns></returns>
        internal GeneriskIdOgCargoListe<int, FravaerskodeCargo> ListAbsenceCode(ITransactionHelper transaction)
        {
            // Null asks ListAbsenceCodesInListOrAll for every code; the dictionary is wrapped in
            // the same list type the other list methods return.
            return new GeneriskIdOgCargoListe<int, FravaerskodeCargo>(ListAbsenceCodesInListOrAll(null, transaction), false);
        }


        /// <summary>
        /// Get absence code cargo by id
        /// </summary>
        /// <param name="absenceCodeId"></param>
        /// <returns></returns>
        public FravaerskodeCargo GetAbsenceCodeCargoById(int absenceCodeId)
        {
            return GetAbsenceCodeCargoById(absenceCodeId, null);
        }


        /// <summary>
        /// Get absence code cargo by id
        /// </summary>
        /// <param name="absenceCodeId"></param>
        /// <param name="transaction"></param>
        /// <returns></returns>
        internal FravaerskodeCargo GetAbsenceCodeCargoById(int absenceCodeId, ITransactionHelper transaction)
        {
            // Example: for id 42 the list is { 42 }. If no code has that id, the dictionary is
            // empty and FirstOrDefault yields null, so callers must expect null.
            var absenceCode = ListAbsenceCodesInListOrAll(new List<int> { absenceCodeId }, transaction).Values.FirstOrDefault();
            
            return absenceCode;
        }


        /// <summary>
        /// Lagre fravaerskode, ny eller endret.
        /// </summary>
        /// <param name="c">Fravaerskode cargo.</param>
        /// <returns>Fravaerskodenr ved vellykket lagring, ellers 0.</returns>
        public int SaveAbsenceCode(FravaerskodeCargo c)
        {
            return SaveAbsenceCode(c, null);
        }//SaveAbsenceCode

        [Log]
        internal int SaveAbsenceCode(FravaerskodeCargo code, ITransactionHelper transaction)
        {
            return DataHelper.TransactionWrapper(transaction, t =>
            {
                // IsNew picks insert or update. The call's result must be exactly 1 for the code's
                // FravaerskodeNr to come back; any other value, 0 or 2 alike, gives 0, the failure
                // value described above.
                var result = code.IsNew
                    ? _sqlDb.NewAbsenceCode(code, t) == 1 ? code.FravaerskodeNr : 0
                    : _sqlDb.UpdateAbsenceCode(code, t) == 1 ? code.FravaerskodeNr : 0;
                return result;
            });

        }

        public int DeleteAbsenceCode(int absenceCodeNr)
        {
            return DeleteAbsenceCode(absenceCodeNr, null);
        }//DeleteAbsenceCode


        internal int DeleteAbsenceCode(int absenceCodeNr, ITransactionHelper transaction)
        {
            #region Logging

            Log.TraceEntry(new object[] { absenceCodeNr, transaction });

            #endregion Logging

            var t = DataHelper.GetTransactionObject(transaction);
            try
            {
                // The data layer's integer result is returned unchanged; this method adds no check
                // on it.
                var result = new FravaerskodeSqlDB().DeleteAbsenceCode(absenceCodeNr, t);

                #region Logging

                Log.TraceExit(result);

                #endregion Logging
                return result;
            }
            catch (Exception ex)
            {
                #region Logging

                Log.TraceCatch("En feil oppsto ved sletting  av Fravaerskode, FravaerskodeNr =" + absenceCodeNr, ex);

                #endregion Logging

                if (transaction == null) t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null) t.FinalizeTransaction();
            }//try
        }//DeleteAbsenceCode

        public int DeleteAbsenceTomorrowCodeForAbsenceCode(int categoryNr)
        {
            return DeleteAbsenceTomorrowCodeForAbsenceCode(categoryNr, null);
        }//DeleteAbsenceTomorrowCodeForAbsenceCode


        internal int DeleteAbsenceTomorrowCodeForAbsenceCode(int categoryNr, ITransactionHelper transaction)
        {
            #region Logging

            Log.TraceEntry(new object[] { categoryNr, transaction });

            #endregion Logging

            var t = DataHelper.GetTransactionObject(transaction);
            try
            {
                // categoryNr is passed straight to the data layer as the only key for the
                // deletion.
                var result = new FravaerskodeSqlDB().DeleteAbsenceTomorrowCodeForAbsenceCode(categoryNr, t);

                #region Logging

                Log.TraceExit(result);

                #endregion Logging
                return result;
            }
            catch (Exception ex)
            {
                #region Logging

                Log.TraceCatch("En feil oppsto ved sletting av Fravaerskode fra imorgen for kategori nr =" + categoryNr, ex);

                #endregion Logging

                if (transaction == null) t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null) t.FinalizeTransaction();
            }//try
        }

        public bool CheckIfAbsenceCodeCanBeUsedOnPage(int absenceCodeNr, AbsenceCodeFilterEnum pageEnum)
        {
            return CheckIfAbsenceCodeCanBeUsedOnPage(absenceCodeNr, pageEnum, null);
        }


        internal bool CheckIfAbsenceCodeCanBeUsedOnPage(int absenceCodeNr, AbsenceCodeFilterEnum pageEnum, ITransactionHelper transaction)
        {
            #region Logging

            Log.TraceEntry(new object[] { absenceCodeNr, pageEnum, transaction });

            #endregion Logging

            var t = DataHelper.GetTransactionObject(transaction);
            try
            {
                var result = new FravaerskodeSqlDB().CheckIfAbsenceCodeCanBeUsedOnPage(absenceCodeNr, pageEnum, t);

                #region Logging

                Log.TraceExit(result);

                #endregion Logging
                return result;
            }
            catch (Exception ex)
            {
                #region Logging

                Log.TraceCatch(ex);

                #endregion Logging

                // On failure the exception is rethrown without calling Abort; the finally block
                // still finalizes a transaction this method owns.
                throw;
            }
            finally
            {
                if (transaction == null) t.FinalizeTransaction();
            }//try
        }

        /// <summary>
        /// Answers the same question as CheckIfAbsenceCodeCanBeUsedOnPage from a cargo already
        /// loaded, with no database access or transaction; absenceCodeNr is only written to the
        /// trace log.
        /// </summary>
        public bool CheckIfAbsenceCodeCanBeUsedOnPageFromCargo(int absenceCodeNr, AbsenceCodeFilterEnum pageEnum, FravaerskodeCargo absenceCodeCargo)
        {
            #region Logging

            Log.TraceEntry(new object[] { absenceCodeNr, pageEnum, absenceCodeCargo });

            #endregion Logging

            try
            {
                var result = false;
                // Each page has its own flag on the cargo, and only the value 1 counts as allowed,
                // so a flag of 0 or 2 gives false. A null cargo throws when a known page reads its
                // flag.
                switch (pageEnum)
                {
                    case AbsenceCodeFilterEnum.Registration:
                        result = absenceCodeCargo.VisibleInRegistration == 1;
                        break;
                    case AbsenceCodeFilterEnum.Maintenance:
                        result = absenceCodeCargo.VisibleInMaintenance == 1;
                        break;
                    case AbsenceCodeFilterEnum.Absence:
                        result = absenceCodeCargo.VisibleInAbsence == 1;
                        break;
                    case AbsenceCodeFilterEnum.SickLeave:
                        result = absenceCodeCargo.VisibleInSickLeave == 1;
                        break;
                    case AbsenceCodeFilterEnum.AbsenceOverlaps:
                        result = absenceCodeCargo.VisibleInAbsenceOverlaps == 1;
                        break;
                    default:
                        // An enum value not listed above throws, and the catch below logs it and
                        // rethrows it to the caller.
                        throw new NotSupportedException("Ansece Code filter not supported: " + pageEnum);
                }//switch
                #region Logging

                Log.TraceExit(result);

                #endregion Logging
                return result;
            }
            catch (Exception ex)
            {
                #region Logging

                Log.TraceCatch("Failure checking if absence code can be used on page", ex);

                #endregion Logging

                throw;
            }
        }

        public bool CheckIfAbsenceNameExist(int absenceCodeNr, string absenceName)
        {
            return CheckIfAbsenceNameExist(absenceCodeNr, absenceName, null);
        }

        internal bool CheckIfAbsenceNameExist(int absenceCodeNr, string absenceName, ITransactionHelper transaction)
        {
            #region Logging

            Log.TraceEntry(new object[] { absenceCodeNr, absenceName, transaction });

            #endregion Logging

            var t = DataHelper.GetTransactionObject(transaction);
            try
            {
                // The data layer does the lookup; both arguments go to it unchanged and its bool
                // is returned as is.
                var result = new FravaerskodeSqlDB().CheckIfAbsenceNameExist(absenceCodeNr, absenceName, t);

                #region Logging

                Log.TraceExit(result);

                #endregion Logging
                return result;
            }
            catch (Exception ex)
            {
                #region Logging

                Log.TraceCatch(ex);

                #endregion Logging

                throw;
            }
            finally
            {
                if (transaction == null) t.FinalizeTransaction();
            }//try
        }

        public bool CheckIfAbsenceIdExist(int absenceCodeNr)
        {
            return CheckIfAbsenceIdExist(absenceCodeNr, null);
        }

        internal bool CheckIfAbsenceIdExist(int absenceCodeNr, ITransactionHelper transaction)
        {
            #region Logging

            Log.TraceEntry(new object[] { absenceCodeNr, transaction });

            #endregion Logging

            var t = DataHelper.GetTransactionObject(transaction);
            try
            {
                var result = new FravaerskodeSqlDB().CheckIfAbsenceIdExist(absenceCodeNr, t);

                #region Logging

                Log.TraceExit(result);

                #endregion Logging
                return result;
            }
            catch (Exception ex)
            {
                #region Logging

                Log.TraceCatch(ex);

                #endregion Logging

                throw;
            }
            finally
            {
                if (transaction == null) t.FinalizeTransaction();
            }//try
        }

        public bool AbsenceCodesContainExternallyManagedCode(IEnumerable<int> absenceCodes)
        {
            return AbsenceCodesContainExternallyManagedCode(absenceCodes, null);
        }


        /// <summary>
        /// An empty sequence gives false without any lookup; a null one makes Distinct throw
        /// ArgumentNullException, which is logged and rethrown.
        /// </summary>
        internal bool AbsenceCodesContainExternallyManagedCode(IEnumerable<int> absenceCodes, ITransactionHelper transaction)
        {
            #region Logging

            Log.TraceEntry(new object[] { absenceCodes, transaction });

            #endregion Logging

            // t is passed to every lookup below, so all of them run in this one transaction; each
            // id checked costs one call to ListAbsenceCodesInListOrAll.
            var t = DataHelper.GetTransactionObject(transaction);
            try
            {
                // Duplicate ids are looked up once. Any stops at the first externally managed
                // code. An id with no code gives null here and counts as not externally managed.
                var result = absenceCodes.Distinct().Any(code => GetAbsenceCodeCargoById(code, t)?.ManagedExternally == true);

                #region Logging

                Log.TraceExit(result);

                #endregion Logging
                return result;
            }
            catch (Exception ex)
            {
                #region Logging

                Log.TraceCatch(ex);

                #endregion Logging

                throw;
            }
            finally
            {
                if (transaction == null) t.FinalizeTransaction();
            }//try
        }


        /// <summary>
        /// Reads two code ids from system values and removes those entries from the list it was
        /// given, returning that same list. A missing value, or one of 0 or below, leaves its code
        /// in place. Example: a treatment-day value of "17" and no awaiting-sick value remove only
        /// code 17.
        /// </summary>
        private GeneriskIdOgCargoListe<int, FravaerskodeCargo> FilterOutTreatmentDayAndAwaitingSick(GeneriskIdOgCargoListe<int, FravaerskodeCargo> absenceCodes, ITransactionHelper transaction)
        {
            var treatmentDayCode = 0;
            var awaitingSick = 0;
            // res is the same object as absenceCodes, so the caller's list is changed too.
            var res = absenceCodes;
            
            var codeTreatmentDay = _baseDataService.GetWtSystemValue(wtSystemNokkelEnum.TreatmentDaysCode, transaction);
            // int.Parse throws on a non-numeric value; in
            // ListAbsenceCodesWithoutTreatmentDayAndAwaitingSick that reaches the catch, which
            // aborts an owned transaction.
            if (codeTreatmentDay != null) treatmentDayCode = int.Parse(codeTreatmentDay.Value);
            
            // Same lookup for the awaiting-sick code, read in the same transaction.
            var codeSick = _baseDataService.GetWtSystemValue(wtSystemNokkelEnum.avventende_syk_kode, transaction);
            if (codeSick != null) awaitingSick = int.Parse(codeSick.Value);

            // Guards against 0, the default when no value is set, so no entry is removed for an
            // unset key.
            if (treatmentDayCode > 0)
                res.Remove(treatmentDayCode);

            if (awaitingSick > 0)
                res.Remove(awaitingSick);

            return res;
        }
    }//class FravaerskodeService
}//Namespace
