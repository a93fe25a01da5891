/*
 * Works out the span a widget's data covers. It runs from the first day of a month some number of
 * months back up to yesterday. That number comes from the widget's custom settings, defaults to 12
 * and is clamped to 1–12. GetWidgetStartEndInterval reads the setting, passes it to GetDataStart
 * and pairs the result with GetDataEnd, with every date taken from TimeProvider.CurrentTime.
 */
using Calmeria.Cargo.DashboardWidgets;
using Calmeria.Resources;
using System;
using System.Collections.Generic;
using System.Linq;
using SupportLibrary.Helpers;
using SupportLibrary.SupportLib;

namespace Calmeria.Service.Dashboard.Widgets
{
    public static class NrOfMonthsSettingService
    {
        public static readonly int DefaultNrOfMonthsToShow = 12;
        public static readonly int MinNrOfMonthsToShow = 1;
        public static readonly int MaxNrOfMonthsToShow = 12;
        public static WidgetNumberInputOption GetNrOfMonthsBackSetting()
        {
            // Offers the same bounds and default that GetNrOfMonthsToShowFromSettings enforces,
            // under the DataId that method looks up.
            return new WidgetNumberInputOption(WinTid.NoOfMonths, WidgetDataKeys.DataKeyNrOfMonthsBackToFetchData,
                true, MinNrOfMonthsToShow, DefaultNrOfMonthsToShow, MaxNrOfMonthsToShow, true);
        }
        public static DateTimeInterval GetWidgetStartEndInterval(List<WidgetCustomSettings> customSettings)
        {
            DateTime start = GetDataStart(GetNrOfMonthsToShowFromSettings(customSettings));
            DateTime end = GetDataEnd();

            return new DateTimeInterval(start, end);
        }
        public static DateTime GetDataStart(int nrOfMonthsToShow)
        {
            // The current month counts as one of the months. So 12 on the 15th of a month goes
            // back 11 months, to the 1st of that earlier month.
            int subtractMonths = nrOfMonthsToShow - 1;

            // True only when today is the 1st. Then the window ends yesterday in the previous
            // month, so the start moves one month further back to keep the full count of months.
            if (GetYesterday().Month < GetToday().Month || GetYesterday().Year < GetToday().Year)
            {
                subtractMonths++;
            }

            DateTime today = TimeProvider.CurrentTime.Today();
            DateTime start = today.AddMonths(-1 * subtractMonths);

            return new DateTime(start.Year, start.Month, 1);
        }
        private static DateTime GetToday()
        {
            return TimeProvider.CurrentTime.Today();
        }
        private static DateTime GetYesterday()
        {
            return GetToday().AddDays(-1);
        }
        public static DateTime GetDataEnd()
        {
            return GetYesterday();
        }
        private static int GetNrOfMonthsToShowFromSettings(List<WidgetCustomSettings> customSettings)
        {
            // If no custom settings present, just return default value
            if (customSettings == null || !customSettings.Any())
            {
                return DefaultNrOfMonthsToShow;
            }

            // Read value from custom settings
            WidgetCustomSettings setting = customSettings.Find(x =>
                x.DataId == WidgetDataKeys.DataKeyNrOfMonthsBackToFetchData && x.Value != null);

            // Also reached when settings exist but none has this DataId with a non-null value;
            // otherwise the first match wins.
            if (setting == null)
            {
                return DefaultNrOfMonthsToShow;
            }

            // Out-of-range values are clamped rather than rejected: 20 becomes 12 and 0 becomes 1.
            int monthsToShow = setting.GetValueInt();
            
            if (monthsToShow > MaxNrOfMonthsToShow)
            {
                monthsToShow = MaxNrOfMonthsToShow;
            }
            else if (monthsToShow < MinNrOfMonthsToShow)
            {
                monthsToShow = MinNrOfMonthsToShow;
            }

            return monthsToShow;
        }
    }
}
