/*
 * Three result sources numbered 1 to 3; zero names no member.
 */
namespace Calmeria.Cargo
{
    public enum JobResultCargoEnum
    {
        Korreksjon = 1,
        DagligResultat = 2,
        StemplingsPar = 3
    }
}
