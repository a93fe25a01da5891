/*
 * Stores and loads the scheduling setup of each import type. The ImportTypeConfiguration table
 * holds the folders, old-file cleanup, recurrence option, start time, day and last run, and
 * ImportTypeRecurrence holds the list of weekday-or-month values per type. Every method follows
 * one pattern: take a fresh data helper from DataHelper, build SQL whose placeholders come from
 * DataHelper.GetParameterName, bind values with DataHelper.GetParameter, run the command inside
 * the caller's transaction when one is given, and rethrow any failure as
 * CouldNotFetchDataException. Reads turn rows into cargo objects through
 * ImportTypeConfigurationReader and ImportTypeRecurrenceConfigurationReader. The lastRun column is
 * written only by UpdateLastRun.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using Calmeria.Cargo.Felles;
using Calmeria.Cargo.Integration;
using SupportLibrary.Data;
using SupportLibrary.Exceptions;
using SupportLibrary.Logging;
using SupportLibrary.SupportLib;

namespace Calmeria.DataAccess.Integration
{
    /// <summary>
    /// Holds no state besides the static trace logger; each call builds its own helper, command and
    /// reader, so nothing carries over between calls.
    /// </summary>
    public class ImportTypeConfigurationSqlDB: AbstractDataAccess
    {
        private static readonly ITraceLog Log = LogHelper.GetTraceLogger(typeof(ImportTypeConfigurationSqlDB));

        public ImportTypeConfigurationSqlDB()
        {
            Log.TraceEntry();
            Log.TraceExit();
        }

        /// <summary>
        /// Returns the configuration row for one import type, or null when no row has that id; if
        /// several rows match, only the first one read is used. The transaction may be null.
        /// </summary>
        public ImportTypeConfigurationCargo GetImportTypeConfiguration(int importTypeId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { importTypeId, transaction });

            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataReader reader = null;
            ImportTypeConfigurationCargo importTypeConfiguration = null;
            // The id enters the SQL only as a named placeholder and is bound as a parameter, not
            // concatenated into the text.
            string sqlText = "SELECT * FROM ImportTypeConfiguration "
                            + "WHERE importTypeID = " + DataHelper.GetParameterName("importTypeId");

            try
            {
                IDataParameter[] sqlParm = { DataHelper.GetParameter("importTypeId", importTypeId) };

                // A null transaction picks the ExecuteReader overload without one; otherwise the
                // command runs under the caller's transaction, the same choice every method here
                // makes.
                if (transaction == null)
                    reader = dataHelper.ExecuteReader(CommandType.Text, sqlText, sqlParm);
                else
                    reader = dataHelper.ExecuteReader(transaction, CommandType.Text, sqlText, sqlParm);

                // Only one Read is done: zero rows leave the result null, and rows past the first
                // are ignored. The reader wrapper is built after Read succeeds, so its properties
                // see a current row.
                if (reader.Read())
                {
                    ImportTypeConfigurationReader itreader = new ImportTypeConfigurationReader(reader);
                    importTypeConfiguration = new ImportTypeConfigurationCargo(itreader.ImportTypeId, itreader.PickUpFolder, itreader.BackUpFolder, itreader.DeleteOldFiles, itreader.DaysForOldFile, itreader.RecurrenceOption, itreader.ExecutionStartTime, itreader.ExecutionDay, itreader.LastRun);
                }
            }

            catch (DbException e)
            {
                // Database errors are rethrown with their message appended to the text and no
                // inner exception; any other exception is kept as the inner exception in the
                // clause below. The same split appears in every method of this class.
                throw new CouldNotFetchDataException("Select Import Type Configuration Failed " + e.Message);
            }
            catch (Exception e)
            {
                throw new CouldNotFetchDataException("Error while selecting Import Type Configuration setup: ", e);
            }
            finally
            {
                // Runs on success and on failure, so the reader is closed before the result is
                // returned or the wrapped exception leaves the method; it stays null if
                // ExecuteReader itself threw.
                if (reader != null)
                {
                    reader.Close();
                }
            }

            Log.TraceExit(importTypeConfiguration);
            return importTypeConfiguration;
        }

        /// <summary>
        /// Returns every recurrence row for one import type as (importTypeId, weekDayOrMonth) pairs
        /// in the order they are read; no rows give an empty RelationList rather than null. The
        /// first item of each pair repeats the requested id.
        /// </summary>
        public RelationList<int, int> ListRecurrencePattern(int importTypeID, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { importTypeID, transaction });

            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataReader reader = null;
            RelationList<int, int> recurrence = null;
            // Selects the two columns in the same order as the members of
            // ImportTypeRecurrenceConfigurationReader's enum.
            string sqlText = "SELECT importTypeId, weekDayOrMonth FROM ImportTypeRecurrence WHERE importTypeID = " + DataHelper.GetParameterName("importTypeID");

            try
            {
                IDataParameter[] sqlParm = { DataHelper.GetParameter("importTypeID", importTypeID)};

                if (transaction == null)
                    reader = dataHelper.ExecuteReader(CommandType.Text, sqlText, sqlParm);
                else
                    reader = dataHelper.ExecuteReader(transaction, CommandType.Text, sqlText, sqlParm);

                // The wrapper is created once, before the loop; its properties read whichever row
                // reader.Read last moved to, so each iteration sees fresh values without a new
                // wrapper.
                ImportTypeRecurrenceConfigurationReader itreader = new ImportTypeRecurrenceConfigurationReader(reader);
                List<Pair<int,int>> recurrenceList = new List<Pair<int,int>>();

                while (reader.Read())
                {
                    recurrenceList.Add(new Pair<int,int>(itreader.importTypeId, itreader.weekDayOrMonth));
                }

                // Built only after all rows are read; if reading throws, recurrence is never
                // assigned and the wrapped exception is raised instead.
                recurrence = new RelationList<int, int>(recurrenceList);
            }
            catch (DbException e)
            {
                throw new CouldNotFetchDataException("Select Import Type Recurrence Pattern Failed " + e.Message);
            }
            catch (Exception e)
            {
                throw new CouldNotFetchDataException("Error while selecting Import Type Recurrence Pattern setup: ",e);
            }
            finally
            {
                if (reader != null)
                    reader.Close();
            }

            Log.TraceExit(recurrence);
            return recurrence;
        }

        /// <summary>
        /// Inserts one recurrence row linking an import type to an execution day value. This method
        /// does no lookup for an existing identical pair before inserting, and the affected-row
        /// count in retval is only written to the trace log.
        /// </summary>
        public void NewImportTypeRecurrenceConfiguration(int ImportTypeId, int ExecutionDay, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { ImportTypeId, ExecutionDay, transaction });

            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            int retval;
            string stmt = "INSERT INTO ImportTypeRecurrence(importTypeId,weekDayOrMonth) VALUES ("
                        + DataHelper.GetParameterName("ImportTypeId")
                        + "," + DataHelper.GetParameterName("ExecutionDay")
                        + ")";

            try
            {
                IDataParameter[] sqlParm = { 
                    DataHelper.GetParameter("ImportTypeId", ImportTypeId),
                    DataHelper.GetParameter("ExecutionDay", DataHelper.IntMin2inull(ExecutionDay))
                };

                if (transaction == null)
                    retval = dataHelper.ExecuteNonQuery(CommandType.Text, stmt, sqlParm);
                else
                    retval = dataHelper.ExecuteNonQuery(transaction, CommandType.Text, stmt, sqlParm);
            }
            catch (DbException e)
            {
                throw new CouldNotFetchDataException("Insert Import Type Configuration Failed " + e.Message);
            }
            catch (Exception e)
            {
                throw new CouldNotFetchDataException("Error while inserting Import Type Configuration setup: ", e);
            }
           
            Log.TraceExit(retval);
        }

        /// <summary>
        /// Removes all recurrence rows of one import type; zero matching rows is not an error,
        /// since the count is only traced.
        /// </summary>
        public void DeleteImportTypeRecurrenceConfiguration(int ImportTypeId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { ImportTypeId, transaction });

            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            int retval;
            string stmt = "Delete from ImportTypeRecurrence where importTypeID ="
                        + DataHelper.GetParameterName("GetHashCode");

            try
            {
                // Int32.GetHashCode returns the value itself, so the bound value equals
                // ImportTypeId; for id 7 the statement deletes rows where importTypeID = 7. The
                // placeholder name GetHashCode only has to match the one used in the statement
                // text.
                IDataParameter[] sqlParm = { DataHelper.GetParameter("GetHashCode", ImportTypeId.GetHashCode()) };

                if (transaction == null)
                    retval = dataHelper.ExecuteNonQuery(CommandType.Text, stmt, sqlParm);
                else
                    retval = dataHelper.ExecuteNonQuery(transaction, CommandType.Text, stmt, sqlParm);
            }
            catch (DbException e)
            {
                throw new CouldNotFetchDataException("Delete Import Type Recurrence Configuration Failed " + e.Message);
            }
            catch (Exception e)
            {
                throw new CouldNotFetchDataException("Error while deleting Import Type Recurrence Configuration setup: ", e);
            }

            Log.TraceExit(retval);
        }

        /// <summary>
        /// Loads every configuration row into a list keyed by ImportTypeID; an empty table yields
        /// an empty list, not null.
        /// </summary>
        public GeneriskIdOgCargoListe<int, ImportTypeConfigurationCargo> ListImportTypeConfiguration(ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] {transaction});

            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataReader reader = null;
            Dictionary<int, ImportTypeConfigurationCargo> dictionary = new Dictionary<int, ImportTypeConfigurationCargo>();
            string sqlText = "SELECT * FROM ImportTypeConfiguration";
            GeneriskIdOgCargoListe<int, ImportTypeConfigurationCargo> importTypeConfigurationCargoListe;

            try
            {
                if (transaction == null)
                    reader = dataHelper.ExecuteReader(CommandType.Text, sqlText);
                else
                    reader = dataHelper.ExecuteReader(transaction, CommandType.Text, sqlText);

                // As in ListRecurrencePattern, one wrapper serves all rows because it reads from
                // the reader's current position.
                ImportTypeConfigurationReader itreader = new ImportTypeConfigurationReader(reader);

                while (reader.Read())
                {
                    ImportTypeConfigurationCargo importTypeConfiguration = new ImportTypeConfigurationCargo(itreader.ImportTypeId, itreader.PickUpFolder, itreader.BackUpFolder, itreader.DeleteOldFiles, itreader.DaysForOldFile, itreader.RecurrenceOption, itreader.ExecutionStartTime, itreader.ExecutionDay, itreader.LastRun);
                    // Dictionary.Add throws ArgumentException on a repeated ImportTypeID; that
                    // exception is caught below and rethrown as CouldNotFetchDataException, so one
                    // duplicate id fails the whole listing.
                    dictionary.Add(importTypeConfiguration.ImportTypeID, importTypeConfiguration);
                }
            }
            catch (DbException e)
            {
                throw new CouldNotFetchDataException("List Import Type Configuration Failed " + e.Message);
            }
            catch (Exception e)
            {
                throw new CouldNotFetchDataException("Error while retreiving Import Type Configuration setup: ", e);
            }
            finally
            {
                if (reader != null)
                    reader.Close();
            }

            // Constructed after the finally block, so it is reached only when every row was read
            // without error; the reader is already closed here.
            importTypeConfigurationCargoListe = new GeneriskIdOgCargoListe<int, ImportTypeConfigurationCargo>(dictionary, false);

            Log.TraceExit(importTypeConfigurationCargoListe);
            return importTypeConfigurationCargoListe;
        }

        /// <summary>
        /// Overwrites all settings of the row whose importTypeId matches the cargo's ImportTypeID;
        /// the id and lastRun are left unchanged. A cargo whose id has no row updates nothing and
        /// raises no error.
        /// </summary>
        public void UpdateImportTypeConfiguration(ImportTypeConfigurationCargo ImportTypeConfiguration, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] {ImportTypeConfiguration, transaction});

            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            int retval;
            string stmt = "UPDATE ImportTypeConfiguration "
                        + "SET pickUpFolder = " + DataHelper.GetParameterName("PickupFolder")
                        + ", backUpFolder=" + DataHelper.GetParameterName("BackupFolder")
                        + ", deleteOldFiles=" + DataHelper.GetParameterName("CanDeleteOldFiles")
                        + ", daysForOldFile=" + DataHelper.GetParameterName("DaysOld")
                        + ", recurrenceOption=" + DataHelper.GetParameterName("RecurrenceOption")
                        + ",executionStartTime=" + DataHelper.GetParameterName("ExecutionStartTime")
                        + ", executionDay=" + DataHelper.GetParameterName("ExecutionDay")
                        + " WHERE importTypeId =" + DataHelper.GetParameterName("ImportTypeID");
          
            try
            {
                // The array lists the parameters in the same order as their placeholders appear in
                // stmt, with the WHERE id last. CanDeleteOldFiles is stored through
                // DataHelper.Bool2Int and ExecutionStartTime through
                // DataHelper.DateTime2dbDateTimeFormat, as in NewImportTypeConfiguration.
                IDataParameter[] sqlParm = {
                                               DataHelper.GetParameter("PickupFolder", ImportTypeConfiguration.PickupFolder),
                                               DataHelper.GetParameter("BackupFolder", ImportTypeConfiguration.BackupFolder),
                                               DataHelper.GetParameter("CanDeleteOldFiles", DataHelper.Bool2Int(ImportTypeConfiguration.CanDeleteOldFiles)),
                                               DataHelper.GetParameter("DaysOld", DataHelper.IntMin2inull(ImportTypeConfiguration.DaysOld)),
                                               DataHelper.GetParameter("RecurrenceOption", ImportTypeConfiguration.RecurrenceOption),
                                               DataHelper.GetParameter("ExecutionStartTime", DataHelper.DateTime2dbDateTimeFormat(ImportTypeConfiguration.ExecutionStartTime)),
                                               DataHelper.GetParameter("ExecutionDay", DataHelper.IntMin2inull(ImportTypeConfiguration.ExecutionDay)),
                                               DataHelper.GetParameter("ImportTypeID", ImportTypeConfiguration.ImportTypeID)
                                            };

                if (transaction == null)
                    retval = dataHelper.ExecuteNonQuery(CommandType.Text, stmt, sqlParm);
                else
                    retval = dataHelper.ExecuteNonQuery(transaction, CommandType.Text, stmt, sqlParm);
            }

            catch (DbException e)
            {
                throw new CouldNotFetchDataException("Update Import Type Configuration Failed " + e.Message);
            }
            catch (Exception e)
            {
                throw new CouldNotFetchDataException("Error while updating Import Type Configuration setup: ", e);
            }

            Log.TraceExit(retval);
        }

        /// <summary>
        /// Inserts a new configuration row with the id and all settings from the cargo; lastRun is
        /// not in the column list, and UpdateLastRun is the method here that writes it.
        /// </summary>
        public void NewImportTypeConfiguration(ImportTypeConfigurationCargo ImportTypeConfiguration, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { ImportTypeConfiguration, transaction });

            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            int retval;
            string stmt = "INSERT INTO ImportTypeConfiguration "
                        + "(importTypeId, pickUpFolder, backUpFolder, deleteOldFiles, daysForOldFile, recurrenceOption, executionStartTime, executionDay) VALUES ("
                        + DataHelper.GetParameterName("GetHashCode")
                        + "," + DataHelper.GetParameterName("PickupFolder")
                        + "," + DataHelper.GetParameterName("BackupFolder")
                        + "," + DataHelper.GetParameterName("CanDeleteOldFiles")
                        + "," + DataHelper.GetParameterName("DaysOld")
                        + "," + DataHelper.GetParameterName("GetHashCode1")
                        + "," + DataHelper.GetParameterName("ExecutionStartTime")
                        + "," + DataHelper.GetParameterName("ExecutionDay")
                        + ")";
           
            try
            {
                // The id is bound through Int32.GetHashCode, which returns the value unchanged,
                // and RecurrenceOption through its own GetHashCode. The names GetHashCode and
                // GetHashCode1 only need to match the placeholders in stmt, which list the columns
                // in this same order.
                IDataParameter[] sqlParm = {
                                               DataHelper.GetParameter("GetHashCode", ImportTypeConfiguration.ImportTypeID.GetHashCode()),
                                               DataHelper.GetParameter("PickupFolder", ImportTypeConfiguration.PickupFolder),
                                               DataHelper.GetParameter("BackupFolder", ImportTypeConfiguration.BackupFolder),
                                               DataHelper.GetParameter("CanDeleteOldFiles", DataHelper.Bool2Int(ImportTypeConfiguration.CanDeleteOldFiles)),
                                               DataHelper.GetParameter("DaysOld", DataHelper.IntMin2inull(ImportTypeConfiguration.DaysOld)),
                                               DataHelper.GetParameter("GetHashCode1", ImportTypeConfiguration.RecurrenceOption.GetHashCode()),
                                               DataHelper.GetParameter("ExecutionStartTime", DataHelper.DateTime2dbDateTimeFormat(ImportTypeConfiguration.ExecutionStartTime)),
                                               DataHelper.GetParameter("ExecutionDay", DataHelper.IntMin2inull(ImportTypeConfiguration.ExecutionDay))
                                            };

                if (transaction == null)
                    retval = dataHelper.ExecuteNonQuery(CommandType.Text, stmt, sqlParm);
                else
                    retval = dataHelper.ExecuteNonQuery(transaction, CommandType.Text, stmt, sqlParm);
            }

            catch (DbException e)
            {
                throw new CouldNotFetchDataException("Insert Import Type Configuration Failed " + e.Message);
            }
            catch (Exception e)
            {
                throw new CouldNotFetchDataException("Error while inserting Import Type Configuration setup: ", e);
            }

            Log.TraceExit(retval);
        }

        /// <summary>
        /// Sets only lastRun for one import type and leaves every other column as it is; the time
        /// passes through DataHelper.DateTime2dbDateTimeFormat, as the other writes do for
        /// ExecutionStartTime.
        /// </summary>
        public void UpdateLastRun(DateTime lastRun, int importTypeID, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] {lastRun, importTypeID, transaction});

            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            int retval;
            string stmt = "UPDATE ImportTypeConfiguration "
                        + "SET lastRun =" + DataHelper.GetParameterName("lastRun") + " "
                        + "WHERE importTypeId =" + DataHelper.GetParameterName("importTypeID");
            try
            {
                IDataParameter[] sqlParm = 
                {
                                               DataHelper.GetParameter("lastRun", DataHelper.DateTime2dbDateTimeFormat(lastRun)),
                                               DataHelper.GetParameter("importTypeID", importTypeID)
                                            };

                if (transaction == null)
                    retval = dataHelper.ExecuteNonQuery(CommandType.Text, stmt, sqlParm);
                else
                    retval = dataHelper.ExecuteNonQuery(transaction, CommandType.Text, stmt, sqlParm);
            }

            catch (DbException e)
            {
                throw new CouldNotFetchDataException("Update Import Type Configuration Failed " + e.Message);
            }
            catch (Exception e)
            {
                throw new CouldNotFetchDataException("Error while updating Import Type Configuration setup: ", e);
            }

            Log.TraceExit(retval);
        }
    }
}
