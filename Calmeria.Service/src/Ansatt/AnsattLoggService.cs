using System;
using System.Collections.Generic;
using Calmeria.Cargo.Ansatt;
using Calmeria.DataAccess.Ansatt;
using SupportLibrary.Data;
using SupportLibrary.SupportLib;

namespace Calmeria.Service.Ansatt
{
    /// <summary>
    /// The employee log: the general notes on a position (AnsattLogg) and the notes on the
    /// deadlines of sick-leave incidents (EmployeeLog). Each call runs in the caller's transaction,
    /// or in one of its own when none is given.
    /// </summary>
    public class AnsattLoggService : AbstractService
    {
        private readonly AnsattLoggSqlDB _ansattLoggSqlDb = new AnsattLoggSqlDB();

        internal void AddAnsattLogg(AnsattLoggCargo ansattLogg, ITransactionHelper transaction)
        {
            DataHelper.TransactionWrapper(transaction, t => _ansattLoggSqlDb.AddAnsattLogg(ansattLogg, t));
        }

        /// <summary>
        /// Deletes the general notes of all positions created in the period and the notes of the
        /// handled warnings postponed to a date in it (deleted before those warnings).
        /// </summary>
        internal void DeleteAnsattLoggBetweenDates(DateTimeInterval dates, ITransactionHelper transaction)
        {
            DeleteAnsattLoggBetweenDates(null, dates, transaction);
        }

        internal void DeleteAnsattLoggBetweenDates(long? positionId, DateTimeInterval dates, ITransactionHelper transaction)
        {
            DataHelper.TransactionWrapper(transaction, t =>
            {
                _ansattLoggSqlDb.DeleteAnsattLoggWarningBetweenDates(positionId, dates, t);
                _ansattLoggSqlDb.DeleteAnsattLoggBetweenDates(positionId, dates, t);
            });
        }

        internal List<AnsattLoggCargo> ListSickLeaveIncidentLog(int employeeId, List<int> sickleaveDeadlines, ITransactionHelper transaction)
        {
            return DataHelper.TransactionWrapper(transaction, t => _ansattLoggSqlDb.ListSickLeaveIncidentLog(employeeId, sickleaveDeadlines, t));
        }

        /// <summary>
        /// Deletes every deadline note of the employee.
        /// </summary>
        internal void DeleteSickLeaveIncidentLog(int employeeId, ITransactionHelper transaction)
        {
            DataHelper.TransactionWrapper(transaction, t => _ansattLoggSqlDb.DeleteEmployeeLog(employeeId, t));
        }

        /// <summary>
        /// Deletes the deadline notes of the incidents lying wholly inside the period, of one
        /// employee, or of all when employeeId is null.
        /// </summary>
        internal void DeleteSickLeaveIncidentLogBetweenDates(int? employeeId, DateTime fromDate, DateTime toDate, ITransactionHelper transaction)
        {
            DataHelper.TransactionWrapper(transaction, t => _ansattLoggSqlDb.DeleteEmployeeLogBetweenDates(employeeId, fromDate, toDate, t));
        }

        internal void DeleteEmployeeLogBySickleaveIncidentId(int sickleaveIncidentId, ITransactionHelper transaction)
        {
            DataHelper.TransactionWrapper(transaction, t => _ansattLoggSqlDb.DeleteEmployeeLogBySickleaveIncidentId(sickleaveIncidentId, t));
        }

        internal void DeleteDeadlineNotesAfterIncidentEnd(int sickLeaveIncidentId, DateTime toDate, ITransactionHelper transaction)
        {
            DataHelper.TransactionWrapper(transaction, t => _ansattLoggSqlDb.DeleteDeadlineNotesAfterIncidentEnd(sickLeaveIncidentId, toDate, t));
        }

        internal void DeleteDeadlineNotesByDeadlineCheckpointId(int checkpointId, ITransactionHelper transaction)
        {
            DataHelper.TransactionWrapper(transaction, t => _ansattLoggSqlDb.DeleteDeadlineNotesByDeadlineCheckpointId(checkpointId, t));
        }

        internal void DeleteDeadlineNotesByEmployeeAndDate(int employeeId, DateTime incidentStartDate, ITransactionHelper transaction)
        {
            DataHelper.TransactionWrapper(transaction, t => _ansattLoggSqlDb.DeleteDeadlineNotesByEmployeeAndDate(employeeId, incidentStartDate, t));
        }
    }
}
