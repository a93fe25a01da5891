namespace Calmeria.Cargo
{
    /// <summary>
    /// Explicit values 0 to 3; HandleJobAddition, as 0, is the default.
    /// </summary>
    public enum JobRequestTypeEnum
    {
        HandleJobAddition = 0,  // WinTid handles the registration of a job addition
        ListPfields = 1,
        ListJobs = 2,
        GetJobInfo = 3,
    }
}
