/*
 * Active is 0, the default value, and Historical is 1.
 */
namespace Calmeria.Cargo
{
    public enum SickLeaveIncindentState
    {
        Active,
        Historical
    }
}
