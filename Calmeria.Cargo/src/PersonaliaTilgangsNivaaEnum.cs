/*
 * Access levels numbered 1 to 3; zero names no member.
 */
namespace Calmeria.Cargo
{
    public enum PersonaliaTilgangsNivaaEnum
    {
        Full = 1,
        Limited = 2,
        ReadOnly = 3
    }
}
