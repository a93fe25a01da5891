/*
 * Read-only record of when an attempt was made and the data it carried.
 */
using System;

namespace Calmeria.Cargo.DataCollection.Intent
{
    [Serializable]
    public class Attempt<TData>
    {
        public TData Data { get; private set; }
        public DateTime When { get; private set; }
        
        public Attempt(DateTime when,TData data)
        {
            When = when;
            Data = data;
        }
    }
}
