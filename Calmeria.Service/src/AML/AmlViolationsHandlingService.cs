/*
 * Reads and changes AML violation handling records, and builds each employee's list of calculated
 * violations for a date interval. Every public method passes a null transaction to an internal
 * overload. That overload either owns a transaction from DataHelper (aborting it on failure and
 * finalizing it in finally) or runs inside DataHelper.TransactionWrapper.
 * ListEmployeeCalculatedViolations reads violations from 366 days before the interval start and
 * resolves each employee's setup on the start date. When the interval itself has no violation of a
 * kind, it carries the latest earlier one forward, merging flags onto rows by calculated date.
 * SaveApprovedViolations updates stored approvals one by one and inserts the new ones in a single
 * batch at the end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SupportLibrary.Data;
using Calmeria.Cargo.AML;
using Calmeria.DataAccess.AML;
using SupportLibrary.Logging;
using SupportLibrary.SupportLib;
using SupportLibrary.Extensions;

namespace Calmeria.Service.AML
{
    public class AmlViolationsHandlingService : AbstractService
    {
        private static readonly ITraceLog Log = LogHelper.GetTraceLogger(typeof(AmlViolationsHandlingService));
        /// <summary>
        /// Data access for handling rows, calculated violations and setup ids per employee; every
        /// query in this class goes through this instance or the two services below.
        /// </summary>
        private readonly AmlViolationsHandlingSqlDb _sqlDb = new AmlViolationsHandlingSqlDb();
        /// <summary>
        /// Supplies accumulated AML sums per employee and date; only GetWeaResultsFromSpecificDate
        /// uses it.
        /// </summary>
        private readonly AMLService _weaService = new AMLService();
        /// <summary>
        /// Supplies the full list of AML setups that GetSetupsOnFirstDayForEmployees looks up by id
        /// and falls back from to a default.
        /// </summary>
        private readonly OppsettService _setupService = new OppsettService();

        /// <summary>
        /// Lists all aml violations handling
        /// </summary>
        /// <returns>Dictionary with employee IDs and list of violations
        /// </returns>
        public Dictionary<int, List<EmployeeAmlViolationsHandlingCargo>> ListAllAmlViolationsHandling()
        {
            // A null transaction makes the overload own and finish its own transaction.
            return ListAllAmlViolationsHandling(null);
        }

        /// <summary>
        /// Lists all aml violations handling
        /// </summary>
        /// <returns>Dictionary with employee IDs and list of violations
        /// </returns>
        internal Dictionary<int, List<EmployeeAmlViolationsHandlingCargo>> ListAllAmlViolationsHandling(ITransactionHelper transaction)
        {
            Log.TraceEntry(transaction);
            // When the caller passed null, this method owns the returned object: the catch block
            // aborts it and the finally block finalizes it. A transaction supplied by the caller
            // is never aborted or finalized here, so the caller must finish it.
            var indirectTransaction = DataHelper.GetTransactionObject(transaction);

            try
            {
                // The result is keyed by employee id, and each value holds that employee's
                // handling rows.
                var stDate = _sqlDb.ListEmployeesWithViolationsHandling(indirectTransaction);

                Log.TraceExit(stDate);
                return stDate;
            }
            catch (Exception ex)
            {
                Log.TraceCatch("Could not list aml violations handling list", ex);
                // The abort only happens on an owned transaction, so a caller's enclosing
                // transaction is not rolled back from inside this method.
                if (transaction == null)
                    indirectTransaction.Abort();
                // A bare throw rethrows the original exception with its stack intact once the
                // abort has run.
                throw;
            }
            finally
            {
                // This runs after the abort on failure and after the return on success, so an
                // owned transaction is finalized on both paths.
                if (transaction == null)
                    indirectTransaction.FinalizeTransaction();
            }
        }

        /// <summary>
        /// Deletes aml violations handling for employee
        /// </summary>
        /// <param name="employeeId">Selected employee ID</param>
        public void DeleteAmlViolationsHandlingForEmployee(int employeeId)
        {
            DeleteAmlViolationsHandlingForEmployee(employeeId, null);
        }

        /// <summary>
        /// Deletes aml violations handling for employee
        /// </summary>
        /// <param name="employeeId">Selected employee ID</param>
        internal void DeleteAmlViolationsHandlingForEmployee(int employeeId, ITransactionHelper transaction)
        {
            Log.TraceEntry(employeeId, transaction);
            var indirectTransaction = DataHelper.GetTransactionObject(transaction);

            try
            {
                // Removes the handling rows of the one given employee; other employees are
                // untouched.
                _sqlDb.DeleteAmlViolationsHandlingForEmployee(employeeId, indirectTransaction);

                Log.TraceExit();
            }
            catch (Exception ex)
            {
                Log.TraceCatch(ex);
                // Same ownership rule as the list method: only an owned transaction is aborted
                // before the rethrow.
                if (transaction == null)
                    indirectTransaction.Abort();
                throw;
            }
            finally
            {
                if (transaction == null)
                    indirectTransaction.FinalizeTransaction();
            }
        }

        /// <summary>
        /// Deletes time data for aml violations handling
        /// </summary>
        /// <param name="fromDate">Selected from date</param>
        /// <param name="toDate">Selected to date</param>
        public void DeleteTimeDataForAmlViolationsHandling(DateTime fromDate, DateTime toDate)
        {
            DeleteTimeDataForAmlViolationsHandling(fromDate, toDate, null);
        }

        /// <summary>
        /// Deletes time data for aml violations handling
        /// </summary>
        /// <param name="fromDate">Selected from date</param>
        /// <param name="toDate">Selected to date</param>
        internal void DeleteTimeDataForAmlViolationsHandling(DateTime fromDate, DateTime toDate, ITransactionHelper transaction)
        {
            Log.TraceEntry(fromDate, toDate, transaction);
            var indirectTransaction = DataHelper.GetTransactionObject(transaction);

            try
            {
                // Both dates are passed straight to the data layer, so any check on the order or
                // inclusiveness of the range happens there.
                _sqlDb.DeleteTimeDataForAmlViolationsHandling(fromDate, toDate, indirectTransaction);

                Log.TraceExit();
            }
            catch (Exception ex)
            {
                Log.TraceCatch(ex);
                // Only an owned transaction is aborted; a caller's transaction is left for the
                // caller.
                if (transaction == null)
                    indirectTransaction.Abort();
                throw;
            }
            finally
            {
                if (transaction == null)
                    indirectTransaction.FinalizeTransaction();
            }
        }

        #region Violations

        /// <summary>
        /// Merges one violation kind into the employee's list by calculated date. If a row with the
        /// same CalculatedDate exists, only that row's flag for the kind is set to true and no row
        /// is added. Otherwise a copy of latestViolation without flags is added with just that flag
        /// set. For example, a list holding a row dated the 10th plus a carried violation dated the
        /// 3rd ends up with two rows, so the result can hold dates before the requested start.
        /// Unlisted enum values throw ArgumentOutOfRangeException.
        /// </summary>
        private void AddOrUpdateViolationRow(List<AmlCalculationViolationsCargo> weaViolationsInPeriod, AmlCalculationViolationsCargo latestViolation, AMLViolationTypeEnum violationType)
        {
            if (weaViolationsInPeriod.Exists(x => x.CalculatedDate == latestViolation.CalculatedDate))
            {
                var existing = weaViolationsInPeriod.Find(x => x.CalculatedDate == latestViolation.CalculatedDate);
                switch (violationType)
                {
                    case AMLViolationTypeEnum.Overtime52Weeks:
                        existing.ViolationOvertime52Weeks = true;
                        break;
                    case AMLViolationTypeEnum.Overtime26Weeks:
                        existing.ViolationOvertime26Weeks = true;
                        break;
                    case AMLViolationTypeEnum.WeeksAverage26:
                        existing.Violation26WeeksAverage = true;
                        break;
                    case AMLViolationTypeEnum.WeeksAverage52:
                        existing.Violation52WeeksAverage = true;
                        break;
                    case AMLViolationTypeEnum.Overtime4Weeks:
                        existing.ViolationOvertime4Weeks = true;
                        break;
                    case AMLViolationTypeEnum.Overtime1Week:
                        existing.ViolationOvertime1Week = true;
                        break;
                    case AMLViolationTypeEnum.WorkhoursWeek:
                        existing.ViolationWorkhoursWeek = true;
                        break;
                    case AMLViolationTypeEnum.Workhours8WeeksAverage:
                        existing.ViolationWorkhours8WeeksAverage = true;
                        break;
                    default:
                        throw new ArgumentOutOfRangeException(nameof(violationType), violationType, null);
                }
            }
            else
            {
                // The copy has no violation flags assigned, so a source row that had several flags
                // contributes only the one kind being merged here.
                var newViolation = CreateNewWithoutViolations(latestViolation);
                switch (violationType)
                {
                    case AMLViolationTypeEnum.Overtime52Weeks:
                        newViolation.ViolationOvertime52Weeks = true;
                        break;
                    case AMLViolationTypeEnum.Overtime26Weeks:
                        newViolation.ViolationOvertime26Weeks = true;
                        break;
                    case AMLViolationTypeEnum.WeeksAverage26:
                        newViolation.Violation26WeeksAverage = true;
                        break;
                    case AMLViolationTypeEnum.WeeksAverage52:
                        newViolation.Violation52WeeksAverage = true;
                        break;
                    case AMLViolationTypeEnum.Overtime4Weeks:
                        newViolation.ViolationOvertime4Weeks = true;
                        break;
                    case AMLViolationTypeEnum.Overtime1Week:
                        newViolation.ViolationOvertime1Week = true;
                        break;
                    case AMLViolationTypeEnum.WorkhoursWeek:
                        newViolation.ViolationWorkhoursWeek = true;
                        break;
                    case AMLViolationTypeEnum.Workhours8WeeksAverage:
                        newViolation.ViolationWorkhours8WeeksAverage = true;
                        break;
                    default:
                        throw new ArgumentOutOfRangeException(nameof(violationType), violationType, null);
                }

                // The new row goes to the end of the list; the final sort in
                // ListEmployeeCalculatedViolations puts it in date order.
                weaViolationsInPeriod.Add(newViolation);
            }
        }

        /// <summary>
        /// Unhandled breaches are always carried forward. Handled ones are carried forward only
        /// when includeResolved is true.
        /// </summary>
        private void AddPastViolation26Or52WeeksOvertimeIfAny(AmlCalculationViolationsCargo latestViolation, List<AmlCalculationViolationsCargo> weaViolationsInPeriod, AMLSetupCargo setup, bool includeResolved)
        {
            // The flag set depends on this setup test, not on which overtime flag the caller
            // matched: a 26-week setup always records Overtime26Weeks, any other records
            // Overtime52Weeks.
            bool weeks26setup = AMLCalculator.WeaCalculatorHelper.Is26WeeksPeriod(setup);
            if (latestViolation == null)
            {
                return;
            }

            // A null HandledDateTime marks the violation as unhandled.
            if (!latestViolation.HandledDateTime.HasValue)
            {
                AddOrUpdateViolationRow(weaViolationsInPeriod, latestViolation, weeks26setup ? AMLViolationTypeEnum.Overtime26Weeks : AMLViolationTypeEnum.Overtime52Weeks);
            }
            else if (includeResolved)
            {
                AddOrUpdateViolationRow(weaViolationsInPeriod, latestViolation, weeks26setup ? AMLViolationTypeEnum.Overtime26Weeks : AMLViolationTypeEnum.Overtime52Weeks);
            }
        }

        /// <summary>
        /// Same carry-forward rule as the overtime helper. For the average kinds, a 26-week setup
        /// records WeeksAverage26 and any other setup records WeeksAverage52, whichever average
        /// flag the caller matched.
        /// </summary>
        private void AddPastViolation26Or52WeeksAverageIfAny(AmlCalculationViolationsCargo latestViolation, List<AmlCalculationViolationsCargo> weaViolationsInPeriod, AMLSetupCargo setup, bool includeResolved)
        {
            bool weeks26setup = AMLCalculator.WeaCalculatorHelper.Is26WeeksPeriod(setup);
            if (latestViolation == null)
            {
                return;
            }

            if (!latestViolation.HandledDateTime.HasValue)
            {
                AddOrUpdateViolationRow(weaViolationsInPeriod, latestViolation, weeks26setup ? AMLViolationTypeEnum.WeeksAverage26 : AMLViolationTypeEnum.WeeksAverage52);
            }
            else if (includeResolved)
            {
                AddOrUpdateViolationRow(weaViolationsInPeriod, latestViolation, weeks26setup ? AMLViolationTypeEnum.WeeksAverage26 : AMLViolationTypeEnum.WeeksAverage52);
            }
        }

        /// <summary>
        /// Carries an earlier 4-week overtime violation into the list if it is unhandled, or if it
        /// is handled and includeResolved is true.
        /// </summary>
        private void AddPastViolation4WeeksOvertimeIfAny(AmlCalculationViolationsCargo latestViolation, List<AmlCalculationViolationsCargo> weaViolationsInPeriod, bool includeResolved)
        {
            if (latestViolation == null)
            {
                return;
            }

            if (!latestViolation.HandledDateTime.HasValue)
            {
                AddOrUpdateViolationRow(weaViolationsInPeriod, latestViolation, AMLViolationTypeEnum.Overtime4Weeks);
            }
            else if (includeResolved)
            {
                AddOrUpdateViolationRow(weaViolationsInPeriod, latestViolation, AMLViolationTypeEnum.Overtime4Weeks);
            }
        }

        /// <summary>
        /// Carries an earlier 1-week overtime violation into the list under the same
        /// handled/includeResolved rule.
        /// </summary>
        private void AddPastViolation1WeekOvertimeIfAny(AmlCalculationViolationsCargo latestViolation, List<AmlCalculationViolationsCargo> weaViolationsInPeriod, bool includeResolved)
        {
            if (latestViolation == null)
            {
                return;
            }

            if (!latestViolation.HandledDateTime.HasValue)
            {
                AddOrUpdateViolationRow(weaViolationsInPeriod, latestViolation, AMLViolationTypeEnum.Overtime1Week);
            }
            else if (includeResolved)
            {
                AddOrUpdateViolationRow(weaViolationsInPeriod, latestViolation, AMLViolationTypeEnum.Overtime1Week);
            }
        }

        /// <summary>
        /// Carries an earlier weekly work-hours violation into the list under the same
        /// handled/includeResolved rule.
        /// </summary>
        private void AddPastViolation1WeekWorkhoursIfAny(AmlCalculationViolationsCargo latestViolation, List<AmlCalculationViolationsCargo> weaViolationsInPeriod, bool includeResolved)
        {
            if (latestViolation == null)
            {
                return;
            }

            if (!latestViolation.HandledDateTime.HasValue)
            {
                AddOrUpdateViolationRow(weaViolationsInPeriod, latestViolation, AMLViolationTypeEnum.WorkhoursWeek);
            }
            else if (includeResolved)
            {
                AddOrUpdateViolationRow(weaViolationsInPeriod, latestViolation, AMLViolationTypeEnum.WorkhoursWeek);
            }
        }

        /// <summary>
        /// Carries an earlier 8-week work-hours average violation into the list under the same
        /// handled/includeResolved rule.
        /// </summary>
        private void AddPastViolation8WeeksWorkhoursAverageIfAny(AmlCalculationViolationsCargo latestViolation, List<AmlCalculationViolationsCargo> weaViolationsInPeriod, bool includeResolved)
        {
            if (latestViolation == null)
            {
                return;
            }

            if (!latestViolation.HandledDateTime.HasValue)
            {
                AddOrUpdateViolationRow(weaViolationsInPeriod, latestViolation, AMLViolationTypeEnum.Workhours8WeeksAverage);
            }
            else if (includeResolved)
            {
                AddOrUpdateViolationRow(weaViolationsInPeriod, latestViolation, AMLViolationTypeEnum.Workhours8WeeksAverage);
            }
        }

        /// <summary>
        /// Lists calculated violations
        /// </summary>
        /// <param name="employeeIdList">Employee ID list</param>
        /// <param name="dates">DateTime interval</param>
        /// <param name="includeResolved">Include already validated inputs</param>
        /// <returns>List of relevant violations</returns>
        public List<AmlCalculationViolationsCargo> ListEmployeeCalculatedViolations(List<int> employeeIdList, DateTimeInterval dates, bool includeResolved)
        {
            // A null transaction lets TransactionWrapper decide how the read is wrapped.
            return ListEmployeeCalculatedViolations(employeeIdList, dates, includeResolved, null);
        }

        [Log]
        internal List<AmlCalculationViolationsCargo> ListEmployeeCalculatedViolations(List<int> employeeIdList, DateTimeInterval dates, bool includeResolved, ITransactionHelper transaction)
        {
            var violationsToReturn = new List<AmlCalculationViolationsCargo>();

            // An interval that ends before it starts returns an empty list without any database
            // read. An interval whose start equals its end still runs the full search.
            if (dates.End < dates.Start)
            {
                Log.TraceExit(violationsToReturn);
                return violationsToReturn;
            }
                

            DataHelper.TransactionWrapper(transaction, t =>
            {
                /* The following could seem superflous, but it is done to keep the percentage count correct.
                 * If a 26 week overtime is violated for a week but no longer violated 4 weeks in, the 26 week
                 * violation will be count as 0 for the 4 week period as they are technically incorporated.
                 * Thus, by default we gather all violations from 366 days back even though the specified input
                 * is shorter than this. */
                var calcSearchRange = new DateTimeInterval(dates.Start.AddDays(-366), dates.End);
                var violations = _sqlDb.ListEmployeeCalculatedViolations(employeeIdList, calcSearchRange, t);
                // Rows dated before dates.Start are only candidates for carrying forward, while
                // rows dated on or after it form the returned period. Both are deferred queries
                // over the same result and are filtered again for each employee.
                var violationsInRange = violations.Where(x => x.CalculatedDate < dates.Start);
                var violationsInPeriod = violations.Where(x => x.CalculatedDate >= dates.Start);
                // Setups are resolved once for all employees on the interval's first day, so a
                // setup change later in the interval does not affect the windows computed below.
                var setupsForEmps = GetSetupsOnFirstDayForEmployees(employeeIdList, dates.Start, t);

                foreach (var emp in employeeIdList)
                {
                    // Every id in employeeIdList gets an entry from
                    // GetSetupsOnFirstDayForEmployees, so this lookup does not miss. A duplicate
                    // id makes that method's Dictionary.Add throw first.
                    var setup = setupsForEmps[emp];
                    // ToList gives a per-employee list that the AddPastViolation helpers can
                    // append to without touching the shared query.
                    var weaViolationsInPeriod = violationsInPeriod.Where(x => x.EmployeeId == emp).ToList();
                    var weaViolationsInRange = violationsInRange.Where(x => x.EmployeeId == emp).ToList();

                    // The 26/52-week checks below only carry forward earlier violations dated on
                    // or after the start of the long period that contains dates.Start.
                    var startOfPeriod = AMLCalculator.WeaCalculatorHelper.GetStartOf26Or52WeeksPeriod(setup, dates.Start);
                    // A kind is only carried forward when no row in the requested period already
                    // has that flag.
                    if (!weaViolationsInPeriod.Exists(x => x.ViolationOvertime26Weeks))
                    {
                        // This takes the most recent earlier row in the long period with the flag
                        // set, or null when there is none; the helper returns immediately on null.
                        var latestViolation = (from violation in weaViolationsInRange where violation.CalculatedDate >= startOfPeriod && violation.ViolationOvertime26Weeks orderby violation.CalculatedDate descending select violation).FirstOrDefault();
                        AddPastViolation26Or52WeeksOvertimeIfAny(latestViolation, weaViolationsInPeriod, setup, includeResolved);
                    }

                    if (!weaViolationsInPeriod.Exists(x => x.ViolationOvertime52Weeks))
                    {
                        var latestViolation = (from violation in weaViolationsInRange where violation.CalculatedDate >= startOfPeriod && violation.ViolationOvertime52Weeks orderby violation.CalculatedDate descending select violation).FirstOrDefault();
                        AddPastViolation26Or52WeeksOvertimeIfAny(latestViolation, weaViolationsInPeriod, setup, includeResolved);
                    }

                    if (!weaViolationsInPeriod.Exists(x => x.Violation26WeeksAverage))
                    {
                        var latestViolation = (from violation in weaViolationsInRange where violation.CalculatedDate >= startOfPeriod && violation.Violation26WeeksAverage orderby violation.CalculatedDate descending select violation).FirstOrDefault();
                        AddPastViolation26Or52WeeksAverageIfAny(latestViolation, weaViolationsInPeriod, setup, includeResolved);
                    }

                    if (!weaViolationsInPeriod.Exists(x => x.Violation52WeeksAverage))
                    {
                        var latestViolation = (from violation in weaViolationsInRange where violation.CalculatedDate >= startOfPeriod && violation.Violation52WeeksAverage orderby violation.CalculatedDate descending select violation).FirstOrDefault();
                        AddPastViolation26Or52WeeksAverageIfAny(latestViolation, weaViolationsInPeriod, setup, includeResolved);
                    }

                    // The shorter windows are each anchored at the period that contains
                    // dates.Start, so only the window in force on the first day can be carried
                    // forward.
                    startOfPeriod = AMLCalculator.WeaCalculatorHelper.GetStartOf4WeeksPeriod(setup, dates.Start);
                    // Adding 27 days gives a 28-day window: a window starting on day 1 ends on day
                    // 28.
                    var endOfPeriod = startOfPeriod.AddDays(27);
                    // The date bound means a 4-week violation that falls in a later window inside
                    // the requested interval does not stop the current window's earlier violation
                    // from being carried forward.
                    if (!weaViolationsInPeriod.Exists(x => x.ViolationOvertime4Weeks && x.CalculatedDate <= endOfPeriod))
                    {
                        var latestViolation = (from violation in weaViolationsInRange where violation.CalculatedDate.IsBetween(startOfPeriod, endOfPeriod) && violation.ViolationOvertime4Weeks orderby violation.CalculatedDate descending select violation).FirstOrDefault();
                        AddPastViolation4WeeksOvertimeIfAny(latestViolation, weaViolationsInPeriod, includeResolved);
                    }

                    startOfPeriod = AMLCalculator.WeaCalculatorHelper.GetStartOfCurrentWeek(setup, dates.Start);
                    // Adding 6 days gives a 7-day week; the work-hours check below uses the same
                    // week bounds.
                    endOfPeriod = startOfPeriod.AddDays(6);
                    if (!weaViolationsInPeriod.Exists(x => x.ViolationOvertime1Week && x.CalculatedDate <= endOfPeriod))
                    {
                        var latestViolation = (from violation in weaViolationsInRange where violation.CalculatedDate.IsBetween(startOfPeriod, endOfPeriod) && violation.ViolationOvertime1Week orderby violation.CalculatedDate descending select violation).FirstOrDefault();
                        AddPastViolation1WeekOvertimeIfAny(latestViolation, weaViolationsInPeriod, includeResolved);
                    }

                    // This check uses the same week window as the 1-week overtime check above,
                    // because startOfPeriod and endOfPeriod are not reset in between.
                    if (!weaViolationsInPeriod.Exists(x => x.ViolationWorkhoursWeek && x.CalculatedDate <= endOfPeriod))
                    {
                        var latestViolation = (from violation in weaViolationsInRange where violation.CalculatedDate.IsBetween(startOfPeriod, endOfPeriod) && violation.ViolationWorkhoursWeek orderby violation.CalculatedDate descending select violation).FirstOrDefault();
                        AddPastViolation1WeekWorkhoursIfAny(latestViolation, weaViolationsInPeriod, includeResolved);
                    }

                    // The last argument asks for an 8-week period containing dates.Start, which
                    // matches the 8-week average flag checked below.
                    startOfPeriod = AMLCalculator.WeaCalculatorHelper.GetStartOfCurrentPeriod(setup, dates.Start, 8);
                    // Adding 55 days gives a 56-day (8-week) window; a window starting on day 1
                    // ends on day 56.
                    endOfPeriod = startOfPeriod.AddDays(55);
                    if (!weaViolationsInPeriod.Exists(x => x.ViolationWorkhours8WeeksAverage && x.CalculatedDate <= endOfPeriod))
                    {
                        var latestViolation = (from violation in weaViolationsInRange where violation.CalculatedDate.IsBetween(startOfPeriod, endOfPeriod) && violation.ViolationWorkhours8WeeksAverage orderby violation.CalculatedDate descending select violation).FirstOrDefault();
                        AddPastViolation8WeeksWorkhoursAverageIfAny(latestViolation, weaViolationsInPeriod, includeResolved);
                    }

                    // The employee's rows, including any carried-forward rows, are added in the
                    // order they were built; sorting happens once at the end.
                    violationsToReturn.AddRange(weaViolationsInPeriod);
                }
            });

            // Rows from all employees are merged by date. OrderBy is stable, so rows with the same
            // date keep the order of employeeIdList.
            return violationsToReturn.OrderBy(x => x.CalculatedDate).ToList();
        }
        #endregion

        /// <summary>
        /// For all employees tries to find the setup defined on the specified date, otherwise uses the default setup
        /// </summary>
        /// <param name="employeeIdList">Employee list</param>
        /// <param name="date">Date specified</param>
        /// <param name="transaction">Transaction object</param>
        private Dictionary<int, AMLSetupCargo> GetSetupsOnFirstDayForEmployees(List<int> employeeIdList, DateTime date, ITransactionHelper transaction)
        {
            // Every employee ends up with exactly one entry, either their own setup or the default
            // one.
            var regList = new Dictionary<int, AMLSetupCargo>();

            // Employees with no setup row on the date, or whose setup id is not among all setups,
            // get the default setup.
            var setups = ListSetupForEmployeesOnFirstDate(employeeIdList, date, transaction);
            // Keyed by SetupId; ToDictionary throws if two setups share an id.
            var allSetups = _setupService.ListAllAmlSetups(transaction).ToDictionary(x => x.SetupId, x => x);

            foreach (var emp in employeeIdList)
            {
                // setups maps each employee id to a setup id. Both lookups must succeed, otherwise
                // the branch below assigns the default.
                if (setups.ContainsKey(emp) && allSetups.ContainsKey(setups[emp]))
                {
                    regList.Add(emp, allSetups[setups[emp]]);
                }
                else
                {
                    // GetDefaultSetup picks from the same dictionary. An employee whose setup id
                    // is unknown is treated the same as an employee with no setup row.
                    regList.Add(emp, AMLCalculator.WeaCalculatorHelper.GetDefaultSetup(allSetups));
                }
            }

            return regList;
        }

        /// <summary>
        /// List setups for employees on first date
        /// </summary>
        /// <param name="employeeIdList">Employee list</param>
        /// <param name="date">Selected date</param>
        public Dictionary<int, int> ListSetupForEmployeesOnFirstDate(List<int> employeeIdList, DateTime date)
        {
            return ListSetupForEmployeesOnFirstDate(employeeIdList, date, null);
        }

        [Log]
        internal Dictionary<int, int> ListSetupForEmployeesOnFirstDate(List<int> employeeIdList, DateTime date, ITransactionHelper transaction)
        {
            var amlViolationsList = new Dictionary<int, int>();

            DataHelper.TransactionWrapper(transaction, t =>
            {
                // The dictionary created above is replaced by the data-layer result, so employees
                // without a setup on the date have no key.
                amlViolationsList = _sqlDb.ListSetupForEmployeesOnFirstDate(employeeIdList, date, t);
            });

            return amlViolationsList;
        }

        /// <summary>
        /// Aml accumulations
        /// </summary>
        /// <param name="employees">List of employees</param>
        /// <param name="date">Start date</param>
        public Dictionary<int, AmlAccumulatedSumsCargo> GetWeaResultsFromSpecificDate(List<int> employees, DateTime date)
        {
            return GetWeaResultsFromSpecificDate(employees, date, null);
        }

        [Log]
        public Dictionary<int, AmlAccumulatedSumsCargo> GetWeaResultsFromSpecificDate(List<int> employees, DateTime date, ITransactionHelper transaction)
        {
            // The result is keyed by date, then by employee id.
            var resultsForDay = new Dictionary<DateTime, Dictionary<int, AmlAccumulatedSumsCargo>>();

            DataHelper.TransactionWrapper(transaction, t =>
            {
                resultsForDay = _weaService.GetAmlAccumulatedSumsForEmployeesInListOnDates(employees, new List<DateTime> { date }, transaction);
            });

            // Flattens the date level into one employee-keyed dictionary. With the single
            // requested date, each employee appears once; ToDictionary would throw if an employee
            // appeared under two dates.
            return resultsForDay.SelectMany(e => e.Value).ToDictionary(kvp => kvp.Key,kvp => kvp.Value);
        }

        /// <summary>
        /// Save approved violations
        /// </summary>
        /// <param name="approvals">Approvals</param>
        /// <param name="comment">Comment</param>
        /// <param name="approvedBy">Approved by</param>
        public void SaveApprovedViolations(List<KeyValuePair<int, DateTime>> approvals, string comment, string approvedBy)
        {
            SaveApprovedViolations(approvals, comment, approvedBy, null);
        }

        /// <summary>
        /// Save approved violations
        /// </summary>
        /// <param name="approvals">Approvals</param>
        /// <param name="comment">Comment</param>
        /// <param name="approvedBy">Approved by</param>
        internal void SaveApprovedViolations(List<KeyValuePair<int, DateTime>> approvals, string comment, string approvedBy, ITransactionHelper transaction)
        {
            // Each approval pairs an employee id (Key) with a violation date (Value).
            Log.TraceEntry(approvals, comment, approvedBy, transaction);
            var indirectTransaction = DataHelper.GetTransactionObject(transaction);

            try
            {
                // A null comment is stored as null, and any other comment is stored trimmed.
                if (comment != null)
                    comment = comment.Trim();

                var toInsert = new List<AmlViolationsHandlingCargo>();
                foreach (var approval in approvals)
                {
                    // The existence check reads stored rows only. An employee/date pair that
                    // appears twice in approvals and has no stored row is queued for insert twice.
                    var existingRow = _sqlDb.CheckIfViolationApprovalExists(approval.Key, approval.Value, indirectTransaction);

                    // HandledDateTime is read from the local clock once per approval, so rows in
                    // one call can carry slightly different times.
                    var toSave = new AmlViolationsHandlingCargo
                    {
                        EmployeeId = approval.Key,
                        HandledByUserId = approvedBy,
                        UserComment = comment,
                        HandledDateTime = DateTime.Now,
                        ViolationDate = approval.Value
                    };

                    // Existing rows are updated straight away inside the loop, while new rows are
                    // collected and inserted together after it.
                    if (existingRow)
                        _sqlDb.UpdateAmlViolationsHandling(toSave, indirectTransaction);
                    else
                        toInsert.Add(toSave);
                }

                // The batch insert is skipped when nothing is new, so an all-update call makes no
                // insert call.
                if (toInsert.Any())
                    _sqlDb.InsertAmlViolationsHandling(toInsert, indirectTransaction);

                Log.TraceExit();
            }
            catch (Exception ex)
            {
                Log.TraceCatch(ex);
                if (transaction == null)
                    indirectTransaction.Abort();
                // Unlike the other methods, this one wraps the error in a new exception with a
                // fixed message; the original is kept as InnerException.
                throw new Exception("Failed to save violations", ex);
            }
            finally
            {
                // Only an owned transaction is finalized, after any abort above.
                if (transaction == null)
                    indirectTransaction.FinalizeTransaction();
            }
        }

        /// <summary>
        /// Helper private method that returns a cargo with some parameters set and where violations are false
        /// </summary>
        /// <param name="b">Calculation cargo</param>
        private AmlCalculationViolationsCargo CreateNewWithoutViolations(AmlCalculationViolationsCargo b)
        {
            // Identity, date, sums, setup and handling fields are copied from b, so a
            // carried-forward row keeps its handled state and comment for includeResolved
            // filtering. The Violation flags are not assigned, and the caller sets the single flag
            // it needs.
            var a = new AmlCalculationViolationsCargo
            {
                EmployeeId = b.EmployeeId,
                PositionId = b.PositionId,
                CalculatedDate = b.CalculatedDate,
                IsFutureSum = b.IsFutureSum,
                OvertimeToday = b.OvertimeToday,
                OvertimeCurrentWeek = b.OvertimeCurrentWeek,
                OvertimeCurrentWeekStipulated = b.OvertimeCurrentWeekStipulated,
                Overtime4Weeks = b.Overtime4Weeks,
                Overtime26Weeks = b.Overtime26Weeks,
                Overtime52Weeks = b.Overtime52Weeks,
                WorkhoursToday = b.WorkhoursToday,
                WorkhoursCurrentWeek = b.WorkhoursCurrentWeek,
                Workhours8WeeksAverageActual = b.Workhours8WeeksAverageActual,
                Workhours26WeeksAverageStipulated = b.Workhours26WeeksAverageStipulated,
                Workhours26WeeksAverage = b.Workhours26WeeksAverage,
                Workhours52WeeksAverageStipulated = b.Workhours52WeeksAverageStipulated,
                Workhours52WeeksAverage = b.Workhours52WeeksAverage,
                SetupId = b.SetupId,
                ViolationDate = b.ViolationDate,
                UserComment = b.UserComment,
                HandledByUserId = b.HandledByUserId,
                HandledDateTime = b.HandledDateTime
            };
            return a;
        }
    }
}
