/*
 * Builds the AML figures and warnings shown when a shift is offered to a substitute. An employee's
 * AML setup is resolved first. GetOrCalculateLatestAmlDataForEmployee then merges precalculated
 * and freshly calculated accumulated sums into a per-employee, per-position, per-date map that is
 * shared across calls through a ref parameter. SetAmlDataForShiftRequestViewModel takes one
 * position's slice of that map and fills the substitution model with neighbouring work days, rest
 * and daily-hour warnings, overtime states and this week's hours. Every week boundary comes from
 * GetShiftWeekStartFromAmlSetup, so all of them follow the setup's WeekStarts, with Monday when
 * there is no setup.
 */
using Itenso.TimePeriod;
using SupportLibrary.Data;
using SupportLibrary.Helpers;
using SupportLibrary.SupportLib;
using System;
using System.Collections.Generic;
using System.Linq;
using Calmeria.Cargo;
using Calmeria.Cargo.AML;
using Calmeria.Cargo.Ansatt;
using Calmeria.Cargo.ShiftPlan;
using Calmeria.Service.AML;

namespace Calmeria.Service.ShiftService
{
	public partial class ShiftService : AbstractService
	{
		#region Private Functions

		/// <summary>
		/// Uses the setup id from the employee's first matching assignment, otherwise the setup
		/// flagged DefaultSetup. Returns null when neither exists or when the id has no entry in
		/// amlSetupCargoMap.
		/// </summary>
		private AMLSetupCargo GetPositionAMLSetupOrDefault(EmployeeCargo employee,
			List<EmployeeAMLSetupCargo> amlSetupsForEmployeesMap,
			Dictionary<int, AMLSetupCargo> amlSetupCargoMap)
		{
			AMLSetupCargo empPosAMLSetupCargo = null;

			int? amlSetupId = amlSetupsForEmployeesMap.FirstOrDefault(x => x.EmployeeId == employee.EmployeeId)?.AMLSetupId;
			if (amlSetupId == null)
			{
				amlSetupId = amlSetupCargoMap.Values.FirstOrDefault(x => x.DefaultSetup)?.SetupId;
			}

			if (amlSetupId != null)
			{
				// An id that is missing from the map gives null instead of throwing.
				empPosAMLSetupCargo = amlSetupCargoMap.ContainsKey((int)amlSetupId) ? amlSetupCargoMap[(int)amlSetupId] : null;
			}

			return empPosAMLSetupCargo;
		}

		/// <summary>
		/// Fills employeeSumsMap for every position of the employee on the first call, then serves
		/// later calls from it. Cached data therefore reflects the shiftDate and scheme info of the
		/// first call for that employee. positionId must be one of employee.AllPositions, or the
		/// indexer throws KeyNotFoundException.
		/// </summary>
		private Dictionary<DateTime, AmlAccumulatedSumsCargo> GetOrCalculateLatestAmlDataForEmployee(EmployeeCargo employee,
			AMLSetupCargo amlSetup,
			long positionId,
			DateTime shiftDate,
			Dictionary<DateTime, Dictionary<int, AmlAccumulatedSumsCargo>> preCalculatedAmlResults,
			AMLCalculationService service,
			Dictionary<DateTime, int> schemeInfoForCalculatingSingleEmployeeChange,
			ref Dictionary<int, Dictionary<long, Dictionary<DateTime, AmlAccumulatedSumsCargo>>> employeeSumsMap)
		{
			if (employeeSumsMap.ContainsKey(employee.EmployeeId))
			{
				return employeeSumsMap[employee.EmployeeId][positionId];
			}

			// The employee key is added before any results exist, so the cache check above treats
			// the employee as done from here on.
			employeeSumsMap.Add(employee.EmployeeId, new Dictionary<long, Dictionary<DateTime, AmlAccumulatedSumsCargo>>());

			List<long> allPositionsIdsForEmployee = employee.AllPositions.Select(x => x.PositionId).ToList();
			// Flattens the sums of every date map that contains the employee; the loop below
			// splits them by PositionId.
			List<AmlAccumulatedSumsCargo> allPositionAmlResults = preCalculatedAmlResults.Values
				.Where(x => x.ContainsKey(employee.EmployeeId))
				.SelectMany(x => x.Values).ToList();

			List<AmlAccumulatedSumsCargo> latestCalculatedAmlResults = new List<AmlAccumulatedSumsCargo>();
			DateTime today = TimeProvider.CurrentTime.Today();
			// Example with weeks starting Monday: a shift in a week whose Sunday is already before
			// today skips recalculation and uses only precalculated sums.
			if (GetShiftWeekStartFromAmlSetup(shiftDate, amlSetup).AddDays(6) >= today)	// Calculate only if shift week ends in the current week or future
			{
				latestCalculatedAmlResults = service.CalculateChangeOfWorkSchemes(employee.EmployeeId, positionId, schemeInfoForCalculatingSingleEmployeeChange, null);
			}

			foreach (var empPosition in allPositionsIdsForEmployee)
			{
				Dictionary<DateTime, AmlAccumulatedSumsCargo> positionsAmlResultDictionary = new Dictionary<DateTime, AmlAccumulatedSumsCargo>();

				// Add throws if two precalculated sums for one position share a CalculatedDate.
				allPositionAmlResults.Where(x => x.PositionId == empPosition).ToList()
					.ForEach(x => positionsAmlResultDictionary.Add(x.CalculatedDate, x));

				// Freshly calculated sums replace precalculated ones with the same CalculatedDate.
				latestCalculatedAmlResults.Where(x => x.PositionId == empPosition).ToList().ForEach(x =>
				{
					if (positionsAmlResultDictionary.ContainsKey(x.CalculatedDate))
					{
						positionsAmlResultDictionary.Remove(x.CalculatedDate);
					}
					positionsAmlResultDictionary.Add(x.CalculatedDate, x);
				});

				employeeSumsMap[employee.EmployeeId].Add(empPosition, positionsAmlResultDictionary);
			}

			return employeeSumsMap[employee.EmployeeId][positionId];
		}

		/// <summary>
		/// Needs amlSumsMap keyed by week-end date, as returned by
		/// GetOrCalculateLatestAmlDataForEmployee. Fills the previous, next and, optionally,
		/// same-day models first, because the warning steps below read their pairs. With a null
		/// setup, only the day models and the weekly hours are set.
		/// </summary>
		private void SetAmlDataForShiftRequestViewModel(AMLSetupCargo amlSetup,
			DateTime shiftFromDateTime,
			DateTime shiftToDateTime,
			long positionId,
			double shiftsWorkTimeAsHours,
			ShiftSubstitutionModel substitutionModel,
			List<PositionCalculationSchemaCargo> posCalculationSchemasMap,
			List<PublishedShiftCargo> publishedShiftsInInterval,
			Dictionary<int, BeregningSkjemaSonerCargo> workSchemaZonesCargoMap,
			Dictionary<int, BeregningsskjemaCargo> workSchemaMap,
			Dictionary<DateTime, AmlAccumulatedSumsCargo> amlSumsMap,
			bool addShiftsHours,
			bool listPeopleWorkingToday)
		{
			var shiftsDate = shiftFromDateTime.Date;
			substitutionModel.NextDayWorkModel = GetWorkDayModelOnDate(shiftsDate.AddDays(1),
				positionId,
				posCalculationSchemasMap,
				publishedShiftsInInterval,
				workSchemaZonesCargoMap,
				workSchemaMap);

			substitutionModel.PreviousDayWorkModel = GetWorkDayModelOnDate(shiftsDate.AddDays(-1),
				positionId,
				posCalculationSchemasMap,
				publishedShiftsInInterval,
				workSchemaZonesCargoMap,
				workSchemaMap);

			if (listPeopleWorkingToday)
			{
				substitutionModel.SameDayWorkModel = GetWorkDayModelOnDate(shiftsDate,
					positionId,
					posCalculationSchemasMap,
					publishedShiftsInInterval,
					workSchemaZonesCargoMap,
					workSchemaMap);
			}

			double? maxHoursPerWeekFromAmlSetup = 999;	// Big number in case of no info

			if (amlSetup != null)
			{
				// MaxHours1Week may be null, which replaces the fallback limit.
				maxHoursPerWeekFromAmlSetup = amlSetup.MaxHours1Week;

				SetAmlOvertimeValues(shiftsDate,
					substitutionModel,
					amlSumsMap,
					amlSetup);

				// Rest between days warnings
				// Should always be a primary if next day's model HasPairs === true
				if (substitutionModel.NextDayWorkModel.HasPairs)
				{
					// Gap from this shift's end to the next day's earliest start. Example: end
					// 22:00, next start 07:00 gives 9 hours, which warns when RestBetweenDays is
					// 11. The flag goes on the primary pair even when another pair starts
					// earliest.
					var anyWarning = (substitutionModel.NextDayWorkModel.WorkHourPairList
						.OrderBy(x => x.DateWorkHoursStart.DateTime).First().DateWorkHoursStart.DateTime - shiftToDateTime).TotalHours < amlSetup.RestBetweenDays;

					substitutionModel.NextDayWorkModel.WorkHourPairList.First(x => x.IsPrimary).DateWorkHoursStart.Warning = anyWarning;
				}

				// Maximum hours per day warning (check this day's model, plus the one we will create and add)
				if (listPeopleWorkingToday)
				{
					SetSameDayWorkModelsWarnings(shiftFromDateTime,
									shiftToDateTime,
									amlSetup,
									substitutionModel,
									addShiftsHours);
				}

				// Rest between days warnings
				// Should always be a primary if prev day's model HasPairs === true
				if (substitutionModel.PreviousDayWorkModel.HasPairs)
				{
					// Mirror check: the gap from the previous day's latest end to this shift's
					// start.
					var anyWarning = (shiftFromDateTime - substitutionModel.PreviousDayWorkModel.WorkHourPairList
						.OrderByDescending(x => x.DateWorkHoursEnd.DateTime).First().DateWorkHoursEnd.DateTime).TotalHours < amlSetup.RestBetweenDays;

					substitutionModel.PreviousDayWorkModel.WorkHourPairList.First(x => x.IsPrimary).DateWorkHoursEnd.Warning = anyWarning;
				}
			}

			// Runs without a setup too, using a Monday week start and the fallback limit.
			SetTotalHoursWorkedThisWeek(shiftsWorkTimeAsHours,
				shiftsDate,
				amlSumsMap,
				amlSetup,
				publishedShiftsInInterval,
				workSchemaMap,
				substitutionModel,
				maxHoursPerWeekFromAmlSetup);
		}

		/// <summary>
		/// Returns the week-start day on or before shiftsDate, keeping its time of day. Example
		/// with WeekStarts Wednesday (3): Monday (1) gives 3-1=2, which becomes 2-7=-5, the
		/// previous Wednesday; Friday (5) gives -2. A Sunday (0) with the default Monday gives
		/// 1-7=-6.
		/// </summary>
		public static DateTime GetShiftWeekStartFromAmlSetup(DateTime shiftsDate, AMLSetupCargo employeeAmlSetupCargo)
		{
			int difference = (int)(employeeAmlSetupCargo?.WeekStarts ?? DayOfWeek.Monday) - (int)shiftsDate.DayOfWeek;
			if ((int)(employeeAmlSetupCargo?.WeekStarts ?? DayOfWeek.Monday) > (int)shiftsDate.DayOfWeek)
			{
				difference = difference - 7;
			}
			return shiftsDate.AddDays(difference);
		}

		private void SetAmlOvertimeValues(DateTime shiftsDate,
			ShiftSubstitutionModel substitutionModel,
			Dictionary<DateTime, AmlAccumulatedSumsCargo> amlSumsMap,
			AMLSetupCargo employeeAmlSetupCargo)
		{
			// Set even when no matching sums are found, in which case the overtime fields stay as
			// they were.
			substitutionModel.HasAmlSetupOnDate = true;

			DateTime shiftsWeekStart = GetShiftWeekStartFromAmlSetup(shiftsDate, employeeAmlSetupCargo);
			DateTime shiftsDateAmlWeekEnd = shiftsWeekStart.AddDays(6);

			AmlAccumulatedSumsCargo empPosSums =
				amlSumsMap.Values.OrderByDescending(x => x.CalculatedDate).ToList().FirstOrDefault(x => x.CalculatedDate == shiftsDateAmlWeekEnd);
			if (empPosSums != null)
			{
				DateTime calculatedDate = empPosSums.CalculatedDate;
				substitutionModel.OvertimeIn4Weeks = GetHourStateModel(empPosSums.Overtime4Weeks, employeeAmlSetupCargo.Overtime4WeekWindow, calculatedDate);
				substitutionModel.OvertimeIn52Weeks = GetHourStateModel(empPosSums.Overtime52Weeks, employeeAmlSetupCargo.Overtime52Weeks, calculatedDate);
				// Future sums carry stipulated overtime instead of booked overtime.
				double empOverTimeInCurrenctWeek = empPosSums.IsFutureSum ? empPosSums.OvertimeCurrentWeekStipulated : empPosSums.OvertimeCurrentWeek;
				substitutionModel.OvertimeIn7Days = GetHourStateModel(empOverTimeInCurrenctWeek, employeeAmlSetupCargo.OvertimeWeekly, calculatedDate);
			}
		}

		/// <summary>
		/// Sums the day's hours after merging overlapping ranges, so overlaps are not counted
		/// twice. Example: the new shift 08–12 and an existing 10–14 combine to 08–14, which is 6
		/// hours and warns when MaxHoursDaily is 5. The new shift only counts when addShiftsHours
		/// is true.
		/// </summary>
		private void SetSameDayWorkModelsWarnings(DateTime shiftsFromDateTime,
			DateTime shiftsToDateTime,
			AMLSetupCargo employeeAmlSetupCargo,
			ShiftSubstitutionModel substitutionModel,
			bool addShiftsHours)
		{
			// Should always be a primary if same day's model HasPairs === true
			if (substitutionModel.SameDayWorkModel.HasPairs)
			{
				TimePeriodCollection timePeriodCollection = new TimePeriodCollection();

				if (addShiftsHours)
				{
					timePeriodCollection.Add(new TimeRange(shiftsFromDateTime, shiftsToDateTime));
				}

				timePeriodCollection.AddAll(substitutionModel.SameDayWorkModel.WorkHourPairList.Select(x => new TimeRange(x.DateWorkHoursStart.DateTime, x.DateWorkHoursEnd.DateTime)));
				TimePeriodCombiner<TimeRange> combiner = new TimePeriodCombiner<TimeRange>();
				double totalHoursAmlDay = combiner.CombinePeriods(timePeriodCollection).Select(x => x.Duration.TotalHours).Sum();

				bool anyWarning = totalHoursAmlDay > employeeAmlSetupCargo.MaxHoursDaily;
				substitutionModel.SameDayWorkModel.WorkHourPairList.First(x => x.IsPrimary).DateWorkHoursStart.Warning = anyWarning;
				substitutionModel.SameDayWorkModel.WorkHourPairList.First(x => x.IsPrimary).DateWorkHoursEnd.Warning = anyWarning;
			}
		}

		private void SetTotalHoursWorkedThisWeek(double shiftsWorkHourLength,
			DateTime shiftsDate,
			Dictionary<DateTime, AmlAccumulatedSumsCargo> amlSumsMap,
			AMLSetupCargo amlSetup,
			List<PublishedShiftCargo> publishedShiftsInInterval,
			Dictionary<int, BeregningsskjemaCargo> workSchemaMap,
			ShiftSubstitutionModel substitutionModel,
			double? hoursPerWeekLimitFromAmlSetup)
		{
			DateTime weekStart = GetShiftWeekStartFromAmlSetup(shiftsDate, amlSetup);
			DateTime amlWeekEnd = weekStart.Date.AddDays(6);

			double totalHoursWorkedThisWeek;
			// The sums are keyed by the week's last date, matching the key used in
			// SetAmlOvertimeValues.
			if (amlSumsMap.TryGetValue(amlWeekEnd, out AmlAccumulatedSumsCargo amlSums))
			{
				totalHoursWorkedThisWeek = amlSums.WorkhoursCurrentWeek;
			}
			else
			{
				totalHoursWorkedThisWeek = shiftsWorkHourLength;  // Better add a shift of the requested shift's length instead of using aml results ending in the week before
			}

			// Extras part 
			double totalHoursWorkedFromAdditionalShifts =
				GetTotalHoursWorkedFromAdditionalShifts(amlSetup, shiftsDate, publishedShiftsInInterval, workSchemaMap);
			// Additional-shift hours are added on both branches.
			totalHoursWorkedThisWeek += totalHoursWorkedFromAdditionalShifts;

			substitutionModel.HoursWorkedThisWeek = GetHourStateModel(totalHoursWorkedThisWeek, hoursPerWeekLimitFromAmlSetup);
		}

		/// <summary>
		/// Counts additional shifts whose FromTime date falls in the AML week, both ends included.
		/// Each shift contributes the work length of its original scheme. A shift whose original
		/// scheme is missing, or is not a working scheme, adds 0.
		/// </summary>
		private double GetTotalHoursWorkedFromAdditionalShifts(AMLSetupCargo amlSetup,
			DateTime shiftDate,
			List<PublishedShiftCargo> publishedShiftsInInterval,
			Dictionary<int, BeregningsskjemaCargo> workSchemaMap)
		{
			DateTime weekStart = GetShiftWeekStartFromAmlSetup(shiftDate.Date, amlSetup);
			DateTime weekEnd = weekStart.AddDays(6);

			DateTimeInterval week = new DateTimeInterval(weekStart, weekEnd, false);
			var shiftsInShiftsWeek = publishedShiftsInInterval.Where(x => DateTimeHelper.DateExistsInsideIntervalInclusive(week, x.FromTime.Date) && x.Type == ShiftTypeEnum.AdditionalShift).ToList();

			double totalHoursWorkedFromAdditionalShifts = 0;
			foreach (PublishedShiftCargo extraShift in shiftsInShiftsWeek)
			{
				double shiftsLenghtInHours = 0;
				int originalMskjemaId = extraShift.OriginalMskjema;
				if (workSchemaMap.TryGetValue(originalMskjemaId, out BeregningsskjemaCargo originalWorkSchemaCargo) && originalWorkSchemaCargo.IsWorkingSchema)
				{
					shiftsLenghtInHours = DatoHelper.GetHoursAndMinutesAsDouble(originalWorkSchemaCargo.SkjemaArbLengde);
				}
				totalHoursWorkedFromAdditionalShifts += shiftsLenghtInHours;
			}

			return totalHoursWorkedFromAdditionalShifts;
		}

		/// <summary>
		/// Collects published shifts approved for the position that start and end on the date.
		/// Shifts crossing midnight are therefore left out. If none of them marks a primary, the
		/// position's calculation scheme for that weekday is added as the primary.
		/// </summary>
		private SubstitutionWorkDayModel GetWorkDayModelOnDate(DateTime date,
			long positionId,
			List<PositionCalculationSchemaCargo> posCalculationSchemasMap,
			List<PublishedShiftCargo> publishedShiftsInInterval,
			Dictionary<int, BeregningSkjemaSonerCargo> workSchemaZonesCargoMap,
			Dictionary<int, BeregningsskjemaCargo> workSchemaCargoMap)
		{
			SubstitutionWorkDayModel workDayModel = new SubstitutionWorkDayModel
			{
				Date = date,
				WorkHourPairList = new List<SubstitutionWorkHourPairModel>()
			};

			foreach (PublishedShiftCargo publishedShiftCargo in publishedShiftsInInterval
				.Where(x => x.FromTime.Date == date && x.ToTime.Date == date && x.IsApprovedFor(positionId)).ToList())
			{
				SetWorkSchemaValuesInWorkDayModel(
					workDayModel,
					publishedShiftCargo.Mskjema,
					publishedShiftCargo.OriginalMskjema,
					workSchemaZonesCargoMap,
					workSchemaCargoMap,
					publishedShiftCargo.Type == ShiftTypeEnum.PrimaryShift,
					publishedShiftCargo.Type);
			}

			if (!workDayModel.HasPrimary)
			{
				// When several schemes share the weekday, only the first is used; with none, the
				// model keeps only the published shifts.
				var workSchema = posCalculationSchemasMap.FirstOrDefault(x => x.Weekday == DatoHelper.GetDayNumberOfWeek(date));
				if (workSchema != null)
				{
					SetWorkSchemaValuesInWorkDayModel(workDayModel,
						workSchema.SkjemaNr,
						workSchema.SkjemaNr,
						workSchemaZonesCargoMap,
						workSchemaCargoMap,
						true,
						null);
				}
			}

			return workDayModel;
		}
		#endregion
	}
}
