/*
 * Display units with explicit values 0 to 2; Hours is the default.
 */
namespace Calmeria.Cargo
{
    public enum VisningsModusEnum
    {
        Hours = 0,
        Days = 1,
        Number = 2
    }
}
