/*
 * Decides whether a planned amount of vacation fits within the employee's remaining limit. The
 * abstract base class holds the employee, an absence code and a date, and declares one check
 * method that returns a result cargo. CheckHoliday sets the employee from its constructor. When
 * run, it compares the planned amount with either the current allowance or the days without pay,
 * depending on the check type. If the plan exceeds that limit, it marks the result Denied and adds
 * messages for the manager and the employee.
 */
using System;
using Calmeria.Cargo;
using Calmeria.Cargo.AbsenceCheck;
using Calmeria.Cargo.Ansatt;
using Calmeria.Cargo.Fravaer;
using SupportLibrary.Logging;
using Calmeria.Resources;

namespace Calmeria.Service.AbsenceCheck
{
    public abstract class AbsenceCheck
    {
        protected EmployeeCargo EmployeeCargo;
        protected int AbsenceCode;
        protected DateTime AbsenceDate;
        protected const int DaysInWeek = 7;

        public abstract AbsenceCheckResultsCargo PerformAbsenceCheck();
    }

    public class CheckHoliday : AbsenceCheck
    {
        double PlannedVacation { get; set; }
        AbsenceCheckTypeEnum VacationType { get; set; }


        public CheckHoliday(EmployeeCargo employeeCargo, double plannedVacation, AbsenceCheckTypeEnum vacationType)
        {
            EmployeeCargo = employeeCargo;
            PlannedVacation = plannedVacation;
            VacationType = vacationType;
        }

        public override AbsenceCheckResultsCargo PerformAbsenceCheck()
        {
            return CheckForValidHoliday();
        }

        /// <summary>
        /// Example: limit 10 and planned 12 gives a balance of -2, so the result is denied. Planned
        /// 10 gives 0, which is not below zero, so the new result cargo is returned untouched.
        /// </summary>
        internal AbsenceCheckResultsCargo CheckForValidHoliday()
        {
            AbsenceCheckResultsCargo checkResults = new AbsenceCheckResultsCargo();

            double vacationLimit;
            // Paid vacation compares against the current allowance; vacation without pay compares
            // against the days without pay.
            if (VacationType == AbsenceCheckTypeEnum.CheckVacation)
            {
                vacationLimit = EmployeeCargo.VacationAllowanceCurrent;
            }
            else
            {
                vacationLimit = EmployeeCargo.VacationDaysWithoutPay;
            }

            double vacationBalance = vacationLimit - PlannedVacation;
            double plannedVacation = PlannedVacation;

            if (vacationBalance < 0)
            {
                // One of two resource strings is chosen by VacationCountedInDays and lower-cased
                // so it reads inside the message sentence.
                var UnitOfMeasure = EmployeeCargo.VacationCountedInDays ? WinTid.WinTid_Generell_Dager.ToLower() : WinTid.WinTid_Generell_Timer.ToLower();


                // Both messages receive the same three values: the planned amount, the unit text
                // and the limit. The computed balance is not passed.
                checkResults.MessageForManager = string.Format(WinTid.WinTid_HolidayCheck_TooManyMessageManager, plannedVacation, UnitOfMeasure, vacationLimit);
                checkResults.MessageForEmployee = string.Format(WinTid.WinTid_HolidayCheck_TooManyMessageEmployee, plannedVacation, UnitOfMeasure, vacationLimit);
                checkResults.AbsenceCheckReturn = AbsenceCheckReturnValue.Denied;
            }
            return checkResults;
        }
    }
}
