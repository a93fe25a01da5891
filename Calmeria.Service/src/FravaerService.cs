using System;
using System.Collections.Generic;
using System.Linq;
using Calmeria.Cargo;
using Calmeria.Cargo.Ansatt;
using Calmeria.Cargo.Fravaer;
using Calmeria.DataAccess;
using SupportLibrary.Data;
using SupportLibrary.Logging;
using SupportLibrary.SupportLib;

namespace Calmeria.Service
{
    /// <summary>
    /// Absence data behind the calculations: calculated absences, planned absences, the history of
    /// self-declared sick days, and the removal of an employee's absence data. Each call runs in the
    /// caller's transaction, or in one of its own when none is given.
    /// </summary>
    public class FravaerService : AbstractService
    {
        private static readonly ITraceLog Log = LogHelper.GetTraceLogger(typeof(FravaerService));
        private readonly FravaerSqlDB _fravaerSqlDb = new FravaerSqlDB();

        internal DateTime FindFirstDayNotAbsenceCalculated(List<long> positionsList, ITransactionHelper transaction)
        {
            return DataHelper.TransactionWrapper(transaction, t => _fravaerSqlDb.FindFirstDayNotAbsenceCalculated(positionsList, t));
        }

        /// <summary>
        /// The planned absences and the sick leaves (ansatt_avvik) of the positions that overlap the
        /// period, ordered by start date. A planned absence has no percent of its own and is given
        /// as 100 percent; a sick leave keeps its avvik_verdi.
        /// </summary>
        internal List<AnsattPlanlagtFravaerCargo> ListPlanlagteFravaer(List<long> positionsList, DateTime fromDate, DateTime toDate, bool shouldExcludeDeclined, ITransactionHelper transaction)
        {
            return DataHelper.TransactionWrapper(transaction, t => new FravaersPlanSqlDB()
                .ListPlannedAbsences(positionsList, null, new DateTimeInterval(fromDate, toDate), order: "planlagt_fravaer_fra_dato",
                    allowedStatuses: FravaersPlanSqlDB.GetAllowedAbsenceApprovalStatuses(shouldExcludeDeclined), transaction: t)
                .Values.Select(plan => new AnsattPlanlagtFravaerCargo(plan.AnsattNr, plan.FravaerskodeId, 100, plan.FraDato, plan.TilDato))
                .Concat(positionsList.SelectMany(positionId => new AvvikSqlDB().ListAnsattAvvikForPositionInDateRange(positionId, fromDate, toDate, t))
                    .Select(sickLeave => new AnsattPlanlagtFravaerCargo(sickLeave.AnsattNr, sickLeave.AvvikNr, sickLeave.AvvikVerdi, sickLeave.FraDato, sickLeave.TilDato)))
                .OrderBy(absence => absence.FromDate)
                .ToList());
        }

        internal BeregnetFravaerCargo GetPreviousSickLeaveBeforeCurrentSickLeaveStartDate(List<long> positionsIdList, DateTime startDate, List<int> sickAbsenceCodes, ITransactionHelper transaction)
        {
            return DataHelper.TransactionWrapper(transaction, t => _fravaerSqlDb.GetPreviousSickLeaveBeforeCurrentSickLeaveStartDate(positionsIdList, startDate, sickAbsenceCodes, t));
        }

        internal List<BeregnetFravaerCargo> FindAbsenceEndInDateInterval(List<long> positionsIdList, DateTimeInterval dates, List<int> absenceCodes, ITransactionHelper transaction)
        {
            return DataHelper.TransactionWrapper(transaction, t => FravaerSqlDB.FindAbsenceEndInDateInterval(positionsIdList, dates, absenceCodes, t));
        }

        internal List<SelfDeclaredSickHistoryCargo> ListHistoricalSelfDeclaredAbsences(int employeeId, ITransactionHelper transaction)
        {
            return ListHistoricalSelfDeclaredAbsencesForEmployees(new List<int> { employeeId }, transaction);
        }

        internal List<SelfDeclaredSickHistoryCargo> ListHistoricalSelfDeclaredAbsencesForEmployees(List<int> employeeIdList, ITransactionHelper transaction)
        {
            return DataHelper.TransactionWrapper(transaction, t => _fravaerSqlDb.ListHistoricalSelfdeclaredAbsencesForEmployees(employeeIdList, t));
        }

        internal void DeleteHistoricalSelfDeclaredAbsences(int employeeId, ITransactionHelper transaction)
        {
            DataHelper.TransactionWrapper(transaction, t => _fravaerSqlDb.DeleteHistoricalSelfDeclaredAbsences(employeeId, t));
        }

        /// <summary>
        /// Deletes the closed planned absences of the position that lie wholly inside the period,
        /// their approval history first, as it is found through the plans.
        /// </summary>
        internal void SlettAnsattTidsDataPlanlagtFravaer(long positionId, DateTime fromDate, DateTime toDate, ITransactionHelper transaction)
        {
            Log.TraceEntry(positionId, fromDate, toDate, transaction);
            DataHelper.TransactionWrapper(transaction, t =>
            {
                FravaersPlanSqlDB.DeletePlannedAbsenceApprovalHistoryForPositionBetweenDates(positionId, new DateTimeInterval(fromDate, toDate), t);
                _fravaerSqlDb.SlettAnsattTidsDataPlanlagtFravaerByPosition(positionId, fromDate, toDate, t);
            });
        }

        internal void SlettAnsattTidsDataPlanlagtFravaer(DateTime fromDate, DateTime toDate, ITransactionHelper transaction)
        {
            DataHelper.TransactionWrapper(transaction, t =>
            {
                FravaersPlanSqlDB.DeletePlannedAbsenceApprovalHistoryBetweenDates(new DateTimeInterval(fromDate, toDate), t);
                _fravaerSqlDb.SlettAnsattTidsDataPlanlagtFravaer(fromDate, toDate, t);
            });
        }

        internal void SlettAnsattTidsDataFravaer(long positionId, DateTime fromDate, DateTime toDate, ITransactionHelper transaction)
        {
            Log.TraceEntry(positionId, fromDate, toDate, transaction);
            DataHelper.TransactionWrapper(transaction, t => _fravaerSqlDb.SlettAnsattTidsDataFravaerByPosition(positionId, fromDate, toDate, t));
        }

        internal void SlettAnsattTidsDataFravaer(DateTime fromDate, DateTime toDate, ITransactionHelper transaction)
        {
            DataHelper.TransactionWrapper(transaction, t => _fravaerSqlDb.SlettAnsattTidsDataFravaer(fromDate, toDate, t));
        }

        /// <summary>
        /// Whether the employee's sick-child days are shown in hours or in days, as the employee's
        /// sick-child counting decides (through the company for the employee-group setting).
        /// </summary>
        internal VisningsModusEnum GetSickChildCountedInHoursOrDays(int employeeId, int firmNr, ITransactionHelper transaction, EmployeeCargo employeeCargo = null)
        {
            return DataHelper.TransactionWrapper(transaction, t =>
            {
                var employee = employeeCargo ?? new Ansatt.EmployeeService().GetEmployee(employeeId, t);
                return new ResultatService().GetSickChildResult(employee, null, t).Value;
            });
        }
    }
}
