/*
 * Wraps a queue that is filled once at construction and afterwards only drained. TryDequeue holds
 * a lock across the count check and the dequeue, so concurrent consumers each receive distinct
 * items. It returns false with a default result once the queue is empty.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Calmeria.Cargo.Felles
{
    [Serializable]
    public class ThreadSafeReadOnlyQueue<T> : ISerializable
    {
        private readonly object _syncLock = new object();
        private readonly Queue<T> _queue;

        public ThreadSafeReadOnlyQueue(IEnumerable<T> items)
        {
            _queue = new Queue<T>(items);
        }
        
        /// <summary>
        /// Both ISerializable members throw NotImplementedException, so serializing or
        /// deserializing an instance fails despite the attribute.
        /// </summary>
        protected ThreadSafeReadOnlyQueue(SerializationInfo info, StreamingContext context)
        {
            throw new NotImplementedException("This class is only marked as serializable - it is not expected to be passed between domains.");
        }

        public bool TryDequeue(out T result)
        {
            lock (_syncLock)
            {
                if (_queue.Count > 0)
                {
                    result = _queue.Dequeue();
                    return true;
                }
            }
            result = default(T);
            return false;
        }

        public int Count
        {
            get { return _queue.Count; }
        }

        public virtual void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            throw new NotImplementedException("This class is only marked as serializable - it is not expected to be passed between domains.");
        }
    }
}
