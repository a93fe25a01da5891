/*
 * Data-access class whose constructor only writes trace entry and exit records; it has no other
 * members.
 */
using log4net;
using SupportLibrary.Logging;

namespace Calmeria.DataAccess.Beregning
{
	public class CalculationSqlDb : AbstractDataAccess
	{
		private static readonly ITraceLog Log = LogHelper.GetTraceLogger(typeof(CalculationSqlDb));

		public CalculationSqlDb()
		{
			Log.TraceEntry();
			Log.TraceExit();
		}
	}
}
