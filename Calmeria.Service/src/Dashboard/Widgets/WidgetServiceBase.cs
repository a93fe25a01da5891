using System;
using System.Collections.Generic;
using System.Linq;
using Calmeria.Cargo.AuditLog;
using SupportLibrary.Logging;
using SupportLibrary.Data;
using System.Collections.Concurrent;
using System.Runtime.Caching;
using Calmeria.Service.Assignments;
using Calmeria.Cargo.DashboardWidgets;
using Calmeria.Service.Grunndata;
using Calmeria.Cargo.Enhet;
using Calmeria.Resources;
using Calculator;

namespace Calmeria.Service.Dashboard.Widgets
{
    [Log]
    public class WidgetServiceBase : AbstractService
    {
        protected readonly AuditIdentity _identity;
        protected readonly WidgetManager _widgetManager = new WidgetManager(null, null);

        private readonly AssignmentsService _assignmentsService = new AssignmentsService();
        private readonly GrunndataService _baseDataService = new GrunndataService();

        public WidgetServiceBase(AuditIdentity identity)
        {
            // A null identity falls back to the identity from the audit log service, so _identity
            // is never assigned null here.
            _identity = identity ?? AuditLogService.GetIdentity();

        }

        /// <summary>
        /// Gets a map of all the departments that are assigned to the current user.
        /// </summary>
        /// <param name="t">The transaction helper to use</param>
        protected Dictionary<int, DepartmentNameNrCargo> ListUsersDepartmentMap(ITransactionHelper t)
        {
            var isAlphaDepartment = this._baseDataService.IsDepartmentIdAlphaNumeric(t);

            var departments = this._assignmentsService.ListAssignedDepartmentsForUser(this._identity.BrukerId, t);
            // The alpha flag must be set on each department before the map is built, because
            // GetWidgetDropdownDepartmentOptions reads ShowingAlphanumericId from these entries.
            departments.ForEach(x => x.UpdateAlphaState(isAlphaDepartment));

            // ToDictionary throws on a duplicate DepartmentId, so the assigned list must hold each
            // department once.
            return departments.ToDictionary(x => x.DepartmentId, x => x);
        }

        /// <summary>
        /// Gets a map of all the firms that are assigned to the current user.
        /// </summary>
        /// <param name="t">The transaction helper to use</param>
        protected Dictionary<int, FirmNameNrCargo> ListUsersFirmMap(ITransactionHelper t)
        {
            // ToDictionary throws on a duplicate FirmId.
            return this._assignmentsService.ListAssignedFirmsForUser(this._identity.BrukerId, t).ToDictionary(x => x.FirmId, x => x);
        }

        /// <summary>
        /// Gets a widget dropdown option for the given department map.
        /// </summary>
        /// <param name="departmentMap">The department map</param>
        /// <param name="useDataList">Whether or not datalist should be used</param>
        protected static WidgetDropdownOption<DepartmentNameNrCargo> GetWidgetDropdownDepartmentOptions(Dictionary<int, DepartmentNameNrCargo> departmentMap, bool useDataList)
        {
            // A single department showing an alphanumeric id switches the whole id column to
            // IdToDisplay. An empty map keeps the plain DepartmentId column.
            bool isAlphaDepartment = departmentMap.Any(x => x.Value.ShowingAlphanumericId);

            string depIdKey = "DepartmentId";
            var idColumn = new WidgetDropdownDisplayColumn(isAlphaDepartment ? "IdToDisplay" : "DepartmentId", WinTid.NumberShort);
            var nameColumn = new WidgetDropdownDisplayColumn("DepartmentName", WinTid.Name);

            return new WidgetDropdownOption<DepartmentNameNrCargo>(depIdKey, new List<WidgetDropdownDisplayColumn> { idColumn, nameColumn }, WinTid.SelectDepartments, WidgetDataType.Number, !useDataList, true, departmentMap.Values.ToList(), true, "DepartmentId");
        }

        /// <summary>
        /// Gets a widget dropdown option for the given firm map.
        /// </summary>
        /// <param name="firmMap">The firm map</param>
        /// <param name="useDataList">Whether or not datalist should be used</param>
        protected static WidgetDropdownOption<FirmNameNrCargo> GetWidgetDropdownFirmOption(Dictionary<int, FirmNameNrCargo> firmMap, bool useDataList)
        {
            string firmIdKey = "FirmId";

            var idColumn = new WidgetDropdownDisplayColumn(firmIdKey, WinTid.NumberShort);
            var nameColumn = new WidgetDropdownDisplayColumn("FirmName", WinTid.Name);

            return new WidgetDropdownOption<FirmNameNrCargo>(firmIdKey, new List<WidgetDropdownDisplayColumn> { idColumn, nameColumn }, WinTid.SelectFirms, WidgetDataType.Number, !useDataList, true, firmMap.Values.ToList(), true, "FirmId");
        }

        /// <summary>
        /// Gets a widget dropdown option for milestones.
        /// </summary>
        protected static WidgetDropdownOption<MilestoneNameNrCargo> GetMilestoneWidgetDropdownOption()
        {
            var nameColumn = new WidgetDropdownDisplayColumn("Name", WinTid.Name);
            // Every MilestoneWidgetType value becomes an option. A new enum member needs a case in
            // GetMilestoneWidgetDropdownLabel, or building this option throws.
            var values = Enum.GetValues(typeof(MilestoneWidgetType)).Cast<MilestoneWidgetType>().ToList();

            return new WidgetDropdownOption<MilestoneNameNrCargo>(
                "MilestoneWidgetType",
                nameColumn, WinTid.SelectMilestoneType,
                WidgetDataType.Number,
                true,
                true,
                values.Select((t, i) => new MilestoneNameNrCargo(t, GetMilestoneWidgetDropdownLabel(values[i]))).ToList(),
                true,
                "MilestoneType"
            );
        }

        /// <summary>
        /// Gets a widget radio button option for the given options.
        /// </summary>
        /// <param name="options">The options for the button</param>
        /// <param name="label">The label to use</param>
        protected static WidgetRadioButtonOption<RadioButtonCargo> GetWidgetRadioButtonOption(Dictionary<string, string> options, string label)
        {
            // The first entry's value is the default, so the order in which options were added
            // matters. First throws on an empty dictionary, so at least one option is required.
            var defaultValue = options.First().Value;
            var cargo = new RadioButtonCargo(defaultValue, label, options);

            return new WidgetRadioButtonOption<RadioButtonCargo>(cargo.Value, cargo.Label, cargo.Options, WidgetCustomOptionType.RadioButton, WidgetDataType.String, "RadioButton", true, label, false);
        }

        /// <summary>
        /// Gets datasets for the given interval type.
        /// </summary>
        /// <param name="dataStart">The start of the datasets.</param>
        /// <param name="dataEnd">The end of the datasets.</param>
        /// <param name="intervalType">The interval type.</param>
        public static List<WidgetDataset> ListWidgetDatasetsForInterval(DateTime dataStart, DateTime dataEnd, WidgetDatasetIntervalType intervalType)
        {
            var customDatasets = new List<WidgetDataset>();
            var start = dataStart;
            var end = dataEnd;
            var periodService = new PeriodService();
            var indexCounter = 0;

            // Both bounds are inclusive, so a start equal to the end gives one dataset and a start
            // after the end gives an empty list. Only the start's own time of day is kept, so a
            // start later in the day than the end leaves the last day out.
            while (start <= end)
            {
                // The label is built before the switch below, so an unsupported interval type
                // throws from GetDatasetLabel before any dataset is added. An empty range returns
                // an empty list without checking the type.
                var label = GetDatasetLabel(intervalType, start, periodService);

                customDatasets.Add(new WidgetDataset
                {
                    Label = label,
                    Index = indexCounter,
                    Value = $"{start.Year}-{start.Month}-{start.Day}"
                });

                switch (intervalType)
                {
                    case WidgetDatasetIntervalType.Month:
                        // AddMonths clamps to the last day of the target month, and the clamped
                        // day carries on. For example 31 Jan gives 28 or 29 Feb, then 28 or 29
                        // Mar, so later values drift off the 31st.
                        start = start.AddMonths(1);
                        break;
                    case WidgetDatasetIntervalType.Day:
                        start = start.AddDays(1);
                        break;
                    default:
                        throw new NotImplementedException();
                }

                indexCounter++;
            }

            return customDatasets;
        }

        /// <summary>
        /// Gets custom settings for widgets matching the given widget id.
        /// </summary>
        /// <param name="widgetId">The widget id to match</param>
        /// <param name="settingsOverride">Whether or not to override custom settings</param>
        /// <param name="t">Transaction helper to use</param>
        protected List<WidgetCustomSettings> GetCustomSettingsForWidget(int widgetId, List<WidgetCustomSettings> settingsOverride, ITransactionHelper t)
        {
            // A non-empty override always wins, even when widgetId is -1. An empty override counts
            // as absent and falls through to the checks below.
            if (settingsOverride != null && settingsOverride.Any())
            {
                return settingsOverride;
            }

            // Given -1, no settings lookup is made and an empty list is returned.
            if (widgetId == -1)
            {
                return new List<WidgetCustomSettings>();
            }

            return this._widgetManager.ListWidgetCustomSettings(widgetId, t);
        }

        private static string GetDatasetLabel(WidgetDatasetIntervalType intervalType, DateTime date, PeriodService periodService)
        {
            switch (intervalType)
            {
                case WidgetDatasetIntervalType.Month:
                    // The label takes the month name and the year, for example "<month name>
                    // 2024". The day is dropped.
                    var monthName = periodService.GetMonthName(date.Month);
                    return $"{monthName} {date.Year}";
                case WidgetDatasetIntervalType.Day:
                    // ToShortDateString formats with the current thread culture, so day labels
                    // differ by culture.
                    return date.ToShortDateString();
                default:
                    throw new NotImplementedException();
            }
        }

        private static string GetMilestoneWidgetDropdownLabel(MilestoneWidgetType type)
        {
            switch (type)
            {
                case MilestoneWidgetType.Birthday:
                    return WinTid.Birthdays;
                case MilestoneWidgetType.WorkAnniversary:
                    return WinTid.SeniorityDates;
                case MilestoneWidgetType.NewHires:
                    return WinTid.NewHires;
                case MilestoneWidgetType.Resignations:
                    return WinTid.Resignations;
                default:
                    throw new NotImplementedException();
            }
        }
    }
}
