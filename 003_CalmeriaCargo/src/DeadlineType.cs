namespace Calmeria.Cargo
{
    /// <summary>
    /// Starts at 1; default(DeadlineType) equals neither member.
    /// </summary>
    public enum DeadlineType
    {
        EmployeeApproval = 1,
        ManagerApproval = 2,
        EmployeeReminder = 5,
        Godkjenningsfrist = 6,
        Lønnskjøring = 7,
        Management = 8,
        Safias = 9,
        SainDeadlineSetStatus = 10,
        Økonomi = 11,
    }
}
