using System;
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace Calmeria.Cargo.Felles
{
    /// <summary>
    /// One id and text per date, e.g. the calculation scheme number and its description for each
    /// day. The time of day is dropped from the key, and a second entry for the same date replaces
    /// the first.
    /// </summary>
    [Serializable]
    public class DatoCargoListe<TId, TTekst> : Dictionary<DateTime, KeyValuePair<TId, TTekst>>
    {
        public DatoCargoListe()
        {
        }

        protected DatoCargoListe(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        public void Add(DateTime dato, TId id, TTekst tekst)
        {
            this[dato.Date] = new KeyValuePair<TId, TTekst>(id, tekst);
        }
    }
}
