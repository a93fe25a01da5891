/*
 * Serves a dashboard widget that charts monthly overtime hours as bars, grouped either by
 * department or by firm. The explicit IWidgetService members forward to the internal overloads,
 * which take a transaction, while the public overloads pass a null transaction; each then runs its
 * work through DataHelper.TransactionWrapper. ListCustomOptions builds the settings a user can
 * pick. GetWidget turns stored or overriding settings into a chart description whose grouping
 * domains name data item properties. ListData reads overtime rows from OvertimeStatisticsSqlDb and
 * converts them into month-stamped items, padding months that have no rows.
 */
using Calmeria.Cargo;
using Calmeria.Cargo.AuditLog;
using Calmeria.Cargo.DashboardWidgets;
using Calmeria.Cargo.Enhet;
using Calmeria.Cargo.Widgets.DepartmentOvertime;
using Calmeria.Cargo.Widgets.FirmOvertime;
using Calmeria.DataAccess.Dashboard.Widget.DepartmentOvertime;
using Calmeria.Resources;
using SupportLibrary.Data;
using SupportLibrary.Extensions;
using SupportLibrary.Logging;
using SupportLibrary.SupportLib;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Calmeria.Service.Dashboard.Widgets.DepartmentOvertime
{
    [Log]
    public class OvertimeStatisticsWidgetService : WidgetServiceBase, IWidgetService
    {
        /// <summary>
        /// Query object owned by this instance; both data paths call it with the identity's
        /// BrukerId, the chosen interval and the selected ids.
        /// </summary>
        private readonly OvertimeStatisticsSqlDb _sqlDb = new OvertimeStatisticsSqlDb();

        public readonly string Name = WinTid.OvertimeStatistics;
        public readonly string Description = WinTid.ShowsOvertimeInHours;

        public OvertimeStatisticsWidgetService(AuditIdentity identity) : base(identity)
        {
        }
        /// <summary>
        /// The start and end of the data range come from NrOfMonthsSettingService; the interface's
        /// StartDate uses its default number of months.
        /// </summary>
        public DateTime GetDataStart(int nrOfMonthsToShow) => NrOfMonthsSettingService.GetDataStart(nrOfMonthsToShow);
        public DateTime GetDataEnd() => NrOfMonthsSettingService.GetDataEnd();

        DateTime IWidgetService.StartDate => GetDataStart(NrOfMonthsSettingService.DefaultNrOfMonthsToShow);
        DateTime IWidgetService.EndDate => GetDataEnd();
        string IWidgetService.Name => Name;
        string IWidgetService.Description => Description;
        WidgetDefaultSize IWidgetService.DefaultSize => new WidgetDefaultSize(3, 5);

        /// <summary>
        /// These members route to the internal overloads so IWidgetService callers can supply a
        /// transaction; the interface's ListCustomOptions always asks for filled dropdown lists.
        /// </summary>
        WidgetVisualCargo IWidgetService.GetWidget(int widgetId, ITransactionHelper transaction, List<WidgetCustomSettings> settingsOverride) => GetWidget(widgetId, transaction, settingsOverride);
        List<IWidgetCustomOption> IWidgetService.ListCustomOptions(ITransactionHelper transaction) => ListCustomOptions(true, transaction);
        List<IWidgetData> IWidgetService.ListData(List<WidgetCustomSettings> customSettings, ITransactionHelper transaction) => ListData(customSettings, transaction);

        /// <summary>
        /// Public entry without a transaction, so DataHelper.TransactionWrapper receives null here.
        /// </summary>
        public List<IWidgetCustomOption> ListCustomOptions(bool useDataList) => ListCustomOptions(useDataList, transaction: null);

        /// <summary>
        /// Returns four options in this order: the department dropdown, the months-back setting,
        /// the firm dropdown, and a radio choice between the two dropdowns.
        /// </summary>
        internal List<IWidgetCustomOption> ListCustomOptions(bool useDataList, ITransactionHelper transaction)
        {
            // With useDataList false, the user-to-department and user-to-firm maps are not queried
            // and the dropdowns are built from empty dictionaries; GetWidget relies on this to
            // skip the lookups.
            var usersDepartmentMap = useDataList ? DataHelper.TransactionWrapper(transaction, t => ListUsersDepartmentMap(t)) : new Dictionary<int, DepartmentNameNrCargo>();
            var usersFirmMap = useDataList ? DataHelper.TransactionWrapper(transaction, t => ListUsersFirmMap(t)) : new Dictionary<int, FirmNameNrCargo>();
            var deptDropdownOption = GetWidgetDropdownDepartmentOptions(usersDepartmentMap, useDataList);
            var firmDropdownOption = GetWidgetDropdownFirmOption(usersFirmMap, useDataList);
            // The radio values are keyed by the dropdowns' DataId values, so the two must differ:
            // the collection initializer calls Add, which throws ArgumentException on a duplicate
            // key.
            var dataSelectionOptions = new Dictionary<string, string>
            {
                { deptDropdownOption.DataId, WinTid.ByDepartments },
                { firmDropdownOption.DataId, WinTid.ByFirms }
            };
            var radioDataSelection = GetWidgetRadioButtonOption(dataSelectionOptions, WinTid.DataSelection);
            return new List<IWidgetCustomOption> {
                deptDropdownOption,
                NrOfMonthsSettingService.GetNrOfMonthsBackSetting(),
                firmDropdownOption,
                radioDataSelection
            };
        }

        public WidgetVisualCargo GetWidget(int widgetId, List<WidgetCustomSettings> settingsOverride = null) => GetWidget(widgetId, transaction: null, settingsOverride);

        /// <summary>
        /// The widget and options are assigned inside the lambda and read after the wrapper
        /// returns; the options are built with useDataList false, so no user maps are read for the
        /// widget description.
        /// </summary>
        internal WidgetVisualCargo GetWidget(int widgetId, ITransactionHelper transaction, List<WidgetCustomSettings> settingsOverride = null)
        {
            WidgetVisualCargo widget = null;
            List<IWidgetCustomOption> customOptions = null;
            DataHelper.TransactionWrapper(transaction, t =>
            {
                customOptions = ListCustomOptions(useDataList: false, t);
                var customSettings = GetCustomSettingsForWidget(widgetId, settingsOverride, t);
                widget = ConstructDepartmentOvertimeWidget(customOptions, customSettings);
            });
            return widget;
        }

        public List<IWidgetData> ListData(List<WidgetCustomSettings> customSettings) => ListData(customSettings, transaction: null);

        internal List<IWidgetData> ListData(List<WidgetCustomSettings> customSettings, ITransactionHelper transaction)
        {
            var dateInterval = NrOfMonthsSettingService.GetWidgetStartEndInterval(customSettings);
            // Only settings whose DataId is "DepartmentId" or "FirmId" and whose Value is non-null
            // count, each parsed with GetValueInt; several settings of one kind give several ids.
            var selectedDepartments = customSettings.IsNullOrEmpty() ? new List<int>() : customSettings.Where(x => x.DataId == "DepartmentId" && x.Value != null).Select(x => x.GetValueInt()).ToList();
            var selectedFirms = customSettings.IsNullOrEmpty() ? new List<int>() : customSettings.Where(x => x.DataId == "FirmId" && x.Value != null).Select(x => x.GetValueInt()).ToList();
            // With no ids of either kind nothing is queried and an empty list is returned.
            if (selectedDepartments.Count == 0 && selectedFirms.Count == 0)
                return new List<IWidgetData>();
            // Firm ids take precedence over department ids: settings holding DepartmentId 3 and
            // FirmId 7 query firms with [7] and ignore department 3, matching the isFirmData test
            // in ConstructDepartmentOvertimeWidget.
            if (selectedFirms.Count > 0)
                return GetFirmOvertimeData(dateInterval, selectedFirms, transaction);
            return GetDepartmentOvertimeData(dateInterval, selectedDepartments, transaction);
        }

        /// <summary>
        /// Both data helpers share one shape: query the rows for the interval inside the wrapper,
        /// then turn them into widget items for the same start and end.
        /// </summary>
        private List<IWidgetData> GetDepartmentOvertimeData(DateTimeInterval dateInterval, List<int> selectedDepartments, ITransactionHelper transaction)
        {
            List<IWidgetData> data = null;
            DataHelper.TransactionWrapper(transaction, t =>
            {
                var overtimeInfo = _sqlDb.ListDepartmentOvertimeInfo(_identity.BrukerId, dateInterval.Start, dateInterval.End, selectedDepartments, t);
                data = ListWidgetDataFromDepartmentOvertimeInfo(overtimeInfo, dateInterval.Start, dateInterval.End);
            });
            return data;
        }
        /// <summary>
        /// Receives the firm ids from ListData despite the parameter name and passes them to
        /// ListFirmOvertimeInfo.
        /// </summary>
        private List<IWidgetData> GetFirmOvertimeData(DateTimeInterval dateInterval, List<int> selectedDepartments, ITransactionHelper transaction)
        {
            List<IWidgetData> data = null;
            DataHelper.TransactionWrapper(transaction, t =>
            {
                var overtimeInfo = _sqlDb.ListFirmOvertimeInfo(_identity.BrukerId, dateInterval.Start, dateInterval.End, selectedDepartments, t);
                data = ListWidgetDataFromFirmOvertimeInfo(overtimeInfo, dateInterval.Start, dateInterval.End);
            });
            return data;
        }

        private WidgetVisualCargo ConstructDepartmentOvertimeWidget(List<IWidgetCustomOption> customOptions, List<WidgetCustomSettings> customSettings)
        {
            // The interval comes from the same settings as in ListData, so the x-axis limits and
            // the monthly datasets cover the same range as the data.
            var dateInterval = NrOfMonthsSettingService.GetWidgetStartEndInterval(customSettings);

            var datasets = ListWidgetDatasetsForInterval(dateInterval.Start, dateInterval.End, WidgetDatasetIntervalType.Month);

            string dateDomain = "DateTime";

            // These domain strings name properties of the item types ListData returns: DeptId and
            // DeptName on DepartmentDataItem, FirmId and FirmName on FirmDataItem, plus
            // OvertimeHours on both. Renaming a property without updating these strings breaks the
            // grouping.
            string idDomain = "DeptId";
            string labelDomain = "DeptName";
            string valueDomain = "OvertimeHours";
            string axisDomain = "AxisValue";

            // This uses the same "FirmId" DataId test as ListData, so the grouping domains agree
            // with the item type ListData returns. A "FirmId" setting counts here only when its
            // Value is non-null.
            var isFirmData = customSettings.Any(x => x.DataId == "FirmId" && x.Value != null);
            if (isFirmData)
            {
                idDomain = "FirmId";
                labelDomain = "FirmName";
                valueDomain = "OvertimeHours";
                axisDomain = "AxisValue";
            }

            var chartGroup = new WidgetChartGroup(idDomain, labelDomain, valueDomain, axisDomain)
            {
                ChartType = WidgetChartType.Bar
            };

            // Caption reuses the Name field, and the display format attaches the month label to
            // the values in the dateDomain column.
            var widget = new WidgetVisualCargo
            {
                Caption = Name,
                DefaultSettings = WidgetSettings.ForChart(showLegend: true, maxDisplayCount: 10, showChartDataLabels: true),
                DisplayFormats = new List<WidgetDisplayFormat>
                {
                    new WidgetDisplayFormat(dateDomain, WinTid.Month, WidgetDataType.DateAndTime)
                },
                Options = new WidgetChartOptions
                {
                    ChartType = WidgetChartType.Bar,
                    GroupingData = new List<WidgetChartGroup>
                    {
                        chartGroup
                    },
                    XAxis = WidgetChartAxisOptions.ForDateLimits(dateInterval.Start, dateInterval.End),
                    YAxis = new WidgetChartAxisOptions(WinTid.OvertimeInHours, min: null, max: null, logarithmic: false),
                    Datasets = datasets
                },
                CustomOptions = customOptions,
                WidgetType = WidgetType.OvertimeStatistics
            };

            return widget;
        }

        /// <summary>
        /// Flattens the per-month dictionary into one item per department and month, with hours
        /// rounded to two decimals; Math.Round uses banker's rounding by default, so a midpoint
        /// such as 7.125 becomes 7.12.
        /// </summary>
        private List<IWidgetData> ListWidgetDataFromDepartmentOvertimeInfo(Dictionary<DateTime, List<DepartmentOvertimeInfo>> overtimeInfo, DateTime dataStart, DateTime dataEnd)
        {
            var result = new List<DepartmentDataItem>();

            foreach (var kvp in overtimeInfo)
            {
                var dt = kvp.Key;

                foreach (var part in kvp.Value)
                {
                    var data = new DepartmentDataItem
                    {
                        DeptId = part.DepartmentId,
                        DeptName = part.DepartmentName,
                        OvertimeHours = Math.Round(part.Hours, 2),
                        MonthNr = dt.Month,
                        YearNr = dt.Year
                    };

                    result.Add(data);
                }
            }

            // Walks the interval one calendar month at a time, from dataStart up to and including
            // dataEnd. For each month that no item matches, it adds a placeholder with id -1, no
            // name and zero hours, so months without rows still appear in the chart. With a
            // three-month range and rows only for the middle month, two placeholders are added.
            DateTime currDate = dataStart;
            while (currDate <= dataEnd)
            {
                // The match compares each item's DateTime with currDate exactly, so a month counts
                // as filled only when that value equals the stepped date.
                var foundValue = result.Any(x => x.DateTime == currDate);

                if (!foundValue)
                    result.Add(new DepartmentDataItem
                    {
                        DeptId = -1,
                        DeptName = null,
                        MonthNr = currDate.Month,
                        OvertimeHours = 0,
                        YearNr = currDate.Year
                    });

                currDate = currDate.AddMonths(1);
            }

            // Sorting by DateTime places the placeholders among the real rows; OrderBy is stable,
            // so items of the same month keep the dictionary's enumeration order.
            return result.OrderBy(x => x.DateTime).Select(x => (IWidgetData)x).ToList();
        }
        /// <summary>
        /// Same flattening, rounding and month padding as the department version, producing
        /// FirmDataItem values with FirmId -1 for padded months.
        /// </summary>
        private List<IWidgetData> ListWidgetDataFromFirmOvertimeInfo(Dictionary<DateTime, List<FirmOvertimeInfo>> overtimeInfo, DateTime dataStart, DateTime dataEnd)
        {
            var result = new List<FirmDataItem>();

            foreach (var kvp in overtimeInfo)
            {
                var dt = kvp.Key;

                foreach (var part in kvp.Value)
                {
                    var data = new FirmDataItem
                    {
                        FirmId = part.FirmId,
                        FirmName = part.FirmName,
                        OvertimeHours = Math.Round(part.Hours, 2),
                        MonthNr = dt.Month,
                        YearNr = dt.Year
                    };

                    result.Add(data);
                }
            }

            // As in the department version, months from dataStart through dataEnd with no matching
            // item get one zero-hour placeholder each, so gaps still show as months on the axis.
            DateTime currDate = dataStart;
            while (currDate <= dataEnd)
            {
                var foundValue = result.Any(x => x.DateTime == currDate);

                if (!foundValue)
                    result.Add(new FirmDataItem
                    {
                        FirmId = -1,
                        FirmName = null,
                        MonthNr = currDate.Month,
                        OvertimeHours = 0,
                        YearNr = currDate.Year
                    });

                currDate = currDate.AddMonths(1);
            }

            return result.OrderBy(x => x.DateTime).Select(x => (IWidgetData)x).ToList();
        }
    }
}
