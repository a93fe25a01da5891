/*
 * Group type selector, Reports (0) or All (1), using implicit values.
 */
namespace Calmeria.Cargo.Enhet
{
    public enum GroupType
    {
        Reports,
        All
    }
}
