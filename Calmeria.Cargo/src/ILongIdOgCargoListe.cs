/*
 * The long-keyed counterpart of IIdOgCargoListe: the same members, with every ID parameter a long
 * instead of an int.
 */
using System.Collections;

namespace Calmeria.Cargo
{
    public interface ILongIdOgCargoListe : IEnumerable
    {
        void Add(long id, object cargo);
        void Remove(long id);
        bool IsChanged { get; set; }
        int Count { get; }
        bool FinnesID(long id);
        object this[long id] { get; }
    }
}
