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
        // The names below are the ones the callers use for the members above.
        DeleteSetup = Setup,
        DeleteLevel = Level,
        DeleteLevelData = Data,
    }
}
