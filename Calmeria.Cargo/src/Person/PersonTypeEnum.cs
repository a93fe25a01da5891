namespace Calmeria.Cargo.Person
{
    /// <summary>
    /// A person (Employee) in WinTid is a association of three key data types
    /// 1) User (Bruker) in the package manager/database server
    /// 2) Employee/"Stemplingsnr" as appears throughout WinTid and Employee App
    /// 3) Login/user ID used to access either WinTid or WinTid Manager
    /// This type sets which are in use.
    /// </summary>
    public enum PersonTypeEnum
    {
        // 0 = No WinTid or WinTidManager access, i.e. only stempler/employee to show in pay rolls and which used terminals
        EmployeeWhoUsesOnlyRegisteredTerminal = 0,
        // 1 = WinTid access with Min tid (Qu-app) but no WinTid Manager access
        EmployeeWithAccessToMinTid = 1,
        // 2 = WinTid Manager access = Dashboard, but no WinTid access (no Min Tid)
        EmployeeAndManagerWithAccessToDashboard = 2,
        // 3 = WinTid access (Min tid) + WinTid Manager access = dashboard (i.e. person is manager with WinTid and WinTid Manager access)
        EmployeeAndManagerWithAccessToDashboardAndMinTid = 3,
        // 4 = Manager only with no stempling relations/is not employee with his own results in WinTid - only has login/userid to check directs reports results
        Manager = 4,
        // 5 = Not an employee - dummy (system entry) for password reminder management (which uses a fixed id).
        ManagerNotEmpolyed = 5,
    }
}
