/*
 * Export file actions, fixed as 0 for overwrite, 1 for append and 2 for abort.
 */
namespace Calmeria.Cargo.Integration
{
    public enum ExportFileActionEnum
    {
        Overwrite = 0,
        Append = 1,
        Abort = 2
    }
}
