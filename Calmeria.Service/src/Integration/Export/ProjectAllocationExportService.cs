/*
 * Wraps ProjectAllocationExportSqlDB for allocated-hours export rows. It lists the rows tied to an
 * export info id, lists rows with an optional export info id filter, and inserts one row. Each
 * public method calls an internal overload with a null transaction. That overload gets a
 * transaction object from DataHelper and, only when it created the unit of work, aborts it on
 * failure and finalizes it in a finally block. When a caller passes its own transaction, nothing
 * here aborts or finalizes it, so several of these calls can run inside one caller-controlled unit
 * of work.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

using SupportLibrary.Data;
using SupportLibrary.Logging;

using Calmeria.Cargo.Integration;
using Calmeria.Cargo.Integration.Export;
using Calmeria.DataAccess.Integration;

namespace Calmeria.Service.Integration.Export;

public class ProjectAllocationExportService : AbstractService
{
    public ProjectAllocationExportService()
    {
        Log.TraceEntry();
        // _sqlDb is static, so constructing any instance replaces the accessor used by all
        // instances.
        _sqlDb = new ProjectAllocationExportSqlDB();
        Log.TraceExit();
    }

    public List<ProjectAllocationExportCargo> GetExportedProjectAllocationByExportInfoId(long exportInfoId)
    {
        return GetExportedProjectAllocationByExportInfoId(exportInfoId, null);
    }

    /// <summary>
    /// Joins the caller's transaction when one is given; otherwise this method opens and closes its
    /// own.
    /// </summary>
    internal List<ProjectAllocationExportCargo> GetExportedProjectAllocationByExportInfoId(long exportInfoId, ITransactionHelper transaction)
    {
        Log.TraceEntry(exportInfoId, transaction);

        List<ProjectAllocationExportCargo> projectAllocationExportCargoList;

        ITransactionHelper transObj = DataHelper.GetTransactionObject(transaction);

        try
        {
            projectAllocationExportCargoList = _sqlDb.GetExportedProjectAllocationByExportInfoId(exportInfoId, transObj);
        }
        catch (Exception f)
        {
            Log.TraceCatch("Error occurred while retrieving allocated hours export data", f);

            // Abort is called only for a transaction this method owns, and FinalizeTransaction
            // still runs afterwards in the finally block.
            if (transaction == null)
            {
                transObj.Abort();
            }
            // A bare throw keeps the original exception and stack trace for the caller.
            throw;
        }
        finally
        {
            if (transaction == null)
            {
                transObj.FinalizeTransaction();
            }
        }

        Log.TraceExit(projectAllocationExportCargoList);

        return projectAllocationExportCargoList;
    }

    /// <summary>
    /// expInfoId defaults to null and is passed unchanged to the data layer, which decides what an
    /// absent filter returns.
    /// </summary>
    public List<ProjectAllocationExportCargo> GetAllocatedHoursExportDataList(long? expInfoId = null)
    {
        return GetAllocatedHoursExportDataList(null, expInfoId);
    }

    /// <summary>
    /// The transaction comes first here so that the optional expInfoId can stay last.
    /// </summary>
    internal List<ProjectAllocationExportCargo> GetAllocatedHoursExportDataList(ITransactionHelper transaction, long? expInfoId = null)
    {
        Log.TraceEntry(transaction, expInfoId);

        List<ProjectAllocationExportCargo> projectAllocationExportCargoList;

        ITransactionHelper transObj = DataHelper.GetTransactionObject(transaction);

        try
        {
            // Argument order flips again for the data layer call, with the transaction before the
            // filter.
            projectAllocationExportCargoList = _sqlDb.GetAllocatedHoursExportDataList(transObj, expInfoId);
        }
        catch (Exception f)
        {
            Log.TraceCatch("Error occurred while retrieving allocated hours export data", f);

            if (transaction == null)
            {
                transObj.Abort();
            }
            throw;
        }
        finally
        {
            if (transaction == null)
            {
                transObj.FinalizeTransaction();
            }
        }

        Log.TraceExit(projectAllocationExportCargoList);

        return projectAllocationExportCargoList;
    }

    public void SaveAllocatedHoursExportData(ProjectAllocationExportCargo cargo)
    {
        SaveAllocatedHoursExportData(cargo, null);
    }

    /// <summary>
    /// Inserts a single row and returns nothing, so any failure reaches the caller only as the
    /// rethrown exception.
    /// </summary>
    internal void SaveAllocatedHoursExportData(ProjectAllocationExportCargo cargo, ITransactionHelper transaction)
    {
        Log.TraceEntry(cargo, transaction);

        ITransactionHelper transObj = DataHelper.GetTransactionObject(transaction);

        try
        {
            _sqlDb.SaveAllocatedHoursExportData(cargo, transObj);
        }
        catch (Exception f)
        {
            // The message labels PositionId as the employee and adds JobId, formatting the id with
            // the invariant culture.
            Log.TraceCatch(
                "Error occurred while inserting allocated hours export data for employee: " + cargo.PositionId.ToString(CultureInfo.InvariantCulture) + " and jobNr: " + cargo.JobId,
                f);

            if (transaction == null)
            {
                transObj.Abort();
            }

            throw;
        }
        finally
        {
            if (transaction == null)
            {
                transObj.FinalizeTransaction();
            }
        }

        Log.TraceExit();
    }

    /// <summary>
    /// Static and shared by all instances; its value is the accessor created by the most recent
    /// constructor call.
    /// </summary>
    private static ProjectAllocationExportSqlDB _sqlDb;

    private static readonly ITraceLog Log = LogHelper.GetTraceLogger(typeof(ProjectAllocationExportService));
}
