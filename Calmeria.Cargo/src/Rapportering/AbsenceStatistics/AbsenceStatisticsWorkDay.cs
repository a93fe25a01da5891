/*
 * Per-day absence record that adds a numeric work length to the shared day fields.
 */
namespace Calmeria.Cargo.Rapportering.AbsenceStatistics
{
    public class AbsenceStatisticsWorkDay : AbsenceStatisticsWorkDayBase
    {
        public double WorkLength { get; set; }
    }
}
