namespace Calmeria.Cargo.Konfigurasjon
{
    /// <summary>
    /// ApplicationTypeEnum for whether the saved setup is applicable for EmployeeApp or the Manager.
    /// </summary>
    public enum ApplicationSetupType
    {
        /// <summary>
        /// Which application a saved setup applies to.
        /// </summary>
        Employee,
        Manager,
        All
    }
}
