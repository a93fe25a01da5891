/*
 * Export info types, where ProjectAllocation at 0 is the only member.
 */
namespace Calmeria.Cargo.Integration
{
    public enum ExportInfoTypeEnum
    {
        ProjectAllocation = 0
    }
}
