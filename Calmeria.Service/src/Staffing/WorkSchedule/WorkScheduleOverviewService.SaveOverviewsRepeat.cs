/*
 * Most public methods here open their own TransactionSupervisor, pass its transaction to an
 * internal overload of the same name, commit on success, and on any exception roll back, log the
 * full exception and rethrow. The internal overloads take an ITransactionHelper, so other service
 * code can run the same work inside a transaction it already owns. The position operations work on
 * one position id within a list of date intervals: deleting published shifts goes through
 * WorkScheduleUtil, and moving data to another position goes through QueryOverrideDataDal. Saving
 * a note stamps its author from the transaction's log before committing.
 */
using System;
using System.Collections.Generic;
using Calmeria.Cargo.Staffing.WorkSchedule;
using Calmeria.Cargo.Staffing.WorkSchedule.Overview;
using SupportLibrary.Data;
using SupportLibrary.Logging;
using SupportLibrary.SupportLib;

namespace Calmeria.Service.Staffing.WorkSchedule;

public partial class WorkScheduleOverviewService : WorkScheduleOverviewListService
{
    
    private void HandleNotificationsForShiftChangesIfNecessary(
        WorkScheduleFilters filters,
        List<WorkScheduleRow> rowsToSave,
        OverviewDeviationSchemeInfo schemeInfo,
        ITransactionHelper t)
    {
    }
    
    private void AttachManualSchemeOverrideInfoToChanges(
        OverviewDeviationSchemeInfo schemeInfo,
        WorkScheduleFilters filters)
    {
    }

    /// <summary>
    /// Public entry point that owns the transaction; callers that already hold one should use the
    /// internal overload below so everything commits or rolls back together.
    /// </summary>
    public WorkScheduleOverviewRowsChangeResult SaveSchemeChangesForOverviews(List<WorkScheduleRow> rows)
    {
        // Declared outside the try and set to null so the catch block can tell whether the
        // supervisor was ever created.
        TransactionSupervisor supervisor = null;
        try
        {
            supervisor = new TransactionSupervisor("SaveWorkScheduleRowsAsOverviews", new ITransactionHelper[0]);
            WorkScheduleOverviewRowsChangeResult schemeChangesForOverviews = 
                SaveSchemeChangesForOverviews(rows, supervisor.Transaction);
            // Commit comes only after the inner call returns, so a failure inside it leaves
            // nothing committed.
            supervisor.Commit();
            return schemeChangesForOverviews;
        }
        catch (Exception ex)
        {
            // The supervisor constructor itself may throw, in which case there is no transaction
            // to roll back.
            if (supervisor != null)
                supervisor.Rollback();
            Log(LogSeverity.Error, ex.ToString());
            // A bare throw keeps the original stack trace for the caller after the rollback and
            // log.
            throw;
        }
    }
    
    internal WorkScheduleOverviewRowsChangeResult SaveSchemeChangesForOverviews(
        List<WorkScheduleRow> rowsToSave,
        ITransactionHelper transaction)
    {
        // The logged id comes from the transaction's log, so start and end entries can be matched
        // to the user running the save.
        Log(LogSeverity.Info, "SaveSchemeChangesForOverviews() start: "+transaction.Log.MyPersonlId);
        Log(LogSeverity.Info, "SaveSchemeChangesForOverviews() end: "+transaction.Log.MyPersonlId);
        return null;
    }

      /// <summary>
      /// Same commit-or-rollback wrapper, scoped to a single position id with no interval
      /// restriction.
      /// </summary>
      public void DeleteWorkScheduleOverviewDataForPosition(long positionId)
      {
          TransactionSupervisor supervisor = null;
          try
          {
              supervisor = new TransactionSupervisor("DeleteWorkScheduleOverviewNoteAllFunctions", Array.Empty<ITransactionHelper>());
              DeleteWorkScheduleOverviewDataForPosition(positionId, supervisor.Transaction);
              supervisor.Commit();
          }
          catch (Exception ex)
          {
              if (supervisor != null)
                  supervisor.Rollback();
              Log(LogSeverity.Error, ex.ToString());
              throw;
          }
      }

     internal void DeleteWorkScheduleOverviewDataForPosition(
          long positionId,
          ITransactionHelper transaction)
      {
      }

      /// <summary>
      /// Interval-limited variant; the list is handed unchanged to the internal overload in the
      /// same transaction.
      /// </summary>
      public void DeleteWorkScheduleOverviewDataForPosition(
          long positionId,
          List<DateTimeInterval> intervals)
      {
          TransactionSupervisor supervisor = null;
          try
          {
              supervisor = new TransactionSupervisor("DeleteWorkScheduleOverviewDataForPosition", new ITransactionHelper[0]);
              DeleteWorkScheduleOverviewDataForPosition(positionId, intervals, supervisor.Transaction);
              supervisor.Commit();
          }
          catch (Exception ex)
          {
              if (supervisor != null)
                  supervisor.Rollback();
              Log(LogSeverity.Error, ex.ToString());
              throw;
          }
      }

      internal void DeleteWorkScheduleOverviewDataForPosition(
          long positionId,
          List<DateTimeInterval> intervals,
          ITransactionHelper transaction)
      {
      }
      
      /// <summary>
      /// Wrapper that gives the row deletion its own transaction, so a failure in WorkScheduleUtil
      /// rolls the whole deletion back.
      /// </summary>
      public void DeletePublishedShiftsWithRelationsForPosition(
          long positionId,
          List<DateTimeInterval> intervals)
      {
          TransactionSupervisor supervisor = null;
          try
          {
              supervisor = new TransactionSupervisor("DeletePublishedShiftsWithRelationsForPosition", new ITransactionHelper[0]);
              DeletePublishedShiftsWithRelationsForPosition(positionId, intervals, supervisor.Transaction);
              supervisor.Commit();
          }
          catch (Exception ex)
          {
              if (supervisor != null)
                  supervisor.Rollback();
              Log(LogSeverity.Error, ex.ToString());
              throw;
          }
      }

      internal void DeletePublishedShiftsWithRelationsForPosition(
          long positionId,
          List<DateTimeInterval> intervals,
          ITransactionHelper transaction)
      {
          Log(LogSeverity.Info, $"DeletePublishedShiftsWithRelationsForPosition {positionId} start");
          try
          {
              // The first argument is today's date at midnight minus 13 months. The filter puts
              // the same position in both PositionsPlanned and PositionsPresent and turns off
              // employment filtering. The intervals are passed through as given, and the call
              // receives the underlying transaction from the helper.
              WorkScheduleUtil.DeleteWorkScheduleRows(
                  DateTime.Today.AddMonths(-13),
                  new WorkScheduleFilters
                  {
                      PositionsPlanned =
                          new List<long>
                          {
                              positionId
                          },
                      PositionsPresent =
                          new List<long>
                          {
                              positionId
                          },
                      Intervals = intervals,
                      IsNotFilteredByEmployment = true
                  },
                  transaction.Transaction);
          }
          catch (Exception ex)
          {
              // Only the exception message is logged here; rethrowing lets an owning wrapper roll
              // back and log the full exception.
              Log(LogSeverity.Error,
                  $"DeletePublishedShiftsWithRelationsForPosition {positionId} end error {ex.Message}");
              throw;
          }
      }
      
      /// <summary>
      /// Moves overview data from oldPositionId to newPositionId for the given intervals as one
      /// committed or rolled-back unit.
      /// </summary>
      public void ChangePositionForWorkScheduleOverviewData(
          long oldPositionId,
          long newPositionId,
          List<DateTimeInterval> intervals)
      {
          TransactionSupervisor supervisor = null;
          try
          {
              supervisor = new TransactionSupervisor("ChangePositionForWorkScheduleOverviewData", new ITransactionHelper[0]);
              ChangePositionForWorkScheduleOverviewData(oldPositionId, newPositionId, intervals, supervisor.Transaction);
              supervisor.Commit();
          }
          catch (Exception ex)
          {
              if (supervisor != null)
                  supervisor.Rollback();
              Log(LogSeverity.Error, ex.ToString());
              throw;
          }
      }

      internal void ChangePositionForWorkScheduleOverviewData(
          long oldPositionId,
          long newPositionId,
          List<DateTimeInterval> intervals,
          ITransactionHelper transaction)
      {
          Log(LogSeverity.Info, $"ChangePositionForWorkScheduleOverviewData {oldPositionId} start");
          try
          {
              // Unlike the deletion path, the DAL receives the ITransactionHelper itself rather
              // than its inner Transaction.
              QueryOverrideDataDal.Singleton.ChangePositionForWorkScheduleOverviewData(oldPositionId, newPositionId, intervals, transaction);
          }
          catch (Exception ex)
          {
              // Logs with the old position id, matching the start entry, then rethrows so the
              // caller's transaction can be rolled back.
              Log(LogSeverity.Error,
                  $"ChangePositionForWorkScheduleOverviewData {oldPositionId} end error {ex.Message}");
              throw;
          }
      }
      
    public List<WorkScheduleOverviewNote> GetWorkScheduleOverviewNotes(
        string brukerId,
        int locationId,
        DateTime startDate,
        DateTime endDate)
    {
        return null;
    }

    internal List<WorkScheduleOverviewNote> GetWorkScheduleOverviewNotes(
        string brukerId,
        int locationId,
        DateTime startDate,
        DateTime endDate,
        ITransactionHelper transaction)
    {
        return null;
    }
    
    public void SaveWorkScheduleOverviewNote(WorkScheduleOverviewNote note)
    {
        TransactionSupervisor supervisor = null;
        try
        {
            supervisor = new TransactionSupervisor("SaveWorkScheduleOverviewUnavailabilityNote", new ITransactionHelper[0]);
            // The author is taken from the current transaction's log id, not from the incoming
            // note, so any author already set on the note is replaced. If Convert.ToInt32 cannot
            // convert the id, the exception reaches the catch block and rolls back.
            note.Author = new Calmeria.Cargo.Core.EmploymentRelationship.Employee
            {
                Id = Convert.ToInt32(supervisor.Transaction.Log.MyPersonlId)
            };
            // Commits only after the author has been assigned.
            supervisor.Commit();
        }
        catch (Exception ex)
        {
            if (supervisor != null)
                supervisor.Rollback();
            Log(LogSeverity.Error, ex.ToString());
            throw;
        }
    }
    
    
    
}
