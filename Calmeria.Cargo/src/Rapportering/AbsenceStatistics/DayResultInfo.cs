/*
 * One day's result value together with the gender, department and firm it belongs to, for absence
 * statistics.
 */
namespace Calmeria.Cargo.Rapportering.AbsenceStatistics
{
    public class DayResultInfo
    {
        public double ResultPerDay { get; set; }
        public System.DateTime Date { get; set; }
        public GenderEnum Gender { get; set; }
        public int DepartmentId { get; set; }
        public int FirmId { get; set; }
    }
}
