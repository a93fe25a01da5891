/*
 * Event data for an employee import: the handled employees keyed by an integer, plus a flag for
 * sending ownerless-data emails.
 */
using Calmeria.Cargo.Ansatt;
using System;
using System.Collections.Generic;

namespace Calmeria.Service.Integration.Import.Employee;

[Serializable]
public class EmployeeImportEventArgs : EventArgs
{
    public Dictionary<int, EmployeeCargo> EmployeesHandledMap { get; set; }

    public bool ShouldSendOwnerlessDataEmails { get; set; }
}
