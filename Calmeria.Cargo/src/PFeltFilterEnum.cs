/*
 * Five filters, Pfelt1 as 0 through Pfelt5 as 4, each one below its field number.
 */
namespace Calmeria.Cargo
{
    public enum PFeltFilterEnum
    {
        Pfelt1 = 0,
        Pfelt2 = 1,
        Pfelt3 = 2,
        Pfelt4 = 3,
        Pfelt5 = 4
    }
}
