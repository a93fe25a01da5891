/*
 * pfelt1 to pfelt5 numbered 1 to 5, unlike the zero-based PFeltFilterEnum.
 */
namespace Calmeria.Cargo
{
    public enum PfeltTypeEnum
    {
        pfelt1 = 1,
        pfelt2 = 2,
        pfelt3 = 3,
        pfelt4 = 4,
        pfelt5 = 5,
    }
}
