/*
 * Related XML node kinds with fixed values 1001 to 1003.
 */
namespace Calmeria.Cargo.Integration
{
    public enum XMLRelatedNodesEnum
    {
        Generic = 1001,
        Date = 1002,
        SYSTEM = 1003
    }
}
