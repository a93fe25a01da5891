using DomainEvent;

namespace Calmeria.Service
{
  /// <summary>
  /// Register the events during program startup.
  /// </summary>
  public class EventRegistrant
  {
    /// <summary>
    /// Register event service for the Process Mode
    /// </summary>
    public static void RegisterEventsForProcessMode()
    {
      RegisterEvents(DomainEvent.DomainEvent.AppModes.Process);
    }

    /// <summary>
    /// Register event service for the HttpContext Mode
    /// </summary>
    public static void RegisterEventsForHttpContextMode()
    {
      RegisterEvents(DomainEvent.DomainEvent.AppModes.HttpContext);
    }

    /// <summary>
    /// The mode is set before the dispatcher is assigned and the handlers are registered, so
    /// registration runs under the chosen mode.
    /// </summary>
    private static void RegisterEvents(DomainEvent.DomainEvent.AppModes mode)
    {
      DomainEvent.DomainEvent.SetMode(mode);
      DomainEvent.DomainEvent.EventDispatcher = new DomainEventDispatcher();
      RegistreringService.RegisterEvents();
    }
  }
}
