/*
 * Long-keyed int dictionary whose ToString lists only the keys, joined by commas.
 */
using System;
using System.Linq;
using Calmeria.Cargo.Felles;

namespace Calmeria.Cargo
{
    [Serializable]
    public class LongIdOgIntListe : AbstractStatusChangingIdAndCargoDictionary<long, int>
    {
        public override String ToString()
        {
            return String.Join(",", Keys);
        }
    }
}
