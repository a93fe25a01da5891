/*
 * Export progress states in order, pending, processing and exported, numbered 0 to 2.
 */
namespace Calmeria.Cargo.Integration
{
    public enum ExportStatusEnum
    {
        Pending = 0,
        Processing = 1,
        Exported = 2
    }
}
