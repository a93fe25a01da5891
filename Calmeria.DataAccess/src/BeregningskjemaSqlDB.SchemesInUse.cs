/*
 * Finds which calculation schemes in beregningsskjema are referenced from calendar, shift-plan,
 * employee-date, cycle and history tables, and reads and writes the special-setting rows in
 * CalculationExtraReduced and CalculationExtras. Each lookup builds one SQL statement and gets an
 * IDataHelper for that call. It runs the statement inside the caller's transaction, or without one
 * when transaction is null, and copies the first column of every row into a List<long>. Every
 * lookup joins the referencing column against beregningsskjema, so only numbers that exist there
 * come back. The reader is closed in a finally block whether or not reading fails. The two
 * combined calendar-and-history methods call the private table lister twice and merge the results
 * in memory, while the special-settings methods bind values as named parameters and only the fetch
 * wraps failures in CouldNotFetchDataException.
 */
using Calmeria.Cargo;
using Calmeria.Cargo.Beregning;
using Calmeria.Cargo.Felles;
using SupportLibrary.Data;
using SupportLibrary.Exceptions;
using SupportLibrary.Logging;
using System;
using System.Data;
using System.Linq;
using System.Collections.Generic;
using Calmeria.DataAccess.Beregning;


namespace Calmeria.DataAccess
{
    /// <summary>
    /// Data access class for Beregningsskjema
    /// </summary>
    public partial class BeregningskjemaSqlDB : AbstractDataAccess
    {
        #region calculation scheme lists

        /// <summary>
        /// Method to list schemes from a calendar or history
        /// </summary>
        /// <param name="tableName">Name of the calendar or history table</param>
        /// <param name="columnName">Column containing the calculation scheme</param>
        /// <param name="transaction"></param>
        /// <returns>A list of the calculation schemes found</returns>
        private List<long> ListSchemesFromTable(string tableName, string columnName, ITransactionHelper transaction)
        {
            // Logs the table, column and transaction on entry; the matching TraceExit runs only
            // when the query completes, because an exception leaves the method from inside the try
            // without passing it.
            Log.TraceEntry(tableName, columnName, transaction);
            // A fresh helper is obtained on each call; the list methods share nothing with each
            // other apart from the static DataHelper utilities.
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            // Stays null until ExecuteReader returns, so the finally block can tell whether a
            // reader was actually opened and needs closing.
            IDataReader reader = null;
            List<long> schemes = new List<long>();
            try
            {
                // Table and column names are spliced into the text because SQL parameters cannot
                // stand for identifiers; within this class only fixed names are passed in.
                // DISTINCT removes repeats, and the inner join drops rows whose column is NULL or
                // names a number absent from beregningsskjema. Example: values 4, 4, 9, NULL with
                // 9 missing from beregningsskjema give a single row, 4.
                string selectstring = "SELECT DISTINCT bs.skjema_nr FROM beregningsskjema bs JOIN " + tableName +
                    " ON " + tableName + "." + columnName + " = bs.skjema_nr";
                // With a null transaction the query runs on its own; otherwise it runs inside the
                // caller's transaction and so sees the changes that transaction has already made.
                reader = transaction == null ? dataHelper.ExecuteReader(CommandType.Text, selectstring) :
                    dataHelper.ExecuteReader(transaction, CommandType.Text, selectstring);
                while (reader.Read())
                {
                    // Null2LongMin turns the raw column value into a long; unlike the other
                    // lookups there is no DBNull check here, so any null handling rests with that
                    // helper.
                    long val = DataHelper.Null2LongMin(reader[0]);
                    schemes.Add(val);
                }
            }
            finally
            {
                // The reader is still null when ExecuteReader threw, so only a reader that was
                // really opened gets closed, and it is closed before either the result or the
                // exception leaves the method.
                if (reader != null)
                {
                    reader.Close();
                }
            }
            // A table with no matching rows yields an empty list, never null.
            Log.TraceExit(schemes);
            return schemes;
        }

        /// <summary>
        /// Method to list production/main calculation schemes included in the ansatt_avvik_kalender
        /// or ansatt_avvik_kalender_history in a distinct list
        /// </summary>
        /// <returns>The list of calculation schemes</returns>
        public List<long> ListProductionSchemesFromAnsattAvvikKalenderAndHistory(ITransactionHelper transaction)
        {
            // Both lookups share the caller's transaction, or both run without one when it is
            // null, so the two reads are consistent only as far as that transaction makes them.
            List<long> calSchemes = ListSchemesFromTable("ansatt_avvik_kalender", "pskjema", transaction);
            List<long> histSchemes = ListSchemesFromTable("ansatt_avvik_kalender_history", "pskjema", transaction);

            // LINQ Union drops numbers found in both lists and keeps first-seen order: calendar
            // [3, 7] and history [7, 9] give [3, 7, 9].
            return calSchemes.Union(histSchemes).ToList();
        }

        /// <summary>
        /// Method to list main calculation schemes included in the ansatt_avvik_kalender
        /// or ansatt_avvik_kalender_history in a distinct list
        /// </summary>
        /// <param name="transaction"></param>
        /// <returns>The list of calculation schemes</returns>
        public List<long> ListMusteringSchemesFromAnsattAvvikKalenderAndHistory(ITransactionHelper transaction)
        {
            // Same pattern as the production variant, but over the mskjema column of both tables.
            List<long> calSchemes = ListSchemesFromTable("ansatt_avvik_kalender", "mskjema", transaction);
            List<long> histSchemes = ListSchemesFromTable("ansatt_avvik_kalender_history", "mskjema", transaction);

            // Calendar numbers come first, then numbers found only in history; neither query has
            // an ORDER BY, so callers should not expect numeric sorting.
            return calSchemes.Union(histSchemes).ToList();
        }

        /// <summary>
        /// Method to list main schemes included in the shiftplan_rows table
        /// </summary>
        /// <returns>The list of calculation schemes</returns>
        public List<long> ListMSkjemaSomFinnesIShiftPlan(ITransactionHelper transaction)
        {
            Log.TraceEntry(transaction);
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataReader reader = null;
            List<long> schemes = new List<long>();

            // The GROUP BY subquery yields each distinct skjema_nr of shiftplan_rows once, and the
            // inner join keeps only those that also exist in beregningsskjema. A NULL group never
            // satisfies the equality, so it drops out. There is no ORDER BY, so the row order is
            // whatever the database returns.
            string sqlstring =
                "SELECT bs.skjema_nr FROM beregningsskjema bs JOIN " +
                    "(SELECT skjema_nr FROM shiftplan_rows GROUP BY skjema_nr) sr " +
                "ON sr.skjema_nr = bs.skjema_nr";
            try
            {
                // Runs inside the caller's transaction when one is given, otherwise on its own, as
                // in the other lookups.
                reader = transaction == null ? dataHelper.ExecuteReader(CommandType.Text, sqlstring) :
                    dataHelper.ExecuteReader(transaction, CommandType.Text, sqlstring);
                while (reader.Read())
                {
                    // Skips DBNull so that Parse is never handed DBNull's text form, which it
                    // would reject.
                    if (reader[0] != DBNull.Value)
                    {
                        // Parsing the text form accepts any integral type the provider returns for
                        // the column; an Int32 42 and an Int64 42 both print as "42" and parse to
                        // 42L.
                        schemes.Add(Int64.Parse(reader[0].ToString()));
                    }
                }
            }
            finally
            {
                // Closed in finally so an exception from Read or Parse still ends the result set
                // before it propagates.
                if (reader != null)
                {
                    reader.Close();
                }
            }
            Log.TraceExit(schemes);
            // An empty shiftplan_rows, or one whose skjema_nr values are all NULL or unknown,
            // returns an empty list.
            return schemes;
        }

        /// <summary>
        /// Method to list production schemes included in the shiftplan_rows table
        /// </summary>
        /// <param name="transaction"></param>
        /// <returns>The list of calculation schemes</returns>
        public List<long> ListPSkjemaSomFinnesIShiftPlan(ITransactionHelper transaction)
        {
            Log.TraceEntry(transaction);
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataReader reader = null;
            List<long> schemes = new List<long>();

            // Identical to the main-scheme shift-plan lookup except that it groups and joins on
            // skjema_nr_prod, so a row whose skjema_nr_prod is NULL contributes nothing even when
            // its skjema_nr is set.
            string sqlstring =
                "SELECT bs.skjema_nr FROM beregningsskjema bs JOIN " +
                    "(SELECT skjema_nr_prod FROM shiftplan_rows GROUP BY skjema_nr_prod) sr " +
                "ON sr.skjema_nr_prod = bs.skjema_nr";
            try
            {
                reader = transaction == null ? dataHelper.ExecuteReader(CommandType.Text, sqlstring) :
                    dataHelper.ExecuteReader(transaction, CommandType.Text, sqlstring);
                while (reader.Read())
                {
                    if (reader[0] != DBNull.Value)
                    {
                        // A value whose text is not a valid Int64 makes Parse throw; that
                        // exception is not caught here and propagates after the finally block
                        // closes the reader.
                        schemes.Add(Int64.Parse(reader[0].ToString()));
                    }
                }
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }
            Log.TraceExit(schemes);
            return schemes;
        }


        /// <summary>
        /// Method to list main schemes included in KalenderData
        /// </summary>
        /// <returns>The list of calculation schemes</returns>
        public List<long> ListMSkjemaSomFinnesIKalenderData(ITransactionHelper transaction)
        {
            Log.TraceEntry(transaction);
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataReader reader = null;
            List<long> schemes = new List<long>();

            // Distinct skjema_nr values of kalender_data, limited to those present in
            // beregningsskjema; a kalender_data holding only NULLs or unknown numbers gives an
            // empty list.
            string sqlstring =
                "SELECT bs.skjema_nr FROM beregningsskjema bs JOIN " +
                    "(SELECT skjema_nr FROM kalender_data GROUP BY skjema_nr) kd " +
                "ON kd.skjema_nr = bs.skjema_nr";
            try
            {
                reader = transaction == null ? dataHelper.ExecuteReader(CommandType.Text, sqlstring) :
                    dataHelper.ExecuteReader(transaction, CommandType.Text, sqlstring);
                while (reader.Read())
                {
                    if (reader[0] != DBNull.Value)
                    {
                        schemes.Add(Int64.Parse(reader[0].ToString()));
                    }
                }
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }
            // The list keeps the order in which the database returned the join rows.
            Log.TraceExit(schemes);
            return schemes;
        }

        /// <summary>
        /// Method to get a list of calculation schemas that exist in the calendar cycle
        /// </summary>
        /// <param name="transaction"></param>
        /// <returns></returns>
        public List<long> ListSchemasThatExistInCalendarCycle(ITransactionHelper transaction)
        {
            Log.TraceEntry(transaction);
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataReader reader = null;
            List<long> schemes = new List<long>();

            // Collects both scheme columns of kal_syklus in one pass. SQL UNION merges the two
            // grouped selects and removes values present in both, and the derived column takes the
            // first select's name, skjema_nr, which is why the join uses ks.skjema_nr for
            // production numbers too. Example: skjema_nr {1, 2} and skjema_nr_prod {2, 5} give 1,
            // 2 and 5 once each, provided each exists in beregningsskjema. The embedded line
            // breaks and indentation are only whitespace to SQL.
            string sqlstring = "\r\n            SELECT bs.skjema_nr FROM beregningsskjema bs\r\n" +
                "            JOIN (SELECT skjema_nr FROM kal_syklus GROUP BY skjema_nr UNION\r\n" +
                "                  SELECT skjema_nr_prod FROM kal_syklus GROUP BY skjema_nr_prod) ks\r\n" +
                "            ON ks.skjema_nr = bs.skjema_nr";
            try
            {
                // Same transaction choice as the other lookups: the caller's transaction when
                // given, otherwise a standalone query.
                reader = transaction == null ? dataHelper.ExecuteReader(CommandType.Text, sqlstring) :
                    dataHelper.ExecuteReader(transaction, CommandType.Text, sqlstring);
                while (reader.Read())
                {
                    if (reader[0] != DBNull.Value)
                    {
                        // Values from either column arrive through the single union column, so no
                        // per-column handling is needed here.
                        schemes.Add(Int64.Parse(reader[0].ToString()));
                    }
                }
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }
            Log.TraceExit(schemes);
            return schemes;
        }

        /// <summary>
        /// Method to list production schemes included in the KalenderData
        /// </summary>
        /// <returns>The list of calculation schemes</returns>
        public List<long> ListPSkjemaSomFinnesIKalenderData(ITransactionHelper transaction)
        {
            Log.TraceEntry(transaction);
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataReader reader = null;
            List<long> schemes = new List<long>();

            // Same as the main-scheme kalender_data query but on skjema_nr_prod. A number used in
            // both columns appears in both methods' results, so a caller combining them must
            // remove the duplicates itself.
            string sqlstring =
                "SELECT bs.skjema_nr FROM beregningsskjema bs JOIN " +
                    "(SELECT skjema_nr_prod FROM kalender_data GROUP BY skjema_nr_prod) kd " +
                "ON kd.skjema_nr_prod = bs.skjema_nr";
            try
            {
                reader = transaction == null ? dataHelper.ExecuteReader(CommandType.Text, sqlstring) :
                    dataHelper.ExecuteReader(transaction, CommandType.Text, sqlstring);
                while (reader.Read())
                {
                    if (reader[0] != DBNull.Value)
                    {
                        // Only non-null values are parsed and added; each one is a bs.skjema_nr
                        // that the join matched to a grouped skjema_nr_prod value.
                        schemes.Add(Int64.Parse(reader[0].ToString()));
                    }
                }
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }
            Log.TraceExit(schemes);
            return schemes;
        }

        /// <summary>
        /// Method to list main schemes included in AnsattDato
        /// </summary>
        /// <returns>The list of calculation schemes</returns>
        public List<long> ListMSkjemaSomFinnesIAnsattDato(ITransactionHelper transaction)
        {
            Log.TraceEntry(transaction);
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataReader reader = null;
            List<long> schemes = new List<long>();

            // ansatt_dato names its scheme columns ansatt_dato_mskjema and ansatt_dato_pskjema
            // rather than skjema_nr, so the subquery alias ad carries that column name into the
            // join condition.
            string sqlstring =
                "SELECT bs.skjema_nr FROM beregningsskjema bs JOIN " +
                    "(SELECT ansatt_dato_mskjema FROM ansatt_dato GROUP BY ansatt_dato_mskjema) ad " +
                "ON ad.ansatt_dato_mskjema = bs.skjema_nr";
            try
            {
                reader = transaction == null ? dataHelper.ExecuteReader(CommandType.Text, sqlstring) :
                    dataHelper.ExecuteReader(transaction, CommandType.Text, sqlstring);
                while (reader.Read())
                {
                    if (reader[0] != DBNull.Value)
                    {
                        // The added number is bs.skjema_nr, which by the join equals the grouped
                        // ansatt_dato_mskjema value.
                        schemes.Add(Int64.Parse(reader[0].ToString()));
                    }
                }
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }
            Log.TraceExit(schemes);
            return schemes;
        }

        /// <summary>
        /// Method to list production schemes included in AnsattDato
        /// </summary>
        /// <returns>The list of calculation schemes</returns>
        public List<long> ListPSkjemaSomFinnesIAnsattDato(ITransactionHelper transaction)
        {
            Log.TraceEntry(transaction);
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataReader reader = null;
            List<long> schemes = new List<long>();

            // Production counterpart of the ansatt_dato lookup, grouping and joining on
            // ansatt_dato_pskjema instead.
            string sqlstring =
                "SELECT bs.skjema_nr FROM beregningsskjema bs JOIN " +
                    "(SELECT ansatt_dato_pskjema FROM ansatt_dato GROUP BY ansatt_dato_pskjema) ad " +
                "ON ad.ansatt_dato_pskjema = bs.skjema_nr";
            try
            {
                reader = transaction == null ? dataHelper.ExecuteReader(CommandType.Text, sqlstring) :
                    dataHelper.ExecuteReader(transaction, CommandType.Text, sqlstring);
                while (reader.Read())
                {
                    if (reader[0] != DBNull.Value)
                    {
                        // Rows are added in the order the reader returns them; duplicates are
                        // possible only if beregningsskjema itself holds the same skjema_nr more
                        // than once.
                        schemes.Add(Int64.Parse(reader[0].ToString()));
                    }
                }
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }
            Log.TraceExit(schemes);
            return schemes;
        }

        /// <summary>
        /// Method to list main schemes included in KalHell
        /// </summary>
        /// <returns>The list of calculation schemes</returns>
        public List<long> ListMSkjemaSomFinnesIKalHell(ITransactionHelper transaction)
        {
            Log.TraceEntry(transaction);
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataReader reader = null;
            List<long> schemes = new List<long>();

            // Distinct skjema_nr values from kal_hell that also exist in beregningsskjema.
            string sqlstring =
                "SELECT bs.skjema_nr FROM beregningsskjema bs JOIN " +
                    "(SELECT skjema_nr FROM kal_hell GROUP BY skjema_nr) kh " +
                "ON kh.skjema_nr = bs.skjema_nr";
            try
            {
                reader = transaction == null ? dataHelper.ExecuteReader(CommandType.Text, sqlstring) :
                    dataHelper.ExecuteReader(transaction, CommandType.Text, sqlstring);
                while (reader.Read())
                {
                    if (reader[0] != DBNull.Value)
                    {
                        // Parsed through the column's text form like the other lookups, so it
                        // depends on the value printing as plain integer digits.
                        schemes.Add(Int64.Parse(reader[0].ToString()));
                    }
                }
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }
            Log.TraceExit(schemes);
            return schemes;
        }

        /// <summary>
        /// Method to list production schemes included in KalHell
        /// </summary>
        /// <returns>The list of calculation schemes</returns>
        public List<long> ListPSkjemaSomFinnesIKalHell(ITransactionHelper transaction)
        {
            Log.TraceEntry(transaction);
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataReader reader = null;
            List<long> schemes = new List<long>();

            // Reads kal_hell's skjema_nr_prod column instead of skjema_nr, with the same
            // distinct-and-join filtering.
            string sqlstring =
                "SELECT bs.skjema_nr FROM beregningsskjema bs JOIN " +
                    "(SELECT skjema_nr_prod FROM kal_hell GROUP BY skjema_nr_prod) kh " +
                "ON kh.skjema_nr_prod = bs.skjema_nr";
            try
            {
                reader = transaction == null ? dataHelper.ExecuteReader(CommandType.Text, sqlstring) :
                    dataHelper.ExecuteReader(transaction, CommandType.Text, sqlstring);
                while (reader.Read())
                {
                    if (reader[0] != DBNull.Value)
                    {
                        // NULL production numbers are already excluded by the join; the DBNull
                        // guard only adds a further check before Parse.
                        schemes.Add(Int64.Parse(reader[0].ToString()));
                    }
                }
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }
            Log.TraceExit(schemes);
            return schemes;
        }

        /// <summary>
        /// Method to list FROM schemes included in KalHell
        /// </summary>
        /// <returns>The list of FROM calculation schemes</returns>
        public List<long> ListFraSkjemaSomFinnesIKalHellSkift(ITransactionHelper transaction)
        {
            Log.TraceEntry(transaction);
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataReader reader = null;
            List<long> schemes = new List<long>();

            // kal_hell_skift has a from and a to scheme column. This query covers fra_skjema_nr
            // only, and ListTilSkjemaSomFinnesIKalHellSkift covers til_skjema_nr, so a caller
            // needing both must call both.
            string sqlstring =
                "SELECT bs.skjema_nr FROM beregningsskjema bs JOIN " +
                    "(SELECT fra_skjema_nr FROM kal_hell_skift GROUP BY fra_skjema_nr) khs " +
                "ON khs.fra_skjema_nr = bs.skjema_nr";
            try
            {
                reader = transaction == null ? dataHelper.ExecuteReader(CommandType.Text, sqlstring) :
                    dataHelper.ExecuteReader(transaction, CommandType.Text, sqlstring);
                while (reader.Read())
                {
                    if (reader[0] != DBNull.Value)
                    {
                        // Each distinct fra_skjema_nr that matched a beregningsskjema row becomes
                        // one entry.
                        schemes.Add(Int64.Parse(reader[0].ToString()));
                    }
                }
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }
            Log.TraceExit(schemes);
            return schemes;
        }

        /// <summary>
        /// Method to list TIL schemes included in KalHell
        /// </summary>
        /// <returns>The list of TIL calculation schemes</returns>
        public List<long> ListTilSkjemaSomFinnesIKalHellSkift(ITransactionHelper transaction)
        {
            Log.TraceEntry(transaction);
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataReader reader = null;
            List<long> schemes = new List<long>();

            // Covers til_skjema_nr; a scheme that only ever appears as a from scheme is absent
            // from this result.
            string sqlstring =
                "SELECT bs.skjema_nr FROM beregningsskjema bs JOIN " +
                    "(SELECT til_skjema_nr FROM kal_hell_skift GROUP BY til_skjema_nr) khs " +
                "ON khs.til_skjema_nr = bs.skjema_nr";
            try
            {
                reader = transaction == null ? dataHelper.ExecuteReader(CommandType.Text, sqlstring) :
                    dataHelper.ExecuteReader(transaction, CommandType.Text, sqlstring);
                while (reader.Read())
                {
                    if (reader[0] != DBNull.Value)
                    {
                        schemes.Add(Int64.Parse(reader[0].ToString()));
                    }
                }
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }
            // As in every lookup here, TraceExit is reached only after the reader was read to the
            // end and closed.
            Log.TraceExit(schemes);
            return schemes;

        }
        #endregion 

        #region Special settings

        /// <summary>
        /// Loads every CalculationExtraReduced row that belongs to one CalculationExtras id and
        /// returns them keyed by CalculationExtraReducedID. The id is bound as a parameter, and
        /// each row is mapped through CalculationExtraReducedReader. Any failure during the query
        /// or the mapping is rethrown as CouldNotFetchDataException, with the original kept as the
        /// inner exception.
        /// </summary>
        public GeneriskIdOgCargoListe<int, CalculationExtraReducedCargo> ListCalculationExtraReduced(int calculationExtraId, ITransactionHelper transaction)
        {
            Log.TraceEntry(calculationExtraId, transaction);
            Dictionary<int, CalculationExtraReducedCargo> collection = new Dictionary<int, CalculationExtraReducedCargo>();
            // Left unassigned here; the compiler accepts the later use because the catch block
            // always throws, so the return is reached only after the try has assigned it.
            GeneriskIdOgCargoListe<int,CalculationExtraReducedCargo> caseCargoCollection;
            IDataReader reader = null;
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            // GetParameterName supplies the provider's placeholder for calculationExtraId, and
            // GetParameter below must use the same name for the value to bind.
            string sqlString = "Select * from CalculationExtraReduced where CalculationExtrasId=" +
                DataHelper.GetParameterName("calculationExtraId");
            try
            {
                IDataParameter[] parameters = new[]
                                   {
                                       DataHelper.GetParameter("calculationExtraId", calculationExtraId)
                                   };
                reader = transaction == null
                             ? dataHelper.ExecuteReader(CommandType.Text, sqlString, parameters)
                             : dataHelper.ExecuteReader(transaction, CommandType.Text, sqlString, parameters);
                // The wrapper is built once over the open reader, and each loop pass reads its
                // properties after Read has moved on to the next row.
                CalculationExtraReducedReader caseReader = new CalculationExtraReducedReader(reader);

                while (reader.Read())
                {
                    CalculationExtraReducedCargo cargo = new CalculationExtraReducedCargo(
                        caseReader.CalculationExtraReducedID,
                        caseReader.CalculationExtrasID,
                        caseReader.CategoryNr);

                    // Dictionary.Add throws ArgumentException on a repeated
                    // CalculationExtraReducedID. That exception is caught below and reported as a
                    // fetch failure, so no partial collection is returned.
                    collection.Add(cargo.CalculationExtraReducedID, cargo);
                }
                // With no matching rows the dictionary is empty, and an empty collection is
                // returned rather than null.
                caseCargoCollection = new GeneriskIdOgCargoListe<int, CalculationExtraReducedCargo>(collection, false);
            }
            catch (Exception exc)
            {
                // Wraps every exception, including parameter and mapping errors, and keeps the
                // original as the inner exception; ResourceName is set on the thrown exception for
                // callers that look up a message by it.
                throw new CouldNotFetchDataException("Feil oppsto under henting av CalculationExtraReducedCargo", exc)
                {
                    ResourceName = "WinTidFM_Generell_KlarteIkkeViseData"
                };
            }
            finally
            {
                // Closes the reader on success and failure alike; on failure this runs before the
                // wrapped exception leaves the method.
                if (reader != null) reader.Close();
            }
            // Logs the collection only on the success path, since the catch never falls through.
            Log.TraceExit(caseCargoCollection);
            return caseCargoCollection;
        }

        /// <summary>
        /// Writes the editable columns of one CalculationExtras row, chosen by
        /// cargo.CalculationExtrasID, from the values in cargo. Failures are not wrapped, so
        /// provider exceptions reach the caller as thrown. With a null transaction the update runs
        /// on its own; otherwise it commits or rolls back with the caller's transaction.
        /// </summary>
        public void UpdateCalculationExtras(CalculationExtrasCargo cargo, ITransactionHelper transaction)
        {
            Log.TraceEntry(cargo, transaction);
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataReader reader = null;
            // Every value goes through a named placeholder, and each name here must match a
            // GetParameter name in the array below. The match is by name, not by column:
            // CalculationExtraNewName fills CalculationExtrasName, and the parameter names use the
            // singular CalculationExtra prefix while the columns use CalculationExtras. Only
            // Param1, Param2 and Param5 are in the SET list, so this statement leaves any other
            // parameter columns unchanged.
            string sqlString = "update CalculationExtras set CalculationExtrasName=" + DataHelper.GetParameterName("CalculationExtraNewName") +
                ",CategoryNr=" + DataHelper.GetParameterName("CategoryNr") +
                ",CalculationExtrasParam1=" + DataHelper.GetParameterName("CalculationExtraParam1") +
                ",CalculationExtrasParam2=" + DataHelper.GetParameterName("CalculationExtraParam2") +
                ",CalculationExtrasParam5=" + DataHelper.GetParameterName("CalculationExtraParam5") +
                ",CalculationExtrasFromTime1=" + DataHelper.GetParameterName("CalculationExtraFromTime1") +
                ",CalculationExtrasToTime1=" + DataHelper.GetParameterName("CalculationExtraToTime1") +
                ",CalculationExtrasFromTime2=" + DataHelper.GetParameterName("CalculationExtraFromTime2") +
                ",CalculationExtrasToTime2=" + DataHelper.GetParameterName("CalculationExtraToTime2") +
                ",CalculationExtrasFromTime3=" + DataHelper.GetParameterName("CalculationExtraFromTime3") +
                ",CalculationExtrasToTime3=" + DataHelper.GetParameterName("CalculationExtraToTime3") +
                ",CalculationExtrasFromTime4=" + DataHelper.GetParameterName("CalculationExtraFromTime4") +
                ",CalculationExtrasToTime4=" + DataHelper.GetParameterName("CalculationExtraToTime4") +
                ",CalculationExtrasFromTime5=" + DataHelper.GetParameterName("CalculationExtraFromTime5") +
                ",CalculationExtrasToTime5=" + DataHelper.GetParameterName("CalculationExtraToTime5") +
                ",CalculationExtrasDayNr1=" + DataHelper.GetParameterName("CalculationExtraDayNr1") +
                ",CalculationExtrasDayNr2=" + DataHelper.GetParameterName("CalculationExtraDayNr2") +
                ",CalculationExtrasDayNr3=" + DataHelper.GetParameterName("CalculationExtraDayNr3") +
                ",CalculationExtrasDayNr4=" + DataHelper.GetParameterName("CalculationExtraDayNr4") +
                ",CalculationExtrasDayNr5=" + DataHelper.GetParameterName("CalculationExtraDayNr5") +
                ",CalculationExtrasAll=" + DataHelper.GetParameterName("CalculationExtraAll") +
                ",CalculationExtrasDayType=" + DataHelper.GetParameterName("CalculationExtraDayType") +
                ",CalculationExtrasMonday=" + DataHelper.GetParameterName("CalculationExtraMonday") +
                ",CalculationExtrasTuesday=" + DataHelper.GetParameterName("CalculationExtraTuesday") +
                ",CalculationExtrasWednesday=" + DataHelper.GetParameterName("CalculationExtraWednesday") +
                ",CalculationExtrasThursday=" + DataHelper.GetParameterName("CalculationExtraThursday") +
                ",CalculationExtrasFriday=" + DataHelper.GetParameterName("CalculationExtraFriday") +
                ",CalculationExtrasSaturday=" + DataHelper.GetParameterName("CalculationExtraSaturday") +
                ",CalculationExtrasSunday=" + DataHelper.GetParameterName("CalculationExtraSunday") +
                ",ReplacedCategoryNr=" + DataHelper.GetParameterName("ReplacedCategoryNr") +
                " where CalculationExtrasID=" + DataHelper.GetParameterName("CalculationExtrasID");
            try
            {
                // Parameters are listed in the same order as the placeholders, which keeps the
                // binding right even for a provider that matches by position. The day, flag and
                // category fields go through IntMin2inull, the numeric params through
                // DoubleMinToDBNull and the times through DateTime2dbDateTimeFormat, so those
                // helpers decide what the database stores for each. The name and the id are passed
                // unconverted.
                IDataParameter[] parameters = new[]
                                   {
                                       DataHelper.GetParameter("CalculationExtraNewName", cargo.CalculationExtraNewName),
                                       DataHelper.GetParameter("CategoryNr", DataHelper.IntMin2inull(cargo.CategoryNr)),
                                       DataHelper.GetParameter("CalculationExtraParam1", DataHelper.DoubleMinToDBNull(cargo.CalculationExtraParam1)),
                                       DataHelper.GetParameter("CalculationExtraParam2", DataHelper.DoubleMinToDBNull(cargo.CalculationExtraParam2)),
                                       DataHelper.GetParameter("CalculationExtraParam5", DataHelper.DoubleMinToDBNull(cargo.CalculationExtraParam5)),
                                       DataHelper.GetParameter("CalculationExtraFromTime1",
                                                                           DataHelper.DateTime2dbDateTimeFormat(cargo.CalculationExtraFromTime1)),
                                       DataHelper.GetParameter("CalculationExtraToTime1", DataHelper.DateTime2dbDateTimeFormat(cargo.CalculationExtraToTime1)),
                                       DataHelper.GetParameter("CalculationExtraFromTime2", DataHelper.DateTime2dbDateTimeFormat(cargo.CalculationExtraFromTime2)),
                                       DataHelper.GetParameter("CalculationExtraToTime2", DataHelper.DateTime2dbDateTimeFormat(cargo.CalculationExtraToTime2)),
                                       DataHelper.GetParameter("CalculationExtraFromTime3", DataHelper.DateTime2dbDateTimeFormat(cargo.CalculationExtraFromTime3)),
                                       DataHelper.GetParameter("CalculationExtraToTime3", DataHelper.DateTime2dbDateTimeFormat(cargo.CalculationExtraToTime3)),
                                       DataHelper.GetParameter("CalculationExtraFromTime4", DataHelper.DateTime2dbDateTimeFormat(cargo.CalculationExtraFromTime4)),
                                       DataHelper.GetParameter("CalculationExtraToTime4", DataHelper.DateTime2dbDateTimeFormat(cargo.CalculationExtraToTime4)),
                                       DataHelper.GetParameter("CalculationExtraFromTime5", DataHelper.DateTime2dbDateTimeFormat(cargo.CalculationExtraFromTime5)),
                                       DataHelper.GetParameter("CalculationExtraToTime5", DataHelper.DateTime2dbDateTimeFormat(cargo.CalculationExtraToTime5)),
                                       DataHelper.GetParameter("CalculationExtraDayNr1", DataHelper.IntMin2inull(cargo.CalculationExtraDayNr1)),
                                       DataHelper.GetParameter("CalculationExtraDayNr2", DataHelper.IntMin2inull(cargo.CalculationExtraDayNr2)),
                                       DataHelper.GetParameter("CalculationExtraDayNr3", DataHelper.IntMin2inull(cargo.CalculationExtraDayNr3)),
                                       DataHelper.GetParameter("CalculationExtraDayNr4", DataHelper.IntMin2inull(cargo.CalculationExtraDayNr4)),
                                       DataHelper.GetParameter("CalculationExtraDayNr5", DataHelper.IntMin2inull(cargo.CalculationExtraDayNr5)),
                                       DataHelper.GetParameter("CalculationExtraAll", DataHelper.IntMin2inull(cargo.CalculationExtraAll)),
                                       DataHelper.GetParameter("CalculationExtraDayType", DataHelper.IntMin2inull(cargo.CalculationExtraDayType)),
                                       DataHelper.GetParameter("CalculationExtraMonday", DataHelper.IntMin2inull(cargo.CalculationExtraMonday)),
                                       DataHelper.GetParameter("CalculationExtraTuesday", DataHelper.IntMin2inull(cargo.CalculationExtraTuesday)),
                                       DataHelper.GetParameter("CalculationExtraWednesday", DataHelper.IntMin2inull(cargo.CalculationExtraWednesday)),
                                       DataHelper.GetParameter("CalculationExtraThursday", DataHelper.IntMin2inull(cargo.CalculationExtraThursday)),
                                       DataHelper.GetParameter("CalculationExtraFriday", DataHelper.IntMin2inull(cargo.CalculationExtraFriday)),
                                       DataHelper.GetParameter("CalculationExtraSaturday", DataHelper.IntMin2inull(cargo.CalculationExtraSaturday)),
                                       DataHelper.GetParameter("CalculationExtraSunday", DataHelper.IntMin2inull(cargo.CalculationExtraSunday)),
                                       DataHelper.GetParameter("ReplacedCategoryNr", DataHelper.IntMin2inull(cargo.ReplacedCategoryNr)),
                                       DataHelper.GetParameter("CalculationExtrasID", cargo.CalculationExtrasID)
                                   };

                // The statement is run through ExecuteReader and the returned reader is never
                // read; it is kept only so the finally block can close it. If no row has the given
                // id, nothing changes and no error is raised here.
                reader = transaction == null
                             ? dataHelper.ExecuteReader(CommandType.Text, sqlString, parameters)
                             : dataHelper.ExecuteReader(transaction, CommandType.Text, sqlString, parameters);
            }
            finally
            {
                // Closes the reader whether the update succeeded or threw, so the command's result
                // is released before control returns.
                if (reader != null)
                {
                    reader.Close();
                }
            }
            // Reached only when the update ran without an exception.
            Log.TraceExit();
        }
        #endregion
    }
}
