namespace Calmeria.Cargo.Felles
{
    using System.Collections;
    using System.Collections.Generic;

    /// <summary>
    /// Interface for list of Cargo objects with generic keys and Value.
    /// </summary>
    /// <typeparam name="TKey">
    /// The type of the key (unique id for each element in list).
    /// </typeparam>
    /// <typeparam name="TValue">
    /// The type of the Cargo (or hashtable for that matter) to store as Value in the list.
    /// </typeparam>
    internal interface IGeneriskIdOgCargoListe<TKey, TValue> : IEnumerable
        where TValue : IPersistable
    {
        /// <summary>
        /// Add a new row to the list.
        /// </summary>
        /// <param name="id">
        /// The unique id of the row.
        /// </param>
        /// <param name="verdi">
        /// The Value of the row.
        /// </param>
        void Add(TKey id, TValue verdi);

        /// <summary>
        /// Removes a row from the list.
        /// </summary>
        /// <param name="id">
        /// The unique id of the row.
        /// </param>
        void Remove(TKey id);

        /// <summary>
        /// Count number of rows in the list.
        /// </summary>
        int Count { get; } 

        /// <summary>
        /// Gets or sets the state of IsChanged.
        /// </summary>
        bool IsChanged { get; set; }

        /// <summary>
        /// Kontrollerer om en ID finnes i listen.
        /// </summary>
        bool FinnesId(TKey id);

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

        /// <summary>
        /// Returnerer alle slettede rader i listen som en «Dictionary»
        /// </summary>
        /// <returns>
        /// Dictionary med rader («Value») som er slettet i listen.
        /// </returns>
        Dictionary<TKey, TValue> ListSlettede();

        /// <summary>
        /// Liste med alle endrede rader.
        /// </summary>
        /// <returns>
        /// Dictionary med rader («Value») som er endret i listen.
        /// </returns>
        Dictionary<TKey, TValue> ListEndrede();

        /// <summary>
        /// Liste med alle nye rader.
        /// </summary>
        /// <returns>
        /// Dictionary med rader («Value») som er nye i listen.
        /// </returns>
        Dictionary<TKey, TValue> ListNye();
    }
}
