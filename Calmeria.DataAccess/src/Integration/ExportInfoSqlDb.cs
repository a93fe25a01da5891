/*
 * Reads, inserts and updates rows of the exp_info table, turning fetched rows into ExportInfoCargo
 * objects. Each method builds SQL text with DataHelper.GetParameterName placeholders and binds
 * values through DataHelper.GetParameter under the same names. It then runs the statement through
 * an IDataHelper, inside the caller's ITransactionHelper when one is given. The three read methods
 * wrap the IDataReader in an ExportInfoDataReader and close it in a finally block. Database
 * failures are rethrown as CouldNotFetchDataException or CouldNotSaveDataException carrying the
 * DbException. SaveExportInfo returns the new row's id, which UpdateExportInfo takes to record the
 * success time and status.
 */
using System.Data;
using SupportLibrary.Data;
using SupportLibrary.Exceptions;
using SupportLibrary.Logging;

namespace Calmeria.DataAccess.Integration {
  public class ExportInfoSqlDb : AbstractDataAccess {
    /// <summary>
    /// One trace logger for the class, shared by all instances. Each public method calls TraceEntry
    /// first and TraceExit on its normal return, so a thrown exception leaves no exit trace.
    /// </summary>
    private static readonly ITraceLog Log = LogHelper.GetTraceLogger(typeof(ExportInfoSqlDb));

    /// <summary>
    /// Sets no state of its own; the constructor only traces its entry and exit.
    /// </summary>
    public ExportInfoSqlDb() {
      Log.TraceEntry();
      Log.TraceExit();
    }

    /// <summary>
    /// Returns the single exp_info row for a transfer id. If several rows share the id, only the
    /// first one the reader yields is used, and the query fixes no order among them. If none match,
    /// DataNotFoundException is thrown.
    /// </summary>
    public Cargo.Integration.Export.ExportInfoCargo
        GetExportInfoByTransferId(System.Guid transferId,
                                  ITransactionHelper transaction) {
      Log.TraceEntry(new object[] { transferId, transaction });

      Cargo.Integration.Export.ExportInfoCargo
          result;

      // Declared outside the try so the finally block can close it. It stays null when
      // ExecuteReader throws, which is why the close is guarded.
      IDataReader reader = null;

      IDataHelper helper = DataHelper.GetDataHelperObject();
      // Selects the same six columns in the same order as the other two SELECTs here, and all
      // three feed ExportInfoDataReader, so a change to the column list must be made in every
      // query.
      string sql = "SELECT id,export_type,export_created,export_succeeded,export_status," +
                   "transfer_id " +
                   "FROM exp_info " +
                   "WHERE transfer_id=" + DataHelper.GetParameterName("transferId");

      try {
        string exec = sql;

        // The name given here must equal the one passed to GetParameterName in the SQL text so the
        // value lands on that placeholder.
        IDataParameter[] parameters = new IDataParameter[] {
          DataHelper.GetParameter("transferId", DataHelper.Null2EmptyGuid(transferId))
        };

        // A null transaction picks the overload without one; otherwise the statement runs through
        // the caller's transaction. Every method in this class makes the same choice.
        if (transaction == null) {
          reader = helper.ExecuteReader(CommandType.Text, exec, parameters);
        } else {
          reader = helper.ExecuteReader(transaction, CommandType.Text, exec, parameters);
        }

        // Built before the first Read, but its properties are only read after Read has returned
        // true, so they come from the current row.
        ExportInfoDataReader dataReader = new ExportInfoDataReader(reader);

        if (reader.Read()) {
          result = new Cargo.Integration.Export.
                       ExportInfoCargo(dataReader.Id,
                                       dataReader.ExportInfoType,
                                       dataReader.ExportCreated,
                                       dataReader.ExportSucceeded,
                                       dataReader.ExportStatus,
                                       dataReader.TransferId);
        } else {
          // DataNotFoundException is not a DbException, so the catch below lets it pass unwrapped;
          // the finally block still closes the reader.
          throw new DataNotFoundException("No ExportInfoCargo found with this transfer id. " +
                                            "TransferId = " + transferId.ToString());
        }
      } catch (System.Data.Common.DbException ex) {
        throw new CouldNotFetchDataException("Error occurred while getting the export info list", ex);
      } finally {
        if (reader != null) {
          reader.Close();
        }
      }

      Log.TraceExit(result);

      return result;
    }

    /// <summary>
    /// Returns up to exportCount rows with the given type and status, oldest export_created first,
    /// as a new list that is empty when nothing matches.
    /// </summary>
    public System.Collections.Generic.List<Cargo.Integration.Export.ExportInfoCargo>
        GetExportInfoByTypeAndStatus(int exportInfoType,
                                     int exportStatus,
                                     int exportCount,
                                     ITransactionHelper transaction) {
      Log.TraceEntry(new object[] { exportInfoType, exportStatus, transaction });

      System.Collections.Generic.List<Cargo.Integration.Export.ExportInfoCargo>
          result = new System.Collections.Generic.List
                            <Cargo.Integration.Export.ExportInfoCargo>();

      IDataReader reader = null;

      IDataHelper helper = DataHelper.GetDataHelperObject();
      // The {0} is a format slot, not a bound parameter: string.Format below writes exportCount
      // into the TOP clause as text, so exportCount 50 yields SELECT TOP 50 id,... .
      string sql = "SELECT TOP {0} id,export_type,export_created,export_succeeded,export_status," +
                   "transfer_id " +
                   "FROM exp_info " +
                   "WHERE export_type=" + DataHelper.GetParameterName("exportInfoType") +
                   " and export_status=" + DataHelper.GetParameterName("exportStatus") +
                   " ORDER BY export_created";

      try {
        // Formatting must happen before execution; sending sql as it stands would pass the literal
        // {0} to the database.
        string exec = string.Format(sql, exportCount);

        IDataParameter[] parameters = new IDataParameter[] {
          DataHelper.GetParameter("exportInfoType",
                                  DataHelper.DecimalMin2dcnull(exportInfoType)),
          DataHelper.GetParameter("exportStatus", DataHelper.DecimalMin2dcnull(exportStatus))
        };

        if (transaction == null) {
          reader = helper.ExecuteReader(CommandType.Text, exec, parameters);
        } else {
          reader = helper.ExecuteReader(transaction, CommandType.Text, exec, parameters);
        }

        ExportInfoDataReader dataReader;

        while (reader.Read()) {
          // A new wrapper is made for each row, and each cargo is built from the current row
          // before the next Read moves the reader on.
          dataReader = new ExportInfoDataReader(reader);

          result.Add(new Cargo.Integration.Export.
                         ExportInfoCargo(dataReader.Id,
                                         dataReader.ExportInfoType,
                                         dataReader.ExportCreated,
                                         dataReader.ExportSucceeded,
                                         dataReader.ExportStatus,
                                         dataReader.TransferId));
        }
      } catch (System.Data.Common.DbException ex) {
        throw new CouldNotFetchDataException("Error occurred while getting the export info list", ex);
      } finally {
        if (reader != null) {
          reader.Close();
        }
      }

      Log.TraceExit(result);

      return result;
    }


    public long SaveExportInfo(int exportInfoType,
                               System.DateTime exportCreated,
                               int exportStatus,
                               System.Guid transferId,
                               ITransactionHelper transaction) {
      Log.TraceEntry(new object[] { exportInfoType, exportCreated, exportStatus,
        transferId, transaction });

      IDataHelper helper = DataHelper.GetDataHelperObject();

      string sql = "INSERT INTO exp_info (export_type,export_created,export_status,transfer_id) " +
                   "VALUES (" +
                   DataHelper.GetParameterName("exportInfoType") + "," +
                   DataHelper.GetParameterName("exportCreated") + "," +
                   DataHelper.GetParameterName("exportStatus") + "," +
                   DataHelper.GetParameterName("transferId") +
                   ") Select @@identity";
      object result;

      try {
        string exec = sql;

        System.Collections.Generic.List<IDataParameter> parameters =
          new System.Collections.Generic.List<IDataParameter>
              {
                DataHelper.GetParameter("exportInfoType",
                                        DataHelper.IntMin2inull(exportInfoType)),
                DataHelper.GetParameter("exportCreated",
                                        DataHelper.EmptyDateTime2Null(exportCreated)),
                DataHelper.GetParameter("exportStatus",
                                        DataHelper.IntMin2inull(exportStatus)),
                DataHelper.GetParameter("transferId",
                                        DataHelper.Null2EmptyGuid(transferId))
              };

        if (transaction == null) {
          result = helper.ExecuteScalar(CommandType.Text, exec, parameters.ToArray());
        } else {
          result = helper.ExecuteScalar(transaction, CommandType.Text, exec, parameters.ToArray());
        }
      } catch (System.Data.Common.DbException ex) {
        // Database errors become CouldNotSaveDataException here, unlike the two update methods,
        // which report them as CouldNotFetchDataException.
        throw new CouldNotSaveDataException("Failed to save export info.", ex);
      }

      Log.TraceExit(result);

      // The scalar is converted through its text form: an identity of 42 gives "42" and then 42L.
      // A DBNull scalar gives an empty string, which long.Parse rejects with a FormatException,
      // after TraceExit has already logged the raw value.
      return long.Parse(result.ToString());
    }

    /// <summary>
    /// Sets export_succeeded and export_status on the row whose id equals exportInfoId, such as a
    /// value SaveExportInfo returned. Callers need to handle both CouldNotFetchDataException for
    /// database errors and CouldNotSaveDataException when no row matched.
    /// </summary>
    public void UpdateExportInfo(long exportInfoId, System.DateTime exportSucceeded,
                                 int exportStatus,
                                 ITransactionHelper transaction) {
      Log.TraceEntry(new object[] { exportInfoId, exportSucceeded, exportStatus, transaction });

      int result;

      string sql = "UPDATE exp_info SET export_succeeded=" +
                   DataHelper.GetParameterName("exportSucceeded") +
                   ",export_status=" + DataHelper.GetParameterName("exportStatus") +
                   " WHERE id=" + DataHelper.GetParameterName("exportInfoId");

      try {
        IDataParameter[] parameters = new IDataParameter[] {
          DataHelper.GetParameter("exportSucceeded",
                                  DataHelper.EmptyDateTime2Null(exportSucceeded)),
          DataHelper.GetParameter("exportStatus", DataHelper.IntMin2inull(exportStatus)),
          DataHelper.GetParameter("exportInfoId", DataHelper.DecimalMin2dcnull(exportInfoId))
        };

        IDataHelper helper = DataHelper.GetDataHelperObject();

        if (transaction == null) {
          result = helper.ExecuteNonQuery(CommandType.Text, sql, parameters);
        } else {
          result = helper.ExecuteNonQuery(transaction, CommandType.Text, sql, parameters);
        }
      } catch (System.Data.Common.DbException ex) {
        throw new CouldNotFetchDataException("Error while updating data into exp_info", ex);
      }

      // ExecuteNonQuery returns the affected row count, so zero means no row had that id. This
      // check sits outside the try, so its exception is not wrapped and TraceExit is skipped.
      if (result == 0){
        throw new CouldNotSaveDataException(
        string.Format("Failed to update export info: id={0}", exportInfoId));
      }
      Log.TraceExit();
    }

    /// <summary>
    /// Returns every row of the given type and status whose export_created falls between fromDate
    /// and toDate, newest first, with no row limit. BETWEEN includes both ends: fromDate at
    /// midnight and toDate at 23:59:59 of the same day take the whole day, while a toDate at the
    /// next midnight would also take rows stamped exactly then.
    /// </summary>
    public System.Collections.Generic.List<Cargo.Integration.Export.ExportInfoCargo>
        GetExportInfoByTypeForDates(int exportInfoType,
                                    int exportStatus,
                                    System.DateTime fromDate,
                                    System.DateTime toDate,
                                    ITransactionHelper transaction) {

      Log.TraceEntry(new object[] { exportInfoType, exportStatus, fromDate, toDate, transaction });

      System.Collections.Generic.List<Cargo.Integration.Export.ExportInfoCargo>
          result = new System.Collections.Generic.List<Cargo.Integration.Export.ExportInfoCargo>();

      IDataReader reader = null;

      IDataHelper helper = DataHelper.GetDataHelperObject();

      string sql = "SELECT id,export_type,export_created,export_succeeded,export_status," +
                   "transfer_id " +
                   "FROM exp_info " +
                   "WHERE export_type=" + DataHelper.GetParameterName("exportInfoType") +
                   " AND export_status=" + DataHelper.GetParameterName("exportStatus") +
                   " AND export_created BETWEEN " + DataHelper.GetParameterName("fromDate") + 
                   " AND " + DataHelper.GetParameterName("toDate") +
                   " ORDER BY export_created DESC";

      try {

        string exec = sql;

        IDataParameter[] parameters = new IDataParameter[] {
          DataHelper.GetParameter("exportInfoType",
                                  DataHelper.DecimalMin2dcnull(exportInfoType)),
          DataHelper.GetParameter("exportStatus", DataHelper.DecimalMin2dcnull(exportStatus)),
          DataHelper.GetParameter("fromDate",
                                      DataHelper.DateTime2dbDateTimeFormat(fromDate)),
          DataHelper.GetParameter("toDate",
                                      DataHelper.DateTime2dbDateTimeFormat(toDate))
        };

        if (transaction == null) {
          reader = helper.ExecuteReader(CommandType.Text, exec, parameters);
        } else {
          reader = helper.ExecuteReader(transaction, CommandType.Text, exec, parameters);
        }

        ExportInfoDataReader dataReader;

        while (reader.Read()) {
          dataReader = new ExportInfoDataReader(reader);

          result.Add(new Cargo.Integration.Export.
                         ExportInfoCargo(dataReader.Id,
                                         dataReader.ExportInfoType,
                                         dataReader.ExportCreated,
                                         dataReader.ExportSucceeded,
                                         dataReader.ExportStatus,
                                         dataReader.TransferId));
        }
      } catch (System.Data.Common.DbException ex) {
        throw new CouldNotFetchDataException("Error occurred while getting the export info list", ex);
      } finally {
        if (reader != null) {
          reader.Close();
        }
      }

      Log.TraceExit(result);

      return result;
    }

    /// <summary>
    /// Sets export_succeeded and export_status on every row with this transfer id. Any number of
    /// matched rows counts as success; only zero raises CouldNotSaveDataException, and database
    /// errors come back as CouldNotFetchDataException.
    /// </summary>
    public void UpdateExportInfoByTransferId(System.Guid transferId, System.DateTime exportSucceeded,
                                 int exportStatus,
                                 ITransactionHelper transaction) {
      Log.TraceEntry(new object[] { transferId, exportSucceeded, exportStatus, transaction });

      int result;

      string sql = "UPDATE exp_info SET export_succeeded=" +
                   DataHelper.GetParameterName("exportSucceeded") +
                   ",export_status=" + DataHelper.GetParameterName("exportStatus") +
                   " WHERE transfer_id=" + DataHelper.GetParameterName("transferId");

      try {
        IDataParameter[] parameters = new IDataParameter[] {
          DataHelper.GetParameter("exportSucceeded",
                                  DataHelper.EmptyDateTime2Null(exportSucceeded)),
          DataHelper.GetParameter("exportStatus", DataHelper.IntMin2inull(exportStatus)),
          DataHelper.GetParameter("transferId", transferId)
        };

        IDataHelper helper = DataHelper.GetDataHelperObject();

        if (transaction == null) {
          result = helper.ExecuteNonQuery(CommandType.Text, sql, parameters);
        } else {
          result = helper.ExecuteNonQuery(transaction, CommandType.Text, sql, parameters);
        }
      } catch (System.Data.Common.DbException ex) {
        throw new CouldNotFetchDataException("Error while updating data into exp_info", ex);
      }

      if (result == 0){
        throw new CouldNotSaveDataException(
        string.Format("Failed to update export info: transferId={0}", transferId));
      }
      Log.TraceExit();
    }
  }
}
