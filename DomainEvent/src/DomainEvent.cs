/*
 * Gives the program one static entry point for registering event handlers and raising events, both
 * forwarded to a DomainEventDispatcher. SetMode chooses where that dispatcher is kept: in a static
 * field for the whole process, in the current request's Items, or in the web Cache. Call SetMode
 * before first use, because only Process mode creates a dispatcher on demand.
 */
using System.Web;
using SupportLibrary.Helpers;

namespace DomainEvent
{
    /// <summary>
    /// Simple event messaging system.
    /// </summary>
    public static class DomainEvent
    {
        private static DomainEventDispatcher _eventDispatcher;
        private static AppModes _appMode;

        public enum AppModes
        {
            Process = 1,
            HttpContext = 2,
            HttpCache = 3
        }

        /// <summary>
        /// Registry.
        /// </summary>
        public static DomainEventDispatcher EventDispatcher 
        {
            get
            {
                // In the two web modes the getter only reads the value stored under the key
                // eventDispatcher, so it returns null until the setter has stored one there.
                if (_appMode == AppModes.HttpContext)
                    return (DomainEventDispatcher)HttpContext.Current.Items["eventDispatcher"];
                if (_appMode == AppModes.HttpCache)
                    return (DomainEventDispatcher)HttpContext.Current.Cache["eventDispatcher"];
                if (_appMode == AppModes.Process && _eventDispatcher == null)
                    _eventDispatcher = new DomainEventDispatcher();

                return _eventDispatcher;
            }
            set
            {
                if (_appMode == AppModes.HttpContext)
                    HttpContext.Current.Items["eventDispatcher"] = value;
                else if (_appMode == AppModes.HttpCache)
                    HttpContext.Current.Cache["eventDispatcher"] = value;
                else
                    _eventDispatcher = value;
            }
        }


        public static void SetMode(AppModes appMode)
        {
            _appMode = appMode;
        }

        public static void RegisterDomainHandler<T>(IHandlesDomainEvent<T> handler) where T : IDomainEvent
        {
            EventDispatcher.RegisterDomainHandler(handler);
        }

        public static void Raise<T>(T args) where T : IDomainEvent
        {
            // With no dispatcher stored for the current mode, the event is dropped without error.
            if (EventDispatcher == null)
                return;
            EventDispatcher.Raise(args);
        }
    }
}
