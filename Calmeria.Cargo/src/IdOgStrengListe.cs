/*
 * Int-keyed string dictionary that prints only its keys, joined by commas. ToString keeps the
 * dictionary's enumeration order, while ToSortedString sorts a copy of the keys in ascending
 * order; for example, keys 5, 2 and 9 give "2,5,9".
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using ProtoBuf;
using Calmeria.Cargo.Felles;

namespace Calmeria.Cargo
{
    [Serializable]
    [ProtoContract() ]
    public class IdOgStrengListe : AbstractStatusChangingIdAndCargoDictionary<int, string>
    {
        public override String ToString()
        {
            return String.Join(",", Keys);
        }

        public String ToSortedString()
        {
            var keysInList = new List<int>(Keys);
            keysInList.Sort();
            return String.Join(",", keysInList);
        }
    }
}
