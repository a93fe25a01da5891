using System;
using System.Configuration;
using System.Drawing;
using System.Web;
using SupportLibrary.Data;

namespace SupportLibrary.SupportLib
{
    /// <summary>
    /// Values shared by every part: the sentinel values that stand for "no value" in the
    /// database, and the styles and colours of the overview bars and Gantt tasks.
    /// </summary>
    public static class PublicConstants
    {
        /// <summary>
        /// The smallest date SQL Server's datetime takes, 1753-01-01; a stored date equal to it means
        /// "no date".
        /// </summary>
        public static DateTime DATETIME_MINVALUE_FOR_WINTID() => new DateTime(1753, 1, 1);

        /// <summary>
        /// The "no date" value of columns that start at 1900-01-01 (smalldatetime).
        /// </summary>
        public static DateTime DATETIME_MINVALUE_FOR_WINTID1900() => new DateTime(1900, 1, 1);

        /// <summary>
        /// The last date stored, 9999-12-31; an end date in that year means "open ended".
        /// </summary>
        public static DateTime DATETIME_MAXVALUE_FOR_WINTID() => new DateTime(9999, 12, 31);

        public const int INT_MINVALUE_FOR_WINTID = int.MinValue;
        public const long LONG_MINVALUE_FOR_WINTID = long.MinValue;

        /// <summary>Added to midnight they give the last second of the day, 23:59:59.</summary>
        public const int INT_LAST_HOUR = 23;
        public const int INT_LAST_MINUTE_HOUR = 59;
        public const int INT_LAST_SECOND_MINUTE = 59;

        /// <summary>The user the automatic exports run as; it sees every position.</summary>
        public const string AutomaticExportUserId = "autoexport";

        /// <summary>Shown for the reserved position chain id "__default".</summary>
        public const string DefaultPositionChainCorrelationIdTranslation = "Standard";

        public const int DefaultMaxNrOfDailyOverviewsToDisplay = 1000;

        /// <summary>Styles of the bars in the daily overview.</summary>
        public const int STEMPLING_BAR_STYLE = 1;
        public const int STEMPLING_BYTTJOBB_STYLE = 2;
        public const int SKJEMA_BAR_STYLE = 3;
        public const int UT_STYLE = 4;
        public const int GLEMT_UT_STYLE = 5;
        public const int TILLEGG_STYLE = 6;
        public const int OVERTID_STYLE = 7;
        public const int BYTT_KS_STYLE = 8;

        /// <summary>Colours of the bars in the daily overview.</summary>
        public static readonly Color OVERSIKT_FARGE_INN = Color.LimeGreen;
        public static readonly Color OVERSIKT_FARGE_INN_PRODUKJSONANSATT = Color.SteelBlue;
        public static readonly Color OVERSIKT_FARGE_UT = Color.LightGray;
        public static readonly Color OVERSIKT_FARGE_FRAVAER = Color.Orange;
        public static readonly Color OVERSIKT_FARGE_SKJEMA = Color.LightSkyBlue;

        /// <summary>Colours of the tasks in the absence Gantt chart.</summary>
        public const string GanttApprovedEmployeeColor = "#8BC34A";
        public const string GanttApprovedManagerColor = "#2196F3";
        public const string GanttApprovedTransferredColor = "#9E9E9E";
        public const string GanttExistingRegistrationColor = "#FF9800";
        public const string GanttGeneralIssuesColor = "#F44336";

        /// <summary>Sources whose saved data can be published to the sync stream.</summary>
        public enum SyncStreamCasingSourceEnum
        {
            ANSATT
        }

        /// <summary>What a sync-stream message says was done with the data it carries.</summary>
        public enum SyncstreamActionType
        {
            INSERT
        }

        /// <summary>
        /// Publishing to the sync stream is turned on per source by the app setting
        /// "SyncStreamCasing.&lt;source&gt;" (only "true" turns it on; missing means off), and happens
        /// only when a web user calls, that is while a web request is being served.
        /// </summary>
        public static bool IsSyncStreamCasingEnabledAndWebUserCalling(SyncStreamCasingSourceEnum source)
        {
            return ConfigurationManager.AppSettings["SyncStreamCasing." + source] == "true" && HttpContext.Current != null;
        }

        /// <summary>
        /// The sync-stream message bus is an outside system that this back end has no client for, so
        /// the send fails: a save that must publish fails as a whole instead of passing as sent.
        /// </summary>
        public static void SendToSyncStreamMessageBus(object cargo, SyncstreamActionType action, ITransactionHelper transaction)
        {
            throw new NotSupportedException($"No sync-stream message bus is available here; the {action} message for {cargo?.GetType().Name} was not sent.");
        }
    }
}
