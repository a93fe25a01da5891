/*
 * Produces absence warnings for employees by running three rule checks over absence data and
 * merging their results. GenerateWarningOutputList asks AbsenceCheckHelper for the sick-leave
 * entries and the expectant-sick code, then AssembleWarningOutput runs each check and concatenates
 * their warnings. Every threshold comes from the Standard entry of AbsenceCheckCargo, so a
 * dictionary without that key throws KeyNotFoundException when a check first reads it.
 */
using System.Collections.Generic;
using System.Linq;
using Calmeria.Cargo;
using Calmeria.Cargo.AbsenceCheck;
using Calmeria.Resources;

namespace Calmeria.Service.AbsenceCheck
{
  public class WarningSickLeave
  {
    /// <summary>
    /// Stores the given collections by reference without copying or validating them; the public
    /// setters let callers swap inputs before calling GenerateWarningOutputList again.
    /// </summary>
    public WarningSickLeave(Dictionary<EgenmeldingsTypeEnum, AbsenceCheckCargo> absenceCheckCargo, List<WtSystemCargo> wtSystemList,
      List<AbsenceWarningDataCargo> warningDataList, List<int> sickLeaveCodes)
    {
      WarningDataList = warningDataList;
      AbsenceCheckCargo = absenceCheckCargo;
      WtSystemCargoList = wtSystemList;
      SickLeaveCodes = sickLeaveCodes;
    }

    public List<AbsenceWarningDataCargo> WarningDataList { get; set; }
    public Dictionary<EgenmeldingsTypeEnum, AbsenceCheckCargo> AbsenceCheckCargo { get; set; }
    public List<WtSystemCargo> WtSystemCargoList { get; set; }
    public List<int> SickLeaveCodes { get; set; }

    public IEnumerable<AbsenceWarningOutputCargo> GenerateWarningOutputList()
    {
      var sickLeaveDataList = AbsenceCheckHelper.CreateSickLeaveDataList(WarningDataList, WtSystemCargoList, SickLeaveCodes);
      int expectantSickCode = AbsenceCheckHelper.GetExpectantSickCode(WtSystemCargoList);
      return AssembleWarningOutput(sickLeaveDataList, expectantSickCode);
    }

    IEnumerable<AbsenceWarningOutputCargo> AssembleWarningOutput(IEnumerable<AbsenceWarningDataCargo> sickLeaveAbsences, int expectantSickCode)
    {
      // Expectant-sick entries are taken from the full WarningDataList rather than from
      // sickLeaveAbsences, so they do not depend on the SickLeaveCodes filter.
      var expectantSickAbsences = WarningDataList.Where(awdCargo => awdCargo.AbsenceCode == expectantSickCode).ToList();
      var tooSoonAfterEmployed = SickLeaveTooSoonAfterEmployedDate(sickLeaveAbsences);
      var tooSoonAfterPreviousExpectantSick = ExpectantSickTooSoonAfterPreviousExpectantSick(expectantSickAbsences);
      var overMaximumDuration = ExpectantSickViolateMaximumAllowedDuration(expectantSickAbsences);
      // Output order is fixed: employment-date warnings, then gap warnings, then duration
      // warnings.
      return tooSoonAfterEmployed.Concat(tooSoonAfterPreviousExpectantSick.Concat(overMaximumDuration)).ToList();
    }

    IEnumerable<AbsenceWarningOutputCargo> SickLeaveTooSoonAfterEmployedDate(IEnumerable<AbsenceWarningDataCargo> sickLeaveAbsences)
    {
      // TimeSpan.Days keeps only whole days, so a partial day is ignored. For example, an absence
      // starting 10 days after employment with a minimum of 14 warns, because 10 < 14. An absence
      // dated before employment gives negative days and also warns.
      return sickLeaveAbsences.Select(awdCargo => new
      {
        awdCargo,
        timeSpan = awdCargo.AbsenceFromDate - awdCargo.EmployeeFromDate
      }).Where(a => a.timeSpan.Days < AbsenceCheckCargo[EgenmeldingsTypeEnum.Standard].MinDaysEmployedBeforeSick)
        .Select(a =>
          new AbsenceWarningOutputCargo(a.awdCargo.EmployeeId, a.awdCargo.ExternalEmployeeId,
            a.awdCargo.AbsenceCode, a.awdCargo.AbsenceFromDate,
            AbsenceCheckHelper.EmployeeFullName(a.awdCargo.EmployeeFirstName, a.awdCargo.EmployeeLastName),
            string.Format(WinTid.WinTid_AbsenceWarning_SickLeaveTooSoonAfterEmployedDate, a.awdCargo.AbsenceCodeName,
              AbsenceCheckCargo[EgenmeldingsTypeEnum.Standard].MinDaysEmployedBeforeSick),
            a.awdCargo.AbsenceFromDate)).ToList();
    }

    IEnumerable<AbsenceWarningOutputCargo> ExpectantSickTooSoonAfterPreviousExpectantSick(
      IEnumerable<AbsenceWarningDataCargo> expectantSickList)
    {
      var result = new List<AbsenceWarningOutputCargo>();
      // Only neighbouring entries are compared, so the result depends on input order. The list
      // must be grouped by employee and ordered by date, or close repeats can be missed.
      var expectantSickStatistics = expectantSickList.GetEnumerator();
      AbsenceWarningDataCargo previousSickLeave = null;
      while (expectantSickStatistics.MoveNext())
      {
        var currentSickLeave = expectantSickStatistics.Current;
        if (previousSickLeave != null && previousSickLeave.EmployeeId == currentSickLeave.EmployeeId)
        {
          // The gap runs from the previous absence's end to the current start. For example, an
          // absence ending on the 1st followed by one starting on the 10th is a 9-day gap, which
          // warns if EmployerPeriod is 16.
          var gapBetweenStartAndPreviousStop = currentSickLeave.AbsenceFromDate - previousSickLeave.AbsenceToDate;
          if (gapBetweenStartAndPreviousStop.Days <
              AbsenceCheckCargo[EgenmeldingsTypeEnum.Standard].EmployerPeriod)
          {
            result.Add(new AbsenceWarningOutputCargo(currentSickLeave.EmployeeId,
              currentSickLeave.ExternalEmployeeId,
              currentSickLeave.AbsenceCode, currentSickLeave.AbsenceFromDate,
              AbsenceCheckHelper.EmployeeFullName(currentSickLeave.EmployeeFirstName,
                currentSickLeave.EmployeeLastName),
              WinTid.WinTid_AbsenceWarning_ExpectantSickTooEarlySinceLast,
              currentSickLeave.AbsenceFromDate));
          }
        }
        // The previous entry is updated on every pass, so when the employee changes, the first
        // entry of the new employee is never compared.
        previousSickLeave = currentSickLeave;
      }
      return result;
    }

    IEnumerable<AbsenceWarningOutputCargo> ExpectantSickViolateMaximumAllowedDuration(
      IEnumerable<AbsenceWarningDataCargo> expectantSickList)
    {
      // The comparison is strict, so an absence lasting exactly EmployerPeriod days passes. The
      // same threshold is used for the gap check.
      return expectantSickList.Where(expectantSickCargo =>
        expectantSickCargo.AntallDogn > AbsenceCheckCargo[EgenmeldingsTypeEnum.Standard].EmployerPeriod).Select(
        expectantSickCargo =>
          new AbsenceWarningOutputCargo(expectantSickCargo.EmployeeId,
            expectantSickCargo.ExternalEmployeeId,
            expectantSickCargo.AbsenceCode,
            expectantSickCargo.AbsenceFromDate,
            AbsenceCheckHelper.EmployeeFullName(expectantSickCargo.EmployeeFirstName,
              expectantSickCargo.EmployeeLastName),
            WinTid.WinTid_AbsenceWarning_ExpectantSickTooManyDays, expectantSickCargo.AbsenceFromDate)).ToList();
    }
  }
}
