/*
 * Export field adjustment with Right as 0, the reverse of RegistrationBlockAlignmentEnum.
 */
namespace Calmeria.Cargo.Integration
{
    public enum ExportSetupAdjustmentEnum
    {
        Right = 0,
        Left = 1
    }
}
