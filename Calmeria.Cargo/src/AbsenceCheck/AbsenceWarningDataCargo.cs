/*
 * Flat serializable row holding an employee, a position, an absence period and the limits that
 * apply to it, with one derived sick-child total.
 */
using System;

namespace Calmeria.Cargo.AbsenceCheck
{
    [Serializable]
    public class AbsenceWarningDataCargo
    {
        public int EmployeeId { get; set; }
        public long ExternalEmployeeId { get; set; }
        public long PositionId { get; set; }
        public string EmployeeFirstName { get; set; }
        public string EmployeeLastName { get; set; }
        public DateTime EmployeeFromDate { get; set; }
        public int AdEmRegel { get; set; }
        public DateTime AdEmRegelFraDato { get; set; }
        public int AdEmMaks { get; set; }
        public int AdEmMaksPeriode { get; set; }
        public int AdSbSjekkType { get; set; }
        public int AdSbMaksDager { get; set; }
        public double AdvancedWorkHours { get; set; }
        public double SickChildAdjustment { get; set; }
        public int SickChildDays { get; set; }
        /// <summary>
        /// Computed on each read. With AdvancedWorkHours above 0 it is days times hours plus the
        /// adjustment; otherwise it is days plus the adjustment. Example: 3 days at 7.5 hours with
        /// an adjustment of 1.5 gives 24.0, and with AdvancedWorkHours at 0 it gives 4.5. Zero and
        /// negative hours both fall to the day count.
        /// </summary>
        public double SickChildTotal
        {
            get
            {
                if (AdvancedWorkHours > 0.0)
                    return (SickChildDays * AdvancedWorkHours) + SickChildAdjustment;

                return SickChildDays + SickChildAdjustment;
            }
        }

        /// <summary>
        /// The Ad and Firma groups hold parallel fields (EmRegel, SbSjekkType, SbMaksDager,
        /// SbMaksTimer), and nothing here chooses between them.
        /// </summary>
        public double AdSbMaksTimer { get; set; }
        public int FirmaEmRegel { get; set; }
        public DateTime FirmaEmRegelFraDato { get; set; }
        public int FirmaSbSjekkType { get; set; }
        public int FirmaSbMaksDager { get; set; }
        public double FirmaSbMaksTimer { get; set; }
        public int AbsenceCode { get; set; }
        public string AbsenceCodeName { get; set; }
        public DateTime AbsenceFromDate { get; set; }
        public DateTime AbsenceToDate { get; set; }
        public double AntallFravDager { get; set; }
        public int AntallKalDager { get; set; }
        public int AntallDogn { get; set; }
        public double SumFravTid { get; set; }

        /// <summary>
        /// Relevant for self declared
        /// </summary>
        public SelfDeclaredType SelfDeclaredType { get; set; }
    }
}
