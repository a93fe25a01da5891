/*
 * Produces sick-child absence warnings from absence records, taking every configured limit from
 * the Standard entry of the configuration dictionary. GenerateWarningOutputList first narrows the
 * records through AbsenceCheckHelper.CreateSickChildDataList. Three checks then run over that same
 * list: absence too soon after the employed date, absence too soon after a long enough leave, and
 * too much sick-child time per employee. Their results are joined and de-duplicated. The day and
 * hour totals read ResultsList, which the constructor sets once from the rows passed in, so those
 * checks depend on the order and content of the inputs.
 */
using SupportLibrary.Data;
using Calmeria.Cargo;
using Calmeria.Cargo.AbsenceCheck;
using Calmeria.Resources;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Calmeria.Service.AbsenceCheck
{
    public class WarningSickChild
    {
        #region Constants
        /// <summary>
        /// Fallback leave length in days, used when the configured SickChildLeaveDuration is zero
        /// or negative.
        /// </summary>
        private const int NumberOfDaysInLeave = 14;
        #endregion Constants

        #region Private Properties
        private List<AbsenceWarningDataCargo> WarningDataList { get; set; }
        /// <summary>
        /// Only the EgenmeldingsTypeEnum.Standard entry is read anywhere in this class.
        /// </summary>
        private Dictionary<EgenmeldingsTypeEnum, AbsenceCheckCargo> AbsenceCheckCargoList { get; set; }
        private List<WtSystemCargo> WtSystemCargoList { get; set; }
        /// <summary>
        /// Absence codes that count as leave in SickChildTooSoonAfterPreviousLeave; an empty list
        /// turns that check off.
        /// </summary>
        private List<int> LeaveCodes { get; set; }
        /// <summary>
        /// Day result rows read by the day and hour checks, matched to absences by AnsattNr against
        /// PositionId.
        /// </summary>
        private List<DagligResultatTabellCargo> ResultsList { get; set; }
        #endregion Private Properties

        public WarningSickChild(Dictionary<EgenmeldingsTypeEnum, AbsenceCheckCargo> absenceCheckCargoList,
            List<WtSystemCargo> wtSystemList,
            List<AbsenceWarningDataCargo> warningDataList,
            List<DagligResultatTabellCargo> resultsList,
            List<int> leaveCodes)
        {
            WarningDataList = warningDataList;
            AbsenceCheckCargoList = absenceCheckCargoList;
            WtSystemCargoList = wtSystemList;
            // ResultsList is set to what AbsenceCheckHelper.GetResultsFromStartOfYear returns for
            // the passed rows, so the total checks only see that set.
            ResultsList = AbsenceCheckHelper.GetResultsFromStartOfYear(resultsList);
            LeaveCodes = leaveCodes;
        }

        public List<AbsenceWarningOutputCargo> GenerateWarningOutputList()
        {
            // The Standard entry must exist in the dictionary, or the indexer throws
            // KeyNotFoundException.
            List<AbsenceWarningDataCargo> sickLeaveAbsences = AbsenceCheckHelper.CreateSickChildDataList(WarningDataList, WtSystemCargoList, AbsenceCheckCargoList[EgenmeldingsTypeEnum.Standard], LeaveCodes);
            return AssembleWarningOutput(sickLeaveAbsences);
        }

        private List<AbsenceWarningOutputCargo> AssembleWarningOutput(List<AbsenceWarningDataCargo> sickLeaveAbsences)
        {
            // WarningComparer decides which warnings count as duplicates.
            WarningComparer comparer = new WarningComparer();
            var sickChildAfterEmployedDate = SickChildTooSoonAfterEmployedDate(sickLeaveAbsences);
            var sickChildAfterPreviousLeave = SickChildTooSoonAfterPreviousLeave(sickLeaveAbsences);
            var tooManySickChild = TooManySickChild(sickLeaveAbsences);

            // Distinct keeps the first of equal warnings, so with this concatenation order a
            // too-soon-after-employment warning wins over a too-soon-after-leave one, and both win
            // over a too-many warning.
            return sickChildAfterEmployedDate.Concat(sickChildAfterPreviousLeave.Concat(tooManySickChild)).Distinct(comparer).ToList();
        }

        private IEnumerable<AbsenceWarningOutputCargo> SickChildTooSoonAfterEmployedDate(IEnumerable<AbsenceWarningDataCargo> sickChildAbsences)
        {
            List<int> sickChildCodes = AbsenceCheckHelper.GetSickChildAbsenceCodes(WtSystemCargoList);
            // Each absence is paired with the weeks from employment start to absence start.
            // List.Find returns 0 when nothing matches, so the code test holds only for a positive
            // code in the sick-child list. Example: with MinWeeksEmployedBeforeSickChild 4 and a
            // span of 2 weeks, a warning is made and dated at the absence start.
            return sickChildAbsences
                .Select(awdCargo => new
                {
                    awdCargo,
                    weeks = AbsenceCheckHelper.DurationInWeeks(awdCargo.EmployeeFromDate, awdCargo.AbsenceFromDate)
                })
                .Where(a => a.weeks < AbsenceCheckCargoList[EgenmeldingsTypeEnum.Standard].MinWeeksEmployedBeforeSickChild && sickChildCodes.Find(p => p == a.awdCargo.AbsenceCode) > 0)
                .Select(a => new AbsenceWarningOutputCargo(
                    a.awdCargo.EmployeeId,
                    a.awdCargo.ExternalEmployeeId,
                    a.awdCargo.AbsenceCode,
                    a.awdCargo.AbsenceFromDate,
                    AbsenceCheckHelper.EmployeeFullName(a.awdCargo.EmployeeFirstName, a.awdCargo.EmployeeLastName),
                    string.Format(WinTid.WinTid_AbsenceWarning_SickChildTooSoonAfterEmployedDate,
                        a.awdCargo.AbsenceCodeName,
                        AbsenceCheckCargoList[EgenmeldingsTypeEnum.Standard].MinWeeksEmployedBeforeSickChild),
                    a.awdCargo.AbsenceFromDate,
                    0)).ToList();
        }

        private IEnumerable<AbsenceWarningOutputCargo> SickChildTooSoonAfterPreviousLeave(IEnumerable<AbsenceWarningDataCargo> sickChildAbsences)
        {
            List<AbsenceWarningOutputCargo> returnWarningOutputList = new List<AbsenceWarningOutputCargo>();
            // The check is off unless MinWeeksAfterLeaveSickChild is above zero.
            if (AbsenceCheckCargoList[EgenmeldingsTypeEnum.Standard].MinWeeksAfterLeaveSickChild > 0)
            {
                // Example: a configured duration of 0 gives 14 days; a duration of 21 gives 21.
                int numberOfDaysInLeave = AbsenceCheckCargoList[EgenmeldingsTypeEnum.Standard].SickChildLeaveDuration <= 0 ? NumberOfDaysInLeave : AbsenceCheckCargoList[EgenmeldingsTypeEnum.Standard].SickChildLeaveDuration;
                if (LeaveCodes.Count > 0)
                {
                    using (IEnumerator<AbsenceWarningDataCargo> enumerator = sickChildAbsences.GetEnumerator())
                    {
                        // Only adjacent records in the given order are compared. Each record is
                        // checked against the one just before it, and the previous record is
                        // replaced on every iteration, whether or not it matched.
                        AbsenceWarningDataCargo awdPreviousCargo = null;
                        while (enumerator.MoveNext())
                        {
                            AbsenceWarningDataCargo awdCargo = enumerator.Current;
                            // On the first record awdPreviousCargo is null, so the
                            // null-conditional yields null for the comparison.
                            if (awdPreviousCargo?.EmployeeId == awdCargo.EmployeeId &&
                                (AbsenceCheckHelper.GetSickChildAbsenceCodes(WtSystemCargoList).Exists(f => f == awdCargo.AbsenceCode)))
                            {
                                // As with Find elsewhere, a previous code of 0 never counts as
                                // leave.
                                if (LeaveCodes.Find(c => c.CompareTo(awdPreviousCargo.AbsenceCode) == 0) > 0)
                                {
                                    // The gap runs from the end of the leave to the start of the
                                    // sick-child absence. Example: with a minimum of 8 weeks and
                                    // the fallback of 14 days, a 20-day leave followed by a 3-week
                                    // gap gives a warning, while a 10-day leave does not.
                                    if (AbsenceCheckHelper.DurationInWeeks(awdPreviousCargo.AbsenceToDate, awdCargo.AbsenceFromDate) < AbsenceCheckCargoList[EgenmeldingsTypeEnum.Standard].MinWeeksAfterLeaveSickChild)
                                    {
                                        if (awdPreviousCargo.AntallDogn >= numberOfDaysInLeave)
                                        {
                                            returnWarningOutputList.Add(new AbsenceWarningOutputCargo(awdCargo.EmployeeId, awdCargo.ExternalEmployeeId,
                                            awdCargo.AbsenceCode, awdCargo.AbsenceFromDate,
                                            AbsenceCheckHelper.EmployeeFullName(awdCargo.EmployeeFirstName, awdCargo.EmployeeLastName),
                                            string.Format(WinTid.WinTid_AbsenceWarning_SickChildTooSoonAfterLeave,
                                            AbsenceCheckCargoList[EgenmeldingsTypeEnum.Standard].MinWeeksAfterLeaveSickChild),
                                            awdCargo.AbsenceFromDate, 0));
                                        }
                                    }
                                }
                            }
                            awdPreviousCargo = awdCargo;
                        }
                    }
                }
            }
            return returnWarningOutputList;
        }

        private IEnumerable<AbsenceWarningOutputCargo> TooManySickChild(IEnumerable<AbsenceWarningDataCargo> sickChildAbsences)
        {
            List<int> sickChildCodes = AbsenceCheckHelper.GetSickChildAbsenceCodes(WtSystemCargoList);
            // Only sick-child codes take part. GroupBy keeps the input order of records within
            // each employee, and the first record of a group supplies the level, the check type
            // and the employee- or company-level limits.
            List<AbsenceWarningDataCargo> sickChildEmployeeList = sickChildAbsences.Where(sickChild => sickChildCodes.Exists(code => code == sickChild.AbsenceCode)).ToList();
            List<AbsenceWarningOutputCargo> returnWarningOutputList = new List<AbsenceWarningOutputCargo>();
            foreach (var groupedList in sickChildEmployeeList.GroupBy(awdCargo => awdCargo.EmployeeId).Select(group => group.ToList()).ToList())
            {
                AbsenceConfigurationLevel level = AbsenceCheckHelper.GetConfigurationLevelSickChild(groupedList.First<AbsenceWarningDataCargo>());
                int checkType = AbsenceCheckHelper.GetSickChildCheckType(groupedList.First<AbsenceWarningDataCargo>(), level, AbsenceCheckCargoList[EgenmeldingsTypeEnum.Standard].SickChildCheckType);
                double limit = 0;
                switch (level)
                {
                    case AbsenceConfigurationLevel.Employee:
                        // At the Employee level the calculated check takes SickChildTotal as its
                        // limit. Any check type other than days or calculated falls back to hours.
                        limit = checkType == (int)SyktBarnTypeEnum.SyktBarnIDager ? groupedList.First<AbsenceWarningDataCargo>().AdSbMaksDager :
                                checkType == (int)SyktBarnTypeEnum.Calculated ? groupedList.First<AbsenceWarningDataCargo>().SickChildTotal :
                                groupedList.First<AbsenceWarningDataCargo>().AdSbMaksTimer;
                        break;
                    case AbsenceConfigurationLevel.Company:
                        // At Company level the days check uses the day limit, and every other
                        // check type uses the hour limit.
                        limit = checkType == (int)SyktBarnTypeEnum.SyktBarnIDager ? groupedList.First<AbsenceWarningDataCargo>().FirmaSbMaksDager : groupedList.First<AbsenceWarningDataCargo>().FirmaSbMaksTimer;
                        break;
                    default:
                        // Below Employee and Company level, the system-wide limits apply. Company
                        // and this default level have no calculated branch, so calculated is
                        // treated as hours here.
                        limit = checkType == (int)SyktBarnTypeEnum.SyktBarnIDager ? AbsenceCheckCargoList[EgenmeldingsTypeEnum.Standard].SickChildMaxDays : AbsenceCheckCargoList[EgenmeldingsTypeEnum.Standard].SickChildMaxHours;
                        break;
                }

                AbsenceWarningOutputCargo outputCargo = null;
                // The calculated check still uses the limit picked above for its level.
                if (checkType == (int)SyktBarnTypeEnum.Calculated)
                {
                    // For the calculated check, an employee with almost no advanced work hours (under
                    // 0.001) is measured in days. Anyone else is measured in hours against the
                    // same limit.
                    outputCargo = groupedList.First().AdvancedWorkHours < 0.001
                        ? TooManySickChildDaysOneEmployee(groupedList, limit)
                        : TooManySickChildHoursOneEmployee(groupedList, limit);
                }
                else
                {
                    outputCargo = checkType == (int)SyktBarnTypeEnum.SyktBarnIDager
                        ? TooManySickChildDaysOneEmployee(groupedList, limit)
                        : TooManySickChildHoursOneEmployee(groupedList, limit);
                }

                // At most one warning per employee is added. Null means the limit was not crossed
                // or no matching row or absence was found.
                if (outputCargo != null)
                {
                    returnWarningOutputList.Add(outputCargo);
                }

            }
            return returnWarningOutputList;
        }

        private AbsenceWarningOutputCargo TooManySickChildDaysOneEmployee(IEnumerable<AbsenceWarningDataCargo> absenceList, double maxDays)
        {
            AbsenceWarningOutputCargo outputCargo = null;
            if (absenceList.Any())
            {
                // Result rows are chosen by position only, with no date filter, so every row of
                // each position in the group counts, including days outside these absences.
                var positions = absenceList.Select(x => x.PositionId);
                var res = ResultsList.Where(x => positions.Contains(x.AnsattNr));

                if (res.Any())
                {
                    // totalAccumulated only fills the message; the warning date comes from
                    // DateWhenLimitIsExceeded.
                    double totalAccumulated = AbsenceCheckHelper.GetAccumulatedResultsAcrossPositionsForEmployee(
                        res,
                        VisningsModusEnum.Hours
                    );

                    // With no date the limit is not exceeded in these rows, and the method returns
                    // null.
                    DateTime? dateWhenLimitHits = AbsenceCheckHelper.DateWhenLimitIsExceeded(res, maxDays);
                    
                    if (dateWhenLimitHits.HasValue)
                    {
                        // If no absence's from/to range contains the date found, firstAbsence is
                        // null and no warning is created.
                        var firstAbsence = absenceList.FirstOrDefault(x =>
                            x.AbsenceFromDate <= dateWhenLimitHits.Value &&
                            x.AbsenceToDate >= dateWhenLimitHits.Value);

                        if (firstAbsence != null)
                            outputCargo = new AbsenceWarningOutputCargo(
                                firstAbsence.EmployeeId,
                                firstAbsence.ExternalEmployeeId,
                                firstAbsence.AbsenceCode,
                                firstAbsence.AbsenceFromDate,
                                AbsenceCheckHelper.EmployeeFullName(firstAbsence.EmployeeFirstName, firstAbsence.EmployeeLastName),
                                string.Format(WinTid.WinTid_AbsenceWarning_SickChildTooManyDays, totalAccumulated, maxDays),
                                dateWhenLimitHits.Value,
                                0);
                    }
                }
            }
            return outputCargo;
        }

        private AbsenceWarningOutputCargo TooManySickChildHoursOneEmployee(IEnumerable<AbsenceWarningDataCargo> dataList, double maxHoursLimit)
        {
            // accumulatedHours adds whole SumFravTid values until an absence would cross the
            // limit, then adds that absence's day results one by one.
            double accumulatedHours = 0;
            AbsenceWarningOutputCargo returnCargo = null;
            foreach (var data in dataList)
            {
                // Example: limit 10 and absences of 6 and 7 hours. The 6 is added whole; 6 + 7
                // exceeds 10, so that absence's days are walked. With days of 4 and 3 the total
                // goes to 10, then 13, so the warning is dated on the second day.
                if (data.SumFravTid + accumulatedHours > maxHoursLimit)
                {
                    var innerData = data;
                    // Day rows are those inside the absence's from/to dates for its position.
                    foreach (var resultRow in ResultsList.Select(res => res).Where(day => day.Dato >= innerData.AbsenceFromDate && day.Dato <= innerData.AbsenceToDate && day.AnsattNr == innerData.PositionId))
                    {
                        accumulatedHours += resultRow.KorrigertResultat;

                        if (accumulatedHours > maxHoursLimit)
                        {
                            var absenceDate = resultRow.Dato;
                            // The limit and the absence's SumFravTid go through
                            // DataHelper.Konverter100Til60deler before formatting. The message
                            // shows that absence's own hours, not the running total.
                            var limit = DataHelper.Konverter100Til60deler(maxHoursLimit);
                            var accHours = DataHelper.Konverter100Til60deler(data.SumFravTid);
                            returnCargo = new AbsenceWarningOutputCargo(data.EmployeeId, data.ExternalEmployeeId,
                            data.AbsenceCode, data.AbsenceFromDate, AbsenceCheckHelper.EmployeeFullName(data.EmployeeFirstName, data.EmployeeLastName),
                            string.Format(WinTid.WinTid_AbsenceWarning_SickChildTooManyHours, accHours, limit), absenceDate, 0);
                            // break leaves only the day loop; the check below then leaves the
                            // absence loop.
                            break;
                        }

                    }
                    // Once an absence has gone over the limit, its SumFravTid is not added. Later
                    // absences keep adding to the day-by-day total until a day goes over, and the
                    // first crossing found is the one returned.
                    if (returnCargo != null)
                        break;
                    continue;
                }

                accumulatedHours += data.SumFravTid;
            }
            return returnCargo;
        }
    }
}
