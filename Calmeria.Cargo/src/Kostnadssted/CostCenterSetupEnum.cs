namespace Calmeria.Cargo.Kostnadssted
{
    /// <summary>
    /// Part of CostCentre setup which are in use.
    /// </summary>
    public enum CostCenterSetupEnum
    {
        /// <summary>
        /// Part of the cost center setup; the values are fixed.
        /// </summary>
        Setup = 0,
        Level = 1,
        Data    = 2,
    }
}
