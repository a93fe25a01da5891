namespace Calmeria.Cargo
{
    /// <summary>
    /// A restart-job registration.
    /// </summary>
    public interface IRestartJobbRegistrering : IJobbRegistrering
    {
    }
}
