/*
 * A dictionary base class that flags changes made through its own Add and Remove, offers alias
 * methods for adding, removing and lookup, and prints its keys as a comma-separated list. AddItem
 * and RemoveItem forward to the hiding Add and Remove, which set IsChanged; nothing here clears
 * it. Because the methods hide rather than override, calls through a Dictionary<TKey, TValue>
 * reference reach the base methods and leave the flag untouched.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.Serialization;


namespace Calmeria.Cargo
{
    using Resources;

    [ProtoBuf.ProtoContract]
    [Serializable]
    public abstract class AbstractIdAndValueDictionary<TKey, TValue> : Dictionary<TKey, TValue>
    {

        #region ISerializable Members

        /// <summary>
        /// IsChanged is not part of the serialized data, so it starts false after deserialization.
        /// </summary>
        protected AbstractIdAndValueDictionary(System.Runtime.Serialization.SerializationInfo info, System.Runtime.Serialization.StreamingContext context)
            : base(info, context)
            {

        }
        #endregion

        protected AbstractIdAndValueDictionary() { }

        public virtual bool IsChanged { get; set; }

        public override string ToString()
        {
            // The counter places a comma after every key but the last: keys 1, 2, 3 give "1,2,3",
            // and an empty dictionary gives "".
            int i = 1;
            StringBuilder sb = new StringBuilder();
            foreach(KeyValuePair<TKey, TValue> pair in this)
            {
                sb.Append(pair.Key);
                if (i < this.Count) sb.Append(",");
                i++;
            }

            return sb.ToString();
        }
        /// <summary>
        /// For literals/syntactic sugar
        /// </summary>
        /// <param name="id"></param>
        /// <param name="value"></param>
        public void AddItem(TKey id, TValue value)
        {
            this.Add(id, value);
        }

        public void RemoveItem(TKey id)
        {
            this.Remove(id);
        }

        public new void Add(TKey id, TValue verdi)
        {
            // A duplicate key makes base.Add throw, so the flag stays unchanged.
            base.Add(id, verdi);
            IsChanged = true;
        }

        public new void Remove(TKey id)
        {
            base.Remove(id);
            // The flag is set even when the key was absent and nothing was removed.
            IsChanged = true;
        }

        public bool FinnesID(TKey id)
        {
            return this.ContainsKey(id);
        }

    }
}
