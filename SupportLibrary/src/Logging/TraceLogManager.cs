/*
 * Sets up log4net per calling assembly, registers extra trace levels and hands out ITraceLog
 * loggers unwrapped from log4net's wrappers. Each public entry point passes
 * Assembly.GetCallingAssembly() through Init, which creates and configures that assembly's
 * repository once, from ConfigFile when set or from the default configuration otherwise.
 * ConfigFile has to be assigned before an assembly's first call to take effect.
 */
using System;
using log4net;
using log4net.Core;
using log4net.Config;
using System.Reflection;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Runtime.ConstrainedExecution;
using System.IO;
using log4net.Repository;

namespace SupportLibrary.Logging
{
  public static class TraceLogManager
  {
    /// <summary>
    /// In log4net Debug is 30000 and Info 40000, so levels at 30001-30003 sit just above Debug: a
    /// DEBUG threshold passes them and INFO suppresses them; TRACEEVENT at 50000 passes INFO but
    /// not WARN (60000). The constants are compile-time values, so declaring them further down
    /// works.
    /// </summary>
    public static readonly Level TRACE_ALL   = new Level(TRACEALL_INT,   "TRACE");
    public static readonly Level TRACE_ENTRY = new Level(TRACEENTRY_INT, "TRACEENTRY");
    public static readonly Level TRACE_EXIT  = new Level(TRACEEXIT_INT,  "TRACEEXIT");
    public static readonly Level TRACE_CATCH = new Level(TRACECATCH_INT, "TRACECATCH");
    public static readonly Level TRACE_THROW = new Level(TRACETHROW_INT, "TRACETHROW");
    public static readonly Level TRACE_EVENT = new Level(TRACEEVENT_INT, "TRACEEVENT");

    public static FileInfo ConfigFile { get; set; }

    /// <summary>
    /// Assemblies whose repository Init has already created, used as a set.
    /// </summary>
    private static readonly Hashtable s_assemblies = new Hashtable();
    // Cache Type -> logger resolution, keyed by type identity.
    private static readonly System.Runtime.CompilerServices.ConditionalWeakTable<Type, ITraceLog> _typeLoggerCache
      = new System.Runtime.CompilerServices.ConditionalWeakTable<Type, ITraceLog>();
    private static readonly object _typeLoggerCacheLock = new object();

    /// <summary>
    /// Synchronized so two threads cannot both create the repository for the same assembly.
    /// </summary>
    [MethodImpl(MethodImplOptions.Synchronized)]
    private static Assembly Init( Assembly assembly ) {
      if (!s_assemblies.ContainsKey( assembly )) {
        var rep = LogManager.CreateRepository( assembly, typeof(TraceLogHierarchy) );
        AddCustomLoglevels(rep);

        if (ConfigFile != null) {
          XmlConfigurator.Configure(rep, ConfigFile);
        } else {
          XmlConfigurator.Configure(rep);
        }
        s_assemblies.Add( assembly, assembly );
      }
      return assembly;
    }

    private static void AddCustomLoglevels(ILoggerRepository repository) {
      repository.LevelMap.Add(TRACE_ALL);
      repository.LevelMap.Add(TRACE_CATCH);
      repository.LevelMap.Add(TRACE_ENTRY);
      repository.LevelMap.Add(TRACE_EVENT);
      repository.LevelMap.Add(TRACE_EXIT);
      repository.LevelMap.Add(TRACE_THROW);
    }

    public static ILoggerRepository GetLoggerRepository( ) {
      var rep = LogManager.GetRepository( Init(Assembly.GetCallingAssembly()) );
      AddCustomLoglevels(rep);
      return rep;
    }

    public static ITraceLog Exists( string name ) {
      return (LogManager.Exists( Init(Assembly.GetCallingAssembly()), name ) as LoggerWrapperImpl)?.Logger as ITraceLog;
    }

    public static ITraceLog[ ] GetCurrentLoggers( ) {
      return Array.ConvertAll<ILog, ITraceLog>( LogManager.GetCurrentLoggers( Init(Assembly.GetCallingAssembly()) ), l => ((LoggerWrapperImpl) l).Logger as ITraceLog );
    }

    public static ITraceLog GetLogger( string name ) {
      return ((LoggerWrapperImpl) LogManager.GetLogger( Init(Assembly.GetCallingAssembly()), name )).Logger as ITraceLog;
    }

    /// <summary>
    /// The cache is keyed by type alone, so a logger first resolved for one calling assembly is
    /// returned to callers from any assembly; null results are not cached and are looked up again.
    /// The lock also keeps two threads from adding the same type, which Add rejects.
    /// </summary>
    public static ITraceLog GetLogger( Type type ) {
      if (type == null) {
        return null;
      }

      // Fast path: cached resolution, guarded by a lock against concurrent calls.
      lock (_typeLoggerCacheLock) {
        if (_typeLoggerCache.TryGetValue(type, out ITraceLog cached) && cached != null) {
          return cached;
        }

        var logger =
          (LogManager.GetLogger(Init(Assembly.GetCallingAssembly()), type) as LoggerWrapperImpl)
          ?.Logger as ITraceLog;

        if (logger == null) {
          return null;
        }

        _typeLoggerCache.Add(type, logger);
        return logger;
      }
    }

    /// <summary>
    /// The logger of the class whose code calls this, e.g. from a static field initializer.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static ITraceLog GetLog( ) {
      // NoInlining keeps GetLog as its own frame, so frame 1 is the caller; from a static field
      // initializer that is the static constructor, whose DeclaringType is the class. With no
      // method found, the "TraceLog" logger is used.
      var callerType = new System.Diagnostics.StackFrame(1, false).GetMethod()?.DeclaringType;
      return callerType != null ? GetLogger( callerType ) : GetLogger( "TraceLog" );
    }

    /// <summary>
    /// Init has already recorded the assembly, so nothing here loads configuration again.
    /// </summary>
    public static void ResetConfiguration( ) {
      LogManager.ResetConfiguration( Init( Assembly.GetCallingAssembly() ) );
    }

    /// <summary>
    /// Ranks follow the order of the Level values, with TRACEEVENT (50000) between INFO and WARN.
    /// </summary>
    public enum LoggingLevelsEnum {
      DEBUG      =  1,
      TRACE      =  2,
      TRACEENTRY =  3,
      TRACEEXIT  =  4,
      TRACETHROW =  5,
      TRACECATCH =  6,
      INFO       =  7,
      TRACEEVENT =  8,
      WARN       =  9,
      ERROR      = 10,
      FATAL      = 11,
      OFF        = 12, // above FATAL, as log4net's Off: nothing is written
    }

    private const int TRACEALL_INT   = 30001;
    private const int TRACEENTRY_INT = 30001;
    private const int TRACEEXIT_INT  = 30001;
    private const int TRACETHROW_INT = 30002;
    private const int TRACECATCH_INT = 30003;

    private const int TRACEEVENT_INT = 50000;
  }
}
