namespace Calmeria.Cargo
{
    /// <summary>
    /// Values 0 to 7 are combinations; 8 to 19 are unused and partial approval is 20.
    /// </summary>
    public enum ApprovalStatusEnum
    {
        NotApproved = 0,
        Employee = 1,
        EmployeeAndManager = 2,
        EmployeeAndManagerTransferred = 3,
        Manager = 4,
        ManagerAndTransferred = 5,
        Transferred = 6,
        EmployeeAndTransferred = 7,
        IsPartiallyApproved = 20,
        Admin = 21,
        AdminPayroll = 22,
        AnsattLonn = 23,
        Denied = 24,
        EnntattEndretGodkjent = 25,
        EnntattGodkjent = 26,
        ForklaringOverfort = 27,
        ForklaringUnderkjent = 28,
        Ikke = 30,
        LederAvvist = 31,
        LederLonn = 32,
        LederUnderkjent = 33,
        MgrStatistAprroved = 34,
        MgrStatistResidualTransfered = 35,
        Payroll = 36,
        StatistTransferred = 37,
        TransferedSkipsManager = 38,
        UniversitetApprovedOnError = 39,
    }
}
