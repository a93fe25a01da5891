/*
 * Status report for one service on one host. ServiceId defaults to empty and Timestamp to the
 * local time at creation, while Heartbeat stays null unless set.
 */
using System;

namespace Calmeria.Cargo.Monitor
{
	public class WintidMonitorStatus
	{
		public string Service { get; set; }
		public string Hostname { get; set; }
		public string Status { get; set; }
		public string Data { get; set; }
		public string ServiceId { get; set; } = string.Empty;
		public string Version { get; set; }
		public DateTime Timestamp { get; set; } = DateTime.Now;
		public DateTime? Heartbeat { get; set; }
	}
}
