/*
 * Denies a sick-leave absence when the employee has been employed for no more than a configured
 * number of days at the absence date, and otherwise returns an unchanged result. It reads only the
 * employee, date and configuration given to the constructor.
 */
using Calmeria.Cargo;
using Calmeria.Cargo.AbsenceCheck;
using Calmeria.Cargo.Ansatt;
using Calmeria.Resources;
using System;

namespace Calmeria.Service.AbsenceCheck
{
    public class CheckSickLeave : Service.AbsenceCheck.AbsenceCheck
    {
        public AbsenceCheckCargo AbsenceCheckCargo { get; set; }
        

        public CheckSickLeave(EmployeeCargo employeeCargo, DateTime absenceDate, AbsenceCheckCargo absenceCheckCargo)
        {
            EmployeeCargo = employeeCargo;
            AbsenceDate = absenceDate;
            AbsenceCheckCargo = absenceCheckCargo;
        }

        public override AbsenceCheckResultsCargo PerformAbsenceCheck()
        {
            // Returned as is when the employment check passes.
            AbsenceCheckResultsCargo returnCargo = new AbsenceCheckResultsCargo();

            //Check if employment has exceeded minimum days of employment regarding doctors and sick leave.
            if (AbsenceCheckHelper.DurationInDays(EmployeeCargo.StartDate, AbsenceDate) <= AbsenceCheckCargo.MinDaysEmployedBeforeSick)
            {
                // The comparison is inclusive: with a minimum of 14, a duration of 14 days is
                // denied and 15 passes. Both messages are formatted with that minimum.
                returnCargo = new AbsenceCheckResultsCargo()
                {
                    MessageForEmployee = String.Format(WinTid.WinTid_AbsenceCheck_EmployeeSickLeaveDoctorAfterEmployedDate,
                    AbsenceCheckCargo.MinDaysEmployedBeforeSick),
                    MessageForManager = String.Format(WinTid.WinTid_AbsenceCheck_UserSickLeaveDoctorAfterEmployedDate,
                    AbsenceCheckCargo.MinDaysEmployedBeforeSick),
                    AbsenceCheckReturn = AbsenceCheckReturnValue.Denied
                };
            }
            return returnCargo;
        }
        
    }
}
