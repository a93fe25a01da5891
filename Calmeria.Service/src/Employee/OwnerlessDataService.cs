using System;
using System.Collections.Generic;
using System.Linq;
using Calmeria.Cargo.AuditLog;
using Calmeria.Cargo.Employee;
using Calmeria.DataAccess.Employee;
using Calmeria.Service.Ansatt;
using SupportLibrary.Data;
using SupportLibrary.Helpers;
using SupportLibrary.Logging;
using SupportLibrary.SupportLib;

namespace Calmeria.Service.Employee
{
  /// <summary>
  /// Ownerless data is data kept on a position outside the position's own start and end dates, or
  /// on a deleted position. It is listed per position and type, moved to another position or
  /// deleted, on behalf of the identity given.
  /// </summary>
  public class OwnerlessDataService : AbstractService
  {
    private static readonly ITraceLog Log = LogHelper.GetTraceLogger(typeof(OwnerlessDataService));

    private readonly OwnerlessDataSqlDb _db = new OwnerlessDataSqlDb();
    private readonly AuditIdentity _identity;

    public OwnerlessDataService(AuditIdentity identity)
    {
      _identity = identity;
    }

    /// <summary>
    /// The ownerless data of the positions, by position and data type; positions without any are
    /// left out. The listing is the same whatever the options say of the positions' owners.
    /// </summary>
    public Dictionary<long, Dictionary<PositionDataType, List<PositionData>>> ListDataForPositionsInList(List<long> positionIds,
      ITransactionHelper transaction, OwnerlessDataOptions options = null)
    {
      Log.TraceEntry(positionIds, options);
      var result = DataHelper.TransactionWrapper(transaction, t => _db.ListDataForPositionsInList(positionIds, null, t));
      Log.TraceExit(result);
      return result;
    }

    /// <summary>
    /// The employee's positions with the combined date intervals of their ownerless data; null
    /// when the employee is not found.
    /// </summary>
    public EmployeeWithOwnerlessData GetEmployeeWithOwnerlessData(int employeeId, ITransactionHelper transaction)
    {
      Log.TraceEntry(employeeId);
      return DataHelper.TransactionWrapper(transaction, t =>
      {
        var employee = new EmployeeService().GetEmployee(employeeId, t, true);
        if (employee == null)
        {
          return null;
        }

        var data = _db.ListDataForPositionsInList(employee.AllPositionIds, null, t);
        return new EmployeeWithOwnerlessData
        {
          EmployeeId = employeeId,
          Positions = employee.AllPositions.Select(position => new PositionWithOwnerlessData
          {
            PositionId = position.PositionId,
            CorrelationId = position.CorrelationId,
            DateIntervalsWithOwnerlessData = data.ContainsKey(position.PositionId)
              ? DateTimeHelper.ListCombinedIntervals(data[position.PositionId].Values.SelectMany(x => x).Select(x => x.DateInterval))
              : new List<DateTimeInterval>()
          }).ToList()
        };
      });
    }

    /// <summary>
    /// Moves the data of each source position dated inside its intervals to the target position.
    /// </summary>
    public void MoveOwnerlessDataToPosition(Dictionary<long, List<DateTimeInterval>> intervalsByPosition, long targetPositionId, ITransactionHelper transaction)
    {
      Log.TraceEntry(intervalsByPosition, targetPositionId);
      DataHelper.TransactionWrapper(transaction, t =>
      {
        foreach (var source in intervalsByPosition.Where(x => x.Value.Count > 0))
        {
          Log.Info($"{_identity}: moving ownerless data from position {source.Key} to position {targetPositionId}");
          var intervals = source.Value;
          _db.ChangePositionIdForIntervalsOnShiftRequests(source.Key, targetPositionId, intervals, t);
          _db.ChangePositionIdForIntervalsOnShiftReserve(source.Key, targetPositionId, intervals, t);
          _db.ChangePositionIdForIntervalsOnPublishedShifts(source.Key, targetPositionId, intervals, t);
          _db.ChangePositionIdForIntervalsOnRegistrations(source.Key, targetPositionId, intervals, t);
          _db.ChangePositionIdForIntervalsOnDeviationCalendarsHistory(source.Key, targetPositionId, intervals, t);
          _db.ChangePositionIdForIntervalsOnDeviationCalendars(source.Key, targetPositionId, intervals, t);
          _db.ChangePositionIdForIntervalsOnVariableExtras(source.Key, targetPositionId, intervals, t);
          _db.ChangePositionIdForIntervalsOnResultsCorrections(source.Key, targetPositionId, intervals, t);
          _db.ChangePositionIdForIntervalsOnExternalProjectAllocation(source.Key, targetPositionId, intervals, t);
          _db.ChangePositionIdForIntervalsOnExternalProjectAllocationLog(source.Key, targetPositionId, intervals, t);
          _db.ChangePositionIdForIntervalsOnExportProjectAllocation(source.Key, targetPositionId, intervals, t);
          _db.ChangePositionIdForIntervalsOnExportProjectAllocationDay(source.Key, targetPositionId, intervals, t);
          _db.ChangePositionIdForIntervalsOnDailyResults(source.Key, targetPositionId, intervals, t);
        }
      });
      Log.TraceExit();
    }

    /// <summary>
    /// Deletes the data of each position dated inside its intervals; rows that hang on other rows
    /// go before those rows.
    /// </summary>
    public void DeleteImmovableOwnerlessDataForPositions(Dictionary<long, List<DateTimeInterval>> intervalsByPosition, ITransactionHelper transaction)
    {
      Log.TraceEntry(intervalsByPosition);
      DataHelper.TransactionWrapper(transaction, t =>
      {
        foreach (var position in intervalsByPosition.Where(x => x.Value.Count > 0))
        {
          Log.Info($"{_identity}: deleting ownerless data of position {position.Key}");
          var intervals = position.Value;
          _db.DeletePositionDataForIntervalsOnShiftRequests(position.Key, intervals, t);
          _db.DeletePositionDataForIntervalsOnShiftReserve(position.Key, intervals, t);
          _db.UpdatePublishedShiftRemoveSubstitutionsForPositionInIntervals(position.Key, intervals, t);
          _db.DeletePositionDataForIntervalsOnRegistrationsBoundTables(position.Key, intervals, t);
          _db.DeletePositionDataForIntervalsOnRegistrations(position.Key, intervals, t);
          _db.DeletePositionDataForIntervalsOnDeviationCalendarsHistory(position.Key, intervals, t);
          _db.DeletePositionDataForIntervalsOnDeviationCalendars(position.Key, intervals, t);
          _db.DeletePositionDataForIntervalsOnVariableExtras(position.Key, intervals, t);
          _db.DeletePositionDataForIntervalsOnResultsCorrections(position.Key, intervals, t);
          _db.DeletePositionDataForIntervalsOnExternalProjectAllocationLog(position.Key, intervals, t);
          _db.DeletePositionDataForIntervalsOnExternalProjectAllocation(position.Key, intervals, t);
          _db.DeletePositionDataForIntervalsOnExportProjectAllocationDay(position.Key, intervals, t);
          _db.DeletePositionDataForIntervalsOnExportProjectAllocation(position.Key, intervals, t);
          _db.DeletePositionDataForIntervalsOnDailyResults(position.Key, intervals, t);
          _db.DeletePositionDataForIntervalsOnPlannedAbsence(position.Key, intervals, t);
          _db.DeletePositionDataForIntervalsOnCalculatedAbsence(position.Key, intervals, t);
          _db.DeletePositionDataForIntervalsOnAnsattDatoMerknad(position.Key, intervals, t);
          _db.DeletePositionDataForIntervalsOnAnsattDatoJobbsBoundTables(position.Key, intervals, t);
          _db.DeletePositionDataForIntervalsOnAnsattDatoJobb(position.Key, intervals, t);
          _db.DeletePositionDataForIntervalsOnAnsattDato(position.Key, intervals, t);
          _db.DeletePositionDataForIntervalsOnPositionJob(position.Key, intervals, t);
          _db.DeletePositionDataForIntervalsOnSickLeave(position.Key, intervals, t);
        }
      });
      Log.TraceExit();
    }
  }

  /// <summary>
  /// An employee's positions with the ownerless data found on them.
  /// </summary>
  public class EmployeeWithOwnerlessData
  {
    public int EmployeeId { get; set; }
    public List<PositionWithOwnerlessData> Positions { get; set; }
  }

  /// <summary>
  /// A position, its correlation chain and the combined date intervals of its ownerless data.
  /// </summary>
  public class PositionWithOwnerlessData
  {
    public long PositionId { get; set; }
    public string CorrelationId { get; set; }
    public List<DateTimeInterval> DateIntervalsWithOwnerlessData { get; set; }
  }
}
