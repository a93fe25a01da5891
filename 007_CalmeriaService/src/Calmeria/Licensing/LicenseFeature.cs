namespace Calmeria.Licensing
{
    /// <summary>
    /// Licensed modules asked for through LicenseRepository.HasLicense.
    /// </summary>
    public enum LicenseFeature
    {
        JobEntryProduction
    }

    /// <summary>
    /// Features that come with a licensed module, asked for through LicenseRepository.HasLicense.
    /// </summary>
    public enum ImplementedFeature
    {
        CanChangeFromProductionDefinition
    }
}
