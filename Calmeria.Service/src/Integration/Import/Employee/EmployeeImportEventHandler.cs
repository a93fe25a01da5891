/*
 * Event handler signature taking a sender and EmployeeImportEventArgs.
 */
namespace Calmeria.Service.Integration.Import.Employee {
    public delegate void EmployeeImportEventHandler(object sender, EmployeeImportEventArgs e);
}
