/*
 * Stores one user setting of a widget as text, tagged with its data type, widget id and data id.
 * The date and number constructors turn their value into a string and pass it to the string
 * constructor. The GetValue methods parse that text again on each call.
 */
using SupportLibrary.Extensions; 
using SupportLibrary.Helpers; 
using System; 

namespace  Calmeria.Cargo.DashboardWidgets {
[Serializable]
    public class WidgetCustomSettings
    {
        public WidgetCustomSettings()
        {
        }

        public WidgetCustomSettings(WidgetDataType dataType, DateTime date, int widgetId, string dataId) : this(dataType, date.ToStandardDateTimeString(), widgetId, dataId)
        {
        }

        public WidgetCustomSettings(WidgetDataType dataType, long value, int widgetId, string dataId) : this(dataType, value.ToString(), widgetId, dataId)
        {
        }

        public WidgetCustomSettings(WidgetDataType dataType, string value, int widgetId, string dataId)
        {
            DataType = dataType;
            Value = value;
            WidgetId = widgetId;
            DataId = dataId;
        }

        public WidgetDataType DataType { get; set; }

        public string Value { get; set; }

        public int WidgetId { get; set; }

        public string DataId { get; set; }

        /// <summary>
        /// Convert.ToInt32 returns 0 for a null Value. It throws FormatException on text such as
        /// "abc" and OverflowException on text such as "3000000000".
        /// </summary>
        public int GetValueInt() { return Convert.ToInt32(Value); }
        public long GetValueLong() { return Convert.ToInt64(Value); }
        public DateTime GetValueDateTime() { return DateTimeHelper.ParseDateTimeFromPosixString(Value); }
    }
}
