namespace Calmeria.Cargo.Konfigurasjon
{
    using Calmeria.Cargo.Felles;

    public interface IGeneriskOppsettVerdi : IPersistable
    {
        /// <summary>
        /// Hvilken type data dette tilsvarer i WinTid
        /// </summary>
        /// <example>
        /// StedID, AvdelingID
        /// </example>
        string Noekkel { get; }
        /// <summary>
        /// ErListe marks whether the value holds a list.
        /// </summary>
        int OppsettId { get; }
        bool ErListe { get; }
    }
}
