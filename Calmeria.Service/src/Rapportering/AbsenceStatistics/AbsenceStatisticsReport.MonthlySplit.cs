/*
 * Produces per-month absence percentages for selected firms or departments inside one transaction.
 * Each method loads report data for the whole period, initializes the report and builds a data map
 * once, then walks the monthly segments. For each month it fills ResultCargoList, copies the
 * non-zero summary rows into result objects, and resets the changing report data before the next
 * month. Group names in those rows are mapped back to firm or department ids through a lowercased,
 * trimmed name lookup.
 */
using Calmeria.Cargo;
using Calmeria.Cargo.Felles;
using Calmeria.Cargo.Rapportering.AbsenceStatistics;
using SupportLibrary.Data;
using SupportLibrary.Extensions;
using SupportLibrary.Helpers;
using SupportLibrary.SupportLib;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Calmeria.Service.Rapportering.AbsenceStatistics
{
    using Cargo.Rapportering;
    public partial class AbsenceStatisticsReport : RapportBase
    {
        /// <summary>
        /// Firm-level per-month figures; the inlining attribute is only a hint to the JIT.
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private List<AbsenceStatisticsFirmResult> GetFirmAbsencePercentagesPerMonth(string userId, List<int> selectedFirms, int absenceSetupId, DateTime start, DateTime end, ITransactionHelper transaction)
        {
            // All work uses the wrapper's t, so report setup, data-map building and the monthly
            // passes share one transaction.
            return transaction.TransactionWrapper((ITransactionHelper t) =>
            {
                SetFirmReportDataForIntervalSplittingType(userId, selectedFirms, absenceSetupId, start, end, t);

                InitializeReport(t);
                var segments = DateTimeHelper.SplitIntervalIntoMonthlySegments(start, end);
                // The as cast yields null for any other cargo type, and the next statement then
                // throws NullReferenceException.
                var frc = ReportCargo as FravaersStatistikkCargo;

                // Firm names are lowercased and trimmed so result groupings match regardless of
                // case or padding. Where two firms' names normalise to the same key, the first
                // firm is used.
                var firmNameIdMap = frc.FirmList.KeyValueDictionary.GroupBy(x => x.Value.ToLowerInvariant().Trim()).ToDictionary(g => g.Key, g => g.First().Key);

                var result = new List<AbsenceStatisticsFirmResult>();

                // Built once for the full start-to-end period and reused for every monthly
                // segment.
                var dataMap = GenerateFirmDataMap(userId, selectedFirms, start, end, t);

                foreach (var interval in segments)
                {
                    CreateAbsenceStatisticsAsSimplifiedPerFirm(interval, dataMap, t);

                    // Keeps only finished summary rows whose percentage is not within tolerance of
                    // zero; a Gruppering missing from the map makes the indexer throw
                    // KeyNotFoundException. Rounding to two places turns 12.3456 into 12.35.
                    var cargos = ResultCargoList
                        .Where(x => !x.IsNewGroup && x.IsSummaryGroup).ToList()
                        .Where(x => !x.ProsentVarighet1.IsEqualToWithinTolerance(0d)).ToList()
                        .Select(x => new AbsenceStatisticsFirmResult
                        {
                            AbsencePercentage = Math.Round(x.ProsentVarighet1, 2),
                            FirmName = x.Gruppering,
                            FirmId = firmNameIdMap[x.Gruppering.ToLowerInvariant().Trim()],
                            DataInterval = interval
                        }).ToList();

                    result.AddRange(cargos);

                    // Runs only after the month's rows are copied into result, so they are
                    // captured before report state is reset for the next segment.
                    ResetReportDataThatChanges();
                }
                return result;
            });
        }

        /// <summary>
        /// Department counterpart of GetFirmAbsencePercentagesPerMonth: one entry per department
        /// per month with non-zero absence, from the department data map built once for the whole
        /// period.
        /// </summary>
        private List<AbsenceStatisticsDepartmentResult> GenerateDepartmentReportDataForIntervalsSplitByMonthCore(string userId, List<int> selectedDepartments, int absenceSetupId, DateTime start, DateTime end, ITransactionHelper transaction)
        {
            return transaction.TransactionWrapper((ITransactionHelper t) =>
            {
                // Same order as the firm method: report data is set before InitializeReport and
                // the monthly loop.
                SetReportDataForIntervalSplittingType(userId, selectedDepartments, absenceSetupId, start, end, t);

                InitializeReport(t);
                var segments = DateTimeHelper.SplitIntervalIntoMonthlySegments(start, end);
                var frc = ReportCargo as FravaersStatistikkCargo;

                // Department names are matched back to their ids as the firm names are above.
                var departmentNameIdMap = frc.AvdelingListe.KeyValueDictionary.GroupBy(x => x.Value.ToLowerInvariant().Trim()).ToDictionary(g => g.Key, g => g.First().Key);

                var result = new List<AbsenceStatisticsDepartmentResult>();
                var dataMap = GenerateDataMap(userId, selectedDepartments, start, end, t);

                foreach (var interval in segments)
                {
                    CreateAbsenceStatisticsAsSimplifiedPerDepartment(interval, dataMap, t);

                    // Same filters, rounding and name-to-id lookup as the firm version, so an
                    // unmatched department name also throws KeyNotFoundException.
                    result.AddRange(ResultCargoList
                        .Where(x => !x.IsNewGroup && x.IsSummaryGroup)
                        .Where(x => !x.ProsentVarighet1.IsEqualToWithinTolerance(0d))
                        .Select(x => new AbsenceStatisticsDepartmentResult
                        {
                            AbsencePercentage = Math.Round(x.ProsentVarighet1, 2),
                            DepartmentName = x.Gruppering,
                            DepartmentId = departmentNameIdMap[x.Gruppering.ToLowerInvariant().Trim()],
                            DataInterval = interval
                        }));

                    // Follows AddRange, which enumerates the query at once, so this month's rows
                    // are already stored.
                    ResetReportDataThatChanges();
                }
                return result;
            });
        }
    }
}
