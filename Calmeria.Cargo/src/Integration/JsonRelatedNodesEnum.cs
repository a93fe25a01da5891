/*
 * Related JSON node kinds, whose only member, Generic, has the value 1500.
 */
namespace Calmeria.Cargo.Integration
{
    public enum JsonRelatedNodesEnum
    {
        Generic = 1500,
    }
}
