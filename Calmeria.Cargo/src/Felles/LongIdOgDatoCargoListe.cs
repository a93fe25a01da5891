/*
 * Fixes the base dictionary to long keys and date-list values; constructors only forward, empty or
 * with seed pairs.
 */
using System;
using System.Collections.Generic;

namespace Calmeria.Cargo.Felles
{
    [Serializable]
    public class LongIdOgDatoCargoListe : AbstractStatusChangingIdAndCargoDictionary<long, List<DateTime>>
    {
        public LongIdOgDatoCargoListe() { }

        public LongIdOgDatoCargoListe(ICollection<KeyValuePair<long, List<DateTime>>> items) : base(items)
        {
        }
    }

}
