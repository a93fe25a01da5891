namespace Calmeria.Cargo
{
    /// <summary>
    /// A start-job registration.
    /// </summary>
    public interface IStartJobbRegistrering : IJobbRegistrering
    {
    }
}
