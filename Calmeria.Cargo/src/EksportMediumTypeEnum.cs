/*
 * Three export media numbered 0 to 2; ASCII is the default.
 */
namespace Calmeria.Cargo
{
    public enum EksportMediumTypeEnum
    {
        ASCII = 0,
        Database = 1,
        XML = 2,
    }
}
