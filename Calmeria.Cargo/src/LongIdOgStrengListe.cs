/*
 * Specializes AbstractStatusChangingIdAndCargoDictionary to long keys and string values, offering
 * an empty constructor and one that starts from given pairs.
 */
using System;
using System.Collections.Generic;
using System.Xml.Serialization;
using Calmeria.Cargo.Felles;

namespace Calmeria.Cargo
{
    [Serializable]
    public class LongIdOgStrengListe : AbstractStatusChangingIdAndCargoDictionary<long, string>
    {
        public LongIdOgStrengListe()
        {}

        public LongIdOgStrengListe(ICollection<KeyValuePair<long, string>> items)
            : base(items)
        {
        }     
    }
}
