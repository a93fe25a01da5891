namespace Calmeria.Licensing
{
    /// <summary>
    /// Features that come with a licensed module, asked for through LicenseRepository.HasLicense.
    /// </summary>
    public enum ImplementedFeature
    {
        CanChangeFromProductionDefinition
    }
}
