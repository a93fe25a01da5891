/*
 * Exposes the inherited _dictionary as Data, marked as protobuf member 1, so protobuf
 * serialization reads and writes its contents through this property. The getter returns a new
 * copy, so edits to the returned dictionary do not reach the list. The setter replaces _dictionary
 * with a copy of the given dictionary, and a null value throws at value.Count.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using ProtoBuf;
using Calmeria.Cargo.Felles;

namespace Calmeria.Cargo
{
    [Serializable]
    [ProtoContract()]
    public class IdOgStrengListeTest : AbstractIdAndCargoDictionary<int, string>
    {
        public IdOgStrengListeTest()
        {}

        [ProtoMember(1)]
        public Dictionary<int, string> Data
        {
            get
            {
                var retval = new Dictionary<int, string>(Count);
                foreach (var pair in _dictionary)
                {
                    retval.Add(pair.Key, pair.Value);
                }
                return retval;
            }
            set
            {
                _dictionary = new Dictionary<int, string>(value.Count);
                foreach (var pair in value)
                {
                    _dictionary.Add(pair.Key, pair.Value);
                }
            }
        }
    }
}
