namespace DomainEvent
{
    /// <summary>
    /// T represents the event which is handled.
    /// </summary>
    public interface IHandlesDomainEvent<T> where T:IDomainEvent
    {
        void Handle(T args);

        /// <summary>
        /// Key in the registry; handlers sharing an Id replace each other.
        /// </summary>
        string Id { get; set; }
    }
}
