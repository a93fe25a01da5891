namespace Calmeria.Cargo
{
    /// <summary>
    /// Values of a registration's StempKode other than an absence code.
    /// </summary>
    public enum StempKoder
    {
        /// <summary>
        /// At work.
        /// </summary>
        Present = 1
    }
}
