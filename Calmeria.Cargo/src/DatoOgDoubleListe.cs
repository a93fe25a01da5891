/*
 * Specializes AbstractStatusChangingIdAndCargoDictionary to DateTime keys and double values, with
 * an empty constructor and one that seeds the dictionary from existing pairs.
 */
using System;
using System.Collections.Generic;
using Calmeria.Cargo.Felles;

namespace Calmeria.Cargo
{
    [Serializable]
    public class DatoOgDoubleListe : AbstractStatusChangingIdAndCargoDictionary<DateTime, double>
    {
        public DatoOgDoubleListe()
        {
        }

        public DatoOgDoubleListe(ICollection<KeyValuePair<DateTime, double>> items) : base(items)
        {           
        }
    }
}
