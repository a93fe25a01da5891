/*
 * Numbers the violation kinds, with None at zero as the default.
 */
namespace Calmeria.Cargo
{
    public enum AMLViolationType
    {
        None = 0,
        WorkHours = 1,
        Overtime = 2,
        RestingTime = 3
    }
    
}
