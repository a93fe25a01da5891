namespace Calmeria.Cargo
{
    /// <summary>
    /// A stop-job registration with quantity and scrap.
    /// </summary>
    public interface IAvbrytJobbRegistrering : IJobbregistreringWithAntallAndVrak
    {
    }
}
