/*
 * Decides whether an employee may register a self-declared sick absence on AbsenceDate, and writes
 * the verdict and a manager and an employee message into one result cargo. PerformAbsenceCheck
 * runs the checks in a fixed order, and each later check runs only while the result is still
 * Passed. The checks read the public properties, which a caller fills before the run. The quota
 * checks turn the sorted AbsenceList, the no-work gaps between its entries and
 * HistoricalSelfDeclaredSickAbsences into date intervals, then count them or sum their days. Work
 * days are judged through AbsenceCheckHelper from ResultsInPeriod, AllAbsenceCodes and
 * WorkHourLengths.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SupportLibrary.Data;
using SupportLibrary.SupportLib;
using Calmeria.Cargo;
using Calmeria.Cargo.Ansatt;
using Calmeria.Cargo.AbsenceCheck;
using Calmeria.Cargo.Fravaer;
using Calmeria.Cargo.Felles;
using Calmeria.Resources;
using static Calmeria.Resources.WinTid;

namespace Calmeria.Service.AbsenceCheck
{
  public class CheckSelfDeclared : AbsenceCheck
  {
    public AbsenceCheckCargo AbsenceCheckCargo { get; set; }
    public List<BeregnetFravaerCargo> AbsenceList { get; set; }
    /// <summary>
    /// Private setter, so only the second constructor assigns it; PerformAbsenceCheck uses it to
    /// choose between the day-summing and the period-counting quota rule.
    /// </summary>
    private EgenmeldingsTypeEnum AgreementType { get; set; }
    /// <summary>
    /// Holds only days with a positive result or correction, as filtered by the first constructor.
    /// </summary>
    public List<DagligResultatTabellCargo> ResultsInPeriod { get; set; }
    public DateTime StartDateForCheck { get; set; }
    public List<SelfDeclaredSickHistoryCargo> HistoricalSelfDeclaredSickAbsences { get; set; }
    public GeneriskIdOgCargoListe<int, FravaerskodeCargo> AllAbsenceCodes { get; set; }
    public Dictionary<long, GeneriskIdOgVerdiListe<DateTime, double>> WorkHourLengths { get; set; }
    public TreatmentDaysData TreatmentDaysData { get; set; }
    public LatestLeaveData LatestLeaveData { get; set; }
    public SickLeaveData SickLeaveData { get; set; }
    /// <summary>
    /// When non-null and non-empty, LimitsReachedMessage treats the day before AbsenceDate as part
    /// of the same incident.
    /// </summary>
    public List<RegistreringCargo> AbsenceOutFromDayBefore { get; set; }

    /// <summary>
    /// Fills only the quota data. GetSelfDeclaredSickBalance and
    /// GetNumberOfSelfDeclaredDaysDuringPeriod can run on this data alone. EmployeeCargo,
    /// AbsenceDate and AgreementType stay unassigned.
    /// </summary>
    public CheckSelfDeclared(
      List<BeregnetFravaerCargo> absenceList,
      DateTime startdateForCheck,
      List<SelfDeclaredSickHistoryCargo> historicalSelfDeclaredSickAbsences,
      List<DagligResultatTabellCargo> resultsInPeriod,
      GeneriskIdOgCargoListe<int, FravaerskodeCargo> allAbsenceCodes,
      Dictionary<long, GeneriskIdOgVerdiListe<DateTime, double>> workHourLengths)
    {
      // Sorting by start date is required, because GetPeriodsWithoutWork pairs each entry with the
      // one before it to find the gaps.
      this.AbsenceList = absenceList.OrderBy(x => x.FravaerFraDato).ToList();
      this.StartDateForCheck = startdateForCheck;
      this.HistoricalSelfDeclaredSickAbsences = historicalSelfDeclaredSickAbsences;
      // A day whose correction and result are both zero or negative is dropped, so later checks
      // such as resultsAfterSickLeave never treat it as a day with a result.
      this.ResultsInPeriod = resultsInPeriod.Where(x => x.DagligResultatKorreksjon > 0 || x.DagligResultatResultat > 0).ToList();
      this.AllAbsenceCodes = allAbsenceCodes;
      this.WorkHourLengths = workHourLengths;
    }

    /// <summary>
    /// Sets the employee side only. AbsenceList, ResultsInPeriod and the other list properties stay
    /// null, and neither constructor sets LatestLeaveData, SickLeaveData, TreatmentDaysData or
    /// AbsenceOutFromDayBefore. The properties must be assigned before PerformAbsenceCheck, since
    /// some are read without a null test.
    /// </summary>
    public CheckSelfDeclared(EmployeeCargo employeeCargo, DateTime absenceDate, DateTime startDateForCheck,
      AbsenceCheckCargo acCargo, EgenmeldingsTypeEnum agreementType)
    {
      this.EmployeeCargo = employeeCargo;
      this.AbsenceDate = absenceDate;
      this.StartDateForCheck = startDateForCheck;
      this.AbsenceCheckCargo = acCargo;
      this.AgreementType = agreementType;
    }

    /// <summary>
    /// The order of the checks matters. Only the first check that fails sets the messages, so the
    /// employee sees the most basic reason first: employment length, then suspension, leave, sick
    /// leave, period limit, yearly quota and treatment days. PassedWithMessage results from the
    /// quota check end the chain the same way, so the treatment day check is skipped after one.
    /// </summary>
    public override AbsenceCheckResultsCargo PerformAbsenceCheck()
    {
      AbsenceCheckResultsCargo acrCargo = new AbsenceCheckResultsCargo();
      CheckEmployeeStart(acrCargo);
      // The suspension check is skipped when the lock equals the DATETIME_MINVALUE_FOR_WINTID
      // value; CheckAgainstSuspendedDate repeats that test itself.
      if (acrCargo.AbsenceCheckReturn == AbsenceCheckReturnValue.Passed && 
        EmployeeCargo.SelfDeclaredSickLeaveLock != SupportLibrary.SupportLib.PublicConstants.DATETIME_MINVALUE_FOR_WINTID())
      {
        CheckAgainstSuspendedDate(acrCargo);
      }
      if (acrCargo.AbsenceCheckReturn == AbsenceCheckReturnValue.Passed)
      {
        CheckSelfDeclaredAfterLeave(acrCargo);
      }
      if (acrCargo.AbsenceCheckReturn == AbsenceCheckReturnValue.Passed)
      {
        CheckSelfDeclaredInPeriodWithSickLeave(acrCargo);
      }
      if (acrCargo.AbsenceCheckReturn == AbsenceCheckReturnValue.Passed)
      {
        CheckAgainstPreviousSickLeave(acrCargo);
      }
      // The period limit is checked only when WarningWhenTooMany is nonzero according to Int2bool.
      if (acrCargo.AbsenceCheckReturn == AbsenceCheckReturnValue.Passed && 
        DataHelper.Int2bool(this.AbsenceCheckCargo.WarningWhenTooMany))
      {
        CheckNumberOfAbsencesWithinPeriodLimit(acrCargo);
      }
      if (acrCargo.AbsenceCheckReturn == AbsenceCheckReturnValue.Passed)
      {
        // Under the IA agreement the quota is a sum of days; otherwise it is a count of periods,
        // see GetSelfDeclaredSickBalance.
        if (AgreementType == EgenmeldingsTypeEnum.InkluderendeArbeidsliv)
        {
          CheckLimitsReachedIaAgreement(acrCargo);
        }
        else
        {
          CheckLimitsReachedStandardAgreement(acrCargo);
        }
      }
      if (acrCargo.AbsenceCheckReturn == AbsenceCheckReturnValue.Passed)
      {
        CheckAgainstTreatmentDays(acrCargo);
      }
      return acrCargo;
    }

    /// <summary>
    /// Picks the date that the weeks-after-leave rule counts from. For example, a leave ending on
    /// the 10th, followed by a vacation ending on the 20th with zero work days between them, gives
    /// the 20th. Without such a vacation, the leave's own end date is used.
    /// </summary>
    private DateTime DateToCheckEndOfLeave()
    {
      // Assumes LatestLeave is non-null, which CheckSelfDeclaredAfterLeave tests before calling.
      if (this.LatestLeaveData.LatestPreviousVacation != null && this.LatestLeaveData.NumberOfWorkDaysBetweenLeaveAndVacation == 0)
      {
        return this.LatestLeaveData.LatestPreviousVacation.FravaerTilDato;
      }
      else
      {
        return this.LatestLeaveData.LatestLeave.FravaerTilDato;
      }
    }

    public void CheckSelfDeclaredAfterLeave(AbsenceCheckResultsCargo acrCargo)
    {
      if (this.AbsenceCheckCargo.MinWeeksAfterLeaveBeforeSelfdeclared > 0 && this.LatestLeaveData.LatestLeave != null)
      {
        int daysWithoutSelfdeclared = this.AbsenceCheckCargo.MinWeeksAfterLeaveBeforeSelfdeclared * 7;
        DateTime dateToCheckEndOfLeave = DateToCheckEndOfLeave();
        // TimeSpan.Days keeps whole days only. With 2 weeks the limit is 14 days: a leave ending
        // on the 1st denies an absence on the 15th (14 days) and allows one on the 16th (15 days).
        int daysBetweenAbsenceDateAndLastabsenceWork = (this.AbsenceDate - dateToCheckEndOfLeave).Days;
        // Short leaves, with AntallDogn not above the helper's threshold, never trigger this rule.
        if (daysBetweenAbsenceDateAndLastabsenceWork <= daysWithoutSelfdeclared
          && this.LatestLeaveData.LatestLeave.AntallDogn > AbsenceCheckHelper.NumberOfDaysForSelfDeclaredAfterLeaveCheck)
        {
          acrCargo.MessageForManager = String.Format(WinTid_AbsenceCheck_UserSelfDeclaredAfterLeave,
            this.AbsenceCheckCargo.MinWeeksAfterLeaveBeforeSelfdeclared.ToString());
          acrCargo.MessageForEmployee = String.Format(WinTid_AbsenceCheck_EmployeeSelfDeclaredAfterLeave,
            this.AbsenceCheckCargo.MinWeeksAfterLeaveBeforeSelfdeclared.ToString());
          acrCargo.AbsenceCheckReturn = AbsenceCheckReturnValue.Denied;
        }
      }
    }

    public void CheckAgainstTreatmentDays(AbsenceCheckResultsCargo acrCargo)
    {
      bool allowSelfDeclared = true;
      // A null TreatmentDaysData or a null day array lets the absence pass. Denial needs a
      // treatment day on at least one side with zero work days, or zero work hours, between it and
      // the absence.
      if (this.TreatmentDaysData != null && this.TreatmentDaysData.PreviousAndNextTreatmentDay != null)
      {
        // "0" is the previous treatment day
        if (this.TreatmentDaysData.PreviousAndNextTreatmentDay[0] != null 
          && this.TreatmentDaysData.NumberOfWorkDaysSincePreviousTreatmentDay == 0)
        {
          allowSelfDeclared = false;
        }
        // "1" is the next treatment day
        if (this.TreatmentDaysData.PreviousAndNextTreatmentDay[1] != null
          && this.TreatmentDaysData.NumberOfWorkhoursBeforeNextTreatmentDay == 0)
        {
          allowSelfDeclared = false;
        }
        if (!allowSelfDeclared)
        {
          acrCargo.MessageForEmployee = WinTid_AbsenceCheck_AtLeastOneWorkDayBetweenTreatmentDayAndSelfDeclared;
          acrCargo.MessageForManager = WinTid_AbsenceCheck_AtLeastOneWorkDayBetweenTreatmentDayAndSelfDeclared;
          acrCargo.AbsenceCheckReturn = AbsenceCheckReturnValue.Denied;
        }
      }
    }

    public void CheckAgainstSuspendedDate(AbsenceCheckResultsCargo acrCargo)
    {
      DateTime suspendedDate = this.EmployeeCargo.SelfDeclaredSickLeaveLock;
      // A lock date strictly after AbsenceDate denies the absence; on the lock date itself the
      // absence passes.
      if (suspendedDate != SupportLibrary.SupportLib.PublicConstants.DATETIME_MINVALUE_FOR_WINTID() && this.AbsenceDate < suspendedDate)
      {
        acrCargo.AbsenceCheckReturn = AbsenceCheckReturnValue.Denied;
        acrCargo.MessageForManager = string.Format(WinTid_AbsenceCheck_UserSelfDeclaredSuspendedUntil, DataHelper.ConvertToShortDateString(EmployeeCargo.SelfDeclaredSickLeaveLock));
        acrCargo.MessageForEmployee = string.Format(WinTid_AbsenceCheck_EmployeeSelfDeclaredSuspendedUntil, DataHelper.ConvertToShortDateString(suspendedDate));
      }
    }

    public void CheckEmployeeStart(AbsenceCheckResultsCargo acrCargo)
    {
      // Both parts must hold: too few months employed, and a start date strictly before
      // AbsenceDate. For example, with a minimum of 2 months and a start 1 month earlier, the
      // absence is denied; a start on or after AbsenceDate is not denied here.
      if (AbsenceCheckHelper.DurationInMonths(this.EmployeeCargo.StartDate, this.AbsenceDate) < 
        this.AbsenceCheckCargo.MinMonthsEmployedBeforeSelfDeclared &&
        this.EmployeeCargo.StartDate < this.AbsenceDate)
      {
        acrCargo.MessageForManager = String.Format(WinTid_AbsenceCheck_UserSelfDeclaredAfterEmployedDate, 
          this.AbsenceCheckCargo.MinMonthsEmployedBeforeSelfDeclared.ToString());
        acrCargo.MessageForEmployee = String.Format(WinTid_AbsenceCheck_EmployeeSelfDeclaredAfterEmployedDate,
          this.AbsenceCheckCargo.MinMonthsEmployedBeforeSelfDeclared.ToString());
        acrCargo.AbsenceCheckReturn = AbsenceCheckReturnValue.Denied;
      }
    }

    public void CheckSelfDeclaredInPeriodWithSickLeave(AbsenceCheckResultsCargo acrCargo)
    {
      // Any entry in FullTimeSickAbsenceList denies the absence, whatever its dates; a null
      // SickLeaveData passes.
      if (this.SickLeaveData != null && this.SickLeaveData.FullTimeSickAbsenceList.Count > 0)
      {
        acrCargo.MessageForManager = WinTid_AbsenceCheck_UserSelfDeclaredWhileFullTimeSick;
        acrCargo.MessageForEmployee = WinTid_AbsenceCheck_EmployeeSelfDeclaredWhileFullTimeSick;
        acrCargo.AbsenceCheckReturn = AbsenceCheckReturnValue.Denied;
      }
    }

    public void CheckAgainstPreviousSickLeave(AbsenceCheckResultsCargo acrCargo)
    {
      if (this.SickLeaveData != null && this.SickLeaveData.LastPreviousSickLeave != null)
      {
        // There is no upper bound, so result days after AbsenceDate are included too.
        List<DagligResultatTabellCargo> resultsAfterSickLeave = ResultsInPeriod.Where(x => x.Dato > this.SickLeaveData.LastPreviousSickLeave.FravaerTilDato).ToList();
        // A previous sick leave that reached the employer period needs a work gap of its own size,
        // tested in SelfDeclaredAllowedAfterSickWhenThereHasBeenWorkdaysBetween. A shorter leave
        // needs only one result day after it.
        if (this.SickLeaveData.LastPreviousSickLeave.TilSykedag >= this.AbsenceCheckCargo.EmployerPeriod)
        {
          if (!resultsAfterSickLeave.Any() || !SelfDeclaredAllowedAfterSickWhenThereHasBeenWorkdaysBetween(resultsAfterSickLeave))
          {
            acrCargo.MessageForEmployee = string.Format(WinTid_AbsenceCheck_UserSelfDeclaredAfterSick, this.AbsenceCheckCargo.EmployerPeriod.ToString());
            acrCargo.MessageForManager = string.Format(WinTid_AbsenceCheck_EmployeeSelfDeclaredAfterSick, this.AbsenceCheckCargo.EmployerPeriod.ToString());
            acrCargo.AbsenceCheckReturn = AbsenceCheckReturnValue.Denied;
          }
        }
        else
        {
          if (resultsAfterSickLeave.Count == 0)
          {
            acrCargo.MessageForManager = WinTid_AbsenceCheck_UserSelfDeclaredAfterShortDurationSick;
            acrCargo.MessageForEmployee = WinTid_AbsenceCheck_EmployeeSelfDeclaredAfterShortDurationSick;
            acrCargo.AbsenceCheckReturn = AbsenceCheckReturnValue.Denied;
          }
        }
      }
    }

    public void CheckLimitsReachedStandardAgreement(AbsenceCheckResultsCargo acrCargo)
    {
      int sickBalance = GetSelfDeclaredSickBalance(EgenmeldingsTypeEnum.Standard, this.AbsenceDate);
      LimitsReachedMessage(acrCargo, sickBalance);
    }

    public void CheckLimitsReachedIaAgreement(AbsenceCheckResultsCargo acrCargo)
    {
      if (this.AbsenceList.Count > 0 || this.HistoricalSelfDeclaredSickAbsences.Count > 0)
      {
        int sickBalance = GetSelfDeclaredSickBalance(EgenmeldingsTypeEnum.InkluderendeArbeidsliv, this.AbsenceDate);
        LimitsReachedMessage(acrCargo, sickBalance);
      }
    }

    public void CheckNumberOfAbsencesWithinPeriodLimit(AbsenceCheckResultsCargo acrCargo)
    {
      // The window covers EmployerPeriod days, ending on AbsenceDate. For example, EmployerPeriod
      // 16 and an absence on the 20th give a first day of the 5th.
      DateTime firstDayInEmployerPeriod = this.AbsenceDate.AddDays(-this.AbsenceCheckCargo.EmployerPeriod + 1);
      // An absence counts if it ends inside the window, even when it started before it.
      List<BeregnetFravaerCargo> absenceListInRange = this.AbsenceList.Where(d => d.FravaerTilDato >= firstDayInEmployerPeriod).ToList();
      List<SelfDeclaredSickHistoryCargo> historicalSelfDeclaredSickAbsences = this.HistoricalSelfDeclaredSickAbsences.Where(d => d.SelfDeclaredSickDate >= firstDayInEmployerPeriod).ToList();
      if (absenceListInRange.Count > 0 || historicalSelfDeclaredSickAbsences.Count > 0)
      {
        // The day count is clipped to the window interval. Reaching MaxDuringEmployerPeriod, not
        // only exceeding it, denies the absence.
        if (GetNumberOfSelfDeclaredDaysDuringPeriod(absenceListInRange, new DateTimeInterval(firstDayInEmployerPeriod, this.AbsenceDate)) >=
          this.AbsenceCheckCargo.MaxDuringEmployerPeriod)
        {
          acrCargo.MessageForManager = string.Format(WinTid_AbsenceCheck_UserSelfDeclaredTooManyWithinPeriod,
            this.AbsenceCheckCargo.MaxDuringEmployerPeriod, this.AbsenceCheckCargo.EmployerPeriod);
          acrCargo.MessageForEmployee = String.Format(WinTid_AbsenceCheck_EmployeeSelfDeclaredTooManyWithinPeriod,
            this.AbsenceCheckCargo.MaxDuringEmployerPeriod, this.AbsenceCheckCargo.EmployerPeriod);
          acrCargo.AbsenceCheckReturn = AbsenceCheckReturnValue.Denied;
        }
      }
    }

    public int GetSelfDeclaredSickBalance(EgenmeldingsTypeEnum agreementType, DateTime absenceDate)
    {
      // Builds the stored absences plus the no-work gaps between them. These are merged with the
      // history through the helper and clipped to StartDateForCheck..absenceDate.
      List<DateTimeInterval> periodsWithoutWork = GetPeriodsWithoutWork(AbsenceList);
      IEnumerable<DateTimeInterval> periodsWithinEmploymentPeriod = 
        AbsenceCheckHelper.ListAbsencePeriodsWithinLimits(
          AbsenceCheckHelper.CombineHistoricalAndCalculatedSelfDeclaredSick(HistoricalSelfDeclaredSickAbsences, periodsWithoutWork),
          new DateTimeInterval(this.StartDateForCheck, absenceDate));
      // Day sum versus count: periods of 2 days and 1 day give 3 under IA and 2 under the standard
      // agreement.
      if (agreementType == EgenmeldingsTypeEnum.InkluderendeArbeidsliv)
      {
        return periodsWithinEmploymentPeriod.Sum(x => x.DurationDaysIncludingStartAndEnd);
      }
      else
      {
        return periodsWithinEmploymentPeriod.Count();
      }
    }

    private List<DateTimeInterval> GetPeriodsWithoutWork(List<BeregnetFravaerCargo> caculatedAbsences)
    {
      // Every stored absence is kept as an interval; the gaps are appended after them.
      List<DateTimeInterval> listOfPeriodsWithoutWork = caculatedAbsences.Select(x => new DateTimeInterval(x.FravaerFraDato, x.FravaerTilDato)).ToList();
      BeregnetFravaerCargo previousAbsence = null;
      foreach (BeregnetFravaerCargo absence in caculatedAbsences)
      {
        if (previousAbsence != null)
        {
          // The gap runs from the day after the previous end through the next start. With absences
          // ending on the 2nd and starting on the 4th, it is the 3rd to the 4th, and it is added
          // only when the helper finds no work day in it.
          DateTimeInterval dateTimeIntervalBetween = new DateTimeInterval(
            previousAbsence.FravaerTilDato.AddDays(1), absence.FravaerFraDato);
          if (!AbsenceCheckHelper.ThereHasBeenWorkDaysBetweenDates(
            this.ResultsInPeriod, dateTimeIntervalBetween.Start, dateTimeIntervalBetween.End,
            this.AllAbsenceCodes, this.WorkHourLengths))
          {
            listOfPeriodsWithoutWork.Add(dateTimeIntervalBetween);
          }
        }
        previousAbsence = absence;
      }
      return listOfPeriodsWithoutWork;
    }

    private bool SelfDeclaredAllowedAfterSickWhenThereHasBeenWorkdaysBetween(List<DagligResultatTabellCargo> resultsAfterSickLeave)
    {
      bool isSelfdeclaredAllowed = true;
      // Takes the first match in list order, and ResultsInPeriod keeps its input order. Example:
      // EmployerPeriod 16 and a match 10 days before AbsenceDate give 10 < 16, so the absence is
      // denied.
      DagligResultatTabellCargo resultInEmployerPer = resultsAfterSickLeave.Find(res => res.Dato > this.SickLeaveData.LastPreviousSickLeave.FravaerTilDato && res.Dato < AbsenceDate);
      if (resultInEmployerPer == null)
      {
        isSelfdeclaredAllowed = false;
      }
      else if ((AbsenceDate - resultInEmployerPer.Dato).Days < this.AbsenceCheckCargo.EmployerPeriod)
      {
        isSelfdeclaredAllowed = false;
      }
      return isSelfdeclaredAllowed;
    }

    private void LimitsReachedMessage(AbsenceCheckResultsCargo acrCargo, int usedAbsenceCount)
    {
      // The entry with the latest end date; null when AbsenceList is empty.
      BeregnetFravaerCargo previousSelfDeclared = GetPreviousSelfDeclared();
      bool appendedToEarlierEgenmelding = false;
      int previousIncidentDayCount = 0;
      int selfDeclaredToShow = usedAbsenceCount;
      // A self-declared absence ending yesterday is continued, not counted anew. So one is
      // subtracted from the used count, and its day count carries into the current incident.
      if (previousSelfDeclared?.FravaerTilDato == this.AbsenceDate.AddDays(-1))
      {
        appendedToEarlierEgenmelding = true;
        previousIncidentDayCount = previousSelfDeclared.AntallDogn;
        selfDeclaredToShow -= 1;
      }
      else if (this.AbsenceOutFromDayBefore?.Any() == true)
      {
        // The day before counts as one day of the same incident. A self-declared absence ending
        // two days earlier is joined to it as well.
        previousIncidentDayCount = 1;
        appendedToEarlierEgenmelding = true;
        // If there was a self-declared pervious to the "Ferie" which was dated 2 days earlier
        if (previousSelfDeclared != null && previousSelfDeclared.FravaerTilDato == this.AbsenceDate.AddDays(-2))
        {
          previousIncidentDayCount += previousSelfDeclared.AntallDogn;
          selfDeclaredToShow -= 1;
        }
      }
      // If limit is reached just show the message and return
      if (ShowDeniedMessageIfLimitExceeded(acrCargo, selfDeclaredToShow))
      {
        return;
      }
      // Calculate numbers left for "show warning if x number of last selfdeclared"
      bool showLast = DataHelper.Int2bool(this.AbsenceCheckCargo.WarningWhenLast);
      bool showLastBut1 = DataHelper.Int2bool(this.AbsenceCheckCargo.WarningWhenLastBut1);
      int? daysLeftInCurrentIncident = null;
      if (showLast || showLastBut1)
      {
        // Example: a maximum of 3 days and a previous incident of 1 day give 3 - 1 - 1 = 1 day
        // left. This is shown in the alternative warning texts when it is above zero.
        if (appendedToEarlierEgenmelding)
        {
          // "MaxDays - AmountPreviousSelfDeclared - 1 for this one"
          daysLeftInCurrentIncident = this.AbsenceCheckCargo.MaxDuringEmployerPeriod - previousIncidentDayCount - 1;
        }
        else
        {
          // "MaxDays - 1 for this one"
          daysLeftInCurrentIncident = this.AbsenceCheckCargo.MaxDuringEmployerPeriod - 1;
        }
      }

      ShowMessageLastOrSecondToLast(acrCargo, selfDeclaredToShow, daysLeftInCurrentIncident);
    }

    private bool ShowDeniedMessageIfLimitExceeded(AbsenceCheckResultsCargo acrCargo, int usedAbsenceCount)
    {
      // Check if too many selfdeclared already
      if (usedAbsenceCount >= this.AbsenceCheckCargo.MaxSelfDeclared)
      {
        // Example: with MaxSelfDeclared 4, a used count of 4 is denied, 3 gets the last-one
        // warning and 2 the second-last warning.
        acrCargo.MessageForManager = WinTid_AbsenceCheck_UserSelfDeclaredTooMany;
        acrCargo.MessageForEmployee = WinTid_AbsenceCheck_EmployeeSelfDeclaredTooMany;
        acrCargo.AbsenceCheckReturn = AbsenceCheckReturnValue.Denied;
        return true;
      }
      return false;
    }

    private void ShowMessageLastOrSecondToLast(AbsenceCheckResultsCargo acrCargo, int usedAbsenceCount, int? daysLeftInCurrentIncident)
    {
      bool showLast = DataHelper.Int2bool(this.AbsenceCheckCargo.WarningWhenLast);
      bool showLastBut1 = DataHelper.Int2bool(this.AbsenceCheckCargo.WarningWhenLastBut1);
      // Stop now if we do not show the last nor the second to last
      if (!showLast && !showLastBut1)
      {
        // Leaves the result at Passed, with no message.
        return;
      }
      // A null or zero value falls back to the plain warning texts without a day count.
      bool incidentIsLonger = daysLeftInCurrentIncident != null && daysLeftInCurrentIncident > 0;
      // The non-short-circuit & still gives the logical AND, because both sides are bool.
      if ((usedAbsenceCount == this.AbsenceCheckCargo.MaxSelfDeclared - 1) & showLast)
      {
        if (incidentIsLonger)
        {
          acrCargo.MessageForManager = string.Format(WinTid_AbsenceCheck_UserSelfDeclaredTheLastAlternative, daysLeftInCurrentIncident);
          acrCargo.MessageForEmployee = string.Format(WinTid_AbsenceCheck_EmployeeSelfDeclaredTheLastAlternative, daysLeftInCurrentIncident);
        }
        else
        {
          acrCargo.MessageForManager = WinTid_AbsenceCheck_UserSelfDeclaredTheLast;
          acrCargo.MessageForEmployee = WinTid_AbsenceCheck_EmployeeSelfDeclaredTheLast;
        }
        acrCargo.AbsenceCheckReturn = AbsenceCheckReturnValue.PassedWithMessage;
      }
      else if ((usedAbsenceCount == this.AbsenceCheckCargo.MaxSelfDeclared - 2) & showLastBut1)
      {
        if (incidentIsLonger)
        {
          acrCargo.MessageForManager = string.Format(WinTid_AbsenceCheck_UserSelfDeclaredTheSecondLastAlternative, daysLeftInCurrentIncident);
          acrCargo.MessageForEmployee = string.Format(WinTid_AbsenceCheck_EmployeeSelfDeclaredTheSecondLastAlternative, daysLeftInCurrentIncident);
        }
        else
        {
          acrCargo.MessageForManager = WinTid_AbsenceCheck_UserSelfDeclaredTheSecondLast;
          acrCargo.MessageForEmployee = WinTid_AbsenceCheck_EmployeeSelfDeclaredTheSecondLast;
        }
        acrCargo.AbsenceCheckReturn = AbsenceCheckReturnValue.PassedWithMessage;
      }
    }

    private BeregnetFravaerCargo GetPreviousSelfDeclared()
    {
      // Ties on the latest end date resolve to the first entry in start-date order, because Find
      // scans the sorted list.
      DateTime? maxDateForPreviousSelfDeclared = (this.AbsenceList.Any() ? this.AbsenceList.Max(x => x.FravaerTilDato) : null);
      return maxDateForPreviousSelfDeclared != null ? this.AbsenceList.Find(x => x.FravaerTilDato == maxDateForPreviousSelfDeclared) : null;
    }

    public int GetNumberOfSelfDeclaredDaysDuringPeriod(List<BeregnetFravaerCargo> absences, DateTimeInterval limitedByDates)
    {
      // Uses the helper's version of the gap logic, not the private GetPeriodsWithoutWork. The
      // full history is combined, and the helper limits it to the given dates.
      List<DateTimeInterval> periodsWithoutWork = AbsenceCheckHelper.GetPeriodsWithoutWork(
        absences.Select(x => new DateTimeInterval(x.FravaerFraDato, x.FravaerTilDato)).ToList(),
        ResultsInPeriod, AllAbsenceCodes, WorkHourLengths);
      return AbsenceCheckHelper.GetAbsencePeriodsDuration(
        AbsenceCheckHelper.CombineHistoricalAndCalculatedSelfDeclaredSick(HistoricalSelfDeclaredSickAbsences, periodsWithoutWork), limitedByDates);
    }
  }
}
