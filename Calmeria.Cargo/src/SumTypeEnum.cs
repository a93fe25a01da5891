/*
 * Two sum kinds, explicitly 0 and 1; Sum is the default.
 */
namespace Calmeria.Cargo
{
    public enum SumTypeEnum
    {
        Sum = 0,
        SumAvTotal = 1,
    }
}
