/*
 * Declares a service class whose only member besides its constructor is a static trace logger; the
 * constructor records just entry and exit.
 */
using Calmeria.Cargo.Registrering;
using Calmeria.DataAccess;
using Calmeria.Service.Ansatt;
using SupportLibrary.Data;
using SupportLibrary.Logging;


namespace Calmeria.Service
{
    public class ResultatRegistreringService : AbstractService
    {
        private static readonly ITraceLog _log = LogHelper.GetTraceLogger(typeof(ResultatRegistreringService));

        public ResultatRegistreringService()
        {
            _log.TraceEntry();
            _log.TraceExit();
        }
    }
}
