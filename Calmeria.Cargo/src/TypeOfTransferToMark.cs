/*
 * Three transfer kinds numbered 1 to 3, so a default 0 names none.
 */
namespace Calmeria.Cargo
{
    public enum TypeOfTransferToMark
    {
        Absence         = 1,
        Production      = 2,
        Mustering       = 3
    }
}
