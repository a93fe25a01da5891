/*
 * Wraps ProjectAllocationDayExportSqlDB calls that read, insert and update a project allocation
 * day export record, adding trace logging and transaction handling to each. Each public method
 * forwards to an internal overload with a null transaction. The internal overload gets a
 * transaction object from DataHelper. Only when the caller gave none does it abort that object on
 * failure and finalize it afterwards. A transaction supplied by the caller is passed through
 * untouched, so several calls can share one unit of work and the caller decides its outcome.
 */
using System;
using System.Globalization;

using SupportLibrary.Data;
using SupportLibrary.Logging;

using Calmeria.Cargo.Integration;
using Calmeria.Cargo.Integration.Export;
using Calmeria.DataAccess.Integration;

namespace Calmeria.Service.Integration.Export;

public class ProjectAllocationDayExportService : AbstractService
{
    public ProjectAllocationDayExportService()
    {
        Log.TraceEntry();
        // _sqlDb is static, so each new instance replaces the accessor shared by every object of
        // this class.
        _sqlDb = new ProjectAllocationDayExportSqlDB();
        Log.TraceExit();
    }

    public ProjectAllocationDayExportCargo GetProjectAllocationDayExportByExpInfoId(long expInfoId)
    {
        return GetProjectAllocationDayExportByExpInfoId(expInfoId, null);
    }

    /// <summary>
    /// Callers that already hold a transaction use this overload, so the read joins their unit of
    /// work and they keep control of commit or abort.
    /// </summary>
    internal ProjectAllocationDayExportCargo GetProjectAllocationDayExportByExpInfoId(long expInfoId, ITransactionHelper transaction)
    {
        Log.TraceEntry(expInfoId, transaction);

        ProjectAllocationDayExportCargo projectAllocationDayExportCargo;

        // When transaction is null, transObj is owned by this method, and the ownership checks
        // below test the parameter, not transObj.
        ITransactionHelper transObj = DataHelper.GetTransactionObject(transaction);

        try
        {
            projectAllocationDayExportCargo = _sqlDb.GetProjectAllocationDayExportByExpInfoId(expInfoId, transObj);
        }
        catch (Exception f)
        {
            Log.TraceCatch("Error occurred while retrieving project allocation day export data", f);

            // With no caller transaction, Abort runs here, and the finally block then still calls
            // FinalizeTransaction.
            if (transaction == null)
            {
                transObj.Abort();
            }
            // A bare throw rethrows the original exception with its stack trace intact.
            throw;
        }
        finally
        {
            if (transaction == null)
            {
                transObj.FinalizeTransaction();
            }
        }

        Log.TraceExit(projectAllocationDayExportCargo);

        return projectAllocationDayExportCargo;
    }

    public void SaveProjectAllocationDayExportData(ProjectAllocationDayExportCargo cargo)
    {
        SaveProjectAllocationDayExportData(cargo, null);
    }

    /// <summary>
    /// Uses the same ownership rule as the read: a caller-supplied transaction is neither aborted
    /// nor finalized here.
    /// </summary>
    internal void SaveProjectAllocationDayExportData(ProjectAllocationDayExportCargo cargo, ITransactionHelper transaction)
    {
        Log.TraceEntry(cargo, transaction);

        ITransactionHelper transObj = DataHelper.GetTransactionObject(transaction);

        try
        {
            _sqlDb.SaveProjectAllocationDayExportData(cargo, transObj);
        }
        catch (Exception f)
        {
            // The invariant culture keeps the logged date independent of the server's regional
            // settings.
            Log.TraceCatch(
                "Error occurred while inserting project allocation day export data on: " + cargo.ProjectAllocationDate.ToString(CultureInfo.InvariantCulture) + " and dayStatus: " + cargo.DayStatus,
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

    public void UpdateProjectAllocationDayExportData(ProjectAllocationDayExportCargo cargo)
    {
        UpdateProjectAllocationDayExportData(cargo, null);
    }

    internal void UpdateProjectAllocationDayExportData(ProjectAllocationDayExportCargo cargo, ITransactionHelper transaction)
    {
        Log.TraceEntry(cargo, transaction);

        ITransactionHelper transObj = DataHelper.GetTransactionObject(transaction);

        try
        {
            _sqlDb.UpdateProjectAllocationDayExportData(cargo, transObj);
        }
        catch (Exception f)
        {
            // The record Id identifies which row failed to update.
            Log.TraceCatch("Error occurred while updating project allocation day export data for id: " + cargo.Id.ToString(CultureInfo.InvariantCulture), f);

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
    /// This field is static and reassigned by every constructor, so all instances use whichever
    /// accessor was set last.
    /// </summary>
    private static ProjectAllocationDayExportSqlDB _sqlDb;

    private static readonly ITraceLog Log = LogHelper.GetTraceLogger(typeof(ProjectAllocationDayExportService));
}
