namespace Calmeria.Cargo
{
    /// <summary>
    /// Implicit values 0 to 5; the order mixes success, info and failure.
    /// </summary>
    public enum ProgressEventType
    {
        FinishedOnePart,
        Info,
        FinishedCompletely,
        FailedCompletely,
        FailedOnePart,
        InternalInfo,
        EmployeeListResult = 6,
        Error = 7,
        ProcessEmployees = 8,
        Progress = 9,
        Running = 10,
    }
}
