/*
 * Manages an employee's registered children and the sick-child allowance derived from them, on top
 * of EmployeeChildrenSqlDb. Each public method forwards to an internal overload with a null
 * transaction. An internal overload either joins the caller's transaction or owns one, which it
 * aborts on failure and finalizes in its finally block. Saving replaces the employee's whole child
 * set and then writes an audit entry comparing the old and new lists. CalculateSickChildSums turns
 * a child list and absence-check limits into a day count, either for one list or, in
 * RecalculateSickChild, for every employee in calculated mode.
 */
#nullable enable
using System;
using System.Collections.Generic;
using System.Linq;
using log4net;
using SupportLibrary.Data;
using SupportLibrary.Exceptions;
using SupportLibrary.Extensions;
using SupportLibrary.Helpers;
using SupportLibrary.Logging;
using Calmeria.Cargo;
using Calmeria.Cargo.AbsenceCheck;
using Calmeria.Cargo.Ansatt;
using Calmeria.Cargo.AuditLog;
using Calmeria.Cargo.Felles;
using Calmeria.DataAccess.Ansatt;
using Calmeria.Service.AuditLog;
using static Calmeria.Cargo.AuditLog.AuditChangeExtensions;

namespace Calmeria.Service.Ansatt;

public class EmployeeChildrenService : AbstractService
{
    private static readonly ITraceLog Log = LogHelper.GetTraceLogger(typeof(EmployeeChildrenService));
    private readonly EmployeeChildrenSqlDb _db;
    /// <summary>
    /// Created inline rather than passed to a constructor, and read only by
    /// CalculateSickChildCount.
    /// </summary>
    private readonly FravaersSjekkService _absenceCheckService = new();

    public EmployeeChildrenService() : this(new EmployeeChildrenSqlDb())
    {
    }

    public EmployeeChildrenService(EmployeeChildrenSqlDb db)
    {
        _db = db;
    }

    public List<EmployeeChildrenCargo> ListEmployeeChildrens(int? employeeId)
    {
        return ListEmployeeChildrens(employeeId, null);
    }

    /// <summary>
    /// A null employeeId is passed straight to the data layer; RecalculateSickChild calls it this
    /// way and groups the result by EmployeeId. When transaction is null, this method owns t and
    /// ends it itself.
    /// </summary>
    internal List<EmployeeChildrenCargo> ListEmployeeChildrens(int? employeeId, ITransactionHelper? transaction)
    {
        Log.TraceEntry(employeeId, transaction);
        var t = DataHelper.GetTransactionObject(transaction);
        try
        {
            var returnValue = _db.ListEmployeeChildrens(employeeId, t);
            Log.TraceExit(returnValue);
            return returnValue;
        }
        catch (Exception ex)
        {
            Log.TraceCatch(ex);
            if (transaction == null) t.Abort();

            throw;
        }
        finally
        {
            if (transaction == null)
                t.FinalizeTransaction();
        }
    }

    public void SaveEmployeeChildrens(int employeeId, RelationCargoList<EmployeeChildrenCargo> list)
    {
        SaveEmployeeChildrens(employeeId, list, null);
    }

    /// <summary>
    /// Replaces the employee's stored children with the non-deleted entries of cargo, then logs the
    /// difference. The duplicate-name check covers every entry, including ones marked deleted, and
    /// throws before any database call.
    /// </summary>
    internal void SaveEmployeeChildrens(int employeeId, RelationCargoList<EmployeeChildrenCargo> cargo, ITransactionHelper? transaction)
    {
        Log.TraceEntry(employeeId, cargo, transaction);
        var t = DataHelper.GetTransactionObject(transaction);
        try
        {
            // The int.MinValue sentinel saves nothing; an owned transaction is still finalized.
            if (employeeId == int.MinValue) return;
            // Check for duplicate child names
            var seenChildNames = new HashSet<string>();
            foreach (var child in cargo)
                if (!seenChildNames.Add(child.ChildName))
                    throw new WinTidApplicationException("Duplicate child name found: " + child.ChildName)
                    {
                        ResourceName = "DuplicateChildNamesNotAllowed"
                    };

            // Read before the delete so the audit step can compare what was stored with the new
            // list; after the delete this would come back empty.
            var originalChildrens = _db.ListEmployeeChildrens(employeeId, t);
            // Every row for the employee is removed and only non-deleted entries are re-added, so
            // children left out of cargo disappear as well as those marked deleted.
            _db.DeleteEmployeeChildren(employeeId, t);

            foreach (var child in cargo)
                if (!child.IsDeleted)
                    _db.AddEmployeeChildren(employeeId, child, t);

            // Save audit log entries
            SaveEmployeeChildrenAuditLogChanges(employeeId, originalChildrens, cargo, t);
            Log.TraceExit();
        }
        catch (Exception ex)
        {
            Log.TraceCatch(ex);
            if (transaction == null) t.Abort();

            throw;
        }
        finally
        {
            if (transaction == null)
                t.FinalizeTransaction();
        }
    }

    public void DeleteEmployeeChildren(int employeeId)
    {
        DeleteEmployeeChildren(employeeId, null);
    }

    internal void DeleteEmployeeChildren(int employeeId, ITransactionHelper? transaction)
    {
        Log.TraceEntry(employeeId, transaction);
        var t = DataHelper.GetTransactionObject(transaction);
        try
        {
            // The int.MinValue sentinel deletes nothing; an owned transaction is still finalized.
            if (employeeId == int.MinValue) return;
            _db.DeleteEmployeeChildren(employeeId, t);
            Log.TraceExit();
        }
        catch (Exception ex)
        {
            Log.TraceCatch(ex);
            if (transaction == null) t.Abort();

            throw;
        }
        finally
        {
            if (transaction == null)
                t.FinalizeTransaction();
        }
    }

    public int? CalculateSickChildCount(RelationCargoList<EmployeeChildrenCargo> empChildren, bool soleCustody)
    {
        return CalculateSickChildCount(empChildren, soleCustody, null);
    }

    /// <summary>
    /// Reads the absence-check limits for FravaerKonstanter.CONST_STANDARD_EGENMELDING inside
    /// DataHelper.TransactionWrapper and stores the sum in the captured calculatedSum, which is
    /// returned once the wrapper returns. Ending the transaction is left to the wrapper, so the
    /// catch only logs and rethrows.
    /// </summary>
    internal int? CalculateSickChildCount(RelationCargoList<EmployeeChildrenCargo> empChildren, bool soleCustody, ITransactionHelper? transaction)
    {
        Log.TraceEntry(empChildren, soleCustody, transaction);
        int? calculatedSum = null;
        try
        {
            DataHelper.TransactionWrapper(transaction,
                t =>
                {
                    var absenceCheckCargo =
                        _absenceCheckService.HentFravaersSjekk(FravaerKonstanter.CONST_STANDARD_EGENMELDING, t);
                    calculatedSum = CalculateSickChildSums(empChildren, soleCustody, absenceCheckCargo);
                }
            );

            Log.TraceExit(calculatedSum);
            return calculatedSum;
        }
        catch (Exception ex)
        {
            Log.TraceCatch(ex);
            throw;
        }
    }

    /// <summary>
    /// Counts children whose age is at most 12, or at most 18 when ChildChronicIllness is set.
    /// Deleted entries and birth years after the current year are skipped. The count chooses the
    /// one-, two- or more-than-two-children limit, each counted chronically ill child adds 10, and
    /// sole custody doubles the total. Example: two counted children, one chronic, with
    /// CalculatedTwoChildren at 15 gives 15 + 10 = 25, or 50 with sole custody.
    /// </summary>
    internal int? CalculateSickChildSums(RelationCargoList<EmployeeChildrenCargo> empChildren, bool soleCustody, AbsenceCheckCargo absenceCheck)
    {
        var currentDate = TimeProvider.CurrentTime.Today();
        int? calculatedSum = null;
        // Age is the current year minus the birth year, so birthdays are ignored and a child
        // counts through the whole calendar year of turning 12 or 18.
        var cargoList =
            empChildren.Where(x =>
                !x.IsDeleted && x.ChildBirthYear <= currentDate.Year &&
                (currentDate.Year - x.ChildBirthYear <= 12 ||
                 (x.ChildChronicIllness && !(currentDate.Year - x.ChildBirthYear > 18)))
            );
        // No qualifying child gives null, not zero. A null limit from absenceCheck also stays null
        // through the additions and the doubling.
        if (cargoList.Count() == 0) return null;
        if (cargoList.Count() == 1) calculatedSum = absenceCheck.CalculatedOneChild;
        if (cargoList.Count() == 2) calculatedSum = absenceCheck.CalculatedTwoChildren;
        if (cargoList.Count() > 2) calculatedSum = absenceCheck.CalculatedMoreThanTwoChildren;
        foreach (var child in cargoList.Where(x => x.ChildChronicIllness).ToList())
            calculatedSum = calculatedSum == null ? null : calculatedSum + 10;

        if (soleCustody)
            calculatedSum = calculatedSum == null ? null : calculatedSum * 2;

        Log.TraceExit(calculatedSum);
        return calculatedSum;
    }

    public void RecalculateSickChild(AbsenceCheckCargo absenceCheckCargo)
    {
        RecalculateSickChild(absenceCheckCargo, null);
    }

    /// <summary>
    /// Recomputes SickChildDays for every employee in Calculated mode, using the given limits
    /// instead of reading them, and writes the results in batches. Employees in that mode who have
    /// no children keep their current value but are still passed to the batch update. It returns
    /// before writing when there are no such employees or no children at all; the finally block
    /// still ends an owned transaction.
    /// </summary>
    internal void RecalculateSickChild(AbsenceCheckCargo absenceCheckCargo, ITransactionHelper? transaction)
    {
        Log.TraceEntry(absenceCheckCargo, transaction);
        var t = DataHelper.GetTransactionObject(transaction);
        var employeeService = new EmployeeService();
        try
        {
            var employeeCargos = employeeService.ListEmployees(t);
            var allEmployeesWithSickChild =
                employeeCargos.Where(x => x.SickChildCountedInHours == SickChildCountedInHoursEnum.Calculated);
            if (!allEmployeesWithSickChild.Any())
                return;
            var children = ListEmployeeChildrens(null, t);
            if (children.Count == 0) return;
            var childrenDictionary = children.GroupBy(x => x.EmployeeId)
                .ToDictionary(y => y.Key, y => y.ToList());

            allEmployeesWithSickChild.ToList().ForEach(emp =>
            {
                if (childrenDictionary.TryGetValue(emp.EmployeeId, out var list))
                {
                    var value = CalculateSickChildSums(new RelationCargoList<EmployeeChildrenCargo>(list),
                        emp.SoleCustody, absenceCheckCargo);
                    emp.SickChildDays = value;
                }
            });
            int maxIterationSize = 30;
            foreach (var batch in allEmployeesWithSickChild.Batch(maxIterationSize))
                _db.BatchUpdateEmployeeSickChildDays(batch, t);
        }
        catch (Exception ex)
        {
            Log.TraceCatch(ex);
            if (transaction == null) t.Abort();

            throw;
        }
        finally
        {
            if (transaction == null)
                t.FinalizeTransaction();
        }
    }

    /// <summary>
    /// Compares the stored children with the submitted list as given, including entries marked
    /// deleted, and saves one audit entry for the employee through t, the transaction that also
    /// carries the child-row writes.
    /// </summary>
    private void SaveEmployeeChildrenAuditLogChanges(int employeeId, List<EmployeeChildrenCargo> original, RelationCargoList<EmployeeChildrenCargo> cargo, ITransactionHelper t)
    {
        // A null original list is compared as an empty one.
        var originalList = original ?? new List<EmployeeChildrenCargo>();
        var currentList = new List<EmployeeChildrenCargo>(cargo) ?? new List<EmployeeChildrenCargo>();
        // The three keys tag updated, created and deleted children, and first name, last name and
        // social security number are set as always included.
        var options = new AuditListChangeOptions(
            AuditLogDataKey.EmployeeChildUpdated,
            AuditLogDataKey.EmployeeChildCreated,
            AuditLogDataKey.EmployeeChildDeleted)
        {
            AuditKeysToAlwaysInclude =
            [
                AuditLogDataKey.FirstName,
                AuditLogDataKey.LastName,
                AuditLogDataKey.SocialSecurityNumber
            ]
        };
        var changedData = originalList.GetAuditChangesForList(currentList, options);

        var alService = new AuditLogService();
        var auditLogCargo =
            AuditLogService.CreateAuditLogEntry(AuditIdentity.FromEmployee(employeeId),
                AuditEventType.EmployeeChildrenChanged,
                changedData);

        alService.SaveNewLogEntry(auditLogCargo, t);
    }
}
