using System.Collections.Generic;

namespace Calmeria.Service.Beregning
{
    /// <summary>
    /// Adds a useful extension method for removing an item from a Queue (Since there is not one already)
    /// </summary>
    public static class QueueExtensions
    {
        /// <summary>
        /// Removes an item from the queue if it exists. Dequeues all items and refills the queue without the
        /// removed item. The behavior is similar to the Remove(Item) method seen in regular List and
        /// other IList implementations. The method will remove the first item that matches the item. If there are
        /// no matches the queue is unchanged.
        /// </summary>
        /// <typeparam name="T">Item type</typeparam>
        /// <param name="queue">The queue</param>
        /// <param name="itemToRemove">Item that will be removed</param>
        public static void Remove<T>(this Queue<T> queue, T itemToRemove)
        {
            var removed = false;
            // Sized to the current count so that refilling never has to grow the list.
            var removedList = new List<T>(queue.Count);

            // Every item is dequeued, so the queue is empty until the refill below; other threads
            // must not touch it meanwhile.
            while (queue.Count > 0)
            {
                var nextItem = queue.Dequeue();
                // The removed flag limits removal to the first match, and later duplicates are
                // kept. A null item in the queue throws on Equals.
                if (!removed && nextItem.Equals(itemToRemove))
                {
                    removed = true;
                    continue;
                }

                removedList.Add(nextItem);
            }

            // Items are enqueued again in their original order, so only the matched item changes
            // position.
            foreach (var removedItem in removedList)
            {
                queue.Enqueue(removedItem);
            }
        }
    }
}
