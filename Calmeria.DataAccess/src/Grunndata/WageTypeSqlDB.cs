/*
 * Reads and writes wage type tables (lonnsarttabell) and their wage type rows (lonnart) with
 * parameterised SQL. Every data method takes an optional transaction: when it is null the
 * statement runs through the DataHelper object alone, otherwise it is passed with the caller's
 * transaction so several calls can belong to one unit of work. The write methods and the two
 * single-table reads wrap DbException in SupportLibrary's SystemException.
 * ListAllWageTypeTableCargos logs and rethrows the original exception, and
 * CheckIfWageTypeTableNrExists lets exceptions pass unchanged. Each reader opened here is closed
 * in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Calmeria.Cargo.Grunndata;
using SupportLibrary.Data;
using SupportLibrary.Exceptions;
using SupportLibrary.Logging;
using SystemException = SupportLibrary.Exceptions.SystemException;

namespace Calmeria.DataAccess.Grunndata
{
    /// <summary>
    /// A fresh IDataHelper is fetched inside each method and nothing is stored between calls, so
    /// the static logger is the only shared state.
    /// </summary>
    public class WageTypeSqlDB : AbstractDataAccess
    {
        /// <summary>
        /// One trace logger for all instances; methods log entry with their arguments and exit, the
        /// read methods also logging their result.
        /// </summary>
        private static readonly ITraceLog Log = LogHelper.GetTraceLogger(typeof(WageTypeSqlDB));

        public WageTypeSqlDB()
        {
            Log.TraceEntry();
            Log.TraceExit();
        }

        /// <summary>
        /// Inserts one lonnsarttabell row from the cargo's number and name. The placeholders come
        /// from GetParameterName and the values from GetParameter under the same names,
        /// LonnsartTabellNr and LonnsartTabellNavn, so renaming one side alone breaks the pairing.
        /// </summary>
        public void NewLonnsart(LonnsartTabellCargo cargo, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { cargo, transaction });
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataReader dataReader = null;
            string sqlUpdateStatement =
               "INSERT INTO lonnsarttabell (lonnsarttabell_nr,lonnsarttabell_navn) VALUES (" + DataHelper.GetParameterName("LonnsartTabellNr") +
                                                                "," + DataHelper.GetParameterName("LonnsartTabellNavn") +
                                                                ")";

            try
            {
                IDataParameter[] sqlParameters = new IDataParameter[]{
                    DataHelper.GetParameter("LonnsartTabellNr", cargo.LonnsartTabellNr),
                    DataHelper.GetParameter("LonnsartTabellNavn", cargo.LonnsartTabellNavn)};

                // With no transaction the helper runs the insert by itself; otherwise the
                // transaction is passed along so the insert belongs to the caller's unit of work.
                if (transaction == null)
                {
                    dataHelper.ExecuteNonQuery(CommandType.Text, sqlUpdateStatement, sqlParameters);
                }
                else
                {
                    dataHelper.ExecuteNonQuery(transaction, CommandType.Text, sqlUpdateStatement, sqlParameters);
                }
            }
            catch (System.Data.Common.DbException dbException)
            {
                // Only database errors are wrapped, with the DbException kept as the inner
                // exception; any other exception, such as one from a null cargo, escapes
                // unwrapped, and in both cases TraceExit below is not reached.
                throw new SystemException("Failed to insert new lonnsarttabell details.", dbException);
            }
            finally
            {
                if (dataReader != null) dataReader.Close();
            }
            Log.TraceExit();
        }

        /// <summary>
        /// Sets only lonnsarttabell_navn, matched by lonnsarttabell_nr. The row count returned by
        /// ExecuteNonQuery is not checked, so a number with no matching row updates nothing and
        /// raises no error here.
        /// </summary>
        public void UpdateLonnsart(LonnsartTabellCargo cargo, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { cargo, transaction });
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataReader dataReader = null;
            string sqlUpdateStatement =
                "UPDATE lonnsarttabell SET lonnsarttabell_navn=" + DataHelper.GetParameterName("LonnsartTabellNavn") +
                " WHERE lonnsarttabell_nr=" + DataHelper.GetParameterName("LonnsartTabellNr");

            try
            {
                // The parameters are listed in the order their placeholders appear in the
                // statement: name first, number second.
                IDataParameter[] sqlParameters = new IDataParameter[]{
                    DataHelper.GetParameter("LonnsartTabellNavn", cargo.LonnsartTabellNavn),
                    DataHelper.GetParameter("LonnsartTabellNr", cargo.LonnsartTabellNr)};

                if (transaction == null)
                {
                    dataHelper.ExecuteNonQuery(CommandType.Text, sqlUpdateStatement, sqlParameters);
                }
                else
                {
                    dataHelper.ExecuteNonQuery(transaction, CommandType.Text, sqlUpdateStatement, sqlParameters);
                }
            }
            catch (System.Data.Common.DbException dbException)
            {
                throw new SystemException("Failed to update lonnsartt details.", dbException);
            }
            finally
            {
                if (dataReader != null) dataReader.Close();
            }
            Log.TraceExit();
        }

        /// <summary>
        /// Touches only lonnsarttabell; the lonnart rows for the same number are removed by
        /// DeleteLonnart. As with the update, a number that matches nothing is not reported.
        /// </summary>
        public void DeleteLonnsart(int lonnsartTabellNr, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { lonnsartTabellNr, transaction });
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataReader dataReader = null;
            string sqlUpdateStatement =
                "DELETE FROM lonnsarttabell" +
                " WHERE lonnsarttabell_nr =" + DataHelper.GetParameterName("lonnsartTabellNr");

            try
            {
                IDataParameter[] sqlParameters = new IDataParameter[]{
                   DataHelper.GetParameter("lonnsartTabellNr", lonnsartTabellNr)};

                if (transaction == null)
                {
                    dataHelper.ExecuteNonQuery(CommandType.Text, sqlUpdateStatement, sqlParameters);
                }
                else
                {
                    dataHelper.ExecuteNonQuery(transaction, CommandType.Text, sqlUpdateStatement, sqlParameters);
                }
            }
            catch (System.Data.Common.DbException dbException)
            {
                throw new SystemException("Failed to delete lonnsartt details.", dbException);
            }
            finally
            {
                if (dataReader != null) dataReader.Close();
            }
            Log.TraceExit();
        }

        /// <summary>
        /// Inserts one lonnart row under the given table number, which comes from the argument
        /// rather than the cargo. Faktor alone passes through DecimalMin2dcnull before binding;
        /// every other cargo value is bound as it stands, in the same order as the column list.
        /// </summary>
        public void NewLonnart(int lonnsartTabellNr, LonnartCargo cargo, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { lonnsartTabellNr, cargo, transaction });
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataReader dataReader = null;
            string sqlUpdateStatement =
                "INSERT INTO lonnart (lonnsarttabell_nr,kategori_nr,lonnart,faktor,kriterie,kriterie2,kriterie3,kriterie4,kriterie5,ExportResultOption,OtCriteria) VALUES (" + DataHelper.GetParameterName("lonnsartTabellNr") +
                                                                 "," + DataHelper.GetParameterName("KategoriNr") +
                                                                 "," + DataHelper.GetParameterName("Lonnart") +
                                                                 "," + DataHelper.GetParameterName("Faktor") +
                                                                 "," + DataHelper.GetParameterName("Kriterie") +
                                                                 "," + DataHelper.GetParameterName("Kriterie2") +
                                                                 "," + DataHelper.GetParameterName("Kriterie3") +
                                                                 "," + DataHelper.GetParameterName("Kriterie4") +
                                                                 "," + DataHelper.GetParameterName("Kriterie5") +
                                                                 "," + DataHelper.GetParameterName("ExportResultOption") +
                                                                 "," + DataHelper.GetParameterName("OtCriteria") +
                                                                 ")";

            try
            {
                IDataParameter[] sqlParameters = new IDataParameter[]{
                    DataHelper.GetParameter("lonnsartTabellNr", lonnsartTabellNr),
                    DataHelper.GetParameter("KategoriNr", cargo.KategoriNr),
                    DataHelper.GetParameter("Lonnart", cargo.Lonnart),
                    DataHelper.GetParameter("Faktor", DataHelper.DecimalMin2dcnull(cargo.Faktor)),
                    DataHelper.GetParameter("Kriterie", cargo.Kriterie),
                    DataHelper.GetParameter("Kriterie2", cargo.Kriterie2),
                    DataHelper.GetParameter("Kriterie3", cargo.Kriterie3),
                    DataHelper.GetParameter("Kriterie4", cargo.Kriterie4),
                    DataHelper.GetParameter("Kriterie5", cargo.Kriterie5),
                    DataHelper.GetParameter("ExportResultOption", cargo.ExportResultOption),
                    DataHelper.GetParameter("OtCriteria", cargo.OtCriteria)};

                if (transaction == null)
                {
                    dataHelper.ExecuteNonQuery(CommandType.Text, sqlUpdateStatement, sqlParameters);
                }
                else
                {
                    dataHelper.ExecuteNonQuery(transaction, CommandType.Text, sqlUpdateStatement, sqlParameters);
                }
            }
            catch (System.Data.Common.DbException dbException)
            {
                throw new SystemException("Failed to insert new lonnart details.", dbException);
            }
            finally
            {
                if (dataReader != null) dataReader.Close();
            }
            Log.TraceExit();
        }

        /// <summary>
        /// Removes every lonnart row belonging to the table number in one statement, not a single
        /// wage type; a number with no rows simply deletes nothing.
        /// </summary>
        public void DeleteLonnart(int lonnsartTabellNr, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { lonnsartTabellNr, transaction });
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataReader dataReader = null;
            string sqlUpdateStatement =
                "DELETE FROM lonnart" +
                " WHERE lonnsarttabell_nr =" + DataHelper.GetParameterName("lonnsartTabellNr");

            try
            {
                IDataParameter[] sqlParameters = new IDataParameter[]{
                   DataHelper.GetParameter("lonnsartTabellNr", lonnsartTabellNr)};

                if (transaction == null)
                {
                    dataHelper.ExecuteNonQuery(CommandType.Text, sqlUpdateStatement, sqlParameters);
                }
                else
                {
                    dataHelper.ExecuteNonQuery(transaction, CommandType.Text, sqlUpdateStatement, sqlParameters);
                }
            }
            catch (System.Data.Common.DbException dbException)
            {
                throw new SystemException("Failed to delete lonnart details.", dbException);
            }
            finally
            {
                if (dataReader != null) dataReader.Close();
            }
            Log.TraceExit();
        }

        /// <summary>
        /// Loads the whole lonnart table and groups the rows by LonnsarttabellNr, each list keeping
        /// the order the reader returns. Example: rows for table numbers 3, 3 and 7 give {3:
        /// [first, second], 7: [third]}. Tables without lonnart rows get no key, and an empty
        /// lonnart table gives an empty dictionary, not null.
        /// </summary>
        public Dictionary<long, List<LonnartCargo>> ListAllWageTypeTableCargos(ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { transaction });
            IDataReader dataReader = null;
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            string sqlQuery = "SELECT * FROM lonnart";
            try
            {
                // The same null-or-transaction choice as the other methods, written as a
                // conditional; no parameters are needed because there is no WHERE clause.
                dataReader = transaction == null ? dataHelper.ExecuteReader(CommandType.Text, sqlQuery) : dataHelper.ExecuteReader(transaction, CommandType.Text, sqlQuery);
                // lonnartReader wraps the same dataReader and is queried inside the loop after
                // each Read, so each cargo is built from the row just read.
                LonnartReader lonnartReader = new LonnartReader(dataReader);
                var result = new Dictionary<long, List<LonnartCargo>>();
                while (dataReader.Read())
                {
                    // The cargo holds no table number; the dictionary key carries it.
                    var lonnartCargo = new LonnartCargo(
                        lonnartReader.KategoriNr,
                        lonnartReader.Lonnart,
                        lonnartReader.Faktor,
                        lonnartReader.Kriterie,
                        lonnartReader.kriterie2,
                        lonnartReader.kriterie3,
                        lonnartReader.kriterie4,
                        lonnartReader.kriterie5,
                        lonnartReader.ExportResultOption,
                        lonnartReader.OtCriteria);
                    // The first row for a table number creates its list, and later rows with that
                    // number append to it.
                    if (!result.ContainsKey(lonnartReader.LonnsarttabellNr))
                    {
                        result.Add(lonnartReader.LonnsarttabellNr, new List<LonnartCargo>());
                    }
                    result[lonnartReader.LonnsarttabellNr].Add(lonnartCargo);
                }
                Log.TraceExit(result);
                return result;
            }
            catch (Exception e) {
                Log.TraceCatch("Failure fetching all wage type table cargos", e);
                throw;
            }
            finally
            {
                if (dataReader != null) dataReader.Close();
            }
        }

        /// <summary>
        /// Returns the lonnart rows of one table as cargos in reader order. A number with no rows
        /// gives an empty list rather than null, because the list is created before the loop and
        /// null is only possible if an exception is thrown.
        /// </summary>
        public List<LonnartCargo> GetLonnart(int lonnsartTabellNr, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { lonnsartTabellNr, transaction });
            IDataReader dataReader = null;
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            List<LonnartCargo> lonnartCargo = null;
            string sqlQuery =
                "SELECT * FROM lonnart" +
                " WHERE lonnsarttabell_nr =" + DataHelper.GetParameterName("lonnsartTabellNr") + " ";

            try
            {
                IDataParameter[] sqlParameters = new IDataParameter[]{
                    DataHelper.GetParameter("lonnsartTabellNr", lonnsartTabellNr)};
                if (transaction == null)
                {
                    dataReader = dataHelper.ExecuteReader(CommandType.Text, sqlQuery, sqlParameters);
                }
                else
                {
                    dataReader = dataHelper.ExecuteReader(transaction, CommandType.Text, sqlQuery, sqlParameters);
                }
                LonnartReader lonnartReader = new LonnartReader(dataReader);
                lonnartCargo = new List<LonnartCargo>();
                while (dataReader.Read())
                {
                    LonnartCargo cargo = new LonnartCargo(
                        lonnartReader.KategoriNr,
                        lonnartReader.Lonnart,
                        lonnartReader.Faktor,
                        lonnartReader.Kriterie,
                        lonnartReader.kriterie2,
                        lonnartReader.kriterie3,
                        lonnartReader.kriterie4,
                        lonnartReader.kriterie5,
                        lonnartReader.ExportResultOption,
                        lonnartReader.OtCriteria);

                    lonnartCargo.Add(cargo);
                }
            }
            catch (System.Data.Common.DbException dbException)
            {
                throw new SystemException("Failed to retrieve the lonnart details for the lonnsarttabell Nr " + lonnsartTabellNr.ToString(), dbException);
            }
            finally
            {
                if (dataReader != null) dataReader.Close();
            }
            Log.TraceExit(lonnartCargo);
            return lonnartCargo;
        }

        /// <summary>
        /// Counts lonnsarttabell rows with the given number and reports true when the count is not
        /// zero, e.g. 1 gives true and 0 gives false. There is no try block, so a DbException
        /// reaches the caller unwrapped and TraceExit is skipped.
        /// </summary>
        public bool CheckIfWageTypeTableNrExists(int wageTypeTableNr, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { wageTypeTableNr, transaction });

            IDataHelper dataHelper = DataHelper.GetDataHelperObject();

            IDataParameter[] sqlParameters = new IDataParameter[] { DataHelper.GetParameter("wageTypeTableNr", wageTypeTableNr) };
            var sqlQuery = "SELECT count(*) FROM lonnsarttabell WHERE lonnsarttabell_nr =" + DataHelper.GetParameterName("wageTypeTableNr");
            // Convert.ToInt32 accepts the scalar whether the provider returns the count as an int,
            // a long or a decimal.
            var result = Convert.ToInt32(transaction == null ? dataHelper.ExecuteScalar(CommandType.Text, sqlQuery, sqlParameters) : dataHelper.ExecuteScalar(transaction, CommandType.Text, sqlQuery, sqlParameters)) != 0;

            Log.TraceExit(result);
            return result;
        }
        /// <summary>
        /// Returns the lonnsarttabell row with the given number, or null when none matches.
        /// </summary>
        public LonnsartTabellCargo GetWageTypeTable(int lonnsartTabellNr, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { lonnsartTabellNr, transaction });
            IDataReader dataReader = null;
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            LonnsartTabellCargo cargo = null;
            string sqlQuery =
                "SELECT * FROM lonnsarttabell" +
                " WHERE lonnsarttabell_nr =" + DataHelper.GetParameterName("lonnsartTabellNr") + " ";

            try
            {
                IDataParameter[] sqlParameters = new IDataParameter[]{
                    DataHelper.GetParameter("lonnsartTabellNr", lonnsartTabellNr)};
                if (transaction == null)
                {
                    dataReader = dataHelper.ExecuteReader(CommandType.Text, sqlQuery, sqlParameters);
                }
                else
                {
                    dataReader = dataHelper.ExecuteReader(transaction, CommandType.Text, sqlQuery, sqlParameters);
                }
                // An if rather than a while: at most one row is turned into a cargo, even if the
                // query returns more.
                if (dataReader.Read())
                {
                    // Columns are taken by position from SELECT *: the first becomes the number
                    // and the second the name, so the table's column order decides what the cargo
                    // holds.
                    cargo = new LonnsartTabellCargo(
                        DataHelper.Null2IntMin(dataReader[0]),
                        DataHelper.Null2EmptyString(dataReader[1]));
                }
            }
            catch (System.Data.Common.DbException dbException)
            {
                throw new SystemException("Failed to retrieve the lonnart details for the lonnsarttabell Nr " + lonnsartTabellNr.ToString(), dbException);
            }
            finally
            {
                if (dataReader != null) dataReader.Close();
            }

            Log.TraceExit(cargo);
            return cargo;
        }
    }
}
