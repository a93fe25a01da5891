using System;
using System.Collections.Generic;
using System.Diagnostics;
using log4net;
using Calmeria.Cargo.Ansatt;
using Calmeria.Cargo.Felles;
using Calmeria.Cargo.Shared;
using Calmeria.DataAccess;
using Calmeria.Service.Ansatt;
using Calmeria.Service.Fravaer;
using SupportLibrary.Data;
using SupportLibrary.Logging;

namespace Calmeria.Service.Beregning
{
    /// <summary>
    /// Entry point for calculation queries and recalculation. Each method with an
    /// ITransactionHelper parameter joins that transaction when one is given. When it is null, the
    /// method opens its own, aborts it on failure and always finalizes it.
    /// </summary>
    public class BeregningService : AbstractService, IBeregningService
    {
        private static readonly ITraceLog Log = LogHelper.GetTraceLogger(typeof(BeregningService));
        private static readonly ITraceLog PerfLog = LogHelper.GetTraceLogger("CalculationPerformance");
        readonly AbsenceCalculationService _absenceCalculationService = new AbsenceCalculationService();
        private readonly BeregningSqlDB _beregningSqlDb = new BeregningSqlDB();

        #region Construction and destruction

        public BeregningService()
        {
            Log.TraceEntry();
            Log.TraceExit();
        }

        #endregion

        #region Public interface

        /// <summary>
        /// Finds the first day containing data in any position.
        /// (If no days are found at all in any position DateTimeHelper.MaxValue is returned)
        /// </summary>
        /// <returns>
        /// First day in ANY position.
        /// If no days are found DateTimeHelper.MaxValue is returned.
        /// </returns>
        public DateTime FindFirstDayWithResults()
        {
            return FindFirstDayWithResults(null);
        }


        /// <summary>
        /// Finds first day in this position with uncalculated days. Days before EmploymentStartDate are not returned.
        /// Will not find any days AFTER current last calculated day.
        /// </summary>
        /// <param name="positionId">Position to search in</param>
        /// <returns>
        /// First uncalculated day in the specified position.
        /// If no uncalculated days are found DateTimeHelper.MaxValue is returned.
        /// </returns>
        public DateTime FindFirstDayNotCalculated(long positionId)
        {
            return FindFirstDayNotCalculated(positionId, null);
        }


        /// <summary>
        /// Finds first day in this position with uncalculated days. Days before EmploymentStartDate are not returned.
        /// Will not find any days AFTER current last calculated day.
        /// </summary>
        /// <param name="positionId">Position to search in</param>
        /// <param name="transaction">Transaction</param>
        /// <returns>
        /// First uncalculated day in the specified position.
        /// If no uncalculated days are found DateTimeHelper.MaxValue is returned.
        /// </returns>
        internal DateTime FindFirstDayNotCalculated(long positionId, ITransactionHelper transaction)
        {
            return FindFirstDayNotCalculated(new List<long> { positionId }, transaction);
        }

        /// <summary>
        /// Finds the first day not calculated in any position.
        /// (If no uncalculated days are found in any position DateTimeHelper.MaxValue is returned)
        /// </summary>
        /// <param name="positionsList">Optional list of positions to limit the calculated days to.</param>
        /// <returns>
        /// First uncalculated day in ANY position.
        /// If no uncalculated days are found DateTimeHelper.MaxValue is returned.
        /// </returns>
        public DateTime FindFirstDayNotCalculated(List<long> positionsList = null)
        {
            return FindFirstDayNotCalculated(positionsList, null);
        }

        /// <summary>
        /// Finds the first day not calculated in any position.
        /// (If no uncalculated days are found in any position DateTimeHelper.MaxValue is returned)
        /// </summary>
        /// <param name="positionsList">Optional list of positions to limit the calculated days to.</param>
        /// <param name="transaction">Transaction</param>
        /// <returns>
        /// First uncalculated day in ANY position.
        /// If no uncalculated days are found DateTimeHelper.MaxValue is returned.
        /// </returns>
        internal DateTime FindFirstDayNotCalculated(List<long> positionsList, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { positionsList, transaction });
            // When transaction is null this yields a new transaction owned by this method; only
            // owned transactions are aborted or finalized here.
            ITransactionHelper transactionObject = DataHelper.GetTransactionObject(transaction);
            DateTime returnValue;
            try
            {
                returnValue = _beregningSqlDb.FindFirstDayNotCalculated(transactionObject, positionsList);
            }
            catch (Exception e)
            {
                Log.TraceCatch(e);
                // The caller's transaction is never aborted here, so the caller keeps control of
                // commit and rollback; only a locally created one is rolled back.
                if (transaction == null)
                    transactionObject.Abort();
                Log.TraceCatch(e);
                throw;
            }
            finally
            {
                // Runs on both success and failure; finalizing after Abort is expected for locally
                // owned transactions.
                if (transaction == null)
                    transactionObject.FinalizeTransaction();
            }
            Log.TraceExit(returnValue);
            return returnValue;
        }

        /// <summary>
        /// Finds the first day containing data in any position.
        /// (If no days are found at all in any position DateTimeHelper.MaxValue is returned)
        /// </summary>
        /// <param name="transaction">Transaction</param>
        /// <returns>
        /// First day in ANY position.
        /// If no days are found DateTimeHelper.MaxValue is returned.
        /// </returns>
        internal DateTime FindFirstDayWithResults(ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { transaction });
            ITransactionHelper transactionObject = DataHelper.GetTransactionObject(transaction);
            DateTime returnValue;
            try
            {
                returnValue = _beregningSqlDb.FindFirstDayWithResults(transactionObject);
            }
            catch (Exception e)
            {
                Log.TraceCatch(e);
                if (transaction == null)
                    transactionObject.Abort();
                Log.TraceCatch(e);
                throw;
            }
            finally
            {
                if (transaction == null)
                    transactionObject.FinalizeTransaction();
            }
            Log.TraceExit(returnValue);
            return returnValue;
        }

        /// <summary>
        /// Finds the earliest day that is yet to be calculated for this position
        /// </summary>
        /// <param name="positionId">Position id</param>
        /// <returns>Uncalculated day</returns>
        public DateTime FindEarliestUncalculatedDayLimitedByTimeData(long positionId)
        {
            return FindEarliestUncalculatedDayLimitedByTimeData(
                new List<long> { positionId }, null);
        }


        /// <summary>
        /// Finds the earliest day that is yet to be calculated for this position
        /// </summary>
        /// <param name="positionId">Position id</param>
        /// <param name="transaction">Transaction</param>
        /// <returns>Uncalculated day</returns>
        internal DateTime FindEarliestUncalculatedDayLimitedByTimeData(long positionId, ITransactionHelper transaction)
        {
            return FindEarliestUncalculatedDayLimitedByTimeData(
                new List<long> { positionId }, transaction);
        }

        /// <summary>
        /// Finds the earliest day that is yet to be calculated for any of these positions
        /// </summary>
        /// <param name="positions">List of position ids</param>
        /// <returns>Uncalculated day</returns>
        public DateTime FindEarliestUncalculatedDayLimitedByTimeData(IEnumerable<long> positions)
        {
            return FindEarliestUncalculatedDayLimitedByTimeData(positions, null);
        }

        /// <summary>
        /// Finds the earliest day that is yet to be calculated for any position
        /// </summary>
        /// <returns>Uncalculated day</returns>
        public DateTime FindEarliestUncalculatedDayLimitedByTimeData()
        {
            return FindEarliestUncalculatedDayLimitedByTimeData((ITransactionHelper)null);
        }

        /// <summary>
        /// Finds the earliest day that is yet to be calculated for any position
        /// </summary>
        /// <param name="transaction">Transaction</param>
        /// <returns>Uncalculated day</returns>
        internal DateTime FindEarliestUncalculatedDayLimitedByTimeData(ITransactionHelper transaction)
        {
            // An empty list, rather than null, stands for "all positions" in the data layer query.
            return FindEarliestUncalculatedDayLimitedByTimeData(new List<long>(), transaction);
        }

        /// <summary>
        /// Finds the earliest day that is yet to be calculated for any of the specified positions.
        /// </summary>
        /// <param name="positions">List of position ids</param>
        /// <param name="transaction">Transaction</param>
        /// <returns>Uncalculated day</returns>
        internal DateTime FindEarliestUncalculatedDayLimitedByTimeData(IEnumerable<long> positions, ITransactionHelper transaction)
        {
            // Only the transaction is traced; the positions list is not logged here.
            Log.TraceEntry(new object[] { new { transaction } });
            ITransactionHelper transactionObject = DataHelper.GetTransactionObject(transaction);
            DateTime returnValue;
            try
            {
                returnValue = _beregningSqlDb.FindEarliestUncalculatedDayLimitedByTimeData(
                    positions, transactionObject);
            }
            catch (Exception e)
            {
                Log.TraceCatch(e);
                if (transaction == null)
                    transactionObject.Abort();
                throw;
            }
            finally
            {
                if (transaction == null)
                    transactionObject.FinalizeTransaction();
            }
            Log.TraceExit(returnValue);
            return returnValue;
        }

        /// <summary>
        /// Finds the latest day calculated for this position
        /// </summary>
        /// <param name="positionId">Position id</param>
        /// <returns>Latest day calculated for this position</returns>
        public DateTime FindLatestCalculatedDay(long positionId)
        {
            return FindLatestCalculatedDay(new List<long> { positionId }, null);
        }

        /// <summary>
        /// Finds the latest day calculated for this position
        /// </summary>
        /// <param name="positionId">Position id</param>
        /// <param name="transaction">Transaction</param>
        /// <returns>Latest day calculated for this position</returns>
        internal DateTime FindLatestCalculatedDay(long positionId, ITransactionHelper transaction)
        {
            return FindLatestCalculatedDay(new List<long> { positionId }, transaction);
        }

        /// <summary>
        /// Finds the latest day calculated for any position
        /// </summary>
        /// <returns>Latest day calculated for any position</returns>
        public DateTime FindLatestCalculatedDay()
        {
            return FindLatestCalculatedDay((ITransactionHelper)null);
        }

        /// <summary>
        /// Finds the latest day calculated for any position
        /// </summary>
        /// <param name="transaction">Transaction</param>
        /// <returns>Latest day calculated for any position</returns>
        internal DateTime FindLatestCalculatedDay(ITransactionHelper transaction)
        {
            // An empty list means no position filter, so the latest calculated day across every
            // position is returned.
            return FindLatestCalculatedDay(new List<long>(), transaction);
        }


        /// <summary>
        /// Finds the latest day calculated for any of these positions
        /// </summary>
        /// <param name="positions">List of position ids</param>
        /// <returns>Latest day calculated for any of these positions</returns>
        public DateTime FindLatestCalculatedDay(IEnumerable<long> positions)
        {
            return FindLatestCalculatedDay(positions, null);
        }

        /// <summary>
        /// Finds the latest day calculated for any of these positions
        /// </summary>
        /// <param name="positions">List of position ids</param>
        /// <param name="transaction">Transaction</param>
        /// <returns>Latest day calculated for any of these positions</returns>
        internal DateTime FindLatestCalculatedDay(IEnumerable<long> positions, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { new { transaction } });
            ITransactionHelper transactionObject = DataHelper.GetTransactionObject(transaction);
            DateTime returnValue;
            try
            {
                returnValue = _beregningSqlDb.FindLatestCalculatedDay(positions, transactionObject);
            }
            catch (Exception e)
            {
                Log.TraceCatch(e);
                if (transaction == null)
                    transactionObject.Abort();
                throw;
            }
            finally
            {
                if (transaction == null)
                    transactionObject.FinalizeTransaction();
            }
            Log.TraceExit(returnValue);
            return returnValue;
        }

        /// <summary>
        /// Finds the latest day calculated for any of the positions in the specified position chain.
        /// </summary>
        /// <param name="positionChain">Position ids in the chain</param>
        /// <returns>Latest day calculated in the chain</returns>
        public DateTime FindLatestCalculatedDayInChain(IEnumerable<long> positionChain)
        {
            return FindLatestCalculatedDayInChain(positionChain, null);
        }

        /// <summary>
        /// Finds the latest day calculated for any of the positions in the specified position chain.
        /// </summary>
        /// <param name="positionChain">Position ids in the chain</param>
        /// <param name="transaction">Transaction</param>
        /// <returns>Latest day calculated in the chain</returns>
        internal DateTime FindLatestCalculatedDayInChain(IEnumerable<long> positionChain, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { new { positionChain = positionChain, transaction } });
            ITransactionHelper transactionObject = DataHelper.GetTransactionObject(transaction);
            DateTime returnValue;
            try
            {
                // Unlike FindLatestCalculatedDay, the chain overload passes the chain ids to a
                // separate chain query rather than the plain position filter.
                returnValue = _beregningSqlDb.FindLatestCalculatedDayInChain(positionChain, transactionObject);
            }
            catch (Exception e)
            {
                Log.TraceCatch(e);
                if (transaction == null)
                    transactionObject.Abort();
                throw;
            }
            finally
            {
                if (transaction == null)
                    transactionObject.FinalizeTransaction();
            }
            Log.TraceExit(returnValue);
            return returnValue;
        }




        
        /// <summary>
        /// Must run outside any open transaction. Absence calculation here runs in its own
        /// connection and would block on locks held by a surrounding calculation transaction.
        /// </summary>
        [GuidelineBreach(GuidelineBreachEnum.TransactionNotPassed, "When combining PB code (e.g. swedish absence calculation) with other calculation code, this method CAN NOT be a part of an existing transaction - if so the PB code will be blocked by the open transaction of the calculation code.")]
        public string CalculatePosition(long positionId, DateTime requestedFromDate)
        {
            Log.TraceEntry(new object[] { positionId, requestedFromDate });


            // The stopwatch is only started when performance debug logging is on; otherwise
            // ElapsedMilliseconds stays 0 and is never logged.
            Stopwatch timer = new Stopwatch();
            if (PerfLog.IsDebugEnabled) { PerfLog.Debug("BeregningService.CalculatePosition started"); timer.Start(); }

            // Holds the step name used in the failure message; stays empty if the employee lookup
            // fails before it is set.
            var returnValue = string.Empty;

            if (PerfLog.IsDebugEnabled) { PerfLog.Debug(string.Format(".NET calculation started at {0}ms.", timer.ElapsedMilliseconds)); }
            // Kjører beregningsloop
            CalculationManager cClac = new CalculationManager(positionId, requestedFromDate);
            // This call can trigger an PB recalculation, in order to run this in a single transaction the PB calculation
            // code in the below call must be changed to use the current transaction.
            cClac.CalculatePositionChain(positionId, requestedFromDate);

            // No extra info is returned from the .NET code
            var strExtraInfo = "";
            if (PerfLog.IsDebugEnabled) { PerfLog.Debug(string.Format(".NET calculation completed at {0}ms.", timer.ElapsedMilliseconds)); }

            // Absence calculation must follow the chain calculation because it reads the freshly
            // calculated results.
            EmployeeService tjAnsatt = new EmployeeService();

            try
            {
                // Absence calculation Swedish style
                EmployeeCargo emp = tjAnsatt.GetEmployeeByPositionId(positionId, false);
                // Set before CalculateAbsence so a failure there is reported as "Calculation
                // failed" in the wrapped message.
                returnValue = "Calculation";
                // Kaller kode som IKKE kjører i riktig transaksjon - så sant vi har en åpen transaksjon
                _absenceCalculationService.CalculateAbsence(emp, requestedFromDate);
                if (PerfLog.IsDebugEnabled) { PerfLog.Debug(string.Format("Absencecalculation completed at {0}ms.", timer.ElapsedMilliseconds)); }
            }
            catch (Exception e)
            {
                Log.TraceCatch(e);
                // Wraps any failure with position id and from date; ResourceName lets the client
                // show a localized message.
                var de = new Calmeria.Cargo.AbsenceCalculationFailedException(
                    string.Format("{0} failed. Position id: {1}, From date: {2}", returnValue, positionId, requestedFromDate), e);
                de.ResourceName = "WinTidFM_Redigering_AbsenceCalculationFailed";
                throw de;

            }
            if (PerfLog.IsDebugEnabled) { PerfLog.Debug(string.Format("BeregningService.CalculatePosition took {0}ms.", timer.ElapsedMilliseconds)); }
            Log.TraceExit(strExtraInfo);
            // Always empty: the .NET calculation provides no extra info to return.
            return strExtraInfo;
        }



        /// <summary>
        /// Sletter ut avregningsdata for den gitte ansatt innen den gitte perioden.
        /// </summary>
        /// <param name="ansattNr">Ansattnummer</param>
        /// <param name="fraDato">Start av aktuell periode</param>
        /// <param name="tilDato">Slutt av aktuell periode</param>
        /// <param name="transaction">Transaction</param>
        internal void SlettAnsattTidsDataStempParResultater(long ansattNr, DateTime fraDato, DateTime tilDato, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { ansattNr, fraDato, tilDato, transaction });
            ITransactionHelper transactionObject = DataHelper.GetTransactionObject(transaction);
            try
            {
                _beregningSqlDb.DeletePositionTimeDataStempParResultaterForPosition(
                    ansattNr, fraDato, tilDato, transactionObject);
            }
            catch (Exception e)
            {
                Log.TraceCatch(e);
                if (transaction == null)
                    transactionObject.Abort();
                Log.TraceCatch(e);
                throw;
            }
            finally
            {
                if (transaction == null)
                    transactionObject.FinalizeTransaction();
            }
            Log.TraceExit();
        }

        /// <summary>
        /// Deletes calculation results for all positions in the date range, not just one.
        /// </summary>
        internal void SlettAnsattTidsDataStempParResultater(DateTime fraDato, DateTime tilDato,
            ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { fraDato, tilDato, transaction });
            ITransactionHelper transactionObject = DataHelper.GetTransactionObject(transaction);
            try
            {
                _beregningSqlDb.DeletePositionTimeDataStempParResultaterForAllPositionsInDateRange(
                    fraDato, tilDato, transactionObject);
            }
            catch (Exception e)
            {
                Log.TraceCatch(e);
                if (transaction == null)
                    transactionObject.Abort();
                Log.TraceCatch(e);
                throw;
            }
            finally
            {
                if (transaction == null)
                    transactionObject.FinalizeTransaction();
            }
            Log.TraceExit();
        }

        /// <summary>
        /// Sletter ut ansattavvikdata for den gitte ansatt innen den gitte perioden.
        /// </summary>
        /// <param name="ansattNr">Ansattnummer</param>
        /// <param name="fraDato">Start av aktuell periode</param>
        /// <param name="tilDato">Slutt av aktuell periode</param>
        /// <param name="transaction">Transaction</param>
        internal void SlettAnsattTidsDataStempPar(long ansattNr, DateTime fraDato, DateTime tilDato, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { ansattNr, fraDato, tilDato, transaction });
            ITransactionHelper transactionObject = DataHelper.GetTransactionObject(transaction);
            try
            {
                // Deletes the registration pairs themselves for one position, unlike the
                // results-only delete above.
                _beregningSqlDb.DeletePositionTimeDataRegistrationPair(
                    ansattNr, fraDato, tilDato, transactionObject);
            }
            catch (Exception e)
            {
                Log.TraceCatch(e);
                if (transaction == null)
                    transactionObject.Abort();
                Log.TraceCatch(e);
                throw;
            }
            finally
            {
                if (transaction == null)
                    transactionObject.FinalizeTransaction();
            }
            Log.TraceExit();
        }

        /// <summary>
        /// Sletter ut ansattavvikdata for den gitte ansatt innen den gitte perioden.
        /// </summary>
        /// <param name="fraDato">Start av aktuell periode</param>
        /// <param name="tilDato">Slutt av aktuell periode</param>
        /// <param name="transaction">Transaction</param>
        internal void SlettAnsattTidsDataStempPar(DateTime fraDato, DateTime tilDato, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { fraDato, tilDato, transaction });
            ITransactionHelper transactionObject = DataHelper.GetTransactionObject(transaction);
            try
            {
                _beregningSqlDb.SlettAnsattTidsDataStempPar(fraDato, tilDato, transactionObject);
            }
            catch (Exception e)
            {
                Log.TraceCatch(e);
                if (transaction == null)
                    transactionObject.Abort();
                Log.TraceCatch(e);
                throw;
            }
            finally
            {
                if (transaction == null)
                    transactionObject.FinalizeTransaction();
            }
            Log.TraceExit();
        }


        /// <summary>
        /// Finds the earliest date possible to get global data for calculation of global data (E.g. saldoer)
        /// for the specified positions.
        /// </summary>
        /// <param name="positions">List of position ids</param>
        /// <returns>Earliest date for global data</returns>
        public DateTime FindEarliestDateToGetGlobalDataForCalculation(IEnumerable<long> positions)
        {
            return FindEarliestDateToGetGlobalDataForCalculation(positions, null);
        }

        /// <summary>
        /// Finds the earliest date possible to get global data for calculation of global data (E.g. saldoer)
        /// for the specified positions.
        /// </summary>
        /// <param name="positions">List of position ids</param>
        /// <param name="transaction">Transaction</param>
        /// <returns>Earliest date for global data</returns>
        internal DateTime FindEarliestDateToGetGlobalDataForCalculation(IEnumerable<long> positions, ITransactionHelper transaction)
        {
            // Positions are traced as a list reference inside an anonymous object, so the logged
            // form depends on the logger's formatting.
            Log.TraceEntry(new object[] { new
                {
                    positions = positions, 
                    transaction = transaction,
                }});
            ITransactionHelper transactionObject = DataHelper.GetTransactionObject(transaction);
            DateTime returnValue;
            try
            {
                returnValue = _beregningSqlDb.FindEarliestDateToGetGlobalDataForCalculation(positions, transactionObject);
            }
            catch (Exception e)
            {
                Log.TraceCatch(e);
                if (transaction == null)
                    transactionObject.Abort();
                throw;
            }
            finally
            {
                if (transaction == null)
                    transactionObject.FinalizeTransaction();
            }
            Log.TraceExit(returnValue);
            return returnValue;
        }

        /// <summary>
        /// Using the VCalcChainPosition view, finds the list of lists with position ids for all
        /// position chains, where position id lists are sorted in ascending order according to
        /// each positions StartDate value.
        /// </summary>
        public List<List<long>> ListAllPositionChains()
        {
            return ListAllPositionChains(null);
        }

        /// <summary>
        /// Using the VCalcChainPosition view, finds the list of lists with position ids for all
        /// position chains, where position id lists are sorted in ascending order according to
        /// each positions StartDate value.
        /// </summary>
        internal List<List<long>> ListAllPositionChains(ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { new
                {
                    transaction = transaction
                }});
            ITransactionHelper transactionObject = DataHelper.GetTransactionObject(transaction);
            List<List<long>> returnValue;
            try
            {
                returnValue = _beregningSqlDb.ListAllPositionChains(transactionObject);
            }
            catch (Exception e)
            {
                Log.TraceCatch(e);
                if (transaction == null)
                    transactionObject.Abort();
                throw;
            }
            finally
            {
                if (transaction == null)
                    transactionObject.FinalizeTransaction();
            }
            Log.TraceExit(returnValue);
            return returnValue;
        }
        #endregion
    }
}
