using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Calmeria.Cargo;
using Calmeria.Cargo.AML;
using Calmeria.Cargo.Ansatt;
using Calmeria.Cargo.Beregning;
using Calmeria.Cargo.Shared;
using Calmeria.Cargo.WintidScheduler;
using Calmeria.DataAccess;
using Calmeria.DataAccess.Employee;
using SupportLibrary.Data;
using SupportLibrary.Exceptions;
using SupportLibrary.Extensions;
using SupportLibrary.Logging;
using SupportLibrary.SupportLib;

namespace Calmeria.Service.Beregning
{
    /// <summary>
    /// Runs the daily-result calculation for one position chain or for many. For each position the
    /// calculation data is loaded, Calculator.CalculateDay runs day by day from the start date, and
    /// the results are saved, all in one transaction per position. The global calculation data is
    /// loaded once per manager and shared by every position it calculates.
    /// </summary>
    public partial class CalculationManager
    {
        private static readonly ITraceLog Log = LogHelper.GetTraceLogger(typeof(CalculationManager));

        private readonly List<long> _positionIds;
        private readonly DateTime _fromDate;
        private readonly DateTime _toDate;
        private readonly bool _doAdvancedProcessing;
        private readonly ITaskHandler _taskHandler;

        /// <summary>
        /// Raised for each position that fails in CalculateAllChains; the other chains go on.
        /// </summary>
        public event CalculationErrorEventHandler Error;

        public CalculationManager(long positionId, DateTime fromDate, ITaskHandler taskHandler = null)
            : this(new List<long> { positionId }, fromDate, null, true, taskHandler)
        {
        }

        /// <param name="positionIds">The positions to calculate; CalculateAllChains takes every chain holding one of them.</param>
        /// <param name="fromDate">The first day to calculate.</param>
        /// <param name="toDate">The last day to calculate; null is today.</param>
        /// <param name="doAdvancedProcessing">When true, the start of each chain is moved back to its earliest
        /// day not yet calculated (within the time data kept), so the days the requested one builds on are
        /// calculated first.</param>
        /// <param name="taskHandler">Runs the chains in parallel; null uses the default handler.</param>
        public CalculationManager(List<long> positionIds, DateTime fromDate, DateTime? toDate, bool doAdvancedProcessing = true, ITaskHandler taskHandler = null)
        {
            _positionIds = positionIds ?? new List<long>();
            _fromDate = fromDate.Date;
            _toDate = (toDate ?? DateTime.Today).Date;
            _doAdvancedProcessing = doAdvancedProcessing;
            _taskHandler = taskHandler ?? new DefaultTaskHandler();
        }

        /// <summary>
        /// Calculates the chain the position belongs to (the positions sharing its correlation id, or the
        /// position alone) from the date. With online set, the last day is the date itself, calculated
        /// as an online reply, and nothing is saved.
        /// </summary>
        /// <returns>The result of each position calculated, by position id.</returns>
        public Dictionary<long, CalculationResultCargo> CalculatePositionChain(long positionId, DateTime fromDate, bool online = false)
        {
            Log.TraceEntry(positionId, fromDate, online);
            var employee = DataHelper.TransactionWrapper(null, t => LoadEmployeesByPositions(new List<long> { positionId }, t).FirstOrDefault());
            if (employee == null)
            {
                throw new DataNotFoundException($"Employee with position id = {positionId} was not found.");
            }

            var results = CalculateChain(employee, GetChain(employee, positionId), fromDate.Date, online ? fromDate.Date : _toDate, online);
            Log.TraceExit(results);
            return results;
        }

        /// <summary>
        /// Calculates every chain that holds one of the manager's positions, from the manager's date,
        /// in parallel. A failing position raises Error and ends its chain; the other chains go on.
        /// </summary>
        /// <returns>The results of the positions calculated, and the ids of the positions that failed.</returns>
        public (ConcurrentBag<CalculationResultCargo>, ConcurrentBag<long>) CalculateAllChains()
        {
            Log.TraceEntry();
            var calculated = new ConcurrentBag<CalculationResultCargo>();
            var failed = new ConcurrentBag<long>();
            if (_positionIds.Count == 0)
            {
                return (calculated, failed);
            }

            var employees = DataHelper.TransactionWrapper(null, t =>
            {
                // The global data must reach back to the earliest day any of the chains starts on.
                var globalsFrom = _fromDate;
                if (_doAdvancedProcessing)
                {
                    var earliest = new BeregningSqlDB().FindEarliestDateToGetGlobalDataForCalculation(_positionIds, t);
                    if (earliest > PublicConstants.DATETIME_MINVALUE_FOR_WINTID() && earliest < globalsFrom)
                    {
                        globalsFrom = earliest;
                    }
                }
                GetGlobals(globalsFrom, _toDate, t);
                return LoadEmployeesByPositions(_positionIds, t);
            });

            var wanted = new HashSet<long>(_positionIds);
            var chainStarts = new HashSet<long>();
            var chains = new List<(EmployeeCargo Employee, List<EmployeePositionCargo> Chain)>();
            foreach (var employee in employees)
            {
                foreach (var position in employee.AllPositions.Where(x => wanted.Contains(x.PositionId)))
                {
                    var chain = GetChain(employee, position.PositionId);
                    if (chainStarts.Add(chain[0].PositionId))
                    {
                        chains.Add((employee, chain));
                    }
                }
            }

            _taskHandler.ParallelForeach(chains, chain =>
            {
                foreach (var result in CalculateChain(chain.Employee, chain.Chain, _fromDate, _toDate, false, (positionId, exception) =>
                {
                    failed.Add(positionId);
                    OnError(positionId, exception);
                }).Values)
                {
                    calculated.Add(result);
                }
            });

            Log.Info($"Calculated {calculated.Count} positions in {chains.Count} chains, {failed.Count} positions failed.");
            Log.TraceExit();
            return (calculated, failed);
        }

        /// <summary>
        /// The position's state at the given time (worked minutes, overtime and presence so far today),
        /// from a calculation of the current day that is not saved.
        /// </summary>
        public ResultsOnCurrentDateFromCalculation CalculateCurrentStatus(long positionId, DateTime currentTime)
        {
            Log.TraceEntry(positionId, currentTime);
            var result = DataHelper.TransactionWrapper(null, t =>
            {
                var employee = LoadEmployeesByPositions(new List<long> { positionId }, t).FirstOrDefault();
                var position = employee?.AllPositions.FirstOrDefault(x => x.PositionId == positionId);
                if (position == null)
                {
                    return null;
                }

                var globals = GetGlobals(currentTime.Date.AddDays(-1), currentTime.Date, t);
                var positionData = LoadPositionData(employee, position, currentTime.Date, currentTime.Date, false, null, t);
                return new global::Calculator.Calculator(globals, positionData, currentTime.Date).CalculateCurrentStatus(currentTime);
            });
            Log.TraceExit(result);
            return result;
        }

        /// <summary>
        /// The per-day loop: runs Calculator.CalculateDay for each day from fromDate to toDate in order on
        /// one calculator, and after each day puts the day's daily results, employee days and planned
        /// absence ends back into the position data, where the following days read them. The loop stops
        /// at a day aborted for want of a calculation scheme. Nothing is loaded or saved here.
        /// </summary>
        /// <param name="onlineOnLastDay">Calculate the last day as an online reply.</param>
        /// <returns>The results by day, with the last day's online reply and the time each day took.</returns>
        public static CalculationResultCargo CalculateDays(CalculationGlobals globals, PositionData positionData, DateTime fromDate, DateTime toDate, bool onlineOnLastDay = false)
        {
            var cargo = new CalculationResultCargo
            {
                PositionId = positionData.Position.PositionId,
                Started = DateTime.Now,
                StartOfCalculationDate = fromDate.Date,
                CalculationResultsMap = new Dictionary<DateTime, CalculationResults>()
            };
            var calculator = new global::Calculator.Calculator(globals, positionData, fromDate.Date);
            var wasOnline = positionData.IsOnline;
            var stopwatch = new Stopwatch();
            try
            {
                for (var date = fromDate.Date; date <= toDate.Date; date = date.AddDays(1))
                {
                    positionData.IsOnline = wasOnline || (onlineOnLastDay && date == toDate.Date);
                    stopwatch.Restart();
                    var results = calculator.CalculateDay(date);
                    stopwatch.Stop();
                    cargo.CalculationTimer.Add(new KeyValuePair<DateTime, long>(date, stopwatch.ElapsedMilliseconds));
                    cargo.CalculationTimerSumInMs += stopwatch.ElapsedMilliseconds;

                    if (results.AbortedDueToMissingScheme)
                    {
                        Log.Warn($"Calculation of position {cargo.PositionId} stopped on {date:yyyy-MM-dd}: no calculation scheme for the day.");
                        cargo.AbortedDueToMissingScheme = true;
                        cargo.MissingSchemeDate = date;
                        break;
                    }

                    cargo.CalculationResultsMap.Add(date, results);
                    cargo.CalculationDate = date;
                    cargo.OnlineResponse = results.OnlineResponse;
                    KeepDayInPositionData(positionData, date, results);
                }
            }
            finally
            {
                positionData.IsOnline = wasOnline;
            }
            cargo.Completed = DateTime.Now;
            return cargo;
        }

        /// <summary>
        /// The calculator reads yesterday's results and employee day from the position data, and a
        /// planned absence ended today must not apply tomorrow. The results are kept as a copy, as if
        /// read back: the next day changes the rows it reads as yesterday's.
        /// </summary>
        private static void KeepDayInPositionData(PositionData positionData, DateTime date, CalculationResults results)
        {
            positionData.DagligResultatListe[date] = results.DagligResultat.DeepCopy();
            foreach (var ansattDato in results.AnsattDatoListe)
            {
                positionData.AnsattDatoListe[ansattDato.Dato] = ansattDato;
            }
            foreach (var action in results.Actions.OfType<SetEndDateOnPlannedAbsenceAction>())
            {
                foreach (var plan in positionData.PlanlagtFravaer.Values.Where(x => x.UnikId == action.UnikId))
                {
                    plan.TilDato = action.NewEndDate;
                }
            }
        }

        /// <summary>
        /// The positions sharing the position's correlation id, by start date; without one, the position alone.
        /// </summary>
        private static List<EmployeePositionCargo> GetChain(EmployeeCargo employee, long positionId)
        {
            var position = employee.AllPositions.Single(x => x.PositionId == positionId);
            if (string.IsNullOrEmpty(position.CorrelationId))
            {
                return new List<EmployeePositionCargo> { position };
            }
            return employee.AllPositions.Where(x => x.CorrelationId == position.CorrelationId).OrderBy(x => x.StartDate).ToList();
        }

        /// <summary>
        /// Calculates the chain's positions in order, each within its own dates and in its own
        /// transaction. A position's first day builds on the previous position's results of the day before.
        /// </summary>
        /// <param name="onError">When given, a failing position is reported here and ends the chain; otherwise the exception is thrown.</param>
        private Dictionary<long, CalculationResultCargo> CalculateChain(EmployeeCargo employee, List<EmployeePositionCargo> chain, DateTime fromDate, DateTime toDate, bool online,
            Action<long, Exception> onError = null)
        {
            var results = new Dictionary<long, CalculationResultCargo>();
            var startDate = fromDate;
            if (_doAdvancedProcessing)
            {
                var earliestNotCalculated = DataHelper.TransactionWrapper(null, t =>
                    new BeregningSqlDB().FindEarliestUncalculatedDayLimitedByTimeData(chain.Select(x => x.PositionId), t));
                if (earliestNotCalculated > PublicConstants.DATETIME_MINVALUE_FOR_WINTID() && earliestNotCalculated < startDate)
                {
                    Log.Debug($"Chain of position {chain[0].PositionId}: days not calculated from {earliestNotCalculated:yyyy-MM-dd}, calculating from there instead of {fromDate:yyyy-MM-dd}.");
                    startDate = earliestNotCalculated.Date;
                }
            }

            CalculationResultCargo previous = null;
            EmployeePositionCargo previousPosition = null;
            foreach (var position in chain)
            {
                var from = startDate > position.StartDate ? startDate : position.StartDate;
                var to = toDate < position.SanitizedEndDate ? toDate : position.SanitizedEndDate.Date;
                if (from <= to)
                {
                    List<DagligResultatTabellCargo> dayBefore = null;
                    if (previous != null && previous.CalculationResultsMap.TryGetValue(from.AddDays(-1), out var resultsDayBefore))
                    {
                        dayBefore = resultsDayBefore.DagligResultat;
                    }

                    try
                    {
                        previous = CalculatePosition(employee, position, from, to, online && to == toDate, !online, from == position.StartDate ? previousPosition : null, dayBefore);
                        results.Add(position.PositionId, previous);
                    }
                    catch (Exception e) when (onError != null)
                    {
                        Log.Error($"Calculation of position {position.PositionId} from {from:yyyy-MM-dd} failed; the rest of its chain is not calculated.", e);
                        onError(position.PositionId, e);
                        break;
                    }
                }
                previousPosition = position;
            }
            return results;
        }

        /// <summary>
        /// Loads, calculates and (when save is set) saves one position in one transaction.
        /// </summary>
        private CalculationResultCargo CalculatePosition(EmployeeCargo employee, EmployeePositionCargo position, DateTime from, DateTime to, bool onlineOnLastDay, bool save,
            EmployeePositionCargo previousPositionInChain, List<DagligResultatTabellCargo> previousResultsDayBefore)
        {
            Log.TraceEntry(position.PositionId, from, to, onlineOnLastDay, save);
            var t = DataHelper.GetTransactionObject(null);
            try
            {
                var globals = GetGlobals(from, to, t);
                var stopwatch = Stopwatch.StartNew();
                var positionData = LoadPositionData(employee, position, from, to, false, previousPositionInChain, t);
                if (previousResultsDayBefore != null)
                {
                    positionData.DagligResultatListe[from.AddDays(-1)] = previousResultsDayBefore;
                }
                var retrievedInMs = stopwatch.ElapsedMilliseconds;

                var cargo = CalculateDays(globals, positionData, from, to, onlineOnLastDay);
                cargo.PositionDataRetrievedInMs = retrievedInMs;

                if (save && cargo.CalculationResultsMap.Count > 0)
                {
                    stopwatch.Restart();
                    SaveResults(positionData, cargo, globals, t);
                    cargo.CalculationDataPersistedInMs = stopwatch.ElapsedMilliseconds;
                }

                Log.TraceExit(cargo);
                return cargo;
            }
            catch (Exception e)
            {
                Log.TraceCatch(e);
                t.Abort();
                throw;
            }
            finally
            {
                t.FinalizeTransaction();
            }
        }

        private static List<EmployeeCargo> LoadEmployeesByPositions(List<long> positionIds, ITransactionHelper transaction)
        {
            return new EmployeeSqlDb().GetEmployeeCargosFromListOfPositionIdsOrEmployeeIds(positionIds, null, false, false, transaction).Values.ToList();
        }

        private void OnError(long positionId, Exception exception)
        {
            Error?.Invoke(this, new CalculationErrorEventArgs(-1, exception.ToString(), positionId));
        }
    }
}
