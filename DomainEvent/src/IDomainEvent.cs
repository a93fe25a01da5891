namespace DomainEvent
{
    /// <summary>
    /// Marks a class as an event that DomainEvent.Raise hands to the handlers registered for it.
    /// </summary>
    public interface IDomainEvent
    {
    }
}
