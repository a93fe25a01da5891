using SupportLibrary.Logging;

namespace Calmeria.Service.WintidScheduler
{
	/// <summary>
	/// Declares only a static trace logger; the class body holds no other members.
	/// </summary>
	public class ProgramScheduler : AbstractService
	{
		private static readonly ITraceLog _log = LogHelper.GetTraceLogger(typeof(ProgramScheduler));
	}
}
