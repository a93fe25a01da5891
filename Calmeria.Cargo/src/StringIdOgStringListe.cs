/*
 * String-keyed string dictionary whose ToString wraps each key in single quotes and joins the keys
 * with commas; for example, keys a and b give 'a','b'.
 */
using System;
using System.Linq;
using System.Xml.Serialization;
using Calmeria.Cargo.Felles;

namespace Calmeria.Cargo
{
    [Serializable]
    public class StringIdOgStringListe : AbstractStatusChangingIdAndCargoDictionary<String, String>
    {
        public override String ToString()
        {
            return String.Join(",", Keys.Select(x => String.Format("'{0}'", x)));
        }
    }
}
