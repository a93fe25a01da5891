/*
 * Holds one shared trace logger under a fixed log name, created once when the class is first used.
 */
using SupportLibrary.Logging;

namespace Calmeria.Service.WintidScheduler
{
	public class WintidSchedulerLogger
	{
		private WintidSchedulerLogger()
		{ }

		public static ITraceLog Log { get; private set; }

		static WintidSchedulerLogger()
		{
			Log = LogHelper.GetTraceLogger("WintidSchedulerLog");
		}
	}
}
