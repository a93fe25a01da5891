/*
 * Progress event data for saving absence plans, carrying a kind of event, an optional message and
 * running counts of successful and failed items.
 */
using System;

namespace Calmeria.Cargo.Fravaer
{
    [Serializable]
    public class AbsencePlanSaveEventArgs : EventArgs
    {
        public AbsencePlanSaveEventArgs(ProgressEventType eventType)
        {
            EventType = eventType;
        }

        public AbsencePlanSaveEventArgs(string message, ProgressEventType eventType)
        {
            Message = message;
            EventType = eventType;
        }

        public AbsencePlanSaveEventArgs(string message, int okCount, int errorCount, int totalCount, ProgressEventType eventType)
        {
            OkCount = okCount;
            ErrorCount = errorCount;
            TotalCount = totalCount;
            Message = message;
            EventType = eventType;
        }

        /// <summary>
        /// Message is get-only and stays null when the event-type-only constructor is used, so
        /// ToString then returns null.
        /// </summary>
        public string Message { get; }

        public override string ToString()
        {
            return Message;
        }

        public ProgressEventType EventType { get; set; }

        public long OkCount { get; set; }

        public long ErrorCount { get; set; }

        /// <summary>
        /// Derived, not stored: 7 ok and 2 errors give 9 processed, which can be compared with
        /// TotalCount to show progress.
        /// </summary>
        public long ProcessedCount => OkCount + ErrorCount;

        public long TotalCount { get; set; }
    }
}
