/*
 * Left or right alignment for a registration block, fixed as 0 and 1.
 */
namespace Calmeria.Cargo.DataCollection
{
    public enum RegistrationBlockAlignmentEnum
    {
        Left = 0,
        Right = 1
    }
}
