/*
 * Base for remotable services: derives from MarshalByRefObject, logs the host machine name at
 * debug level when built, and exposes that name and a Ping.
 */
using System;
using SupportLibrary.Logging;

namespace Calmeria.Service
{
  public abstract class AbstractService : MarshalByRefObject, IAbstractService
  {
    public AbstractService()
    {
      ITraceLog log = LogHelper.GetTraceLogger(typeof(AbstractService));

      if (log.IsDebugEnabled)
        log.Debug("Abstract service created on machine: " + Environment.MachineName);
    }

    public string MaskinNavn
    {
      get { return Environment.MachineName; }
    }

    public bool Ping()
    {
      return true;
    }
  }
}
