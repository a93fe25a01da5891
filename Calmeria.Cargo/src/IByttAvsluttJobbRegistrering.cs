namespace Calmeria.Cargo
{
    /// <summary>
    /// A change-and-end-job registration with quantity and scrap.
    /// </summary>
    public interface IByttAvsluttJobbRegistrering : IJobbregistreringWithAntallAndVrak
    {
    }
}
