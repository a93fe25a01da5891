/*
 * Builds the data behind absence statistics per firm or per department. One setup method stores a
 * report cargo naming the chosen units, grouping and absence setup. A data-map method loads, for
 * the whole period at once, the employees, day results for two category lists, and summed work-day
 * lengths. The public firm method runs both inside one transaction, then reruns the per-firm
 * calculation for each monthly slice against that shared map. It collects the non-zero summary
 * percentages and resets the changing report state between months.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using Calmeria.Cargo;
using Calmeria.DataAccess;
using System.Web;
using SupportLibrary.Data;
using SupportLibrary.Extensions;
using SupportLibrary.Logging;
using SupportLibrary.SupportLib;
using SupportLibrary.Helpers;
using Calmeria.Cargo.Felles;
using Calmeria.Cargo.Rapportering.AbsenceStatistics;

namespace Calmeria.Service.Rapportering.AbsenceStatistics
{
    public partial class AbsenceStatisticsReport : RapportBase
    {
        private static readonly ITraceLog Log = LogHelper.GetTraceLogger(typeof(AbsenceStatisticsReport));
        /// <summary>
        /// Returns one row per firm and month whose absence percentage is non-zero, so a month with
        /// no absence for a firm produces no row for it.
        /// </summary>
        [Log]
        public List<AbsenceStatisticsFirmResult> GenerateFirmReportDataForIntervalsSplitByMonth(string userId, List<int> selectedFirms, int absenceSetupId, DateTime start, DateTime end, ITransactionHelper transaction)
        {
            return DataHelper.TransactionWrapper(transaction, t =>
                {
                    // The cargo must be stored before the cast below reads ReportCargo back, and
                    // it is stored before InitializeReport runs.
                    SetFirmReportDataForIntervalSplittingType(userId, selectedFirms, absenceSetupId, start, end, t);
                    InitializeReport(t);
                    List<DateTimeInterval> intervals = DateTimeHelper.SplitIntervalIntoMonthlySegments(start, end);
                    FravaersStatistikkCargo cargo = ReportCargo as FravaersStatistikkCargo;
                    // Result rows carry only the group name, so firm ids are found by lower-cased,
                    // trimmed name. Two selected firms whose names differ only by case or
                    // surrounding spaces make ToDictionary throw.
                    var firmNameIdMap = cargo.FirmList.KeyValueDictionary
                                    .ToDictionary(x => x.Value.ToLowerInvariant().Trim(), x => x.Key);

                    List<AbsenceStatisticsFirmResult> results = new List<AbsenceStatisticsFirmResult>();
                    // Loaded once for the full start-to-end range. Every monthly pass reads from
                    // this same map instead of querying again.
                    var dataMap = GenerateFirmDataMap(userId, selectedFirms, start, end, t);
                    foreach (var interval in intervals)
                    {
                        CreateAbsenceStatisticsAsSimplifiedPerFirm(interval, dataMap, t);
                        // Keeps only finished summary rows and drops those whose percentage equals
                        // zero within tolerance. The percentage is rounded to two decimals, so
                        // 4.1267 becomes 4.13. A group name missing from the lookup throws
                        // KeyNotFoundException.
                        var result = ResultCargoList.Where(x => !x.IsNewGroup && x.IsSummaryGroup).ToList()
                                                                .Where(x => !x.ProsentVarighet1.IsEqualToWithinTolerance(0, null)).ToList()
                                                                .Select(x => new AbsenceStatisticsFirmResult()
                                                                {
                                                                    AbsencePercentage = Math.Round(x.ProsentVarighet1, 2),
                                                                    FirmName = x.Gruppering,
                                                                    FirmId = firmNameIdMap[x.Gruppering.ToLowerInvariant().Trim()],
                                                                    DataInterval = interval
                                                                }).ToList();
                        results.AddRange(result);
                        // Called only after this month's rows are copied into results, so the
                        // reset cannot lose them before the next slice is calculated.
                        ResetReportDataThatChanges();
                    }

                    return results;
                });
        }

        /// <summary>
        /// Department variant of the data map: departments go in the department slot and the firm
        /// slot stays null.
        /// </summary>
        private AbsenceStatisticsDataMap GenerateDataMap(string userId, List<int> selectedDepartments, DateTime start, DateTime end, ITransactionHelper t)
        {
            var queryInterval = new DateTimeInterval(start, end);
            // Both ends of the birth-date range are the same minimum value.
            var birthDateFromTo = new DateTimeInterval(PublicConstants.DATETIME_MINVALUE_FOR_WINTID(), PublicConstants.DATETIME_MINVALUE_FOR_WINTID());
            // Ages 0 to 100 are passed as the age bounds.
            var employeeGroupMap = _sqlDb.ListAllEmployeesGenderGroupAge(_allGenders, userId, queryInterval, selectedDepartments, null, null, birthDateFromTo, 0, 100, t); // note that minAge/maxAge aren't in use right now.
            var oppsettService = new OppsettService();
            // This direct cast throws InvalidCastException if the stored setup is not a
            // FravaerOppsettCargo.
            var oppsettCargo = (FravaerOppsettCargo)oppsettService.HentOppsett(oppsettCargoTypeEnum.Fravaer, _reportSelectionCargo.OppsettId, t);
            // Null when no filtered position categories exist, and then passed on to the queries
            // as null.
            var positionCategoryList = _reportSelectionCargo.PositionCategoryListFiltered?.Keys.ToList();

            // The same query runs twice, differing only in category list: first the setup's
            // KategoriOppsettListe keys, then its IkkeTimeverkListe keys. A null list is passed as
            // null.
            var dayResultsForWorkIncludedCategories = _sqlDb.ListDayResultsMapForDepartmentsOrFirmsInInterval(userId, queryInterval, selectedDepartments, null, positionCategoryList, oppsettCargo.KategoriOppsettListe?.Keys.ToList(), birthDateFromTo, t);
            var dayResultsForWorkCategoriesToExclude = _sqlDb.ListDayResultsMapForDepartmentsOrFirmsInInterval(userId, queryInterval, selectedDepartments, null, positionCategoryList, oppsettCargo.IkkeTimeverkListe?.Keys.ToList(), birthDateFromTo, t);
            var workDayInfo = ListWorkDayInfoMap(userId, queryInterval, selectedDepartments, null, positionCategoryList, birthDateFromTo, t);

            return new AbsenceStatisticsDataMap()
            {
                EmployeeDataMap = employeeGroupMap,
                DayResultsForWorkIncludedCategories = dayResultsForWorkIncludedCategories,
                DayResultsForWorkCategoriesToNotInclude = dayResultsForWorkCategoriesToExclude,
                WorkDayInfoMap = workDayInfo
            };
        }

        /// <summary>
        /// Matches GenerateDataMap except that selectedFirms fills the firm slot and the department
        /// slot is null.
        /// </summary>
        private AbsenceStatisticsDataMap GenerateFirmDataMap(string userId, List<int> selectedFirms, DateTime start, DateTime end, ITransactionHelper t)
        {
            var queryInterval = new DateTimeInterval(start, end);
            var birthDateFromTo = new DateTimeInterval(PublicConstants.DATETIME_MINVALUE_FOR_WINTID(), PublicConstants.DATETIME_MINVALUE_FOR_WINTID());
            var employeeGroupMap = _sqlDb.ListAllEmployeesGenderGroupAge(_allGenders, userId, queryInterval, null, selectedFirms, null, birthDateFromTo, 0, 100, t); // note that minAge/maxAge aren't in use right now.
            var oppsettService = new OppsettService();
            var oppsettCargo = (FravaerOppsettCargo)oppsettService.HentOppsett(oppsettCargoTypeEnum.Fravaer, _reportSelectionCargo.OppsettId, t);
            var positionCategoryList = _reportSelectionCargo.PositionCategoryListFiltered?.Keys.ToList();

            var dayResultsForWorkIncludedCategories = _sqlDb.ListDayResultsMapForDepartmentsOrFirmsInInterval(userId, queryInterval, null, selectedFirms, positionCategoryList, oppsettCargo.KategoriOppsettListe?.Keys.ToList(), birthDateFromTo, t);
            var dayResultsForWorkCategoriesToExclude = _sqlDb.ListDayResultsMapForDepartmentsOrFirmsInInterval(userId, queryInterval, null, selectedFirms, positionCategoryList, oppsettCargo.IkkeTimeverkListe?.Keys.ToList(), birthDateFromTo, t);
            var workDayInfo = ListWorkDayInfoMap(userId, queryInterval, null, selectedFirms, positionCategoryList, birthDateFromTo, t);

            return new AbsenceStatisticsDataMap()
            {
                EmployeeDataMap = employeeGroupMap,
                DayResultsForWorkIncludedCategories = dayResultsForWorkIncludedCategories,
                DayResultsForWorkCategoriesToNotInclude = dayResultsForWorkCategoriesToExclude,
                WorkDayInfoMap = workDayInfo
            };
        }

        /// <summary>
        /// Turns raw work-scheme rows into one summed work length per date, department, firm and
        /// gender.
        /// </summary>
        private List<AbsenceStatisticsWorkDay> ListWorkDayInfoMap(string userId, DateTimeInterval queryInterval, List<int> selectedDepartments, 
            List<int> selectedFirms, List<int> positionCategoryList, DateTimeInterval birthDateFromTo, ITransactionHelper t)
        {
            var queryData = _sqlDb.ListDayWorkSchemeLengthInfoForDepartmentsOrFirmsInInterval(userId, queryInterval, selectedDepartments, selectedFirms, positionCategoryList, birthDateFromTo, t);
            
            List<AbsenceStatisticsWorkDay> returnList = new List<AbsenceStatisticsWorkDay>();

            // Two rows with the same date, department, firm and gender merge into one entry. Rows
            // that differ only in gender stay as separate entries.
            foreach (var group in queryData.GroupBy(x => new { x.Date, x.DepartmentId, x.FirmId, x.Gender }))
            {
                // Each row's Length is converted through the DataHelper conversion before summing,
                // so WorkLength is the sum of converted values, not of raw times.
                var workLengthInHours = group.Sum(x => DataHelper.ConvertTimePartFromDateToNumberOfHoursIn100s(x.Length));
                returnList.Add(new AbsenceStatisticsWorkDay { Date = group.Key.Date, DepartmentId = group.Key.DepartmentId, 
                                                                FirmId = group.Key.FirmId, Gender = group.Key.Gender, WorkLength = workLengthInHours });
            }

            return returnList;
        }

        /// <summary>
        /// Replaces ReportCargo with a by-firm cargo holding the selected firms' names, the setup
        /// id and the period, with details turned off.
        /// </summary>
        private void SetFirmReportDataForIntervalSplittingType(string userId, List<int> selectedFirms, int absenceSetupId, DateTime start, DateTime end, ITransactionHelper t)
        {
            EnhetService enhetService = new EnhetService();
            // Selected ids that ListFirms does not return are dropped without error and get no
            // entry in FirmList.
            var firmNameIdMap = enhetService.ListFirms(t).Where(x => selectedFirms.Contains(x.Key));
            var cargo = new FravaersStatistikkCargo
            {
                FirmList = new GeneriskIdOgVerdiListe<int, string>(firmNameIdMap.ToDictionary(x => x.Key, x => x.Value)),
                OppsettId = absenceSetupId
            };

            cargo.DateTimeInterval = new DateTimeInterval(start, end);
            // Firm ids are stored in SelectedDepartments, the same field the department setup
            // fills with department ids.
            cargo.SelectedDepartments = selectedFirms;
            cargo.VisDetaljer = false;
            cargo.VisGruppe = FravaerStatistsikkGrupperingEnum.ByFirm;
            cargo.BrukerId = userId;
            ReportCargo = cargo;
            return;
        }

        /// <summary>
        /// Department twin of the firm setup: it fills AvdelingListe with each department's Navn
        /// and groups Avdelingsvis.
        /// </summary>
        private void SetReportDataForIntervalSplittingType(string userId, List<int> selectedDepartments, int absenceSetupId, DateTime start, DateTime end, ITransactionHelper t)
        {
            EnhetService enhetService = new EnhetService();
            // Only departments whose id is in selectedDepartments are kept, and unknown ids are
            // skipped.
            var departmentNameIdMap =  enhetService.ListAvdelingIdAlfa(t).AvdelingIdListe.Where(x => selectedDepartments.Contains(x.Key));
            var cargo = new FravaersStatistikkCargo
            {
                AvdelingListe = new GeneriskIdOgVerdiListe<int, string> (departmentNameIdMap.ToDictionary(x => x.Key, x => x.Value.Navn)),
                OppsettId = absenceSetupId
            };

            cargo.DateTimeInterval = new DateTimeInterval(start, end);
            cargo.SelectedDepartments = selectedDepartments;
            cargo.VisDetaljer = false;
            cargo.VisGruppe = FravaerStatistsikkGrupperingEnum.Avdelingsvis;
            cargo.BrukerId = userId;
            ReportCargo = cargo;
            return;
        }
    }
}
