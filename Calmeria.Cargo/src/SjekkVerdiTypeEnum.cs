/*
 * Three comparison kinds with explicit values 0 to 2, no gaps.
 */
namespace Calmeria.Cargo
{
    public enum SjekkVerdiTypeEnum
    {
        StorreEnn = 0,
        MindreEnn = 1,
        MindreEnnEllerStorreEnn = 2,

    }
}
