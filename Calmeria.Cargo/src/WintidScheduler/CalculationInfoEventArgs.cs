/*
 * Event data for calculation progress messages. It holds a message with an optional event type and
 * public counters, and ProcessedCount adds the ok and error counts. ToString returns only the
 * message.
 */
using System;

namespace Calmeria.Cargo.WintidScheduler
{
	[Serializable]
	public class CalculationInfoEventArgs : EventArgs
	{
		/// <summary>
		/// With the one-argument constructor this keeps the enum's zero value.
		/// </summary>
		public ProgressEventType EventType;
		public string Message { get; set; }
		public long OkCount;
		public long ErrorCount;
		public long TotalCount;

		public CalculationInfoEventArgs(string message)
		{
			Message = message;
		}

		public CalculationInfoEventArgs(string message, ProgressEventType eventType)
		{
			Message = message;
			EventType = eventType;
		}

		/// <summary>
		/// The int counts widen to the long fields.
		/// </summary>
		public CalculationInfoEventArgs(string message, int okCount, int errorCount, int totalCount, ProgressEventType eventType)
		{
			OkCount = okCount;
			ErrorCount = errorCount;
			TotalCount = totalCount;
			Message = message;
			EventType = eventType;
		}

		public override string ToString()
		{
			return Message;
		}

		public long ProcessedCount
		{
			get
			{
				// Processed means ok plus error, separate from the total; for example, 7 ok and 2
				// errors give 9 processed out of TotalCount.
				return OkCount + ErrorCount;
			}
		}
	}
}
