/*
 * Bundles the lists an absence statistics run works from: employees with positions, day results
 * split by included and excluded work categories, and per-day work info.
 */
using System.Collections.Generic;

namespace Calmeria.Cargo.Rapportering.AbsenceStatistics
{
    public class AbsenceStatisticsDataMap
    {
        public List<AbsenceStatisticsEmployeeWithPositionsCargo> EmployeeDataMap { get; set; }
        public List<DayResultInfo> DayResultsForWorkIncludedCategories { get; set; }
        public List<DayResultInfo> DayResultsForWorkCategoriesToNotInclude { get; set; }
        public List<AbsenceStatisticsWorkDay> WorkDayInfoMap { get; set; }
    }
}
