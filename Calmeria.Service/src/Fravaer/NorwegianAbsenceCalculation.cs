/*
 * Turns daily result rows and planned sick-leave registrations into absence periods, adjusts the
 * sick periods around vacations and self-declared sick days, numbers the accumulated sick days,
 * and updates the employee's vacation balances. CalculateAbsence runs the steps in a fixed order,
 * because each step consumes the lists the earlier ones produced. AccumulateSickAbsenceDays writes
 * into the result objects in place. Throughout, a result category equals the absence code plus
 * 1000. Codes and categories are read once from the settings mapping list when the object is
 * constructed.
 */
using Itenso.TimePeriod;
using Calmeria.Cargo;
using Calmeria.Cargo.AbsenceCheck;
using Calmeria.Cargo.Ansatt;
using Calmeria.Cargo.Felles;
using Calmeria.Cargo.Fravaer;
using Calmeria.Cargo.Resultat;
using Calmeria.Service.AbsenceCheck;
using SupportLibrary.Extensions;
using SupportLibrary.Helpers;
using SupportLibrary.SupportLib;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Calmeria.Service.Fravaer
{
  /// <summary>
  /// Works on many date ranges that are inclusive of both ends. Where a duration must count days, a
  /// range is built from the day before its first day, so the day difference equals the inclusive
  /// day count.
  /// </summary>
  public class NorwegianAbsenceCalculation : AbsenceCalculation
  {
    /// <summary>
    /// Sentinel for a code or category whose setting is missing or empty.
    /// </summary>
    private const int NotDefined = -1;
    /// <summary>
    /// Employer period, in days, used when no absence-check setup is supplied.
    /// </summary>
    private const int DefaultEmployerPeriod = 16;
    /// <summary>
    /// Summed-hours category searched in AccumulateSickAbsenceDays to find a day with worked hours
    /// between two sick periods.
    /// </summary>
    private const int SumHoursActual = 95;
    private const int SumHours = 98;
    /// <summary>
    /// Percentage given to the self-declared periods that CalculateSelfDeclaredRelatedToSick
    /// rebuilds.
    /// </summary>
    private const double SelfDeclaredPercentage = 100d;

    /// <summary>
    /// The codes below come from settings. The two vacation categories are the matching vacation
    /// code plus 1000.
    /// </summary>
    private int _expectingSick = NotDefined;
    private int _treatmentDaysCode = NotDefined;
    private int _vacationCode = NotDefined;
    private int _vacationWithoutPayCode = NotDefined;
    private int _vacationCategory = NotDefined;
    private int _vacationWithoutPayCategory = NotDefined;
    
    /// <summary>
    /// Rows with a positive result or a correction further than 0.001 from zero, sorted by date.
    /// The work-day checks between two dates use these rows.
    /// </summary>
    protected List<DagligResultatTabellCargo> DaysWithResults { get; set; } = new();

    public NorwegianAbsenceCalculation(List<AnsattPlanlagtFravaerCargo> plannedAbsences,
      List<DagligResultatTabellCargo> allResults, GeneriskIdOgCargoListe<int, FravaerskodeCargo> allAbsenceCodes,
      List<WtSystemCargo> wtSystemMappingList, Dictionary<EgenmeldingsTypeEnum, AbsenceCheckCargo> absenceCheckSetup,
      RelationCargoList<HolidaysCargo> statutoryHolidays,
      Dictionary<long, GeneriskIdOgVerdiListe<DateTime, double>> workHours, EmployeeCargo employeeCargo,
      List<VacationHoursBalanceCargo> lastCalculatedVacationResult,
      List<VacationHoursBalanceCargo> lastCalculatedVacationWithoutPayResult,
      List<DagligResultatTabellCargo> vacationResults, List<int> selfDeclaredSickCodes, List<int> sickLeaveCodes,
      DateTime endDate)
    {
      PlannedAbsencesAndSickLeaves = plannedAbsences;
      AllCalculatedDailyResults = allResults;
      // The 0.001 tolerance treats tiny floating-point corrections as zero.
      DaysWithResults = AllCalculatedDailyResults
        .FindAll(d => d.DagligResultatResultat > 0 || Math.Abs(d.DagligResultatKorreksjon - 0) > 0.001)
        .OrderBy(x => x.Dato).ToList();
      AllAbsenceCodes = allAbsenceCodes;
      AbsenceCheckSetup = absenceCheckSetup;
      WtSystemMappingList = wtSystemMappingList;
      StatutoryHolidays = statutoryHolidays;
      WorkHoursFromScheme = workHours;
      EndDate = endDate;
      // These calls must run before the filter below. That filter uses the treatment-days code,
      // the expecting-sick setting and SickLeaveCodes, and FindAll evaluates it immediately.
      InitializeSickCodes(absenceCheckSetup);
      InitializeVacationCodesAndCategories();
      SickLeaveCodes = sickLeaveCodes;
      // Keeps rows in categories 1001–1999 (absence codes 1–999) that have any positive value. It
      // drops sick categories already covered by a planned registration, because CalculateSick
      // builds those periods from the registrations.
      NotPlannedOrSickLeaveAbsenceResults = allResults
        .FindAll(x => x.KategoriNr is <= 1999 and >= 1001 &&
          (x.DagligResultatResultat > 0 || x.KorrigertResultat > 0 || x.KorrigertResultatDager > 0 ||
            x.DagligResultatDager > 0) && !(IsSickCodeBasedOnCategory(x.KategoriNr) && SickAbsenceRegisteredInPlanned(x)))
        .OrderBy(x => x.KategoriNr).ThenBy(x => x.Dato).ThenBy(x => x.AnsattNr).ToList();
      EmployeeCargo = employeeCargo;
      LastCalculatedVacationBalance = lastCalculatedVacationResult;
      LastCalculatedVacationWithoutPayBalance = lastCalculatedVacationWithoutPayResult;
      VacationResults = vacationResults;
      SelfDeclaredSickCodes = selfDeclaredSickCodes;
    }

    /// <summary>
    /// Sets only the inputs that CalculateVacation reads: settings, end date, employee and the
    /// vacation results and balances.
    /// </summary>
    public NorwegianAbsenceCalculation(List<VacationHoursBalanceCargo> lastCalculatedVacation, List<VacationHoursBalanceCargo> lastCalculatedVacationWithoutPay,
      List<DagligResultatTabellCargo> vacationResults, DateTime endDate, List<WtSystemCargo> wtSystemMappinglist, EmployeeCargo employee)
    {
      EndDate = endDate;
      LastCalculatedVacationBalance = lastCalculatedVacation;
      LastCalculatedVacationWithoutPayBalance = lastCalculatedVacationWithoutPay;
      WtSystemMappingList = wtSystemMappinglist;
      EmployeeCargo = employee;
      InitializeVacationCodesAndCategories();
      VacationResults = vacationResults;
    }

    public NorwegianAbsenceCalculation() {}

    /// <summary>
    /// A category is derived only when its code is configured, so a missing setting leaves both
    /// code and category at -1.
    /// </summary>
    private void InitializeVacationCodesAndCategories()
    {
      _vacationCode = GetWtSystemSettingValueInt(wtSystemNokkelEnum.ferie_kode);
      _vacationWithoutPayCode = GetWtSystemSettingValueInt(wtSystemNokkelEnum.vacation_without_pay);
      if (_vacationCode != NotDefined)
      {
        _vacationCategory = _vacationCode + 1000;
      }

      if (_vacationWithoutPayCode != NotDefined)
      {
        _vacationWithoutPayCategory = _vacationWithoutPayCode + 1000;
      }
    }

    /// <summary>
    /// A null or empty setup falls back to 16 days. A non-empty setup must contain the Standard
    /// entry, because the dictionary indexer throws when the key is missing.
    /// </summary>
    private void InitializeSickCodes(Dictionary<EgenmeldingsTypeEnum, AbsenceCheckCargo> absenceCheckSetup)
    {
      if (absenceCheckSetup == null)
      {
        EmployerPeriod = DefaultEmployerPeriod;
      }
      else
      {
        EmployerPeriod = absenceCheckSetup.Count > 0
          ? absenceCheckSetup[EgenmeldingsTypeEnum.Standard].EmployerPeriod
          : DefaultEmployerPeriod;
      }

      // Each of these stays -1 when the setting is absent.
      _expectingSick = GetWtSystemSettingValueInt(wtSystemNokkelEnum.avventende_syk_kode);
      _treatmentDaysCode = GetWtSystemSettingValueInt(wtSystemNokkelEnum.TreatmentDaysCode);
    }

    /// <summary>
    /// The order matters. Sick periods are split around vacations before self-declared periods are
    /// compared with them. Sick days are accumulated over the final sick and self-declared lists.
    /// </summary>
    public override CalculatedAbsencesCargo CalculateAbsence()
    {
      IEnumerable<BeregnetFravaerCargo> calcuatedResultList = new List<BeregnetFravaerCargo>();
      var calculatedAbsenceResults = CalculateAbsenceBasedOnDailyResultsOnly();
      var calculatedSickLeaveResult = CalculateSick();
      calculatedSickLeaveResult = CalculateSickRelatedToVacation(calculatedSickLeaveResult, calculatedAbsenceResults);
      // The self-declared list holds either the original objects or rebuilt ones.
      var selfDeclaredSickResults = CalculateSelfDeclaredRelatedToSick(calculatedAbsenceResults, calculatedSickLeaveResult);
      AccumulateSickAbsenceDays(selfDeclaredSickResults, calculatedSickLeaveResult);
      // Self-declared periods are removed here because selfDeclaredSickResults already holds them,
      // possibly rebuilt, so they are not output twice.
      calculatedAbsenceResults = calculatedAbsenceResults.FindAll(e => !IsSelfDeclaredSick(e.FravaerskodeNr));
      calcuatedResultList = calcuatedResultList
        .Concat(calculatedAbsenceResults)
        .Concat(selfDeclaredSickResults)
        .Concat(calculatedSickLeaveResult);
      // Writes the vacation figures into EmployeeCargo, which is returned below.
      CalculateVacation();
         
      return new CalculatedAbsencesCargo {
        CalculatedResultsList = calcuatedResultList.ToList(),
        UpdatedEmployeeCargo = EmployeeCargo
      };
    }

    /// <summary>
    /// Walks sick and self-declared periods by start date and sets TilSykedag on each. TilSykedag
    /// is the accumulated sick days from the start of its chain to the period's end.
    /// fravaerStartDato holds the first day of the current chain. The method mutates the objects in
    /// both input lists.
    /// </summary>
    private void AccumulateSickAbsenceDays(List<BeregnetFravaerCargo> selfDeclaredList, List<BeregnetFravaerCargo> sickLeaveList)
    {
      var fravaerStartDato = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
      var sickAbsenceList = sickLeaveList.Concat(selfDeclaredList).OrderBy(x => x.FravaerFraDato);
      if (sickAbsenceList.Any())
      {
        BeregnetFravaerCargo previousAbsence = null;
        foreach (var currentAbsence in sickAbsenceList)
        {
          if (previousAbsence == null)
          {
            fravaerStartDato = currentAbsence.FravaerFraDato;
            currentAbsence.TilSykedag = GetAccumulatedSickDays(sickAbsenceList.ToList(), fravaerStartDato, currentAbsence);
     
            currentAbsence.IsInitialSickAbsence = true;
            previousAbsence = currentAbsence;
            continue;
          }
          
          // When the previous period ended before this one starts, the reference becomes the
          // period with the latest end date before this start. Because the sort is by start date,
          // that may not be the period visited just before.
          if (previousAbsence.FravaerTilDato < currentAbsence.FravaerFraDato)
          {
            var prev = sickAbsenceList
              .Where(x => x.FravaerTilDato < currentAbsence.FravaerFraDato)
              .OrderBy(x => x.FravaerTilDato)
              .ToList();
            
            if (prev.Any())
            {
              previousAbsence = prev.Last();
            }
            
          }
          
          // Example: previous ends Mar 10 and current starts Mar 15. Then Mar 14 − Mar 10 gives a
          // gap of 4 days, and with an employer period of 16 the chain continues. Overlapping
          // periods give a negative gap, so they also continue the chain.
          var gapBetweenAbsences = currentAbsence.FravaerFraDato.Yesterday() - previousAbsence.FravaerTilDato;
          if (gapBetweenAbsences.Days < EmployerPeriod)
          {
            currentAbsence.TilSykedag = GetAccumulatedSickDays(sickAbsenceList.ToList(), fravaerStartDato, currentAbsence);
          }
          else if (previousAbsence.AntallDogn < EmployerPeriod)
          {
            fravaerStartDato = currentAbsence.FravaerFraDato;
            currentAbsence.TilSykedag = GetAccumulatedSickDays(sickAbsenceList.ToList(), fravaerStartDato, currentAbsence);
            currentAbsence.IsInitialSickAbsence = true;
          }
          else
          {
            var workResultDate = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
            // Takes the first summed-hours row in list order for job 0 with a positive corrected
            // result, dated after the previous end and before the current end.
            var lastWorkdayResult = AllCalculatedDailyResults.Find(res => (res.KategoriNr == SumHours || res.KategoriNr == SumHoursActual) && res.JobbNr == 0 && res.Dato > previousAbsence.FravaerTilDato && res.Dato < currentAbsence.FravaerTilDato && res.KorrigertResultat > 0);
            if (lastWorkdayResult != null)
            {
              workResultDate = lastWorkdayResult.Dato;
            }

            // With no worked day found in between, the chain continues despite the long gap.
            if (workResultDate == PublicConstants.DATETIME_MINVALUE_FOR_WINTID())
            {
              currentAbsence.TilSykedag = GetAccumulatedSickDays(sickAbsenceList.ToList(), fravaerStartDato, currentAbsence);
              previousAbsence = currentAbsence;
            }
            else
            {
              // Restarts the chain only when the worked day lies at least an employer period
              // before this absence starts.
              if ((currentAbsence.FravaerFraDato - workResultDate).Days >= EmployerPeriod)
              {
                fravaerStartDato = currentAbsence.FravaerFraDato;
                currentAbsence.IsInitialSickAbsence = true;
              }
              currentAbsence.TilSykedag = GetAccumulatedSickDays(sickAbsenceList.ToList(), fravaerStartDato, currentAbsence);
            }
          }
          previousAbsence = currentAbsence;
        }
      }
    }

    /// <summary>
    /// Takes the periods that start between the chain start and the current end, in the given
    /// order. Each period is turned into a range from the day before its first day with work hours
    /// to its end, clipped at the current end. Non-work gaps between periods are added, overlapping
    /// ranges are merged, and the whole days are summed.
    /// </summary>
    private int GetAccumulatedSickDays(List<BeregnetFravaerCargo> sickAbsenceList, DateTime fravaerStartDato, BeregnetFravaerCargo current)
    {
      var x = sickAbsenceList.Where(x => x.FravaerFraDato >= fravaerStartDato && x.FravaerFraDato <= current.FravaerTilDato);
      var retVal = new TimePeriodCollection();

      var lastPeriodIncluded = false;
      BeregnetFravaerCargo previous = null;
      foreach (var y in x)
      {
        var firstDayWithWorkHours = AbsenceCheckHelper.GetFirstDayWithWorkhoursInAbsencePeriod(AllCalculatedDailyResults,
          new DateTimeInterval(y.FravaerFraDato, y.FravaerTilDato, false), AllAbsenceCodes, WorkHoursFromScheme, StatutoryHolidays);
        // A period reaching past the current end is clipped to that end, and the loop stops after
        // it, because later periods start even further on.
        if (y.FravaerTilDato > current.FravaerTilDato)
        {
          // Example: first work day Mar 3 and end Mar 5 give the range Mar 2–Mar 5, which counts 3
          // days (Mar 3, 4 and 5).
          retVal.Add(new TimeRange(firstDayWithWorkHours.Yesterday(), current.FravaerTilDato, false));
          lastPeriodIncluded = true;
        }
        else
        {
          retVal.Add(new TimeRange(firstDayWithWorkHours.Yesterday(), y.FravaerTilDato, false));
        }
        IncludeNonWorkDaysBetweenSelfDeclaredAbsences(y, previous, retVal);
        previous = y;
        if (lastPeriodIncluded)
        {
          break;  
        }
      }

      // Merging the ranges makes overlapping periods count each day once.
      var combiner = new TimePeriodCombiner<TimeRange>();
      var combinedPeriods = combiner.CombinePeriods(retVal);
      var totalDays = combinedPeriods.Sum(x => x.Duration.Days);
      return totalDays;
    }

    /// <summary>
    /// Adds a gap between two non-overlapping periods to the counted days when no work day falls
    /// inside it. This applies to any code except the treatment-days code.
    /// </summary>
    private void IncludeNonWorkDaysBetweenSelfDeclaredAbsences(BeregnetFravaerCargo current, BeregnetFravaerCargo previous, ITimePeriodCollection periods)
    { 
      if (previous == null || current == null || DateTimeHelper.DateIntervalsHaveOverlapInclusive(previous.FravaerFraDato,previous.FravaerTilDato,current.FravaerFraDato,current.FravaerTilDato))
      {
        return;
      }

      if (current.FravaerskodeNr != _treatmentDaysCode)
      {
        var gap = new DateTimeInterval(previous.FravaerTilDato.Tomorrow(),current.FravaerFraDato,false);
        if (!AbsenceCheckHelper.ThereHasBeenWorkDaysBetweenDates(DaysWithResults,gap.Start, gap.End,AllAbsenceCodes,WorkHoursFromScheme))
        {
          // Example: previous ends Mar 10 and current starts Mar 13. The range Mar 10–Mar 13 adds
          // Mar 11, 12 and 13, and the merge then removes any overlap with the current period.
          periods.Add(new TimeRange(gap.Start.Yesterday(), gap.End, false));  
        }
      }
    }

    /// <summary>
    /// When EndDate falls on the day and month of the vacation-year start, nothing is counted, so
    /// taken becomes 0 and remaining equals the allowance. Otherwise vacation taken is summed
    /// either in days from the vacation results or in hours from the last balances dated on or
    /// after the year start. Vacation without pay is written straight into EmployeeCargo.
    /// </summary>
    internal void CalculateVacation()
    {
      var vacationInDays = 0d;
      var vacationLimit = AbsenceCheckHelper.GetVacationYearStartDate(WtSystemMappingList);
      if (EndDate.Day != vacationLimit.Day || EndDate.Month != vacationLimit.Month )
      {
        if (EmployeeCargo.VacationCountedInDays)
        {
          vacationInDays = GetVacationBalanceForVacationCountedInDays(_vacationCategory);
          EmployeeCargo.VacationWithoutPayBalance = GetVacationBalanceForVacationCountedInDays(_vacationWithoutPayCategory);
        }
        else
        {
          var vacationResults = LastCalculatedVacationBalance?.Where(x => DateTime.Compare(x.Date, vacationLimit) >= 0);
          if (vacationResults != null)
          {
            vacationInDays = vacationResults.Sum(x => x.ResultOutHours);
          }
          var vacationWithoutPayResults = LastCalculatedVacationWithoutPayBalance?.Where(x => DateTime.Compare(x.Date, vacationLimit) >= 0);
          if (vacationWithoutPayResults != null)
          {
            EmployeeCargo.VacationWithoutPayBalance = vacationWithoutPayResults.Sum(x => x.ResultOutHours);
          }
        }
      }
      // Example: an allowance of 25 with 7 taken gives 18 remaining.
      var remainingVacationDays = EmployeeCargo.VacationAllowanceCurrent - vacationInDays;
      // The employee is updated only when either figure differs by more than 0.001.
      if ((Math.Abs(EmployeeCargo.VacationRemaining - remainingVacationDays) > 0.001) ||
        (Math.Abs(EmployeeCargo.VacationTaken - vacationInDays) > 0.001))
      {
        EmployeeCargo.VacationRemaining = remainingVacationDays;
        EmployeeCargo.VacationTaken = vacationInDays;
      }
    }

    /// <summary>
    /// Returns 0 when the category is not configured. Otherwise it sums the vacation results of
    /// that category across positions, in days.
    /// </summary>
    private double GetVacationBalanceForVacationCountedInDays(int vacationCategory)
    {
      double vacationInDays = 0;
      if (vacationCategory != NotDefined)
      {
        vacationInDays = AbsenceCheckHelper.GetAccumulatedResultsAcrossPositionsForEmployee(VacationResults.Where(x => x.KategoriNr == vacationCategory), VisningsModusEnum.Days);
      }
      return vacationInDays;
    }

    /// <summary>
    /// For each self-declared period, finds the first sick period in list order for the same
    /// employee that starts after it. The self-declared period is kept unchanged when there is no
    /// such sick period, when the sick period starts more than an employer period after it ends, or
    /// when work days lie in between.
    /// </summary>
    private List<BeregnetFravaerCargo> CalculateSelfDeclaredRelatedToSick(List<BeregnetFravaerCargo> calculatedResults, List<BeregnetFravaerCargo> calculatedSickLeaves)
    {
      var selfDeclaredList = calculatedResults.FindAll(e => IsSelfDeclaredSick(e.FravaerskodeNr));
      var filteredResults = new List<BeregnetFravaerCargo>();
      foreach (var selfDeclared in selfDeclaredList)
      {
        var sickLeavePeriod = calculatedSickLeaves.Find(s => s.FravaerFraDato > selfDeclared.FravaerFraDato && s.AnsattNr == selfDeclared.AnsattNr);
        if (sickLeavePeriod == null)
        {
          filteredResults.Add(selfDeclared);
           continue;
        }

        if ((sickLeavePeriod.FravaerFraDato - selfDeclared.FravaerTilDato).Days > EmployerPeriod)
        {
          filteredResults.Add(selfDeclared);
          continue;
        }

        // An overlapping self-declared period is rebuilt to end the day before the sick leave
        // starts.
        if (selfDeclared.FravaerTilDato >= sickLeavePeriod.FravaerFraDato)
        {
          var extendedSelfDeclared = CalculateOneAbsence(selfDeclared.AnsattNr, selfDeclared.FravaerFraDato,
            sickLeavePeriod.FravaerFraDato.Yesterday(), selfDeclared.FravaerskodeNr, SelfDeclaredPercentage);
          filteredResults.Add(extendedSelfDeclared);
        }
        else if (!AbsenceCheckHelper.ThereHasBeenWorkDaysBetweenDates(DaysWithResults,
            selfDeclared.FravaerTilDato.Tomorrow(), sickLeavePeriod.FravaerFraDato, AllAbsenceCodes, WorkHoursFromScheme))
        {
          var combinedSelfDeclaredAndSickLeave = CalculateOneAbsence(selfDeclared.AnsattNr, selfDeclared.FravaerFraDato,
            sickLeavePeriod.FravaerFraDato.Yesterday(), selfDeclared.FravaerskodeNr, SelfDeclaredPercentage);
          filteredResults.Add(combinedSelfDeclaredAndSickLeave);
        }
        else
        {
          filteredResults.Add(selfDeclared);
        }
      }

      return filteredResults;
    }

    /// <summary>
    /// Drops sick periods that lie wholly inside a vacation or unpaid vacation of the same
    /// employee. Sick periods that a vacation starts or ends inside are split into the windows
    /// outside the vacations and rebuilt with the same code and percentage. Other sick periods pass
    /// through unchanged.
    /// </summary>
    private List<BeregnetFravaerCargo> CalculateSickRelatedToVacation(List<BeregnetFravaerCargo> calculatedSickList, List<BeregnetFravaerCargo> calculatedAbsenceList)
    {
      var vacationList = calculatedAbsenceList.FindAll(s => s.FravaerskodeNr == _vacationCode || s.FravaerskodeNr == _vacationWithoutPayCode);
      var filteredResults = new List<BeregnetFravaerCargo>();
      foreach (var calculatedSickAbsence in calculatedSickList)
      {
        if (vacationList.Exists(ferie => calculatedSickAbsence.FravaerFraDato >= ferie.FravaerFraDato && calculatedSickAbsence.FravaerTilDato <= ferie.FravaerTilDato && ferie.AnsattNr == calculatedSickAbsence.AnsattNr))
        {
          continue;
        }

        var inbetweenVacationPeriods = vacationList.FindAll(vacation => vacation.FravaerFraDato >= calculatedSickAbsence.FravaerFraDato && vacation.FravaerFraDato <= calculatedSickAbsence.FravaerTilDato && vacation.AnsattNr == calculatedSickAbsence.AnsattNr ||
          vacation.FravaerTilDato >= calculatedSickAbsence.FravaerFraDato && vacation.FravaerTilDato <= calculatedSickAbsence.FravaerTilDato && vacation.AnsattNr == calculatedSickAbsence.AnsattNr).OrderBy(vacation => vacation.FravaerFraDato).ToList();
        if (inbetweenVacationPeriods.Count > 0)
        {
          var sickLeavePeriods = SickLeaveCalculationBetweenVacations(inbetweenVacationPeriods, calculatedSickAbsence);
          foreach (var newWindow in sickLeavePeriods)
          {
            var newSickLeave = CalculateOneAbsence(calculatedSickAbsence.AnsattNr, newWindow.Item1, newWindow.Item2, calculatedSickAbsence.FravaerskodeNr, calculatedSickAbsence.AbsencePercentage);
            filteredResults.Add(newSickLeave);
          } 
        }
        else
        {
          filteredResults.Add(calculatedSickAbsence);
        }
      }
      return filteredResults;
    }

    /// <summary>
    /// Needs a non-empty list sorted by start date. Example: sick Mar 1–20 with vacations Mar 5–8
    /// and Mar 12–14 gives the windows Mar 1–4, Mar 9–11 and Mar 15–20.
    /// </summary>
    private List<Tuple<DateTime,DateTime>> SickLeaveCalculationBetweenVacations(List<BeregnetFravaerCargo> vacationDuringSickAbsence, BeregnetFravaerCargo sickLeave)
    {
      var periods = new List<Tuple<DateTime, DateTime>>();
      BeregnetFravaerCargo previousVacation = null;
      var firstOne = vacationDuringSickAbsence.First();
      if (firstOne.FravaerFraDato > sickLeave.FravaerFraDato)
      {
        periods.Add(new Tuple<DateTime, DateTime>(sickLeave.FravaerFraDato, firstOne.FravaerFraDato.Yesterday()));
      }
      foreach (var vacation in vacationDuringSickAbsence)
      {
        if (previousVacation != null)
        {
          // Between two vacations the window runs from the day after the earlier one ends to the
          // day before the later one starts.
          var newInterval = new Tuple<DateTime, DateTime>(previousVacation.FravaerTilDato.Tomorrow(), vacation.FravaerFraDato.Yesterday());
          periods.Add(newInterval);
        }
        previousVacation = vacation;
      }

      var lastOne = vacationDuringSickAbsence.Last();
      if (sickLeave.FravaerTilDato > lastOne.FravaerTilDato)
      {
        periods.Add(new Tuple<DateTime, DateTime>(lastOne.FravaerTilDato.Tomorrow(), sickLeave.FravaerTilDato));
      }
      return periods;
    }

    /// <summary>
    /// Merges planned sick registrations into continuous periods. Each entry is compared only with
    /// the one before it, so the entries of one period must be adjacent in the list. A new period
    /// starts when the code or employee changes, or for every treatment-days entry. It also starts
    /// after a gap containing work days, or when the percentage changes by more than 0.001.
    /// </summary>
    private List<BeregnetFravaerCargo> CalculateSick()
    {
      var calculatedSickLeaves = new List<BeregnetFravaerCargo>();
      if (PlannedAbsencesAndSickLeaves == null)
      {
        return calculatedSickLeaves;
      }
      var sickLeaveListWithFeverDays = PlannedAbsencesAndSickLeaves
        .FindAll(absence => IsSickAbsenceCode(absence.FravaersKode));
      AnsattPlanlagtFravaerCargo lastSickLeave = null;
      var startDate = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
      bool startsNewSickAbsence = true;
      foreach (var sickLeave in sickLeaveListWithFeverDays)
      {
        if (lastSickLeave == null)
        {
          startDate = sickLeave.FromDate;
          startsNewSickAbsence = true;
        }
        else if (sickLeave.FravaersKode != lastSickLeave.FravaersKode ||
          lastSickLeave.AnsattNr != sickLeave.AnsattNr)
        {
          startsNewSickAbsence = true;
        }
        else if (sickLeave.FravaersKode == _treatmentDaysCode)
        {
          startsNewSickAbsence = true;
        }
        else if ((sickLeave.FromDate - lastSickLeave.ToDate).Days > 1)
        {
          if (AbsenceCheckHelper.ThereHasBeenWorkDaysBetweenDates(DaysWithResults, lastSickLeave.ToDate.Tomorrow(), sickLeave.FromDate, AllAbsenceCodes, WorkHoursFromScheme))
          {
            startsNewSickAbsence = true;
          }
          else
          {
            startsNewSickAbsence = Math.Abs(sickLeave.Prosent - lastSickLeave.Prosent) > 0.001;
          }
        }
        else
        {
          startsNewSickAbsence = Math.Abs(sickLeave.Prosent - lastSickLeave.Prosent) > 0.001;
        }

        // On a break, the period ending at the previous entry is emitted, using that entry's code
        // and percentage. The first entry never emits, because there is nothing before it.
        if (startsNewSickAbsence && lastSickLeave != null)
        {
          var newSickLeave = CalculateOneAbsence(lastSickLeave.AnsattNr, startDate, lastSickLeave.ToDate, lastSickLeave.FravaersKode, lastSickLeave.Prosent);
          calculatedSickLeaves.Add(newSickLeave);
          startDate = sickLeave.FromDate;
          startsNewSickAbsence = false;
        }

        lastSickLeave = sickLeave;
      }

      if (sickLeaveListWithFeverDays.Count > 0)
      {
        //Legger til siste av periodene i meldingslisten
        var lastAbsence = sickLeaveListWithFeverDays[sickLeaveListWithFeverDays.Count - 1];
        var newSickLeave = CalculateOneAbsence(lastAbsence.AnsattNr, startDate, lastAbsence.ToDate, lastAbsence.FravaersKode, lastAbsence.Prosent);
        calculatedSickLeaves.Add(newSickLeave);
      }

      return calculatedSickLeaves;
    }

    /// <summary>
    /// Builds one period for an employee and code. Example: Mar 1–Mar 4 gives AntallDogn 4. An
    /// open-ended end date (the minimum value), or one on or after today, is clamped to yesterday.
    /// Totals come from the daily rows of category code + 1000 in the range. AntallKalDager counts
    /// those rows, not calendar days.
    /// </summary>
    private BeregnetFravaerCargo CalculateOneAbsence(long positionId, DateTime fromDate, DateTime toDate, int absenceCode, double absencePercent)
    {
      var absenceCategory = absenceCode + 1000;
      if (toDate == PublicConstants.DATETIME_MINVALUE_FOR_WINTID() || toDate >= DateTime.Today)
      {
        toDate = DateTime.Today.Yesterday();
      }
      var noOfDays = toDate - fromDate;
      var absenceDays = AllCalculatedDailyResults.FindAll(s => s.AnsattNr == positionId && s.Dato >= fromDate && s.Dato <= toDate &&
       s.KategoriNr == absenceCategory);
      var absence = new BeregnetFravaerCargo {
        FravaerFraDato = fromDate,
        FravaerTilDato = toDate,
        FravaerskodeNr = absenceCode,
        AntallDogn = noOfDays.Days + 1,
        AnsattNr = positionId,
        AntallFravDager = 0,
        AntallKalDager = 0,
        SumFravMinutter = 0,
        SumFravTid = 0,
        AbsencePercentage = absencePercent
      };
      foreach (var day in absenceDays)
      {
        absence.AntallFravDager += day.KorrigertResultatDager;
        absence.AntallKalDager += 1;
        absence.SumFravMinutter += day.KorrigertResultatMin;
        absence.SumFravTid += day.KorrigertResultat;
      }
      return absence;
    }

    /// <summary>
    /// Matches a planned registration with the same code and employee that covers the row's date,
    /// or that is open-ended and started on or before it.
    /// </summary>
    private bool SickAbsenceRegisteredInPlanned(DagligResultatTabellCargo cargo)
    {
      var found = false;
      var fravaerskodeNr = cargo.KategoriNr - 1000;
      if (PlannedAbsencesAndSickLeaves != null)
      {
        found = PlannedAbsencesAndSickLeaves.Exists(planned => planned.FravaersKode == fravaerskodeNr &&
          cargo.AnsattNr == planned.AnsattNr &&
          (cargo.Dato >= planned.FromDate && cargo.Dato <= planned.ToDate || cargo.Dato >= planned.FromDate &&
          planned.ToDate == PublicConstants.DATETIME_MINVALUE_FOR_WINTID()));
      }
      return found;
    }

    /// <summary>
    /// Stores a copy, because CalculateAbsenceBasedOnDailyResultsOnly reuses and mutates one
    /// working object. Without the copy, every entry would be the same object.
    /// </summary>
    private void AddToCalculatedAbsencesList(List<BeregnetFravaerCargo> beregnetList, BeregnetFravaerCargo beregnet)
    {
      beregnetList.Add(new BeregnetFravaerCargo {
        AnsattNr = beregnet.AnsattNr,
        FravaerFraDato = beregnet.FravaerFraDato,
        FravaerTilDato = beregnet.FravaerTilDato,
        FravaerskodeNr = beregnet.FravaerskodeNr,
        AntallDogn = beregnet.AntallDogn,
        AntallFravDager = beregnet.AntallFravDager,
        AntallKalDager = beregnet.AntallKalDager,
        SumFravMinutter = beregnet.SumFravMinutter,
        SumFravTid = beregnet.SumFravTid
      });
    }

    private bool IsSelfDeclaredSick(int absenceCode)
    {
      return SelfDeclaredSickCodes.Contains(absenceCode);
    }

    /// <summary>
    /// Compares the setting's raw text with the code written as a decimal string, rather than using
    /// the parsed _expectingSick value.
    /// </summary>
    private bool IsExpectingSickCategory(int category)
    {
      var absenceCode = category - 1000;
      var wtSystemCode = WtSystemMappingList.Find(code => code.Key == wtSystemNokkelEnum.avventende_syk_kode.ToString());
      if (wtSystemCode != null && wtSystemCode.Value == absenceCode.ToString())
      {
        return true;
      }

      return false;
    }

    private bool IsSickCategory(int category)
    {
      var absenceCode = category - 1000;
      if (SickLeaveCodes.Exists(x => x == absenceCode))
      {
        return true;
      }
      return false;
    }

    /// <summary>
    /// Consecutive days (difference 1) of the same category and employee continue an absence. A
    /// longer gap continues it only when no work days fall between the day after the previous row
    /// and the current row.
    /// </summary>
    private bool StartNewAbsence(DagligResultatTabellCargo previous, DagligResultatTabellCargo current, int numberOfDaysBetweenAbsences)
    {
      if (previous == null)
      {
        return true;
      }

      if (previous.KategoriNr != current.KategoriNr || previous.AnsattNr != current.AnsattNr)
      {
        return true;
      }

      if (numberOfDaysBetweenAbsences > 1)
      {
        var daysBetween = previous.Dato.Tomorrow();
        if (AbsenceCheckHelper.ThereHasBeenWorkDaysBetweenDates(DaysWithResults, daysBetween, current.Dato,
            AllAbsenceCodes, WorkHoursFromScheme))
        {
          return true;
        }
      }

      return false;
    }

    /// <summary>
    /// Walks the filtered daily rows sorted by employee, category and date, and grows one period
    /// while StartNewAbsence says it continues. AntallDogn adds the day difference, so skipped
    /// non-work days count. Example: rows on Mar 1 and Mar 4 with no work in between give
    /// AntallDogn 1 + 3 = 4 but AntallKalDager 2.
    /// </summary>
    private List<BeregnetFravaerCargo> CalculateAbsenceBasedOnDailyResultsOnly()
    {
      var beregnedeFravar = new List<BeregnetFravaerCargo>();
      var fravar = new BeregnetFravaerCargo();
      DagligResultatTabellCargo lastResult = null;
      var noOfDaysBetweenAbsences = 1;
      var dailyResults = NotPlannedOrSickLeaveAbsenceResults.OrderBy(x => x.AnsattNr).ThenBy(x => x.KategoriNr).ThenBy(x => x.Dato);
      foreach (var dailyResult in dailyResults)
      {
        if (lastResult != null)
        {
          noOfDaysBetweenAbsences = (dailyResult.Dato - lastResult.Dato).Days;
        }
        if (StartNewAbsence(lastResult, dailyResult, noOfDaysBetweenAbsences))
        {
          if (lastResult != null)
          {
            AddToCalculatedAbsencesList(beregnedeFravar, fravar);
          }

          fravar.AnsattNr = dailyResult.AnsattNr;
          fravar.FravaerFraDato = dailyResult.Dato;
          fravar.FravaerTilDato = dailyResult.Dato;
          fravar.FravaerskodeNr = dailyResult.KategoriNr - 1000;
          fravar.AntallDogn = 1;
          fravar.AntallFravDager = dailyResult.KorrigertResultatDager;
          fravar.AntallKalDager = 1;
          fravar.SumFravMinutter = dailyResult.KorrigertResultatMin;
          fravar.SumFravTid = dailyResult.KorrigertResultat;
        }
        else
        {
          fravar.AntallDogn += noOfDaysBetweenAbsences;
          fravar.AntallFravDager += dailyResult.KorrigertResultatDager;
          fravar.AntallKalDager += 1;
          fravar.SumFravMinutter += dailyResult.KorrigertResultatMin;
          fravar.SumFravTid += dailyResult.KorrigertResultat;
          fravar.FravaerTilDato = dailyResult.Dato;
        }
        lastResult = dailyResult;
      }

      // The last open period is not flushed inside the loop, so it is added here whenever any row
      // was seen.
      if (dailyResults.Any())
      {
        AddToCalculatedAbsencesList(beregnedeFravar, fravar);
      }

      return beregnedeFravar;
    }

    /// <summary>
    /// True for the expecting-sick setting, any code in SickLeaveCodes, or the treatment-days code,
    /// after subtracting 1000 from the category.
    /// </summary>
    private bool IsSickCodeBasedOnCategory(int categoryNo)
    {
      return IsExpectingSickCategory(categoryNo) || IsSickCategory(categoryNo) || IsTreatmentDayCategory(categoryNo);
    }

    private bool IsTreatmentDayCategory(int categoryNo)
    {
      return categoryNo - 1000 == _treatmentDaysCode;
    }

    /// <summary>
    /// Unlike the category checks, this takes an absence code directly, and it compares against the
    /// parsed expecting-sick setting.
    /// </summary>
    private bool IsSickAbsenceCode(int absenceCode)
    {
      if (absenceCode == _expectingSick || absenceCode == _treatmentDaysCode)
      {
        return true;
      }

      if (SickLeaveCodes.Exists(x => x == absenceCode))
      {
        return true;
      }

      return false;
    }

    /// <summary>
    /// Looks up the setting by the enum member's name and returns -1 when it is missing or empty.
    /// int.Parse throws on text that is not an integer.
    /// </summary>
    private int GetWtSystemSettingValueInt(wtSystemNokkelEnum key)
    {
      int retVal = NotDefined;
      var setting = WtSystemMappingList.Find(h => h.Key == key.ToString());
      if (!string.IsNullOrEmpty(setting?.Value))
      {
        retVal = int.Parse(setting.Value);
      }

      return retVal;
    }
  }
}
