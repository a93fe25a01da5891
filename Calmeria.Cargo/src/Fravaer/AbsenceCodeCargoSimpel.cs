/*
 * Carries one absence code held by an employee over a date span, with a check of whether the code
 * covers a given date.
 */
using System;
using SupportLibrary.SupportLib;

namespace Calmeria.Cargo.Fravaer
{
    [Serializable()]
    public class AbsenceCodeCargoSimpel
    {
        public AbsenceCodeCargoSimpel() { }
        public AbsenceCodeCargoSimpel(long employeeNr, int absenceCodeNr, string absenceCodeName, DateTime fromDate, DateTime toDate, bool isAllDayAbsence = false )
        {
            EmployeeNr = employeeNr;
            AbsenceCodeNr = absenceCodeNr;
            AbsenceCodeName = absenceCodeName;
            FromDate = fromDate;
            ToDate = toDate;
            IsAllDayAbsence = isAllDayAbsence;
        }

        public long EmployeeNr { get; set; }

        public int AbsenceCodeNr { get; set; }

        public bool IsAllDayAbsence { get; set; }

        public string AbsenceCodeName { get; set; }

        public DateTime FromDate { get; set; }

        public DateTime ToDate { get; set; }

        /// <summary>
        /// Checks if the absence code is active on a date
        /// </summary>
        /// <param name="date"></param>
        /// <returns></returns>
        public bool IsActiveOnDate(DateTime date)
        {
            // Active when the date is on or after FromDate and either ToDate equals the
            // PublicConstants min-value date, which this test treats as an open end, or the date
            // is on or before ToDate. The comparisons include time of day, so a FromDate at 08:00
            // with a date at midnight of the same day gives false.
            return FromDate <= date && 
                    (ToDate == PublicConstants.DATETIME_MINVALUE_FOR_WINTID() ||
                    ToDate >= date);
        }
    }
}
