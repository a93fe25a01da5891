namespace Calmeria.Cargo
{
    /// <summary>
    /// A continue-job registration.
    /// </summary>
    public interface IFortsettJobbRegistrering : IJobbRegistrering
    {
    }
}
