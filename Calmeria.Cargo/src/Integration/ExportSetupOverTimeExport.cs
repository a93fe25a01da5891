namespace Calmeria.Cargo.Integration
{
    /// <summary>
    /// Wage-type setting of an export setup (ExportSetupCargo.WageType) that exports all overtime
    /// types; exports that do not use it read wage type table 1 instead.
    /// </summary>
    public enum ExportSetupOverTimeExport
    {
        ExportAll = 4
    }
}
