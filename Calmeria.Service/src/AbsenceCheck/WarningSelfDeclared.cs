/*
 * Produces warnings about self-declared sick absences. GenerateWarningOutputList reads the
 * self-declared absences and treatment days from the AbsenceCheckHelper. AssembleWarningOutput
 * then runs four independent checks on them: an absence too soon after employment start, too soon
 * after an earlier leave, too many self-declared absences or days, and no work between a
 * self-declared absence and a treatment day. Every check gets its limits, employee data and work
 * history from the same Helper, so the helper must be passed to the constructor before any check
 * runs. The results are concatenated and then deduplicated with a WarningComparer.
 */
namespace Calmeria.Service.AbsenceCheck
{
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using SupportLibrary.SupportLib;
	using Calmeria.Cargo;
	using Calmeria.Cargo.AbsenceCheck;
	using SupportLibrary.Helpers;
	using Calmeria.Resources;
	using SupportLibrary.Data;

	public class WarningSelfDeclared
	{
		/// <summary>
		/// Source of all input data, configured limits and work-history lookups used by every
		/// check.
		/// </summary>
		private AbsenceCheckHelper Helper { get; set; }

		public WarningSelfDeclared(AbsenceCheckHelper warningSelfDeclaredHelper)
		{
			Helper = warningSelfDeclaredHelper;
		}

		/// <summary>
		/// Leaves Helper null, and every check dereferences Helper, so an instance built this way
		/// cannot run GenerateWarningOutputList.
		/// </summary>
		public WarningSelfDeclared()
		{
		}

		public List<AbsenceWarningOutputCargo> GenerateWarningOutputList()
		{
			var selfDeclaredAbsences = Helper.CreateSelfDeclaredDataList();
			var treatmentDays = Helper.CreateTreatmentDaysDataList();
			var warningOutputCargos = AssembleWarningOutput(selfDeclaredAbsences, treatmentDays);

			return warningOutputCargos;
		}

		private List<AbsenceWarningOutputCargo> AssembleWarningOutput(
			IEnumerable<AbsenceWarningDataCargo> selfDeclaredAbsences,
			IEnumerable<AbsenceWarningDataCargo> treatmentDays)
		{
			var comparer = new WarningComparer();

			// Materializes each input once, reusing it when it already is a list, because each of
			// the four checks enumerates it again.
			var selfDeclaredAbsencesList = selfDeclaredAbsences as IList<AbsenceWarningDataCargo> ?? selfDeclaredAbsences.ToList();
			var treatmentDaysList = treatmentDays as IList<AbsenceWarningDataCargo> ?? treatmentDays.ToList();

			var tooSoonAfterEmployedDate = SelfDeclaredTooSoonAfterEmployedDate(selfDeclaredAbsencesList);
			var tooSoonAfterPreviousLeave = SelfDeclaredTooSoonAfterPreviousLeave(selfDeclaredAbsencesList);

			var tooManySelfDeclaredSick = TooManySelfDeclared(selfDeclaredAbsencesList);
			var noWorkDaysAfter = NoWorkDaysBetweenSelfDeclaredAndTreatmentDay(selfDeclaredAbsencesList, treatmentDaysList);

			// Distinct keeps the first of any warnings the comparer treats as equal, so this
			// concatenation order decides which check's warning survives a duplicate.
			var warningOutputCargos = tooSoonAfterEmployedDate.Concat(tooManySelfDeclaredSick)
				.Concat(noWorkDaysAfter)
				.Concat(tooSoonAfterPreviousLeave)
				.Distinct(comparer).ToList();

			return warningOutputCargos;
		}

		private IEnumerable<AbsenceWarningOutputCargo> NoWorkDaysBetweenSelfDeclaredAndTreatmentDay(
			IList<AbsenceWarningDataCargo> selfDeclaredAbsences, IList<AbsenceWarningDataCargo> treatmentDays)
		{
			var absenceWarningOutputCargos = new List<AbsenceWarningOutputCargo>();

			// Grouping lets the employee and their positions be looked up once per employee, and
			// index 0 is safe because a group is never empty.
			var selfDeclaredAbsencesGroupedByEmployee = selfDeclaredAbsences.GroupBy(awdCargo => awdCargo.EmployeeId).Select(group => group.ToList()).ToList();
			foreach (var selfDeclaredAbsence in selfDeclaredAbsencesGroupedByEmployee)
			{
				var employee = Helper.AllEmployesWithPositions[selfDeclaredAbsence[0].EmployeeId];
				foreach (var selfDeclared in selfDeclaredAbsence)
				{
					// Takes the first match in list order, so it is the nearest following
					// treatment day only if treatmentDays is sorted by start date; a treatment day
					// counts as the employee's when its position is one the employee holds.
					var hasFollowingTreatmentDay = treatmentDays.FirstOrDefault(treatmentDay => treatmentDay.AbsenceFromDate >= selfDeclared.AbsenceFromDate && employee.HasPositionWithId(treatmentDay.PositionId));
					if (hasFollowingTreatmentDay != null)
					{
						// Warns when the employee did not work between the end of the
						// self-declared absence and the start of the treatment day.
						var intervalToTreatmentDay = new DateTimeInterval(selfDeclared.AbsenceToDate, hasFollowingTreatmentDay.AbsenceFromDate);
						if (!Helper.EmployeeHasWorkedInPeriod(intervalToTreatmentDay, hasFollowingTreatmentDay.EmployeeId))
						{
							absenceWarningOutputCargos.Add(new AbsenceWarningOutputCargo(selfDeclared.EmployeeId, selfDeclared.ExternalEmployeeId, selfDeclared.AbsenceCode, selfDeclared.AbsenceFromDate,
								AbsenceCheckHelper.EmployeeFullName(selfDeclared.EmployeeFirstName, selfDeclared.EmployeeLastName), WinTid.WinTid_AbsenceCheck_TreatmentDayAfterSelfDeclaredSick, selfDeclared.AbsenceFromDate, 0));
						}
					}

					// Takes the last match in list order; a treatment day starting on the same day
					// as the self-declared absence satisfies both this filter and the one above,
					// so it can produce both warnings.
					var hasPrecedingTreatmentDay = treatmentDays.LastOrDefault(treatmentDay => treatmentDay.AbsenceFromDate <= selfDeclared.AbsenceFromDate && employee.HasPositionWithId(treatmentDay.PositionId));
					if (hasPrecedingTreatmentDay != null)
					{
						// This gap runs from the treatment day's start to the self-declared
						// absence's start.
						var intervalToTreatmentDay = new DateTimeInterval(hasPrecedingTreatmentDay.AbsenceFromDate, selfDeclared.AbsenceFromDate);
						if (!Helper.EmployeeHasWorkedInPeriod(intervalToTreatmentDay, hasPrecedingTreatmentDay.EmployeeId))
						{
							absenceWarningOutputCargos.Add(new AbsenceWarningOutputCargo(selfDeclared.EmployeeId, selfDeclared.ExternalEmployeeId, selfDeclared.AbsenceCode, selfDeclared.AbsenceFromDate,
								AbsenceCheckHelper.EmployeeFullName(selfDeclared.EmployeeFirstName, selfDeclared.EmployeeLastName), WinTid.WinTid_AbsenceCheck_TreatmentDayBeforeSelfDeclaredSick, selfDeclared.AbsenceFromDate, 0));
						}
					}
				}
			}
			return absenceWarningOutputCargos;
		}

		private IEnumerable<AbsenceWarningOutputCargo> TooManySelfDeclared(
			IEnumerable<AbsenceWarningDataCargo> selfDeclaredAbsences)
		{
			var absenceWarningOutputCargos = new List<AbsenceWarningOutputCargo>();
			var absenceWarningOutputCargosNumberOfDays = new List<AbsenceWarningOutputCargo>();
			var absenceWarningOutputCargosEmployerPeriod = new List<AbsenceWarningOutputCargo>();

			var selfDeclaredAbsencesGroupedByEmployee = selfDeclaredAbsences.GroupBy(awdCargo => awdCargo.EmployeeId);

			foreach (var group in selfDeclaredAbsencesGroupedByEmployee)
			{
				var employeeId = group.Key;
				// Sorting by start date makes index 0 the employee's earliest absence and keeps
				// the combined periods and the over-limit checks below in chronological order.
				var sortedSelfDeclared = group.OrderBy(x => x.AbsenceFromDate).ToList();

				// The limits for the whole employee group come from their earliest absence.
				var configLimit = Helper.GetLimitsBasedOnConfigurationLevelAndAgreementType(sortedSelfDeclared[0]);

				// The check interval is derived from the standard agreement, the employee, today's
				// date and the agreement start date, and is then passed along with the sorted
				// absences to build the combined periods.
				var modified = AbsenceCheckHelper.GetSelfDeclaredSickCheckInterval(
					Helper.StandardAgreement, Helper.AllEmployesWithPositions[employeeId],
					TimeProvider.CurrentTime.Today(),
					configLimit.AgreementFromDate);

				var combinedPeriods = Helper.GetCombinedSelfDeclaredPeriods(sortedSelfDeclared, modified);

				if (combinedPeriods.Any())
				{
					// Agreement type 1 limits the number of combined periods; any other value
					// limits the total number of days across them.
					var warningTooMany = configLimit.AgreementType == 1
						? CreateWarningForTooManySelfDeclared(EgenmeldingsTypeEnum.Standard, sortedSelfDeclared, combinedPeriods, configLimit.MaxLimitNumberOfAbsences)
						: CreateWarningForTooManySelfDeclared(EgenmeldingsTypeEnum.InkluderendeArbeidsliv, sortedSelfDeclared, combinedPeriods, configLimit.MaxLimitNumberOfAbsences);
					if (warningTooMany != null)
					{
						absenceWarningOutputCargos.Add(warningTooMany);
					}

					// ExceededNumberOfDays always returns a list, so the employer-period check
					// runs only when no single period is over the day limit and the standard
					// agreement's WarningWhenTooMany flag is set.
					var tooManyNumberOfDaysWarnings = ExceededNumberOfDays(sortedSelfDeclared, combinedPeriods, configLimit.MaxDaysInOneAbsence);
					if (tooManyNumberOfDaysWarnings != null)
					{
						absenceWarningOutputCargosNumberOfDays.AddRange(tooManyNumberOfDaysWarnings);
						if (tooManyNumberOfDaysWarnings.Count == 0 && DataHelper.Int2bool(Helper.StandardAgreement.WarningWhenTooMany))
						{
							var employerPeriodWarnings = ExceededNumberOfDaysInEmployerPeriod(sortedSelfDeclared, combinedPeriods, configLimit.MaxDaysInOneAbsence);
							if (employerPeriodWarnings != null && employerPeriodWarnings.Count() > 0)
							{
								absenceWarningOutputCargosEmployerPeriod.AddRange(employerPeriodWarnings);
							}
						}
					}
				}
			}
			
			// Across all employees, the output lists too-many warnings first, then single-period
			// day warnings, then employer-period warnings.
			return absenceWarningOutputCargos
				.Concat(absenceWarningOutputCargosNumberOfDays.Concat(absenceWarningOutputCargosEmployerPeriod)).ToList();
		}

		private List<AbsenceWarningOutputCargo> SelfDeclaredTooSoonAfterPreviousLeave(
			IEnumerable<AbsenceWarningDataCargo> selfDeclaredAbsences)
		{
			var leaveList = Helper.CreateLeaveAbsencesList();

			var absenceWarningOutputCargos = new List<AbsenceWarningOutputCargo>();

			// Converts the configured minimum weeks to days; a value of zero, or an empty leave
			// list, turns this check off.
			var weeksAfterLeaveBeforeSelfDeclared = Helper.AbsenceCheckCargoList[EgenmeldingsTypeEnum.Standard].MinWeeksAfterLeaveBeforeSelfdeclared * 7;
			if (weeksAfterLeaveBeforeSelfDeclared > 0 && leaveList.Count() > 0)
			{
				foreach (var absence in selfDeclaredAbsences)
				{
					var employeeLeaves = leaveList.Where(x => x.EmployeeId == absence.EmployeeId);
					// The vacation list is fetched from the helper again for each absence.
					var employeeVacations = Helper.CreateVacationList().Where(x => x.EmployeeId == absence.EmployeeId);

					var endDateOfLeavePreceedingSelfDeclared = GetEndDateForLeaveBeforeSelfDeclared(absence, employeeLeaves);
					if (endDateOfLeavePreceedingSelfDeclared.HasValue)
					{
						// A vacation that ends after the leave counts as an extension of it when
						// the employee did not work in between. Example: with a 2-week limit (14
						// days), a leave ending on day 1 and an absence starting on day 10 gives 9
						// < 14 and a warning. If a vacation ends on day 8, the gap becomes 2 days.
						var endDateOfVacationPreceededSelfDeclared = GetEndDateForVacationBetweenLeaveAndSelfDeclared(endDateOfLeavePreceedingSelfDeclared.Value, absence.AbsenceFromDate, employeeVacations);
						if (endDateOfVacationPreceededSelfDeclared.HasValue)
						{
							endDateOfLeavePreceedingSelfDeclared = endDateOfVacationPreceededSelfDeclared.Value;
						}

						// Warning if days since past leave is less than limit
						if ((absence.AbsenceFromDate - endDateOfLeavePreceedingSelfDeclared.Value).Days < weeksAfterLeaveBeforeSelfDeclared)
						{
							absenceWarningOutputCargos.Add(new AbsenceWarningOutputCargo(absence.EmployeeId, absence.ExternalEmployeeId, absence.AbsenceCode, absence.AbsenceFromDate,
								AbsenceCheckHelper.EmployeeFullName(absence.EmployeeFirstName, absence.EmployeeLastName), string.Format(WinTid.WinTid_AbsenceWarning_SelfDeclaredTooSoonAfterLeave,
									absence.AbsenceCodeName, Helper.AbsenceCheckCargoList[EgenmeldingsTypeEnum.Standard].MinWeeksAfterLeaveBeforeSelfdeclared), absence.AbsenceFromDate, 0));
						}
					}
				}
			}

			return absenceWarningOutputCargos;
		}

		private DateTime? GetEndDateForLeaveBeforeSelfDeclared(AbsenceWarningDataCargo selfDeclared, IEnumerable<AbsenceWarningDataCargo> leaveAbsences)
		{
			DateTime? endDateOfLeavePreceedingSelfDeclared = null;
			// Only leaves ending strictly before the absence starts are considered; ordering by
			// end date makes the last one the latest such end, and null means there is none.
			var endDatesOfPastLeave = leaveAbsences.Where(x => x.AbsenceToDate < selfDeclared.AbsenceFromDate).OrderBy(x => x.AbsenceToDate);
			if (endDatesOfPastLeave.Count() > 0)
			{
				endDateOfLeavePreceedingSelfDeclared = endDatesOfPastLeave.Last().AbsenceToDate;
			}

			return endDateOfLeavePreceedingSelfDeclared;
		}

		private DateTime? GetEndDateForVacationBetweenLeaveAndSelfDeclared(DateTime previousLeaveEndDate, DateTime selfDeclaredStartDate, IEnumerable<AbsenceWarningDataCargo> vacationAbsences)
		{
			DateTime? endDateOfVacationPreceedingSelfDeclared = null;
			// Keeps vacations ending strictly between the leave end and the absence start; Last
			// then picks by input order, not by the latest end date.
			var vacationsBetweenLeaveAndSelfDeclared = vacationAbsences.Where(x => x.AbsenceToDate > previousLeaveEndDate && x.AbsenceToDate < selfDeclaredStartDate);
			if (vacationsBetweenLeaveAndSelfDeclared.Count() > 0)
			{
				var lastVacationPeriod = vacationsBetweenLeaveAndSelfDeclared.Last();
				// The work check covers the gap from the leave end to that vacation's start.
				if (!Helper.EmployeeHasWorkedInPeriod(new DateTimeInterval(previousLeaveEndDate, lastVacationPeriod.AbsenceFromDate), lastVacationPeriod.EmployeeId))
				{
					endDateOfVacationPreceedingSelfDeclared = lastVacationPeriod.AbsenceToDate;
				}
			}

			return endDateOfVacationPreceedingSelfDeclared;
		}

		private IEnumerable<AbsenceWarningOutputCargo> ExceededNumberOfDaysInEmployerPeriod(List<AbsenceWarningDataCargo> selfDeclaredAbsences,
			IEnumerable<DateTimeInterval> periods, int maxDays)
		{
			var emOutput = new List<AbsenceWarningOutputCargo>();

			foreach (var period in periods)
			{
				// Each combined period opens a window of EmployerPeriod days, starting at that
				// period's start.
				var emPeriodEnd = period.Start.AddDays(Helper.StandardAgreement.EmployerPeriod);

				var validPeriodToCheck = new DateTimeInterval(period.Start, emPeriodEnd);
				// The periods are copied before being limited to the window, so the original
				// intervals passed in are not handed on.
				var testPeriods = AbsenceCheckHelper.ListAbsencePeriodsWithinLimits(periods.Select(x => new DateTimeInterval(x.Start, x.End)).ToList(), validPeriodToCheck);

				// The day-sum rule is applied here whatever the agreement type, and one warning
				// can be produced per window, so windows that overlap may report the same excess.
				var (absenceThatExceeds, emExceededDate) = GetAbsencePeriodThatExceedsLimitExtendedAgreement(testPeriods, maxDays);

				if (HasExceeded(absenceThatExceeds, emExceededDate))
				{
					var employerPeriodWarning = CreateWarningTooManySelfDeclaredWithinEmployerPeriod(selfDeclaredAbsences, testPeriods,
						maxDays, Helper.StandardAgreement.EmployerPeriod);

					emOutput.Add(employerPeriodWarning);
				}
			}

			return emOutput;
		}

		private List<AbsenceWarningOutputCargo> ExceededNumberOfDays(
			IEnumerable<AbsenceWarningDataCargo> selfDeclaredAbsences, IEnumerable<DateTimeInterval> periods, int maxDays)
		{
			var output = new List<AbsenceWarningOutputCargo>();

			if (periods.Any())
			{
				// Example: with maxDays 3, a period covering day 1 to day 5 lasts 5 days including
				// both ends, so it is reported, and the warning date is day 4, the first day past
				// the limit.
				foreach (var emPeriod in periods.Where(x => x.DurationDaysIncludingStartAndEnd > maxDays))
				{
					// Relies on a self-declared absence starting exactly at each combined period's
					// start; otherwise absence is null and the next line throws.
					var absence = selfDeclaredAbsences.FirstOrDefault(x => x.AbsenceFromDate == emPeriod.Start);

					var end = absence.AbsenceFromDate.AddDays(maxDays);

					output.Add(new AbsenceWarningOutputCargo(absence.EmployeeId,
						absence.ExternalEmployeeId, absence.AbsenceCode, absence.AbsenceFromDate,
						AbsenceCheckHelper.EmployeeFullName(absence.EmployeeFirstName, absence.EmployeeLastName),
						WinTid.WinTid_AbsenceWarning_SelfDeclaredTooManyDaysInOneAbsence, end, 0));
				}
			}

			return output;
		}


		/// <summary>
		/// Standard rule: a limit on the number of combined periods. If there are more periods than
		/// the limit, the one at index limit is the first one over. Example: with limit 4 and 5
		/// periods, periods[4] is chosen and its start is the exceeded date. Otherwise the default
		/// interval and null are returned.
		/// </summary>
		private (DateTimeInterval, DateTime?) GetAbsencePeriodThatExceedsLimitStandard(IEnumerable<DateTimeInterval> combinedPeriods, int limitSelfDeclaredSick)
		{
			DateTime? exceededDate = null;

			var periods = combinedPeriods.ToList();
			DateTimeInterval absenceThatExceeds = new DateTimeInterval();
			//Exceeds soonest when more than permitted number in combined periods
			if (combinedPeriods.Count() > limitSelfDeclaredSick)
			{
				absenceThatExceeds = periods[limitSelfDeclaredSick];
				exceededDate = absenceThatExceeds.Start;
			}

			return (absenceThatExceeds, exceededDate);
		}
		/// <summary>
		/// Day-sum rule: adds up inclusive durations until the limit is passed. Example: with limit
		/// 8 and periods of 5 and 6 days, the total reaches 11 in the second period, so 3 days are
		/// over, 6 − 3 = 3 days fit, and the exceeded date is the second period's start plus 3, the
		/// ninth day overall.
		/// </summary>
		private (DateTimeInterval, DateTime?) GetAbsencePeriodThatExceedsLimitExtendedAgreement(IEnumerable<DateTimeInterval> combinedPeriods, int limitSelfDeclaredSick)
		{
			DateTime? exceededDate = null;

			DateTimeInterval absenceThatExceeds = new DateTimeInterval();
			//Exceeds soonest when more than permitted number in combined periods
			if (combinedPeriods.Sum(x => x.DurationDaysIncludingStartAndEnd) > limitSelfDeclaredSick)
			{
				var numberOfDaysUntilExceeded = 0;
				foreach (var period in combinedPeriods)
				{
					numberOfDaysUntilExceeded += period.DurationDaysIncludingStartAndEnd;
					if (numberOfDaysUntilExceeded > limitSelfDeclaredSick)
					{
						var numberExceededWithinPeriod = numberOfDaysUntilExceeded - limitSelfDeclaredSick;
						var numberOfDaysSick = period.DurationDaysIncludingStartAndEnd - numberExceededWithinPeriod;
						exceededDate = period.Start.AddDays(numberOfDaysSick);
						absenceThatExceeds = period;
						break;
					}
				}
			}
			return (absenceThatExceeds, exceededDate);
		}

		/// <summary>
		/// Builds at most one too-many warning per employee. It is dated on the day the limit is
		/// first passed and reports the measured total alongside the limit; it returns null when
		/// nothing exceeds.
		/// </summary>
		private AbsenceWarningOutputCargo CreateWarningForTooManySelfDeclared(EgenmeldingsTypeEnum selfDeclaredType,
			List<AbsenceWarningDataCargo> selfDeclaredAbsences,
			IEnumerable<DateTimeInterval> combinedPeriods, int absenceLimit)
		{
			AbsenceWarningOutputCargo warningTooMany = null;
			DateTimeInterval absenceThatExceeds = new DateTimeInterval();

			if (selfDeclaredAbsences.Any())
			{
				DateTime? exceededDate = null;
				int numberOfSelfDeclaredDays;

				if (selfDeclaredType == EgenmeldingsTypeEnum.InkluderendeArbeidsliv)
				{
					(absenceThatExceeds, exceededDate) = GetAbsencePeriodThatExceedsLimitExtendedAgreement(combinedPeriods, absenceLimit);
					// Under the day-sum rule the total reported is the number of days in all
					// combined periods.
					numberOfSelfDeclaredDays = combinedPeriods.Sum(x => x.DurationDaysIncludingStartAndEnd);
				}
				else
				{
					(absenceThatExceeds, exceededDate) = GetAbsencePeriodThatExceedsLimitStandard(combinedPeriods, absenceLimit);
					// Under the standard rule the total reported is the number of combined
					// periods.
					numberOfSelfDeclaredDays = combinedPeriods.Count();
				}

				if (HasExceeded(absenceThatExceeds, exceededDate))
				{
					// The absence code comes from the self-declared absence that covers the
					// exceeding period's start, and is 0 when none does.
					var absenceCode = GetAbsenceCodeForAbsenceThatExceeds(absenceThatExceeds, selfDeclaredAbsences);

					warningTooMany = new AbsenceWarningOutputCargo(selfDeclaredAbsences[0].EmployeeId, selfDeclaredAbsences[0].ExternalEmployeeId,
						absenceCode, absenceThatExceeds.Start,
						AbsenceCheckHelper.EmployeeFullName(selfDeclaredAbsences[0].EmployeeFirstName, selfDeclaredAbsences[0].EmployeeLastName), string.Format(WinTid.WinTid_AbsenceWarning_SelfDeclaredTooManyDays, numberOfSelfDeclaredDays, absenceLimit), exceededDate.Value, 0);
				}

			}

			return warningTooMany;
		}

		/// <summary>
		/// Same as the day-sum branch above, but the message reports the day limit and the
		/// employer-period length instead of the total.
		/// </summary>
		private AbsenceWarningOutputCargo CreateWarningTooManySelfDeclaredWithinEmployerPeriod(List<AbsenceWarningDataCargo> selfDeclaredAbsences,
			IEnumerable<DateTimeInterval> combinedPeriods, int absenceLimit, int numberOfDaysInEmployerPeriod)
		{
			AbsenceWarningOutputCargo warningTooMany = null;

			if (selfDeclaredAbsences.Any())
			{
				var (absenceThatExceeds, exceededDate) = GetAbsencePeriodThatExceedsLimitExtendedAgreement(combinedPeriods, absenceLimit);
				if (HasExceeded(absenceThatExceeds, exceededDate))
				{
					var absenceCode = GetAbsenceCodeForAbsenceThatExceeds(absenceThatExceeds, selfDeclaredAbsences);

					warningTooMany = new AbsenceWarningOutputCargo(selfDeclaredAbsences[0].EmployeeId, selfDeclaredAbsences[0].ExternalEmployeeId,
						 absenceCode, absenceThatExceeds.Start,
						AbsenceCheckHelper.EmployeeFullName(selfDeclaredAbsences[0].EmployeeFirstName, selfDeclaredAbsences[0].EmployeeLastName), string.Format(WinTid.WinTid_AbsenceWarning_SelfDeclaredTooManyDaysWithinPeriod, absenceLimit, numberOfDaysInEmployerPeriod), exceededDate.Value, 0);
				}
			}

			return warningTooMany;
		}

		/// <summary>
		/// Finds the first absence whose range, both ends included, contains the period start; the
		/// result is 0 if none is found.
		/// </summary>
		private int GetAbsenceCodeForAbsenceThatExceeds(DateTimeInterval absenceThatExceeds, List<AbsenceWarningDataCargo> selfDeclaredAbsences)
		{
			var absenceCode = 0;

			var startDateExceeded = absenceThatExceeds.Start;

			var absence = selfDeclaredAbsences.Find(x => startDateExceeded >= x.AbsenceFromDate && startDateExceeded <= x.AbsenceToDate);
			if (absence != null)
			{
				absenceCode = absence.AbsenceCode;
			}

			return absenceCode;
		}

		/// <summary>
		/// Warns for each absence starting strictly after the employment start date but fewer than
		/// the configured minimum months into employment. Absences on or before the employment
		/// start date are excluded even though their month count is low.
		/// </summary>
		private IEnumerable<AbsenceWarningOutputCargo> SelfDeclaredTooSoonAfterEmployedDate(
			IEnumerable<AbsenceWarningDataCargo> selfDeclaredAbsences)
		{
			//List of warnings
			return selfDeclaredAbsences.Select(awdCargo => new { awdCargo, months = AbsenceCheckHelper.DurationInMonths(awdCargo.EmployeeFromDate, awdCargo.AbsenceFromDate) })
				.Where(a => a.months < Helper.AbsenceCheckCargoList[EgenmeldingsTypeEnum.Standard].MinMonthsEmployedBeforeSelfDeclared && a.awdCargo.AbsenceFromDate > a.awdCargo.EmployeeFromDate)
				.Select(a => new AbsenceWarningOutputCargo(a.awdCargo.EmployeeId, a.awdCargo.ExternalEmployeeId, a.awdCargo.AbsenceCode, a.awdCargo.AbsenceFromDate,
					AbsenceCheckHelper.EmployeeFullName(a.awdCargo.EmployeeFirstName, a.awdCargo.EmployeeLastName), string.Format(WinTid.WinTid_AbsenceWarning_SelfDeclaredTooSoonAfterEmployedDate,
						a.awdCargo.AbsenceCodeName, Helper.AbsenceCheckCargoList[EgenmeldingsTypeEnum.Standard].MinMonthsEmployedBeforeSelfDeclared), a.awdCargo.AbsenceFromDate, 0))
				.ToList();
		}

		/// <summary>
		/// A default-constructed interval is the sentinel for "nothing exceeded", so a result
		/// counts only when the interval differs from it and a date was set.
		/// </summary>
		private bool HasExceeded(DateTimeInterval absencePeriod, DateTime? exceededDate)
		{
			return !absencePeriod.Equals(new DateTimeInterval()) && exceededDate.HasValue;
		}
	}
}
