namespace Calmeria.Cargo.Jobb
{
    /// <summary>
    /// Enum for å dele opp ulike årsaker til å gjøre et felt i en funksjon deaktiv
    /// </summary>
    public enum DisableReason
    {
        /// <summary>
        /// Why a field is disabled.
        /// </summary>
        DisabledFromSettings,
        SomeHaveAccessSomeDont
    }
}
