/*
 * Intended service status with a timestamped log of attempts to reach it. Setting IntendedStatus
 * to a different value clears the log, so the attempts always belong to the current intent.
 */
using System;
using System.Collections;
using System.Collections.Generic;

namespace Calmeria.Cargo.DataCollection.Intent
{
    [Serializable]
    public class IntentBase<TData> : IEnumerable<Attempt<TData>>
    {
        private ServiceStatusEnum _intendedStatus;
        protected List<Attempt<TData>> _attempts = new List<Attempt<TData>>();

        public IntentBase(ServiceStatusEnum intendedStatus)
        {
            _intendedStatus = intendedStatus;
        }


        public ServiceStatusEnum IntendedStatus
        {
            get { return _intendedStatus; }
            set
            {
                // Clears only on a real change: with 3 attempts logged, setting the same status
                // keeps AttemptCount at 3, while a different status resets it to 0.
                if (value != _intendedStatus) { ClearAttempts(); }
                _intendedStatus = value;
            }
        }

        /// <summary>
        /// Last observed status, separate from the intent; setting it never touches the attempt
        /// log.
        /// </summary>
        public ServiceStatusEnum? Currentstatus { get; set; }

        public IEnumerator<Attempt<TData>> GetEnumerator()
        {
            foreach (var attempt in _attempts) { yield return attempt; }
        }

        public Attempt<TData> this[int index]
        {
            get { return _attempts[index]; }
        }

        public int AttemptCount
        {
            get { return _attempts.Count; }
        }

        /// <summary>
        /// Stamps the attempt with local time from DateTime.Now.
        /// </summary>
        public void AddAttempt(TData data)
        {
            _attempts.Add(new Attempt<TData>(DateTime.Now, data));
        }

        public void ClearAttempts()
        {
            _attempts.Clear();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
