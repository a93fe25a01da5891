namespace Calmeria.Cargo.Resultat
{
    /// <summary>
    /// Enumerator for cases of ResultSet employee.
    /// </summary>
    public enum ResultatAnsattType
    {
        /// <summary>
        /// Udefinert is 0, the default; Ukjent (3) is a separate value.
        /// </summary>
        Udefinert = 0,
        Egen = 1,
        Innlaant = 2,
        Ukjent = 3
    }
}
