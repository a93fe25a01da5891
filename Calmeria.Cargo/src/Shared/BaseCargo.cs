/*
 * Gives cargo types an Id of numeric struct type T that starts at -1; IsNew stays true while Id
 * equals -1.
 */
using System;
using System.Collections.Generic;

namespace Calmeria.Cargo.Shared
{
    [Serializable()]
    public class BaseCargo<T> where T : struct
    {
        public T Id { get; set; } = (T)Convert.ChangeType(-1, typeof(T));

        public bool IsNew
        {
            get { return EqualityComparer<T>.Default.Equals(Id, (T)Convert.ChangeType(-1, typeof(T))); }
        }
    }
}
