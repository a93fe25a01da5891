/*
 * Three levels with implicit values 0 to 2; Employee, being 0, is the default.
 */
namespace Calmeria.Cargo
{
    public enum AbsenceConfigurationLevel
    {
        Employee,
        Company,
        System
    }
}
