namespace Calmeria.Cargo.Felles
{
    using System.Collections;

    /// <summary>
    /// Generisk liste over ref til fil og vist filnavn til Quick-User applikasjon
    /// </summary>
    public interface IIdAndValueList : IEnumerable
    {
        /// <summary>
        /// Gets Antall elementer i listen.
        /// </summary>
        int Count { get; }

        /// <summary>
        /// Sjekker om en gitt verdi eksisterer som Value i listen.
        /// </summary>
        /// <param name="id">Verdi som det søkes etter.</param>
        /// <returns>Retunerer return enten true or false avhengig av om id-en fins i listen.</returns>
        bool FinnesID(object id);

        /// <summary>
        /// Legger til en ID og Value til slutten av listen.
        /// </summary>
        /// <param name="id">Id som partner med Innholdet.</param>
        /// <param name="value">Verdi som skal legges til</param>
        void Add(object id, string value);
    }
}
