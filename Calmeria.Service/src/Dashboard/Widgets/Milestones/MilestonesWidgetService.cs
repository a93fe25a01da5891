/*
 * Builds a dashboard table widget that lists milestones (birthdays, work anniversaries, new hires
 * and resignations) for the employees assigned to the current user. The widget's layout and its
 * rows come from separate calls. GetWidget builds the columns, the table settings and two custom
 * options: a milestone-type dropdown and a "WithinDays" number input. ListData reads the user's
 * saved settings and resolves the assigned employee ids once. It then asks
 * EmployeeMilestonesService for rows of each selected type and concatenates them. The setting key
 * "WithinDays" read in ListData is the same key given to the number input in ListCustomOptions, so
 * the two must stay in sync.
 */
using Calmeria.Cargo.AuditLog;
using Calmeria.Cargo.DashboardWidgets;
using Calmeria.Cargo.Enhet;
using Calmeria.Cargo.Felles;
using Calmeria.Resources;
using Calmeria.Service.Ansatt;
using Calmeria.Service.Assignments;
using SupportLibrary.Data;
using SupportLibrary.Helpers;
using SupportLibrary.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace Calmeria.Service.Dashboard.Widgets.Milestones
{
    /// <summary>
    /// Widget service exposed through IWidgetService; most members are thin wrappers that forward
    /// to the internal overloads taking an optional transaction.
    /// </summary>
    [Log]
    public class MilestonesWidgetService : WidgetServiceBase, IWidgetService
    {
        public string Name => WinTid.MilestonesWidget;
        public string Description => WinTid.MilestonesWidgetDescription;
        /// <summary>
        /// Recomputed on every access: 1 January of the current year, taken from TimeProvider
        /// rather than the system clock.
        /// </summary>
        public DateTime StartDate => GetDataStart();
        /// <summary>
        /// Recomputed on every access as today's date, so StartDate to EndDate covers the year to
        /// date.
        /// </summary>
        public DateTime EndDate => GetDataEnd();
        public WidgetDefaultSize DefaultSize => new WidgetDefaultSize(6, 5);

        /// <summary>
        /// Each widget service instance creates its own milestone and assignment services, and all
        /// four data helpers share them.
        /// </summary>
        private readonly EmployeeMilestonesService _employeeMilestonesService = new();
        private readonly AssignmentsService _assignmentsService = new();

        /// <summary>
        /// The identity stored by the base class is later read as _identity.BrukerId to find the
        /// employees assigned to this user.
        /// </summary>
        public MilestonesWidgetService(AuditIdentity identity) : base(identity)
        {
        }

        /// <summary>
        /// Get the start date for data displayed by milestones widget
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        static DateTime GetDataStart() => new(TimeProvider.CurrentTime.Today().Year, 1, 1);

        /// <summary>
        /// Get the end date for data displayed by milestones widget
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        static DateTime GetDataEnd() => TimeProvider.CurrentTime.Today();

        /// <summary>
        /// <inheritdoc cref="WidgetServiceBase.GetWidget(int, ITransactionHelper, List{WidgetCustomSettings})"/>
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        WidgetVisualCargo IWidgetService.GetWidget(
            int widgetId,
            ITransactionHelper transaction,
            List<WidgetCustomSettings> settingsOverride = null) => GetWidget(widgetId, transaction, settingsOverride);

        /// <summary>
        /// <inheritdoc cref="WidgetServiceBase.ListCustomOptions(ITransactionHelper)"/>
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        List<IWidgetCustomOption> IWidgetService.ListCustomOptions(ITransactionHelper transaction) =>
            ListCustomOptions(useDataList: true, transaction: transaction);

        /// <summary>
        /// <inheritdoc cref="WidgetServiceBase.ListData(List{WidgetCustomSettings}, ITransactionHelper)"/>
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        List<IWidgetData> IWidgetService.ListData(
            List<WidgetCustomSettings> customSettings,
            ITransactionHelper transaction)
        {
            //Get types from custom settings
            var types = customSettings
                ?.Where(x => x.DataId == "MilestoneType")
                .Select(x => x.Value)
                .ToList();

            // Rows from every selected milestone type are appended to this single list.
            var data = new List<IWidgetData>();
            // A null settings list leaves types null, so this early return also keeps the later
            // customSettings.Find from running on null. No type selected means no assignment
            // lookup and an empty result.
            if (types == null || types.Count == 0)
                return data;

            //Get users assigned to user
            var users = DataHelper.TransactionWrapper(
                transaction,
                t => _assignmentsService.ListUserAssignedEmployees(_identity.BrukerId, null, t))
                .Values.Select(x => x.EmployeeId).ToList();
            
            //Get within days amount
            var inDays = customSettings
                .Find(x => x.DataId == "WithinDays")?.GetValueInt() ?? 30;

            //Fetch data
            foreach (var _type in types)
            {
                // Values that do not parse to a MilestoneWidgetType are skipped silently.
                // Enum.TryParse also accepts numeric strings, and a number with no matching member
                // reaches the switch and matches no case.
                if (!Enum.TryParse(_type, out MilestoneWidgetType type))
                    continue;

                // There is no deduplication: if a type appears twice in the settings, its rows are
                // fetched and added twice.
                switch (type)
                {
                    case MilestoneWidgetType.Birthday:
                        // Each fetch receives the same employee id list and day window. inDays
                        // falls back to 30 when "WithinDays" is absent or yields no integer.
                        data.AddRange(ListUserBirthdayData(users, inDays, transaction));
                        break;
                    case MilestoneWidgetType.WorkAnniversary:
                        // Work anniversaries use the same window semantics as birthdays, defined
                        // inside EmployeeMilestonesService.
                        data.AddRange(ListUserWorkAnniversariesData(users, inDays, transaction));
                        break;
                    case MilestoneWidgetType.NewHires:
                        // New hires are employees whose work start falls within the window.
                        data.AddRange(ListUserNewHiresData(users, inDays, transaction));
                        break;
                    case MilestoneWidgetType.Resignations:
                        // Resignations are employees who resign within the window.
                        data.AddRange(ListUserNewResignationsData(users, inDays, transaction));
                        break;
                }
            }

            // Rows are grouped in the order the types appear in the settings. The table's Desc
            // ordering on "Date" sets how they are displayed.
            return data;
        }

        /// <summary>
        /// <inheritdoc cref="WidgetServiceBase.GetWidget(int, List{WidgetCustomSettings})"/>
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public WidgetVisualCargo GetWidget(
            int widgetId,
            List<WidgetCustomSettings> settingsOverride) => GetWidget(widgetId, null, settingsOverride);

        /// <summary>
        /// <inheritdoc cref="WidgetServiceBase.ListCustomOptions(bool)"/>
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public static List<IWidgetCustomOption> ListCustomOptions(bool useDataList) => ListCustomOptions(useDataList, null);

        /// <summary>
        /// <inheritdoc cref="WidgetServiceBase.ListCustomOptions(bool, ITransactionHelper)"/>
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal static List<IWidgetCustomOption> ListCustomOptions(
            bool useDataList,
            ITransactionHelper transaction)
        {
            // The dropdown's values are the strings ListData later parses into
            // MilestoneWidgetType.
            var milestoneTypeDropdown = GetMilestoneWidgetDropdownOption();

            // "WithinDays" is the DataId that ListData looks up. ListData's fallback of 30 equals
            // the 30 passed here.
            var inDaysNumberInput = new WidgetNumberInputOption(
                WinTid.PeriodInDays,
                "WithinDays",
                true,
                1,
                90,
                30,
                true);

            // The dropdown is listed before the number input.
            return new List<IWidgetCustomOption>
            {
                milestoneTypeDropdown,
                inDaysNumberInput
            };
        }

        /// <summary>
        /// <inheritdoc cref="WidgetServiceBase.GetWidget(int, ITransactionHelper, List{WidgetCustomSettings})"/>
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        internal WidgetVisualCargo GetWidget(
            int widgetId,
            ITransactionHelper transaction,
            List<WidgetCustomSettings> settingsOverride)
        {
            //Construct custom options
            var customOptions = DataHelper.TransactionWrapper(transaction, t => ListCustomOptions(false, t));

            //Construct widget
            var widget = ConstructMilestonesWidget(customOptions);

            // The widget carries only layout and options; its rows are produced separately through
            // ListData.
            return widget;
        }

        /// <summary>
        /// Return widget data for employees that have birthday within x days
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected List<IWidgetData> ListUserBirthdayData(
            List<int> employeeIds,
            int withinDays,
            ITransactionHelper t)
        {
            // Employee filtering and window matching both happen inside EmployeeMilestonesService;
            // this method only adapts the result.
            var birthdays = _employeeMilestonesService.GetEmployeeBirthdays(employeeIds, withinDays, t);
            // The `as` cast turns any item that does not implement IWidgetData into a null entry
            // instead of throwing.
            return birthdays.Select(x => x as IWidgetData).ToList();
        }

        /// <summary>
        /// Return widget data for employees that have work anniversary within x days
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected List<IWidgetData> ListUserWorkAnniversariesData(
            List<int> employeeIds,
            int withinDays,
            ITransactionHelper t)
        {
            // Same adaptation as the birthday method, using work anniversaries.
            var workAnniversaries = _employeeMilestonesService.GetEmployeeWorkAnniversaries(employeeIds, withinDays, t);
            // Items are cast with `as` like the birthday rows, so a non-widget item becomes null.
            return  workAnniversaries.Select(x => x as IWidgetData).ToList();
        }

        /// <summary>
        /// Return widget data for employees that have work start within x days
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected List<IWidgetData> ListUserNewHiresData(
            List<int> employeeIds,
            int withinDays,
            ITransactionHelper t)
        {
            // New hires are fetched for the same employees and day window.
            var newHires = _employeeMilestonesService.GetNewHires(employeeIds, withinDays, t);
            // Items are cast with `as` like the other milestone rows.
            return newHires.Select(x => x as IWidgetData).ToList();
        }

        /// <summary>
        /// Return widget data for employees that resign within x days
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        protected List<IWidgetData> ListUserNewResignationsData(
            List<int> employeeIds,
            int withinDays,
            ITransactionHelper t)
        {
            // Resignations are fetched for the same employees and day window.
            var newResignations = _employeeMilestonesService.GetResignations(employeeIds, withinDays, t);
            // Items are cast with `as` like the other milestone rows.
            return newResignations.Select(x => x as IWidgetData).ToList();
        }

        /// <summary>
        /// Helper method constructs milestones widget using provided custom options
        /// </summary>
        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private WidgetVisualCargo ConstructMilestonesWidget(List<IWidgetCustomOption> customOptions)
        {
            // OrderKey "Date" and RowUniqueProp "EmployeeId" name properties on the data rows, so
            // renaming those properties breaks sorting and row identity.
            var tableOptions = new WidgetTableOptions
            {
                ShowFilter = true,
                OrderType = OrderType.Desc,
                OrderKey = "Date",
                RowUniqueProp = "EmployeeId"
            };

            // The table shows ten rows per page with pagination. The caption uses the same
            // resource as Name.
            var widget = new WidgetVisualCargo
            {
                Caption = WinTid.MilestonesWidget,
                DefaultSettings = WidgetSettings.ForTable(
                    showIcon: true,
                    rowLimit: 10,
                    showPagination: true,
                    tableOptions: tableOptions),
                DisplayFormats =
                [
                    new WidgetDisplayFormat
                    {
                        // Each Key must match a property name on the milestone rows for the column
                        // to show a value. The Date column is excluded from search.
                        Key = "Name",
                        Text = WinTid.Name,
                        DataType = WidgetDataType.String
                    },
                    new WidgetDisplayFormat
                    {
                        Key = "Department",
                        Text = WinTid.Department,
                        DataType = WidgetDataType.String
                    },
                    new WidgetDisplayFormat
                    {
                        Key = "MilestoneType",
                        Text = WinTid.MilestoneType,
                        DataType = WidgetDataType.String
                    },
                    new WidgetDisplayFormat
                    {
                        Key = "Date",
                        Text = WinTid.Date,
                        DataType = WidgetDataType.Date,
                        DisableSearching = true
                    },
                    new WidgetDisplayFormat
                    {
                        Key = "Description",
                        Text = WinTid.Description,
                        DataType = WidgetDataType.String
                    }
                ],
                Options = tableOptions,
                CustomOptions = customOptions,
                WidgetType = WidgetType.Milestones
            };

            // The same tableOptions instance is used in DefaultSettings and Options.
            return widget;
        }
    }
}
