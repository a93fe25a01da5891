namespace Calmeria.Cargo.Registrering
{
    /// <summary>
    /// En enum som holder styr på hvilken status en registering har
    /// </summary>
    public enum RegistreringStatusEnum
    {
        /// <summary>
        /// Unknown is 0, so it is the default value.
        /// </summary>
        Unknown,
        /// <summary>
        /// All good, data is approved and true
        /// </summary>
         Ok,
        /// <summary>
        /// The data is just crap, things are broken and registering has been passified
        /// </summary>
        Error
    }
}
