namespace Calmeria.Cargo
{
    /// <summary>
    /// A change-job registration with quantity and scrap for the job left.
    /// </summary>
    public interface IByttJobbRegistrering : IJobbregistreringWithAntallAndVrak
    {
    }
}
