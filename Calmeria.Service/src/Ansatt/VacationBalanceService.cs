/*
 * Builds vacation balance rows for the given employees in the selected departments and then fills
 * each row's PlannedVacation. The SQL lookup and the planned-vacation step run in one
 * TransactionWrapper call, which shares one transaction helper. Planned vacation is based on
 * absences under the ferie_kode system value over the coming year. Those absences are collected
 * across all of an employee's positions, counted by the absence check service, and reused across
 * rows that share an employee and counting mode.
 */
using MethodBoundaryAspect.Fody.Attributes;
using Calmeria.Cargo;
using Calmeria.Cargo.Ansatt;
using Calmeria.Cargo.DashboardWidgets.WidgetData.VacationBalance;
using Calmeria.Cargo.Fravaer;
using Calmeria.DataAccess.Dashboard.Widget.VacationBalance;
using Calmeria.Service.AbsenceCheck;
using Calmeria.Service.Fravaer;
using Calmeria.Service.Grunndata;
using SupportLibrary;
using SupportLibrary.Data;
using SupportLibrary.Exceptions;
using SupportLibrary.Extensions;
using SupportLibrary.Helpers;
using SupportLibrary.Logging;
using SupportLibrary.SupportLib;
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Dynamic;
using System.Linq;

namespace Calmeria.Service.Ansatt
{
    [Log]
    public class VacationBalanceService
    {
        /// <summary>
        /// Each service instance creates its own collaborators; nothing is injected.
        /// </summary>
        private readonly VacationBalanceSqlDb _sql = new VacationBalanceSqlDb();
        private readonly AbsenceCheckService _absenceCheckService = new AbsenceCheckService();
        private readonly FravaersPlanService _fravaersPlanService = new FravaersPlanService();
        private readonly GrunndataService _grunndataService = new GrunndataService();
        private readonly EmployeeService _employeeService = new EmployeeService();

        public VacationBalanceService() { }

        public List<VacationBalanceResult> GetEmployeesVacationBalance(List<int> employeeId, List<int> selectedDepartments)
        {
            // Passes a null transaction, leaving the choice of transaction to
            // DataHelper.TransactionWrapper.
            return GetEmployeesVacationBalance(employeeId, selectedDepartments, null);
        }

        internal List<VacationBalanceResult> GetEmployeesVacationBalance(List<int> employeeIds, List<int> selectedDepartments, ITransactionHelper transaction)
        {
            // A null or empty list on either side returns an empty list without touching the
            // database.
            if (employeeIds.IsNullOrEmpty() || selectedDepartments.IsNullOrEmpty())
                return new List<VacationBalanceResult>();

            return DataHelper.TransactionWrapper(transaction, t =>
            {
                var result = _sql.ListVacationBalances(employeeIds, selectedDepartments, t);
                PopulatePlannedVacation(result, t);

                return result;
            });
        }


        private void PopulatePlannedVacation(List<VacationBalanceResult> results, ITransactionHelper transaction)
        {
            if (results.IsNullOrEmpty())
                return;

            // If the ferie_kode value is missing or not an integer, PlannedVacation is left as
            // loaded on every row.
            var weekendPlanString = _grunndataService.HentWTSystemVerdi(wtSystemNokkelEnum.ferie_kode, transaction);
            if (string.IsNullOrEmpty(weekendPlanString) || !int.TryParse(weekendPlanString, out var weekendPlanId))
                return;

            // The window starts today and ends one year later, from the same TimeProvider clock.
            var dateInterval = new DateTimeInterval(TimeProvider.CurrentTime.Today(), TimeProvider.CurrentTime.Today().AddYears(1), false);
            var employeeIds = results.Select(r => r.EmployeeId).Distinct().ToList();

            var employeesWithPositions = _employeeService.ListEmployeeCargosWithPositionsFromListOfEmployeeIds(employeeIds, transaction);

            // Employees whose cargo or AllPositions is null are dropped here, so the loop below
            // gives them 0.
            var employeeValidPositions = employeesWithPositions
                .Where(kvp => kvp.Value?.AllPositions != null)
                .ToDictionary(
                    kvp => kvp.Key,
                    kvp => kvp.Value.AllPositions.Select(p => p.PositionId).Distinct().ToList()
                );

            var allPositionIds = employeeValidPositions.Values.SelectMany(x => x).Distinct().ToList();
            // With no positions at all, this returns before the loop, so no row gets
            // PlannedVacation set, not even 0.
            if(allPositionIds.IsNullOrEmpty())
                return;

            var allPlannedVacations = _fravaersPlanService.ListValidPlannedAbsencesByAbsenceCodesAndDateInterval(
                allPositionIds,
                new List<int> { weekendPlanId },
                dateInterval,
                transaction
            ).SortedListOnStartDateOfFravaersPlanCargos();

            // Groups the planned absences by AnsattNr; the loop below looks these groups up by
            // each position id.
            var vacationsByPosition = allPlannedVacations
                .GroupBy(a => a.AnsattNr)
                .ToDictionary(g => g.Key, g => g.ToList());

            // The same employee can appear in several rows, so each employee and counting-mode
            // pair is computed only once.
            var vacationCache = new Dictionary<(int employeeId, bool countInDays), decimal>();

            foreach (var vacation in results)
            {
                var key = (vacation.EmployeeId, vacation.VacationCountedInDays);

                if (vacationCache.TryGetValue(key, out var cached))
                {
                    vacation.PlannedVacation = cached;
                    continue;
                }

                if (!employeeValidPositions.TryGetValue(vacation.EmployeeId, out var validPositionIds) || validPositionIds.IsNullOrEmpty())
                {
                    vacationCache[key] = 0;
                    vacation.PlannedVacation = 0;
                    continue;
                }

                var empVacations = new List<FravaersPlanCargo>();
                foreach (var pid in validPositionIds)
                {
                    if (vacationsByPosition.TryGetValue(pid, out var found))
                    {
                        empVacations.AddRange(found);
                    }
                }

                // Absences merged from several positions are sorted by FraDato again, because
                // appending per-position lists breaks start-date order. For example, lists of 2
                // and 1 absences become one list of 3.
                var plannedVacation = (decimal)_absenceCheckService.CountVacationForWorkingDaysInPeriod(
                    empVacations.OrderBy(a => a.FraDato).ToList(),
                    vacation.VacationCountedInDays,
                    transaction
                );

                vacationCache[key] = plannedVacation;
                vacation.PlannedVacation = plannedVacation;
            }
        }
    }
}
