/*
 * Holds the day fields shared by both absence work-day records: date, gender, department and firm.
 */
using System;
namespace Calmeria.Cargo.Rapportering.AbsenceStatistics
{
    public class AbsenceStatisticsWorkDayBase
    {
        public DateTime Date { get; set; }
        public GenderEnum Gender { get; set; }
        public int DepartmentId { get; set; }
        public int FirmId { get; set; }
    }

    public class AbsenceStatisticsWorkDayLengthDt : AbsenceStatisticsWorkDayBase
    {
        /// <summary>
        /// Here the length is held as a DateTime, unlike the double WorkLength on
        /// AbsenceStatisticsWorkDay.
        /// </summary>
        public DateTime Length { get; set; }
    }
}
