/*
 * Reads and writes export setups and the tables that hang off them by setup id: sorting rules,
 * fixed field formats, XML and JSON layout nodes, header and footer lines, pfield include and
 * exclude filters, and API configuration. Each public method gets its own data helper, builds
 * parameterised SQL, and runs it on the caller's transaction or, for most methods, on its own when
 * none is passed. Rows are mapped through reader wrappers into cargo objects. A full save runs
 * NewExportSetup first and passes the returned id to the child inserts; a child set is replaced by
 * deleting all rows for the setup and inserting the new ones. The only shared state is the static
 * trace logger, and errors are either wrapped in CouldNotFetchDataException, traced and rethrown,
 * or passed through unchanged, depending on the method.
 */
namespace Calmeria.DataAccess.Integration
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Linq;

    using Calmeria.Cargo.Felles;
    using Calmeria.Cargo.Integration;
    using Calmeria.Cargo.Integration.Export;
    using Calmeria.Cargo.Jobb;
    using Calmeria.DataAccess.Felles;

    using SupportLibrary.Data;
    using SupportLibrary.Exceptions;
    using SupportLibrary.Logging;

    using DataHelper = SupportLibrary.Data.DataHelper;

    /// <summary>
    /// Data access for export setups and their child tables. Every public method takes an optional
    /// transaction. When it is null, the statement runs outside a transaction; otherwise it joins
    /// the caller's transaction, so multi-table saves can be made atomic by the caller.
    /// </summary>
    public class ExportSetupSqlDb : AbstractDataAccess
    {
        /// <summary>
        /// Shared trace logger for all instances of this data access class.
        /// </summary>
        private static readonly ITraceLog Log = LogHelper.GetTraceLogger(typeof(ExportSetupSqlDb));

        /// <summary>
        /// Holds no instance state, so construction only traces. Any instance behaves the same as
        /// any other, and no connection or helper is kept between calls.
        /// </summary>
        public ExportSetupSqlDb()
        {
            Log.TraceEntry();
            Log.TraceExit();
        }

        /// <summary>
        /// Reads the single ExportSetup row for the id into a cargo. Only the main row is loaded.
        /// Sorting, formats, layouts, headers, pfield filters and API configuration each come from
        /// their own Get method, called with the same id.
        /// </summary>
        public ExportSetupCargo GetExportSetup(int setupId, ITransactionHelper transaction)
        {
            // Traced on entry and exit like most methods here. The pfield filter methods do not
            // trace.
            Log.TraceEntry(new object[] { setupId, transaction });
            // A new data helper is taken on every call and never stored on the instance, so
            // consecutive calls share nothing except the transaction the caller passes in.
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            // Declared outside the try block so the finally block can reach it. It stays null if
            // ExecuteReader throws, which is why the finally block checks for null before closing.
            IDataReader dataReader = null;
            // Stays null unless Read returns a row, so this initial value is the not-found result
            // that reaches the caller.
            ExportSetupCargo exportSetupCargo = null;

            // Only the first matching row is used. The result is null when no setup has this id,
            // so callers must check for null.
            var sql =
                "SELECT * FROM ExportSetup WHERE setupID = " + DataHelper.GetParameterName("setupId");

            try
            {
                // The name "setupId" must be spelled the same here and in the GetParameterName
                // call that built the placeholder in the SQL, or the value will not bind to the
                // WHERE clause.
                var sqlParams = new IDataParameter[] {DataHelper.GetParameter("setupId", setupId)};
                // Chooses the non-transactional overload when no transaction is given. This
                // pattern repeats throughout the class.
                dataReader = transaction == null
                    ? dataHelper.ExecuteReader(CommandType.Text, sql, sqlParams)
                    : dataHelper.ExecuteReader(transaction, CommandType.Text, sql, sqlParams);
                // A missing row is not an error; the method then returns null.
                if (dataReader.Read())
                {
                    // The wrapper is built only after Read has returned true, so every property it
                    // exposes comes from the row that was just read.
                    var reader = new ExportSetupReader(dataReader);
                    // The 24 arguments are positional and must follow the constructor's parameter
                    // order. The same argument list appears again in both list methods, so a new
                    // setup column has to be added there too, as well as to the insert and the
                    // update.
                    exportSetupCargo = new ExportSetupCargo(
                            reader.SetUpId,
                            reader.SetUpName,
                            reader.SetUpType,
                            reader.BackupFiletoDB,
                            reader.Selection,
                            reader.Format,
                            reader.PunctuationMark,
                            reader.Footer,
                            reader.Bruker_Id,
                            reader.ApprovalLevel,
                            reader.SumLevel,
                            reader.ApprovedMark,
                            reader.TransferredMark,
                            reader.ExportFileAction,
                            reader.ExportTransferOption,
                            reader.UseOtCriteria,
                            reader.FileEncode,
                            reader.FilePath,
                            reader.AssignedEmployeesOnly,
                            reader.FileName,
                            reader.UseActualPercentage,
                            reader.WageType,
                            reader.RegistrationMethod,
                            reader.ExportFromRegistrations);
                }
            }
            catch (Exception ex)
            {
                // Any failure, including a read or conversion error in the reader, is wrapped so
                // callers see a single exception type.
                throw new CouldNotFetchDataException("Error while selecting specified export setup: ", ex);
            }
            finally
            {
                // The reader is closed on every path, including after an exception. With a shared
                // connection, an open reader would block later commands.
                if (dataReader != null)
                {
                    dataReader.Close();
                }
            }

            // The traced value may be null, which is the normal result when no setup has the id.
            Log.TraceExit(exportSetupCargo);
            return exportSetupCargo;
        }

        /// <summary>
        /// Get pfield filter for specific export.
        /// </summary>
        /// <param name="setupId">The setup id of the export.</param>
        /// <param name="transaction">The transaction to run in.</param>
        /// <returns>A pfield filter.</returns>
        public PfieldFilter GetExportSetupPfieldFilter(int setupId, ITransactionHelper transaction)
        {
            // This method traces nothing, unlike most of its neighbours, so a failure here leaves
            // no entry or exit line in the trace log.
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataReader dataReader = null;
            // The filter object is created before the query runs. An id with no filter rows
            // therefore returns a filter with two empty selections, not null.
            PfieldFilter pfieldFilter = new PfieldFilter();

            // The columns are listed explicitly because the loop reads them by position. Index 1
            // is filter_type, 2 is pfield_level_id and 3 is pfield_filter, and export_setup_id at
            // index 0 is never read. Reordering this list would change what each index returns.
            var sql =
                @"SELECT export_setup_id, filter_type, pfield_level_id, pfield_filter " +
                @"FROM export_setup_pfield_filter " +
                @"WHERE export_setup_id = " + DataHelper.GetParameterName("setupId");

            try
            {
                var sqlParams = new IDataParameter[] { DataHelper.GetParameter("setupId", setupId) };
                // Unlike most readers here, this always uses the transaction overload, even when
                // the transaction is null. There is no catch block, so database errors reach the
                // caller unwrapped rather than as CouldNotFetchDataException.
                dataReader = dataHelper.ExecuteReader(transaction, CommandType.Text, sql, sqlParams);

                // Create empty selections
                pfieldFilter.IncludedPfields = new PfieldSelections();
                // Both selections are replaced with new, empty ones before any row is read. The
                // returned filter therefore never carries a null selection, even when no row
                // matches.
                pfieldFilter.ExcludedPfields = new PfieldSelections();

                // Create dictionary for type => PfieldSelections.
                Dictionary<string, PfieldSelections> selectionsByType = new Dictionary<string, PfieldSelections>
                {
                    { "include", pfieldFilter.IncludedPfields },
                    { "exclude", pfieldFilter.ExcludedPfields }
                };

                // Each row adds one value. For example, rows (include, 2, A), (include, 2, B) and
                // (exclude, 3, C) give IncludedPfields {pfield2: [A, B]} and ExcludedPfields
                // {pfield3: [C]}.
                while (dataReader.Read())
                {
                    // Fetch from DB (Type, Level, Value)
                    string type = (string)dataReader[1];
                    // These are direct casts from object. A NULL column comes back as DBNull, and
                    // a non-string column type also throws InvalidCastException instead of
                    // yielding null or text. The level column must therefore hold strings.
                    string level = (string)dataReader[2];
                    string value = (string)dataReader[3];

                    // Lookup from level to pfield_level_id
                    string pfieldLevelId = GetPfieldLevelIdFromLevel(level);

                    // Create pfield list in selection if needed
                    List<string> pfields;
                    // The stored filter_type is used directly as the dictionary key. Only
                    // "include" and "exclude" are accepted; any other value, or a different letter
                    // case, throws KeyNotFoundException and aborts the whole read. The level list
                    // is created the first time a level appears, so several rows with the same
                    // type and level accumulate values in one list.
                    if (!selectionsByType[type].TryGetValue(pfieldLevelId, out pfields))
                    {
                        // The new list is registered in the selection before any value is added.
                        // The pfields.Add call below fills this same list object, so no second
                        // store into the selection is needed.
                        pfields = new List<string>();
                        selectionsByType[type].Add(pfieldLevelId, pfields);
                    }

                    // Add to list of pfields
                    pfields.Add(value);
                }
            }
            finally
            {
                if (dataReader != null)
                {
                    dataReader.Close();
                }
            }

            // Returned even when no rows matched, in which case both selections are empty.
            return pfieldFilter;
        }

        private string GetPfieldLevelIdFromLevel(string level)
        {
            // Maps a stored level to the key used in PfieldSelections by prefixing "pfield". For
            // example, level "2" becomes "pfield2". GetLevelFromPfieldLevelId reverses this, so
            // the two must change together or filters will not survive a save and reload.
            return "pfield" + level;
        }

        /// <summary>
        /// Returns the setups whose setuptype matches any of the given types, keyed by setup id. A
        /// null list throws NullReferenceException in the foreach below. That loop is outside the
        /// try block, so the error reaches the caller unwrapped.
        /// </summary>
        public ExportSetupListe ListExportSetupOfType(List<ExportTypeEnum> exportTypeList, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { exportTypeList, transaction });
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataReader dataReader = null;
            // Created before the empty-list check, so an empty type list still returns a non-null,
            // empty list.
            var exportSetupListe = new ExportSetupListe();

            // Enum values are converted with ToString, which gives the member name, not the
            // numeric value.
            var stringList = new List<string>();

            foreach (var exporttype in exportTypeList)
            {
                stringList.Add(exporttype.ToString());
            }

            // Expands the placeholder into one parameter per type name. For example, two types
            // yield "setuptype In(p0,p1)" with two matching parameters. Types are compared by
            // their enum names as strings, so stored setuptype values must hold those names.
            var expandInClause = SQLHelper.ExpandInClauseAndParameterList("setuptype In({0})", stringList);
            // Only the generated placeholders enter the SQL text; the type names themselves travel
            // as parameters. The expanded clause is put inside parentheses so that it stays one
            // condition in the WHERE clause.
            var sql =
                string.Format(
                    "SELECT * FROM ExportSetup where ({0})",
                    expandInClause.Query);

            // The parameter array is built even for an empty list. In that case it simply goes
            // unused, because the query is skipped.
            var sqlParams = expandInClause.Parameters.ToArray();

            // An empty type list returns an empty result without touching the database. The IN
            // clause built above would be empty and would not form a valid query, so this check
            // must stay ahead of execution.
            if (exportTypeList.Count > 0)
            {
                try
                {
                    dataReader = transaction == null
                        ? dataHelper.ExecuteReader(CommandType.Text, sql, sqlParams)
                        : dataHelper.ExecuteReader(transaction, CommandType.Text, sql, sqlParams);
                    // The reader wrapper is created once and reused across rows. It reads from the
                    // current row of the underlying reader, so it must only be used after Read()
                    // has returned true.
                    var reader = new ExportSetupReader(dataReader);
                    // The query has no ORDER BY, so the order in which rows reach the list is
                    // whatever the server returns. Callers should look setups up by id rather than
                    // rely on position.
                    while (dataReader.Read())
                    {
                        // This is the same positional 24-argument mapping as in GetExportSetup,
                        // and it must be kept in step with it.
                        var exportSetupCargo = new ExportSetupCargo(
                            reader.SetUpId,
                            reader.SetUpName,
                            reader.SetUpType,
                            reader.BackupFiletoDB,
                            reader.Selection,
                            reader.Format,
                            reader.PunctuationMark,
                            reader.Footer,
                            reader.Bruker_Id,
                            reader.ApprovalLevel,
                            reader.SumLevel,
                            reader.ApprovedMark,
                            reader.TransferredMark,
                            reader.ExportFileAction,
                            reader.ExportTransferOption,
                            reader.UseOtCriteria,
                            reader.FileEncode,
                            reader.FilePath,
                            reader.AssignedEmployeesOnly,
                            reader.FileName,
                            reader.UseActualPercentage,
                            reader.WageType,
                            reader.RegistrationMethod,
                            reader.ExportFromRegistrations);
                        // The list is keyed by SetupId. If the list rejects duplicate keys the way
                        // a dictionary does, a repeated id would abort the read, but setupID is
                        // expected to be unique.
                        exportSetupListe.Add(exportSetupCargo.SetupId, exportSetupCargo);
                    }
                }
                catch (Exception ex)
                {
                    // The message names the list operation, which tells this failure apart from a
                    // single-setup read in the logs. The exception type is the same for both.
                    throw new CouldNotFetchDataException("Error while retreiving Export setup list: ", ex);
                }
                finally
                {
                    if (dataReader != null)
                    {
                        dataReader.Close();
                    }
                }
            }

            Log.TraceExit(exportSetupListe);
            return exportSetupListe;
        }

        /// <summary>
        /// Loads every ExportSetup row through the same mapping as ListExportSetupOfType, but
        /// without a type filter or an empty-list shortcut. An empty table gives an empty, non-null
        /// list.
        /// </summary>
        public ExportSetupListe ListAllExportSetup(ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { transaction });
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataReader dataReader = null;
            var exportSetupListe = new ExportSetupListe();

            // Returns every setup regardless of type.
            var sql = "SELECT * FROM ExportSetup";

            try
            {
                // No parameters are needed, so the overloads without a parameter array are used in
                // both branches.
                dataReader = transaction == null
                    ? dataHelper.ExecuteReader(CommandType.Text, sql)
                    : dataHelper.ExecuteReader(transaction, CommandType.Text, sql);
                var reader = new ExportSetupReader(dataReader);
                while (dataReader.Read())
                {
                    var exportSetupCargo = new ExportSetupCargo(
                        reader.SetUpId,
                        reader.SetUpName,
                        reader.SetUpType,
                        reader.BackupFiletoDB,
                        reader.Selection,
                        reader.Format,
                        reader.PunctuationMark,
                        reader.Footer,
                        reader.Bruker_Id,
                        reader.ApprovalLevel,
                        reader.SumLevel,
                        reader.ApprovedMark,
                        reader.TransferredMark,
                        reader.ExportFileAction,
                        reader.ExportTransferOption,
                        reader.UseOtCriteria,
                        reader.FileEncode,
                        reader.FilePath,
                        reader.AssignedEmployeesOnly,
                        reader.FileName,
                        reader.UseActualPercentage,
                        reader.WageType,
                        reader.RegistrationMethod,
                        reader.ExportFromRegistrations);
                    // Keyed by SetupId, as in ListExportSetupOfType.
                    exportSetupListe.Add(exportSetupCargo.SetupId, exportSetupCargo);
                }
            }
            catch (Exception ex)
            {
                throw new CouldNotFetchDataException("Error while retreiving All Export setup list: ", ex);
            }
            finally
            {
                if (dataReader != null)
                {
                    dataReader.Close();
                }
            }

            Log.TraceExit(exportSetupListe);
            return exportSetupListe;
        }

        /// <summary>
        /// Inserts a setup and returns its new setupID. Child rows such as sorting, formats,
        /// headers, filters and API configuration are saved separately, using this id.
        /// </summary>
        public int NewExportSetup(ExportSetupCargo exportSetupCargo, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { exportSetupCargo, transaction });
            var dataHelper = DataHelper.GetDataHelperObject();
            // The insert leaves setupID out of its column list, so the database generates it, and
            // SCOPE_IDENTITY reads that value back. The variable is assigned only inside the try
            // block. Because the catch always throws, it holds a value whenever the trace and
            // return are reached.
            int identity;

            // Column list and VALUES list are positional. Both must stay in the same order, with
            // the same count.
            var sql =
                "INSERT INTO ExportSetup " +
                "(setupName, setupType, backupFiletoDB, selection, format, punctuationMark, footer, brukerID, " +
                "ApprovalLevel, SumLevel, ApprovedMark, TransferredMark,ExportFileAction, ExportTransferOption," +
                "UseOtCriteria,FileEncode, wage_type, assigned_employees, " +
                "FilePath, FileName, UseActualPercentage, RegistrationMethod, ExportFromRegistrations" +
                ") " +
                "VALUES (" +
                DataHelper.GetParameterName("SetupName") + "," +
                DataHelper.GetParameterName("SetupType") + "," +
                DataHelper.GetParameterName("BackupFileToDb") + "," +
                DataHelper.GetParameterName("Selection") + "," +
                DataHelper.GetParameterName("Format") + "," +
                DataHelper.GetParameterName("PunctuationMark") + "," +
                DataHelper.GetParameterName("Footer") + "," +
                DataHelper.GetParameterName("UserId") + "," +
                DataHelper.GetParameterName("ApprovalLevel") + "," +
                DataHelper.GetParameterName("SumLevel") + "," +
                DataHelper.GetParameterName("ApprovedMark") + "," +
                DataHelper.GetParameterName("TransferredMark") + "," +
                DataHelper.GetParameterName("ExportFileAction") + "," +
                DataHelper.GetParameterName("ExportTransferOption") + "," +
                DataHelper.GetParameterName("UseOtCriteria") + "," +
                DataHelper.GetParameterName("FileEncode") + "," +
                DataHelper.GetParameterName("WageType") + "," +
                DataHelper.GetParameterName("AssignedEmployeesOnly") + "," +
                DataHelper.GetParameterName("FilePath") + "," +
                DataHelper.GetParameterName("FileName") + "," +
                DataHelper.GetParameterName("UseActualPercentage") + "," +
                DataHelper.GetParameterName("RegistrationMethod") + "," +
                DataHelper.GetParameterName("ExportFromRegistrations") +
                ") " +
                "SELECT " + DataHelper.GetParameterName("output") + " = SCOPE_IDENTITY()";

            // The insert and the SCOPE_IDENTITY read are sent as one batch, so the identity comes
            // from this insert and not from a trigger or another session.
            try
            {
                // Output parameter that receives the new setupID. It is declared as a 4-byte
                // integer, which matches the int cast below.
                IDataParameter outputparam = DataHelper.GetParameter("output", GeneralDbType.Int, 4, ParameterDirection.Output);

                // Values are normalised before saving. Bool2Int stores flags as integers.
                // IntMin2inull stores an unset integer as NULL, and EmptyString2Null stores an
                // empty string as NULL. FilePath and FileName go the other way, storing null as an
                // empty string, so those two columns never receive NULL from here. The parameter
                // names must match the placeholders in the SQL above.
                var sqlParams = new IDataParameter[]
                                    {
                                        DataHelper.GetParameter("SetupName", exportSetupCargo.SetupName),
                                        DataHelper.GetParameter("SetupType", exportSetupCargo.SetupType),
                                        DataHelper.GetParameter(
                                            "BackupFileToDb",
                                            DataHelper.Bool2Int(exportSetupCargo.BackupFileToDb)),
                                        DataHelper.GetParameter(
                                            "Selection",
                                            DataHelper.IntMin2inull(exportSetupCargo.Selection)),
                                        DataHelper.GetParameter("Format", DataHelper.IntMin2inull(exportSetupCargo.Format)),
                                        DataHelper.GetParameter(
                                            "PunctuationMark",
                                            DataHelper.EmptyString2Null(exportSetupCargo.PunctuationMark)),
                                        DataHelper.GetParameter(
                                            "Footer",
                                            DataHelper.EmptyString2Null(exportSetupCargo.Footer)),
                                        DataHelper.GetParameter(
                                            "UserId",
                                            DataHelper.EmptyString2Null(exportSetupCargo.UserId)),
                                        DataHelper.GetParameter(
                                            "ApprovalLevel",
                                            DataHelper.IntMin2inull(exportSetupCargo.ApprovalLevel)),
                                        DataHelper.GetParameter(
                                            "SumLevel",
                                            DataHelper.IntMin2inull(exportSetupCargo.SumLevel)),
                                        DataHelper.GetParameter(
                                            "ApprovedMark",
                                            DataHelper.Bool2Int(exportSetupCargo.ApprovedMark)),
                                        DataHelper.GetParameter(
                                            "TransferredMark",
                                            DataHelper.Bool2Int(exportSetupCargo.TransferredMark)),
                                        DataHelper.GetParameter(
                                            "ExportFileAction",
                                            DataHelper.IntMin2inull(exportSetupCargo.ExportFileAction)),
                                        DataHelper.GetParameter(
                                            "ExportTransferOption",
                                            DataHelper.IntMin2inull(exportSetupCargo.ExportTransferOption)),
                                        DataHelper.GetParameter(
                                            "UseOtCriteria",
                                            DataHelper.Bool2Int(exportSetupCargo.UseOtCriteria)),
                                        DataHelper.GetParameter(
                                            "FileEncode",
                                            DataHelper.EmptyString2Null(exportSetupCargo.FileEncode)),
                                        DataHelper.GetParameter("WageType", DataHelper.NullToDbNull(exportSetupCargo.WageType)),
                                        DataHelper.GetParameter(
                                            "AssignedEmployeesOnly",
                                            DataHelper.Bool2Int(exportSetupCargo.AssignedEmployeesOnly)),
                                        DataHelper.GetParameter(
                                            "FilePath",
                                            DataHelper.Null2EmptyString(exportSetupCargo.FilePath)),
                                        DataHelper.GetParameter(
                                            "FileName",
                                            DataHelper.Null2EmptyString(exportSetupCargo.FileName)),
                                        DataHelper.GetParameter(
                                            "UseActualPercentage",
                                            DataHelper.Bool2Int(exportSetupCargo.UseActualPercentage)),
                                        DataHelper.GetParameter(
                                            "RegistrationMethod",
                                            DataHelper.IntMin2inull((int)exportSetupCargo.RegistrationMethod)),
                                        DataHelper.GetParameter(
                                            "ExportFromRegistrations",
                                            DataHelper.Bool2Int(exportSetupCargo.ExportFromRegistrations)),
                                        outputparam
                                    };
                // The affected row count returned by ExecuteNonQuery is not used. Success is
                // judged only by the output parameter read after the call.
                if (transaction == null)
                {
                    dataHelper.ExecuteNonQuery(CommandType.Text, sql, sqlParams);
                }
                else
                {
                    dataHelper.ExecuteNonQuery(transaction, CommandType.Text, sql, sqlParams);
                }

                // Read only after the command has run. If the insert affected no row,
                // SCOPE_IDENTITY is NULL, the value would be DBNull, and this cast would throw;
                // that error is wrapped below.
                identity = (int)outputparam.Value;
            }
            catch (Exception ex)
            {
                // Insert failures are raised as CouldNotFetchDataException like the read failures,
                // so callers that catch that type also catch a failed insert.
                throw new CouldNotFetchDataException("Error while inserting Export Setup : ", ex);
            }

            // For example, if the new row gets setupID 42, the caller passes 42 to
            // NewExportSetupSorting, NewExportSetupFormat, NewExportHeaderSetup and the other
            // child inserts.
            Log.TraceExit(identity);
            return identity;
        }

        /// <summary>
        /// Overwrites every column of the setup row identified by SetupId. The number of affected
        /// rows is logged but not returned, so updating a missing id passes silently.
        /// </summary>
        public void UpdateExportSetup(ExportSetupCargo exportSetupCargo, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { exportSetupCargo, transaction });
            var dataHelper = DataHelper.GetDataHelperObject();
            // Holds the affected row count, which is 0 when no row has the given SetupId. It is
            // traced but not returned.
            int result;

            // Every column is assigned, so a cargo field left at its default overwrites whatever
            // is stored. There is no partial update. SetupId appears only in the WHERE clause and
            // is never changed.
            var sql =
                "Update ExportSetup " +
                "Set setupName =" + DataHelper.GetParameterName("SetupName") +
                ", setupType=" + DataHelper.GetParameterName("SetupType") +
                ", backupFiletoDB=" + DataHelper.GetParameterName("BackupFileToDb") +
                ", selection=" + DataHelper.GetParameterName("0") +
                ", format=" + DataHelper.GetParameterName("Format") +
                ", punctuationMark=" + DataHelper.GetParameterName("PunctuationMark") +
                ", footer=" + DataHelper.GetParameterName("Footer") +
                ", brukerID=" + DataHelper.GetParameterName("UserId") +
                ", ApprovalLevel=" + DataHelper.GetParameterName("ApprovalLevel") +
                ", SumLevel=" + DataHelper.GetParameterName("SumLevel") +
                ", ApprovedMark=" + DataHelper.GetParameterName("ApprovedMark") +
                ", TransferredMark=" + DataHelper.GetParameterName("TransferredMark") +
                ",ExportFileAction=" + DataHelper.GetParameterName("ExportFileAction") +
                ",ExportTransferOption=" + DataHelper.GetParameterName("ExportTransferOption") +
                ",UseOtCriteria=" + DataHelper.GetParameterName("UseOtCriteria") +
                ", FileEncode =" + DataHelper.GetParameterName("FileEncode") +
                ", wage_type = " + DataHelper.GetParameterName("WageType") +
                ", assigned_employees=" + DataHelper.GetParameterName("AssignedEmployeesOnly") +
                ", FilePath=" + DataHelper.GetParameterName("FilePath") +
                ", FileName=" + DataHelper.GetParameterName("FileName") +
                ", UseActualPercentage=" + DataHelper.GetParameterName("UseActualPercentage") +
                ", RegistrationMethod=" + DataHelper.GetParameterName("RegistrationMethod") +
                ", ExportFromRegistrations=" + DataHelper.GetParameterName("ExportFromRegistrations") +
                " where setupID = " + DataHelper.GetParameterName("SetupId");

            try
            {
                // Most values go through the same conversions as in NewExportSetup. SetupId is
                // added last for the WHERE clause. The two parameter lists must stay in step, or a
                // save followed by an edit would store a column differently on each path.
                var sqlParams = new IDataParameter[]
                                    {
                                        DataHelper.GetParameter("SetupName", exportSetupCargo.SetupName),
                                        DataHelper.GetParameter("SetupType", exportSetupCargo.SetupType),
                                        DataHelper.GetParameter(
                                            "BackupFileToDb",
                                            DataHelper.Bool2Int(exportSetupCargo.BackupFileToDb)),
                                        DataHelper.GetParameter(
                                            "0",
                                            DataHelper.IntMin2inull(exportSetupCargo.Selection.GetHashCode())),
                                        DataHelper.GetParameter("Format", DataHelper.IntMin2inull(exportSetupCargo.Format)),
                                        DataHelper.GetParameter(
                                            "PunctuationMark",
                                            DataHelper.EmptyString2Null(exportSetupCargo.PunctuationMark)),
                                        DataHelper.GetParameter(
                                            "Footer",
                                            DataHelper.EmptyString2Null(exportSetupCargo.Footer)),
                                        DataHelper.GetParameter(
                                            "UserId",
                                            DataHelper.EmptyString2Null(exportSetupCargo.UserId)),
                                        DataHelper.GetParameter(
                                            "ApprovalLevel",
                                            DataHelper.IntMin2inull(exportSetupCargo.ApprovalLevel)),
                                        DataHelper.GetParameter(
                                            "SumLevel",
                                            DataHelper.IntMin2inull(exportSetupCargo.SumLevel)),
                                        DataHelper.GetParameter(
                                            "ApprovedMark",
                                            DataHelper.Bool2Int(exportSetupCargo.ApprovedMark)),
                                        DataHelper.GetParameter(
                                            "TransferredMark",
                                            DataHelper.Bool2Int(exportSetupCargo.TransferredMark)),
                                        DataHelper.GetParameter(
                                            "ExportFileAction",
                                            DataHelper.IntMin2inull(exportSetupCargo.ExportFileAction)),
                                        DataHelper.GetParameter(
                                            "ExportTransferOption",
                                            DataHelper.IntMin2inull(exportSetupCargo.ExportTransferOption)),
                                        DataHelper.GetParameter(
                                            "UseOtCriteria",
                                            DataHelper.Bool2Int(exportSetupCargo.UseOtCriteria)),
                                        DataHelper.GetParameter(
                                            "FileEncode",
                                            DataHelper.EmptyString2Null(exportSetupCargo.FileEncode)),
                                        DataHelper.GetParameter("WageType", DataHelper.NullToDbNull(exportSetupCargo.WageType)),
                                        DataHelper.GetParameter(
                                            "AssignedEmployeesOnly",
                                            DataHelper.Bool2Int(exportSetupCargo.AssignedEmployeesOnly)),
                                        DataHelper.GetParameter(
                                            "FilePath",
                                            DataHelper.Null2EmptyString(exportSetupCargo.FilePath)),
                                        DataHelper.GetParameter(
                                            "FileName",
                                            DataHelper.Null2EmptyString(exportSetupCargo.FileName)),
                                        DataHelper.GetParameter(
                                            "UseActualPercentage",
                                            DataHelper.Bool2Int(exportSetupCargo.UseActualPercentage)),
                                        DataHelper.GetParameter(
                                            "RegistrationMethod",
                                            DataHelper.IntMin2inull((int)exportSetupCargo.RegistrationMethod)),
                                        DataHelper.GetParameter(
                                            "ExportFromRegistrations",
                                            DataHelper.Bool2Int(exportSetupCargo.ExportFromRegistrations)),
                                        DataHelper.GetParameter("SetupId", exportSetupCargo.SetupId)
                                    };

                // The affected row count is only traced.
                result = transaction == null
                    ? dataHelper.ExecuteNonQuery(CommandType.Text, sql, sqlParams)
                    : dataHelper.ExecuteNonQuery(transaction, CommandType.Text, sql, sqlParams);
            }
            catch (Exception ex)
            {
                throw new CouldNotFetchDataException("Error while updating Export Setup: ", ex);
            }

            // Only the row count is traced. The method returns nothing, so callers cannot tell
            // whether a row was changed.
            Log.TraceExit(result);
        }

        /// <summary>
        /// Insert the pfield filter for an export.
        /// </summary>
        /// <param name="exportSetupId">The id of the export setup.</param>
        /// <param name="pfieldFilter">The filter to insert</param>
        /// <param name="transaction">The transaction to use</param>
        public void InsertExportSetupPfieldFilter(int exportSetupId, PfieldFilter pfieldFilter, ITransactionHelper transaction)
        {
            // Has no try or catch and no tracing, so an error from any single row insert reaches
            // the caller unwrapped. Rows inserted before the failure remain unless the caller
            // rolls back its transaction. A null pfieldFilter throws when the pairs below are
            // built.
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();

            // Pair each filter type with its pfield selections
            var dictionaries = new[]
            {
                new { Type = "include", Items = pfieldFilter.IncludedPfields },
                new { Type = "exclude", Items = pfieldFilter.ExcludedPfields }
            };

            // One SQL text is reused for every row; only the four parameter values change between
            // executions. The placeholder names must match the GetParameter names inside the loop.
            var insertSql = @"INSERT INTO export_setup_pfield_filter
             (export_setup_id, filter_type, pfield_level_id, pfield_filter)
             VALUES
             (" + DataHelper.GetParameterName("exportSetupId") + ", " + DataHelper.GetParameterName("Type") + ", " + DataHelper.GetParameterName("level") + ", " + DataHelper.GetParameterName("item") + ")";

            // Include rows are written before exclude rows. The Type string written here is the
            // same key that GetExportSetupPfieldFilter uses to pick a selection when it reads the
            // rows back.
            foreach (var filterSet in dictionaries)
            {
                // A null selection is skipped, so a filter with only includes or only excludes is
                // stored as just those rows.
                if (filterSet.Items != null)
                {
                    // Each entry pairs a key such as "pfield2" with the list of values selected at
                    // that level.
                    foreach (KeyValuePair<string, List<string>> filter in filterSet.Items)
                    {
                        // For example, key "pfield2" is stored as level "2", and
                        // GetExportSetupPfieldFilter turns "2" back into "pfield2" when it reads
                        // the row.
                        var level = GetLevelFromPfieldLevelId(filter.Key);

                        // One row is inserted per value, each as a separate statement. An empty
                        // value list for a level writes nothing, so that level does not come back
                        // when the filter is read. No existing rows are removed here, so callers
                        // that replace a filter call DeleteExportSetupPfieldFilter first, in the
                        // same transaction, to avoid duplicate rows.
                        foreach (var value in filter.Value)
                        {
                            // Always uses the transaction overload, as the read does, whatever the
                            // transaction argument holds. For example, two levels with three
                            // values each run six separate inserts.
                            dataHelper.ExecuteNonQuery(
                                transaction,
                                CommandType.Text, 
                                insertSql, 
                                new IDataParameter[] 
                                {
                                    DataHelper.GetParameter("exportSetupId", exportSetupId),
                                    DataHelper.GetParameter("Type", filterSet.Type),
                                    DataHelper.GetParameter("level", level),
                                    DataHelper.GetParameter("item", value)
                                });
                        }
                    }
                }
            }
        }

        private string GetLevelFromPfieldLevelId(string pfieldId)
        {
            // Reverses GetPfieldLevelIdFromLevel by stripping the "pfield" prefix, so "pfield2" is
            // stored as level "2". Replace removes every occurrence of "pfield", not just a
            // leading one, so keys are expected to contain it only once, as a prefix.
            return pfieldId.Replace("pfield", string.Empty);
        }

        /// <summary>
        /// Delete exports setup pfield filter
        /// </summary>
        /// <param name="exportSetupId">The setup id of export</param>
        /// <param name="transaction">The transaction to use</param>
        public void DeleteExportSetupPfieldFilter(int exportSetupId, ITransactionHelper transaction)
        {
            // Removes include and exclude rows alike for the setup. Like the insert, it neither
            // traces nor catches, so database errors reach the caller as they are.
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();

            string deleteSql =
                "DELETE FROM export_setup_pfield_filter WHERE export_setup_id = " + DataHelper.GetParameterName("exportSetupId");

            // The row count is discarded, so removing filters from a setup that has none gives no
            // signal either way.
            dataHelper.ExecuteNonQuery(
                transaction, 
                CommandType.Text,
                deleteSql,
                new IDataParameter[] 
                {
                    DataHelper.GetParameter("exportSetupId", exportSetupId)
                });
        }

        /// <summary>
        /// Deletes only the ExportSetup row. Sorting, formats, headers, XML and JSON layouts,
        /// pfield filters and API configuration have their own delete methods. Returns the affected
        /// row count, which is 0 when the id does not exist.
        /// </summary>
        public int DeleteExportSetup(int setupId, ITransactionHelper transaction)
        {
            // Only the ExportSetup row is removed here. When a whole setup and its children must
            // disappear together, the caller runs the child deletes and this one in one
            // transaction.
            Log.TraceEntry(new object[] { setupId, transaction });
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            int result;

            var sql =
                "Delete from ExportSetup where setupId =" +
                DataHelper.GetParameterName("setupId");

            try
            {
                var sqlParams = new IDataParameter[] { DataHelper.GetParameter("setupId", setupId) };
                // Shares the non-transactional and transactional choice used throughout. The count
                // is both traced and returned, so callers can check for 0.
                result = transaction == null
                    ? dataHelper.ExecuteNonQuery(CommandType.Text, sql, sqlParams)
                    : dataHelper.ExecuteNonQuery(transaction, CommandType.Text, sql, sqlParams);
            }
            catch (Exception ex)
            {
                throw new CouldNotFetchDataException("Error while deleting Export Setup: ", ex);
            }

            Log.TraceExit(result);
            return result;
        }

        /// <summary>
        /// True when another setup already uses this name. The setup's own id is excluded, so
        /// renaming a setup to its current name is not reported as a clash; for a new setup, pass
        /// an id that no row has. The comparison follows the database collation, so case
        /// sensitivity depends on the server.
        /// </summary>
        public bool CheckIfSetuptNameIsInUse(int setupID, string setupName, ITransactionHelper transaction)
        {
            // Traces the name and id on entry. The setupID argument is used only to exclude a row,
            // never to find one.
            Log.TraceEntry(new object[] { setupID, setupName, transaction });
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();

            var sqlParams = new IDataParameter[]
            {
                DataHelper.GetParameter("setupName", setupName),
                DataHelper.GetParameter("setupID", setupID)
            };

            // Example: with rows (1, "Payroll") and (2, "Hours"), checking id 1 with "Payroll"
            // counts 0 and returns false, while id 0 with "Payroll" counts 1 and returns true.
            // Convert.ToInt32 below accepts whichever integer type the scalar comes back as, and
            // any nonzero count means the name is taken.
            string sql = "SELECT COUNT(*) FROM ExportSetup WHERE SetupName = " + DataHelper.GetParameterName("setupName") +
                " and SetupID <>" + DataHelper.GetParameterName("setupID") + " ";

            // COUNT(*) always returns one row, so the scalar is never null here.
            bool retval = (Convert.ToInt32(transaction == null ? dataHelper.ExecuteScalar(CommandType.Text, sql, sqlParams) : dataHelper.ExecuteScalar(transaction, CommandType.Text, sql, sqlParams)) != 0);
            Log.TraceExit(retval);
            return retval;
        }

        /// <summary>
        /// Returns the id, path and name of every setup, for example for bulk path maintenance.
        /// This has no catch block, so errors are not wrapped.
        /// </summary>
        public List<FilePathCargo> GetExportSetUpFilePaths(ITransactionHelper transaction)
        {
            // Builds one small cargo per setup, carrying only the id, path and name.
            Log.TraceEntry(new object[] { transaction });
            List<FilePathCargo> filePaths = new List<FilePathCargo>();
            IDataReader dataReader = null;

            var dataHelper = DataHelper.GetDataHelperObject();

            // The full row is selected, but only three values are taken from it, through the same
            // reader wrapper the setup queries use.
            string sql = "select * from ExportSetup";
            try
            {
                dataReader = transaction == null
                                   ? dataHelper.ExecuteReader(CommandType.Text, sql)
                                   : dataHelper.ExecuteReader(transaction, CommandType.Text, sql);
                // The wrapper is created once and reused for every row. Its properties only have
                // meaning after Read has returned true.
                var reader = new ExportSetupReader(dataReader);
                while (dataReader.Read())
                {
                    // Every setup row gives one entry, including setups whose path or name is
                    // empty. The insert and update store a null path or name as an empty string.
                    filePaths.Add(new FilePathCargo(
                        reader.SetUpId,
                        reader.FilePath,
                        reader.FileName)
                        );
                }
            }
            finally
            {
                if (dataReader != null)
                {
                    dataReader.Close();
                }
            }

            Log.TraceExit(filePaths);
            return filePaths;
        }

        /// <summary>
        /// Changes only the file path of one setup. An unknown id updates nothing and raises no
        /// error.
        /// </summary>
        public void SaveExportSetupFilePaths(int setupId, string filePath, ITransactionHelper transaction)
        {
            // Changes one column of one setup. It is typically fed from values first read with
            // GetExportSetUpFilePaths.
            Log.TraceEntry(new object[] { setupId, filePath, transaction });
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();

            // filePath is bound as given. It does not pass through the Null2EmptyString step that
            // NewExportSetup and UpdateExportSetup apply to the same column.
            var sqlParams = new IDataParameter[]
            {
                DataHelper.GetParameter("filePath", filePath),
                DataHelper.GetParameter("setupId", setupId)
            };

            // Only FilePath changes. FileName and every other setting keep their stored values,
            // which makes this safe to call without loading the full cargo first.
            string ExecuteString =
                "Update ExportSetup " +
                "Set filePath =" + DataHelper.GetParameterName("filePath") +
                " where setupID=" + DataHelper.GetParameterName("setupId");

            // The affected row count is only traced.
            var result = transaction == null
               ? dataHelper.ExecuteNonQuery(CommandType.Text, ExecuteString, sqlParams)
               : dataHelper.ExecuteNonQuery(transaction, CommandType.Text, ExecuteString, sqlParams);
            // The affected row count is traced but not returned, so an unknown id is not reported
            // to the caller.
            Log.TraceExit(result);
        }

        /// <summary>
        /// Sorting rows come back ordered by SortOrder, and callers can rely on that order. A setup
        /// with no rows gives an empty list, not null.
        /// </summary>
        public RelationCargoList<ExportSetupSortingCargo> GetExportSetupSorting(int setupID, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { setupID, transaction });
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataReader dataReader = null;
            // Assigned only after all rows have been read. A failure partway through therefore
            // throws instead of returning a partial list.
            RelationCargoList<ExportSetupSortingCargo> exportCargos;

            var sql =
                "SELECT * FROM ExportSetupSorting WHERE SetupID = " + DataHelper.GetParameterName("setupID") +
                " ORDER BY SortOrder";

            try
            {
                var sqlParams = new IDataParameter[] { DataHelper.GetParameter("setupID", setupID) };
                dataReader = transaction == null
                    ? dataHelper.ExecuteReader(CommandType.Text, sql, sqlParams)
                    : dataHelper.ExecuteReader(transaction, CommandType.Text, sql, sqlParams);
                // One wrapper serves every row; it reads whichever row the reader currently points
                // at.
                var reader = new ExportSetupSortingReader(dataReader);
                var cargos = new List<ExportSetupSortingCargo>();
                while (dataReader.Read())
                {
                    var exportSetupSortingCargo = new ExportSetupSortingCargo(
                        reader.SetUpId,
                        reader.Criteria,
                        reader.SortOrder,
                        reader.SortType,
                        reader.GenerateNewFile);
                    cargos.Add(exportSetupSortingCargo);
                }

                // Wraps the collected list. An empty list is still wrapped, so callers never
                // receive null.
                exportCargos = new RelationCargoList<ExportSetupSortingCargo>(cargos);
            }
            catch (Exception ex)
            {
                throw new CouldNotFetchDataException("Error while selecting export setup sorting: ", ex);
            }
            finally
            {
                if (dataReader != null)
                {
                    dataReader.Close();
                }
            }

            Log.TraceExit(exportCargos);
            return exportCargos;
        }

        /// <summary>
        /// Inserts one sorting rule. The setup id comes from the parameter, not from the cargo, so
        /// rules can be copied onto a new setup.
        /// </summary>
        public void NewExportSetupSorting(
            int setupId, ExportSetupSortingCargo exportSetupSortingCargo, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { setupId, exportSetupSortingCargo, transaction });
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            // Holds the affected row count, which is only traced.
            int result;

            var sql =
                "INSERT INTO " +
                "ExportSetupSorting(setupID, criteria, sortOrder, sortType, generateNewFile) " +
                "VALUES (" +
                DataHelper.GetParameterName("setupId") + "," +
                DataHelper.GetParameterName("Criteria") + "," +
                DataHelper.GetParameterName("SortOrder") + "," +
                DataHelper.GetParameterName("SortType") + "," +
                DataHelper.GetParameterName("GenerateNewFile") +
                ")";

            try
            {
                // Criteria, SortOrder and SortType go through IntMin2inull, and GenerateNewFile is
                // stored as an integer flag. The cargo's own setup id is never read here.
                var sqlParams = new IDataParameter[]
                                    {
                                        DataHelper.GetParameter("setupId", setupId),
                                        DataHelper.GetParameter(
                                            "Criteria",
                                            DataHelper.IntMin2inull(exportSetupSortingCargo.Criteria)),
                                        DataHelper.GetParameter(
                                            "SortOrder",
                                            DataHelper.IntMin2inull(exportSetupSortingCargo.SortOrder)),
                                        DataHelper.GetParameter(
                                            "SortType",
                                            DataHelper.IntMin2inull(exportSetupSortingCargo.SortType)),
                                        DataHelper.GetParameter(
                                            "GenerateNewFile",
                                            DataHelper.Bool2Int(exportSetupSortingCargo.GenerateNewFile))
                                    };
                result = transaction == null
                    ? dataHelper.ExecuteNonQuery(CommandType.Text, sql, sqlParams)
                    : dataHelper.ExecuteNonQuery(transaction, CommandType.Text, sql, sqlParams);
            }
            catch (Exception ex)
            {
                throw new CouldNotFetchDataException("Error while inserting ExportSetupSorting: ", ex);
            }

            Log.TraceExit(result);
        }

        /// <summary>
        /// Removes all sorting rules for the setup. It is used before re-inserting a full set, and
        /// returns the affected row count.
        /// </summary>
        public int DeleteExportSetupSorting(int setupId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { setupId, transaction });
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            int result;

            // Example save: DeleteExportSetupSorting(7), then NewExportSetupSorting(7, rule) for
            // each rule, all in one transaction, so a failed insert can be rolled back to the old
            // rules.
            var sql = "Delete from ExportSetupSorting where SetupID =" + DataHelper.GetParameterName("setupId");

            try
            {
                var sqlParams = new IDataParameter[] { DataHelper.GetParameter("setupId", setupId) };
                result = transaction == null
                    ? dataHelper.ExecuteNonQuery(CommandType.Text, sql, sqlParams)
                    : dataHelper.ExecuteNonQuery(transaction, CommandType.Text, sql, sqlParams);
            }
            catch (Exception ex)
            {
                throw new CouldNotFetchDataException("Error while deleting Export setup sorting : ", ex);
            }

            Log.TraceExit(result);
            return result;
        }

        /// <summary>
        /// Field formats are ordered by FieldOrderID, which sets the output column order. An empty
        /// setup gives an empty list.
        /// </summary>
        public RelationCargoList<ExportSetupFormatCargo> GetExportSetupFormat(int setupID, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { setupID, transaction });
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataReader dataReader = null;
            RelationCargoList<ExportSetupFormatCargo> exportCargos;

            var sql =
                "SELECT * FROM ExportSetupFormat WHERE SetupID = " + DataHelper.GetParameterName("setupID") +
                " ORDER BY FieldOrderID";

            try
            {
                var sqlParams = new IDataParameter[] { DataHelper.GetParameter("setupID", setupID) };
                dataReader = transaction == null
                    ? dataHelper.ExecuteReader(CommandType.Text, sql, sqlParams)
                    : dataHelper.ExecuteReader(transaction, CommandType.Text, sql, sqlParams);
                // The wrapper is created once before the loop and reused for every row.
                var reader = new ExportSetupFormatReader(dataReader);
                var cargos = new List<ExportSetupFormatCargo>();
                while (dataReader.Read())
                {
                    // FieldLength is read back into the cargo here, while NewExportSetupFormat
                    // writes the same fieldLength column from FixedLength.
                    var setupFormatCargo = new ExportSetupFormatCargo(
                        reader.SetUpId,
                        reader.FieldID,
                        reader.FieldFormat,
                        reader.FieldLength,
                        reader.Adjustment,
                        reader.FillCharacter,
                        reader.FieldOrderID,
                        reader.DisplayFilter);
                    cargos.Add(setupFormatCargo);
                }

                // An empty list is still wrapped and returned, so callers get an empty collection
                // instead of null.
                exportCargos = new RelationCargoList<ExportSetupFormatCargo>(cargos);
            }
            catch (Exception ex)
            {
                throw new CouldNotFetchDataException("Error while selecting export setup formats: ", ex);
            }
            finally
            {
                if (dataReader != null)
                {
                    dataReader.Close();
                }
            }

            Log.TraceExit(exportCargos);
            return exportCargos;
        }

        /// <summary>
        /// Inserts one field format row under the given setup id. The cargo's own setup id is
        /// ignored.
        /// </summary>
        public void NewExportSetupFormat(
            int setupID, ExportSetupFormatCargo exportSetupFormatCargo, ITransactionHelper transaction)
        {
            // Traces the setup id and the cargo. The setup id parameter, not the cargo, decides
            // which setup the row belongs to.
            Log.TraceEntry(new object[] { setupID, exportSetupFormatCargo, transaction });
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            int result;

            // Columns and placeholders are positional. After setupID come fieldID, fieldFormat,
            // fieldLength, adjustment, fillCharacter, fieldOrderID and display_filter, in that
            // order in both lists.
            var sql =
                "INSERT INTO " +
                "ExportSetupFormat(setupID, fieldID, fieldFormat, fieldLength, adjustment, fillCharacter,fieldOrderID,display_filter) " +
                "VALUES (" +
                DataHelper.GetParameterName("setupID") + "," +
                DataHelper.GetParameterName("FieldID") + "," +
                DataHelper.GetParameterName("FieldFormat") + "," +
                DataHelper.GetParameterName("FixedLength") + "," +
                DataHelper.GetParameterName("0") + "," +
                DataHelper.GetParameterName("FillCharacter") + "," +
                DataHelper.GetParameterName("FieldOrderID") + "," +
                DataHelper.GetParameterName("DisplayFilter") +
                ")";

            try
            {
                // An empty format, fill character or display filter is stored as NULL. FieldID is
                // bound as it is, with no conversion, unlike the header insert.
                var sqlParams = new IDataParameter[]
                                    {
                                        DataHelper.GetParameter("setupID", setupID),
                                        DataHelper.GetParameter("FieldID", exportSetupFormatCargo.FieldID),
                                        DataHelper.GetParameter(
                                            "FieldFormat",
                                            DataHelper.EmptyString2Null(exportSetupFormatCargo.FieldFormat)),
                                        DataHelper.GetParameter(
                                            "FixedLength",
                                            DataHelper.IntMin2inull(exportSetupFormatCargo.FixedLength)),
                                        DataHelper.GetParameter(
                                            "0",
                                            DataHelper.IntMin2inull(exportSetupFormatCargo.Adjustment.GetHashCode())),
                                        DataHelper.GetParameter(
                                            "FillCharacter",
                                            DataHelper.EmptyString2Null(exportSetupFormatCargo.FillCharacter)),
                                        DataHelper.GetParameter(
                                            "FieldOrderID",
                                            DataHelper.IntMin2inull(exportSetupFormatCargo.FieldOrderID)),
                                        DataHelper.GetParameter(
                                            "DisplayFilter",
                                            DataHelper.EmptyString2Null(exportSetupFormatCargo.DisplayFilter))
                                    };
                result = transaction == null
                    ? dataHelper.ExecuteNonQuery(CommandType.Text, sql, sqlParams)
                    : dataHelper.ExecuteNonQuery(transaction, CommandType.Text, sql, sqlParams);
            }
            catch (Exception ex)
            {
                throw new CouldNotFetchDataException("Error while inserting ExportSetupFormat: ", ex);
            }

            Log.TraceExit(result);
        }

        /// <summary>
        /// Removes all field format rows for the setup and returns the count.
        /// </summary>
        public int DeleteExportSetupFormat(int setupId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { setupId, transaction });
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            int result;

            // Removes only the fixed field formats. XML, JSON and header layouts have their own
            // delete methods, so a format change does not touch them.
            var sql = "Delete from ExportSetupFormat where SetupID =" + DataHelper.GetParameterName("setupId");

            try
            {
                var sqlParams = new IDataParameter[] { DataHelper.GetParameter("setupId", setupId) };
                result = transaction == null
                    ? dataHelper.ExecuteNonQuery(CommandType.Text, sql, sqlParams)
                    : dataHelper.ExecuteNonQuery(transaction, CommandType.Text, sql, sqlParams);
            }
            catch (Exception ex)
            {
                throw new CouldNotFetchDataException("Error while deleting Export setup format : ", ex);
            }

            Log.TraceExit(result);
            return result;
        }

        /// <summary>
        /// Removes all XML layout rows for the setup and returns the count.
        /// </summary>
        public int DeleteExportSetupXmlFormat(int setupId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { setupId, transaction });
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            int result;

            // Clears the whole XML tree for the setup in one statement. The nodes are then written
            // back one at a time with NewExportSetupXmlFormat.
            var sql = "DELETE FROM ExportSetupXMLFormat WHERE SetupID =" + DataHelper.GetParameterName("setupId");

            try
            {
                var sqlParams = new IDataParameter[] { DataHelper.GetParameter("setupId", setupId) };
                result = transaction == null
                    ? dataHelper.ExecuteNonQuery(CommandType.Text, sql, sqlParams)
                    : dataHelper.ExecuteNonQuery(transaction, CommandType.Text, sql, sqlParams);
            }
            catch (Exception ex)
            {
                throw new CouldNotFetchDataException("Error while deleting Export setup XML format : ", ex);
            }

            Log.TraceExit(result);
            return result;
        }

        /// <summary>
        /// Inserts one XML layout node. ParentFieldOrderID refers to another node's FieldOrderID
        /// within the same setup, which is how the tree is kept.
        /// </summary>
        public void NewExportSetupXmlFormat(
            int setupId, ExportSetupXMLFormatCargo exportSetupXmlFormatCargo, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { setupId, exportSetupXmlFormatCargo, transaction });
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            int result;

            var sql =
                "INSERT INTO " +
                "ExportSetupXMLFormat(SetupID, FieldID, FieldOrderID, XMLNodeTypeID, ParentFieldOrderID, XMLFieldName, FieldValue, Format) " +
                "VALUES (" +
                DataHelper.GetParameterName("setupId") + "," +
                DataHelper.GetParameterName("FieldID") + "," +
                DataHelper.GetParameterName("FieldOrderID") + "," +
                DataHelper.GetParameterName("XmlNodeTypeID") + "," +
                DataHelper.GetParameterName("ParentFieldOrderID") + "," +
                DataHelper.GetParameterName("XmlFieldName") + "," +
                DataHelper.GetParameterName("FieldValue") + "," +
                DataHelper.GetParameterName("Format") +
                ")";

            try
            {
                // Example: a node with FieldOrderID 3 and ParentFieldOrderID 1 sits under the node
                // whose FieldOrderID is 1 in the same setup. Empty names, values and formats are
                // stored as NULL.
                var sqlParams = new IDataParameter[]
                                    {
                                        DataHelper.GetParameter("setupId", setupId),
                                        DataHelper.GetParameter("FieldID", exportSetupXmlFormatCargo.FieldID),
                                        DataHelper.GetParameter(
                                            "FieldOrderID",
                                            DataHelper.IntMin2inull(exportSetupXmlFormatCargo.FieldOrderID)),
                                        DataHelper.GetParameter(
                                            "XmlNodeTypeID",
                                            DataHelper.IntMin2inull(exportSetupXmlFormatCargo.XmlNodeTypeID)),
                                        DataHelper.GetParameter(
                                            "ParentFieldOrderID",
                                            DataHelper.IntMin2inull(exportSetupXmlFormatCargo.ParentFieldOrderID)),
                                        DataHelper.GetParameter(
                                            "XmlFieldName",
                                            DataHelper.EmptyString2Null(exportSetupXmlFormatCargo.XmlFieldName)),
                                        DataHelper.GetParameter(
                                            "FieldValue",
                                            DataHelper.EmptyString2Null(exportSetupXmlFormatCargo.FieldValue)),
                                        DataHelper.GetParameter(
                                            "Format",
                                            DataHelper.EmptyString2Null(exportSetupXmlFormatCargo.Format))
                                    };
                // The affected row count is only traced and is not returned to the caller.
                result = transaction == null
                    ? dataHelper.ExecuteNonQuery(CommandType.Text, sql, sqlParams)
                    : dataHelper.ExecuteNonQuery(transaction, CommandType.Text, sql, sqlParams);
            }
            catch (Exception ex)
            {
                throw new CouldNotFetchDataException("Error while inserting ExportSetupXMLFormat: ", ex);
            }

            Log.TraceExit(result);
        }

        /// <summary>
        /// Inserts one JSON layout node. ParentFieldOrderID links it to its parent's FieldOrderID,
        /// as in the XML layout. There is no catch block, so errors are not wrapped.
        /// </summary>
        public void NewExportSetupJsonFormat(int setupId, ExportSetupJsonFormatCargo exportSetupJsonFormatCargo, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { setupId, exportSetupJsonFormatCargo, transaction });
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            // The node type enum is stored as its integer value.
            var sqlParams = new IDataParameter[]
            {
                DataHelper.GetParameter("setupId", setupId),
                DataHelper.GetParameter("FieldID", exportSetupJsonFormatCargo.FieldID),
                DataHelper.GetParameter(
                    "FieldOrderID",
                    DataHelper.IntMin2inull(exportSetupJsonFormatCargo.FieldOrderID)),
                    DataHelper.GetParameter("JsonNodeTypeId", DataHelper.IntMin2inull((int)exportSetupJsonFormatCargo.JsonNodeTypeId)),
                    DataHelper.GetParameter("ParentFieldOrderID", DataHelper.IntMin2inull(exportSetupJsonFormatCargo.ParentFieldOrderID)),
                    DataHelper.GetParameter("JsonFieldName", DataHelper.EmptyString2Null(exportSetupJsonFormatCargo.JsonFieldName)),
                    DataHelper.GetParameter("FieldValue", DataHelper.EmptyString2Null(exportSetupJsonFormatCargo.FieldValue)),
                    DataHelper.GetParameter("Format", DataHelper.EmptyString2Null(exportSetupJsonFormatCargo.Format))
            };

            // The column list and the VALUES list are positional and must stay the same length and
            // order. The parameters were built above, before the SQL text.
            string InsertSql = "INSERT INTO export_setup_json_format " +
                                  "(setup_id, " +
                                  "field_id, " +
                                  "field_order_id, " +
                                  "json_node_type_id, " +
                                  "parent_field_order_id, " +
                                  "json_field_name, " +
                                  "field_value, " +
                                  "format) " +
                                  "VALUES (" +
                                  DataHelper.GetParameterName("setupId") + "," +
                                    DataHelper.GetParameterName("FieldID") + "," +
                                    DataHelper.GetParameterName("FieldOrderID") + "," +
                                    DataHelper.GetParameterName("JsonNodeTypeId") + "," +
                                    DataHelper.GetParameterName("ParentFieldOrderID") + "," +
                                    DataHelper.GetParameterName("JsonFieldName") + "," +
                                    DataHelper.GetParameterName("FieldValue") + "," +
                                    DataHelper.GetParameterName("Format") +
                                  ")";
            // The result is only traced. Without a catch block, an error surfaces as whatever the
            // data helper throws.
            var result = transaction == null
                ? dataHelper.ExecuteNonQuery(CommandType.Text, InsertSql, sqlParams)
                : dataHelper.ExecuteNonQuery(transaction, CommandType.Text, InsertSql, sqlParams);

            Log.TraceExit(result);
        }

        /// <summary>
        /// XML nodes are ordered by FieldOrderID, which makes parent lookups by order id stable. An
        /// empty setup gives an empty list.
        /// </summary>
        public RelationCargoList<ExportSetupXMLFormatCargo> GetExportSetupXmlFormat(int setupId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { setupId, transaction });
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataReader dataReader = null;
            RelationCargoList<ExportSetupXMLFormatCargo> exportXmlFormatCargos;

            var sql =
               "SELECT * FROM ExportSetupXMLFormat WHERE SetupID = " + DataHelper.GetParameterName("setupId") +
               " ORDER BY FieldOrderID";

            try
            {
                var sqlParams = new IDataParameter[] { DataHelper.GetParameter("setupId", setupId) };
                dataReader = transaction == null
                    ? dataHelper.ExecuteReader(CommandType.Text, sql, sqlParams)
                    : dataHelper.ExecuteReader(transaction, CommandType.Text, sql, sqlParams);
                // The wrapper is created once and read on each pass of the loop below.
                var reader = new ExportSetupXMLFormatReader(dataReader);
                var cargos = new List<ExportSetupXMLFormatCargo>();
                while (dataReader.Read())
                {
                    // The arguments follow the same order as the columns written by
                    // NewExportSetupXmlFormat, so a node read back matches the node that was
                    // saved.
                    var xmlFormatCargo = new ExportSetupXMLFormatCargo(
                        reader.SetupID,
                        reader.FieldID,
                        reader.FieldOrderID,
                        reader.XMLNodeTypeID,
                        reader.ParentFieldOrderID,
                        reader.XMLFieldName,
                        reader.FieldValue,
                        reader.Format);
                    cargos.Add(xmlFormatCargo);
                }

                exportXmlFormatCargos = new RelationCargoList<ExportSetupXMLFormatCargo>(cargos);
            }
            catch (Exception ex)
            {
                throw new CouldNotFetchDataException("Error while selecting export setup XML formats: ", ex);
            }
            finally
            {
                if (dataReader != null)
                {
                    dataReader.Close();
                }
            }

            Log.TraceExit(exportXmlFormatCargos);
            return exportXmlFormatCargos;
        }

        /// <summary>
        /// Returns null when the setup has no API configuration. Only the first row is used if
        /// there are several.
        /// </summary>
        public ApiConfigurationCargo GetApiConfigurationForSetup(int setupID, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { setupID, transaction });
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataReader dataReader = null;
            ApiConfigurationCargo apiConfigurationCargo = null;

            var sql =
                "SELECT * FROM api_configuration WHERE setup_id = " + DataHelper.GetParameterName("setupID");

            try
            {
                var sqlParams = new IDataParameter[] { DataHelper.GetParameter("setupID", setupID) };
                dataReader = transaction == null
                    ? dataHelper.ExecuteReader(CommandType.Text, sql, sqlParams)
                    : dataHelper.ExecuteReader(transaction, CommandType.Text, sql, sqlParams);
                // Example: a setup with no api_configuration row returns null, so callers must
                // treat null as "no API configuration" rather than as an error.
                if (dataReader.Read())
                {
                    var reader = new ApiConfigurationReader(dataReader);
                    apiConfigurationCargo = new ApiConfigurationCargo(
                        reader.SetUpId,
                        reader.Url,
                        reader.UserId,
                        reader.Password,
                        reader.AuthType,
                        reader.ApiKey,
                        reader.MaxNrOfRowsToSendInSingleQuery);
                }
            }
            catch (Exception ex)
            {
                // Errors are traced and rethrown unchanged, not wrapped, unlike the export setup
                // methods.
                Log.TraceCatch(ex);
                throw;
            }
            finally
            {
                if (dataReader != null)
                {
                    dataReader.Close();
                }
            }

            Log.TraceExit(apiConfigurationCargo);
            return apiConfigurationCargo;
        }

        /// <summary>
        /// Returns the API configuration of every setup, keyed by setup id. If a setup has several
        /// rows, the last one read wins, because the indexer overwrites.
        /// </summary>
        public Dictionary<int, ApiConfigurationCargo> GetAllApiConfigurationsForSetups(ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { transaction });
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataReader dataReader = null;
            var apiConfigurations = new Dictionary<int, ApiConfigurationCargo>();

            // The whole table is read with no filter.
            var sql = "SELECT * FROM api_configuration";

            try
            {
                dataReader = transaction == null
                    ? dataHelper.ExecuteReader(CommandType.Text, sql)
                    : dataHelper.ExecuteReader(transaction, CommandType.Text, sql);
                // One wrapper reads every row. Its SetUpId is used both for the cargo and for the
                // dictionary key.
                var reader = new ApiConfigurationReader(dataReader);
                while (dataReader.Read())
                {
                    var apiConfigurationCargo = new ApiConfigurationCargo(
                        reader.SetUpId,
                        reader.Url,
                        reader.UserId,
                        reader.Password,
                        reader.AuthType,
                        reader.ApiKey,
                        reader.MaxNrOfRowsToSendInSingleQuery);
                    // Example: rows for setups 3 and 5 give keys 3 and 5. A setup without a row
                    // has no key, and reading it through the indexer throws KeyNotFoundException.
                    apiConfigurations[reader.SetUpId] = apiConfigurationCargo;
                }
            }
            catch (Exception ex)
            {
                Log.TraceCatch(ex);
                throw;
            }
            finally
            {
                if (dataReader != null)
                {
                    dataReader.Close();
                }
            }

            Log.TraceExit(apiConfigurations);
            return apiConfigurations;
        }

        /// <summary>
        /// Removes the API configuration for the setup and returns the affected row count.
        /// </summary>
        public int DeleteApiConfigurationForSetup(int setupId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { setupId, transaction });
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            int result;

            // Deletes every configuration row for the setup. This is the step that keeps a later
            // AddNewApiConfiguration from adding a second row.
            var sql = "DELETE FROM api_configuration WHERE setup_id = " + DataHelper.GetParameterName("setupId");

            try
            {
                var sqlParams = new IDataParameter[] { DataHelper.GetParameter("setupId", setupId) };
                result = transaction == null
                    ? dataHelper.ExecuteNonQuery(CommandType.Text, sql, sqlParams)
                    : dataHelper.ExecuteNonQuery(transaction, CommandType.Text, sql, sqlParams);
            }
            catch (Exception ex)
            {
                Log.TraceCatch(ex);
                throw;
            }

            Log.TraceExit(result);
            return result;
        }

        /// <summary>
        /// Inserts one API configuration row. Empty strings are stored as NULL, and the auth type
        /// enum is stored as its integer value. There is no uniqueness check, so callers delete the
        /// old row first to keep one row per setup.
        /// </summary>
        public void AddNewApiConfiguration(int setupId, ApiConfigurationCargo apiConfigurationCargo, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { setupId, apiConfigurationCargo, transaction });
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();

            // The row is inserted under the setupId argument; the cargo's own setup id is not
            // used.
            string sql = "INSERT INTO api_configuration" +
                               "(setup_id, " +
                               "url, " +
                               "user_id, " +
                               "password, " +
                               "auth_type, " +
                               "api_key, " +
                               "max_nr_of_rows_to_send)" +
                               " VALUES (" +
                               DataHelper.GetParameterName("setupId") + "," +
                               DataHelper.GetParameterName("Url") + "," +
                               DataHelper.GetParameterName("UserId") + "," +
                               DataHelper.GetParameterName("Password") + "," +
                               DataHelper.GetParameterName("AuthType") + "," +
                               DataHelper.GetParameterName("ApiKey") + "," +
                               DataHelper.GetParameterName("MaxNrOfRowsToSendInSingleQuery") + ")";

            try
            {
                // The auth type is cast to int before IntMin2inull. MaxNrOfRowsToSendInSingleQuery
                // goes through IntMin2inull as well, so an unset limit is stored as NULL.
                var sqlParams = new IDataParameter[]
                                    {
                                        DataHelper.GetParameter("setupId", setupId),
                                        DataHelper.GetParameter(
                                            "Url",
                                            DataHelper.EmptyString2Null(apiConfigurationCargo.Url)),
                                        DataHelper.GetParameter(
                                            "UserId",
                                            DataHelper.EmptyString2Null(apiConfigurationCargo.UserId)),
                                        DataHelper.GetParameter(
                                            "Password",
                                            DataHelper.EmptyString2Null(apiConfigurationCargo.Password)),
                                        DataHelper.GetParameter(
                                            "AuthType",
                                            DataHelper.IntMin2inull((int)apiConfigurationCargo.AuthType)),
                                        DataHelper.GetParameter(
                                            "ApiKey",
                                            DataHelper.EmptyString2Null(apiConfigurationCargo.ApiKey)),
                                        DataHelper.GetParameter(
                                            "MaxNrOfRowsToSendInSingleQuery",
                                            DataHelper.IntMin2inull(apiConfigurationCargo.MaxNrOfRowsToSendInSingleQuery))
                                    };
                // The row count is ignored. The method reports failure only by throwing, after
                // tracing the exception.
                if (transaction == null)
                {
                    dataHelper.ExecuteNonQuery(CommandType.Text, sql, sqlParams);
                }
                else
                {
                    dataHelper.ExecuteNonQuery(transaction, CommandType.Text, sql, sqlParams);
                }
            }
            catch (Exception ex)
            {
                Log.TraceCatch(ex);
                throw;
            }

            Log.TraceExit();
        }

        /// <summary>
        /// JSON nodes are ordered by field_order_id. There is no catch block, so errors reach the
        /// caller unwrapped.
        /// </summary>
        public RelationCargoList<ExportSetupJsonFormatCargo> GetExportSetupJsonFormat(int setupId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { setupId, transaction });
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataReader dataReader = null;
            RelationCargoList<ExportSetupJsonFormatCargo> exportJsonFormatCargos;

            var sql = "SELECT * FROM export_setup_json_format WHERE setup_id= " + DataHelper.GetParameterName("setupId") + " ORDER BY field_order_id";

            try
            {
                var sqlParams = new IDataParameter[] { DataHelper.GetParameter("setupId", setupId) };
                dataReader = transaction == null
                    ? dataHelper.ExecuteReader(CommandType.Text, sql, sqlParams)
                    : dataHelper.ExecuteReader(transaction, CommandType.Text, sql, sqlParams);
                // One wrapper serves every row in the loop below.
                var reader = new ExportSetupJsonFormatReader(dataReader);
                var cargos = new List<ExportSetupJsonFormatCargo>();
                while (dataReader.Read())
                {
                    var jsonFormatCargo = new ExportSetupJsonFormatCargo(
                        reader.SetupId,
                        reader.FieldId,
                        reader.FieldOrderId,
                        reader.JsonNodeTypeId,
                        reader.ParentFieldOrderId,
                        reader.JsonFieldName,
                        reader.FieldValue,
                        reader.Format);
                    cargos.Add(jsonFormatCargo);
                }

                // An empty result is still wrapped, so callers receive an empty list rather than
                // null.
                exportJsonFormatCargos = new RelationCargoList<ExportSetupJsonFormatCargo>(cargos);
            }
            finally
            {
                if (dataReader != null)
                {
                    dataReader.Close();
                }
            }

            Log.TraceExit(exportJsonFormatCargos);
            return exportJsonFormatCargos;
        }

        /// <summary>
        /// Header and footer lines share one table, told apart by IsFooter. Rows are ordered by
        /// FieldOrder.
        /// </summary>
        public RelationCargoList<ExportSetupHeaderCargo> GetExportHeaderSetup(int setupId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { setupId, transaction });
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataReader dataReader = null;
            RelationCargoList<ExportSetupHeaderCargo> ExportHeaderSetupListe;

            // Headers and footers come back together, in FieldOrder order. Callers split them
            // using IsFooter.
            var sql =
                "select * from ExportHeaderSetupFormat WHERE setupID = " +
                DataHelper.GetParameterName("setupId") +
                " ORDER BY FieldOrder";

            try
            {
                var sqlParams = new IDataParameter[] { DataHelper.GetParameter("setupId", setupId) };
                dataReader = transaction == null
                    ? dataHelper.ExecuteReader(CommandType.Text, sql, sqlParams)
                    : dataHelper.ExecuteReader(transaction, CommandType.Text, sql, sqlParams);

                // The wrapper is created once and reused for every row.
                var reader = new ExportSetupHeaderReader(dataReader);
                var cargos = new List<ExportSetupHeaderCargo>();
                while (dataReader.Read())
                {
                    var Cargo = new ExportSetupHeaderCargo(
                        reader.SetUpId,
                        reader.FieldID,
                        reader.FieldOrder,
                        reader.FieldFormat,
                        reader.FieldLength,
                        reader.Adjustment,
                        reader.FillCharacter,
                        reader.IsFooter);
                    cargos.Add(Cargo);
                }

                // Assigned only after the loop completes, so a failure partway through never
                // returns partial headers.
                ExportHeaderSetupListe = new RelationCargoList<ExportSetupHeaderCargo>(cargos);
            }
            catch (Exception ex)
            {
                throw new CouldNotFetchDataException("Error while selecting specified export Header setup: ", ex);
            }
            finally
            {
                if (dataReader != null)
                {
                    dataReader.Close();
                }
            }

            Log.TraceExit(ExportHeaderSetupListe);
            return ExportHeaderSetupListe;
        }

        /// <summary>
        /// Inserts one header or footer field. The IsFooter flag decides which one it is.
        /// </summary>
        public void NewExportHeaderSetup(int setupId, ExportSetupHeaderCargo exportSetupHeaderCargo, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { exportSetupHeaderCargo, transaction });
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            // is_footer takes the flag as an integer through Bool2Int. The eight placeholders
            // follow the column list in order.
            string addString =
                "INSERT INTO ExportHeaderSetupFormat " +
                " (SetupID, FieldID, FieldOrder, FieldFormat, FieldLength, Adjustment, FillCharacter, is_footer) " +
                "VALUES (" +
                DataHelper.GetParameterName("setupId") + "," +
                DataHelper.GetParameterName("FieldID") + "," +
                DataHelper.GetParameterName("FieldOrder") + "," +
                DataHelper.GetParameterName("FieldFormat") + "," +
                DataHelper.GetParameterName("FieldLength") + "," +
                DataHelper.GetParameterName("Adjustment") + "," +
                DataHelper.GetParameterName("FillCharacter") + "," +
                DataHelper.GetParameterName("IsFooter") + ")";
            try
            {
                // FieldID and FieldOrder go through IntMin2inull here, so an unset value is stored
                // as NULL. The format and XML inserts instead bind FieldID unconverted.
                var sqlParams = new IDataParameter[]
                    {
                        DataHelper.GetParameter("setupId", setupId),
                        DataHelper.GetParameter(
                            "FieldID",
                            DataHelper.IntMin2inull(exportSetupHeaderCargo.FieldID)),
                        DataHelper.GetParameter(
                            "FieldOrder",
                            DataHelper.IntMin2inull(exportSetupHeaderCargo.FieldOrder)),
                        DataHelper.GetParameter(
                            "FieldFormat",
                            DataHelper.EmptyString2Null(exportSetupHeaderCargo.FieldFormat)),
                        DataHelper.GetParameter(
                            "FieldLength",
                            DataHelper.IntMin2inull(exportSetupHeaderCargo.FieldLength)),
                        DataHelper.GetParameter(
                            "Adjustment",
                            DataHelper.IntMin2inull(exportSetupHeaderCargo.Adjustment)),
                        DataHelper.GetParameter(
                            "FillCharacter",
                            DataHelper.EmptyString2Null(exportSetupHeaderCargo.FillCharacter)),
                        DataHelper.GetParameter("IsFooter", DataHelper.Bool2Int(exportSetupHeaderCargo.IsFooter))
                    };
                // The row count is not used. Success means only that no exception was thrown.
                if (transaction == null)
                {
                    dataHelper.ExecuteNonQuery(CommandType.Text, addString, sqlParams);
                }
                else
                {
                    dataHelper.ExecuteNonQuery(transaction, CommandType.Text, addString, sqlParams);
                }
            }
            catch (Exception ex)
            {
                throw new CouldNotFetchDataException("Error while inserting Export Header Setup : ", ex);
            }

            Log.TraceExit();
        }

        /// <summary>
        /// Removes header and footer rows alike for the setup and returns the count.
        /// </summary>
        public int DeleteExportHeaderSetupFormat(int setupId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { setupId, transaction });
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            int result;

            // One statement clears headers and footers together. A caller that changes only the
            // footer must re-insert the header rows as well.
            var sql = "Delete from ExportHeaderSetupFormat where SetupID =" + DataHelper.GetParameterName("setupId");
            try
            {
                var sqlParams = new IDataParameter[] { DataHelper.GetParameter("setupId", setupId) };
                result = transaction == null
                             ? dataHelper.ExecuteNonQuery(CommandType.Text, sql, sqlParams)
                             : dataHelper.ExecuteNonQuery(transaction, CommandType.Text, sql, sqlParams);
            }
            catch (Exception ex)
            {
                throw new CouldNotFetchDataException("Error while deleting Export Header setup format : ", ex);
            }
            Log.TraceExit(result);
            return result;
        }

        /// <summary>
        /// Removes all JSON layout rows for the setup and returns the count.
        /// </summary>
        public int DeleteExportSetupJsonFormat(int setupId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { setupId, transaction });
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            int result;

            // Clears every JSON node for the setup. The tree is then rebuilt node by node with
            // NewExportSetupJsonFormat.
            var sql = "DELETE FROM export_setup_json_format WHERE setup_id = " + DataHelper.GetParameterName("setupId");

            try
            {
                var sqlParams = new IDataParameter[] { DataHelper.GetParameter("setupId", setupId) };
                result = transaction == null
                             ? dataHelper.ExecuteNonQuery(CommandType.Text, sql, sqlParams)
                             : dataHelper.ExecuteNonQuery(transaction, CommandType.Text, sql, sqlParams);
            }
            catch (Exception ex)
            {
                throw new CouldNotFetchDataException("Error while deleting Export setup format : ", ex);
            }

            // The count is traced and returned; 0 means the setup had no JSON layout.
            Log.TraceExit(result);
            return result;
        }
    }
}
