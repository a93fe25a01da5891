/*
 * Reads, inserts, updates, deletes and flags rows of the mps table, converting between its columns
 * and MpsCargo objects. Each data method gets a data helper object from DataHelper and builds SQL
 * text whose placeholders come from DataHelper.GetParameterName; most bind values under those same
 * names. A statement runs inside the caller's transaction when one is given, or on its own when
 * transaction is null. The list methods wrap the result in MpsReader or MpsReaderWithPfields, copy
 * each row into a new cargo object, and close the reader in a finally block. Each method traces
 * entry and exit to a shared static log, and a thrown exception skips the exit trace.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SupportLibrary.Data;
using SupportLibrary.Logging;
using Calmeria.Cargo.Mps;
using Calmeria.DataAccess.Felles;

namespace Calmeria.DataAccess.Mps
{
    /// <summary>
    /// Database accessor class for the MPS (dozscan) data
    /// </summary>
    public class MpsSqlDb : AbstractDataAccess
    {
        /// <summary>
        /// One logger for the type, shared by all instances and created once by the static
        /// initializer.
        /// </summary>
        private static readonly ITraceLog Log =
            LogHelper.GetTraceLogger(typeof(MpsSqlDb));

        /// <summary>
        /// Constructor for the MpsSqlDb class
        /// </summary>
        public MpsSqlDb()
        {
            // The constructor only traces and holds no connection, so each data method fetches its
            // own data helper object.
            Log.TraceEntry();
            Log.TraceExit();
        }

        /// <summary>
        /// Lists transferred mps entries without a negative sent mark for a position within the given dates
        /// </summary>
        /// <param name="positionId">PositionId</param>
        /// <param name="fromDate">From date</param>
        /// <param name="toDate">To date</param>
        /// <param name="transaction">Transaction</param>
        public List<MpsCargo> ListTransferredMpsEntriesByPositionIdAndDate(long positionId, DateTime fromDate, DateTime toDate, ITransactionHelper transaction)
        {
            Log.TraceEntry(new { positionId, fromDate, toDate, transaction });

            var dataHelperObject = DataHelper.GetDataHelperObject();
            // Declared outside try so that finally can close it; it stays null when the data
            // helper call throws before returning a reader.
            IDataReader reader = null;
            // Zero matching rows yields an empty list, not null.
            var returnList = new List<MpsCargo>();

            #region SQL

            // Selects the same columns in the same order as MpsReaderEnum. Only rows with
            // mps_overfort = 1 and a NULL mps_minus_sendt qualify, so a row with mps_minus_sendt =
            // 0 is left out.
            // DeleteUntransferredMpsEntriesByPositionIdAndDateRangeOnUnapprovedDays, in contrast,
            // treats 0 and NULL alike. BETWEEN includes both ends, so when fromDate equals toDate,
            // rows whose mps_dato equals that value are returned.
            string sql =
                "SELECT mps_sekvensnummer,mps_ansatt_nr,mps_dato,mps_kategori,mps_jobb_nr,mps_jobb_startet,mps_jobb_sluttet,mps_jobb_resultat,mps_jobb_antall,\r\n" +
                "                    mps_jobb_vrak,mps_jobb_status,mps_overfort,mps_opprettet,mps_minus_sendt, external_employee_id, external_position_id, position_correlation_id \r\n" +
                "                    FROM mps WHERE mps_overfort = 1 AND mps_minus_sendt IS NULL AND mps_ansatt_nr = " + DataHelper.GetParameterName("positionId") + "\r\n" +
                "                    AND mps_dato BETWEEN " + DataHelper.GetParameterName("fromDate") + " AND " + DataHelper.GetParameterName("toDate");

            #endregion

            try
            {
                // These names must match those passed to GetParameterName above, since the SQL
                // text refers to the values only through them.
                IDataParameter[] parameters =
                {
                    DataHelper.GetParameter("positionId", positionId),
                    DataHelper.GetParameter("fromDate", fromDate),
                    DataHelper.GetParameter("toDate", toDate)
                };

                // A null transaction runs the query outside any transaction; otherwise the
                // overload taking the caller's transaction is used.
                reader = transaction == null ? dataHelperObject.ExecuteReader(CommandType.Text, sql, parameters) : dataHelperObject.ExecuteReader(transaction, CommandType.Text, sql, parameters);

                // One wrapper serves the whole result set: its getters read the row the reader
                // currently sits on, so each loop pass copies the row Read has just advanced to.
                var mpsReader = new MpsReader(reader);

                // The SQL has no ORDER BY, so rows arrive in whatever order the database returns
                // them.
                while (reader.Read())
                {
                    // Values arrive already converted by the MpsReader getters. InsertMpsEntry
                    // applies the counterpart conversions, such as LongMin2null and
                    // DoubleMinToDBNull, when writing a cargo back.
                    var returnObject =
                        new MpsCargo
                        {
                            Category = mpsReader.Category,
                            Created = mpsReader.Created,
                            Date = mpsReader.Date,
                            Defects = mpsReader.Defects,
                            Ended = mpsReader.Ended,
                            JobId = mpsReader.JobId,
                            NegativeSent = mpsReader.NegativeSent,
                            PositionId = mpsReader.PositionId,
                            Quantity = mpsReader.Quantity,
                            Result = mpsReader.Result,
                            SequenceId = mpsReader.SequenceId,
                            Started = mpsReader.Started,
                            Status = mpsReader.Status,
                            Transferred = mpsReader.Transferred,
                            ExternalEmployeeId = mpsReader.ExternalEmployeeId,
                            ExternalPositionId = mpsReader.ExternalPositionId,
                            CorrelationId = mpsReader.CorrelationId
                        };

                    returnList.Add(returnObject);
                }
            }

            finally
            {
                // Runs on success and on exception, so the reader is closed before the list is
                // returned or before the exception leaves the method.
                if (reader != null) reader.Close();
            }

            Log.TraceExit(returnList);

            return returnList;
        }

        /// <summary>
        /// Returns every mps row for one position on one date, whatever its mps_overfort or
        /// mps_minus_sendt values.
        /// </summary>
        public List<MpsCargo> ListAllMpsEntriesByPositionIdAndDate(long positionId, DateTime date, ITransactionHelper transaction)
        {
            Log.TraceEntry(new { positionId, date, transaction });

            var dataHelperObject = DataHelper.GetDataHelperObject();
            IDataReader reader = null;
            var returnList = new List<MpsCargo>();

            #region SQL

            // mps_dato must equal date exactly, so a date carrying a time of day matches only rows
            // stored with that same time. Columns follow MpsReaderEnum order as in the ranged
            // query.
            string sql =
                "SELECT mps_sekvensnummer,mps_ansatt_nr,mps_dato,mps_kategori,mps_jobb_nr,mps_jobb_startet,mps_jobb_sluttet,mps_jobb_resultat,mps_jobb_antall,mps_jobb_vrak,\r\n" +
                "                    mps_jobb_status,mps_overfort,mps_opprettet,mps_minus_sendt, external_employee_id, external_position_id, position_correlation_id \r\n" +
                "                    FROM mps WHERE mps_ansatt_nr = " + DataHelper.GetParameterName("positionId") + " AND mps_dato = " + DataHelper.GetParameterName("date");

            #endregion

            try
            {
                IDataParameter[] parameters =
                {
                    DataHelper.GetParameter("positionId", positionId),
                    DataHelper.GetParameter("date", date)
                };

                // Same transaction choice as the ranged query; the reader is closed in finally
                // whether or not the loop completes.
                reader = transaction == null ? dataHelperObject.ExecuteReader(CommandType.Text, sql, parameters) : dataHelperObject.ExecuteReader(transaction, CommandType.Text, sql, parameters);

                var mpsReader = new MpsReader(reader);

                while (reader.Read())
                {
                    var returnObject =
                        new MpsCargo
                        {
                            Category = mpsReader.Category,
                            Created = mpsReader.Created,
                            Date = mpsReader.Date,
                            Defects = mpsReader.Defects,
                            Ended = mpsReader.Ended,
                            JobId = mpsReader.JobId,
                            NegativeSent = mpsReader.NegativeSent,
                            PositionId = mpsReader.PositionId,
                            Quantity = mpsReader.Quantity,
                            Result = mpsReader.Result,
                            SequenceId = mpsReader.SequenceId,
                            Started = mpsReader.Started,
                            Status = mpsReader.Status,
                            Transferred = mpsReader.Transferred,
                            ExternalEmployeeId = mpsReader.ExternalEmployeeId,
                            ExternalPositionId = mpsReader.ExternalPositionId,
                            CorrelationId = mpsReader.CorrelationId
                        };

                    returnList.Add(returnObject);
                }
            }

            finally
            {
                if (reader != null) reader.Close();
            }

            Log.TraceExit(returnList);

            return returnList;
        }

        /// <summary>
        /// Get all untransferred mps entries from dozscann database
        /// </summary>
        /// <returns>All the untransferred mps entries</returns>
        public List<MpsCargoWithPfields> ListAllUntransferredMpsEntriesWithPfields(ITransactionHelper transaction)
        {
            Log.TraceEntry(new { transaction });

            var dataHelperObject = DataHelper.GetDataHelperObject();
            IDataReader reader = null;
            var returnList = new List<MpsCargoWithPfields>();

            #region SQL

            // Inner JOIN with jobb: an mps row with no jobb row of matching jobb_nr is left out,
            // and one matching several jobb rows comes back once per match. mps_overfort = 0
            // excludes rows where it is 1 and rows where it is NULL. Columns follow
            // MpsReaderWithPfieldsEnum order.
            string sql =
                "SELECT mps_sekvensnummer,mps_ansatt_nr,mps_dato,mps_kategori,mps_jobb_nr,mps_jobb_startet,mps_jobb_sluttet,mps_jobb_resultat,mps_jobb_antall,mps_jobb_vrak,\r\n" +
                "                    mps_jobb_status,mps_overfort,mps_opprettet,mps_minus_sendt, external_employee_id, external_position_id, position_correlation_id,jobb_status, pfelt1_nr, \r\n" +
                "                    pfelt2_nr, pfelt3_nr, pfelt4_nr, pfelt5_nr FROM mps JOIN jobb on mps_jobb_nr = jobb_nr WHERE mps_overfort = 0";

            #endregion

            try
            {
                // There are no values to bind, so the ExecuteReader overloads without a parameter
                // array are used.
                reader = transaction == null ? dataHelperObject.ExecuteReader(CommandType.Text, sql) : dataHelperObject.ExecuteReader(transaction, CommandType.Text, sql);
                var mpsReader = new MpsReaderWithPfields(reader);

                while (reader.Read())
                {
                    // Status here is jobb_status as read by MpsReaderWithPfields, not
                    // mps_jobb_status. PField1 to PField5 take the pfelt columns.
                    var returnObject =
                        new MpsCargoWithPfields
                        {
                            Category = mpsReader.Category,
                            Created = mpsReader.Created,
                            Date = mpsReader.Date,
                            Defects = mpsReader.Defects,
                            Ended = mpsReader.Ended,
                            JobId = mpsReader.JobId,
                            NegativeSent = mpsReader.NegativeSent,
                            PositionId = mpsReader.PositionId,
                            Quantity = mpsReader.Quantity,
                            Result = mpsReader.Result,
                            SequenceId = mpsReader.SequenceId,
                            Started = mpsReader.Started,
                            Status = mpsReader.Status,
                            Transferred = mpsReader.Transferred,
                            PField1 = mpsReader.Pfield1,
                            PField2 = mpsReader.Pfield2,
                            PField3 = mpsReader.Pfield3,
                            PField4 = mpsReader.Pfield4,
                            PField5 = mpsReader.Pfield5,
                            ExternalEmployeeId = mpsReader.ExternalEmployeeId,
                            ExternalPositionId = mpsReader.ExternalPositionId,
                            CorrelationId = mpsReader.CorrelationId
                        };

                    returnList.Add(returnObject);
                }
            }

            finally
            {
                if (reader != null) reader.Close();
            }

            Log.TraceExit(returnList);

            return returnList;
        }

        /// <summary>
        /// Deletes un-transferred entries from this employee for the given dates
        /// </summary>
        /// <param name="positionId">Employee</param>
        /// <param name="fromDate">Start date</param>
        /// <param name="toDate">End date</param>
        /// <param name="transaction">Transaction</param>
        public void DeleteUntransferredMpsEntriesByPositionIdAndDateRangeOnUnapprovedDays(long positionId, DateTime fromDate, DateTime toDate, ITransactionHelper transaction)
        {
            Log.TraceEntry(new { positionId, fromDate, toDate, transaction });

            var dataHelperObject = DataHelper.GetDataHelperObject();
            IDataReader reader = null;

            #region SQL

            // Deletes one position's rows in the date range whose mps_overfort is 0 and whose
            // mps_minus_sendt is NULL or 0. It keeps any row whose mps_dato appears in ansatt_dato
            // for the same position with ansatt_dato_godkjent > 0. For example, in a three-day
            // range where only the middle day has ansatt_dato_godkjent = 1, qualifying rows on the
            // first and last days are deleted and those on the middle day stay. If the subquery
            // returns a NULL dato, NOT IN is never true and no row is deleted.
            string sql =
                "DELETE FROM mps WHERE mps_overfort = 0 AND (mps_minus_sendt is null OR mps_minus_sendt = 0) AND "+
                " mps_ansatt_nr = " + DataHelper.GetParameterName("positionId") + "\r\n" +
                "                    AND mps_dato BETWEEN " + DataHelper.GetParameterName("fromDate") + " AND " + DataHelper.GetParameterName("toDate") + " AND mps_dato not in (\r\n" +
                "                        SELECT dato FROM ansatt_dato WHERE ansatt_nr = " + DataHelper.GetParameterName("positionId1") + " AND dato BETWEEN " + DataHelper.GetParameterName("fromDate1") + "\r\n" +
                "                            AND " + DataHelper.GetParameterName("toDate1") + " AND ansatt_dato_godkjent > 0)";

            #endregion

            try
            {
                // The subquery uses its own names positionId1, fromDate1 and toDate1, bound to the
                // same values, so every placeholder in the text has a parameter of its own.
                IDataParameter[] parameters =
                {
                    DataHelper.GetParameter("positionId", positionId),
                    DataHelper.GetParameter("fromDate", fromDate),
                    DataHelper.GetParameter("toDate", toDate),
                    DataHelper.GetParameter("positionId1", positionId),
                    DataHelper.GetParameter("fromDate1", fromDate),
                    DataHelper.GetParameter("toDate1", toDate)
                };

                // The DELETE returns no rows. It runs through ExecuteReader, and the reader is
                // kept only so that finally can close it. The deleted-row count does not reach the
                // caller.
                reader = transaction == null ? dataHelperObject.ExecuteReader(CommandType.Text, sql, parameters) : dataHelperObject.ExecuteReader(transaction, CommandType.Text, sql, parameters);
            }

            finally
            {
                if (reader != null) reader.Close();
            }

            Log.TraceExit();
        }

        /// <summary>
        /// Inserts an mps entry
        /// </summary>
        /// <param name="entry">The entry to import</param>
        public void InsertMpsEntry(MpsCargo entry, ITransactionHelper transaction)
        {
            // Here TraceEntry gets entry and transaction as two arguments rather than one
            // anonymous object.
            Log.TraceEntry(entry, transaction);

            var dataHelperObject = DataHelper.GetDataHelperObject();

            // Each value goes through a DataHelper conversion named as the counterpart of the one
            // MpsReader applies when reading, for example LongMin2null for Null2LongMin and
            // EmptyString2Null for Null2EmptyString. A true NegativeSent is stored as 1 and a
            // false one as DBNull rather than 0. That keeps such rows matching the mps_minus_sendt
            // IS NULL filter of ListTransferredMpsEntriesByPositionIdAndDate.
            IDataParameter[] parameters =
            {
                DataHelper.GetParameter("PositionId", DataHelper.LongMin2null(entry.PositionId)),
                DataHelper.GetParameter("Date", DataHelper.DateTime2dbDateTimeFormat(entry.Date)),
                DataHelper.GetParameter("Category", DataHelper.IntMin2inull(entry.Category)),
                DataHelper.GetParameter("JobId", DataHelper.LongMin2null(entry.JobId)),
                DataHelper.GetParameter("Started", DataHelper.DateTime2dbDateTimeFormat(entry.Started)),
                DataHelper.GetParameter("Ended", DataHelper.DateTime2dbDateTimeFormat(entry.Ended)),
                DataHelper.GetParameter("Result", DataHelper.DoubleMinToDBNull(entry.Result)),
                DataHelper.GetParameter("Quantity", DataHelper.DoubleMinToDBNull(entry.Quantity)),
                DataHelper.GetParameter("Defects", DataHelper.DoubleMinToDBNull(entry.Defects)),
                DataHelper.GetParameter("Status", DataHelper.IntMin2inull(entry.Status)),
                DataHelper.GetParameter("Transferred", DataHelper.Bool2Int(entry.Transferred)),
                DataHelper.GetParameter("Created", DataHelper.DateTime2dbDateTimeFormat(entry.Created)),
                entry.NegativeSent ? DataHelper.GetParameter("NegativeSent", 1) : DataHelper.GetParameter("NegativeSent", DBNull.Value),
                DataHelper.GetParameter("ExternalEmployeeId", DataHelper.LongMin2null(entry.ExternalEmployeeId)),
                DataHelper.GetParameter("ExternalPositionId", DataHelper.EmptyString2Null(entry.ExternalPositionId)),
                DataHelper.GetParameter("CorrelationId", DataHelper.EmptyString2Null(entry.CorrelationId))
            };

            #region SQL

            // mps_sekvensnummer is not in the column list, so entry.SequenceId is ignored and the
            // row gets whatever the table supplies for that column. Values are bound by name, not
            // by position in the parameter array.
            string sql =
                "INSERT INTO mps (mps_ansatt_nr,mps_dato,mps_kategori,mps_jobb_nr,mps_jobb_startet,mps_jobb_sluttet,mps_jobb_resultat,mps_jobb_antall,\r\n" +
                "                        mps_jobb_vrak,mps_jobb_status,mps_overfort,mps_opprettet,mps_minus_sendt,external_employee_id,external_position_id,position_correlation_id) VALUES (\r\n" +
                "                    " + DataHelper.GetParameterName("PositionId") + "," + DataHelper.GetParameterName("Date") + "," + DataHelper.GetParameterName("Category") + ",\r\n" +
                "                    " + DataHelper.GetParameterName("JobId") + "," + DataHelper.GetParameterName("Started") + "," + DataHelper.GetParameterName("Ended") + ",\r\n" +
                "                    " + DataHelper.GetParameterName("Result") + "," + DataHelper.GetParameterName("Quantity") + "," + DataHelper.GetParameterName("Defects") + ",\r\n" +
                "                    " + DataHelper.GetParameterName("Status") + "," + DataHelper.GetParameterName("Transferred") + "," + DataHelper.GetParameterName("Created") + ",\r\n" +
                "                    " + DataHelper.GetParameterName("NegativeSent") + "," + DataHelper.GetParameterName("ExternalEmployeeId") + ",\r\n" +
                "                    " + DataHelper.GetParameterName("ExternalPositionId") + "," + DataHelper.GetParameterName("CorrelationId") + ")";

            #endregion

            // INSERT returns no rows, so ExecuteNonQuery is used; with a null transaction the
            // statement runs outside any transaction.
            if (transaction == null) dataHelperObject.ExecuteNonQuery(CommandType.Text, sql, parameters);
            else dataHelperObject.ExecuteNonQuery(transaction, CommandType.Text, sql, parameters);

            Log.TraceExit();
        }

        /// <summary>
        /// Updates an mps entry
        /// </summary>
        /// <param name="entry">The mps entry to import</param>
        public void UpdateMpsEntry(MpsCargo entry, ITransactionHelper transaction)
        {
            Log.TraceEntry(new { entry, transaction });

            var dataHelperObject = DataHelper.GetDataHelperObject();
            IDataReader reader = null;

            #region SQL

            // Overwrites every column except mps_sekvensnummer on the row whose mps_sekvensnummer
            // equals entry.SequenceId. If no row has that value, nothing changes and the method
            // gives no sign of it.
            string sql =
                "UPDATE mps set mps_ansatt_nr = " + DataHelper.GetParameterName("PositionId") + ", mps_dato = " + DataHelper.GetParameterName("Date") + ",\r\n" +
                "                        mps_kategori = " + DataHelper.GetParameterName("Category") + ", mps_jobb_nr = " + DataHelper.GetParameterName("JobId") + ",\r\n" +
                "                        mps_jobb_startet = " + DataHelper.GetParameterName("Started") + ", mps_jobb_sluttet = " + DataHelper.GetParameterName("Ended") + ",\r\n" +
                "                        mps_jobb_resultat = " + DataHelper.GetParameterName("Result") + ", mps_jobb_antall = " + DataHelper.GetParameterName("Quantity") + ",\r\n" +
                "                        mps_jobb_vrak = " + DataHelper.GetParameterName("Defects") + ", mps_jobb_status = " + DataHelper.GetParameterName("Status") + ",\r\n" +
                "                        mps_overfort = " + DataHelper.GetParameterName("Transferred") + ", mps_opprettet = " + DataHelper.GetParameterName("Created") + ",\r\n" +
                "                        mps_minus_sendt = " + DataHelper.GetParameterName("NegativeSent") + ", external_employee_id = " + DataHelper.GetParameterName("ExternalEmployeeId") + ",\r\n" +
                "                        external_position_id = " + DataHelper.GetParameterName("ExternalPositionId") + ", position_correlation_id = " + DataHelper.GetParameterName("CorrelationId") + "\r\n" +
                "                        WHERE mps_sekvensnummer = " + DataHelper.GetParameterName("SequenceId");

            #endregion

            try
            {
                // Most values are bound raw, without the LongMin2null, IntMin2inull,
                // DoubleMinToDBNull and DateTime2dbDateTimeFormat conversions InsertMpsEntry
                // applies; only Transferred, NegativeSent and the three external fields are
                // converted. NegativeSent goes through Bool2Int, where InsertMpsEntry writes 1 or
                // DBNull, so a false flag is stored as Bool2Int's result.
                IDataParameter[] parameters =
                {
                    DataHelper.GetParameter("PositionId", entry.PositionId),
                    DataHelper.GetParameter("Date", entry.Date),
                    DataHelper.GetParameter("Category", entry.Category),
                    DataHelper.GetParameter("JobId", entry.JobId),
                    DataHelper.GetParameter("Started", entry.Started),
                    DataHelper.GetParameter("Ended", entry.Ended),
                    DataHelper.GetParameter("Result", entry.Result),
                    DataHelper.GetParameter("Quantity", entry.Quantity),
                    DataHelper.GetParameter("Defects", entry.Defects),
                    DataHelper.GetParameter("Status", entry.Status),
                    DataHelper.GetParameter("Transferred", DataHelper.Bool2Int(entry.Transferred)),
                    DataHelper.GetParameter("Created", entry.Created),
                    DataHelper.GetParameter("NegativeSent", DataHelper.Bool2Int(entry.NegativeSent)),
                    DataHelper.GetParameter("ExternalEmployeeId", DataHelper.LongMin2null(entry.ExternalEmployeeId)),
                    DataHelper.GetParameter("ExternalPositionId", DataHelper.EmptyString2Null(entry.ExternalPositionId)),
                    DataHelper.GetParameter("CorrelationId", DataHelper.EmptyString2Null(entry.CorrelationId)),
                    DataHelper.GetParameter("SequenceId", entry.SequenceId)
                };

                // As with the delete, the UPDATE runs through ExecuteReader, and the reader only
                // serves to be closed in finally.
                reader = transaction == null ? dataHelperObject.ExecuteReader(CommandType.Text, sql, parameters) : dataHelperObject.ExecuteReader(transaction, CommandType.Text, sql, parameters);
            }

            finally
            {
                if (reader != null) reader.Close();
            }

            Log.TraceExit();
        }

        /// <summary>
        /// Marks the entries given with the transferred flag
        /// </summary>
        /// <param name="mpsIdList">The entries to mark</param>
        public void MarkEntriesAsTransferred(IEnumerable<long> mpsIdList, ITransactionHelper transaction)
        {
            Log.TraceEntry(new { mpsIdList, transaction });

            // {0} receives the expanded IN clause; the surrounding parentheses keep it grouped as
            // one condition of the WHERE.
            const string sql = "UPDATE mps SET mps_overfort = 1 WHERE ({0})";

            // An empty sequence sends no statement and opens no data helper object; a null
            // sequence makes Enumerable.Any throw ArgumentNullException.
            if (mpsIdList.Any())
            {
                var dataHelperObject = DataHelper.GetDataHelperObject();

                // ExpandInClause builds the ids into the SQL text from the given mps_sekvensnummer
                // pattern, so the ExecuteNonQuery calls below take no parameter array.
                var actualSql =
                    string.Format(
                        sql, SQLHelper.ExpandInClause("mps_sekvensnummer in ({0})", mpsIdList, 1000));

                // Rows already at mps_overfort = 1 are set to 1 again, and ids with no matching
                // row change nothing.
                if (transaction == null) dataHelperObject.ExecuteNonQuery(CommandType.Text, actualSql);
                else dataHelperObject.ExecuteNonQuery(transaction, CommandType.Text, actualSql);
            }

            Log.TraceExit();
        }
    }
}
