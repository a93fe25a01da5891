/*
 * Specializes AbstractStatusChangingIdAndCargoDictionary to long keys and double values, with an
 * empty constructor and one that fills the dictionary from supplied pairs.
 */
using System;
using System.Collections.Generic;
using Calmeria.Cargo.Felles;

namespace Calmeria.Cargo
{
    [Serializable]
    public class LongIdOgDoubleListe : AbstractStatusChangingIdAndCargoDictionary<long, double>
    {
        public LongIdOgDoubleListe()
        {
           
        }

        public LongIdOgDoubleListe(ICollection<KeyValuePair<long, double>> items)
            : base(items)
        {
           
        }
    }
}
