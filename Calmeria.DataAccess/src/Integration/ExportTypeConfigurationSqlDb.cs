/*
 * Reads and writes export scheduling setup in three tables: ExportTypeConfiguration rows, the day
 * entries for each export type in ExportTypeRecurrence, and the SetupType lookup in ExportSetup.
 * Some methods build parameterised SQL and run it through a fresh DataHelper object, choosing the
 * transactional overload when a transaction is passed. The others give the SQL and a
 * DynamicParameters object to DapperHelper. Placeholder names come from
 * DataHelper.GetParameterName applied to the same names used when binding values, so the two sides
 * must stay identical. Failures inside the guarded blocks are rethrown as
 * CouldNotFetchDataException wrapping the original exception, and the class keeps no instance
 * state between calls.
 */
using Dapper;
using SupportLibrary.Data;
using SupportLibrary.Exceptions;
using SupportLibrary.Logging;
using SupportLibrary.SupportLib;
using Calmeria.Cargo.Felles;
using Calmeria.Cargo.Integration.Export;
using Calmeria.DataAccess.Shared;
using System;
using System.Collections.Generic;
using System.Data;

namespace Calmeria.DataAccess.Integration
{
    public class ExportTypeConfigurationSqlDB : AbstractDataAccess
    {
        /// <summary>
        /// One trace logger is shared by every instance; the methods without the [Log] attribute
        /// call TraceEntry and TraceExit on it themselves.
        /// </summary>
        private static readonly ITraceLog Log = LogHelper.GetTraceLogger(typeof(ExportTypeConfigurationSqlDB));

        #region Constructors

        /// <summary>
        /// Constructor for the export type configuration SQL DB class.
        /// </summary>
        /// <category>Constructor</category>
        public ExportTypeConfigurationSqlDB()
        {
            Log.TraceEntry();
            Log.TraceExit();
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// This method lists recurrence patterns with respect to the specified export type
        /// </summary>
        /// <param name="exportTypeId"></param>
        /// <returns>list of export type configurations with recurrence patterns</returns>
        public RelationList<int, int> ListRecurrencePattern(int exportTypeId, ITransactionHelper transaction)
        {
            // Returns every (exportTypeId, weekDayOrMonth) pair stored for one export type.
            // Because the WHERE clause filters on exportTypeId, the first value of each pair
            // equals the argument. An export type with no rows gives an empty RelationList, not
            // null.
            Log.TraceEntry(new object[] { exportTypeId, transaction });
            IDataReader dataReader = null;
            RelationList<int, int> result;
            string selectCmd = "SELECT exportTypeId, weekDayOrMonth FROM ExportTypeRecurrence " +
                "WHERE exportTypeID = " + DataHelper.GetParameterName(nameof(exportTypeId));


            try
            {
                var dataHelper = DataHelper.GetDataHelperObject();
                var parameters = new IDataParameter[]{
                    DataHelper.GetParameter(nameof(exportTypeId), exportTypeId)};

                // With a null transaction the query runs on its own; otherwise it runs inside the
                // caller's transaction and so sees that transaction's uncommitted writes.
                if (transaction == null)
                {
                    dataReader = dataHelper.ExecuteReader(CommandType.Text, selectCmd, parameters);
                }
                else
                {
                    dataReader = dataHelper.ExecuteReader(transaction, CommandType.Text, selectCmd, parameters);
                }

                // The wrapper's properties read the row that dataReader is currently on. The loop
                // therefore calls Read on dataReader itself and fetches the values through the
                // wrapper.
                ExportTypeRecurrenceConfigurationReader reader = new ExportTypeRecurrenceConfigurationReader(dataReader);

                List<Pair<int, int>> l = new List<Pair<int, int>>();

                while (dataReader.Read())
                {
                    l.Add(new Pair<int, int>(reader.ExportTypeId, reader.WeekDayOrMonth));
                }

                // Pairs are collected in read order and wrapped into the RelationList only after
                // the reader is exhausted.
                result = new RelationList<int, int>(l);
            }
            catch (Exception exception)
            {
                // Any failure, including one from ExecuteReader or from a column conversion, is
                // wrapped here; the finally block below still closes the reader before the
                // exception leaves the method.
                throw new CouldNotFetchDataException("Error while selecting Export Type Recurrence Pattern setup: ",
                    exception);
            }
            finally
            {
                if (dataReader != null)
                {
                    dataReader.Close();
                }
            }


            Log.TraceExit(result);
            return result;
        }

        /// <summary>
        /// This method creates a new Export Type Recurrence
        /// </summary>
        /// <param name="exportTypeId"></param>
        /// <param name="executionDay"></param>
        /// <param name="transaction"></param>
        public void NewExportTypeRecurrenceConfiguration(int exportTypeId, int executionDay, ITransactionHelper transaction)
        {
            // Inserts exactly one recurrence row linking exportTypeId to one day value. The code
            // does no duplicate check, so two calls with the same pair insert two rows unless the
            // table itself rejects them.
            Log.TraceEntry(new object[] { exportTypeId, executionDay, transaction });
            int rowsAffected;
            string insertCmd = "INSERT INTO ExportTypeRecurrence(exportTypeId,weekDayOrMonth) VALUES ("
              + DataHelper.GetParameterName(nameof(exportTypeId)) + "," + DataHelper.GetParameterName(nameof(executionDay))
              + ")";

            try
            {
                var dataHelper = DataHelper.GetDataHelperObject();
                // executionDay goes through IntMin2inull, the same conversion the configuration
                // insert and update apply to ExecutionDay and Interval; exportTypeId is bound
                // unchanged.
                var parameters = new IDataParameter[] {
                    DataHelper.GetParameter(nameof(exportTypeId), exportTypeId),                    
                    DataHelper.GetParameter(nameof(executionDay), DataHelper.IntMin2inull(executionDay)),
                   };

                if (transaction == null)
                {
                    rowsAffected = dataHelper.ExecuteNonQuery(CommandType.Text, insertCmd, parameters);
                }
                else
                {
                    rowsAffected = dataHelper.ExecuteNonQuery(transaction, CommandType.Text, insertCmd, parameters);
                }
            }
            catch (Exception exception)
            {
                throw new CouldNotFetchDataException("Error while inserting Export Type Configuration setup: ",
                    exception);
            }

            // The affected-row count is only traced; zero rows does not raise.
            Log.TraceExit(rowsAffected);
        }

        /// <summary>
        /// This method deletes an existing Export TYpe Recurrence
        /// </summary>
        /// <param name="id"></param>
        /// <param name="transaction"></param>
        public void DeleteExportTypeRecurrenceConfiguration(int id, ITransactionHelper transaction)
        {
            // Removes every ExportTypeRecurrence row of the export type given as id, not a single
            // entry, so the whole recurrence pattern of that type is cleared at once.
            Log.TraceEntry(new object[] { id, transaction });
            int rowsAffected;
            // nameof(id.GetHashCode) evaluates to the text "GetHashCode", so the placeholder and
            // the parameter below both use that name. For an int, GetHashCode returns the value
            // itself, so the bound value equals id.
            string deleteCmd = "Delete from ExportTypeRecurrence where exportTypeID =" + DataHelper.GetParameterName(nameof(id.GetHashCode));

            try
            {
                var dataHelper = DataHelper.GetDataHelperObject();
                var parameters = new IDataParameter[] { DataHelper.GetParameter(nameof(id.GetHashCode), id.GetHashCode()) };

                if (transaction == null)
                {
                    rowsAffected = dataHelper.ExecuteNonQuery(CommandType.Text, deleteCmd, parameters);
                }
                else
                {
                    rowsAffected = dataHelper.ExecuteNonQuery(transaction, CommandType.Text, deleteCmd, parameters);
                }
            }
            catch (Exception exception)
            {
                throw new CouldNotFetchDataException("Error while deleting Export Type Recurrence Configuration setup: ",
                   exception);
            }
            Log.TraceExit(rowsAffected);
        }

        /// <summary>
        /// This method deletes an existing Export Type Configuration
        /// </summary>
        /// <param name="exportTypeId"></param>
        /// <param name="transaction"></param>
        /// <returns>No of rows deleted</returns>
        public int DeleteExportTypeConfiguration(int exportTypeId, ITransactionHelper transaction)
        {
            // Deletes the ExportTypeConfiguration row whose Id matches. The statement touches only
            // that table; recurrence rows for the type are removed separately through
            // DeleteExportTypeRecurrenceConfiguration.
            Log.TraceEntry(new object[] { exportTypeId, transaction });
            IDataReader dataReader = null;
            // Uses the same naming as the recurrence delete: the placeholder is "GetHashCode", and
            // its bound value is exportTypeId itself.
            string deleteCmd = "Delete from ExportTypeConfiguration where id =" + DataHelper.GetParameterName(nameof(exportTypeId.GetHashCode));

            try
            {
                var dataHelper = DataHelper.GetDataHelperObject();
                var parameters = new IDataParameter[] { DataHelper.GetParameter(nameof(exportTypeId.GetHashCode), exportTypeId.GetHashCode()) };
                if (transaction == null)
                {
                    // The DELETE runs through ExecuteReader rather than ExecuteNonQuery, and the
                    // deleted-row count is taken from the reader's RecordsAffected.
                    dataReader = dataHelper.ExecuteReader(CommandType.Text, deleteCmd, parameters);
                }
                else
                {
                    dataReader = dataHelper.ExecuteReader(transaction, CommandType.Text, deleteCmd, parameters);
                }
            }
            catch (Exception exception)
            {
                throw new CouldNotFetchDataException("Error while deleting Export Type Recurrence Configuration setup: ",
                   exception);
            }
            finally
            {
                if (dataReader != null)
                {
                    dataReader.Dispose();
                }
            }

            // Returns 0 when no reader was created; otherwise returns the reader's RecordsAffected
            // value, for example 1 when the Id existed and 0 when it did not.
            Log.TraceExit(dataReader?.RecordsAffected);
            return dataReader?.RecordsAffected ?? 0;
        }

        /// <summary>
        /// This method lists all export type configurations
        /// </summary>
        /// <returns>Export Type Configuration</returns>

        [Log]
        public List<ExportTypeConfigurationCargo> ListExportTypeConfiguration(ITransactionHelper transaction)
        {
            // DeleteOldFiles and LastRun are aliased so that Dapper maps them by name onto the
            // CanDeleteOldFiles and LastRunTime properties; the other columns match property names
            // directly. Rows come with the least recently modified first, and an empty table gives
            // an empty list.
            string selectCmd = @"SELECT Id,SetupName,ExportId,ExportType,BackUpFolder,DeleteOldFiles as CanDeleteOldFiles,RecurrenceOption,ExecutionStartTime,
                                       ExecutionDay,LastRun as LastRunTime,LastSavedBy,DateCreated,LastModified,Interval,selectionValues,
                                       DateIntervalType,SelectedPeriodTypeId
                                FROM ExportTypeConfiguration
                                ORDER BY lastmodified ASC";


            try
            {
                var exportTypeConfigurationCargo = DapperHelper.Query<ExportTypeConfigurationCargo>(selectCmd, transaction).AsList();
                return exportTypeConfigurationCargo;
            }
            catch (Exception exception)
            {
                throw new CouldNotFetchDataException("Error while retreiving Export Type Configuration setup: ", exception);
            }

        }

        /// <summary>
        /// This method creates a new Export Type Configuration
        /// </summary>
        /// <param name="exportTypeConfiguration"></param>
        /// <param name="transaction"></param>
        [Log]
        public void NewExportTypeConfiguration(ExportTypeConfigurationCargo exportTypeConfiguration, ITransactionHelper transaction)
        {
            // The Id is inserted as given and is not generated by this statement, so the caller
            // must supply a free value; GetMaxExportTypeConfigurationId reports the current
            // highest Id. Each placeholder is built from nameof of a cargo property and must equal
            // a member name of the anonymous object below, because Dapper binds DynamicParameters
            // by name. The column list and the VALUES list follow the same order.
            string insertCmd = "INSERT INTO ExportTypeConfiguration (Id, SetupName,ExportId,ExportType, backUpFolder, DeleteOldFiles,"
                                    + @"
                                    RecurrenceOption, ExecutionStartTime, ExecutionDay,LastRun,lastSavedby,datecreated,lastmodified,
                                    interval,dateIntervalType,selectedPeriodTypeId,selectionValues)
                                VALUES (" + DataHelper.GetParameterName(nameof(exportTypeConfiguration.Id)) + "," + DataHelper.GetParameterName(nameof(exportTypeConfiguration.SetupName)) + @",
                                        " + DataHelper.GetParameterName(nameof(exportTypeConfiguration.ExportId)) + "," + DataHelper.GetParameterName(nameof(exportTypeConfiguration.ExportType)) + @",
                                        " + DataHelper.GetParameterName(nameof(exportTypeConfiguration.BackupFolder)) + "," + DataHelper.GetParameterName(nameof(exportTypeConfiguration.CanDeleteOldFiles)) + @",
                                        " + DataHelper.GetParameterName(nameof(exportTypeConfiguration.RecurrenceOption)) + "," + DataHelper.GetParameterName(nameof(exportTypeConfiguration.ExecutionStartTime)) + @",
                                        " + DataHelper.GetParameterName(nameof(exportTypeConfiguration.ExecutionDay)) + "," + DataHelper.GetParameterName(nameof(exportTypeConfiguration.LastRunTime)) + @",
                                        " + DataHelper.GetParameterName(nameof(exportTypeConfiguration.LastSavedby)) + "," + DataHelper.GetParameterName(nameof(exportTypeConfiguration.Datecreated)) + @",
                                        " + DataHelper.GetParameterName(nameof(exportTypeConfiguration.Lastmodified)) + "," + DataHelper.GetParameterName(nameof(exportTypeConfiguration.Interval)) + @",
                                        " + DataHelper.GetParameterName(nameof(exportTypeConfiguration.DateIntervalType)) + @"," + DataHelper.GetParameterName(nameof(exportTypeConfiguration.SelectedPeriodTypeId)) + @",
                                        " + DataHelper.GetParameterName(nameof(exportTypeConfiguration.SelectionValues)) + @")";


            try
            {
                // Before binding, dates pass through DateTime2dbDateTimeFormat, ExecutionDay and
                // Interval through IntMin2inull, and SelectionValues through EmptyString2Null.
                var parameters = new DynamicParameters(new
                    {
                        Id = exportTypeConfiguration.Id,
                        SetupName = exportTypeConfiguration.SetupName,
                        ExportId = exportTypeConfiguration.ExportId,
                        ExportType = exportTypeConfiguration.ExportType,
                        BackupFolder = exportTypeConfiguration.BackupFolder,
                        CanDeleteOldFiles = exportTypeConfiguration.CanDeleteOldFiles,
                        RecurrenceOption = exportTypeConfiguration.RecurrenceOption,
                        ExecutionStartTime = DataHelper.DateTime2dbDateTimeFormat(exportTypeConfiguration.ExecutionStartTime),
                        ExecutionDay = DataHelper.IntMin2inull(exportTypeConfiguration.ExecutionDay),
                        LastRunTime = DataHelper.DateTime2dbDateTimeFormat(exportTypeConfiguration.LastRunTime),
                        LastSavedby = exportTypeConfiguration.LastSavedby,
                        Datecreated = DataHelper.DateTime2dbDateTimeFormat(exportTypeConfiguration.Datecreated),
                        Lastmodified = DataHelper.DateTime2dbDateTimeFormat(exportTypeConfiguration.Lastmodified),
                        Interval = DataHelper.IntMin2inull(exportTypeConfiguration.Interval),
                        SelectionValues = DataHelper.EmptyString2Null(exportTypeConfiguration.SelectionValues),
                        SelectedPeriodTypeId = exportTypeConfiguration.SelectedPeriodTypeId,
                        DateIntervalType = exportTypeConfiguration.DateIntervalType

                    });

                DapperHelper.Execute(insertCmd, parameters, transaction);
            }
            catch (Exception exception)
            {
                throw new CouldNotFetchDataException("Error while inserting Export Type Configuration setup: ",
                    exception);
            }
        }

        /// <summary>
        /// This method updates an existing Export Type Configuration
        /// </summary>
        /// <param name="exportTypeConfiguration"></param>
        /// <param name="transaction"></param>
        [Log]
        public void UpdateExportTypeConfiguration(ExportTypeConfigurationCargo exportTypeConfiguration, ITransactionHelper transaction)
        {
            // Only the columns listed here are rewritten. SetupName, ExportId, ExportType, LastRun
            // and DateCreated keep their stored values, and LastRun is written only by
            // UpdateLastRun. Rows are matched on Id, and an Id with no row updates nothing without
            // raising an error.
            string updateCmd = "UPDATE ExportTypeConfiguration"
                                + @"
                                SET backUpFolder=" + DataHelper.GetParameterName(nameof(exportTypeConfiguration.BackupFolder)) + @",
                                    deleteOldFiles=" + DataHelper.GetParameterName(nameof(exportTypeConfiguration.CanDeleteOldFiles)) + @",
                                    recurrenceOption=" + DataHelper.GetParameterName(nameof(exportTypeConfiguration.RecurrenceOption)) + @",
                                    executionStartTime=" + DataHelper.GetParameterName(nameof(exportTypeConfiguration.ExecutionStartTime)) + @",
                                    executionDay=" + DataHelper.GetParameterName(nameof(exportTypeConfiguration.ExecutionDay)) + @",
                                    lastSavedby=" + DataHelper.GetParameterName(nameof(exportTypeConfiguration.LastSavedby)) + @",
                                    lastmodified=" + DataHelper.GetParameterName(nameof(exportTypeConfiguration.Lastmodified)) + @",
                                    interval=" + DataHelper.GetParameterName(nameof(exportTypeConfiguration.Interval)) + @",
                                    selectionValues=" + DataHelper.GetParameterName(nameof(exportTypeConfiguration.SelectionValues)) + @",
                                    selectedPeriodTypeId=" + DataHelper.GetParameterName(nameof(exportTypeConfiguration.SelectedPeriodTypeId)) + @",
                                    dateIntervalType=" + DataHelper.GetParameterName(nameof(exportTypeConfiguration.DateIntervalType)) + @"
                                WHERE Id =" + DataHelper.GetParameterName(nameof(exportTypeConfiguration.Id));
            try
            {
                // Each member name must equal a placeholder name built above from the same cargo
                // property name; if one side is renamed and the other is not, that value is not
                // bound.
                var parameters = new DynamicParameters(new
                {
                    BackupFolder = exportTypeConfiguration.BackupFolder,
                    CanDeleteOldFiles = exportTypeConfiguration.CanDeleteOldFiles,
                    RecurrenceOption = exportTypeConfiguration.RecurrenceOption,
                    ExecutionStartTime = exportTypeConfiguration.ExecutionStartTime,
                    ExecutionDay = DataHelper.IntMin2inull(exportTypeConfiguration.ExecutionDay),
                    LastSavedby = exportTypeConfiguration.LastSavedby,
                    Lastmodified = DataHelper.DateTime2dbDateTimeFormat(exportTypeConfiguration.Lastmodified),
                    Interval = DataHelper.IntMin2inull(exportTypeConfiguration.Interval),
                    SelectionValues = DataHelper.EmptyString2Null(exportTypeConfiguration.SelectionValues),
                    SelectedPeriodTypeId = exportTypeConfiguration.SelectedPeriodTypeId,
                    DateIntervalType = exportTypeConfiguration.DateIntervalType,
                    Id = DataHelper.IntMin2inull(exportTypeConfiguration.Id)
                });
                DapperHelper.Execute(updateCmd, parameters, transaction);

            }
            catch (Exception exception)
            {
                throw new CouldNotFetchDataException("Error while updating Export Type Configuration setup: ",
                    exception);
            }
        }

        /// <summary>
        /// This method updates the LastRun Field of an existing Export Type Configuration
        /// </summary>
        /// <param name="lastRun"></param>
        /// <param name="exportTypeId"></param>
        /// <param name="transaction"></param>
        public void UpdateLastRun(DateTime lastRun, int exportTypeId, ITransactionHelper transaction)
        {
            // Writes the LastRun column of one configuration, after formatting the time with
            // DateTime2dbDateTimeFormat. Among the methods here, only the insert and this method
            // write LastRun.
            Log.TraceEntry(new object[] { lastRun, exportTypeId, transaction });
            int rowsAffected;
            string updateCmd = "UPDATE ExportTypeConfiguration "
                                + "SET lastRun =" + DataHelper.GetParameterName(nameof(lastRun))
                                + " WHERE Id =" + DataHelper.GetParameterName(nameof(exportTypeId));
            try
            {
                var dataHelper = DataHelper.GetDataHelperObject();
                var parameters = new IDataParameter[] {
                    DataHelper.GetParameter(nameof(lastRun), DataHelper.DateTime2dbDateTimeFormat(lastRun)),
                    DataHelper.GetParameter(nameof(exportTypeId), exportTypeId)};

                rowsAffected = transaction == null
                    ? dataHelper.ExecuteNonQuery(CommandType.Text, updateCmd, parameters)
                    : dataHelper.ExecuteNonQuery(transaction, CommandType.Text, updateCmd, parameters);
            }
            catch (Exception exception)
            {
                throw new CouldNotFetchDataException("Error while updating Export Type Configuration setup: ",
                    exception);
            }
            // An unknown exportTypeId gives zero affected rows, which is traced but not treated as
            // an error.
            Log.TraceExit(rowsAffected);
        }

        /// <summary>
        /// This method returs export Type for speficied setupId
        /// </summary>
        /// <param name="setupId"></param>
        /// <param name="transaction"></param>
        /// <returns> Export Type </returns>
        public string GetExportType(int setupId, ITransactionHelper transaction)
        {
            // Reads SetupType from ExportSetup, not from ExportTypeConfiguration. Convert.ToString
            // turns a missing row (a null scalar) or a NULL column (DBNull) into an empty string,
            // so an unknown setupId returns "" instead of throwing.
            Log.TraceEntry(new object[] { setupId, transaction });
            // The data helper and the parameters are created before the try, so a failure while
            // creating them reaches the caller without the CouldNotFetchDataException wrapper.
            var dataHelper = DataHelper.GetDataHelperObject();
            string exportType;
            var parameters = new IDataParameter[] { DataHelper.GetParameter(nameof(setupId), setupId) };
            string selectCmd = "SELECT SetupType FROM ExportSetup " +
                               "WHERE SetupID =" + DataHelper.GetParameterName(nameof(setupId));
            try
            {
                exportType = Convert.ToString(transaction == null
                    ? dataHelper.ExecuteScalar(CommandType.Text, selectCmd, parameters)
                    : dataHelper.ExecuteScalar(transaction, CommandType.Text, selectCmd, parameters));
            }
            catch (Exception exception)
            {
                throw new CouldNotFetchDataException("Error while retreiving Export Type: ",
                    exception);
            }
            Log.TraceExit(exportType);
            return exportType;
        }

        /// <summary>
        /// This method returs max export type configuration id
        /// </summary>
        /// <returns> max export type configuration id</returns>
        public int GetMaxExportTypeConfigurationId(ITransactionHelper transaction)
        {
            // MAX(id) over an empty table yields NULL, which is passed to Null2IntMin instead of
            // being cast directly. There is no try here, so database errors reach the caller
            // unwrapped.
            Log.TraceEntry(new object[] { transaction });
            var dataHelper = DataHelper.GetDataHelperObject();
            string selectCmd = "SELECT Max(id) FROM exporttypeconfiguration";
            int maxId = DataHelper.Null2IntMin(transaction == null ? dataHelper.ExecuteScalar(CommandType.Text, selectCmd) : dataHelper.ExecuteScalar(transaction, CommandType.Text, selectCmd));
            Log.TraceExit(maxId);
            return maxId;
        }

        /// <summary>
        /// This method gets called when the scheduled export runs.
        /// Empties the selection values so the export can be run continuously since the only selection value is the scheduled export setup id.
        /// </summary>
        /// <param name="exportSetupId"></param>
        /// <param name="transaction"></param>
        public void EmptySelectionValuesForScheduledExports(int exportSetupId, ITransactionHelper transaction)
        {
            // Sets SelectionValues to an empty string on every configuration whose ExportId equals
            // exportSetupId, which can be more than one row. It writes '' literally rather than
            // through EmptyString2Null as the insert and update do. There is no exception wrapping
            // and no tracing, and the affected count is discarded.
            var dataHelper = DataHelper.GetDataHelperObject();
            string updateCmd = "UPDATE exporttypeconfiguration SET SelectionValues='' WHERE ExportId=" + DataHelper.GetParameterName(nameof(exportSetupId));
            dataHelper.ExecuteNonQuery(transaction, CommandType.Text, updateCmd, new IDataParameter[] { DataHelper.GetParameter(nameof(exportSetupId), exportSetupId) });
        }

        #endregion
    }
}
