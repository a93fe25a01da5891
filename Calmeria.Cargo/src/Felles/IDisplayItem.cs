namespace Calmeria.Cargo.Felles
{
    /// <summary>
    /// Interface for å tilby typesikte lister til brukergrensesnittet som
    /// ikke nødvendigvis bør være Value/DisplayList, men mer typesikre (og lettere endbare).
    /// </summary>
    public interface IDisplayItem
    {
        /// <summary>
        /// Verdien som skal knyttes til teksten
        /// </summary>
        int Value { get; }
        /// <summary>
        /// Teksten som skal vises til brukeren
        /// </summary>
        string DisplayText { get; }
    }
}
