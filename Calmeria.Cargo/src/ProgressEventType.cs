/*
 * Six progress event kinds with implicit values 0 to 5.
 */
namespace Calmeria.Cargo
{
    public enum ProgressEventType
    {
        FinishedOnePart,
        Info,
        FinishedCompletely,
        FailedCompletely,
        FailedOnePart,
        InternalInfo
    }
}
