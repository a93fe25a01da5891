/*
 * Sort orders 0 to 2; None is 2, so the default is SalaryNo.
 */
namespace Calmeria.Cargo
{
    public enum SalaryPersonSortEnum
    {
        SalaryNo = 0,  // Legacy
        PersonNo = 1,
        None = 2,
    }
}
