/*
 * An enumerable collection of objects keyed by int ID, with a change flag, an ID check and an
 * indexer.
 */
using System.Collections;

namespace Calmeria.Cargo
{
    public interface IIdOgCargoListe : IEnumerable
    {
        void Add(int id, object cargo);
        void Remove(int id);
        bool IsChanged { get; set; }
        int Count { get; }
        bool FinnesID(int id);
        object this[int id] { get; }
    }
}
