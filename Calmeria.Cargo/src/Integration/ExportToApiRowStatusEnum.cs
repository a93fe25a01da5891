/*
 * States of an API export row, from New at 0 up to DismissedByUser at 5.
 */
namespace Calmeria.Cargo.Integration
{
    public enum ExportToApiRowStatusEnum
    {
        New = 0,
        Sent = 1,
        SendingFailed = 2,
        RejectedByExternalSystem = 3,
        AcceptedByExternalSystem = 4,
        DismissedByUser = 5
    }
}
