/*
 * A job registration with two extra double values, Antall and Vrak.
 */
namespace Calmeria.Cargo
{
    public interface IJobbregistreringWithAntallAndVrak : IJobbRegistrering
    {
        double Antall { get; set; }
        double Vrak { get; set; }
    }
}
