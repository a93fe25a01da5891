/*
 * Builds a dashboard bar-chart widget of monthly absence percentages for departments or firms,
 * measured under a chosen absence statistics setup. ListCustomOptions assembles the settings form
 * and loads lookup data only when asked. GetWidget uses that form without lookup data and adds the
 * chart layout. ListData reads the selected ids and keeps only those the current user can see. It
 * then runs the monthly report and fills any gaps, so each kept id gets an item for every month.
 * Department selections take precedence over firm selections in both ListData and the chart
 * grouping, so the two checks must stay in step.
 */
using MethodBoundaryAspect.Fody.Attributes;
using SupportLibrary.Data;
using SupportLibrary.Extensions;
using SupportLibrary.Logging;
using SupportLibrary.SupportLib;
using Calmeria.Cargo.AuditLog;
using Calmeria.Cargo.DashboardWidgets;
using Calmeria.Cargo.Enhet;
using Calmeria.Cargo.Rapportering.AbsenceStatistics;
using Calmeria.Cargo.Widgets.AbsenceStatistics;
using Calmeria.Resources;
using Calmeria.Service.Rapportering.AbsenceStatistics;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Calmeria.Service.Dashboard.Widgets.AbsenceStatistics
{
	[LogAttribute]
	public class AbsenceStatisticsWidgetService : WidgetServiceBase, IWidgetService
	{
		/// <summary>
		/// Also used as the widget caption in ConstructAbsenceStatisticsWidget.
		/// </summary>
		public readonly string Name = WinTid.AbsenceStatisticsWidget;
		public readonly string Description = WinTid.AbsenceStatisticsWidgetDescription;

		/// <summary>
		/// The identity is held by the base class, and its BrukerId is the user id for every setup
		/// and report lookup below.
		/// </summary>
		public AbsenceStatisticsWidgetService(AuditIdentity identity) : base(identity)
		{
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public DateTime GetDataStart(int nrOfMonthsToShow) => NrOfMonthsSettingService.GetDataStart(nrOfMonthsToShow);

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public DateTime GetDataEnd() => NrOfMonthsSettingService.GetDataEnd();

		/// <summary>
		/// The interface start date always uses the default month count, not a widget's own
		/// months-back setting.
		/// </summary>
		DateTime IWidgetService.StartDate => GetDataStart(NrOfMonthsSettingService.DefaultNrOfMonthsToShow);
		DateTime IWidgetService.EndDate => GetDataEnd();

		string IWidgetService.Name => Name;

		string IWidgetService.Description => Description;

		WidgetDefaultSize IWidgetService.DefaultSize => new WidgetDefaultSize(3, 5);

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		WidgetVisualCargo IWidgetService.GetWidget(int widgetId, ITransactionHelper transaction, List<WidgetCustomSettings> settingsOverride) => GetWidget(widgetId, transaction, settingsOverride);

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		List<IWidgetCustomOption> IWidgetService.ListCustomOptions(ITransactionHelper transaction) => ListCustomOptions(true, transaction);

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		List<IWidgetData> IWidgetService.ListData(List<WidgetCustomSettings> customSettings, ITransactionHelper transaction) => ListData(customSettings, transaction);

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public List<IWidgetCustomOption> ListCustomOptions(bool useDataList) => ListCustomOptions(useDataList, null);

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		internal List<IWidgetCustomOption> ListCustomOptions(bool useDataList, ITransactionHelper transaction)
		{
			// Empty maps are the fallback when useDataList is false, so the dropdowns are still
			// built, just without entries.
			var departmentMap = new Dictionary<int, DepartmentNameNrCargo>();
			var absenceStatisticsSetupsMap = new Dictionary<int, string>();
			if (useDataList)
			{
				// Departments and setups are loaded in one wrapped call, and firms in a separate
				// one below.
				DataHelper.TransactionWrapper(transaction, t =>
				{
					departmentMap = ListUsersDepartmentMap(t);
					absenceStatisticsSetupsMap = ListAbsenceStatisticsSetupMap(_identity.BrukerId, t);
				});
			}
			var firmMap = useDataList ? DataHelper.TransactionWrapper(transaction, t =>
			{
				return ListUsersFirmMap(t);
			}) : new Dictionary<int, FirmNameNrCargo>();
			// Copies the setup map into key/value pairs so the dropdown can read its "Key" and
			// "Value" columns.
			var absenceStatisticsSetupsMapAsList = absenceStatisticsSetupsMap.Select(x => new KeyValuePair<int, string>(x.Key, x.Value)).ToList();

			// Dropdown column names
			var keyDropdownColumnName = "Key";
			var valueDropdownColumnName = "Value";

			// Give the option to pick Department or Firm
			var departmentDropDown = GetWidgetDropdownDepartmentOptions(departmentMap, useDataList);
			var firmDropDown = GetWidgetDropdownFirmOption(firmMap, useDataList);
			// The radio keys are the DataIds of the two dropdowns, so the chosen button names the
			// dropdown whose selection applies.
			var useDepartmentDataRadio = GetWidgetRadioButtonOption(new Dictionary<string, string>
			{
				{ departmentDropDown.DataId, WinTid.ByDepartments },
				{ firmDropDown.DataId, WinTid.ByFirms }
			}, WinTid.DataSelection);

			// Give the Absencestatistics-Setup dropdown selection
			var absenceStatisticsSetupColumn = new WidgetDropdownDisplayColumn(valueDropdownColumnName, WinTid.Name);
			// The "SetupId" DataId must match the lookup in ListData and is the only place that
			// setting is named.
			var absenceStatisticsSetupDropDown = new WidgetDropdownOption<KeyValuePair<int, string>>(keyDropdownColumnName, absenceStatisticsSetupColumn, WinTid.SelectAbsenceStatisticsSetup, WidgetDataType.String, !useDataList, false, absenceStatisticsSetupsMapAsList, true, "SetupId");

			var monthsBackSetting = NrOfMonthsSettingService.GetNrOfMonthsBackSetting();

			return new List<IWidgetCustomOption>
			{
				departmentDropDown,
				firmDropDown,
				useDepartmentDataRadio,
				absenceStatisticsSetupDropDown,
				monthsBackSetting
			};
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public WidgetVisualCargo GetWidget(int widgetId, List<WidgetCustomSettings> settingsOverride = null) => GetWidget(widgetId, null, settingsOverride);

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		internal WidgetVisualCargo GetWidget(int widgetId, ITransactionHelper transaction, List<WidgetCustomSettings> settingsOverride = null)
		{
			// Assigned inside the wrapped lambda and read after it returns.
			List<IWidgetCustomOption> customOptions = null;
			WidgetVisualCargo widget = null;
			DataHelper.TransactionWrapper(transaction, t =>
			{
				// Options are built without lookup lists here, because the widget definition only
				// needs their structure.
				customOptions = ListCustomOptions(false, t);
				var customSettings = GetCustomSettingsForWidget(widgetId, settingsOverride, t);

				// The same settings drive the date interval and the department or firm grouping.
				widget = ConstructAbsenceStatisticsWidget(customOptions, customSettings);
			});

			return widget;
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		public List<IWidgetData> ListData(List<WidgetCustomSettings> customSettings) => ListData(customSettings, null);

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		internal List<IWidgetData> ListData(List<WidgetCustomSettings> customSettings, ITransactionHelper transaction)
		{
			// The start and end come from the months-back setting and must match the interval used
			// in ConstructAbsenceStatisticsWidget, so data months line up with the chart datasets.
			var widgetData = NrOfMonthsSettingService.GetWidgetStartEndInterval(customSettings);
			// Example: settings DepartmentId=4, DepartmentId=7, FirmId=2 and SetupId=11 give
			// departments [4, 7], firms [2] and setup 11. Settings with a null value are skipped.
			var selectedDepartments = customSettings.IsNullOrEmpty() ? new List<int>() : customSettings.Where(x => x.DataId == "DepartmentId" && x.Value != null).Select(x => x.GetValueInt()).ToList();
			var selectedFirms = customSettings.IsNullOrEmpty() ? new List<int>() : customSettings.Where(x => x.DataId == "FirmId" && x.Value != null).Select(x => x.GetValueInt()).ToList();
			// Only the first SetupId with a value is used.
			var selectedAbsenceStatisticsSetup = customSettings?.Find(x => x.DataId == "SetupId" && x.Value != null)?.GetValueInt();
			// && binds tighter than ||, so an empty result comes back when no department or firm
			// is chosen, or when no setup is chosen.
			if (selectedDepartments.Count == 0 && selectedFirms.Count == 0 || selectedAbsenceStatisticsSetup == null)
			{
				return new List<IWidgetData>();
			}

			// Any department selection wins, so in the example above firm 2 is ignored.
			if (selectedDepartments.Count > 0)
			{
				return ListDepartmentAbsenceStatisticsWidgetData(selectedDepartments, selectedAbsenceStatisticsSetup.Value, widgetData.Start, widgetData.End, transaction);
			}
			else
			{
				return ListFirmAbsenceStatisticsWidgetData(selectedFirms, selectedAbsenceStatisticsSetup.Value, widgetData.Start, widgetData.End, transaction);
			}
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private List<IWidgetData> ListDepartmentAbsenceStatisticsWidgetData(List<int> selectedDepartments, int absenceStatisticsSetupId, DateTime dataStart, DateTime dataEnd, ITransactionHelper transaction)
		{
			var departmentMap = new Dictionary<int, DepartmentNameNrCargo>();
			var sanitizedDepartmentSelection = new List<int>();
			var reportResults = new List<AbsenceStatisticsDepartmentResult>();
			DataHelper.TransactionWrapper(transaction, t =>
			{
				departmentMap = ListUsersDepartmentMap(t);
				// Drops ids missing from the user's department map, so the report only covers
				// visible departments. This also keeps the map lookup in the monthly fill from
				// failing.
				sanitizedDepartmentSelection = selectedDepartments.Where(x => departmentMap.ContainsKey(x)).ToList();
				// With nothing left the report is skipped, and the fill then yields an empty list
				// because both the results and the selection are empty.
				if (sanitizedDepartmentSelection.Count > 0)
				{
					var absenceStatisticsService = new AbsenceStatisticsReport();
					reportResults = absenceStatisticsService.GenerateDepartmentReportDataForIntervalsSplitByMonth(_identity.BrukerId, sanitizedDepartmentSelection, absenceStatisticsSetupId, dataStart, dataEnd, t);
				}
			});
			// OrderBy is stable, so within a month items from report results stay ahead of filler
			// items.
			return CalculateDepartmentReportResultsDataIntoMonthlyAbsenceData(reportResults, sanitizedDepartmentSelection, departmentMap, dataStart, dataEnd).OrderBy(x => x.DateTime).Select(x => (IWidgetData)x).ToList();
		}

		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private List<IWidgetData> ListFirmAbsenceStatisticsWidgetData(List<int> selectedFirms, int absenceStatisticsSetupId, DateTime dataStart, DateTime dataEnd, ITransactionHelper transaction)
		{
			var firmMap = new Dictionary<int, FirmNameNrCargo>();
			var sanitizedFirmSelection = new List<int>();
			var reportResults = new List<AbsenceStatisticsFirmResult>();
			DataHelper.TransactionWrapper(transaction, t =>
			{
				firmMap = ListUsersFirmMap(t);
				// Same filtering as for departments, against the user's firm map.
				sanitizedFirmSelection = selectedFirms.Where(x => firmMap.ContainsKey(x)).ToList();
				if (sanitizedFirmSelection.Count > 0)
				{
					var absenceStatisticsService = new AbsenceStatisticsReport();
					reportResults = absenceStatisticsService.GenerateFirmReportDataForIntervalsSplitByMonth(_identity.BrukerId, sanitizedFirmSelection, absenceStatisticsSetupId, dataStart, dataEnd, t);
				}
			});
			return CalculateFirmReportResultsDataIntoMonthlyAbsenceData(reportResults, sanitizedFirmSelection, firmMap, dataStart, dataEnd).OrderBy(x => x.DateTime).Select(x => (IWidgetData)x).ToList();
		}

		/// <summary>
		/// Add all users available absence statistics setups into a mapping of key/val (setup id / name)
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private static Dictionary<int, string> ListAbsenceStatisticsSetupMap(string userId, ITransactionHelper t)
		{
			var service = new OppsettService();
			// ToDictionary throws if two setups share an OppsettId.
			return service.ListFravaerOppsett(userId, t).Values.ToDictionary(x => x.OppsettId, x => x.Navn);
		}

		/// <summary>
		/// Group the chart by firm when firms are selected, otherwise by department
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private List<WidgetChartGroup> CreateWidgetChartGroups(List<WidgetCustomSettings> customSettings)
		{
			// The default groups, stacks and labels bars by DeptId, takes bar heights from
			// PercentAbsent and labels from DisplayLabel, and ties them to datasets through
			// AxisValue.
			var chartGroups = GetChartGroupItem("PercentAbsent", "DisplayLabel", "DeptId", "DeptId", "AxisValue");
			// Grouping switches to firms only when the data lookup would list firms: a FirmId with a
			// value and no DepartmentId with a value. The keys here must match the
			// property names of the data items.
			if (!customSettings.Any(x => x.DataId == "DepartmentId" && x.Value != null) && customSettings.Any(x => x.DataId == "FirmId" && x.Value != null))
			{
				chartGroups = GetChartGroupItem("PercentAbsent", "DisplayLabel", "FirmId", "FirmId", "AxisValue");
			}
			// The chart has a single group, either department or firm.
			return new List<WidgetChartGroup>
			{
				chartGroups
			};
		}

		/// <summary>
		/// Return a widget chart group item that can be either department or firm
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private WidgetChartGroup GetChartGroupItem(string itemValueKey, string groupItemLabelKey, string stackId, string groupBy, string dataSetKeyBelongsTo) => new WidgetChartGroup(groupBy, groupItemLabelKey, itemValueKey, dataSetKeyBelongsTo)
		{
			StackIdKey = stackId,
			ChartType = WidgetChartType.Bar
		};

		/// <summary>
		/// Construct the actual widget to be sent back.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private WidgetVisualCargo ConstructAbsenceStatisticsWidget(List<IWidgetCustomOption> customOptions, List<WidgetCustomSettings> customSettings)
		{
			// Uses the same interval derivation as ListData, so the x-axis, the datasets and the
			// data items cover the same months.
			var widgetData = NrOfMonthsSettingService.GetWidgetStartEndInterval(customSettings);

			// Automatically suggest datasets (yearmonths)
			var datasets = ListWidgetDatasetsForInterval(widgetData.Start, widgetData.End, WidgetDatasetIntervalType.Month);

			var absenceStatisticsGroups = CreateWidgetChartGroups(customSettings);

			// Must match the DateTime property of the data items that ListData sorts on.
			var dateMonthKey = "DateTime";
			return new WidgetVisualCargo
			{
				Caption = Name,
				DefaultSettings = WidgetSettings.ForChart(true, 10, true),
				DisplayFormats = new List<WidgetDisplayFormat>
				{
					new WidgetDisplayFormat(dateMonthKey, WinTid.Month, WidgetDataType.DateAndTime)
				},
				Options = new WidgetChartOptions
                {
                    ChartType = WidgetChartType.Bar,
                    GroupingData = absenceStatisticsGroups,
                    XAxis = WidgetChartAxisOptions.ForDateLimits(widgetData.Start, widgetData.End),
                    YAxis = new WidgetChartAxisOptions(WinTid.PercentOfEmployees, null, null, false),
                    Datasets = datasets
                },
				CustomOptions = customOptions,
				WidgetType = WidgetType.AbsenceStatistics
			};
		}

		/// <summary>
		/// Turns the report results into one data item per department and month of the interval.
		/// Selected departments without results in a month get an item without absence,
		/// named from the department map.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private static List<DepartmentAbsenceStatisticsDataItem> CalculateDepartmentReportResultsDataIntoMonthlyAbsenceData(List<AbsenceStatisticsDepartmentResult> reportResults, List<int> selectedDepartments, Dictionary<int, DepartmentNameNrCargo> departmentMap, DateTime start, DateTime end)
		{
			// The interval is widened to whole months. Example: start 15 March and end 10 May loop
			// over March, April and May, three passes.
			var currentDate = start.FirstDayOfMonth();
			var endDate = end.LastDayOfMonth();

			var grouped = reportResults.GroupBy(x => x.DepartmentId);
			var deptMonthlyResults = new List<DepartmentAbsenceStatisticsDataItem>();
			// currentDate stays on the first of a month because AddMonths(1) from day 1 keeps day
			// 1, so the loop steps cleanly and ends after the last month.
			while (currentDate <= endDate)
			{
				var dti = new DateTimeInterval(currentDate, currentDate.LastDayOfMonth(), false);
				var departmentsAdded = new HashSet<int>();

				foreach (var deptResults in grouped)
				{
					// Only a result whose interval equals this calendar month counts, and only the
					// first such result is used for each department.
					var res = deptResults.FirstOrDefault(x => x.DataInterval.IsSame(dti));
					if (res != null)
					{
						// PercentAbsent is set only for items backed by a result. Filler items
						// keep the default value.
						var item = DepartmentAbsenceStatisticsDataItem.FromDate(currentDate);
						item.DeptId = deptResults.Key;
						item.DisplayLabel = res.DepartmentName;
						item.PercentAbsent = res.AbsencePercentage;
						deptMonthlyResults.Add(item);
						departmentsAdded.Add(deptResults.Key);
					}
				}

				// Example: selection [4, 7] with an April result only for 4 gives department 7 a
				// filler item for April, named from the map.
				var selectionWithoutData = selectedDepartments.Where(x => !departmentsAdded.Contains(x));
				foreach (var selectedDept in selectionWithoutData)
				{
					var item = DepartmentAbsenceStatisticsDataItem.FromDate(currentDate);
					item.DeptId = selectedDept;
					// The indexer throws for an id missing from departmentMap, so callers must
					// pass a selection already filtered against that map.
					item.DisplayLabel = departmentMap[selectedDept].DepartmentName;
					deptMonthlyResults.Add(item);
				}

				currentDate = currentDate.AddMonths(1);
			}

			return deptMonthlyResults;
		}

		/// <summary>
		/// Turns the report results into one data item per firm and month of the interval.
		/// Selected firms without results in a month get an item without absence,
		/// named from the firm map.
		/// </summary>
		[MethodImpl(MethodImplOptions.AggressiveInlining)]
		private static List<FirmAbsenceStatisticsDataItem> CalculateFirmReportResultsDataIntoMonthlyAbsenceData(List<AbsenceStatisticsFirmResult> reportResults, List<int> selectedFirms, Dictionary<int, FirmNameNrCargo> firmMap, DateTime start, DateTime end)
		{
			// Same month widening and stepping as the department version.
			var currentDate = start.FirstDayOfMonth();
			var endDate = end.LastDayOfMonth();

			var grouped = reportResults.GroupBy(x => x.FirmId);
			var deptMonthlyResults = new List<FirmAbsenceStatisticsDataItem>();
			while (currentDate <= endDate)
			{
				var dti = new DateTimeInterval(currentDate, currentDate.LastDayOfMonth(), false);
				var firmsAdded = new HashSet<int>();

				foreach (var firmResults in grouped)
				{
					// Matches results by exact month interval, first match per firm.
					var res = firmResults.FirstOrDefault(x => x.DataInterval.IsSame(dti));
					if (res != null)
					{
						var item = FirmAbsenceStatisticsDataItem.FromDate(currentDate);
						item.FirmId = firmResults.Key;
						item.DisplayLabel = res.FirmName;
						item.PercentAbsent = res.AbsencePercentage;
						deptMonthlyResults.Add(item);
						firmsAdded.Add(firmResults.Key);
					}
				}

				// Selected firms without a result this month get a filler item named from firmMap,
				// which must hold every selected id.
				var selectionWithoutData = selectedFirms.Where(x => !firmsAdded.Contains(x));
				foreach (var selectedDept in selectionWithoutData)
				{
					var item = FirmAbsenceStatisticsDataItem.FromDate(currentDate);
					item.FirmId = selectedDept;
					item.DisplayLabel = firmMap[selectedDept].FirmName;
					deptMonthlyResults.Add(item);
				}

				// Steps to the first of the next month until endDate is passed.
				currentDate = currentDate.AddMonths(1);
			}

			return deptMonthlyResults;
		}
	}
}
