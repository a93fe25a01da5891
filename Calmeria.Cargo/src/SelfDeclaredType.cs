/*
 * Three kinds with implicit values 0 to 2; None is last, not the default.
 */
namespace Calmeria.Cargo
{
    public enum SelfDeclaredType
    {
        Calculated,
        Historical,
        None
    }
}
