/*
 * Two values; 0 means not a summer cycle and is the default.
 */
namespace Calmeria.Cargo
{
    public enum CycleEnum
    {
        IsNotSummerCycle = 0,
        IsSummerCycle = 1,
    }
}
