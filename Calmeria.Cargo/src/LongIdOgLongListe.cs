/*
 * Specializes the base dictionary to long keys and long values.
 */
using System;
using System.Xml.Serialization;
using Calmeria.Cargo.Felles;

namespace Calmeria.Cargo
{
    [Serializable]
    public class LongIdOgLongListe : AbstractStatusChangingIdAndCargoDictionary<long, long>
    {
    }
}
