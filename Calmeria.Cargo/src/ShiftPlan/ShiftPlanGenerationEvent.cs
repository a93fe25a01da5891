/*
 * Event arguments that report shift plan generation progress, carrying an event type, an optional
 * message and ok, error and total counts.
 */
using System;

namespace Calmeria.Cargo.ShiftPlan
{
    /// <summary>
    /// for shiftplangeneration
    /// </summary>
    [Serializable()]
    public class ShiftPlanGenerationEvent : EventArgs
    {
        public ProgressEventType EventType;
        public long OkCount;
        public long ErrorCount;
        public long TotalCount;

        /// <summary>
        /// Message stays null with this constructor, so ToString also returns null.
        /// </summary>
        public ShiftPlanGenerationEvent(ProgressEventType eventType)
        {
            EventType = eventType;
        }

        public ShiftPlanGenerationEvent(string message, ProgressEventType eventType)
        {
            Message = message;
            EventType = eventType;
        }
        /// <summary>
        /// The int counts are widened into the long fields.
        /// </summary>
        public ShiftPlanGenerationEvent(string message, int okCount, int errorCount, int totalCount, ProgressEventType eventType)
        {
            OkCount = okCount;
            ErrorCount = errorCount;
            TotalCount = totalCount;
            Message = message;
            EventType = eventType;
        }

        /// <summary>
        /// Get-only, so Message can be set only by the constructors.
        /// </summary>
        public string Message { get; }

        public override string ToString()
        {
            return Message;
        }

        /// <summary>
        /// Derived rather than stored: with OkCount 8 and ErrorCount 2 this gives 10, which can be
        /// compared against TotalCount.
        /// </summary>
        public long ProcessedCount
        {
            get { return OkCount + ErrorCount; }
        }
    }
}
