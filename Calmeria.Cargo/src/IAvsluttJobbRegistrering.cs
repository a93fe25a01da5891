namespace Calmeria.Cargo
{
    /// <summary>
    /// An end-job registration with quantity and scrap.
    /// </summary>
    public interface IAvsluttJobbRegistrering : IJobbregistreringWithAntallAndVrak
    {
    }
}
