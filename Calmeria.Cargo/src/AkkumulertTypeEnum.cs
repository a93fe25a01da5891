/*
 * Three accumulation kinds with explicit values 0 to 2; Saldi is the default.
 */
namespace Calmeria.Cargo
{
    public enum AkkumulertTypeEnum
    {
        Saldi = 0,
        Fravaer = 1,
        TilleggOvertid = 2,
    }
}
