/*
 * Data-access class whose only members are a logger and a constructor that records entry and exit
 * traces; it runs no queries itself.
 */
using SupportLibrary.Data;
using SupportLibrary.Exceptions;
using SupportLibrary.Extensions;
using SupportLibrary.Logging;
using Calmeria.Cargo;
using System.Data.Common;
using Calmeria.DataAccess.Felles;

namespace Calmeria.DataAccess
{
    public class ResultatRegistreringSqlDB : AbstractDataAccess
    {
        private static readonly ITraceLog Log = LogHelper.GetTraceLogger(typeof(ResultatRegistreringSqlDB));

        public ResultatRegistreringSqlDB()
        {
            Log.TraceEntry();
            Log.TraceExit();
        }
    }
}
