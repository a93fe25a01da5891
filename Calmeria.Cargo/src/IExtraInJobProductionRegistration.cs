namespace Calmeria.Cargo
{
    /// <summary>
    /// An extra registered against job production: a job registration with extra quantity and id.
    /// </summary>
    public interface IExtraInJobProductionRegistration : IJobbRegistrering, IExtraInMusteringRegistration
    {
    }
}
