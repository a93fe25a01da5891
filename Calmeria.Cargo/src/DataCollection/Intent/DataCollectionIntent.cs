/*
 * Container for the intended and current status of the manager and of each stream, each paired
 * with its own log of attempts.
 */
using System;
using System.Collections.Generic;

namespace Calmeria.Cargo.DataCollection.Intent
{
    [Serializable]
    public class DataCollectionIntent
    {
        private readonly IntentBase<Object> _bCommManagerIntent;
        private readonly Dictionary<Int32, IntentBase<Int32>> _streamIntents = new Dictionary<Int32, IntentBase<Int32>>();
        /// <summary>
        /// Lock object shared with callers; nothing in this class locks on it, so any
        /// synchronisation depends on callers using it.
        /// </summary>
        public Object SynchronizeLock { get; } = new Object();

        public DataCollectionIntent(ServiceStatusEnum bcommManagerIntent)
        {
            _bCommManagerIntent = new IntentBase<Object>(bcommManagerIntent);
        }

        public IntentBase<Object> BCommManagerIntent
        {
            get { return _bCommManagerIntent; }
        }

        public Dictionary<Int32, IntentBase<Int32>> StreamIntents
        {
            get { return _streamIntents; }
        }
    }
}
