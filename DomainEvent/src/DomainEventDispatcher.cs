/*
 * Keeps registered event handlers keyed by their Id, each stamped with its registration time, and
 * passes each raised event to the handlers whose type matches it. Registering and raising both
 * first drop entries registered more than seven days earlier.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using SupportLibrary.Helpers;

namespace DomainEvent
{
    public class DomainEventDispatcher
    {
        private readonly ConcurrentDictionary<string, (object handler, DateTime registered)> handlers =
            new ConcurrentDictionary<string, (object, DateTime)>();

        public void RegisterDomainHandler<T>(IHandlesDomainEvent<T> handler) where T : IDomainEvent
        {
            RemoveEntriesOlderThanWeek();
            // Removing and then adding means that registering an existing Id again replaces its
            // handler and restarts its seven-day lifetime.
            handlers.TryRemove(handler.Id, out _);
            handlers.TryAdd(handler.Id, (handler, TimeProvider.CurrentTime.Now()));
        }

        public void Raise<T>(T args) where T : IDomainEvent
        {
            RemoveEntriesOlderThanWeek();

            foreach (var item in handlers.Values)
            {
                // Handlers for other event types fail this cast and are skipped.
                var eventHandler = item.handler as IHandlesDomainEvent<T>;
                eventHandler?.Handle(args);
            }
        }

        private void RemoveEntriesOlderThanWeek()
        {
            var comparisonDate = TimeProvider.CurrentTime.Now().AddDays(-7);
            handlers.Where(x => x.Value.registered < comparisonDate).Select(x => x.Key).ToList()
                .ForEach(key => handlers.TryRemove(key, out _));
        }
    }
}
