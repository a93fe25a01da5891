/*
 * Decides whether an employee may register a sick-child absence on a given date by running up to
 * three checks against one shared result object: a minimum employment length, a waiting period
 * after a long leave, and the remaining sick-child allowance counted in days or hours. The
 * constructor receives the employee, the absence date, the configuration, the latest leave, prior
 * result rows and optional history. PerformAbsenceCheck chains the checks so that a later one runs
 * only while the result is still Passed. Each check that denies or warns writes both a manager
 * message and an employee message.
 */
using Calmeria.Cargo;
using Calmeria.Cargo.Ansatt;
using Calmeria.Cargo.AbsenceCheck;
using Calmeria.Resources;
using System;
using System.Collections.Generic;

namespace Calmeria.Service.AbsenceCheck
{
    public class CheckSickChild : Service.AbsenceCheck.AbsenceCheck
    {
        /// <summary>
        /// Fallback leave length in days, used when the configured SickChildLeaveDuration is zero
        /// or negative.
        /// </summary>
        private const int NumberOfDaysInLeave = 14;

        /// <summary>
        /// May be null, in which case CheckSickChildAfterLeave does nothing.
        /// </summary>
        public BeregnetFravaerCargo LatestLeave { get; set; }
        /// <summary>
        /// CheckTooManySickChild sums these rows and must not receive null here, since it reads
        /// Count and enumerates the list without a null check.
        /// </summary>
        public List<DagligResultatTabellCargo> ResultCargoList { get; set; }
        /// <summary>
        /// When set, its counted mode and total take precedence over the check type and limits in
        /// AbsenceCheckCargo.
        /// </summary>
        private EmployeeHistoryCargo SickChildHistory { get; set; }
        private AbsenceCheckCargo AbsenceCheckCargo { get; set; }
        public CheckSickChild(EmployeeCargo employeeCargo, DateTime absenceDate, AbsenceCheckCargo absenceCheckCargo, BeregnetFravaerCargo latestLeave, List<DagligResultatTabellCargo> resultCargoList, EmployeeHistoryCargo sickChildHistory)
        {
            EmployeeCargo = employeeCargo;
            AbsenceDate = absenceDate;
            LatestLeave = latestLeave;
            AbsenceCheckCargo = absenceCheckCargo;
            ResultCargoList = resultCargoList;
            SickChildHistory = sickChildHistory;
        }

        /// <summary>
        /// The checks run in a fixed order and share returnCargo, so the first Denied stops the
        /// rest. A PassedWithMessage from the allowance check is final because that check runs
        /// last.
        /// </summary>
        public override AbsenceCheckResultsCargo PerformAbsenceCheck()
        {
            var returnCargo = new AbsenceCheckResultsCargo();

            CheckEmployeeStart(returnCargo);
            if (returnCargo.AbsenceCheckReturn == AbsenceCheckReturnValue.Passed)
            {
                CheckSickChildAfterLeave(returnCargo);
            }
            if (returnCargo.AbsenceCheckReturn == AbsenceCheckReturnValue.Passed)
            {
                CheckTooManySickChild(returnCargo);
            }
            return returnCargo;
        }

        /// <summary>
        /// Denies when AbsenceCheckHelper.DurationInWeeks from the start date to the absence date
        /// is below the configured minimum. Both messages are formatted with that minimum.
        /// </summary>
        public void CheckEmployeeStart(AbsenceCheckResultsCargo acrCargo)
        {
            if (AbsenceCheckHelper.DurationInWeeks(EmployeeCargo.StartDate, AbsenceDate) < AbsenceCheckCargo.MinWeeksEmployedBeforeSickChild)
            {
                acrCargo.MessageForManager = String.Format(WinTid.WinTid_AbsenceCheck_UserSickChildAfterEmployedDate,
                AbsenceCheckCargo.MinWeeksEmployedBeforeSickChild);
                acrCargo.MessageForEmployee = String.Format(WinTid.WinTid_AbsenceCheck_EmployeeSickChildAfterEmployedDate,
                AbsenceCheckCargo.MinWeeksEmployedBeforeSickChild);
                acrCargo.AbsenceCheckReturn = AbsenceCheckReturnValue.Denied;
            }
        }
        public void CheckSickChildAfterLeave(AbsenceCheckResultsCargo acrCargo)
        {
            // Example: a configured duration of 0 gives 14, so only leaves of at least 14
            // AntallDogn trigger the waiting period.
            int numberOfDaysInLeave = AbsenceCheckCargo.SickChildLeaveDuration <= 0 ? NumberOfDaysInLeave : AbsenceCheckCargo.SickChildLeaveDuration;
            // A minimum of zero weeks, or no latest leave, skips the check.
            if (AbsenceCheckCargo.MinWeeksAfterLeaveSickChild > 0 && LatestLeave != null)
            {
                // Example: with MinWeeksAfterLeaveSickChild 4 the window is 28 days. An absence 20
                // days after LatestLeave.FravaerTilDato following a 14-day leave is denied, while
                // one 28 days after passes. An absence date before FravaerTilDato gives a negative
                // difference, so it also falls inside the window.
                if ((AbsenceDate - LatestLeave.FravaerTilDato).Days < (AbsenceCheckCargo.MinWeeksAfterLeaveSickChild * 7) && LatestLeave.AntallDogn >= numberOfDaysInLeave)
                {
                    acrCargo.MessageForManager = String.Format(WinTid.WinTid_AbsenceCheck_UserSickChildAfterLeave, 
                        AbsenceCheckCargo.MinWeeksAfterLeaveSickChild);
                    acrCargo.MessageForEmployee = String.Format(WinTid.WinTid_AbsenceCheck_EmployeeSickChildAfterLeave,
                        AbsenceCheckCargo.MinWeeksAfterLeaveSickChild);
                    acrCargo.AbsenceCheckReturn = AbsenceCheckReturnValue.Denied;
                }
            }
        }
        public void CheckTooManySickChild(AbsenceCheckResultsCargo acrCargo)
        {
            //Denne sjekken bruker trekkberettiget syk barn timer/dager sist og tar ikke hensyn til historikk med endring av regel i løpet av utbetalingsperioden.
            double totalSumSickChildUsed = 0d, sickChildAllowed = 0d;
            int sickChildCheckType;
            // History supplies both the mode and the allowance directly. Without history, type 1
            // reads SickChildMaxDays, type 2 reads SickChildMaxHours, and any other type leaves
            // the allowance at 0.
            if (SickChildHistory != null)
            {
                sickChildCheckType = SickChildHistory.SickChildCountedMode;
                sickChildAllowed = SickChildHistory.SickChildTotal;
            }
            else
            {
                if (AbsenceCheckCargo.SickChildCheckType == 1)
                {
                    sickChildAllowed = AbsenceCheckCargo.SickChildMaxDays;
                }
                if (AbsenceCheckCargo.SickChildCheckType == 2)
                {
                    sickChildAllowed = AbsenceCheckCargo.SickChildMaxHours;
                }

                sickChildCheckType = AbsenceCheckCargo.SickChildCheckType;
            }
            // Mode 1 counts days; every other mode, including 2, goes to the hour branch below.
            if (sickChildCheckType == 1)
            {
                double totalPaidAbsence = 0d;
                // A date here means the prior rows already passed the allowance, which denies at
                // once and reports that date.
                DateTime? maxDateExceeded = AbsenceCheckHelper.DateWhenLimitIsExceeded(ResultCargoList, sickChildAllowed);
                if (ResultCargoList.Count > 0)
                {
                    // With an empty list the total stays 0, so an allowance of 1 yields the
                    // last-day warning and an allowance of 0 yields a denial.
                    totalPaidAbsence = AbsenceCheckHelper.GetAccumulatedResultsAcrossPositionsForEmployee(ResultCargoList,
                                                                                       VisningsModusEnum.Days);
                }
                if (maxDateExceeded.HasValue)
                {
                    acrCargo.MessageForManager = String.Format(WinTid.WinTid_AbsenceCheck_UserSickChildAlreadyTooManyDays,
                                                               SupportLibrary.Data.DataHelper.ConvertToShortDateString(maxDateExceeded.Value));
                    acrCargo.MessageForEmployee = String.Format(WinTid.WinTid_AbsenceCheck_EmployeeSickChildAlreadyTooManyDays,
                                                                SupportLibrary.Data.DataHelper.ConvertToShortDateString(maxDateExceeded.Value));
                    acrCargo.AbsenceCheckReturn = AbsenceCheckReturnValue.Denied;
                    return;
                }
                //Is it ok? Has it been used max?
                if (Math.Abs(totalPaidAbsence - sickChildAllowed) < 0.0001)
                {
                    // Reached when the days used equal the allowance within 0.0001, meaning it is
                    // spent; for example, an allowance of 10 with 10 used.
                    acrCargo.MessageForManager = WinTid.WinTid_AbsenceCheck_UserSickChildTooManyDays;
                    acrCargo.MessageForEmployee = WinTid.WinTid_AbsenceCheck_EmployeeSickChildTooManyDays;
                    acrCargo.AbsenceCheckReturn = AbsenceCheckReturnValue.Denied;
                    return;
                }
                //Is it the last day?
                if (Math.Abs(totalPaidAbsence - (sickChildAllowed-1)) < 0.0001)
                {
                    // Reached when exactly one day remains, for example an allowance of 10 with 9
                    // used. The absence still passes, but both parties are warned. Any other total
                    // leaves the result unchanged.
                    acrCargo.MessageForManager = WinTid.WinTid_AbsenceCheck_UserSickChildTheLastDay;
                    acrCargo.MessageForEmployee = WinTid.WinTid_AbsenceCheck_EmployeeSickChildTheLastDay;
                    acrCargo.AbsenceCheckReturn = AbsenceCheckReturnValue.PassedWithMessage;
                    return;
                }
            }
            else 
            {
                // Rows are summed in list order, and the first row at which the running total
                // exceeds the allowance is reported by its Dato. Example: an allowance of 100
                // hours with rows of 60 and 45 denies at the second row, since 105 > 100.
                foreach (var resultRow in ResultCargoList)
                {
                    totalSumSickChildUsed += resultRow.KorrigertResultat;
                    if (totalSumSickChildUsed > sickChildAllowed)
                    {
                        acrCargo.MessageForManager = String.Format(WinTid.WinTid_AbsenceCheck_UserSickChildAlreadyTooManyHours,
                            SupportLibrary.Data.DataHelper.ConvertToShortDateString(resultRow.Dato));
                        acrCargo.MessageForEmployee = String.Format(WinTid.WinTid_AbsenceCheck_EmployeeSickChildAlreadyTooManyHours,
                            SupportLibrary.Data.DataHelper.ConvertToShortDateString(resultRow.Dato));
                        acrCargo.AbsenceCheckReturn = AbsenceCheckReturnValue.Denied;
                        break;
                    }
                }

                //Is it ok? Has it been used max?
                if (acrCargo.AbsenceCheckReturn == AbsenceCheckReturnValue.Passed && Math.Abs(totalSumSickChildUsed - sickChildAllowed) < 0.00001)
                {
                    // Both following tests require Passed, so they apply only when no row overran.
                    // Equality within 0.00001 means every allowed hour is already used.
                    acrCargo.MessageForManager = WinTid.WinTid_AbsenceCheck_UserSickChildTooManyHours;
                    acrCargo.MessageForEmployee = WinTid.WinTid_AbsenceCheck_EmployeeSickChildTooManyHours;
                    acrCargo.AbsenceCheckReturn = AbsenceCheckReturnValue.Denied;
                }
                //Is it the last hour?
                if (acrCargo.AbsenceCheckReturn == AbsenceCheckReturnValue.Passed && Math.Abs(totalSumSickChildUsed - (sickChildAllowed - 1)) < 0.00001)
                {
                    // Exactly one hour left, for example an allowance of 37.5 with 36.5 used,
                    // passes with a warning.
                    acrCargo.MessageForManager = WinTid.WinTid_AbsenceCheck_UserSickChildTheLastHour;
                    acrCargo.MessageForEmployee = WinTid.WinTid_AbsenceCheck_EmployeeSickChildTheLastHour;
                    acrCargo.AbsenceCheckReturn = AbsenceCheckReturnValue.PassedWithMessage;
                }
            }
        }
    }
}
