/*
 * Builds a monthly bar-chart widget counting employees who joined, resigned, or were employed in
 * each month, from the first day of the current year to the last day of the current month.
 * GetWidget assembles the chart definition: its series groups, axes, and a filter dropdown.
 * ListData reuses or opens a transaction, loads every employee's work interval, and seeds a map
 * with one zeroed item per month. Each employee is then tested against each month according to the
 * selected filters, and the counted items are flattened into date order. Both paths take their
 * range from GetDataStart and GetDataEnd, so the axis limits and the counted months cover the same
 * span.
 */
using Calmeria.Service.Dashboard.Widgets.EmployeeHeadcount;
#pragma warning disable
using MethodBoundaryAspect.Fody.Attributes;
using Calmeria.Cargo.AuditLog;
using Calmeria.Cargo.DashboardWidgets;
using Calmeria.Cargo.Widgets.EmployeeHeadcount;
using Calmeria.DataAccess.Dashboard.Widget.EmployeeHeadcount;
using Calmeria.Resources;
using SupportLibrary.Data;
using SupportLibrary.Extensions;
using SupportLibrary.Helpers;
using SupportLibrary.Logging;
using SupportLib = SupportLibrary.SupportLib;
using System;
using System.Collections.Generic;
using System.Linq;
namespace Calmeria.Service.Dashboard.Widgets.EmployeeHeadcount
{
    [Log]
    public class EmployeeHeadcountWidgetService : WidgetServiceBase, IWidgetService
    {
        /// <summary>
        /// One data-access helper is created per service instance and is used only by ListData.
        /// </summary>
        private readonly EmployeeHeadcountSqlDb _sqlDb = new EmployeeHeadcountSqlDb();
        public readonly string Name = WinTid.EmployeeHeadcountWidget;
        public readonly string Description = WinTid.EmployeeHeadcountWidgetDescription;
        public EmployeeHeadcountWidgetService(AuditIdentity identity) : base(identity)
        {
        }
        /// <summary>
        /// Gets the first of the current month, steps forward one month, then back one day, which
        /// gives the current month's last day. On the 17th of a 30-day month, for example, the
        /// result is the 30th of that month.
        /// </summary>
        public DateTime GetDataEnd()
        {
            DateTime toReturn = TimeProvider.CurrentTime.Today();
            toReturn = new DateTime(toReturn.Year, toReturn.Month, 1);
            toReturn = toReturn.AddMonths(1);
            return toReturn.AddDays(-1);
        }
        /// <summary>
        /// In January the start and end fall in the same month, so the chart and data cover a
        /// single month.
        /// </summary>
        public DateTime GetDataStart()
        {
            DateTime toReturn = new DateTime(TimeProvider.CurrentTime.Today().Year, 1, 1);
            return toReturn;
        }
        DateTime IWidgetService.StartDate => GetDataStart();
        DateTime IWidgetService.EndDate => GetDataEnd();
        string IWidgetService.Name => Name;
        string IWidgetService.Description => Description;
        WidgetDefaultSize IWidgetService.DefaultSize => new(6, 5);
        /// <summary>
        /// The interface call ignores the widget id, the transaction and any settings override, and
        /// always builds the same chart from the current date range.
        /// </summary>
        WidgetVisualCargo IWidgetService.GetWidget(int widgetId, ITransactionHelper transaction, List<WidgetCustomSettings> settingsOverride) => GetWidget();
        List<IWidgetCustomOption> IWidgetService.ListCustomOptions(ITransactionHelper transaction) => new(); // When no CustomOptions pre-defined, return empty list
        List<IWidgetData> IWidgetService.ListData(List<WidgetCustomSettings> customSettings, ITransactionHelper transaction) => ListData(customSettings, transaction);
        public WidgetVisualCargo GetWidget() => ConstructEmployeeHeadcountWidget(GetDataStart(), GetDataEnd());
        /// <summary>
        /// Passes a null transaction, which leaves DataHelper.TransactionWrapper to decide which
        /// transaction the query runs in.
        /// </summary>
        public List<IWidgetData> ListData(List<WidgetCustomSettings> customSettings) => ListData(customSettings, null);
        internal List<IWidgetData> ListData(List<WidgetCustomSettings> customSettings, ITransactionHelper transaction)
        {
            // Data interval for widget (all)
            DateTime dataStart = GetDataStart();
            // Both bounds are read before the query runs, so the month map and the chart describe
            // the same range.
            DateTime dataEnd = GetDataEnd();

            // Define return data
            List<IWidgetData> data = null;

            // The result is assigned only inside the callback, so this method returns whatever the
            // callback stored there.
            DataHelper.TransactionWrapper(transaction, (t) =>
            {
                // Get all work interval info for each employee
                List<EmployeeWorkIntervalInfo> employeeWorkInfo = _sqlDb.ListEmployeeWorkInfo(t);
                data = ListWidgetDataFromEmployeeWorkInfo(customSettings, employeeWorkInfo, dataStart, dataEnd);
            });
            return data;
        }
        private WidgetVisualCargo ConstructEmployeeHeadcountWidget(DateTime dataStart, DateTime dataEnd)
        {
            // Get the widget dataset with all months within data range
            List<WidgetDataset> datasets = ListWidgetDatasetsForInterval(dataStart, dataEnd, WidgetDatasetIntervalType.Month);
            // This field name is the x-axis key, and the display format below marks it as a
            // date-and-time value.
            string xAxisData = "DateTime";
            // Provide the data grouping information for the same data (same item)
            List<WidgetChartGroup> chartGroups = CreateWidgetChartGroups();
            // Options for widget 
            List<IWidgetCustomOption> customOptions = CreateWidgetCustomOptions();
            // Define the widget with final details
            WidgetVisualCargo widgetCargo = new ()
            {
                Caption = Name,
                DefaultSettings = WidgetSettings.ForChart(showCaption: true, captionFontSize: 60, showLegend: true),
                DisplayFormats = new List<WidgetDisplayFormat>
                {
                    new (xAxisData, null, WidgetDataType.DateAndTime)
                },
                Options = new WidgetChartOptions()
                {
                    ChartType = WidgetChartType.Bar,
                    GroupingData = chartGroups,
                    XAxis = WidgetChartAxisOptions.ForDateLimits(dataStart, dataEnd),
                    YAxis = new WidgetChartAxisOptions(WinTid.TotalEmployees, null, null, false),
                    Datasets = datasets
                },
                CustomOptions = customOptions,
                WidgetType = WidgetType.EmployeeHeadcount
            };
            (widgetCargo.Options as WidgetChartOptions).XAxis.Stack = true;
            return widgetCargo;
        }
        /// <summary>
        /// Constructs widget metadata for chart configuration and available custom options.
        /// </summary>

        private static List<IWidgetCustomOption> CreateWidgetCustomOptions()
        {
            // These names are the properties of KeyValuePair, so the dropdown stores the enum Key
            // and shows the Value text.
            const string keyField = "Key";
            const string valueField = "Value";
            // Filter selection
            List<KeyValuePair<EmployeeHeadcountFilter, string>> availableResultTypes = new()
            {
                new KeyValuePair<EmployeeHeadcountFilter, string>(EmployeeHeadcountFilter.ShowJoined, WinTid.ShowJoinedEmployees),
                new KeyValuePair<EmployeeHeadcountFilter, string>(EmployeeHeadcountFilter.ShowResigned, WinTid.ShowResignedEmployees),
                new KeyValuePair<EmployeeHeadcountFilter, string>(EmployeeHeadcountFilter.ShowTotal, WinTid.ShowNrOfAllEmployees)
            };
            // The dropdown offers the three filter values, and ListWidgetDataFromEmployeeWorkInfo
            // later compares each chosen setting's integer against these enum values.
            WidgetDropdownOption<KeyValuePair<EmployeeHeadcountFilter, string>> testPair = new (keyField, new WidgetDropdownDisplayColumn(valueField, WinTid.Name), WinTid.Filter, WidgetDataType.String, false, true, availableResultTypes, false, "Filters");
            return new List<IWidgetCustomOption>
            {
                testPair
            };
        }
        /// <summary>
        /// Defines a list of chart group options for a widget. Each option specifies how a group is displayed
        /// and assigns a label, value key, and color for visualization purposes.
        /// <returns>
        /// A list of <see cref="WidgetChartGroup"/> objects, each representing a group configuration for the widget chart.
        /// </returns>
        /// </summary>
        private List<WidgetChartGroup> CreateWidgetChartGroups()
        {
            // The value keys match the counter properties of EmployeeHeadcountItem. Joined and
            // resigned share order 1, and the total uses order 2.
            WidgetChartGroup group1 = GetChartGroupItem("NrJoined", WinTid.JoinedEmployees, 1, WidgetColor.Green);
            WidgetChartGroup group2 = GetChartGroupItem("NrLeft", WinTid.ResignedEmployees, 1, WidgetColor.Red);
            WidgetChartGroup group3 = GetChartGroupItem("TotalEmployeeCount", WinTid.TotalEmployees, 2, WidgetColor.Blue);
            return new List<WidgetChartGroup> { group1, group2, group3 };
        }
        /// <summary>
        /// Creates a new <see cref="WidgetChartGroup"/> instance with the specified properties.
        /// </summary>
        private WidgetChartGroup GetChartGroupItem(string itemValueKey, string fixedLabel, int order, WidgetColor color)
        {
            // Every group shares the same id key and axis-value key. Only the value key, label,
            // order and color vary between groups.
            const string itemIdKey = "GroupId";
            const string itemAxisValueKey = "AxisValue";
            WidgetChartGroup widgetGroup = new (itemIdKey, null, itemValueKey, itemAxisValueKey)
            {
                FixedLabel = fixedLabel,
                Order = order,
                GroupColor = color
            };
            return widgetGroup;
        }
        #region Headcount data
        /// <summary>
        /// Keys are normalized to the first of each month. Because the loop compares against
        /// dataEnd, the month containing dataEnd is included. With dataEnd in the third month, the
        /// keys run through months one, two and three, then the fourth month's first day exceeds
        /// dataEnd and the loop stops. Each value is a one-item list holding zeroed counters.
        /// </summary>
        private Dictionary<DateTime, List<EmployeeHeadcountItem>> CreateMapOfHeadcountInfo(DateTime dataStart, DateTime dataEnd)
        {
            // Create the map for listing all months with default values one by one
            DateTime processedDate = dataStart;

            Dictionary<DateTime, List<EmployeeHeadcountItem>> mapOfMonths = new();
            while (processedDate <= dataEnd)
            {
                // Dictionary.Add throws on a repeated key. Stepping one month per pass keeps the
                // keys distinct.
                mapOfMonths.Add(new DateTime(processedDate.Year, processedDate.Month, 1), new List<EmployeeHeadcountItem> { GetNewHeadcountItemForMonth(processedDate) });
                processedDate = processedDate.AddMonths(1);
            }
            return mapOfMonths;
        }
        /// <summary>
        /// Creates <see cref="IWidgetData"/> objects based on configured custom options and employee work info for a date range.
        /// </summary>
        private List<IWidgetData> ListWidgetDataFromEmployeeWorkInfo(List<WidgetCustomSettings> customSettings, List<EmployeeWorkIntervalInfo> employeeWorkInfo, DateTime dataStart, DateTime dataEnd)
        {
            // Null or empty settings turn on all three series. Otherwise a series is on only when
            // some setting's integer value equals its filter.
            bool isCustomOptionsEmpty = customSettings.IsNullOrEmpty();
            bool showAllJoinedEmployees = isCustomOptionsEmpty || customSettings.Any(x => x.GetValueInt() == (int)EmployeeHeadcountFilter.ShowJoined);
            bool showAllLeftEmployees = isCustomOptionsEmpty || customSettings.Any(x => x.GetValueInt() == (int)EmployeeHeadcountFilter.ShowResigned);
            bool showNrOfEmployees = isCustomOptionsEmpty || customSettings.Any(x => x.GetValueInt() == (int)EmployeeHeadcountFilter.ShowTotal);

            // Each month's single item is flattened out, ordered by its DateTime, and returned as
            // IWidgetData.
            return GetMapOfMonthsWithNrOfEmployees(CreateMapOfHeadcountInfo(dataStart, dataEnd), employeeWorkInfo, showAllJoinedEmployees, showAllLeftEmployees, showNrOfEmployees)
                .Values
                .SelectMany(x => x)
                .OrderBy(x => x.DateTime)
                .Select(x => (IWidgetData)x)
                .ToList();
        }
        /// <summary>
        /// Aggregates employee headcount counts and status based on work interval info for a set of months.
        /// </summary>
        private static Dictionary<DateTime, List<EmployeeHeadcountItem>> GetMapOfMonthsWithNrOfEmployees(Dictionary<DateTime, List<EmployeeHeadcountItem>> mapOfMonths, List<EmployeeWorkIntervalInfo> employeeWorkInfo, bool showJoined, bool showResigned, bool showTotal)
        {
            // The counters below are incremented on this copy, and the copy is what gets returned.
            Dictionary<DateTime, List<EmployeeHeadcountItem>> nrOfEmployeesPerMonth = mapOfMonths.DeepCopy();

            // The work is every employee times every month in the map.
            foreach (EmployeeWorkIntervalInfo info in employeeWorkInfo)
            {
                foreach (KeyValuePair<DateTime, List<EmployeeHeadcountItem>> item in nrOfEmployeesPerMonth)
                {
                    DateTime start = item.Key;
                    // The month ends one second before the next month's first day, so an end date
                    // on the last day still falls in this month.
                    DateTime end = item.Key.AddMonths(1).AddSeconds(-1);
                    // CreateMapOfHeadcountInfo puts exactly one item in each list, so every count
                    // for the month accumulates at index 0.
                    EmployeeHeadcountItem monthEmployeeCount = item.Value[0];
                    (bool isJoined, bool isResigned, bool isTotalInMonth) = GetEmployeeMonthWorkData(showJoined, showResigned, showTotal, start, end, info);
                    if (isJoined)
                    {
                        monthEmployeeCount.NrJoined++;
                    }

                    if (isResigned)
                    {
                        monthEmployeeCount.NrLeft++;
                    }

                    if (isTotalInMonth)
                    {
                        monthEmployeeCount.TotalEmployeeCount++;
                    }
                }
            }
            return nrOfEmployeesPerMonth;
        }
        /// <summary>
        /// Determines if an employee was joined, resigned or employed during a month.
        /// </summary>
        private static (bool isJoined, bool isResigned, bool isTotalInMonth) GetEmployeeMonthWorkData(bool showJoined, bool showResigned, bool showTotal, DateTime start, DateTime end, EmployeeWorkIntervalInfo employeeInfo)
        {
            bool isJoined = false;
            bool isResigned = false;
            bool isTotalInMonth = false;

            // An employee counts as joined in the month whose interval overlaps the whole day of
            // their start date.
            if (showJoined && DateTimeHelper.DateIntervalsHaveOverlapExclusive(start, end, employeeInfo.StartDate, employeeInfo.StartDate.EndOfDay()))
            {
                isJoined = true;
            }

            // This is computed even when resignations are hidden, because the total check also
            // uses it. A person who leaves during a month is left out of that month's total
            // whether or not resignations are shown. A missing end date is treated as
            // DateTime.MaxValue in the total check, so that person is still counted in every later
            // month.
            bool resignedInMonth = employeeInfo.EndDate != null && DateTimeHelper.DateIntervalsHaveOverlapExclusive(start, end, employeeInfo.EndDate.Value, employeeInfo.EndDate.Value.EndOfDay());
            if (showResigned && resignedInMonth)
            {
                isResigned = true;
            }
            // Employee has no end date or has one that crosses the monthly interval
            if (showTotal && !resignedInMonth && DateTimeHelper.DateIntervalsHaveOverlapInclusive(new SupportLib.DateTimeInterval(employeeInfo.StartDate, employeeInfo.EndDate ?? DateTime.MaxValue, false), new SupportLib.DateTimeInterval(start, end, false)))
            {
                isTotalInMonth = true;
            }
            return (isJoined, isResigned, isTotalInMonth);
        }
        /// <summary>
        /// Takes the month and year from the given date, with all three counters starting at zero.
        /// </summary>
        private EmployeeHeadcountItem GetNewHeadcountItemForMonth(DateTime month)
        {
            return new EmployeeHeadcountItem
            {
                MonthNr = month.Month,
                YearNr = month.Year,
                NrJoined = 0,
                NrLeft = 0,
                TotalEmployeeCount = 0
            };
        }
        #endregion Headcount data
    }
}
