/*
 * Three methods numbered 0 to 2; All is 0 and so the default.
 */
namespace Calmeria.Cargo
{
    public enum RegistrationMethodEnum
    {
        All = 0,
        Production = 1,
        ProjectAllocation = 2
    }
}
