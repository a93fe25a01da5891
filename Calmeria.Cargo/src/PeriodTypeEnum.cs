/*
 * Period kinds numbered 0 to 2; Period is the default.
 */
namespace Calmeria.Cargo
{
    public enum PeriodTypeEnum
    {
        Period = 0,
        Month = 1,
        Week = 2,
    }
}
