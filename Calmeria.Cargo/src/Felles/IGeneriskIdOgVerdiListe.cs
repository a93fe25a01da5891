namespace Calmeria.Cargo.Felles
{
    using System.Collections;

    /// <summary>
    /// Liste med (generiske) unike id-er med verdi som sum.
    /// </summary>
    /// <typeparam name="TKey">
    /// The type of the key (unique id for each element in list).
    /// </typeparam>
    /// <typeparam name="TValue">
    /// The type of the Cargo (or hashtable for that matter) to store as Value in the list.
    /// </typeparam>
    public interface IGeneriskIdOgVerdiListe<in TKey, TValue> : IEnumerable
    {
        /// <summary>
        /// Legger til en verdi i listen.
        /// </summary>
        /// <param name="id">
        /// The id.
        /// </param>
        /// <param name="verdi">
        /// The verdi.
        /// </param>
        void Add(TKey id, TValue verdi);

        /// <summary>
        /// Slette en verdi fra listen.
        /// </summary>
        /// <param name="id">
        /// The id.
        /// </param>
        void Remove(TKey id);

        /// <summary>
        /// Gets the number of elements actually contained in the list.
        /// </summary>
        int Count { get; } 

        /// <summary>
        /// Kontrollerer om en ID finnes i listen.
        /// </summary>
        bool FinnesId(TKey id);

        /// <summary>
        /// Gets or sets the state of IsChanged.
        /// </summary>
        bool IsChanged { get; set; }

        /// <summary>
        /// Enables us to get an Value object by its unique id.
        /// </summary>
        TValue this[TKey id] { get; }

        /// <summary>
        /// Lager en strengkomma-separert liste over alle Values i listen.
        /// </summary>
        /// <returns>
        /// Streng komma-separert liste. Slutter med komma.
        /// </returns>
        string GetListAsCSV();
    }
}
