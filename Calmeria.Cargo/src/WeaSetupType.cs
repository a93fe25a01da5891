namespace Calmeria.Cargo
{
    /// <summary>
    /// Enum that indicates regular​ or replacement​ WEA setups.
    /// </summary>
    public enum WeaSetupType
    {
        /// <summary>
        /// A regular WEA setup. These are the most common types of setup.
        /// </summary>
        Regular = 0,
        /// <summary>
        /// A replacement WEA setup. Used for the current means of communication when there is no WEA module frontend available.
        /// </summary>
        Replacement
    }
}
