using System;
using System.Collections.Generic;
using System.Linq;
using Calmeria.Cargo;
using Calmeria.Cargo.AML;
using Calmeria.DataAccess;
using SupportLibrary.Data;
using SupportLibrary.Logging;
using SupportLibrary.SupportLib;

namespace Calmeria.Service.AML
{
    /// <summary>
    /// The stored data of the working-hours (AML) calculation: accumulated sums per employee and
    /// day, the employees' AML setups, and the days and registrations the calculation reads. Each
    /// call runs in the caller's transaction, or in one of its own when none is given.
    /// </summary>
    public class AMLService : AbstractService
    {
        private static readonly ITraceLog Log = LogHelper.GetTraceLogger(typeof(AMLService));

        /// <summary>
        /// SaveNewAmlAccumulatedSums takes at most this many rows per call.
        /// </summary>
        private const int MaxSumsPerInsert = 1000;

        private readonly AMLSqlDB _amlSqlDb = new AMLSqlDB();

        public Dictionary<int, DateTime> FindFirstDayNotAmlCalculatedForEachEmployeeInList(List<int> employeeIds)
        {
            return DataHelper.TransactionWrapper(null, t => _amlSqlDb.FindFirstDayNotAmlCalculatedForEachEmployeeInList(employeeIds, t));
        }

        internal DateTime FindFirstDayNotAmlCalculated(ITransactionHelper transaction)
        {
            return DataHelper.TransactionWrapper(transaction, t => _amlSqlDb.FindFirstDayNotAmlCalculated(t));
        }

        public Dictionary<int, List<EmployeeAMLSetupCargo>> ListAmlSetupAssignmentsForEmployeeIds(List<int> employeeIds)
        {
            return ListAmlSetupAssignmentsForEmployeeIds(employeeIds, null);
        }

        internal Dictionary<int, List<EmployeeAMLSetupCargo>> ListAmlSetupAssignmentsForEmployeeIds(List<int> employeeIds, ITransactionHelper transaction)
        {
            return DataHelper.TransactionWrapper(transaction, t => _amlSqlDb.ListAmlSetupAssignmentsForEmployeeIds(employeeIds, t));
        }

        public Dictionary<int, AmlAccumulatedSumsCargo> GetLatestCalculatedAmlResultsForEmployees(List<int> employeeIdList)
        {
            return DataHelper.TransactionWrapper(null, t => _amlSqlDb.GetLatestCalculatedAmlResultsForEmployees(employeeIdList, t));
        }

        internal Dictionary<DateTime, AmlAccumulatedSumsCargo> GetAmlAccumulatedSumsForEmployeesBetweenDates(int employeeId, DateTimeInterval dates, ITransactionHelper transaction)
        {
            return DataHelper.TransactionWrapper(transaction, t => _amlSqlDb.GetAmlAccumulatedSumsForEmployeesBetweenDates(employeeId, dates, t));
        }

        internal Dictionary<DateTime, AmlAccumulatedSumsCargo> GetAmlAccumulatedSumsForEmployeesBetweenDatesForSetup(int employeeId, int setupId, DateTime startDate, ITransactionHelper transaction)
        {
            return DataHelper.TransactionWrapper(transaction, t => _amlSqlDb.GetAmlAccumulatedSumsForEmployeesBetweenDatesForSetup(employeeId, setupId, startDate, t));
        }

        internal Dictionary<DateTime, Dictionary<int, AmlAccumulatedSumsCargo>> GetAmlAccumulatedSumsForEmployeesInListOnDates(List<int> employeeIdList, List<DateTime> dateList, ITransactionHelper transaction)
        {
            return DataHelper.TransactionWrapper(transaction, t => _amlSqlDb.GetAmlAccumulatedSumsForEmployeesInListOnDates(employeeIdList, dateList, t));
        }

        /// <summary>
        /// The stored sums of the employees on every day from fromDate to toDate, both included,
        /// keyed by date and then by employee.
        /// </summary>
        internal Dictionary<DateTime, Dictionary<int, AmlAccumulatedSumsCargo>> GetAmlAccumulatedSumsForEmployeesInListBetweenDates(List<int> employeeIdList, DateTime fromDate, DateTime toDate, ITransactionHelper transaction)
        {
            var dates = new List<DateTime>();
            for (var date = fromDate.Date; date <= toDate.Date; date = date.AddDays(1))
            {
                dates.Add(date);
            }
            return GetAmlAccumulatedSumsForEmployeesInListOnDates(employeeIdList, dates, transaction);
        }

        internal List<AnsattDatoResultaterCargo> ListResultsForPositions(List<long> positionsList, DateTimeInterval dates, ITransactionHelper transaction)
        {
            return DataHelper.TransactionWrapper(transaction, t => _amlSqlDb.ListAmlResultsForPositions(positionsList, dates, t));
        }

        internal List<RegistreringCargo> ListInAndOutRegistrationsBetweenDates(List<long> positionsList, DateTimeInterval dates, ITransactionHelper transaction)
        {
            return DataHelper.TransactionWrapper(transaction, t => _amlSqlDb.ListInAndOutRegistrationsBetweenDates(positionsList, dates, t));
        }

        internal EmployeeAMLSetupCargo GetCurrentEmployeeAmlSetup(int employeeId, DateTime date, ITransactionHelper transaction)
        {
            return DataHelper.TransactionWrapper(transaction, t => _amlSqlDb.GetCurrentEmployeeAmlSetup(employeeId, date, t));
        }

        internal Dictionary<int, List<EmployeeAMLSetupCargo>> GetCurrentAmlSetupsForEmployees(List<long> positionIds, DateTime date, ITransactionHelper transaction)
        {
            return DataHelper.TransactionWrapper(transaction, t => _amlSqlDb.GetCurrentAmlSetupsForEmployees(positionIds, date, t));
        }

        /// <summary>
        /// Stores a new calculation of the employee: the stored sums from the first calculated day
        /// on are replaced by the new ones, and the days are marked as AML calculated.
        /// </summary>
        internal void SaveAMLSumsForEmployee(int employeeId, List<AmlAccumulatedSumsCargo> amlResults, ITransactionHelper transaction)
        {
            Log.TraceEntry(employeeId, transaction);
            if (amlResults == null || amlResults.Count == 0)
            {
                return;
            }
            DataHelper.TransactionWrapper(transaction, t =>
            {
                var firstDate = amlResults.Min(sums => sums.CalculatedDate);
                _amlSqlDb.DeleteAmlCalculatedSums(employeeId, firstDate, t);
                for (var index = 0; index < amlResults.Count; index += MaxSumsPerInsert)
                {
                    _amlSqlDb.SaveNewAmlAccumulatedSums(amlResults.Skip(index).Take(MaxSumsPerInsert).ToList(), t);
                }
                foreach (var positionSums in amlResults.GroupBy(sums => sums.PositionId))
                {
                    _amlSqlDb.SetAmlIsCalculated(new List<long> { positionSums.Key }, positionSums.Min(sums => sums.CalculatedDate), positionSums.Max(sums => sums.CalculatedDate), t);
                }
            });
        }

        public void DeleteAmlCalculatedSums(int employeeId, DateTime date)
        {
            DeleteAmlCalculatedSums(employeeId, date, null);
        }

        internal void DeleteAmlCalculatedSums(int employeeId, DateTime date, ITransactionHelper transaction)
        {
            DataHelper.TransactionWrapper(transaction, t => _amlSqlDb.DeleteAmlCalculatedSums(employeeId, date, t));
        }

        /// <summary>
        /// Deletes the position's sums up to the date (fromStart) or from the date on, as the other
        /// position data is deleted.
        /// </summary>
        internal void DeleteAmlCalculatedSumsByPositionId(long positionId, DateTime date, bool fromStart, ITransactionHelper transaction)
        {
            var (fromDate, toDate) = RangeFromPoint(date, fromStart);
            DataHelper.TransactionWrapper(transaction, t => _amlSqlDb.DeleteAmlCalculatedSumsByPositionId(positionId, fromDate, toDate, t));
        }

        internal void DeleteAllAmlCalculatedSums(int employeeId, ITransactionHelper transaction)
        {
            DataHelper.TransactionWrapper(transaction, t => _amlSqlDb.DeleteAllAmlCalculatedSums(employeeId, t));
        }

        internal void DeleteAmlSumsBySetupId(int setupId, ITransactionHelper transaction)
        {
            DataHelper.TransactionWrapper(transaction, t => _amlSqlDb.DeleteAmlSumsBySetupId(setupId, t));
        }

        /// <summary>
        /// Moves the sums up to the point (moveFromStart) or from the point on to the new position,
        /// over the same range as the position's other data.
        /// </summary>
        internal void UpdatePositionIdOnCalculatedSums(long oldPositionId, long newPositionId, DateTime point, bool moveFromStart, ITransactionHelper transaction)
        {
            var (startDate, endDate) = RangeFromPoint(point, moveFromStart);
            DataHelper.TransactionWrapper(transaction, t => _amlSqlDb.UpdatePositionIdOnCalculatedSums(oldPositionId, newPositionId, startDate, endDate, t));
        }

        private static (DateTime, DateTime) RangeFromPoint(DateTime point, bool fromStart)
        {
            return fromStart
                ? (PublicConstants.DATETIME_MINVALUE_FOR_WINTID(), point)
                : (point, PublicConstants.DATETIME_MAXVALUE_FOR_WINTID());
        }
    }
}
