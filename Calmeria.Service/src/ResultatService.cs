using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Threading;
using Calmeria.Cargo;
using Calmeria.Cargo.Ansatt;
using Calmeria.Cargo.AbsenceCheck;
using Calmeria.Cargo.Beregning;
using Calmeria.Cargo.Employee;
using Calmeria.Cargo.Felles;
using Calmeria.Cargo.Fravaer;
using Calmeria.Cargo.Grunndata;
using Calmeria.Cargo.Konfigurasjon;
using Calmeria.Cargo.Prosjekt;
using Calmeria.Cargo.Registrering;
using Calmeria.Cargo.Resultat;
using Calmeria.Cargo.Sikkerhet;
using Calmeria.Cargo.Utlaan;
using Calmeria.DataAccess;
using Calmeria.DataAccess.Grunndata;
using Calmeria.Resources;
using Calmeria.Service.Ansatt;
using Calmeria.Service.Approval;
using Calmeria.Service.AbsenceCheck;
using Calmeria.Service.Assignments;
using Calmeria.Service.Beregning;
using Calmeria.Service.Grunndata;
using Calmeria.Service.Jobb;
using Calmeria.Service.Utlaan;
using SupportLibrary.Data;
using SupportLibrary.Exceptions;
using SupportLibrary.Extensions;
using SupportLibrary.Logging;
using SupportLibrary.SupportLib;

namespace Calmeria.Service
{
    /// <summary>
    /// Stateless service apart from the collaborators it holds. Several methods also create
    /// services such as EmployeeService, ApprovalService or a fresh ResultatSqlDB on the spot
    /// instead of using these fields, so injecting a different collaborator through the constructor
    /// does not affect those calls.
    /// </summary>
    public class ResultatService : AbstractService
    {
        /// <summary>
        /// One static logger is shared by every instance, and all TraceEntry, TraceExit and
        /// TraceCatch calls in this class go through it.
        /// </summary>
        private static readonly ITraceLog Log = LogHelper.GetTraceLogger(typeof(ResultatService));
        private readonly RegistreringService _registreringService;
        private readonly ResultatSqlDB _resultatSqlDb;
        private readonly AnsattTilordningService _ansattTilordningService;
        private readonly AnsattService _ansattService;
        private readonly GrunndataService _grunndataService;
        private readonly AvvikService _avvikService;
        private readonly OppsettService _oppsettService;
        private readonly FirmaService _firmaService;
        /// <summary>
        /// Created inline rather than passed to the constructor, so both constructors end up with a
        /// default AssignmentsService that callers cannot replace.
        /// </summary>
        private readonly AssignmentsService _assignmentsService = new AssignmentsService();

        /// <summary>
        /// Stores each collaborator as given, with no null checks; a null argument only shows up
        /// later as a NullReferenceException inside whichever method first uses that collaborator.
        /// </summary>
        public ResultatService(
            ResultatSqlDB resultatSqlDb,
            RegistreringService registreringService,
            AnsattTilordningService ansattTilordningService,
            AnsattService ansattService,
            GrunndataService grunndataService,
            AvvikService avvikService,
            OppsettService oppsettService,
            FirmaService firmaService
        )
        {
            _registreringService = registreringService;
            _resultatSqlDb = resultatSqlDb;
            _ansattTilordningService = ansattTilordningService;
            _ansattService = ansattService;
            _grunndataService = grunndataService;
            _avvikService = avvikService;
            _oppsettService = oppsettService;
            _firmaService = firmaService;
        }

        /// <summary>
        /// Default constructor that builds a new instance of each collaborator and chains to the
        /// main constructor; the trace calls run after the chained constructor has already assigned
        /// the fields.
        /// </summary>
        public ResultatService()
            : this(
                new ResultatSqlDB(),
                new RegistreringService(),
                new AnsattTilordningService(),
                new AnsattService(),
                new GrunndataService(),
                new AvvikService(),
                new OppsettService(),
                new FirmaService()
            )
        {
            Log.TraceEntry();
            Log.TraceExit();
        }

        /// <summary>
        /// Hent periode status
        /// </summary>
        public string FinnStatusPaaPeriode(PeriodTypeEnum periodType, ResultatPeriodeListe periodeListe, CultureInfo ci)
        {
            // Builds one localized status text for a list of days from each day's Godkjent value.
            // Each value raises one or more of four counters, and the counters are then compared
            // with the number of days to pick the most complete status that every day satisfies,
            // checked from the strictest group downward.
            Log.TraceEntry(periodType, periodeListe);
            // Sets the thread's UI culture so the resource strings read below come out in the
            // language of ci; the setting stays on the thread after this method returns and
            // affects later resource lookups on it.
            Thread.CurrentThread.CurrentUICulture = ci;
            // okAndLoBoth counts days whose value raises both ok and lo, which lets the third test
            // below count days in either group once instead of twice.
            var ok = 0;
            var lo = 0;
            var okOgLo = 0;
            var okAndLoBoth = 0;
            var status = "";
            var count = periodeListe.Count;

            // Values outside 0 to 7 match no case and, like 0, raise no counter, so such a day can
            // only ever lead to the last, not-approved label.
            foreach (var res in periodeListe)
            {
                // Counter mapping: 1 raises ok; 4 raises lo; 2 raises ok, lo and okAndLoBoth; 3
                // raises all four; 7 raises ok and okOgLo; 5 raises lo and okOgLo; 6 raises only
                // okOgLo.
                switch (res.Value.Godkjent)
                {
                    case 1:
                        ok++; break;
                    case 2:
                        ok++; lo++; okAndLoBoth++; break;
                    case 4:
                        lo++; break;
                    case 3:
                        ok++; lo++; okOgLo++; okAndLoBoth++; break;
                    case 7:
                        ok++; okOgLo++; break;
                    case 5:
                        lo++; okOgLo++; break;
                    case 6:
                        okOgLo++; break;
                    case 0:
                        break;
                }
            }

            // An empty list skips labelling entirely and the method returns the empty string, with
            // no period-type prefix.
            if (count > 0)
            {
                // Only Period, Month and Week set a prefix; any other period type leaves status
                // empty, so the result then begins with the single space added below.
                switch (periodType)
                {
                    case PeriodTypeEnum.Period:
                        status = WinTid.WinTidBM_Generell_Period; break;
                    case PeriodTypeEnum.Month:
                        status = WinTid.WinTidBM_Generell_Month; break;
                    case PeriodTypeEnum.Week:
                        status = WinTid.WinTidBM_Generell_Week; break;
                }

                status = status + " ";

                // Worked example: three days with values 3, 6 and 7 give okOgLo = 3, equal to
                // count, so the first label is chosen even though ok is only 2.
                if (okOgLo == count)
                {
                    status += WinTid.WinTidBM_Generell_PeriodeGodkjentLonn;
                }
                else if (lo == count)
                {
                    status += WinTid.WinTidBM_Generell_PeriodeGodkjentLeder;
                }
                else if ((ok + lo - okAndLoBoth) == count)
                {
                    status += WinTid.WinTidBM_Generell_PeriodeGodkjentAnsatt;
                }
                else
                {
                    status += WinTid.WinTidBM_Generell_PeriodeIkkeGodkjent;
                }
            }


            Log.TraceExit(status);
            return status;
        }

        public DagligStatusInfoCargo HentDagligStatusInfo(long ansattNr)
        {
            // Public entry without a transaction, so the internal overload creates and finalizes
            // its own transaction object.
            return HentDagligStatusInfo(ansattNr, null);
        }

        public AkkumulertUtKategoriCargo HentAkkumulertKategoriUt(List<long> positions, int kategoriNr, DateTime dato)
        {
            // Public entry without a transaction; a DataNotFoundException from the data layer
            // reaches the caller unwrapped.
            return HentAkkumulertKategoriUt(positions, kategoriNr, dato, null);
        }

        public LonnsgruppeSaldoListe HentLonnsGruppeSaldo(long ansattNr)
        {
            // Public entry without a transaction; the internal overload handles the
            // sickness-category swap and the vacation override.
            return HentLonnsGruppeSaldo(ansattNr, null);
        }
        /// <summary>
        /// Henter daglig resultat for posten. Dagen i DagligResultatCargo er den samme som dato oppgis som.
        /// </summary>
        /// <param name="ansattNr">stillingsid</param>
        /// <param name="dato">gitt dagsdato</param>
        public DagligResultatCargo HentDagligResultat(long ansattNr, DateTime dato)
        {
            // Public entry that supplies none of the optional preloaded values, so the internal
            // overload fetches all of them itself.
            return HentDagligResultat(ansattNr, dato, null);
        }

        internal DagligResultatCargo HentDagligResultat(long ansattNr, DateTime dato, ITransactionHelper transaction, bool useOnlyMSchemas = false, AnsattDatoCargo datocargo = null, RegistreringsListe regliste = null, AnsattAvvikKalenderCargo aakCargo = null, KalenderDataCargo kdCargo = null, List<BeregningsskjemaCargo> workSchemaMap = null, ResultatDagListe dayResultsList = null)
        {
            // Builds one day's result for a position from four parts: the day's result rows, its
            // registrations, the stored day record and the calculation scheme. Every optional
            // argument lets a batch caller hand in data it has already loaded, and each one left
            // null is fetched here inside the same transaction object.
            Log.TraceEntry(ansattNr, dato, transaction, useOnlyMSchemas, datocargo, regliste, aakCargo, kdCargo, workSchemaMap, dayResultsList);
            DagligResultatCargo retObj;
            var cmp = DataHelper.GetTransactionObject(transaction);
            try
            {
                ResultatDagListe rdListe;
                try
                {
                    // Each ?? only fetches when the caller passed nothing. A missing day record is
                    // replaced by an empty AnsattDatoCargo, so the properties read when building
                    // the result never come from a null reference.
                    rdListe = dayResultsList ?? GetDayResultsListForPositionId(ansattNr, dato, cmp);
                    regliste = regliste ?? _registreringService.ListRegistreringer(ansattNr, dato, true, cmp);
                    datocargo = datocargo ?? _registreringService.HentAnsattDato(ansattNr, dato, cmp) ?? new AnsattDatoCargo();
                }
                catch (Exception ex)
                {
                    var exc = new CouldNotFetchDataException("Feil oppsto under henting av lonnsgruppesaldo til ansatt ID=" + ansattNr.ToString(CultureInfo.InvariantCulture), ex);
                    Log.TraceCatch(exc);
                    throw exc;
                }

                AnsattBeregningSkjemaCargo beregningScheme;
                try
                {
                    // The scheme lookup receives the day record and the optional calendar and
                    // schema data so it does not have to query them again. A DataNotFoundException
                    // is logged and rethrown as is; any other exception goes straight to the outer
                    // catch without being wrapped.
                    beregningScheme = _ansattTilordningService.HentBeregningsSkjema(ansattNr, dato, useOnlyMSchemas, cmp, datocargo, aakCargo, kdCargo, workSchemaMap);
                }
                catch (DataNotFoundException ex)
                {
                    Log.TraceCatch(ex);
                    throw;
                }

                // The result carries dato exactly as passed, including any time part, together
                // with the approval, calculation, distribution and transfer fields copied from the
                // day record.
                retObj = new DagligResultatCargo(dato, beregningScheme, datocargo.Godkjent, datocargo.BerKode,
                    rdListe, regliste, datocargo.FordeltFerdig, datocargo.GodkjentAv, datocargo.GodkjentDato, datocargo.OverfortAv, datocargo.OverfortDato);
            }
            catch (Exception)
            {
                // Aborts only a transaction object this method created; a caller-supplied one is
                // left for the caller to roll back. The finally block below still finalizes it
                // after the abort.
                if (transaction == null)
                    cmp.Abort();
                throw;
            }
            finally
            {
                if (transaction == null)
                    cmp.FinalizeTransaction();
            }
            Log.TraceExit(retObj);
            return retObj;
        }

        public DailyTimeData ListDailyTimeData(long positionId, DateTime date)
        {
            // Public entry without a transaction; all optional preloaded values are left null.
            return ListDailyTimeData(positionId, date, null);
        }

        internal DailyTimeData ListDailyTimeData(long positionId, DateTime date, ITransactionHelper transaction, bool useOnlyMSchemas = false, AnsattDatoCargo datocargo = null, AnsattAvvikKalenderCargo aakCargo = null, KalenderDataCargo kdCargo = null, List<BeregningsskjemaCargo> workSchemaMap = null, ResultatDagListe dayResultsList = null)
        {
            // Same shape as HentDagligResultat, but the day's rows come from GetDailyResultsList
            // and the result has no registration list.
            Log.TraceEntry(positionId, date, transaction, useOnlyMSchemas, datocargo, aakCargo, kdCargo, workSchemaMap, dayResultsList);
            DailyTimeData retObj;
            var cmp = DataHelper.GetTransactionObject(transaction);
            try
            {
                // The date is truncated to midnight for this query only; the later calls still get
                // the full date. This call sits outside the inner try, so its failures are
                // rethrown by the outer catch without being wrapped in CouldNotFetchDataException.
                List<DailyResultCargo> dailyResults = GetDailyResultsList(positionId, date.Date, cmp);
                try
                {
                    // A missing day record again becomes an empty AnsattDatoCargo so the fields
                    // copied into DailyTimeData are always readable.
                    datocargo = datocargo ?? _registreringService.HentAnsattDato(positionId, date, cmp) ?? new AnsattDatoCargo();
                }
                catch (Exception ex)
                {
                    var exc = new CouldNotFetchDataException("Feil oppsto under henting av lonnsgruppesaldo til ansatt ID=" + positionId.ToString(CultureInfo.InvariantCulture), ex);
                    Log.TraceCatch(exc);
                    throw exc;
                }

                AnsattBeregningSkjemaCargo beregningScheme;
                try
                {
                    // Passes the resolved day record and the optional calendar and schema data
                    // through to the scheme lookup; DataNotFoundException is logged and rethrown
                    // unchanged.
                    beregningScheme = _ansattTilordningService.HentBeregningsSkjema(positionId, date, useOnlyMSchemas, cmp, datocargo, aakCargo, kdCargo, workSchemaMap);
                }
                catch (DataNotFoundException ex)
                {
                    Log.TraceCatch(ex);
                    throw;
                }

                retObj = new DailyTimeData(date, beregningScheme, datocargo.Godkjent, datocargo.BerKode, dailyResults,
                    datocargo.FordeltFerdig, datocargo.GodkjentAv, datocargo.GodkjentDato, datocargo.OverfortAv, datocargo.OverfortDato);
            }
            catch (Exception)
            {
                if (transaction == null)
                    cmp.Abort();
                throw;
            }
            finally
            {
                if (transaction == null)
                    cmp.FinalizeTransaction();
            }
            Log.TraceExit(retObj);
            return retObj;

        }

        public DagligResultatCargo HentDagligResultatMedAkkumulerte(long ansattNr, DateTime dato)
        {
            // Public entry without a transaction.
            return HentDagligResultatMedAkkumulerte(ansattNr, dato, null);
        }
        /// <summary>
        /// Henter daglig resultat for posten. Dagen i DagligResultatCargo er den samme som dato oppgis som. Henter også ut
        /// akkumulerte resultater for dagen.
        /// </summary>
        /// <param name="ansattNr">stillingsid</param>
        /// <param name="dato">gitt dagsdato</param>
        internal DagligResultatCargo HentDagligResultatMedAkkumulerte(long ansattNr, DateTime dato, ITransactionHelper transaction)
        {
            // Variant of HentDagligResultat whose row list contains the day's results followed by
            // the accumulated rows for that day, taken from HentResultatListeDagAkkumulert. It has
            // no preloaded arguments and always uses the general scheme lookup with
            // useOnlyMSchemas false.
            Log.TraceEntry(ansattNr, dato, transaction);
            DagligResultatCargo retObj;
            var cmp = DataHelper.GetTransactionObject(transaction);
            try
            {
                ResultatDagListe rdListe;
                RegistreringsListe regliste;
                AnsattDatoCargo datocargo;
                try
                {
                    // Returns day rows first and accumulated rows after them, all in one list with
                    // continuing keys.
                    rdListe = HentResultatListeDagAkkumulert(ansattNr, dato, cmp);
                    regliste = _registreringService.ListRegistreringer(ansattNr, dato, true, cmp);
                    datocargo = _registreringService.HentAnsattDato(ansattNr, dato, cmp) ?? new AnsattDatoCargo();
                }
                catch (Exception ex)
                {
                    var exc = new CouldNotFetchDataException("Feil oppsto under henting av lonnsgruppesaldo til ansatt ID=" + ansattNr.ToString(CultureInfo.InvariantCulture), ex);
                    Log.TraceCatch(exc);
                    throw exc;
                }

                AnsattBeregningSkjemaCargo beregningScheme;
                try
                {
                    // Only the day record is passed on; the calendar and schema caches of the
                    // other overloads are not used here.
                    beregningScheme = _ansattTilordningService.HentBeregningsSkjema(ansattNr, dato, false, cmp, datocargo);
                }
                catch (DataNotFoundException ex)
                {
                    Log.TraceCatch(ex);
                    throw;
                }

                retObj = new DagligResultatCargo(dato, beregningScheme, datocargo.Godkjent, datocargo.BerKode,
                    rdListe, regliste, datocargo.FordeltFerdig, datocargo.GodkjentAv, datocargo.GodkjentDato, datocargo.OverfortAv, datocargo.OverfortDato);
            }
            catch (Exception)
            {
                if (transaction == null)
                    cmp.Abort();
                throw;
            }
            finally
            {
                if (transaction == null)
                    cmp.FinalizeTransaction();
            }
            Log.TraceExit(retObj);
            return retObj;
        }

        public DagligResultatCargo GetDailyResultsIncludingZeroResults(long ansattNr, DateTime dato)
        {
            // Public entry without a transaction.
            return GetDailyResultsIncludingZeroResults(ansattNr, dato, null);
        }

        internal List<DagligResultatTabellCargo> ListDailyResultsForTimeIntervalAndCategories(List<long> positionsIdList, DateTimeInterval dateTimeInterval, List<int> categories, ITransactionHelper transaction)
        {
            // Reads daily rows and keeps only those in the absence-category range that have a real
            // corrected value. HentMaxResultatPeriode depends on this filter for its totals.
            Log.TraceEntry(positionsIdList, dateTimeInterval, categories, transaction);
            var ct = DataHelper.GetTransactionObject(transaction);
            List<DagligResultatTabellCargo> retObj;

            try
            {
                // Keeps rows with KategoriNr strictly between 1000 and 2000 whose corrected hours
                // or corrected days differ from zero by more than 0.00001. Example: a row in
                // category 1000 is dropped; a row in 1005 with KorrigertResultat 0.000005 and
                // KorrigertResultatDager 0 is also dropped; a row in 1005 with 0.5 hours is kept.
                retObj = _resultatSqlDb.ListDailyResultsForTimeIntervalAndCategories(positionsIdList, dateTimeInterval, categories, ct)
                    .FindAll(c => c.KategoriNr > 1000 && c.KategoriNr < 2000 &&
                        (Math.Abs(c.KorrigertResultat - 0) > 0.00001 || Math.Abs(c.KorrigertResultatDager - 0) > 0.00001));
            }
            catch (Exception ex)
            {
                // Logs with the interval bounds before the owned transaction object is aborted and
                // the original exception is rethrown.
                Log.TraceCatch("Feil oppsto ved henting av fravær for den ansatte. Fra dato: " + dateTimeInterval.Start + ". Til dato: " + dateTimeInterval.End, ex);
                if (transaction == null)
                    ct.Abort();
                throw;
            }
            finally
            {
                if (transaction == null)
                    ct.FinalizeTransaction();
            }
            Log.TraceExit(retObj);
            return retObj;
        }

        public List<DagligResultatCorrectedResult> ListDailyCorrectedResultsForTimeIntervalAndCategories(List<long> positionsIdList, DateTimeInterval dateTimeInterval, List<int> categories)
        {
            // Public entry without a transaction.
            return ListDailyCorrectedResultsForTimeIntervalAndCategories(positionsIdList, dateTimeInterval, categories, null);
        }

        [Log]
        internal List<DagligResultatCorrectedResult> ListDailyCorrectedResultsForTimeIntervalAndCategories(List<long> positionsIdList, DateTimeInterval dateTimeInterval, List<int> categories, ITransactionHelper transaction)
        {
            // Hands transaction ownership to DataHelper.TransactionWrapper instead of the explicit
            // abort and finalize used elsewhere in this class; the method itself has no trace
            // calls.
            return DataHelper.TransactionWrapper(transaction, t => _resultatSqlDb.ListDailyCorrectedResultsForTimeIntervalAndCategories(positionsIdList, dateTimeInterval, categories, t));
        }

        public List<DagligResultatTabellCargo> ListDailyResultsInIntervalForPositions(List<long> positionsIdList, List<long> jobNrList, List<int> categoryNrs, DateTimeInterval dti)
        {
            // Public entry without a transaction.
            return ListDailyResultsInIntervalForPositions(positionsIdList, jobNrList, categoryNrs, dti, null);
        }

        internal List<DagligResultatTabellCargo> ListDailyResultsInIntervalForPositions(List<long> positionsIdList, List<long> jobNrList, List<int> categoryNrs, DateTimeInterval dti, ITransactionHelper transaction)
        {
            Log.TraceEntry(positionsIdList, jobNrList, categoryNrs, dti, transaction);
            var ct = DataHelper.GetTransactionObject(transaction);
            try
            {
                // Returns straight from inside the try; the finally block still finalizes an owned
                // transaction object after the return value has been traced.
                var retObj = _resultatSqlDb.ListDailyResultsInIntervalForPositions(positionsIdList, jobNrList, categoryNrs, dti, ct);
                Log.TraceExit(retObj);
                return retObj;
            }
            catch (Exception ex)
            {
                Log.TraceCatch("Failure listing daily results", ex);
                if (transaction == null)
                    ct.Abort();
                throw;
            }
            finally
            {
                if (transaction == null)
                    ct.FinalizeTransaction();
            }
        }

        internal List<DagligResultatTabellCargo> ListDagligResultatForskjelligFraNull(List<long> positionsIdList, DateTimeInterval dateTimeInterval, ITransactionHelper transaction)
        {
            // Same zero filter as ListDailyResultsForTimeIntervalAndCategories, with the tolerance
            // 0.00001 on both corrected hours and corrected days, but without the category range,
            // so categories outside 1000 to 2000 are kept.
            Log.TraceEntry(positionsIdList, dateTimeInterval, transaction);
            var ct = DataHelper.GetTransactionObject(transaction);
            List<DagligResultatTabellCargo> retObj;

            try
            {
                retObj = _resultatSqlDb.ListDagligResultat(positionsIdList, dateTimeInterval, ct)
                    .FindAll(c => Math.Abs(c.KorrigertResultat - 0) > 0.00001 || Math.Abs(c.KorrigertResultatDager - 0) > 0.00001);
            }
            catch (Exception ex)
            {
                Log.TraceCatch("Feil oppsto ved henting av fravær for den ansatte. Fra dato: " + dateTimeInterval.Start + ". Til dato: " + dateTimeInterval.End, ex);
                if (transaction == null)
                    ct.Abort();
                throw;
            }
            finally
            {
                if (transaction == null)
                    ct.FinalizeTransaction();
            }
            Log.TraceExit(retObj);
            return retObj;
        }

        public List<DagligResultatTabellCargo> ListDagligResultat(List<long> positionsIdList, DateTimeInterval dates)
        {
            // Public entry without a transaction.
            return ListDagligResultat(positionsIdList, dates, null);
        }

        internal List<DagligResultatTabellCargo> ListDagligResultat(List<long> positionsIdList, DateTimeInterval dates, ITransactionHelper transaction)
        {
            // Plain pass-through to the data layer with no filtering, so zero-valued rows are
            // included.
            Log.TraceEntry(positionsIdList, dates, transaction);
            var ct = DataHelper.GetTransactionObject(transaction);
            List<DagligResultatTabellCargo> retObj = null;

            try
            {
                retObj = _resultatSqlDb.ListDagligResultat(positionsIdList, dates, ct);
            }
            catch (Exception ex)
            {
                Log.TraceCatch("Feil oppsto ved henting av resultater for den ansatte. Fra dato: " + dates.Start + ". Til dato: " + dates.End, ex);
                if (transaction == null)
                    ct.Abort();
                throw;
            }
            finally
            {
                if (transaction == null)
                    ct.FinalizeTransaction();
            }
            Log.TraceExit(retObj);
            return retObj;
        }

        internal Dictionary<long, Dictionary<DateTime, List<DagligResultatTabellCargo>>> ListDayResultsForPositionsInInterval(List<long> positionIds, DateTime fromDate, DateTime toDate, List<long> jobNrs, ITransactionHelper transaction)
        {
            // Returns results nested by position id and then by date, each date holding the list
            // of rows for that day.
            Log.TraceEntry(positionIds, fromDate, toDate, jobNrs, transaction);

            var ct = DataHelper.GetTransactionObject(transaction);
            try
            {
                var retObj = _resultatSqlDb.ListDayResultsForPositionsInInterval(positionIds, fromDate, toDate, jobNrs, ct);
                Log.TraceExit(retObj);
                return retObj;
            }
            catch (Exception ex)
            {
                Log.TraceCatch("Failure listing daily results for positions in interval", ex);
                if (transaction == null)
                    ct.Abort();
                throw;
            }
            finally
            {
                if (transaction == null)
                    ct.FinalizeTransaction();
            }
        }

        public List<ResultInfo> ListResultsInfoInPeriod(List<long> positionIds, DateTime start, DateTime end, bool attachForgottenInOutParts)
        {
            // Public entry without a transaction.
            return ListResultsInfoInPeriod(positionIds, start, end, attachForgottenInOutParts, null);
        }

        [Log]
        internal List<ResultInfo> ListResultsInfoInPeriod(List<long> positionIds, DateTime start, DateTime end, bool attachForgottenInOutParts, ITransactionHelper transaction)
        {
            // attachForgottenInOutParts is passed unchanged to the data layer; transaction
            // ownership is handled by DataHelper.TransactionWrapper.
            return DataHelper.TransactionWrapper(transaction, t => _resultatSqlDb.ListResultsInfoInPeriod(positionIds, start, end, attachForgottenInOutParts, t));
        }

        public PeriodeResultatCargo HentPeriodeResultat(long ansattNr, DateTime fromDate, DateTime toDate, bool exclude0Extras = false, bool useDynamicCategories = false)
        {
            // Public entry by date range; the two flags are forwarded unchanged.
            return HentPeriodeResultat(ansattNr, fromDate, toDate, null, exclude0Extras, useDynamicCategories);
        }

        public PeriodeResultatCargo HentPeriodeResultat(long ansattNr, int periodeNr)
        {
            // Public entry by period number.
            return HentPeriodeResultat(ansattNr, periodeNr, null);
        }

        /// <summary>
        /// Henter monthly eller weekly resultat for posten.
        /// </summary>
        internal PeriodeResultatCargo HentPeriodeResultat(long ansattNr, int periodeNr, ITransactionHelper transaction)
        {
            // Looks up the period by number and then builds the same enriched result as the
            // date-range overload. The period lookup has its own try block: if it fails, an owned
            // transaction object is aborted and finalized right there and the exception is
            // rethrown unwrapped, because the finally block of the second try is never reached on
            // that path.
            Log.TraceEntry(ansattNr, periodeNr, transaction);
            var cmp = DataHelper.GetTransactionObject(transaction);
            PeriodeResultatCargo retObj;
            PeriodeCargo periodecargo;
            // A new GrunndataSqlDb is created on each call for the period lookup; the injected
            // GrunndataService is used only for the system setting.
            GrunndataSqlDb grunndataSqlDb = new GrunndataSqlDb();

            try
            {
                periodecargo = grunndataSqlDb.HentPeriode(periodeNr, cmp);
            }
            catch (Exception ex)
            {
                Log.TraceCatch(ex);
                if (transaction == null)
                {
                    cmp.Abort();
                    cmp.FinalizeTransaction();
                }
                throw;
            }

            try
            {
                // The configured code is turned into a category id by adding 1000, so a setting of
                // "7" gives 1007. A null or empty setting leads to the int.MinValue branch, and a
                // non-numeric setting makes Int32.Parse throw, which the catch below wraps in
                // CouldNotFetchDataException.
                var periodeSetting = _grunndataService.HentWTSystemVerdi(wtSystemNokkelEnum.skoft_kode, cmp);
                int? categoryId;
                if (!string.IsNullOrEmpty(periodeSetting))
                {
                    categoryId = 1000 + Int32.Parse(periodeSetting);
                }
                else
                {
                    // int.MinValue matches no category and serves as the value for "no unauthorized-absence
                    // category configured".
                    categoryId = int.MinValue;
                }

                // Henter periode resultat
                retObj = _resultatSqlDb.HentPeriodeResultat(ansattNr, periodecargo, (int)categoryId, cmp);

                // The three steps run in this order because AddStatusToPeriodeListe replaces Liste
                // with a new list holding one entry per stored day record; days the data layer
                // returned without such a record are dropped. The stamp and corrected steps then
                // fill in fields on the entries of that new list in place.
                retObj.Liste = AddStatusToPeriodeListe(ansattNr, retObj.Liste, periodecargo, cmp);
                retObj.Liste = AddInnUtStemplingerToPeriodeListe(ansattNr, retObj.Liste, periodecargo, cmp);
                retObj.Liste = AddStemplingerKorrigertToPeriodeListe(ansattNr, retObj.Liste, periodecargo, cmp);

            }
            catch (Exception ex)
            {
                // Any failure in the setting lookup, the data query or the three enrichment steps
                // reaches the caller as CouldNotFetchDataException with the position id, even when
                // an enrichment step has already wrapped it once.
                var exc = new CouldNotFetchDataException("Feil oppsto under henting av lonnsgruppesaldo til ansatt ID=" + ansattNr.ToString(CultureInfo.InvariantCulture), ex);
                Log.TraceCatch(exc);

                if (transaction == null)
                    cmp.Abort();
                throw exc;
            }
            finally
            {
                if (transaction == null)
                    cmp.FinalizeTransaction();
            }
            Log.TraceExit(retObj);
            return retObj;
        }

        /// <summary>
        /// Gir akkumulert resultat for ansatt for valgt periode med eller uten tilleggsmidler.
        /// </summary>
        /// <param name="ansattNr">ansattnr for differensiering</param>
        /// <param name="pcargo">objekt som inneholder en tidsperiode</param>
        /// <param name="managersSetupId">liste med kategroi oppsett for lederen</param>
        /// <param name="employeesSetupId">Liste med kategroi oppsett for den ansatte</param>
        public AkkumulerteresultatListe ListAkkumulertResultat(long ansattNr, PeriodeCargo pcargo, int managersSetupId, int employeesSetupId)
        {
            // Public entry without a transaction.
            return ListAkkumulertResultat(ansattNr, pcargo, managersSetupId, employeesSetupId, null);
        }

        public ResultaterTilGodkjenningListe ListResultaterTilGodkjenning(PeriodeCargo periode, EmployeeAssignmentCargoDictionaryList ansattliste, int godkjenningOppsettId)
        {
            // Public entry without a transaction.
            return ListResultaterTilGodkjenning(periode, ansattliste, godkjenningOppsettId, null);
        }

        /// <summary>
        /// Henter akumulert innestående ferie
        /// </summary>
        /// <param name="positionId">id på tilordningen det gjelder</param>
        internal AkkumulertUtKategoriCargo HentFerieAkkumulertUt(long positionId, ITransactionHelper transaction)
        {
            // Builds the vacation balance for one position: the allowance comes from the employee,
            // the days used come from HentMaxResultatPeriode up to yesterday, and the remaining
            // fields come from HentAkkumulertKategoriUt. A DataNotFoundException anywhere in the
            // try returns a partial object instead of failing.
            Log.TraceEntry(positionId, transaction);
            var retObj = new AkkumulertUtKategoriCargo();
            var ct = DataHelper.GetTransactionObject(transaction);
            var ansattService = new EmployeeService();
            // Stays int.MinValue when no vacation code is configured. The category filter in
            // ListDailyResultsForTimeIntervalAndCategories then drops every row, because
            // int.MinValue is below 1000.
            var ferieKategoriNr = int.MinValue;
            double ferieRettTil = 0;
            try
            {
                var ansattInfo = ansattService.GetEmployeeCargoWithPositionsFromPositionId(positionId, false, ct);

                //Henter feriekode oppsettet i grunndata
                var ferieSetting = _grunndataService.HentWTSystemVerdi(wtSystemNokkelEnum.ferie_kode, ct);
                if (ferieSetting != null)
                {
                    // Example: a configured code "20" gives category 1020.
                    ferieKategoriNr = 1000 + Int32.Parse(ferieSetting);
                }

                // Hent gjeldene feriepenger for a sjekke for en eventuell overfort feriepenger ar
                ferieRettTil = ansattInfo.VacationAllowanceCurrent;
                // An allowance equal to double.MinValue is treated as not set and reported as 0.
                if (Math.Abs(ansattInfo.VacationAllowanceCurrent - double.MinValue) < 0.00001)
                    ferieRettTil = 0;

                var rosRettigheter = new ResultatOppsettCargo { KategoriNr = ferieKategoriNr };

                // Henter maks resultat for perioden.
                var toDate = DateTime.Today.AddDays(-1).Date;

                // Keeps the month and day of PublicConstants.DATETIME_MINVALUE_FOR_WINTID() and
                // moves it to the year of toDate, by adding the difference between the two years
                // to the constant.
                var fromDate = PublicConstants.DATETIME_MINVALUE_FOR_WINTID().AddYears(-PublicConstants.DATETIME_MINVALUE_FOR_WINTID().Year + toDate.Year);

                // The allowance is passed as the limit so the returned cargo carries both the used
                // amount and the cap, always in days here.
                var maxResult = HentMaxResultatPeriode(fromDate, toDate, new List<long> { positionId }, rosRettigheter, ferieRettTil, VisningsModusEnum.Days, ct);

                // Hent resultat summary for perioden.
                retObj = HentAkkumulertKategoriUt(new List<long> { positionId }, ferieKategoriNr, DateTime.Today.AddDays(-1).Date, ct);
                // KategoriNr and the result and total fields are overwritten after the summary is
                // fetched, so the days used come from the filtered daily rows and not from the
                // summary.
                retObj.KategoriNr = ferieKategoriNr;

                // Days are formatted with the invariant culture and the hours field is cleared, so
                // a vacation balance always shows in days.
                retObj.ResultatDager = maxResult.ResultatPeriode.ToString(CultureInfo.InvariantCulture);
                retObj.ResultatTimer = "";
                retObj.Total = ferieRettTil.ToString(CultureInfo.InvariantCulture);
            }
            catch (DataNotFoundException)
            {
                // Partial result when data is missing: Total holds whatever allowance was read
                // before the exception (0 if none), formatted with the current culture, and Dato
                // is set to PublicConstants.DATETIME_MINVALUE_FOR_WINTID().
                retObj.Total = ferieRettTil.ToString();
                retObj.KategoriNr = ferieKategoriNr;
                retObj.Dato = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
            }
            catch (Exception ex)
            {
                // Every other failure is wrapped in CouldNotFetchDataException with the position
                // id, after the owned transaction object is aborted.
                var exc = new CouldNotFetchDataException("Feil oppsto under henting av akkumulert Resultat (Ferie) til ansatt ID=" + positionId.ToString(CultureInfo.InvariantCulture), ex);
                Log.TraceCatch(exc);
                if (transaction == null)
                    ct.Abort();
                throw exc;
            }
            finally
            {
                if (transaction == null)
                    ct.FinalizeTransaction();
            }
            Log.TraceExit(retObj);
            return retObj;
        }
        internal DagligStatusInfoCargo HentDagligStatusInfo(long ansattNr, ITransactionHelper transaction)
        {
            // Collects today's status for a position: the calculation scheme and calendar are
            // required, while the vacation balance and the balances for categories 2 and 4 are
            // optional. A DataNotFoundException for any one balance leaves that slot null and the
            // others are still filled in.
            Log.TraceEntry(ansattNr, transaction);
            DagligStatusInfoCargo retObj;
            AkkumulertUtKategoriCargo ferie = null;
            AkkumulertUtKategoriCargo overTid = null;
            AkkumulertUtKategoriCargo tillegg = null;
            // The scheme and calendar are looked up for today, while the three balances below are
            // computed up to yesterday.
            var dato = DateTime.Now.Date;
            var cmp = DataHelper.GetTransactionObject(transaction);
            try
            {
                var beregningScheme = _ansattTilordningService.HentBeregningsSkjema(ansattNr, dato, false, cmp);
                var dagsGyldighetAvtaleKode = _ansattTilordningService.HentKalender(ansattNr, dato, cmp);
                try
                {
                    // HentFerieAkkumulertUt already turns its own DataNotFoundException into a
                    // partial result, so this catch only matters if that exception arises outside
                    // its try block.
                    ferie = HentFerieAkkumulertUt(ansattNr, cmp);
                }
                catch (DataNotFoundException)
                {
                }
                try
                {
                    overTid = HentAkkumulertKategoriUt(new List<long> { ansattNr }, 2, DateTime.Today.AddDays(-1).Date, cmp);
                }
                catch (DataNotFoundException)
                {
                }
                try
                {
                    tillegg = HentAkkumulertKategoriUt(new List<long> { ansattNr }, 4, DateTime.Today.AddDays(-1).Date, cmp);
                }
                catch (DataNotFoundException)
                {
                }
                retObj = new DagligStatusInfoCargo(beregningScheme, dagsGyldighetAvtaleKode, ferie, overTid, tillegg);

            }
            catch (Exception ex)
            {
                Log.TraceCatch("En feil oppsto ved henting av ansatts daglig status info. Ansattnr: " + ansattNr, ex);
                if (transaction == null)
                    cmp.Abort();
                throw;
            }
            finally
            {
                if (transaction == null)
                    cmp.FinalizeTransaction();
            }
            Log.TraceExit(retObj);
            return retObj;
        }

        /// <summary>
        /// Henter daglig resultat for posten. Dagen i DagligResultatCargo er den samme som dato oppgis som.
        /// </summary>
        /// <param name="ansattNr">stillingsid</param>
        /// <param name="dato">gitt dagsdato</param>
        internal DagligResultatCargo GetDailyResultsIncludingZeroResults(long ansattNr, DateTime dato, ITransactionHelper transaction)
        {
            // Same structure as HentDagligResultat, but the rows include zero-valued results and
            // ListRegistreringer is called with false instead of true.
            Log.TraceEntry(ansattNr, dato, transaction);
            DagligResultatCargo retObj;
            var cmp = DataHelper.GetTransactionObject(transaction);
            try
            {
                ResultatDagListe rdListe;
                RegistreringsListe regliste;
                AnsattDatoCargo datocargo;
                try
                {
                    // Uses the category list for the position on this date, so categories that
                    // have no value that day still appear as rows.
                    rdListe = GetDayResultListsIncludingZeroResults(ansattNr, dato, cmp);
                    regliste = _registreringService.ListRegistreringer(ansattNr, dato, false, cmp);
                    datocargo = _registreringService.HentAnsattDato(ansattNr, dato, cmp) ?? new AnsattDatoCargo();
                }
                catch (Exception ex)
                {
                    var exc = new CouldNotFetchDataException("Feil oppsto under henting av lonnsgruppesaldo til ansatt ID=" + ansattNr.ToString(CultureInfo.InvariantCulture), ex);
                    Log.TraceCatch(exc);
                    throw exc;
                }

                AnsattBeregningSkjemaCargo beregningScheme;
                try
                {
                    // Any DataNotFoundException from the scheme lookup is logged and rethrown; the
                    // outer catch then aborts an owned transaction object.
                    beregningScheme = _ansattTilordningService.HentBeregningsSkjema(ansattNr, dato, false, cmp, datocargo);
                }
                catch (DataNotFoundException ex)
                {
                    Log.TraceCatch(ex);
                    throw;
                }

                retObj = new DagligResultatCargo(dato, beregningScheme, datocargo.Godkjent, datocargo.BerKode,
                    rdListe, regliste, datocargo.FordeltFerdig, datocargo.GodkjentAv, datocargo.GodkjentDato, datocargo.OverfortAv, datocargo.OverfortDato);
            }
            catch (Exception)
            {
                if (transaction == null)
                    cmp.Abort();
                throw;
            }
            finally
            {
                if (transaction == null)
                    cmp.FinalizeTransaction();
            }
            Log.TraceExit(retObj);
            return retObj;
        }

        /// <summary>
        /// Henter Ut alle lonnsgruppesaldo på ansatt.
        /// </summary>
        /// <param name="positionId">ansatt</param>
        internal LonnsgruppeSaldoListe HentLonnsGruppeSaldo(long positionId, ITransactionHelper transaction)
        {
            // Builds the wage-group balance list for a position. The wage group's categories are
            // read first and may have category 2 swapped for 65 on a sick day; saldo rows are then
            // fetched for those category numbers, missing categories are added as empty rows, and
            // the vacation row is overwritten from the employee record.
            Log.TraceEntry(positionId, transaction);
            LonnsgruppeSaldoListe retObj;
            var cmp = DataHelper.GetTransactionObject(transaction);
            try
            {
                var eService = new EmployeeService();
                var saldodb = new LonnsGruppeSaldoSqlDB();
                var lonnsgruppeNr = _ansattTilordningService.HentLonnsgruppeForAnsatt(positionId, cmp);

                //Henter gjeldende kategroioppsett til den ansatte.
                var categoryNumbers = new int[4];
                var rkListe = saldodb.ListLonnsGruppeKategorier(lonnsgruppeNr, cmp);

                var wtIsSickNumbersSetting = _grunndataService.HentWTSystemVerdi(wtSystemNokkelEnum.midlertidig_fleks, cmp);
                // The feature counts as on only when the stored setting is exactly the string "1".
                var wtIsSickEnabled = wtIsSickNumbersSetting == 1.ToString();

                // Today is converted with DataHelper.DateTime2dbDateTimeFormat before being used
                // in the sickness check.
                var today = DataHelper.DateTime2dbDateTimeFormat(DateTime.Today);

                for (var i = 0; i < rkListe.Count; i++)
                {
                    var categoryCargo = rkListe[i];
                    categoryNumbers[i] = categoryCargo.KategoriNr;

                    // Hack - use sickness category 65 instead of 002 when employee is self-declared sick on current date.
                    if (wtIsSickEnabled)
                    {
                        // The swap changes both the number sent to the saldo query and the
                        // category entry itself, so KonfigurereListeMedKategorier later names the
                        // row after category 65.
                        if (rkListe[i].KategoriNr == 2)
                        {
                            // If employee is declared self-sick on current date, then show Sickness category 65 instead of 002.
                            if (_avvikService.IsSick(positionId, today, cmp))
                            {
                                // The swap happens only when category 65 exists; if
                                // HentKategoriInfo returns null, category 2 is kept even though
                                // the position is sick today.
                                var cargo = _grunndataService.HentKategoriInfo(65, cmp);
                                if (cargo != null)
                                {
                                    categoryNumbers[i] = 65;
                                    rkListe[i].KategoriNr = 65;
                                    rkListe[i].Kategori = cargo.KategoriNavn;
                                }
                            }
                        }
                    }
                }

                // Queried with the possibly swapped numbers, so on a sick day the balance row
                // belongs to category 65 instead of 2.
                retObj = saldodb.HentLonnsGruppeSaldoListe(positionId, categoryNumbers, cmp);

                // Afterwards every category in rkListe has a row, even ones with no saldo data,
                // and each row carries the category's name and display mode.
                KonfigurereListeMedKategorier(ref retObj, rkListe);

                // Read once outside the loop; IsCategoryVacation parses it again for every row.
                var ferieSetting = _grunndataService.HentWTSystemVerdi(wtSystemNokkelEnum.ferie_kode, cmp);
                foreach (var kvp in retObj)
                {
                    var lonnsgruppeSaldoCargo = kvp.Value;
                    if (IsCategoryVacation(lonnsgruppeSaldoCargo.KategoriNr, ferieSetting))
                    {
                        // The employee is fetched again for each row that matches the vacation
                        // category; the remaining-vacation figure then replaces the saldo value
                        // from the query.
                        var employeeCargo = eService.GetEmployeeByPositionId(positionId, cmp);
                        UpdateVacationOnSaldo(lonnsgruppeSaldoCargo, employeeCargo);
                    }
                }
            }
            catch (Exception ex)
            {
                Log.TraceCatch("En feil oppsto ved henting av lonnsgruppesaldo liste for ansatt. Ansattnr: " + positionId, ex);
                if (transaction == null)
                    cmp.Abort();
                throw;
            }
            finally
            {
                if (transaction == null)
                    cmp.FinalizeTransaction();
            }
            Log.TraceExit(retObj);
            return retObj;
        }

        /// <summary>
        /// Replaces the balance with the employee's remaining vacation. In day mode a negative
        /// remainder shows as "0", formatted with the current culture otherwise; in hour mode the
        /// value goes through DataHelper.Konverter100Til60deler with no clamping. VisningsModus is
        /// set to match the mode that was used.
        /// </summary>
        public void UpdateVacationOnSaldo(LonnsgruppeSaldoCargo cargo, EmployeeCargo employeeCargo)
        {
            if (employeeCargo.VacationCountedInDays)
            {
                cargo.ResultatDager = employeeCargo.VacationRemaining < 0
                    ? "0"
                    : employeeCargo.VacationRemaining.ToString(CultureInfo.CurrentCulture);
            }
            else
            {
                cargo.ResultatTimer = DataHelper.Konverter100Til60deler(employeeCargo.VacationRemaining);
            }
            cargo.VisningsModus = employeeCargo.VacationCountedInDays ? VisningsModusEnum.Days : VisningsModusEnum.Hours;
        }

        /// <summary>
        /// A null setting never matches. Otherwise the code is parsed and offset by 1000, so
        /// setting "20" matches only category 1020; a non-numeric setting throws from Int32.Parse.
        /// </summary>
        private bool IsCategoryVacation(int categoriNr, string wtVerdiFerieKode)
        {
            if (wtVerdiFerieKode != null)
            {
                var vacationCategoryNr = 1000 + Int32.Parse(wtVerdiFerieKode);
                if (categoriNr == vacationCategoryNr)
                {
                    return true;
                }
            }
            return false;
        }


        /// <summary>
        /// Henter periode resultat og status for perioden.
        /// </summary>
        internal PeriodeResultatCargo HentPeriodeResultat(long ansattNr, DateTime fromDate, DateTime toDate, ITransactionHelper transaction, bool exclude0Extras = false, bool useDynamicCategories = false)
        {
            // Date-range version of the period result. It builds a stand-alone PeriodeCargo with
            // int.MinValue ids and an empty name, then runs the same query and the same three
            // enrichment steps as the period-number overload, passing exclude0Extras and
            // useDynamicCategories on to the data layer.
            Log.TraceEntry(ansattNr, fromDate, toDate, transaction, exclude0Extras, useDynamicCategories);
            PeriodeResultatCargo retObj;
            var cmp = DataHelper.GetTransactionObject(transaction);

            var periodecargo = new PeriodeCargo(int.MinValue, int.MinValue, string.Empty, fromDate, toDate, false, false);
            try
            {
                var periodeSetting = _grunndataService.HentWTSystemVerdi(wtSystemNokkelEnum.skoft_kode, cmp);
                int? categoryId;
                // Only null takes the int.MinValue branch here; any other value goes through
                // Int32.Parse and is offset by 1000.
                if (periodeSetting != null)
                {
                    categoryId = 1000 + Int32.Parse(periodeSetting);
                }
                else
                {
                    categoryId = int.MinValue;
                }

                // Henter periode resultat
                retObj = _resultatSqlDb.HentPeriodeResultat(ansattNr, periodecargo, (int)categoryId, cmp, exclude0Extras, useDynamicCategories);
                // Same order as the other overload: the status step rebuilds the list from stored
                // day records, and the next two steps fill in stamps and corrected flags on those
                // entries.
                retObj.Liste = AddStatusToPeriodeListe(ansattNr, retObj.Liste, periodecargo, cmp);
                retObj.Liste = AddInnUtStemplingerToPeriodeListe(ansattNr, retObj.Liste, periodecargo, cmp);
                retObj.Liste = AddStemplingerKorrigertToPeriodeListe(ansattNr, retObj.Liste, periodecargo, cmp);

            }
            catch (Exception ex)
            {
                // Failures are wrapped with the position id after the owned transaction object is
                // aborted.
                var exc = new CouldNotFetchDataException("Feil oppsto under henting av lonnsgruppesaldo til ansatt ID=" + ansattNr.ToString(CultureInfo.InvariantCulture), ex);
                Log.TraceCatch(exc);
                if (transaction == null)
                    cmp.Abort();
                throw exc;
            }
            finally
            {
                if (transaction == null)
                    cmp.FinalizeTransaction();
            }
            Log.TraceExit(retObj);
            return retObj;
        }


        /// <summary>
        /// Gir akkumulert resultat for ansatt for valgt periode med eller uten tilleggsmidler.
        /// </summary>
        /// <param name="selectedPositionId">ansattnr for differensiering</param>
        /// <param name="pcargo">objekt som inneholder en tidsperiode</param>
        /// <param name="managersSetupId">liste med kategroi oppsett for lederen</param>
        /// <param name="employeeSetupId">Liste med kategroi oppsett for den ansatte</param>
        internal AkkumulerteresultatListe ListAkkumulertResultat(long selectedPositionId, PeriodeCargo pcargo, int managersSetupId, int employeeSetupId, ITransactionHelper transaction)
        {
            // Builds the accumulated-result rows shown for a period, one per setup row of the
            // manager and employee setups. Configured codes are resolved into category ids first,
            // then each row is computed according to its AkkumulertType and its category. A row
            // without data becomes a zero row, and only a sick-child row that returns null is left
            // out.
            Log.TraceEntry(selectedPositionId, pcargo, managersSetupId, employeeSetupId, transaction);
            var retObj = new AkkumulerteresultatListe();
            AkkumulerteresultatCargo akkumulerteResultat = null;
            var employeeService = new EmployeeService();
            var ferieKategoriNr = int.MinValue;
            var vacationWithoutPayCategoryId = int.MinValue;
            var selfDeclaredSickChildCategories = new List<int>();
            var sykParBarnKategori = int.MinValue;
            var sykParStellveraerKategri = int.MinValue;
            var cmp = DataHelper.GetTransactionObject(transaction);

            try
            {
                // Setup rows come back keyed from 1 to Count; the loop below relies on that.
                var oppsett = _oppsettService.ListResultatOppsett(managersSetupId, cmp, employeeSetupId);
                //Included to get all active and future employment in case of several employments
                var employee = employeeService.GetEmployeeByPositionId(selectedPositionId, cmp);
                // The selected position is taken from the employee's own positions, so its
                // CorrelationId and StartDate drive PositionsToGetResultsBy.
                var selectedPosition = employee.GetPositionByPositionId(selectedPositionId);

                //Need to get results for all employee position ids in the chain
                //If old roles are retained and assigned to new week schemes then results
                //that differ over time for the same role would be returned without this change
                var positionsToGetResultsBy = PositionsToGetResultsBy(employee, selectedPosition);

                //Henter feriekode oppsettet i grunndata
                var ferieSetting = _grunndataService.HentWTSystemVerdi(wtSystemNokkelEnum.ferie_kode, cmp);
                // Each code setting below becomes a category id by adding 1000; a missing setting
                // leaves the id at int.MinValue, which only a setup row with that same KategoriNr
                // could match.
                if (ferieSetting != null)
                {
                    ferieKategoriNr = 1000 + Int32.Parse(ferieSetting);
                }

                // Same conversion for vacation without pay; example setting "25" gives category
                // 1025.
                var vacationWithoutPaySetting = _grunndataService.HentWTSystemVerdi(wtSystemNokkelEnum.vacation_without_pay, cmp);
                if (vacationWithoutPaySetting != null)
                {
                    vacationWithoutPayCategoryId = 1000 + Int32.Parse(vacationWithoutPaySetting);
                }

                //Henter egenmeldingskoder
                var selfDeclaredSickChildCategoryIds = new FravaersSjekkService().ListMultipleAbsenceCodes(AbsenceTableEnum.SelfDeclared, cmp);

                //Henter egenmeldingskoder fra konfigurasjon
                selfDeclaredSickChildCategories = selfDeclaredSickChildCategoryIds.Select(x => x + 1000).ToList();

                //Henter sykt barn oppsettet i grunndata - Ikke fjernar
                var cmpSetting = _grunndataService.HentWTSystemVerdi(wtSystemNokkelEnum.barn_syk_kode, cmp);
                // The same variable is reused for the two sick-child settings; each is converted
                // before it is overwritten.
                if (cmpSetting != null)
                {
                    sykParBarnKategori = 1000 + Int32.Parse(cmpSetting);
                }

                //Henter sykt barn oppsettet i grunndata - Ikke fjernar
                cmpSetting = _grunndataService.HentWTSystemVerdi(wtSystemNokkelEnum.bpass_syk_kode, cmp);
                if (cmpSetting != null)
                {
                    sykParStellveraerKategri = 1000 + Int32.Parse(cmpSetting);
                }

                // Separate from i so that result keys stay 1, 2, 3 with no gaps when a sick-child
                // row is left out with continue.
                var counter = 1;
                //Henter akkumulert resultat for alle kategoriene i periodeoppsettet og legger i i en liste.
                for (var i = 1; i <= oppsett.Count; i++)
                {
                    // The try sits inside the loop, so a DataNotFoundException for one row yields
                    // a zero row and the remaining rows are still computed.
                    try
                    {
                        var oppsettcargo = oppsett[i];
                        // Type 1 goes through the category checks below, type 0 goes to
                        // HentSaldiAkkumulert and type 2 to HentTilleggOvertidAkkumulert.
                        switch (oppsettcargo.AkkumulertType)
                        {
                            // Ferie
                            case 1:
                                {
                                    // The category checks run in a fixed order: vacation, vacation
                                    // without pay, self-declared, sick child, then the general
                                    // case. A category matching more than one is handled by the
                                    // first check it meets.
                                    if (oppsettcargo.KategoriNr == ferieKategoriNr)
                                    {
                                        // The vacation year is found from the period's end date,
                                        // so the interval runs from that year's start up to
                                        // pcargo.TilDato.
                                        var periodeStart = _ansattService.GetStartDateForCurrentVacationYear(pcargo.TilDato, cmp);

                                        var dates = new DateTimeInterval(periodeStart, pcargo.TilDato);

                                        var ferieRettTil = employee.VacationAllowanceCurrent;
                                        // Last year's allowance is used only when both ends of the
                                        // interval lie in years before the current one and
                                        // VacationTransferYear equals the start year; in every
                                        // other case the current allowance is used.
                                        if (dates.Start.Year < DateTime.Now.Year)
                                        {
                                            if (dates.End.Year < DateTime.Now.Year)
                                            {
                                                if (employee.VacationTransferYear == dates.Start.Year)
                                                    ferieRettTil = employee.VacationAllowanceLastYear;
                                            }
                                        }

                                        var displayMode = employee.VacationCountedInDays ? VisningsModusEnum.Days : VisningsModusEnum.Hours;

                                        // Vacation is summed over every position of the employee,
                                        // not only the correlation chain used by the other row
                                        // types.
                                        akkumulerteResultat = GetAccumulatedVacationResult(employee.AllPositionIds, displayMode, ferieRettTil, oppsettcargo, dates, cmp);

                                    }
                                    else if (oppsettcargo.KategoriNr == vacationWithoutPayCategoryId)
                                    {
                                        var periodeStart = _ansattService.GetStartDateForCurrentVacationYear(pcargo.TilDato, cmp);
                                        var vacationDaysWithoutPay = employee.VacationDaysWithoutPay;
                                        var dates = new DateTimeInterval(periodeStart, pcargo.TilDato);

                                        var displayMode = employee.VacationCountedInDays ? VisningsModusEnum.Days : VisningsModusEnum.Hours;

                                        // The limit passed here is the number of unpaid vacation
                                        // days; the interval and display mode are chosen the same
                                        // way as for ordinary vacation.
                                        akkumulerteResultat = GetAccumulatedVacationResult(employee.AllPositionIds, displayMode, vacationDaysWithoutPay, oppsettcargo, dates, cmp);
                                    }
                                    else if (selfDeclaredSickChildCategories.Contains(oppsettcargo.KategoriNr))
                                    {
                                        // The balance date is capped at today, so a period ending
                                        // in the future is counted only up to today.
                                        var dato = pcargo.TilDato > DateTime.Today ? DateTime.Today : pcargo.TilDato;
                                        akkumulerteResultat = GetAccumulatedSelfDeclaredSickResult(selectedPosition, dato, oppsettcargo, cmp);
                                    }
                                    else if (oppsettcargo.KategoriNr == sykParBarnKategori || oppsettcargo.KategoriNr == sykParStellveraerKategri)
                                    {
                                        // Both configured sick-child categories are summed
                                        // together, and any that is not configured (not positive)
                                        // is left out.
                                        var sickChildCategories = GetSickChildCategories(sykParBarnKategori, sykParStellveraerKategri);
                                        akkumulerteResultat = GetAccumulatedSickChildResult(employee, selectedPosition, oppsettcargo, pcargo, sickChildCategories, cmp);
                                        // A null result means the employee has no sick-child
                                        // allowance; the row is skipped and counter does not
                                        // advance.
                                        if (akkumulerteResultat == null)
                                        {
                                            continue;
                                        }

                                    }
                                    else
                                    {
                                        //Hvis vi skal vise flere resultat limits i akk. res så må vi gjøre kall med datoer som
                                        //ligger i denne perioden og ha setuptype 1.
                                        if (oppsettcargo.SumType == 1)
                                        {
                                            // Deep copy so that moving the start date to January 1
                                            // of FraDato's year leaves the shared pcargo unchanged
                                            // for the rows that follow.
                                            var newPcargo = pcargo.DeepCopy();
                                            newPcargo.FraDato = new DateTime(pcargo.FraDato.Year, 1, 1);
                                            akkumulerteResultat = HentFravaerAnnetAkkumulert(positionsToGetResultsBy, oppsettcargo, newPcargo, cmp);
                                            // For this sum type the total is not taken from the
                                            // query; it comes from LimitForTotalsOfClassSecondary
                                            // cast to double.
                                            akkumulerteResultat.ResultatTotal = (double)oppsettcargo.LimitForTotalsOfClassSecondary;
                                            akkumulerteResultat.SumType = 1;
                                        }
                                        else
                                        {
                                            // Sums exactly the given period; SumType is set to 0
                                            // on the returned cargo.
                                            akkumulerteResultat = HentFravaerAnnetAkkumulert(positionsToGetResultsBy, oppsettcargo, pcargo, cmp);
                                            akkumulerteResultat.SumType = 0;
                                        }
                                    }
                                    break;
                                }
                            //Saldi
                            case 0:
                                // Gets both the chain positions and the selected position id,
                                // because the total may be computed for the selected position
                                // alone.
                                akkumulerteResultat = HentSaldiAkkumulert(positionsToGetResultsBy, selectedPositionId, oppsettcargo, pcargo, cmp);
                                break;
                            //Tillegg og overtid
                            case 2:
                                // A plain period sum over the correlation chain.
                                akkumulerteResultat = HentTilleggOvertidAkkumulert(positionsToGetResultsBy, oppsettcargo, pcargo, cmp);
                                break;
                        }
                    }
                    catch (DataNotFoundException)
                    {
                        // Zero row built from the setup row itself, carrying its type, name, sum
                        // type and category with zero result, total and display mode.
                        akkumulerteResultat = new AkkumulerteresultatCargo(oppsett[i].AkkumulertType, oppsett[i].KategoriNavn, 0, 0, oppsett[i].SumType, 0, oppsett[i].KategoriNr);
                    }
                    // Every row that is not skipped is added here, including the zero rows from
                    // the catch above.
                    retObj.Add(counter++, akkumulerteResultat);
                }

            }
            catch (Exception ex)
            {
                // Any other exception ends the whole list; it is logged with the period bounds and
                // rethrown after an owned transaction object is aborted.
                Log.TraceCatch("En feil oppsto ved henting av akkumulert resultat liste for ansatt i valgt periode. Ansattnr: " + selectedPositionId + " Fra: " + pcargo.FraDato + " Til: " + pcargo.TilDato, ex);
                if (transaction == null)
                    cmp.Abort();
                throw;
            }
            finally
            {
                if (transaction == null)
                    cmp.FinalizeTransaction();
            }
            Log.TraceExit(retObj);
            return retObj;

        }

        internal AkkumulertUtKategoriCargo HentAkkumulertKategoriUt(List<long> positions, int kategoriNr, DateTime dato, ITransactionHelper transaction)
        {
            // Reads the accumulated figure for one category up to a date. DataNotFoundException is
            // rethrown without wrapping or logging, and without an abort, so callers can treat
            // missing data as optional; the finally block still finalizes an owned transaction
            // object.
            Log.TraceEntry(positions, kategoriNr, dato, transaction);
            AkkumulertUtKategoriCargo retObj;
            var ct = DataHelper.GetTransactionObject(transaction);

            try
            {
                retObj = _resultatSqlDb.HentAkkumulertUtKategori(positions, kategoriNr, dato, ct);
            }
            catch (DataNotFoundException)
            {
                throw;
            }
            catch (Exception ex)
            {
                // Every other failure becomes CouldNotFetchDataException after the owned
                // transaction object is aborted.
                var exc = new CouldNotFetchDataException("Failed to fetch accumulted results (vacation)", ex);
                Log.TraceCatch(exc);
                if (transaction == null)
                    ct.Abort();
                throw exc;
            }
            finally
            {
                if (transaction == null)
                    ct.FinalizeTransaction();
            }
            Log.TraceExit(retObj);
            return retObj;

        }

        /// <summary>
        /// Henter akkumulerte resultater og godkjenningsstatus for de ansatte i listen for valgt periode.
        /// </summary>
        /// <param name="periode">perioden det skal henttes resultater for</param>
        /// <param name="ansattliste">ansatte det skal hentes resultater for</param>
        /// <param name="godkjenningOppsettId">id på godkjenningsoppsettet</param>
        /// <param name="transaction">transaksjonsobjektet</param>
        /// <returns>ressultatliste</returns>
        internal ResultaterTilGodkjenningListe ListResultaterTilGodkjenning(PeriodeCargo periode, EmployeeAssignmentCargoDictionaryList ansattliste, int godkjenningOppsettId, ITransactionHelper transaction)
        {
            // For each employee in the list, gets the period dates that apply to that position,
            // the accumulated category results for those dates and the stored day records. Only
            // employees with at least one result or day record get a row, which carries an
            // approval level derived from those day records.
            Log.TraceEntry(periode, ansattliste, godkjenningOppsettId, transaction);
            var retObj = new ResultaterTilGodkjenningListe();
            var approvalService = new ApprovalService();
            var periodService = new PeriodService();
            var dataTx = DataHelper.GetTransactionObject(transaction);
            try
            {
                var godkjenningsOppsett = (GodkjenningOppsettCargo)_oppsettService.HentOppsett(oppsettCargoTypeEnum.Godkjenning, godkjenningOppsettId, dataTx);

                foreach (var employee in ansattliste.Values)
                {
                    // An employee whose position ended before the period starts is skipped, unless
                    // the end date equals PublicConstants.DATETIME_MINVALUE_FOR_WINTID(), in which
                    // case the employee is kept.
                    var tmpPos = employee.PositionEndDate;
                    if (tmpPos.CompareTo(periode.FraDato) < 0)
                    {
                        tmpPos = employee.PositionEndDate;
                        if (tmpPos.CompareTo(PublicConstants.DATETIME_MINVALUE_FOR_WINTID()) != 0) continue;
                    }

                    DateTime fromDate;
                    DateTime toDate;

                    // The period bounds are adjusted per position and returned through the out
                    // parameters; both queries below use these adjusted dates, not the raw period.
                    periodService.GetPeriodDatesForPosition(periode.FraDato, periode.TilDato, employee.PositionId, dataTx, out fromDate, out toDate);

                    // The categories come from the approval setup, so only those categories are
                    // accumulated.
                    var akkumulerteResultater = _resultatSqlDb.ListAkkumulertUtKategoriPeriode(employee.PositionId, godkjenningsOppsett.KategoriOppsettListe, fromDate, toDate, null, dataTx);
                    var registreringer = _registreringService.ListAnsattDato(employee.PositionId, fromDate, toDate, dataTx);

                    // Alternative to Any(): akkumulerteResultater.Count > 0 || registreringer.Count > 0
                    if (akkumulerteResultater.Count > 0 || registreringer.Count > 0)
                    {
                        // Every stored day record in the adjusted range contributes its Godkjent
                        // value, cast to ApprovalStatusEnum, and ApprovalService reduces them to
                        // one level.
                        var approvalState = approvalService.FindApprovalLevelForPeriod(
                            registreringer.Values.Select(x => (ApprovalStatusEnum)x.Godkjent).ToArray());

                        // Fields this list does not use are filled with an empty string,
                        // long.MinValue and PublicConstants.DATETIME_MINVALUE_FOR_WINTID().
                        var cargo = new ResultaterTilGodkjenningCargo(employee.FirstName, employee.LastName,
                            (int)approvalState, "", akkumulerteResultater, employee.PositionId, long.MinValue,
                            PublicConstants.DATETIME_MINVALUE_FOR_WINTID(), employee.EmployeeId, employee.Description, employee.Email);
                        // Rows are keyed by the cargo's AnsattNr.
                        retObj.Add(cargo.AnsattNr, cargo);
                    }
                }
                // Marks the freshly built list as unchanged so it does not count as an edit.
                retObj.IsChanged = false;
            }
            catch (Exception ex)
            {
                // Failures are wrapped with the period number and traced as a throw; an owned
                // transaction object is then aborted.
                var exc = new CouldNotFetchDataException("Feil oppsto under henting av Resultat av ansattnr til godkjenning i valgt periode. Periode Nr:" + periode.PeriodeNr.ToString(CultureInfo.InvariantCulture), ex);
                Log.TraceThrow(exc);
                if (transaction == null)
                    dataTx.Abort();
                throw exc;
            }
            finally
            {
                if (transaction == null)
                    dataTx.FinalizeTransaction();
            }

            Log.TraceExit(retObj);
            return retObj;
        }

        public ProjectApprovalDataForPeriod GetApprovalDataForPeriod(long jobNr, DateTime startDate, DateTime endDate, long? positionId = null, bool showResultsMarkedOk = false)
        {
            // Public entry without a transaction.
            return GetApprovalDataForPeriod(jobNr, startDate, endDate, null, positionId, showResultsMarkedOk);
        }

        internal ProjectApprovalDataForPeriod GetApprovalDataForPeriod(long jobNr, DateTime startDate, DateTime endDate, ITransactionHelper transaction, long? positionId, bool showResultsMarkedOk)
        {
            // Returns a container tagged with the job and dates whose ApprovalData comes from a
            // single data-layer call.
            Log.TraceEntry(jobNr, startDate, endDate, transaction, positionId);
            var dataTx = DataHelper.GetTransactionObject(transaction);
            var retObj = new ProjectApprovalDataForPeriod(jobNr, startDate, endDate);
            try
            {
                retObj.ApprovalData = _resultatSqlDb.GetApprovalDataForPeriod(jobNr, startDate, endDate, dataTx, positionId, showResultsMarkedOk);
            }
            catch (Exception ex)
            {
                // ResourceName lets the caller look up a localized message for this failure.
                var exc = new CouldNotFetchDataException("Failed to get project approval data", ex)
                {
                    ResourceName = "FailedToGetApprovalData"
                };
                Log.TraceCatch(exc);
                if (transaction == null)
                    dataTx.Abort();
                throw exc;
            }
            finally
            {
                if (transaction == null)
                    dataTx.FinalizeTransaction();
            }
            Log.TraceExit(retObj);
            return retObj;
        }

        public List<ResultaterTilGodkjenningCargo> ListDepartmentApprovalResultsForPeriod(BrukerCargo manager, int? departmentNr, PeriodeCargo period)
        {
            // Public entry without a transaction.
            return ListDepartmentApprovalResultsForPeriod(manager, departmentNr, period, null);
        }

        internal List<ResultaterTilGodkjenningCargo> ListDepartmentApprovalResultsForPeriod(BrukerCargo manager, int? departmentNr, PeriodeCargo period, ITransactionHelper transaction)
        {
            // Department-wide version of the approval list. The setup, the assigned positions, the
            // mapped categories and the day records are each fetched once for all positions, then
            // combined per position in memory instead of querying per employee.
            Log.TraceEntry(manager, departmentNr, period, transaction);

            var dataTx = DataHelper.GetTransactionObject(transaction);

            var retObj = new List<ResultaterTilGodkjenningCargo>();

            var approvalService = new ApprovalService();
            try
            {
                // Get oppsettId for approval in the user characteristics
                var godkjenningsOppsett = (GodkjenningOppsettCargo)_oppsettService.HentOppsett(oppsettCargoTypeEnum.Godkjenning, manager.GodkjenningsOppsettId, dataTx);

                // Get assigned positions, both immediate assignments, and future assignments for both employement and charge responsibilities
                var positionAssignedToManager = _assignmentsService.ListUserAssignedPositions(manager.BrukerId, departmentNr, dataTx);

                var mappedCategories = _resultatSqlDb.MapAccumulatedOutCategoriesForPeriod(manager.BrukerId, period, godkjenningsOppsett.KategoriOppsettListe, departmentNr, dataTx);
                var mappedDatoCargos = _resultatSqlDb.MapAnsattDatoForPeriod(manager.BrukerId, period, departmentNr, dataTx);
                // With a department number, only positions in that department are kept. A position
                // is then kept if it started on or before the period end, or if it already has
                // mapped category results.
                foreach (var position in (departmentNr == null ? positionAssignedToManager.Values : positionAssignedToManager.Values.Where(x => x.Department == departmentNr.Value)).Where(x => x.PositionStartDate <= period.TilDato || mappedCategories.ContainsKey(x.PositionId)))
                {
                    List<AkkumulertUtKategoriCargo> categoriesForEmployees;
                    // TryGetValue leaves the variable null when a position has no entry; the next
                    // lines replace null with an empty list.
                    mappedCategories.TryGetValue(position.PositionId, out categoriesForEmployees);

                    List<AnsattDatoCargo> datoCargosForEmployees;
                    mappedDatoCargos.TryGetValue(position.PositionId, out datoCargosForEmployees);

                    // Ensures approval state is not wrongly assesed if there are no assigned rows for user
                    categoriesForEmployees = categoriesForEmployees ?? new List<AkkumulertUtKategoriCargo>();
                    datoCargosForEmployees = datoCargosForEmployees ?? new List<AnsattDatoCargo>();

                    // Alternative to Any(): akkumulerteResultater.Count > 0 || registreringer.Count > 0
                    if (categoriesForEmployees.Count > 0 || datoCargosForEmployees.Count > 0)
                    {
                        // Only day records from the position's start date up to yesterday count
                        // toward the approval level; today and later days are ignored.
                        var approvalStates = datoCargosForEmployees.Where(x => x.Dato >= position.PositionStartDate && x.Dato < DateTime.Today).Select(x => (ApprovalStatusEnum)x.Godkjent).ToArray();
                        var approvalState = approvalService.FindApprovalLevelForPeriod(approvalStates);

                        retObj.Add(new ResultaterTilGodkjenningCargo(position.FirstName, position.LastName, (int)approvalState, "", categoriesForEmployees.ToAkkumulertUtKategoriListe(), position.PositionId,
                            long.MinValue, PublicConstants.DATETIME_MINVALUE_FOR_WINTID(), position.EmployeeId, position.Description, position.Email));
                    }
                }
            }
            catch (Exception ex)
            {
                // The owned transaction object is aborted before the message is built.
                if (transaction == null)
                    dataTx.Abort();
                // The message shows the period number when it is set (greater than int.MinValue)
                // and otherwise the date range in short date format.
                var exc = new CouldNotFetchDataException("Failed to list approval results for " + manager.Navn + " for period " + (period.PeriodeNr > int.MinValue ? (period.PeriodeNr.ToString()) : (period.FraDato.ToShortDateString() + " - " + period.TilDato.ToShortDateString())), ex);
                Log.TraceThrow(exc);
                throw exc;
            }
            finally
            {
                if (transaction == null)
                    dataTx.FinalizeTransaction();
            }
            Log.TraceExit(retObj);
            return retObj;
        }

        public OppfoelgingsResultatOversiktCargo HentOppfoelgingsResultater(BrukerInformasjon brukerInfo, DateTime dato, Dictionary<long, EmployeeAssignmentCargoMini> assignedPositions = null, int errorOnMaxCount = 1000)
        {
            // Public entry without a transaction; assignedPositions and errorOnMaxCount are
            // forwarded as given.
            return HentOppfoelgingsResultater(brukerInfo, dato, null, assignedPositions, errorOnMaxCount);
        }

        internal OppfoelgingsResultatOversiktCargo HentOppfoelgingsResultater(BrukerInformasjon brukerInfo, DateTime dato, ITransactionHelper transaction, Dictionary<long, EmployeeAssignmentCargoMini> assignedPositions = null, int errorOnMaxCount = 1000)
        {
            // Builds the daily follow-up overview for a user. It gathers results for the user's
            // own assigned employees minus those lent out, for borrowed employees, and for unknown
            // employees who stamped on jobs in the user's filter, then adds absence sums and hour
            // totals, and returns the sorted results with a map of every employee involved.
            Log.TraceEntry(brukerInfo, dato, transaction, assignedPositions, errorOnMaxCount);
            OppfoelgingsResultatOversiktCargo retObj;
            OppfoelgingsResultatCargoListe utlaantAnsatteResultater = null;
            var cmp = DataHelper.GetTransactionObject(transaction);

            try
            {
                var bs = new BrukerService();
                bool visUkjenteSomHarStempletBrukersJobber;
                // A user without a daily follow-up setup cannot get an overview; the exception is
                // traced and thrown before any other lookup.
                if (brukerInfo.Bruker.DagligOppfoelgingOppsettId == Int32.MinValue)
                {
                    var ex = new CouldNotFindSetupException("Brukeren har ikke noe DagligOppfoelgingOppsett");
                    Log.TraceThrow(ex);
                    throw ex;
                }

                // The setup is cast to DagligOppfoelgingOppsettCargo, and its flag decides further
                // down whether unknown employees are shown and mapped.
                visUkjenteSomHarStempletBrukersJobber = ((DagligOppfoelgingOppsettCargo)_oppsettService.HentGeneriskOppsett(brukerInfo.Bruker.DagligOppfoelgingOppsettId, cmp)).VisUkjenteSomHarStempletBrukersJobber;

                // When the caller passes assigned positions, those are used as given and no
                // assignment lookup is made.
                if (assignedPositions == null)
                {
                    var userAssignedPositions = _assignmentsService.ListAllUserAssignedPositionsAsMiniCargos(brukerInfo.Bruker.BrukerId, cmp); 
                    assignedPositions = userAssignedPositions;
                }

                var ansatteLM = new UtlaanAnsattTildelteListe();
                foreach (var kvp in assignedPositions)
                {
                    // Each mini cargo is expanded into a full assignment cargo and keyed by
                    // position id.
                    var cargo = EmployeeAssignmentCargo.FromMini(kvp.Value);
                    ansatteLM.Add(cargo.PositionId, cargo);
                }

                var us = new UtlaanService();

                var assignedEmployees = new EmployeeAssignmentCargoDictionaryList((from aep in assignedPositions.Values select EmployeeAssignmentCargo.FromMini(aep)).ToList());
                // Lent-out employees are looked up for the whole day, from midnight to one second
                // before the next midnight.
                var utlaanteAnsatte = us.ListUtlaanteAnsatte(brukerInfo.Bruker.BrukerId, dato.Date, dato.Date.AddDays(1).AddSeconds(-1), null, cmp, assignedEmployees);
                //Denne fjerner ansatte som er utlånt og utlånt post er med i listen over ansatte med tildelinger
                foreach (var kv in utlaanteAnsatte)
                {
                    var ansattCargo = kv.Value;
                    // Employees lent out that day are removed from the own-employee list, so their
                    // hours are not counted as the user's own.
                    ansatteLM.Remove(ansattCargo.PositionId);
                }
                var r = new ResultatSqlDB();
                // The cap is checked after removing lent-out employees; going over it throws with
                // a resource name for a localized message.
                if (ansatteLM.Count > errorOnMaxCount)
                {
                    var exc = new Exceeding1000ItemsNotSupportedException();
                    exc.ResourceName = "MaksAntallTildelteAnsatteException";
                    throw exc;
                }
                // Each returned row is marked as belonging to the user's own employees.
                var ansatteResultater = r.ListResultaterPerAnsattPerJobb(ansatteLM, dato, cmp);
                foreach (OppfoelgingsResultatCargo resultatCargo in ansatteResultater)
                {
                    resultatCargo.AnsattType = ResultatAnsattType.Egen;
                }

                // Borrowed employees are capped at a fixed 1000, independently of errorOnMaxCount.
                var innlaanteAnsatte = us.ListInnlaanteAnsatte(brukerInfo.Bruker.BrukerId, dato.Date, dato.Date.AddDays(1).AddSeconds(-1), null, cmp);
                if (innlaanteAnsatte.Count > 1000)
                {
                    throw new Exceeding1000ItemsNotSupportedException();
                }
                if (innlaanteAnsatte.Count > 0)
                {
                    // Only queried when there are borrowed employees; otherwise
                    // utlaantAnsatteResultater stays null and the merge below skips it.
                    utlaantAnsatteResultater = r.ListResultaterPerAnsattPerJobb(innlaanteAnsatte, dato, cmp);
                    foreach (OppfoelgingsResultatCargo resultatCargo in utlaantAnsatteResultater)
                    {
                        resultatCargo.AnsattType = ResultatAnsattType.Innlaant;
                    }
                }

                var js = new JobbService();

                //hent informasjon for å kunne filtrere resultater
                var es = new EmployeeService();
                // The job filter depends on the user's own positions on the selected date: if
                // there are any, their position filters are used, otherwise the filter set up for
                // the user.
                var positionsAtSelectedDate = es.GetEmployee(brukerInfo.Bruker.EmployeeId, cmp).AllPositions.GetPositionsAtDate(dato).ToList();
                StringIdOgStringListe jobberFilter;
                if (positionsAtSelectedDate.Any())
                {
                    var AS = new AnsattService();
                    jobberFilter = AS.ListPfieldFiltersForPositionListAsStringIdList(positionsAtSelectedDate.Select(x => x.PositionId).ToList(), cmp);
                }
                else
                {
                    jobberFilter = bs.ListPfeltOppsettForBruker(brukerInfo.Bruker.BrukerId, cmp);
                }
                // An empty filter gives an empty job list, which disables the unknown-employee
                // query and switches the hour sums to include every job.
                var jobber = jobberFilter.Count > 0 ? js.HentJobbListe(jobberFilter, cmp) : new LongIdOgStrengListe();

                var ukjenteMedStempling = new OppfoelgingsResultatCargoListe();
                var postMatchendeRegistreringer = new UtlaanAnsattTildelteListe();
                // Borrowed employees go in first, then the own employees remaining after removal;
                // this combined map is what the unknown-employee query and the absence sums work
                // on.
                foreach (var kv in innlaanteAnsatte)
                {
                    var cargo = kv.Value;
                    postMatchendeRegistreringer.Add(cargo.PositionId, cargo);
                }
                foreach (var kv in ansatteLM)
                {
                    var assignment = kv.Value;
                    postMatchendeRegistreringer.Add(assignment.PositionId, assignment);
                }

                if (jobber.Count > 0)
                {
                    // Finds results on the filtered jobs for employees not already in the combined
                    // map, and marks them as unknown.
                    ukjenteMedStempling = r.ListResultaterPerJobb(jobber, postMatchendeRegistreringer, dato, cmp);
                    foreach (OppfoelgingsResultatCargo resultatCargo in ukjenteMedStempling)
                    {
                        resultatCargo.AnsattType = ResultatAnsattType.Ukjent;
                    }
                }

                // Valid and invalid absence are summed over the combined map of own and borrowed
                // employees only.
                var totFrav = r.HentSumGyldigFravaer(postMatchendeRegistreringer, dato, cmp);
                var ubgtFrav = r.HentSumUGyldigFravaer(postMatchendeRegistreringer, dato, cmp);
                var resultater = new OppfoelgingsResultatCargoListe();
                foreach (OppfoelgingsResultatCargo resultatCargo in ansatteResultater)
                    resultater.Add(resultatCargo);
                if (innlaanteAnsatte.Count > 0 && utlaantAnsatteResultater != null)
                {
                    foreach (OppfoelgingsResultatCargo resultatCargo in utlaantAnsatteResultater)
                        resultater.Add(resultatCargo);
                }

                // Unknown employees are always queried when a job filter exists, but appear in the
                // results only when the setup flag is on.
                if (visUkjenteSomHarStempletBrukersJobber)
                {
                    foreach (OppfoelgingsResultatCargo resultatCargo in ukjenteMedStempling)
                        resultater.Add(resultatCargo);
                }

                var summert = 0d;
                var summertoverTid = 0d;
                //Hvis vi har ett filter på jobb er vi kun intresserte i de jobbene som er med i filteret
                //Hvis ikke legge til alle tider på ansatte og stemplete jobber (ukjente).
                if (jobber.Count > 0)
                {
                    foreach (OppfoelgingsResultatCargo res in resultater)
                    {
                        if (jobber.ContainsKey(res.JobbNr))
                        {
                            summert += res.SumTimer;
                            summertoverTid += res.SumOvertidsTimer;
                        }
                    }
                }
                else
                {
                    foreach (OppfoelgingsResultatCargo res in resultater)
                    {
                        summert += res.SumTimer;
                        summertoverTid += res.SumOvertidsTimer;
                    }
                }


                // Unknown employees are added to the employee map only when they are shown, so the
                // overview can resolve every shown row to an employee.
                if (visUkjenteSomHarStempletBrukersJobber)
                {
                    //Finner alle Ukjente med jobb for å sette ansatt objektene i TilOppfoelgingResultatCargo objekt.
                    var ukjenteInnloggede = new List<long>();
                    foreach (OppfoelgingsResultatCargo resultatCargo in ukjenteMedStempling)
                    {
                        ukjenteInnloggede.Add(resultatCargo.AnsattNr);
                    }

                    if (ukjenteInnloggede.Count > 0)
                    {
                        var result = bs.ListAnsatte(ukjenteInnloggede, cmp);
                        foreach (var kv in result)
                        {
                            var cargo = kv.Value;
                            postMatchendeRegistreringer.Add(cargo.PositionId, cargo);
                        }
                    }
                }

                //sorterer etter jobnavn (ikke etter resultatmengde)
                resultater.SorterEtterJobbNavn();

                // The employee map handed to the overview contains own, borrowed and, when shown,
                // unknown employees.
                retObj = new OppfoelgingsResultatOversiktCargo(resultater, totFrav, ubgtFrav, summert, summertoverTid, postMatchendeRegistreringer);
            }
            catch
            {
                if (transaction == null)
                    cmp.Abort();
                throw;
            }
            finally
            {
                if (transaction == null)
                    cmp.FinalizeTransaction();
            }
            Log.TraceExit(retObj);
            return retObj;
        }

        public ApprovalLevelEnum? GetGodkjenningsNivaaEnumValue(int id)
        {
            // Returns the enum member whose numeric value equals id, or null when no member has
            // that value.
            ApprovalLevelEnum? enumValue = null;
            var values = (ApprovalLevelEnum[])Enum.GetValues(typeof(ApprovalLevelEnum));
            var approvalLevelEnumValues = values.Cast<int>();

            // Compares against every defined value, so an id such as -1 that matches none of them
            // yields null instead of an undefined cast.
            if (approvalLevelEnumValues.Any(value => id == value))
            {
                enumValue = (ApprovalLevelEnum)id;
            }

            return enumValue;
        }

        public List<ResultInHoursCargo> ListResultsInHours(ApprovalLevelEnum godkjenningsNivaa, long[] employeeList, DateTime[] dateList, int[] categoryList)
        {
            // Public entry without a transaction.
            return ListResultsInHours(godkjenningsNivaa, employeeList, dateList, categoryList, null);
        }

        internal List<ResultInHoursCargo> ListResultsInHours(ApprovalLevelEnum godkjenningsNivaa, long[] employeeList, DateTime[] dateList, int[] categoryList, ITransactionHelper transaction)
        {
            Log.TraceEntry(godkjenningsNivaa, employeeList, dateList, categoryList, transaction);

            var cmp = DataHelper.GetTransactionObject(transaction);

            List<ResultInHoursCargo> retObj;

            try
            {
                // A new ResultatSqlDB is created here instead of using the injected one.
                retObj = new ResultatSqlDB().ListResultsInHours(godkjenningsNivaa, employeeList, dateList, categoryList, cmp);
            }
            catch (Exception ex)
            {
                Log.TraceCatch(ex);
                if (transaction == null)
                    cmp.Abort();
                throw;
            }
            finally
            {
                if (transaction == null)
                    cmp.FinalizeTransaction();
            }

            Log.TraceExit(retObj);
            return retObj;
        }

        public List<long> ListUkjenteperStempletJobb(LongIdOgStrengListe jobber, List<long> ansattNrsToExclude, DateTime dato, bool includeAllInRegistrations = false)
        {
            // Public entry without a transaction.
            return ListUkjenteperStempletJobb(jobber, ansattNrsToExclude, dato, null, includeAllInRegistrations);
        }

        internal List<long> ListUkjenteperStempletJobb(LongIdOgStrengListe jobber, List<long> ansattNrsToExclude, DateTime dato, ITransactionHelper transaction, bool includeAllInRegistrations = false)
        {
            // Passes the job list, the exclusion list and the flag through to a freshly created
            // ResultatSqlDB.
            Log.TraceEntry(jobber, ansattNrsToExclude, dato, transaction);

            var cmp = DataHelper.GetTransactionObject(transaction);

            List<long> retObj;

            try
            {
                retObj = new ResultatSqlDB().ListUkjenteperStempletJobb(jobber, ansattNrsToExclude, dato, cmp, includeAllInRegistrations);
            }
            catch
            {
                if (transaction == null)
                    cmp.Abort();
                throw;
            }
            finally
            {
                if (transaction == null)
                    cmp.FinalizeTransaction();
            }

            Log.TraceExit(retObj);
            return retObj;
        }

        internal List<long> ListPositionIdsWhoAreOnJobsInListAndNotInPositionList(LongIdOgStrengListe listOfJobsByFilters, List<long> positionIdsToExclude, DateTime date, ITransactionHelper t, bool includeAllInRegistrations = false)
        {
            // Works on the transaction it is given without creating or finalizing its own. It
            // returns each position id once, for positions not excluded whose registration that
            // day is either on a listed job or of type "B1".
            Log.TraceEntry(listOfJobsByFilters, positionIdsToExclude, date, t, includeAllInRegistrations);

            try
            {
                var registrations = ListMiniRegistrationCargosWithJobNumbersOrInRegsOnDate(date, t, includeAllInRegistrations);

                var retObj = new List<long>();

                // A null job list is treated as empty, so then only "B1" registrations qualify.
                var jobNumbers = listOfJobsByFilters?.Select(x => x.Key).ToList() ?? new List<long>();

                foreach (var registration in registrations)
                {
                    // A null exclusion list excludes nothing; the second check keeps each position
                    // id only once, whatever number of registrations it has.
                    if (positionIdsToExclude?.Contains(registration.PositionId) == true) continue;
                    if (retObj.Contains(registration.PositionId)) continue;

                    // Job number 0 or below never counts as a listed job, even if the list happens
                    // to contain it.
                    var isOnRelevantJob = registration.RegistrationJobNr > 0 && jobNumbers.Contains(registration.RegistrationJobNr);
                    // A registration of type "B1" qualifies whatever its job number.
                    var isOnHomejob = registration.RegistrationType == "B1";

                    if (isOnRelevantJob || isOnHomejob)
                    {
                        retObj.Add(registration.PositionId);
                    }
                }

                Log.TraceExit(retObj);
                return retObj;
            }
            catch (Exception ex)
            {
                Log.TraceCatch("Failure listing positionids who are on jobs in the list and not in positions list", ex);
                throw;
            }
        }

        internal List<MiniJobRegistrationCargo> ListMiniRegistrationCargosWithJobNumbersOrInRegsOnDate(DateTime date, ITransactionHelper transaction, bool includeAllInRegistrations = false)
        {
            // Fetches the day's registrations that carry a job number, or in-registrations,
            // depending on includeAllInRegistrations; the return happens inside the try, so the
            // finally block still finalizes an owned transaction object.
            Log.TraceEntry(date, transaction, includeAllInRegistrations);

            var ct = DataHelper.GetTransactionObject(transaction);

            try
            {
                var retObj = new ResultatSqlDB().ListMiniRegistrationCargosWithJobNumbersOrInRegsOnDate(date, ct, includeAllInRegistrations);
                Log.TraceExit(retObj);
                return retObj;
            }
            catch
            {
                if (transaction == null)
                    ct.Abort();
                throw;
            }
            finally
            {
                if (transaction == null)
                    ct.FinalizeTransaction();
            }
        }

        internal List<long> ListUnknownsWithAnyJobOrInRegistrationsOnDate(DateTime date, bool includeAllInRegistrations, ITransactionHelper transaction)
        {
            // Empty job and exclusion lists are passed, so the result depends only on the date and
            // the flag.
            return ListUkjenteperStempletJobb(new LongIdOgStrengListe(), new List<long>(), date, transaction, includeAllInRegistrations);
        }

        public int GetPositionsBaseCategoryForDate(long positionId, DateTime date)
        {
            // Public entry without a transaction.
            return GetPositionsBaseCategoryForDate(positionId, date, null);
        }

        internal int GetPositionsBaseCategoryForDate(long positionId, DateTime date, ITransactionHelper transaction)
        {
            // Chooses a base category for a position on a date. It returns 65 when the setting is
            // enabled and the position is sick that day, 1 when the flex calculation used by the
            // position's scheme does not update flex time, and 2 otherwise.
            Log.TraceEntry(positionId, date, transaction);
            var ct = DataHelper.GetTransactionObject(transaction);
            try
            {
                // Passes useOnlyMSchemas as true.
                var beregningsSkjema = _ansattTilordningService.HentBeregningsSkjema(positionId, date, true, ct);

                // Reads the setting as an object with an Enabled flag; a missing setting counts as
                // disabled.
                var wtEnabled = _grunndataService.GetWtSystemValue(wtSystemNokkelEnum.midlertidig_fleks, ct);

                var wtIsSick = wtEnabled != null && wtEnabled.Enabled;
                // The sickness check runs on every call, even when the setting is off, but its
                // result only counts when the setting is on.
                var isSick = _avvikService.IsSick(positionId, date, ct);

                var wt_SickRule = wtIsSick && isSick;

                // A scheme without an MSkjemaCargo gives Int32.MinValue, which
                // FlexTimeCalculationCargoDoesNotUpdateFlexTime treats as no flex calculation, so
                // the result is then 2 unless the sick rule applies.
                var _flexCodeUsedInCalculationScheme = beregningsSkjema.MSkjemaCargo == null
                    ? Int32.MinValue
                    : beregningsSkjema.MSkjemaCargo.BerFleksNr;

                if (wt_SickRule == true) return 65;

                // Trace example: sick rule off and the scheme's flex calculation has
                // FlextimeUpdate 0, so the result is 1; with FlextimeUpdate set to anything else
                // the result is 2.
                if (FlexTimeCalculationCargoDoesNotUpdateFlexTime(_flexCodeUsedInCalculationScheme, ct) || wt_SickRule == true) return 1;

                return 2;
            }
            catch (Exception e)
            {
                Log.TraceCatch(e);
                if (transaction == null)
                    ct.Abort();
                throw;
            }
            finally
            {
                if (transaction == null)
                    ct.FinalizeTransaction();
            }
        }

        private bool FlexTimeCalculationCargoDoesNotUpdateFlexTime(int flexCodeUsedInCalculationScheme, ITransactionHelper t)
        {
            // Int32.MinValue means no flex calculation, so the answer is false without loading
            // anything.
            if (flexCodeUsedInCalculationScheme == Int32.MinValue) return false;

            var bkss = new BeregningskjemaService();
            var flextimeCalculationCargos = bkss.ListFlextimeCalculationCargoes(t);

            // The flex calculations are loaded and indexed by the code from the scheme.
            var flextimeCalculationUsedInCalculationScheme = flextimeCalculationCargos[flexCodeUsedInCalculationScheme];

            // A null entry gives false; only an entry whose FlextimeUpdate is exactly 0 gives
            // true.
            if (flextimeCalculationUsedInCalculationScheme != null
                && flextimeCalculationUsedInCalculationScheme.FlextimeUpdate == 0) return true; // 0 is for no.

            return false;
        }

        private void KonfigurereListeMedKategorier(ref LonnsgruppeSaldoListe saldoliste, ResultatKategoriListe kategoriliste)
        {
            // For each category, every saldo row with the same KategoriNr gets the category's name
            // and display mode, because the inner loop does not stop at the first match. A
            // category with no saldo row gets a new empty row, so the list ends up holding every
            // category.
            for (var i = 0; i < kategoriliste.Count; i++)
            {
                var categoryCargo = kategoriliste[i];
                var found = false;

                for (var j = 0; j < saldoliste.Count; j++)
                {
                    var saldoCargo = saldoliste[j];
                    if (saldoCargo.KategoriNr == categoryCargo.KategoriNr)
                    {
                        found = true;
                        saldoCargo.KategoriNavn = categoryCargo.Kategori;
                        // Display mode 0 maps to hours and every other value to days, both here
                        // and for new rows below.
                        saldoCargo.VisningsModus = categoryCargo.VisningsModus == 0 ? VisningsModusEnum.Hours : VisningsModusEnum.Days;
                        // Rows edited here are marked unchanged so the filled-in names do not
                        // count as user edits.
                        saldoCargo.IsChanged = false;
                    }
                }
                if (!found)
                {
                    var saldoCargo = new LonnsgruppeSaldoCargo
                    {
                        KategoriNavn = categoryCargo.Kategori,
                        KategoriNr = categoryCargo.KategoriNr,
                        VisningsModus = categoryCargo.VisningsModus == 0 ? VisningsModusEnum.Hours : VisningsModusEnum.Days,
                        IsChanged = false
                    };

                    // The new row's key is the current Count; with keys 0 to Count-1 already in
                    // use, this is the next free index.
                    saldoliste.Add(saldoliste.Count, saldoCargo);
                }
            }
        }

        public DagligResultatTabellListe GetAbsenceResultsOnDayForPosition(long ansattNr, DateTime dato)
        {
            // Public entry without a transaction.
            return GetAbsenceResultsOnDayForPosition(ansattNr, dato, null);
        }

        internal DagligResultatTabellListe GetAbsenceResultsOnDayForPosition(long ansattNr, DateTime dato, ITransactionHelper transaction)
        {
            Log.TraceEntry(ansattNr, dato, transaction);
            var cmp = DataHelper.GetTransactionObject(transaction);
            DagligResultatTabellListe retObj;
            try
            {
                // Passes the date through unchanged to the data layer and returns its list as is.
                retObj = _resultatSqlDb.GetAbsenceResultsOnDayForPosition(ansattNr, dato, cmp);
            }
            catch (Exception ex)
            {
                Log.TraceCatch("Error occurred when retrieving absence list for the selected date on position id: " + ansattNr, ex);
                if (transaction == null)
                    cmp.Abort();
                throw;
            }
            finally
            {
                if (transaction == null)
                    cmp.FinalizeTransaction();
            }
            Log.TraceExit(retObj);
            return retObj;
        }

        public string GetAbsenceResultsDescriptionText(long ansattNr, DateTime dato, KategoriListe categoriesList, AnsattAvvikListe deviations, int unautorizedAbsenceCategory)
        {
            // Public entry without a transaction.
            return GetAbsenceResultsDescriptionText(ansattNr, dato, categoriesList, deviations, unautorizedAbsenceCategory, null);
        }

        internal string GetAbsenceResultsDescriptionText(long ansattNr, DateTime dato, KategoriListe categoriesList, AnsattAvvikListe deviations, int unauthorizedAbsenceCategory, ITransactionHelper transaction)
        {
            // Picks the absence row with the largest daily result, leaving out the
            // unauthorized-absence category, and returns its description, prefixed by "* " when
            // the day has more than one absence row. Example: rows of 2.0 and 5.5 in two other
            // categories give the 5.5 row's description with the "* " prefix.
            Log.TraceEntry(ansattNr, dato, transaction);
            var cmp = DataHelper.GetTransactionObject(transaction);
            string retObj;
            try
            {
                var description = string.Empty;
                double biggestResultat = 0;
                var dailyResultList = GetAbsenceResultsOnDayForPosition(ansattNr, dato, cmp);
                var descriptionText = dailyResultList.Count > 1 ? new StringBuilder("* ") : new StringBuilder();

                foreach (var absenceResultCargoKv in dailyResultList)
                {
                    var absenceResultCargo = absenceResultCargoKv.Value;
                    // The comparison is strict and starts from 0, so a tie keeps the first row and
                    // a day whose rows are all zero or negative gives an empty description.
                    if (absenceResultCargo.DagligResultatResultat > biggestResultat && absenceResultCargo.KategoriNr != unauthorizedAbsenceCategory)
                    {
                        biggestResultat = absenceResultCargo.DagligResultatResultat;

                        // The description is recomputed every time a larger row is found, so the
                        // last one computed belongs to the largest row.
                        description = GetOverviewAbsenceDescription(absenceResultCargo, categoriesList, deviations);
                    }
                }

                descriptionText.AppendFormat(description);

                retObj = descriptionText.ToString();



            }
            catch
            {
                // Catches every exception without logging it, aborts an owned transaction object
                // and rethrows.
                if (transaction == null)
                    cmp.Abort();
                throw;
            }
            finally
            {
                if (transaction == null)
                    cmp.FinalizeTransaction();
            }
            Log.TraceExit(retObj);
            return retObj;


        }

        private static string GetOverviewAbsenceDescription(DagligResultatTabellCargo drtCargo, KategoriListe categoriesList,
            AnsattAvvikListe deviations)
        {
            // Returns the category name, followed by the deviation value and a percent sign when a
            // deviation with the matching code covers the row's date. A category not in the list
            // gives an empty string.
            string retObj = string.Empty;

            if (categoriesList.ContainsKey(drtCargo.KategoriNr))
            {
                // Undoes the 1000 offset: category 1012 gives absence code 12, which is matched
                // against AvvikNr.
                var absenceCode = drtCargo.KategoriNr - 1000;
                // The deviation must cover the date inclusively at both ends; when several do, the
                // first one found is used. Example: code 12 with AvvikVerdi 50 gives "Name 50%".
                var deviation = deviations.Values.FirstOrDefault(x => x.AvvikNr == absenceCode
                && x.FraDato <= drtCargo.Dato
                && x.TilDato >= drtCargo.Dato);

                retObj = deviation == null ? categoriesList[drtCargo.KategoriNr].KategoriNavn
                    : $"{categoriesList[drtCargo.KategoriNr].KategoriNavn} {deviation.AvvikVerdi}%";
            }

            return retObj;
        }

        public ResultatDagListe GetDayResultsListForPositionId(long positionId, DateTime date)
        {
            // Public entry without a transaction.
            return GetDayResultsListForPositionId(positionId, date, null);
        }

        internal ResultatDagListe GetDayResultsListForPositionId(long positionId, DateTime date, ITransactionHelper transaction)
        {
            // Uses the first entry of the returned dictionary. When the dictionary is empty,
            // FirstOrDefault gives a default pair whose Value is null, and an empty list is
            // returned instead.
            return (GetDayResultsListsForPositions(new List<long> { positionId }, date, transaction).FirstOrDefault()).Value ?? new ResultatDagListe();
        }

        public Dictionary<long, ResultatDagListe> GetDayResultsListsForPositions(List<long> positionList, DateTime date)
        {
            // Public entry without a transaction.
            return GetDayResultsListsForPositions(positionList, date, null);
        }

        internal Dictionary<long, ResultatDagListe> GetDayResultsListsForPositions(List<long> positionList, DateTime date, ITransactionHelper transaction)
        {
            Log.TraceEntry(positionList, date, transaction);
            var ct = DataHelper.GetTransactionObject(transaction);
            Dictionary<long, ResultatDagListe> retObj;

            try
            {
                // One query for all positions; the result is keyed by position id, each value
                // holding that position's rows with their categories.
                retObj = _resultatSqlDb.GetDayResultsListsForPositionsWithCategories(positionList, date, ct);
            }
            catch (Exception ex)
            {
                Log.TraceCatch("Failure fetching results categories for positionlist on date", ex);
                if (transaction == null)
                    ct.Abort();
                throw;
            }
            finally
            {
                if (transaction == null)
                    ct.FinalizeTransaction();
            }
            Log.TraceExit(retObj);
            return retObj;
        }

        /// <summary>
        /// Henter daglig resultat for posten. Dagen i DagligResultatCargo er den samme som dato oppgis som. Henter også ut
        /// akkumulerte resultater for dagen.
        /// </summary>
        /// <param name="ansattNr">stillingsid</param>
        /// <param name="dato">gitt dagsdato</param>
        public ResultatDagListe HentResultatListeDagAkkumulert(long ansattNr, DateTime dato, ResultatKategoriListe rkListe = null, LongIdOgStrengListe jobbListe = null, LongIdOgStrengListe kstedListe = null)
        {
            // Forwards only ansattNr and dato; the three list parameters are not passed on.
            return HentResultatListeDagAkkumulert(ansattNr, dato, null);
        }

        internal ResultatDagListe HentResultatListeDagAkkumulert(long ansattNr, DateTime dato, ITransactionHelper transaction)
        {
            // Builds the day's result list and then appends the accumulated rows, with keys
            // continuing after the day rows. Example: three day rows and two accumulated rows give
            // keys 1 to 5, with the accumulated rows at 4 and 5.
            Log.TraceEntry(ansattNr, dato, transaction);
            ResultatDagListe retObj;
            var cmp = DataHelper.GetTransactionObject(transaction);
            try
            {
                // The accumulated query is limited to the categories that apply to this position
                // on this date.
                var rkListe = _resultatSqlDb.GetResultsCategoriesForOnePositionOnDate(ansattNr, dato, cmp);

                // Keys in the returned list start at 1, which the counter below relies on.
                retObj = GetDayResultsListForPositionId(ansattNr, dato, transaction);
                var akkumulertResList = _resultatSqlDb.HentResultatListeDagAkkumulerte(ansattNr, dato, rkListe, cmp);
                if (akkumulertResList.Count > 0)
                {
                    var counter = retObj.Count + 1;
                    // The accumulated list is read with keys from 1 to Count.
                    for (var i = 1; i <= akkumulertResList.Count; i++)
                    {
                        var cargo = akkumulertResList[i];
                        retObj.Add(counter, cargo);
                        counter++;
                    }
                }
            }
            catch (Exception ex)
            {
                Log.TraceCatch("En feil oppsto ved henting av akkumulert resultat liste for ansatt i valgt periode. Ansattnr: " + ansattNr, ex);
                if (transaction == null)
                    cmp.Abort();
                throw;
            }
            finally
            {
                if (transaction == null)
                    cmp.FinalizeTransaction();
            }
            Log.TraceExit(retObj);
            return retObj;
        }

        public List<DailyResultCargo> GetDailyResultsList(long positionId, DateTime date)
        {
            // Public entry without a transaction.
            return GetDailyResultsList(positionId, date, null);
        }

        internal List<DailyResultCargo> GetDailyResultsList(long positionId, DateTime date, ITransactionHelper transaction)
        {
            Log.TraceEntry(positionId, date, transaction);
            List<DailyResultCargo> retObj;
            var ct = DataHelper.GetTransactionObject(transaction);
            try
            {
                // The date is passed unchanged; ListDailyTimeData calls this overload with the
                // time part already removed.
                retObj = _resultatSqlDb.GetDailyResultsList(positionId, date, ct);
            }
            catch (Exception ex)
            {
                Log.TraceCatch("Failed to get daily results for position" + positionId, ex);
                if (transaction == null)
                    ct.Abort();
                throw;
            }
            finally
            {
                if (transaction == null)
                    ct.FinalizeTransaction();
            }
            Log.TraceExit(retObj);
            return retObj;
        }

        [Log]
        public Dictionary<long, List<DailyResultCargoMini>> GetAbsenceResultsForPositionsInList(List<long> positionIds, List<int> absenceCodeIds, DateTime startDate, DateTime endDate) // This overload is really necessary - codegen won't pick up extra default param.
        {
            // Public entry without a transaction.
            return GetAbsenceResultsForPositionsInList(positionIds, absenceCodeIds, startDate, endDate, null);
        }

        [Log]
        internal Dictionary<long, List<DailyResultCargoMini>> GetAbsenceResultsForPositionsInList(List<long> positionIds, List<int> absenceCodeIds, DateTime startDate, DateTime endDate, ITransactionHelper transaction)
        {
            // An empty position list returns null instead of an empty dictionary, and no
            // transaction work is done.
            Dictionary<long, List<DailyResultCargoMini>> results = null;
            if (positionIds.Count > 0)
            {
                // Absence codes are turned into category ids by adding 1000, so code 12 becomes
                // 1012; a null code list stays null and is passed to the data layer that way.
                var categoryIds = absenceCodeIds?.Select(code => code + 1000).ToList();
                DataHelper.TransactionWrapper(transaction, t => { results = _resultatSqlDb.GetAbsenceResultsForPositionsInList(positionIds, categoryIds, startDate, endDate, t); });
            }

            return results;
        }

        public ResultatDagListe GetDayResultListsIncludingZeroResults(long positionId, DateTime date)
        {
            // Public entry without a transaction.
            return GetDayResultListsIncludingZeroResults(positionId, date, null);
        }

        internal ResultatDagListe GetDayResultListsIncludingZeroResults(long ansattNr, DateTime dato, ITransactionHelper transaction)
        {
            Log.TraceEntry(ansattNr, dato, transaction);
            ResultatDagListe retObj;

            var cmp = DataHelper.GetTransactionObject(transaction);
            try
            {
                // The category list for the position on this date is fetched first and passed in,
                // so the list has a row for each of those categories, including zero-valued ones.
                var rkListe = _resultatSqlDb.GetResultsCategoriesForOnePositionOnDate(ansattNr, dato, cmp);
                retObj = _resultatSqlDb.GetDayResultList(ansattNr, dato, rkListe, cmp);
            }
            catch (Exception ex)
            {
                Log.TraceCatch("En feil oppsto ved henting av akkumulert resultat liste for ansatt i valgt periode. Ansattnr: " + ansattNr, ex);
                if (transaction == null)
                    cmp.Abort();
                throw;
            }
            finally
            {
                if (transaction == null)
                    cmp.FinalizeTransaction();
            }
            Log.TraceExit(retObj);
            return retObj;
        }

        private AkkumulerteresultatCargo HentSaldiAkkumulert(List<long> positionsToGetResultsBy, long selectedPosition, ResultatOppsettCargo oppsettcargo, PeriodeCargo pcargo, ITransactionHelper transaction)
        {
            // Returns the sum over the requested period with ResultatTotal replaced by a
            // longer-running total. When TotalFraDato is set, that total runs from the most recent
            // anniversary of TotalRegnesFraDato on or before the period end; otherwise it covers
            // the year before the period end for the selected position alone.
            Log.TraceEntry(positionsToGetResultsBy, selectedPosition, oppsettcargo, pcargo, transaction);
            AkkumulerteresultatCargo retObj;
            var cmp = DataHelper.GetTransactionObject(transaction);
            try
            {
                AkkumulerteresultatCargo totalResultat;
                if (oppsettcargo.TotalFraDato)
                {
                    DateTime fromDate;
                    //Hvis dagen vi har fra pcargo ligger etter datoen får å finne
                    //akkumulert result siste hele året må vi ta et år tilbake
                    var monthFirst = pcargo.TilDato.Month >= oppsettcargo.TotalRegnesFraDato.Month;
                    var dayIsLater = pcargo.TilDato.Month > oppsettcargo.TotalRegnesFraDato.Month || pcargo.TilDato.Day >= oppsettcargo.TotalRegnesFraDato.Day;
                    if (monthFirst && dayIsLater)
                    {
                        fromDate = new DateTime(pcargo.TilDato.Year, oppsettcargo.TotalRegnesFraDato.Month, oppsettcargo.TotalRegnesFraDato.Day);
                    }
                    else
                    {
                        fromDate = new DateTime(pcargo.TilDato.AddYears(-1).Year, oppsettcargo.TotalRegnesFraDato.Month, oppsettcargo.TotalRegnesFraDato.Day);
                    }

                    // This total is summed over the whole correlation chain.
                    totalResultat = _resultatSqlDb.HentSumResultatPeriode(fromDate, pcargo.TilDato, positionsToGetResultsBy, oppsettcargo, cmp);
                }
                else
                {
                    // This branch uses a different query and only the selected position, not the
                    // chain.
                    totalResultat = _resultatSqlDb.HentTotalResultatPeriode(pcargo.TilDato.AddYears(-1), pcargo.TilDato, selectedPosition, oppsettcargo, cmp);
                }

                // The period sum is also over the chain. Its ResultatTotal is replaced by the
                // total computed above, so the returned row carries both figures.
                retObj = _resultatSqlDb.HentSumResultatPeriode(pcargo.FraDato, pcargo.TilDato, positionsToGetResultsBy, oppsettcargo, cmp);
                retObj.ResultatTotal = totalResultat.ResultatPeriode;
            }
            catch (DataNotFoundException)
            {
                // Missing data is rethrown unwrapped after aborting an owned transaction object,
                // so ListAkkumulertResultat turns it into a zero row.
                if (transaction == null)
                    cmp.Abort();
                throw;
            }
            catch (Exception ex)
            {
                var exc = new CouldNotFetchDataException("Feil oppsto under henting av Akkumulert Resultat (Saldi) til ansatt ID=" + selectedPosition.ToString(CultureInfo.InvariantCulture), ex);
                Log.TraceCatch(exc);
                if (transaction == null)
                    cmp.Abort();
                throw exc;
            }
            finally
            {
                if (transaction == null)
                    cmp.FinalizeTransaction();
            }
            Log.TraceExit(retObj);
            return retObj;
        }
        private AkkumulerteresultatCargo HentTilleggOvertidAkkumulert(List<long> positionsList, ResultatOppsettCargo oppsettcargo, PeriodeCargo pcargo, ITransactionHelper transaction)
        {
            // Single period sum over the given positions with the same handling of missing data
            // and other failures as HentSaldiAkkumulert.
            Log.TraceEntry(positionsList, oppsettcargo, pcargo, transaction);
            AkkumulerteresultatCargo retObj;
            var cmp = DataHelper.GetTransactionObject(transaction);
            try
            {
                retObj = _resultatSqlDb.HentSumResultatPeriode(pcargo.FraDato, pcargo.TilDato, positionsList, oppsettcargo, cmp);
            }
            catch (DataNotFoundException)
            {
                if (transaction == null)
                    cmp.Abort();
                throw;
            }
            catch (Exception ex)
            {
                var exc = new CouldNotFetchDataException("Feil oppsto under henting av Akkumulert Resultat (Tillegg/overtid)", ex);
                Log.TraceCatch(exc);
                if (transaction == null)
                    cmp.Abort();
                throw exc;
            }
            finally
            {
                if (transaction == null)
                    cmp.FinalizeTransaction();
            }
            Log.TraceExit(retObj);
            return retObj;
        }
        private AkkumulerteresultatCargo GetAccumulatedVacationResult(List<long> allPositions, VisningsModusEnum displayMode, double ferieRettTil, ResultatOppsettCargo oppsettcargo, DateTimeInterval dates, ITransactionHelper transaction)
        {
            // Thin layer over HentMaxResultatPeriode that turns an allowance of double.MinValue
            // into 0 before it is used as the limit.
            Log.TraceEntry(allPositions, displayMode, ferieRettTil, oppsettcargo, dates, transaction);
            AkkumulerteresultatCargo retObj;
            var cmp = DataHelper.GetTransactionObject(transaction);
            try
            {
                var maksRettTil = ferieRettTil;
                if (Math.Abs(ferieRettTil - double.MinValue) < 0.00001)
                    maksRettTil = 0;

                // Uses only the setup row's own category, through the single-category overload.
                retObj = HentMaxResultatPeriode(dates.Start, dates.End, allPositions, oppsettcargo, maksRettTil, displayMode, cmp);
            }
            catch (DataNotFoundException)
            {
                if (transaction == null)
                    cmp.Abort();
                throw;
            }
            catch (Exception ex)
            {
                var exc = new CouldNotFetchDataException("Failed to fetch accumulated result for category Vacation", ex);
                Log.TraceCatch(exc);
                if (transaction == null)
                    cmp.Abort();
                throw exc;
            }
            finally
            {
                if (transaction == null)
                    cmp.FinalizeTransaction();
            }
            Log.TraceExit(retObj);
            return retObj;
        }

        private AkkumulerteresultatCargo GetAccumulatedSelfDeclaredSickResult(EmployeePositionCargo employeePositionCargo, DateTime toDate, ResultatOppsettCargo oppsettcargo, ITransactionHelper transaction)
        {
            // Gets two self-declared sickness counts for the position up to toDate and builds the
            // row from them.
            Log.TraceEntry(employeePositionCargo, toDate, oppsettcargo, transaction);
            AkkumulerteresultatCargo retObj = null;
            var cmp = DataHelper.GetTransactionObject(transaction);
            try
            {
                var absenceCheck = new AbsenceCheckService();
                // AbsenceCheckService returns the days used this year and the days used in total.
                var (totalNumberOfDaysUsedThisYear, totalNumberOfDaysUsedTotal) = absenceCheck.GetSelfDeclaredSickBalance(employeePositionCargo, toDate, cmp);
                var total = totalNumberOfDaysUsedThisYear;
                double currentYear = totalNumberOfDaysUsedTotal;

                // The total count is passed as the second argument and this year's count as the
                // third.
                retObj = new AkkumulerteresultatCargo(oppsettcargo, currentYear, total);
            }
            catch (DataNotFoundException)
            {
                if (transaction == null)
                    cmp.Abort();
                throw;
            }
            catch (Exception ex)
            {
                var exc = new CouldNotFetchDataException("Feil oppsto under henting av Akkumulert Resultat (Egenmelding) til ansatt ID=" + employeePositionCargo.PositionId.ToString(CultureInfo.InvariantCulture), ex);
                Log.TraceCatch(exc);
                if (transaction == null)
                    cmp.Abort();
                throw exc;
            }
            finally
            {
                if (transaction == null)
                    cmp.FinalizeTransaction();
            }
            Log.TraceExit(retObj);
            return retObj;
        }

        private AkkumulerteresultatCargo GetAccumulatedSickChildResult(EmployeeCargo employee, EmployeePositionCargo employeePositionCargo, ResultatOppsettCargo oppsettcargo, PeriodeCargo pcargo, List<int> sickChildCategories, ITransactionHelper transaction)
        {
            // Sick-child row for the year of the period end, starting January 1 of that year. For
            // a period lying wholly in earlier years, the limit and display mode come from the
            // employee's stored history for that year; otherwise, or when no history exists, they
            // come from the current settings through GetSickChildResult.
            Log.TraceEntry(employeePositionCargo, oppsettcargo, pcargo, sickChildCategories, transaction);
            AkkumulerteresultatCargo retObj = null;
            EmployeeHistoryCargo employeeHistoryCargo = null;
            var employeeHistoryService = new EmployeeHistoryService();

            var fromDate = new DateTime(pcargo.TilDato.Year, 1, 1);

            var cmp = DataHelper.GetTransactionObject(transaction);
            try
            {
                // The history path needs both FraDato and TilDato in years before the current one;
                // any other period uses the current settings.
                if (pcargo.FraDato.Year < DateTime.Now.Year)
                {
                    if (pcargo.TilDato.Year < DateTime.Now.Year)
                    {
                        employeeHistoryCargo = employeeHistoryService.GetEmployeeHistory(employee.EmployeeId, pcargo.TilDato.Year, cmp);
                        if (employeeHistoryCargo != null)
                        {
                            // SickChildCountedMode from the history is cast directly to
                            // VisningsModusEnum for the display mode.
                            retObj = HentMaxResultatPeriode(fromDate, pcargo.TilDato, employee.AllPositionIds, oppsettcargo, employeeHistoryCargo.SickChildTotal, (VisningsModusEnum)employeeHistoryCargo.SickChildCountedMode, sickChildCategories, cmp);
                        }
                    }
                }
                if (employeeHistoryCargo == null)
                {
                    // An employee counted as Calculated with no positive total has no sick child
                    // allowance. null tells the caller to skip the row.
                    if (employee.SickChildCountedInHours == SickChildCountedInHoursEnum.Calculated
                        && employee.SickChildTotal <= 0)
                    {
                        return null;
                    }
                    // The limit comes back as the pair's Key and the display mode as its Value.
                    var kvp = GetSickChildResult(employee, employeePositionCargo, cmp);
                    retObj = HentMaxResultatPeriode(fromDate, pcargo.TilDato, employee.AllPositionIds, oppsettcargo, kvp.Key, kvp.Value, sickChildCategories, cmp);
                }
            }
            catch (DataNotFoundException)
            {
                if (transaction == null)
                    cmp.Abort();
                throw;
            }
            catch (Exception ex)
            {
                // Other failures are wrapped with the position id after aborting an owned
                // transaction object; missing data is rethrown unwrapped so the caller makes a
                // zero row.
                var exc = new CouldNotFetchDataException("Feil oppsto under henting av Akkumulert Resultat (Sykt barn) til ansatt ID=" + employeePositionCargo.PositionId, ex);
                Log.TraceCatch(exc);
                if (transaction == null)
                    cmp.Abort();
                throw exc;
            }
            finally
            {
                if (transaction == null)
                    cmp.FinalizeTransaction();
            }
            Log.TraceExit(retObj);
            return retObj;
        }

        internal AkkumulerteresultatCargo HentMaxResultatPeriode(DateTime fromDate, DateTime toDate, List<long> allPositions, ResultatOppsettCargo setupCargo, double maxLimit, VisningsModusEnum visningsModus, ITransactionHelper transaction)
        {
            // Single-category overload that uses the setup row's own category.
            return HentMaxResultatPeriode(fromDate, toDate, allPositions, setupCargo, maxLimit, visningsModus, new List<int> { setupCargo.KategoriNr }, transaction);
        }

        internal AkkumulerteresultatCargo HentMaxResultatPeriode(DateTime fromDate, DateTime toDate, List<long> allPositions, ResultatOppsettCargo setupCargo, double maxLimit, VisningsModusEnum visningsModus, List<int> categories, ITransactionHelper transaction)
        {
            // Sums the filtered daily rows of all given positions and categories over the
            // interval, in the given display mode, and returns them in a row whose total is
            // maxLimit. Because of the filter, only categories strictly between 1000 and 2000 and
            // non-zero rows count toward the sum.
            Log.TraceEntry(fromDate, toDate, allPositions, setupCargo, maxLimit, visningsModus, categories, transaction);
            AkkumulerteresultatCargo retObj;
            var cmp = DataHelper.GetTransactionObject(transaction);
            DateTimeInterval dates = new DateTimeInterval(fromDate, toDate);
            try
            {
                var dailyResultList = ListDailyResultsForTimeIntervalAndCategories(allPositions, dates, categories, cmp);
                // The sum and the unit are worked out by AbsenceCheckHelper from the rows across
                // all positions.
                var totalResultat = AbsenceCheckHelper.GetAccumulatedResultsAcrossPositionsForEmployee(dailyResultList, visningsModus);
                // The display mode is stored as an int in the row so that the sum and the limit
                // are read in the same unit.
                retObj = new AkkumulerteresultatCargo(setupCargo.AkkumulertType, setupCargo.KategoriNavn, totalResultat, maxLimit, setupCargo.SumType, (int)visningsModus, setupCargo.KategoriNr);
                Log.TraceExit(retObj);
            }
            catch (Exception ex)
            {
                Log.TraceCatch("Error occurred while retrieving max result for period.", ex);
                if (transaction == null)
                    cmp.Abort();
                throw;
            }
            finally
            {
                if (transaction == null)
                    cmp.FinalizeTransaction();
            }
            return retObj;
        }

        public KeyValueCargo<double, VisningsModusEnum> GetSickChildResult(EmployeeCargo employee, EmployeePositionCargo employeePositionCargo)
        {
            // Public entry without a transaction.
            return GetSickChildResult(employee, employeePositionCargo, null);
        }

        internal KeyValueCargo<double, VisningsModusEnum> GetSickChildResult(EmployeeCargo employee, EmployeePositionCargo employeePosition, ITransactionHelper transaction)
        {
            // Returns the sick-child limit and its display mode as a pair. The sentinel values
            // int.MinValue and double.MinValue are turned into 0, so the caller always gets a
            // number it can use as a cap.
            Log.TraceEntry(employee, employeePosition, transaction);
            var tx = DataHelper.GetTransactionObject(transaction);
            try
            {
                var maxResultLimit = 0d;
                var viewMode = VisningsModusEnum.Days;
                var employeeService = new EmployeeService();

                // The limit and its unit depend on the employee's counting mode. Days is the
                // default, and Unspecified is resolved through the company.
                switch (employee.SickChildCountedInHours)
                {
                    case SickChildCountedInHoursEnum.Unspecified:
                        {
                            // Uses the given position, or else the employee's current position in
                            // any chain. When neither exists, the limit stays 0 in days.
                            var pos = employeePosition ?? employeeService.GetEmployee(employee.EmployeeId, tx).CurrentPositionInAnyChain;

                            if (pos != null)
                            {
                                // Here cmp is the company record, not a transaction. SyktBarnType
                                // 0 means the company defers to the standard absence check; 1
                                // means the company's day limit; any other value means its hour
                                // limit.
                                var cmp = _firmaService.HentFirma(pos.CompanyId, tx);
                                if (cmp.SyktBarnType == 0)
                                {
                                    var afsingSjekkService = new FravaersSjekkService();

                                    // Henter avviks sjekk
                                    var check = afsingSjekkService.HentFravaersSjekk(FravaerKonstanter.CONST_STANDARD_EGENMELDING, tx);
                                    // When the standard absence check is missing, the limit stays
                                    // 0 in days.
                                    if (check != null)
                                    {
                                        if (check.SickChildCheckType == 1)
                                            maxResultLimit = check.SickChildMaxDays;
                                        else
                                        {
                                            maxResultLimit = check.SickChildMaxHours;
                                            viewMode = VisningsModusEnum.Hours;
                                        }
                                    }
                                }
                                else
                                {
                                    if (cmp.SyktBarnType == 1)
                                        maxResultLimit = cmp.SyktBarnMaksDager;
                                    else
                                    {
                                        maxResultLimit = cmp.SyktBarnMaksTimer;
                                        viewMode = VisningsModusEnum.Hours;
                                    }
                                }
                            }
                        }
                        break;

                    case SickChildCountedInHoursEnum.CountedInHours:
                        {
                            maxResultLimit = employee.SickChildMaxHours;
                            viewMode = VisningsModusEnum.Hours;
                        }
                        break;
                    case SickChildCountedInHoursEnum.CountedIndays:
                        {
                            maxResultLimit = employee.SickChildMaxDays;
                        }
                        break;
                    case SickChildCountedInHoursEnum.Calculated:
                        {
                            maxResultLimit = employee.SickChildTotal;
                            // Under Calculated, the unit is hours only when the employee has advanced
                            // work hours set.
                            if (employee.AdvancedWorkHours > 0)
                            {
                                viewMode = VisningsModusEnum.Hours;
                            }
                        }
                        break;
                }

                // Example: an employee with SickChildMaxHours stored as int.MinValue gets 0 in
                // hours instead of a huge negative cap.
                if (Math.Abs(maxResultLimit - int.MinValue) < 0.00001 || Math.Abs(maxResultLimit - double.MinValue) < 0.00001)
                    maxResultLimit = 0;
                return new KeyValueCargo<double, VisningsModusEnum>(maxResultLimit, viewMode);
            }
            catch (Exception ex)
            {
                Log.TraceCatch("Error occurred while retrieving data.", ex);
                if (transaction == null)
                    tx.Abort();
                throw;
            }
            finally
            {
                if (transaction == null)
                    tx.FinalizeTransaction();
            }
        }



        private AkkumulerteresultatCargo HentFravaerAnnetAkkumulert(List<long> positionsList, ResultatOppsettCargo oppsettcargo, PeriodeCargo pcargo, ITransactionHelper transaction)
        {
            // Single period sum for the general type-1 rows, with the same handling of missing
            // data and other failures as the other sum helpers.
            Log.TraceEntry(positionsList, oppsettcargo, pcargo, transaction);
            AkkumulerteresultatCargo retObj;
            var cmp = DataHelper.GetTransactionObject(transaction);
            try
            {
                retObj = _resultatSqlDb.HentSumResultatPeriode(pcargo.FraDato, pcargo.TilDato, positionsList, oppsettcargo, cmp);
            }
            catch (DataNotFoundException)
            {
                if (transaction == null)
                    cmp.Abort();
                throw;
            }
            catch (Exception ex)
            {
                var exc = new CouldNotFetchDataException("Feil oppsto under henting av Akkumulert Resultat (Fravaer Annet)", ex);
                Log.TraceCatch(exc);
                if (transaction == null)
                    cmp.Abort();
                throw exc;
            }
            finally
            {
                if (transaction == null)
                    cmp.FinalizeTransaction();
            }
            Log.TraceExit(retObj);
            return retObj;
        }

        private ResultatPeriodeListe AddStatusToPeriodeListe(long ansattNr, ResultatPeriodeListe liste, PeriodeCargo periodecargo, ITransactionHelper transaction)
        {
            // Builds a new period list with exactly one entry per stored day record, keyed 1 to n
            // in the order of those records. A day already in liste is reused and updated in
            // place; any other day gets a new entry with only status fields. Days in liste without
            // a stored record do not make it into the result.
            Log.TraceEntry(ansattNr, liste, periodecargo, transaction);

            DagligResultatAkkumulertCargo dragcargo = null;
            ResultatPeriodeListe retObj = new ResultatPeriodeListe();
            var cmp = DataHelper.GetTransactionObject(transaction);
            try
            {
                var datocargoListe = _registreringService.ListAnsattDato(ansattNr, periodecargo.FraDato, periodecargo.TilDato, cmp);

                for (var i = 1; i <= datocargoListe.Count; i++)
                {
                    var ansattdatocargo = datocargoListe[i];
                    var found = false;

                    // Linear search through the 1-based list that stops at the first entry with
                    // the same date; after the loop, dragcargo holds the match when found is true.
                    for (var j = 1; j <= liste.Count && !found; j++)
                    {
                        dragcargo = liste[j];
                        if (dragcargo.Dato == ansattdatocargo.Dato)
                            found = true;
                    }

                    if (found)
                    {
                        // Only BerKode 1 counts as calculated.
                        dragcargo.Calculated = ansattdatocargo.BerKode == 1;
                        dragcargo.Godkjent = ansattdatocargo.Godkjent;
                        dragcargo.Fordelt = ansattdatocargo.FordeltFerdig;
                        // Status fields set here are marked unchanged so the enrichment does not
                        // count as an edit.
                        dragcargo.IsChanged = false;
                        retObj.Add(i, dragcargo);
                    }
                    else
                    {
                        dragcargo = new DagligResultatAkkumulertCargo
                        {
                            Dato = ansattdatocargo.Dato,
                            Godkjent = ansattdatocargo.Godkjent,
                            Fordelt = ansattdatocargo.FordeltFerdig,
                            IsChanged = false,
                            Calculated = ansattdatocargo.BerKode == 1
                        };
                        retObj.Add(i, dragcargo);
                    }
                }
            }
            catch (Exception ex)
            {
                var exc = new CouldNotFetchDataException("Feil oppsto under henting av Periode Resultat (Status) til ansatt ID=" + ansattNr.ToString(CultureInfo.InvariantCulture), ex);
                Log.TraceCatch(exc);
                if (transaction == null)
                    cmp.Abort();
                throw exc;
            }
            finally
            {
                if (transaction == null)
                    cmp.FinalizeTransaction();
            }
            Log.TraceExit(retObj);
            return retObj;
        }

        private ResultatPeriodeListe AddInnUtStemplingerToPeriodeListe(long ansattNr, ResultatPeriodeListe liste, PeriodeCargo periodecargo, ITransactionHelper transaction)
        {
            // Sets the first matching in-stamp and out-stamp on each entry of liste in place and
            // returns the same list object. Days without a stamp keep their current values and
            // flags.
            Log.TraceEntry(ansattNr, liste, periodecargo, transaction);
            var cmp = DataHelper.GetTransactionObject(transaction);
            try
            {
                var innIndexListe = _resultatSqlDb.HentDagligInnStemplingPeriode(ansattNr, periodecargo.FraDato, periodecargo.TilDato, cmp);
                var utIndexListe = _resultatSqlDb.HentDagligUtStemplingPeriode(ansattNr, periodecargo.FraDato, periodecargo.TilDato, cmp);

                for (var i = 1; i <= liste.Count; i++)
                {
                    var periodeCargo = liste[i];
                    var j = 1;

                    // Scans the 1-based stamp list; on a match, j is set past Count to stop the
                    // scan, so a second stamp for the same date is ignored.
                    while (j <= innIndexListe.Count)
                    {
                        var dagCargo = innIndexListe[j++];
                        if (periodeCargo.Dato == dagCargo.Dato)
                        {
                            periodeCargo.Inn = dagCargo.Inn;
                            periodeCargo.HasInRegistration = true;
                            periodeCargo.IsChanged = false;
                            j = innIndexListe.Count + 1;
                        }
                    }
                    j = 1;
                    // Same scan for the out-stamps, started again from 1 for each day.
                    while (j <= utIndexListe.Count)
                    {
                        var dagCargo = utIndexListe[j++];
                        if (periodeCargo.Dato == dagCargo.Dato)
                        {
                            periodeCargo.Ut = dagCargo.Ut;
                            periodeCargo.HasOutRegistration = true;
                            periodeCargo.IsChanged = false;
                            j = utIndexListe.Count + 1;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                var exc = new CouldNotFetchDataException("Feil oppsto under henting av Periode Resultat (Inn/Ut) til ansatt ID=" + ansattNr.ToString(CultureInfo.InvariantCulture), ex);
                Log.TraceCatch(exc);
                if (transaction == null)
                    cmp.Abort();
                throw exc;
            }
            finally
            {
                if (transaction == null)
                    cmp.FinalizeTransaction();
            }
            return liste;
        }

        private ResultatPeriodeListe AddStemplingerKorrigertToPeriodeListe(long ansattNr, ResultatPeriodeListe liste, PeriodeCargo periodecargo, ITransactionHelper transaction)
        {
            // Sets the corrected flag on each entry of liste from the first matching day in the
            // corrected-status list, updating entries in place and returning the same list.
            Log.TraceEntry(ansattNr, liste, periodecargo, transaction);
            var cmp = DataHelper.GetTransactionObject(transaction);
            try
            {
                var korrigertIndexListe = _resultatSqlDb.HentDagligKorrigertStatusPeriode(ansattNr, periodecargo.FraDato, periodecargo.TilDato, cmp);

                for (var i = 1; i <= liste.Count; i++)
                {
                    var periodeCargo = liste[i];
                    var j = 1;
                    // On a match, j jumps past Count so the scan stops at the first row for that
                    // date.
                    while (j <= korrigertIndexListe.Count)
                    {
                        var dagCargo = korrigertIndexListe[j++];
                        if (periodeCargo.Dato == dagCargo.Dato)
                        {
                            periodeCargo.Korrigert = dagCargo.Korrigert;
                            periodeCargo.IsChanged = false;
                            j = korrigertIndexListe.Count + 1;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                var exc = new CouldNotFetchDataException("Feil oppsto under henting av Periode Resultat (Korrigert) til ansatt ID=" + ansattNr.ToString(CultureInfo.InvariantCulture), ex);
                Log.TraceCatch(exc);
                if (transaction == null)
                    cmp.Abort();
                throw exc;
            }
            finally
            {
                if (transaction == null)
                    cmp.FinalizeTransaction();
            }
            Log.TraceExit(liste);
            return liste;

        }

        private void SetDayBeforeToCalculated(long newPositionId, DateTime transitionDate, ITransactionHelper t)
        {
            // Marks the day before transitionDate on the given position as needing calculation
            // through RegistreringService, within the caller's transaction.
            _registreringService.ForceDayToBeCalculated(newPositionId, transitionDate.AddDays(-1), t);
        }

        public Dictionary<long, GeneriskIdOgVerdiListe<DateTime, double>> ListCalculatioSchemasForPosition(List<long> positionsList,
            DateTimeInterval dates)
        {
            // Public entry without a transaction.
            return ListCalculationSchemesForPosition(positionsList, dates, null);
        }

        internal Dictionary<long, GeneriskIdOgVerdiListe<DateTime, double>> ListCalculationSchemesForPosition(
            List<long> positionsList, DateTimeInterval dates, ITransactionHelper transaction)
        {
            // Per position, returns a date-to-value list from a freshly created ResultatSqlDB; the
            // empty dictionary created first is replaced by the query result.
            Log.TraceEntry(positionsList,dates, transaction);
            var retObj = new Dictionary<long, GeneriskIdOgVerdiListe<DateTime, double>>();
            var ct = DataHelper.GetTransactionObject(transaction);

            try
            {
                retObj = new ResultatSqlDB().ListCalculationSchemesForPosition(positionsList, dates, ct);
            }
            catch
            {
                if (transaction == null)
                    ct.Abort();
                throw;
            }
            finally
            {
                if (transaction == null)
                    ct.FinalizeTransaction();
            }
            Log.TraceExit(retObj);
            return retObj;
        }

        public List<ResultCalculationExtraCargo> ListCalculationExtras(long positionId, DateTimeInterval dates)
        {
            // Public entry without a transaction.
            return ListCalculationExtras(positionId, dates, null);
        }
        internal List<ResultCalculationExtraCargo> ListCalculationExtras(long positionId, DateTimeInterval dates, ITransactionHelper transaction)
        {
            // Plain pass-through that catches every exception without logging it, aborts an owned
            // transaction object and rethrows.
            Log.TraceEntry(positionId, dates, transaction);
            List<ResultCalculationExtraCargo> retObj;
            var ct = DataHelper.GetTransactionObject(transaction);

            try
            {
                retObj = _resultatSqlDb.ListCalculationExtras(positionId, dates, ct);
            }
            catch
            {
                if (transaction == null)
                    ct.Abort();
                throw;
            }
            finally
            {
                if (transaction == null)
                    ct.FinalizeTransaction();
            }
            Log.TraceExit(retObj);
            return retObj;
        }

        internal List<VacationHoursBalanceCargo> GetLatestVacationResultHours(List<long> positionsList, int vacationCategory, ITransactionHelper transaction)
        {
            // Reads the latest vacation hours for each position in the given category; the list
            // starts as null and is replaced by the query result.
            Log.TraceEntry(positionsList, vacationCategory, transaction);
            List<VacationHoursBalanceCargo> retObj = null;
            var ct = DataHelper.GetTransactionObject(transaction);

            try
            {
                retObj = _resultatSqlDb.GetLatestVacationResultHours(positionsList, vacationCategory, ct);
            }
            catch (Exception ex)
            {
                Log.TraceCatch(ex);
                if (transaction == null)
                    ct.Abort();
                throw;
            }
            finally
            {
                if (transaction == null)
                    ct.FinalizeTransaction();
            }

            Log.TraceExit(retObj);
            return retObj;
        }

        public List<VacationHoursBalanceCargo> GetLatestVacationResultHours(List<long> positionsList, int vacationCategory)
        {
            // Public entry without a transaction.
            return GetLatestVacationResultHours(positionsList, vacationCategory, null);
        }

        private List<int> GetSickChildCategories(int sickChild, int sickCaretaker)
        {
            // Only positive category ids are kept, so a setting that is not configured
            // (int.MinValue) drops out. If both are missing, the list is empty and the sum covers
            // no categories.
            var sickChildCategories = new List<int>();
            if (sickChild > 0)
            {
                sickChildCategories.Add(sickChild);
            }
            if (sickCaretaker > 0)
            {
                sickChildCategories.Add(sickCaretaker);
            }
            return sickChildCategories;
        }

        private static List<long> PositionsToGetResultsBy(
            EmployeeCargo employee,
            EmployeePositionCargo selectedPosition)
        {
            // Without a CorrelationId the selected position is the only one used.
            if (string.IsNullOrEmpty(selectedPosition.CorrelationId))
            {
                return new List<long> { selectedPosition.PositionId };
            }
            // Otherwise it returns every position of the employee with the same CorrelationId that
            // started on or before the selected one, which includes the selected position itself.
            // Example: A, B and C share an id, B is selected and C started later, so the result is
            // A and B.
            return employee.AllPositions
                .Where(x => x.CorrelationId == selectedPosition.CorrelationId &&
                    x.StartDate <= selectedPosition.StartDate)
                .Select(y => y.PositionId).ToList();
        }

        public static string GetResourceStringForApprovalState(ApprovalStatusEnum approvalStatus)
        {
            // Maps each approval status to its localized resource text; a status not listed
            // returns the empty string.
            var retMelding = "";
            switch (approvalStatus)
            {
                case ApprovalStatusEnum.NotApproved:
                    retMelding = WinTid.WinTid_Godkjenning_IkkeGodkjent;
                    break;
                case ApprovalStatusEnum.Employee:
                    retMelding = WinTid.WinTid_Godkjenning_Ansatt;
                    break;
                case ApprovalStatusEnum.EmployeeAndManager:
                    retMelding = WinTid.WinTid_Godkjenning_AnsattLeder;
                    break;
                case ApprovalStatusEnum.Manager:
                    retMelding = WinTid.WinTid_Godkjenning_Leder;
                    break;
                case ApprovalStatusEnum.EmployeeAndManagerTransferred:
                    retMelding = WinTid.WinTid_Godkjenning_AnsattLederOverfort;
                    break;
                case ApprovalStatusEnum.EmployeeAndTransferred:
                    retMelding = WinTid.WinTid_Godkjenning_AnsattOverfort;
                    break;
                case ApprovalStatusEnum.ManagerAndTransferred:
                    retMelding = WinTid.WinTid_Godkjenning_LederOverfort;
                    break;
                case ApprovalStatusEnum.Transferred:
                    retMelding = WinTid.WinTid_Godkjenning_Overfort;
                    break;
            }
            return retMelding;
        }

    }
}
