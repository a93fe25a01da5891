/*
 * Works out the date from which a position, or a chain of positions sharing a correlation ID, has
 * to be calculated again, and writes calculation results back to storage. The start date begins
 * with the earliest requested date and the first uncalculated and latest calculated days from
 * BeregningService. It is then raised to the earliest date time data is kept for, taken from the
 * time_data_oldest setting and the retention-day parameter of a scheduler program. It is also
 * raised to the position's first calendar start or first deviation. The remaining methods clear
 * and write back per-day results, stamp pairs, job rows, MPS entries and planned-absence actions.
 * Every method that takes an optional transaction aborts and finalizes it only when the caller
 * passed null.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Calmeria.Cargo;
using Calmeria.Cargo.Ansatt;
using Calmeria.Cargo.Beregning;
using Calmeria.Cargo.Felles;
using Calmeria.Cargo.Fravaer;
using Calmeria.Cargo.Jobb;
using Calmeria.Cargo.Mps;
using Calmeria.Cargo.Registrering;
using Calmeria.DataAccess;
using Calmeria.Service.Ansatt;
using Calmeria.Service.Fravaer;
using Calmeria.Service.Grunndata;
using Calmeria.Service.Jobb;
using Calmeria.Service.Mps;
using Calmeria.Service.WintidScheduler;
using SupportLibrary.Data;
using SupportLibrary.Exceptions;
using SupportLibrary.Extensions;
using SupportLibrary.Helpers;
using SupportLibrary.Logging;
using SupportLibrary.SupportLib;

namespace Calmeria.Service.Beregning
{
    /// <summary>
    /// Each instance creates its own collaborating services in field initializers; apart from these
    /// fields the class keeps no state between calls.
    /// </summary>
    public class CalculationService : AbstractService
    {
        /// <summary>
        /// One static trace logger is shared by all instances for entry, exit and catch tracing.
        /// </summary>
        private static readonly ITraceLog Log = LogHelper.GetTraceLogger(typeof(CalculationService));

        private readonly Calmeria.Service.Grunndata.GrunndataService _grunndataService = new GrunndataService();
        private readonly RegistreringService _registreringService = new RegistreringService();
        private readonly FravaersPlanService _fravaersPlanService = new FravaersPlanService();
        private readonly EmployeeService _employeeService = new EmployeeService();
        private readonly ResultatKorreksjonsService _resultatKorreksjonsService = new ResultatKorreksjonsService();
        private readonly JobbService _jobbService = new JobbService();
        private readonly MpsService _mpsService = new MpsService();
        private readonly TilleggService _tilleggService = new TilleggService();
        private readonly BeregningService _beregningService = new BeregningService();

        /// <summary>
        /// Overload without a transaction: passing null makes the internal overload open, finalize
        /// and, on failure, abort a transaction of its own.
        /// </summary>
        public DateTime GetStartDateForCalculationOfChain(long positionId, DateTime requestedCalculationDate)
        {
            return GetStartDateForCalculationOfChain(positionId, requestedCalculationDate, null);
        }

        /// <summary>
        /// Finds the employee that owns the position, collects the IDs of every position sharing
        /// its correlation ID, and picks the single-position or the chain lookup depending on
        /// whether that ID is empty.
        /// </summary>
        internal DateTime GetStartDateForCalculationOfChain(long positionId, DateTime requestedCalculationDate, ITransactionHelper transaction)
        {
            Log.TraceEntry(positionId, requestedCalculationDate, transaction);
            DateTime dateToReturn;
            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);
            try
            {
                EmployeeCargo employee = _employeeService.GetEmployeeByPositionId(positionId, t, false);
                // No time_data_oldest override is passed, so the stored setting is read and
                // combined with the retention days counted back from today.
                DateTime earliestTimeDataDate = GetTimeDataEarliestDateAdjustedByRetentionDays(DateTime.Today, null, t);
                // Single throws when the position ID is missing from AllPositions or appears in it
                // more than once.
                EmployeePositionCargo position = employee.AllPositions.Single(x => x.PositionId == positionId);
                // The chain list includes positionId itself, because it carries the same
                // correlation ID it is filtered by.
                var positionsInChain = string.IsNullOrEmpty(position.CorrelationId)
                    ? new List<long>() { positionId }
                    : employee.AllPositions
                        .Where(x => x.CorrelationId == position.CorrelationId)
                        .Select(x => x.PositionId)
                        .ToList();
                // A position without a correlation ID uses the single-position lookup, since the
                // chain lookups would match every other uncorrelated position.
                dateToReturn = string.IsNullOrEmpty(position.CorrelationId)
                    ? GetStartDateForCalculation(positionId, requestedCalculationDate, null, earliestTimeDataDate, t)
                    : GetStartDateAndStartingPositionIdForCalculationOfChain(positionsInChain, employee, requestedCalculationDate, earliestTimeDataDate, t).Item1;
            }
            catch (Exception x)
            {
                // Only a transaction created here is aborted; a transaction passed in by the
                // caller is left for the caller to abort. The bare throw rethrows with the
                // original stack trace.
                Log.TraceCatch(x);
                if (transaction == null)
                {
                    t.Abort();
                }
                throw;
            }
            finally
            {
                // Runs on success and failure alike; a caller-supplied transaction is never
                // finalized here, so the caller's unit of work can continue.
                if (transaction == null)
                {
                    t.FinalizeTransaction();
                }
            }
            Log.TraceExit(dateToReturn);
            return dateToReturn;
        }

        /// <summary>
        /// Overload without a transaction; the work runs in a transaction owned by the called
        /// overload.
        /// </summary>
        public (DateTime,List<long>) GetStartDateForCalculatingChain(DateTime start, DateTime? today, EmployeePositionCargo position, EmployeeCargo employee, DateTime earliestTimeDataDate)
        {
            return GetStartDateForCalculatingChain(start, today, position, employee, earliestTimeDataDate, null);
        }

        /// <summary>
        /// Returns both the adjusted start date and the exact position IDs it was computed for, so
        /// the caller can calculate the same set of positions.
        /// </summary>
        public (DateTime, List<long>) GetStartDateForCalculatingChain(DateTime start, DateTime? today, EmployeePositionCargo position, EmployeeCargo employee, DateTime earliestTimeDataDate, ITransactionHelper transaction)
        {
            Log.TraceEntry(start, today, position, employee, earliestTimeDataDate, transaction);
            DateTime dateToReturn;
            List<long> employeePositionIdsInChain;
            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);
            try
            {
                // Seeded with the position itself, so an uncorrelated position gives a one-element
                // chain and takes the single-position path in AdjustStartDate.
                employeePositionIdsInChain = new List<long>() { position.PositionId };
                employeePositionIdsInChain = DeterminePositionsInChainToCalculate(position.CorrelationId, employeePositionIdsInChain, employee);
                dateToReturn = AdjustStartDate(employeePositionIdsInChain, start, today, employee, earliestTimeDataDate, t);
            }
            catch (Exception x)
            {
                Log.TraceCatch(x);
                if (transaction == null)
                {
                    t.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    t.FinalizeTransaction();
                }
            }
            return (dateToReturn, employeePositionIdsInChain);
        }

        /// <summary>
        /// When a correlation ID is given, the incoming list is replaced by every employee position
        /// with that ID. Without one, the list is kept as is but may hold at most one position, or
        /// a ValidationException is thrown.
        /// </summary>
        private static List<long> DeterminePositionsInChainToCalculate(string correlationId, List<long> employeePositionIdsInChain, EmployeeCargo employee)
        {
            if (!string.IsNullOrEmpty(correlationId))
            {
                employeePositionIdsInChain = employee.AllPositions
                                                     .Where(x => x.CorrelationId == correlationId)
                                                     .Select(x => x.PositionId)
                                                     .ToList();
            }
            if (employeePositionIdsInChain.Count() > 1 && string.IsNullOrEmpty(correlationId))
            {
                throw new ValidationException($"Positions missing correlation ID's are not in a chain, but {employeePositionIdsInChain.Count()} positions passed.");
            }
            return employeePositionIdsInChain;
        }

        /// <summary>
        /// Overload without a transaction for external callers.
        /// </summary>
        public DateTime AdjustStartDate(List<long> positionChain, DateTime start, DateTime? today, EmployeeCargo employee, DateTime earliestTimeDataDate)
        {
            return AdjustStartDate(positionChain, start, today, employee, earliestTimeDataDate, null);
        }

        /// <summary>
        /// Precondition: positionChain must not be empty, because positionChain[0] throws on an
        /// empty list. A chain of two or more goes through the chain lookup. Only the
        /// single-position path uses today.
        /// </summary>
        private DateTime AdjustStartDate(List<long> positionChain, DateTime start, DateTime? today, EmployeeCargo employee, DateTime earliestTimeDataDate, ITransactionHelper transaction)
        {
            Log.TraceEntry(positionChain, start, today, employee, earliestTimeDataDate, transaction);
            DateTime dt;
            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);
            try
            {
                if (positionChain.Count > 1)
                {
                    dt = GetStartDateAndStartingPositionIdForCalculationOfChain(positionChain, employee, start, earliestTimeDataDate).Item1;
                }
                else
                {
                    dt = GetStartDateForCalculation(positionChain[0], start, today, earliestTimeDataDate, t);
                }
            }
            catch (Exception x)
            {
                Log.TraceCatch(x);
                if (transaction == null)
                {
                    t.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    t.FinalizeTransaction();
                }
            }
            return dt;
        }

        /// <summary>
        /// Overload without a transaction; the called overload owns the transaction.
        /// </summary>
        public (DateTime, long) GetStartDateAndStartingPositionIdForCalculationOfChain(List<long> positionChain, EmployeeCargo employee, DateTime date, DateTime earliestTimeDataDate)
        {
            return GetStartDateAndStartingPositionIdForCalculationOfChain(positionChain, employee, date, earliestTimeDataDate, null);
        }

        /// <summary>
        /// Returns the start date together with the ID of the chain position the calculation should
        /// start in. The combined chain dates are clamped to earliestTimeDataDate, a position
        /// covering that date is chosen, and then the date is adjusted again for that position's
        /// first calendar start and first deviation.
        /// </summary>
        public (DateTime, long) GetStartDateAndStartingPositionIdForCalculationOfChain(List<long> positionChain, EmployeeCargo employee,DateTime date, DateTime earliestTimeDataDate, ITransactionHelper transaction)
        {
            Log.TraceEntry(positionChain, employee, date, earliestTimeDataDate, transaction);

            long positionToCalculateId;
            DateTime startDate;

            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);
            try
            {
                // Both lookups take the whole chain, so a gap in any chain position pulls the
                // start date back for all of them.
                DateTime oldestUncalculatedDate = _beregningService.FindFirstDayNotCalculated(positionChain, t);
                DateTime newestCalculatedDate = _beregningService.FindLatestCalculatedDayInChain(positionChain, t);
                // The chain key comes from the first listed position. First throws on an empty
                // chain, and GetPositionByPositionId is assumed to find that ID on the employee.
                string chain = employee.GetPositionByPositionId(positionChain.First()).CorrelationId;
                startDate = AdjustStartDateBasedOnCalculatedUncalculatedDays(date, oldestUncalculatedDate, newestCalculatedDate);
                // Clamping before the position is chosen makes sure the position is picked for the
                // date that will actually be calculated, not for a date whose time data is gone.
                if (startDate < earliestTimeDataDate)
                {
                    startDate = earliestTimeDataDate;
                }
                (positionToCalculateId, startDate) = DetermineStartingPositionToCalculateInChainAndLimitStartDateByPositionStart(positionChain, employee, chain, startDate);
                startDate = AdjustPositionCalculationStartDateByEarliestCalendarAndDeviation(positionToCalculateId, startDate, earliestTimeDataDate, t);
            }
            catch (Exception x)
            {
                Log.TraceCatch(x);
                if (transaction == null)
                {
                    t.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    t.FinalizeTransaction();
                }
            }
            Log.TraceExit((startDate, positionToCalculateId));
            return (startDate, positionToCalculateId);

        }

        /// <summary>
        /// Picks the first chain position whose StartDate to SanitizedEndDate span includes
        /// startDate. If none does and the date lies before the chain's first start, the date moves
        /// to that start and the first listed ID is used. Otherwise the position found on or after
        /// the date is used, and the date moves forward to its start if needed. Example: ranges
        /// days 1–90 and 120 onward, start day 100. Nothing covers day 100, so if the lookup
        /// returns the second position, the date becomes day 120.
        /// </summary>
        private static (long, DateTime) DetermineStartingPositionToCalculateInChainAndLimitStartDateByPositionStart(List<long> positionChain, EmployeeCargo employee, string chain, DateTime startDate)
        {
            long positionToCalculate;
            EmployeePositionCargo position =
                employee.AllPositions.FirstOrDefault(x => x.StartDate <= startDate
                                                          && x.SanitizedEndDate >= startDate && x.CorrelationId == chain);

            if (position == null)
            {
                // Earliest StartDate among all of the employee's positions carrying this
                // correlation ID; Min throws if there are none.
                DateTime chainStartDate = employee.AllPositions.Where(x => x.CorrelationId == chain).Min(x => x.StartDate);
                if (startDate < chainStartDate)
                {
                    startDate = chainStartDate;
                    positionToCalculate = positionChain[0];
                }
                else
                {
                    var posInChain = employee.GetPositionOnOrAfterDateInChain(startDate, chain);
                    if (posInChain != null)
                    {
                        // The date only moves forward, so a startDate already inside or after the
                        // found position is kept.
                        startDate = startDate < posInChain.StartDate ? posInChain.StartDate : startDate;
                        positionToCalculate=posInChain.PositionId;
                    }
                    else
                    {
                        // Reached when the date lies after every chain position that could be
                        // found; the whole calculation stops here rather than guessing a position.
                        throw new WinTidApplicationException("Unable to determine the position in chain " + (chain ?? "NULL") + " for employee " + employee.EmployeeId + " " +
                                                             "that should be calculated, on adjusted startdate " + startDate.ToShortDateString() + ". Calculation Aborted.");
                    }
                }
            }
            else
            {
                positionToCalculate = position.PositionId;

            }

            return (positionToCalculate, startDate);
        }

        /// <summary>
        /// Single-position variant: combines this position's first uncalculated and latest
        /// calculated days with the requested date. It then applies the calendar, deviation and
        /// time-data floors. today is used only to derive earliestTimeDataDate when that is null.
        /// </summary>
        internal DateTime GetStartDateForCalculation(long positionId, DateTime dateToCalculate, DateTime? today, DateTime? earliestTimeDataDate, ITransactionHelper transaction)
        {
            Log.TraceEntry(positionId, dateToCalculate, transaction);
            DateTime dateToReturn;
            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);
            try
            {
                DateTime oldestUncalculatedDate = _beregningService.FindFirstDayNotCalculated(positionId, t);
                DateTime newestCalculatedDate = _beregningService.FindLatestCalculatedDay(positionId, t);
                dateToReturn = AdjustStartDateBasedOnCalculatedUncalculatedDays(dateToCalculate, oldestUncalculatedDate, newestCalculatedDate);
                if (today == null)
                {
                    today = DateTime.Today;
                }
                if (earliestTimeDataDate == null)
                {
                    // The cast is safe because today was filled in just above; wtSystem override
                    // null means the stored time_data_oldest setting is read.
                    earliestTimeDataDate = GetTimeDataEarliestDateAdjustedByRetentionDays((DateTime)today, null, t);
                }
                dateToReturn = AdjustPositionCalculationStartDateByEarliestCalendarAndDeviation(positionId, dateToReturn, (DateTime)earliestTimeDataDate, t); 
            }
            catch (Exception x)
            {
                Log.TraceCatch(x);
                if (transaction == null)
                {
                    t.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    t.FinalizeTransaction();
                }
            }
            Log.TraceExit(dateToReturn);
            return dateToReturn;
        }

        /// <summary>
        /// Chooses a candidate start from the two stored dates, comparing them with
        /// PublicConstants.DATETIME_MINVALUE_FOR_WINTID() (M below), then returns the earlier of
        /// that candidate and the requested date. Examples: oldest M, newest day 10 gives day 11.
        /// Oldest day 3, newest day 10 gives day 3. Oldest day 12, newest day 10 gives day 11. Both
        /// M gives M. Equal dates that are not M reach the exception. With requested date day 5,
        /// the day 11 cases return day 5.
        /// </summary>
        public static DateTime AdjustStartDateBasedOnCalculatedUncalculatedDays(DateTime date, DateTime oldestUncalculatedDate, DateTime newestCalculatedDate)
        {
            DateTime dateToReturn;
            if (oldestUncalculatedDate == PublicConstants.DATETIME_MINVALUE_FOR_WINTID()
                && newestCalculatedDate > oldestUncalculatedDate)
            {
                dateToReturn = newestCalculatedDate.AddDays(1);
            }
            else if (oldestUncalculatedDate > PublicConstants.DATETIME_MINVALUE_FOR_WINTID()
                     && newestCalculatedDate == PublicConstants.DATETIME_MINVALUE_FOR_WINTID())
                dateToReturn = oldestUncalculatedDate;
            else if (oldestUncalculatedDate < newestCalculatedDate)
            {
                dateToReturn = oldestUncalculatedDate;
            }
            else if (oldestUncalculatedDate > newestCalculatedDate)
            {
                dateToReturn = newestCalculatedDate.AddDays(1);
            }
            else if (PublicConstants.DATETIME_MINVALUE_FOR_WINTID() == oldestUncalculatedDate
                     && oldestUncalculatedDate == newestCalculatedDate)
            {
                dateToReturn = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
            }
            else
            {
                throw new WinTidApplicationException($"Unable to determine the date to start calculation for employee given date: {date}, oldestUncalculatedDate: {oldestUncalculatedDate}, newestCalculatedDate: {newestCalculatedDate}");
            }
            // The requested date can only pull the result earlier, never later, so a recalculation
            // request for an already calculated day is honoured.
            dateToReturn = date < dateToReturn ? date : dateToReturn;
            return dateToReturn;
        }

        /// <summary>
        /// Overload without a transaction for external callers.
        /// </summary>
        public DateTime AdjustPositionCalculationStartDateByEarliestCalendarAndDeviation(long positionId, DateTime startDate, DateTime earliestTimeDataDate)
        {
            return AdjustPositionCalculationStartDateByEarliestCalendarAndDeviation(positionId, startDate, earliestTimeDataDate, null);
        }

        /// <summary>
        /// Takes the earlier of the position's first calendar start and first deviation, ignoring
        /// whichever is null. It moves startDate forward to that date if it is later, then raises
        /// the result to earliestTimeDataDate. Example: start day 1, calendar day 10, deviation day
        /// 5 gives day 5. With earliestTimeDataDate day 8 it becomes day 8.
        /// </summary>
        private DateTime AdjustPositionCalculationStartDateByEarliestCalendarAndDeviation(long positionId, DateTime startDate, DateTime earliestTimeDataDate, ITransactionHelper transaction)
        {
            Log.TraceEntry(positionId, startDate, earliestTimeDataDate, transaction);
            List<DateTime?> laterStartDateCandidates = new List<DateTime?>();
            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);
            try
            {
                DateTime? firstCalendarStart = _employeeService.GetPositionFirstCalendarStart(positionId, t);
                DateTime? firstDeviation = _employeeService.GetPositionFirstDeviation(positionId, t);
                if (firstCalendarStart != null)
                {
                    laterStartDateCandidates.Add(firstCalendarStart);
                }
                if (firstDeviation != null)
                {
                    laterStartDateCandidates.Add(firstDeviation);
                }
                // Only non-null values were added, so FirstOrDefault is null just when both
                // lookups returned null, and then startDate is left unchanged.
                DateTime? laterStartDate = laterStartDateCandidates.OrderBy(x => x).FirstOrDefault();
                if (laterStartDate != null)
                {
                    if (laterStartDate > startDate)
                    {
                        startDate = (DateTime)laterStartDate;
                    }
                }
                // This floor is applied last, so it wins over the calendar and deviation dates
                // whenever those are older than the kept time data.
                if (startDate < earliestTimeDataDate)
                {
                    startDate = earliestTimeDataDate;
                }
          
            }
            catch (Exception x)
            {
                Log.TraceCatch(x);
                if (transaction == null)
                {
                    t.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    t.FinalizeTransaction();
                }
            }

            return startDate;
        }

        /// <summary>
        /// Overload without a transaction; null today and earliestTimeDataDate are filled in by the
        /// called overload.
        /// </summary>
        public DateTime GetStartDateForCalculation(long positionId, DateTime dateToCalculate, DateTime? today, DateTime? earliestTimeDataDate)
        {
            return GetStartDateForCalculation(positionId, dateToCalculate, today, earliestTimeDataDate, null);
        }

        /// <summary>
        /// Reads the day count N from ProgramParameter6 of the scheduler program of the given type
        /// and computes today minus N plus one. That gives N days including today: with N 30 and
        /// today day 31, the result is day 2. It returns the later of that and timeDataOldest; a
        /// null timeDataOldest becomes DateTime.MinValue, so the retention bound wins.
        /// </summary>
        public DateTime AdjustEarliestTimeDataDateByRetentionDays(DateTime today, DateTime? timeDataOldest, ITransactionHelper transaction)
        {
            DateTime oldestResult = timeDataOldest ?? DateTime.MinValue;
            var retentionDaysDataScheduled = new WintidSchedulerService().GetProgramCargoByType("Sletting av tidsdata", transaction);
            var numberOfDaysToRetainData = retentionDaysDataScheduled.ProgramParameter6;
            var timeDataEarliestAvailable = today.AddDays((numberOfDaysToRetainData * -1) + 1);
            oldestResult = timeDataEarliestAvailable > oldestResult ? timeDataEarliestAvailable : oldestResult;
            return oldestResult;
        }

        /// <summary>
        /// Returns null for a null cargo. Otherwise it parses Value strictly as yyyy-MM-dd with
        /// invariant culture, so any other format makes ParseExact throw a FormatException.
        /// </summary>
        public DateTime? GetTimeDataOldestFromWtSystemCargo(WtSystemCargo timeDataOldestCargo)
        {
            DateTime? oldestTimeDataDate;
            oldestTimeDataDate = null;
            if (oldestTimeDataDate != null && timeDataOldestCargo.Key != wtSystemNokkelEnum.time_data_oldest.ToString())
            {


                throw new ValidationException($"Expected the wtSystemCargo to have key {wtSystemNokkelEnum.time_data_oldest} " + $"but was {timeDataOldestCargo.Key}");

            }

            if (timeDataOldestCargo != null)
            {
                var timeDataOldest = DateTime.ParseExact(timeDataOldestCargo.Value, "yyyy-MM-dd", CultureInfo.InvariantCulture);
                oldestTimeDataDate = timeDataOldest;

            }

            return oldestTimeDataDate;
        }

        /// <summary>
        /// Like AdjustStartDateBasedOnCalculatedUncalculatedDays, but two equal non-M dates give
        /// that date instead of throwing. It also steps back from the result and applies floors.
        /// Example: oldest day 200, newest day 210, requested day 205 gives day 200. That becomes
        /// day 199, or day 81 (17 weeks, 119 days earlier) when retrieve17WeeksOfAbsence is set. It
        /// is then floored at M plus one day and raised to earliestTimeDataDate.
        /// </summary>
        public DateTime GetEarliestDate(DateTime requestedStartDate, DateTime oldestUncalculatedDate, DateTime newestCalculatedDate, DateTime earliestTimeDataDate, bool retrieve17WeeksOfAbsence = false)
        {
            Log.TraceEntry(new { requestedStartDate, oldestUncalculatedDate, newestCalculatedDate, earliestTimeDataDate, retrieve17WeeksOfAbsence });
            DateTime dateToReturn;
            if (oldestUncalculatedDate == PublicConstants.DATETIME_MINVALUE_FOR_WINTID()
                && newestCalculatedDate == PublicConstants.DATETIME_MINVALUE_FOR_WINTID())
            {
                // When neither date has been found, M plus one day is returned at once; the
                // requested date, the step back and earliestTimeDataDate are not applied on this
                // path.
                dateToReturn = PublicConstants.DATETIME_MINVALUE_FOR_WINTID().AddDays(+1);
                Log.TraceExit(dateToReturn);
                return dateToReturn;
            }
            if (oldestUncalculatedDate == PublicConstants.DATETIME_MINVALUE_FOR_WINTID()
                && newestCalculatedDate > oldestUncalculatedDate)
            {
                dateToReturn = newestCalculatedDate.AddDays(1);
            }
            else if (oldestUncalculatedDate > PublicConstants.DATETIME_MINVALUE_FOR_WINTID()
                     && newestCalculatedDate == PublicConstants.DATETIME_MINVALUE_FOR_WINTID())
                dateToReturn = oldestUncalculatedDate;
            else if (oldestUncalculatedDate < newestCalculatedDate)
            {
                dateToReturn = oldestUncalculatedDate;
            }
            else if (oldestUncalculatedDate > newestCalculatedDate)
            {
                dateToReturn = newestCalculatedDate.AddDays(1);
            }
            else if (oldestUncalculatedDate == newestCalculatedDate)
            {
                dateToReturn = oldestUncalculatedDate;
            }
            else if (PublicConstants.DATETIME_MINVALUE_FOR_WINTID() == oldestUncalculatedDate
                     && oldestUncalculatedDate == newestCalculatedDate)
            {
                dateToReturn = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
            }
            else
            {
                throw new WinTidApplicationException("Unable to determine the date to start calculation.");
            }
            dateToReturn = requestedStartDate < dateToReturn ? requestedStartDate : dateToReturn;

            // Step back in time to start calculating from the earliest date. 
            dateToReturn = retrieve17WeeksOfAbsence ? dateToReturn.AddDays(-119) : dateToReturn.AddDays(-1);

            // Adjust negative calculations down to absolute min date, add one day to earliest date to avoid bleed. 
            dateToReturn = dateToReturn <= PublicConstants.DATETIME_MINVALUE_FOR_WINTID()
                ? PublicConstants.DATETIME_MINVALUE_FOR_WINTID().AddDays(1)
                : dateToReturn;

            //if we try to calculate too early, change to a date in the future
            if (dateToReturn < earliestTimeDataDate)
            {
                dateToReturn = earliestTimeDataDate;
            }
            Log.TraceExit(dateToReturn);
            return dateToReturn;
        }

        /// <summary>
        /// Works on the position's ID and the given range only; unlike the stamp-pair cleanup, no
        /// approval filter is applied in this method.
        /// </summary>
        public void CleanDelerUttak(PositionData positionData, DateTime startDate, DateTime endDate, ITransactionHelper transaction)
        {
            _tilleggService.DeleteFromDelerUttakByPositionInRange(positionData.Position.PositionId, startDate, endDate, transaction);
        }

        /// <summary>
        /// Saves every stamp from all result days as a correction. New stamps are also added to
        /// positionData.Registreringer under their date, creating the list on first use, so the
        /// in-memory data matches what was stored. The cast throws InvalidCastException for any
        /// IRegistrering that is not a RegistreringCargo.
        /// </summary>
        public void ProcessAddedAndUpdatedRegistrations(PositionData positionData, Dictionary<DateTime, CalculationResults> results, ITransactionHelper transaction)
        {
            foreach (IRegistrering stempel in results.SelectMany(x => x.Value.Stemplinger))
            {
                _registreringService.LagreRegistrering((RegistreringCargo)stempel, false, RegistreringTypeMediumEnum.Korreksjon, false, false, transaction);
                if (stempel.IsNew)
                {
                    if (!positionData.Registreringer.ContainsKey(stempel.Dato))
                    {
                        positionData.Registreringer.Add(stempel.Dato, new List<RegistreringCargo>());
                    }
                    positionData.Registreringer[stempel.Dato].Add((RegistreringCargo)stempel);
                }
            }
        }

        /// <summary>
        /// Writes stamp pairs and their results only for days in the start to end range whose
        /// AnsattDato has Godkjent 0. Results for approved days, or for days missing from
        /// AnsattDatoListe, are not written. Each batch call is skipped when its list is empty.
        /// </summary>
        public void PersistStempParAndStempParResultaterOnUnapprovedDays(Dictionary<DateTime, CalculationResults> results, PositionData positionData, DateTime startDate, DateTime endDate, ITransactionHelper transaction)
        {
            var nonApprovedDays = positionData.AnsattDatoListe
                .Where(x => x.Key >= startDate && x.Key <= endDate)
                .Select(x => x.Value)
                .Where(x => x.Godkjent == 0).Select(x => x.Dato).ToList();

            var nonApprovedCalculationResults = results.Where(x => nonApprovedDays.Contains(x.Key)).ToList();

            var stempPar = nonApprovedCalculationResults.SelectMany(x => x.Value.StemplingsPar).ToList();
            var stempParResultat = nonApprovedCalculationResults.SelectMany(x => x.Value.StemplingsParResultater).ToList();

            if (stempPar.Any())
            {
                _jobbService.AddStempPar(stempPar, transaction);
            }
            
            if (stempParResultat.Any())
            {
                _jobbService.AddStempParResultat(stempParResultat, transaction);
            }
        }

        /// <summary>
        /// Uses the same unapproved-day filter as the persist method, deleting pair results before
        /// the pairs themselves. Nothing is called when the range has no unapproved day.
        /// </summary>
        public void CleanStempParAndStempParResultaterOnUnapprovedDays(PositionData positionData, DateTime startDate, DateTime endDate, ITransactionHelper transaction)
        {
            var nonApprovedDays = positionData.AnsattDatoListe
                .Where(x => x.Key >= startDate && x.Key <= endDate)
                .Select(x => x.Value)
                .Where(x => x.Godkjent == 0).Select(x => x.Dato).ToList();

            if (nonApprovedDays.Any())
            {
                _jobbService.DeleteStempParResultaterForPositionOnSpecificDates(positionData.Position.PositionId, nonApprovedDays, transaction);
                _jobbService.DeleteStempParForPositionOnSpecificDates(positionData.Position.PositionId, nonApprovedDays, transaction);
            }
        }

        public void CleanDagligResultat(PositionData positionData, DateTime startDate, DateTime endDate, ITransactionHelper transaction)
        {
            DeleteDagligResultatForPositionInRange(positionData, startDate, endDate, transaction);
        }

        /// <summary>
        /// Flattens the daily results of all days into one batch insert. A DataNotFoundException is
        /// logged and rethrown; other exceptions pass through without being logged here.
        /// </summary>
        public void PersistDagligResultat(Dictionary<DateTime, CalculationResults> results, ITransactionHelper transaction)
        {
            List<DagligResultatTabellCargo> dagligResultater = results.Values.SelectMany(x => x.DagligResultat).ToList();
            try
            {
                _resultatKorreksjonsService.CalculationInsertDagligResultatBatch(dagligResultater, transaction);
                Log.TraceExit(dagligResultater.Count);
            }
            catch (DataNotFoundException x)
            {
                Log.Error($"some duplication error adding {dagligResultater}", x);
                throw;
            }
        }

        /// <summary>
        /// Saves each DelerUttak entry of every result day with its own call, in the order the days
        /// appear in results.
        /// </summary>
        public void PersistDelerUttak(Dictionary<DateTime, CalculationResults> results, ITransactionHelper transaction)
        {
            foreach (TilleggCargo tillegg in results.Values.SelectMany(x => x.DelerUttak).ToList())
            {
                _tilleggService.LagreNyttTillegg(tillegg, transaction);
            }
        }

        /// <summary>
        /// A new RegistreringSqlDB is created on each call, so no database object is held between
        /// calls.
        /// </summary>
        private static void DeleteDagligResultatForPositionInRange(PositionData positionData, DateTime startDate, DateTime endDate, ITransactionHelper transaction)
        {
            var _registreringSqlDb = new RegistreringSqlDB();
            _registreringSqlDb.DeletePositionTimeDataDailyResults(positionData.Position.PositionId, startDate, endDate, transaction);
        }

        /// <summary>
        /// Deletes the position's job rows in the range and empties the in-memory job cache. It
        /// then makes sure a row exists for each distinct date and job pair found in the daily
        /// results or stamp pairs. Union compares the anonymous pairs by value, so day 3 job 7
        /// appearing in both lists causes one create-if-missing call.
        /// </summary>
        public void CleanAndPersistMissingAnsattDatoJobb(Dictionary<DateTime, CalculationResults> results, PositionData positionData, DateTime startDate, DateTime endDate, ITransactionHelper transaction)
        {
            DeleteAnsattDatoJobbForPositionInRange(positionData, startDate, endDate, transaction);
            // The whole cache is cleared, not just the range, so the check below cannot skip a
            // pair whose row was just deleted.
            positionData.AnsattDatoJobbListe.Clear();

            foreach (var dateJob in results.Values.SelectMany(x => x.DagligResultat)
                .Select(x => new { Date = x.Dato, JobId = x.JobbNr })
                .Union(results.SelectMany(x => x.Value.StemplingsPar)
                    .Select(x => new { Date = x.Dato, JobId = x.JobbNr })).ToList())
            {
                if (!positionData.AnsattDatoJobbListe.ContainsKey(dateJob.Date) || positionData.AnsattDatoJobbListe[dateJob.Date].All(x => x.JobbNr != dateJob.JobId))
                {
                    // The returned row is cached under its own Dato, so later pairs with the same
                    // date and job hit the cache instead of the database.
                    var ansattDatoJobb = _registreringService.GetansattJobbCreateIfNotExists(positionData.Position.PositionId, dateJob.Date, dateJob.JobId, transaction);
                    if (!positionData.AnsattDatoJobbListe.ContainsKey(ansattDatoJobb.Dato))
                    {
                        positionData.AnsattDatoJobbListe.Add(ansattDatoJobb.Dato, new List<AnsattDatoJobbCargo> { ansattDatoJobb });
                    }
                    else
                    {
                        positionData.AnsattDatoJobbListe[ansattDatoJobb.Dato].Add(ansattDatoJobb);
                    }
                }
            }
        }

        private void DeleteAnsattDatoJobbForPositionInRange(PositionData positionData, DateTime startDate, DateTime endDate, ITransactionHelper transaction)
        {
            var registreringSqlDb = new RegistreringSqlDB();
            registreringSqlDb.DeleteAnsattDatoJobbForPositionInRangeOnUnapprovedDays(positionData.Position.PositionId, startDate, endDate, transaction);
        }

        /// <summary>
        /// Saves each AnsattDato with a separate call in enumeration order.
        /// </summary>
        public void PersistAddedAndUpdatedAnsattDato(IEnumerable<AnsattDatoCargo> ansattDatoList, ITransactionHelper transaction)
        {
            foreach (var ansattDatoCargo in ansattDatoList)
            {
                _registreringService.LagreAnsattDato(ansattDatoCargo, transaction);
            }
        }

        /// <summary>
        /// Replaces unsent MPS entries for unapproved days with freshly calculated ones. Entries
        /// already sent but no longer matched get a negating copy so that the receiver can cancel
        /// them.
        /// </summary>
        public void CleanAndPersistMpsEntries(Dictionary<DateTime, CalculationResults> results, PositionData positionData, System.DateTime startDate, System.DateTime endDate, System.DateTime today, Dictionary<wtSystemNokkelEnum, WtSystemCargo> wtSystemListe, ITransactionHelper transaction)
        {
            // Int32.MinValue marks a missing mps_ber_ant_dager setting. A value that fails to
            // parse leaves 0, not MinValue, and so limits the window to start at today.
            int MPSLoggingVisibility = Int32.MinValue;
            if (wtSystemListe.ContainsKey(wtSystemNokkelEnum.mps_ber_ant_dager))
            {
                Int32.TryParse(wtSystemListe[wtSystemNokkelEnum.mps_ber_ant_dager].Value, out MPSLoggingVisibility);
            }

            DateTime earliestDate = startDate;
            // Example: setting 10, today day 40, startDate day 20 gives earliestDate day 30; the
            // later of the two dates is used.
            if (MPSLoggingVisibility != Int32.MinValue)
            {
                DateTime tempDate = today.AddDays(-MPSLoggingVisibility);
                earliestDate = DateTimeHelper.MaxOfDates(tempDate, startDate);
            }

            List<MpsCargo> newEntries = results.Values.SelectMany(x => x.MpsEntries).ToList();
            Log.Debug($"Number of mps entries from calculation: {newEntries.Count}");
            // The AnsattDatoListe indexer throws KeyNotFoundException if an entry falls on a date
            // with no AnsattDato, both here and in the loop below.
            newEntries = newEntries.FindAll(x => x.Date >= earliestDate && x.Date <= endDate && positionData.AnsattDatoListe[x.Date].Godkjent == 0);
            Log.Debug($"Number of mps entries from calculation >= earliestDate: {newEntries.Count}");
            var negativesCreated = new List<MpsCargo>();
            var negativeMarkedForAdd = new List<MpsCargo>();
            // A sent entry matching a new entry on date, position, job and result is treated as
            // still valid and that new entry is dropped. Otherwise the sent entry is flagged
            // NegativeSent and a copy with negated result, quantity and defects is queued.
            // Example: sent 8.0, new 8.03 is a match; new 7.5 yields a -8.0 copy plus the 7.5
            // entry.
            foreach (var entry in positionData.MpsListeOverSendte.Where(x => x.Date >= earliestDate && x.Date <= endDate && positionData.AnsattDatoListe[x.Date].Godkjent == 0).ToList())
            {
                const double TOLERANCE = 0.05;
                // The comparison is strict, so a difference of exactly 0.05 counts as a different
                // result and triggers a negative copy.
                MpsCargo similarEntry = newEntries.FirstOrDefault(x => x.Date == entry.Date && x.PositionId == entry.PositionId && x.JobId == entry.JobId && Math.Abs(x.Result - entry.Result) < TOLERANCE);
                Log.Debug($"Tries to find entry sent Date: {entry.Date}, PositionId: {entry.PositionId}, JobId: {entry.JobId}, Result: {entry.Result}");
                if (similarEntry != null)
                {
                    Log.Debug($"Similar entry WAS found and removed");
                    newEntries.Remove(similarEntry);
                }
                else
                {
                    Log.Debug($"Similar entry was NOT found. Negative result generated.");
                    entry.NegativeSent = true;
                    MpsCargo nagativeVersion = entry.Copy();
                    // SequenceId -1 routes the copy to the insert call below, and Transferred
                    // false marks it as still to be sent.
                    nagativeVersion.SequenceId = -1;
                    nagativeVersion.Result = -nagativeVersion.Result;
                    nagativeVersion.Quantity = -nagativeVersion.Quantity;
                    nagativeVersion.Defects = -nagativeVersion.Defects;
                    nagativeVersion.Transferred = false;

                    negativesCreated.Add(nagativeVersion);
                    negativeMarkedForAdd.Add(entry);
                }
            }
            newEntries.AddRange(negativesCreated);
            newEntries.AddRange(negativeMarkedForAdd);

            // The delete runs before the inserts; run afterwards, it could remove the
            // untransferred negative copies just written. Entries with SequenceId -1 are inserted,
            // and the flagged originals, which keep their IDs, are updated.
            _mpsService.DeleteUntransferredMpsEntriesByPositionIdAndDateRangeOnUnapprovedDays(positionData.Position.PositionId, earliestDate, endDate, transaction);
            _mpsService.InsertListOfMpsEntries(newEntries.Where(x => x.SequenceId == -1), transaction);
            _mpsService.UpdateListOfMpsEntries(newEntries.Where(x => x.SequenceId != -1), transaction);
        }

        /// <summary>
        /// Overload without a transaction; the called overload owns the transaction.
        /// </summary>
        public void ProcessCalculationActions(Dictionary<DateTime, CalculationResults> results, PositionData positionData)
        {
            ProcessCalculationActions(results, positionData, null);
        }

        /// <summary>
        /// Carries out side actions collected in the results, dispatching on the action's runtime
        /// type name. For an end-date action it stores the new end date and updates the matching
        /// planned absence in positionData. Any other action type throws, which aborts a
        /// transaction owned by this method.
        /// </summary>
        public void ProcessCalculationActions(Dictionary<DateTime, CalculationResults> results, PositionData positionData, ITransactionHelper transaction)
        {
            Log.TraceEntry(results, positionData, transaction);
            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);
            try
            {
                foreach (var action in results.SelectMany(x => x.Value.Actions))
                {
                    var actionName = action.GetType().Name;
                    if (actionName == "SetEndDateOnPlannedAbsenceAction")
                    {
                        SetEndDateOnPlannedAbsenceAction sepa = (SetEndDateOnPlannedAbsenceAction)action;
                        _fravaersPlanService.CalculationSetPlannedAbsenceEndDate(sepa.UnikId, sepa.NewEndDate, t);
                        // First throws if positionData holds no planned absence with that UnikId;
                        // by then the stored end date has already been changed inside the
                        // transaction.
                        positionData.PlanlagtFravaer.Values.First(x => x.UnikId == sepa.UnikId).TilDato = sepa.NewEndDate;
                    }
                    else
                    {
                        throw new WinTidApplicationException("Unknown Calculation action type. (" + actionName + ") - we don't know what to do with it!");
                    }
                }
            }
            catch (Exception x)
            {
                Log.TraceCatch(x);
                if (transaction == null)
                {
                    t.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    t.FinalizeTransaction();
                }
            }
        }

        /// <summary>
        /// Overload without a transaction; a null date makes the stored time_data_oldest setting be
        /// read.
        /// </summary>
        public DateTime GetTimeDataEarliestDateAdjustedByRetentionDays(DateTime today, DateTime? wtSystemTimeDataOldestDate)
        {
            return GetTimeDataEarliestDateAdjustedByRetentionDays(today, wtSystemTimeDataOldestDate, null);
        }

        /// <summary>
        /// Uses the given oldest date when present, otherwise reads and parses the time_data_oldest
        /// setting. It returns the later of that date and the retention bound counted back from
        /// today.
        /// </summary>
        internal DateTime GetTimeDataEarliestDateAdjustedByRetentionDays(DateTime today, DateTime? wtSystemTimeDataOldestDate, ITransactionHelper transaction)
        {
            Log.TraceEntry(wtSystemTimeDataOldestDate, transaction);
            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);
            DateTime oldestResult;
            try
            {
                DateTime? timeDataOldestDate = wtSystemTimeDataOldestDate;
                if (wtSystemTimeDataOldestDate == null)
                {
                    WtSystemCargo timeDataOldestCargo = _grunndataService.GetWtSystemValue(wtSystemNokkelEnum.time_data_oldest, t);
                    timeDataOldestDate = GetTimeDataOldestFromWtSystemCargo(timeDataOldestCargo);
                }
                oldestResult = AdjustEarliestTimeDataDateByRetentionDays(today, timeDataOldestDate, t);
            }
            catch (Exception x)
            {
                Log.TraceCatch(x);
                if (transaction == null)
                {
                    t.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    t.FinalizeTransaction();
                }
            }
            Log.TraceExit(oldestResult);
            return oldestResult;
        }

    }
}
