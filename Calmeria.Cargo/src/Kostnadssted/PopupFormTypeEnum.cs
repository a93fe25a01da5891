namespace Calmeria.Cargo.Kostnadssted
{
    /// <summary>
    /// Kind of popup form used in the CostCentre setup.
    /// </summary>
    public enum PopupFormTypeEnum
    {
        /// <summary>
        /// Whether the popup adds or changes an entry.
        /// </summary>
        Add,
        Change,
    }
}
