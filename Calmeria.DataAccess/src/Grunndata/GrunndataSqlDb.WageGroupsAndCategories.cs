/*
 * Database access for wage groups (the lonnsgruppe table), their links to deadline setups
 * (wage_group_deadlines), categories (kategori), deler rows and wt_system keys, written as one
 * part of the partial GrunndataSqlDb class. Every method follows the same pattern: it gets an
 * IDataHelper from DataHelper, builds named parameters with DataHelper.GetParameter, and puts the
 * matching placeholder from DataHelper.GetParameterName into the SQL text, so values are never
 * spliced into the statement. A null transaction selects the helper overload without one;
 * otherwise the statement runs inside the caller's transaction. Inserts return the ExecuteNonQuery
 * count, most deletes run through ExecuteReader and report RecordsAffected, and the existence
 * checks turn a COUNT(*) scalar into a bool. The methods keep no state between calls beyond what
 * the static helpers hold.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using Calmeria.Cargo;
using Calmeria.Cargo.Grunndata;
using Calmeria.Resources;
using SupportLibrary.Data;
using SupportLibrary.Logging;

namespace Calmeria.DataAccess.Grunndata
{
    /// <summary>
    /// Metoder for å opprette, hente, endre og slette objekter i databasen.
    /// </summary>
    public partial class GrunndataSqlDb : AbstractDataAccess
    {
        #region Lonnsgruppe

        /// <summary>
        /// Inserts one wage group row built from the cargo and returns the count reported by
        /// ExecuteNonQuery. The caller supplies LonnsgruppeNr itself, for example from
        /// GetNextAvailableLonnsgruppeId, because the insert sends that value as the key and
        /// nothing in this statement generates it.
        /// </summary>
        public int NyLonnsgruppe(LonnsgruppeCargo cargo, ITransactionHelper transaction)
        {
            // Logs the incoming cargo and transaction before any database work, so a failed insert
            // still leaves an entry trace.
            Log.TraceEntry(new object[] { cargo, transaction });
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();

            // LonnsgruppeNr is the only value passed as is. Every other field goes through a
            // DataHelper conversion first: IntMin2inull, DoubleMinToDBNull or LongMin2null
            // according to its type, and EmptyString2Null for the name. The parameters are matched
            // by name, so their order in this array does not matter.
            var parametre = new IDataParameter[]
            {
                DataHelper.GetParameter("LonnsgruppeNr", cargo.LonnsgruppeNr),
                DataHelper.GetParameter("PeriodeTypeNr", DataHelper.IntMin2inull(cargo.PeriodeTypeNr)),
                DataHelper.GetParameter("FravaerskodeNrHelligdag", DataHelper.IntMin2inull(cargo.FravaerskodeNrHelligdag)),
                DataHelper.GetParameter("FravaerskodeNrSkoft", DataHelper.IntMin2inull(cargo.FravaerskodeNrSkoft)),
                DataHelper.GetParameter("LonnsgruppeNavn", DataHelper.EmptyString2Null(cargo.LonnsgruppeNavn)),
                DataHelper.GetParameter("LonnsgruppeOtTastTillatt", DataHelper.IntMin2inull(cargo.LonnsgruppeOtTastTillatt)),
                DataHelper.GetParameter("LonnsgruppeFravTastTillatt", DataHelper.IntMin2inull(cargo.LonnsgruppeFravTastTillatt)),
                DataHelper.GetParameter("LonnsgruppeHalvFravdag", DataHelper.DoubleMinToDBNull(cargo.LonnsgruppeHalvFravdag)),
                DataHelper.GetParameter("LonnsgruppeHelFravdag", DataHelper.DoubleMinToDBNull(cargo.LonnsgruppeHelFravdag)),
                DataHelper.GetParameter("ProsentsatsForOt1", DataHelper.LongMin2null(cargo.ProsentsatsForOt1)),
                DataHelper.GetParameter("ProsentsatsForOt2", DataHelper.LongMin2null(cargo.ProsentsatsForOt2)),
                DataHelper.GetParameter("ProsentsatsForOt3", DataHelper.LongMin2null(cargo.ProsentsatsForOt3)),
                DataHelper.GetParameter("ProsentsatsForOt4", DataHelper.LongMin2null(cargo.ProsentsatsForOt4)),
                DataHelper.GetParameter("ProsentsatsForOt5", DataHelper.LongMin2null(cargo.ProsentsatsForOt5)),
                DataHelper.GetParameter("KategoriSaldo1", DataHelper.IntMin2inull(cargo.KategoriSaldo1)),
                DataHelper.GetParameter("KategoriSaldo2", DataHelper.IntMin2inull(cargo.KategoriSaldo2)),
                DataHelper.GetParameter("KategoriSaldo3", DataHelper.IntMin2inull(cargo.KategoriSaldo3)),
                DataHelper.GetParameter("KategoriSaldo4", DataHelper.IntMin2inull(cargo.KategoriSaldo4)),
                DataHelper.GetParameter("SaldoVisning", DataHelper.IntMin2inull(cargo.SaldoVisning)),
                DataHelper.GetParameter("LonnsgruppeFravUtvidet", DataHelper.IntMin2inull(cargo.LonnsgruppeFravUtvidet)),
                DataHelper.GetParameter("OvertidForEtter", DataHelper.IntMin2inull(cargo.OvertidForEtter)),
                DataHelper.GetParameter("SykeavtaleNr", DataHelper.IntMin2inull(cargo.SykeavtaleNr)),
                DataHelper.GetParameter("OtRegeloppsettNr", DataHelper.IntMin2inull(cargo.OtRegeloppsettNr)),
                DataHelper.GetParameter("GodkjennEgneDager", DataHelper.IntMin2inull(cargo.GodkjennEgneDager))
            };

            // The column list and the VALUES list are matched by position, 24 columns against 24
            // placeholders. A new column has to be added at the same position in both lists and
            // also get an entry in the parameter array. The embedded \r\n and spaces only lay out
            // the statement text.
            string sql = "INSERT INTO lonnsgruppe(lonnsgruppe_nr,periode_type_nr,fravaerskode_nr_helligdag,fravaerskode_nr_skoft,"
                         + "\r\n            lonnsgruppe_navn,lonnsgruppe_ot_tast_tillatt,lonnsgruppe_frav_tast_tillatt,lonnsgruppe_halv_fravdag,lonnsgruppe_hel_fravdag,"
                         + "\r\n            prosentsats_for_ot1,prosentsats_for_ot2,prosentsats_for_ot3,prosentsats_for_ot4,prosentsats_for_ot5,kategori_saldo_1,"
                         + "\r\n            kategori_saldo_2,kategori_saldo_3,kategori_saldo_4,saldo_visning,lonnsgruppe_frav_utvidet,overtid_for_etter,sykeavtale_nr,"
                         + "\r\n            ot_regeloppsett_nr,godkjenn_egne_dager) VALUES (" + DataHelper.GetParameterName("LonnsgruppeNr") + ","
                         + DataHelper.GetParameterName("PeriodeTypeNr") + ",\r\n            "
                         + DataHelper.GetParameterName("FravaerskodeNrHelligdag") + ","
                         + DataHelper.GetParameterName("FravaerskodeNrSkoft") + ","
                         + DataHelper.GetParameterName("LonnsgruppeNavn") + ",\r\n            "
                         + DataHelper.GetParameterName("LonnsgruppeOtTastTillatt") + ","
                         + DataHelper.GetParameterName("LonnsgruppeFravTastTillatt") + ","
                         + DataHelper.GetParameterName("LonnsgruppeHalvFravdag") + ",\r\n            "
                         + DataHelper.GetParameterName("LonnsgruppeHelFravdag") + ","
                         + DataHelper.GetParameterName("ProsentsatsForOt1") + ","
                         + DataHelper.GetParameterName("ProsentsatsForOt2") + ",\r\n            "
                         + DataHelper.GetParameterName("ProsentsatsForOt3") + "," + DataHelper.GetParameterName("ProsentsatsForOt4")
                         + "," + DataHelper.GetParameterName("ProsentsatsForOt5") + ",\r\n            "
                         + DataHelper.GetParameterName("KategoriSaldo1") + ","
                         + DataHelper.GetParameterName("KategoriSaldo2") + "," + DataHelper.GetParameterName("KategoriSaldo3")
                         + ",\r\n            " + DataHelper.GetParameterName("KategoriSaldo4") + ","
                         + DataHelper.GetParameterName("SaldoVisning") + "," + DataHelper.GetParameterName("LonnsgruppeFravUtvidet") + ",\r\n            "
                         + DataHelper.GetParameterName("OvertidForEtter") + "," + DataHelper.GetParameterName("SykeavtaleNr") + "," + DataHelper.GetParameterName("OtRegeloppsettNr") + ",\r\n            "
                         + DataHelper.GetParameterName("GodkjennEgneDager") + ")";

            // Both branches run the same statement with the same parameters. The only difference
            // is whether it joins the caller's transaction.
            var outValue = transaction == null
                               ? dataHelper.ExecuteNonQuery(CommandType.Text, sql, parametre)
                               : dataHelper.ExecuteNonQuery(transaction, CommandType.Text, sql, parametre);

            // The count returned here is what the caller gets back to judge whether the row was
            // written.
            Log.TraceExit(outValue);
            return outValue;
        }

        /// <summary>
        /// Stores one wage_group_deadlines row for each id in cargo.DeadlineSetups, pairing the
        /// wage group number with that id. It uses the shared BatchInsert helper instead of
        /// building its own statement. The wage group number is read from the same cargo, so the
        /// group's own number has to be set there before this runs.
        /// </summary>
        public void SaveDeadlineSetupsForWageGroup(LonnsgruppeCargo cargo, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { cargo, transaction });

            try
            {
                // BatchInsert receives the INSERT prefix with its column list and a lambda that
                // turns each setup id into the row values, in the same order as the columns:
                // wage_group_id first, deadline_setup_id second. The literal 10 and the
                // transaction are passed straight through to the helper.
                BatchInsert("INSERT INTO wage_group_deadlines (wage_group_id, deadline_setup_id)",
                            cargo.DeadlineSetups,
                            setupId => new List<object> { cargo.LonnsgruppeNr, setupId },
                            10,
                            transaction);

                // The exit trace is written inside the try block, so it appears only when every
                // batch has succeeded.
                Log.TraceExit();
            }
            catch (Exception e)
            {
                // On any failure the exception is logged and then rethrown unchanged with throw.
                // The caller still sees the original error and stack trace and can roll back its
                // transaction.
                Log.TraceCatch("Failure inserting multiple aml violation handlings", e);
                throw;
            }
        }
        #endregion

        /// <summary>
        /// Removes every deadline setup link for one wage group by running a parameterised DELETE.
        /// It does not return how many rows went.
        /// </summary>
        public void DeleteDeadlineSetupsFromWageGroup(int wageGroupId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { wageGroupId, transaction });
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();

            // The reader is declared outside the try block so the finally block can close it even
            // when ExecuteReader throws partway.
            IDataReader dataReader = null;
            string sql = "DELETE FROM wage_group_deadlines WHERE wage_group_id = " + DataHelper.GetParameterName("wageGroupId");
            try
            {
                // The wage group id is sent as a parameter whose name matches the placeholder
                // built into the SQL above.
                var parametre = new[] { DataHelper.GetParameter("wageGroupId", wageGroupId) };
                // The DELETE is executed through ExecuteReader. No rows are read from it, and the
                // reader is only closed afterwards.
                dataReader = transaction == null
                                 ? dataHelper.ExecuteReader(CommandType.Text, sql, parametre)
                                 : dataHelper.ExecuteReader(transaction, CommandType.Text, sql, parametre);

                Log.TraceExit();
            }
            finally
            {
                // Closing the reader in finally releases it on both the success path and the
                // exception path.
                if (dataReader != null)
                    dataReader.Close();
            }
        }

        /// <summary>
        /// Deletes the wt_system row whose key equals the name text of the enum value, and returns
        /// the number of rows affected. It returns 0 when no reader was obtained.
        /// </summary>
        public int DeleteWtSystemValue(wtSystemNokkelEnum key, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { key, transaction });
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();

            IDataReader dataReader = null;
            string sql = "DELETE from wt_system WHERE wt_system_nokkel = " + DataHelper.GetParameterName("key");
            try
            {
                // key.ToString() sends the enum member's name as a string. This matches
                // CheckIfWtSystemValueExists, which compares the same column with a plain string
                // key.
                var parametre = new[] { DataHelper.GetParameter("key", key.ToString()) };
                dataReader = transaction == null
                                 ? dataHelper.ExecuteReader(CommandType.Text, sql, parametre)
                                 : dataHelper.ExecuteReader(transaction, CommandType.Text, sql, parametre);
            }
            finally
            {
                if (dataReader != null)
                    dataReader.Close();
            }

            // RecordsAffected is read after Close. IDataReader allows this property on a closed
            // reader, so the count is still available here. The trace logs null when no reader was
            // created.
            Log.TraceExit(dataReader == null ? (int?)null : dataReader.RecordsAffected);

            // Returns 0 both when no reader existed and when the key matched nothing, so a caller
            // cannot tell those two cases apart from the result.
            return dataReader == null ? 0 : dataReader.RecordsAffected;
        }

        /// <summary>
        /// Deletes from lonnsgruppe, returns resulting number of rows affected.
        /// </summary>
        /// <returns>Antall rader som ble slettet, 0 hvis ingen spørring ble utført.
        /// Returverdien trengs for å sjekke at slettingen kun hadde virkning på én rad.
        /// </returns>
        public int SlettLonnsgruppe(int lonnsgruppeNr, ITransactionHelper transaction)
        {
            // The entry trace records the group number and transaction that the delete was called
            // with.
            Log.TraceEntry(new object[] { lonnsgruppeNr, transaction });
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();

            IDataReader dataReader = null;
            // The statement targets exactly one lonnsgruppe_nr. It can remove more than one row
            // only if that number is stored more than once.
            string sql = "Delete from lonnsgruppe where lonnsgruppe_nr=" + DataHelper.GetParameterName("lonnsgruppeNr");
            try
            {
                var parametre = new[] { DataHelper.GetParameter("lonnsgruppeNr", lonnsgruppeNr) };
                // ExecuteReader is used for the DELETE so that its RecordsAffected can be returned
                // as the deleted row count.
                dataReader = transaction == null
                                 ? dataHelper.ExecuteReader(CommandType.Text, sql, parametre)
                                 : dataHelper.ExecuteReader(transaction, CommandType.Text, sql, parametre); 
            }
            finally
            {
                if (dataReader != null)
                    dataReader.Close();
            }

            // As in DeleteWtSystemValue, the affected count is read after the reader has been
            // closed. When no reader exists, null is logged and 0 is returned.
            Log.TraceExit(dataReader == null ? (int?)null : dataReader.RecordsAffected);

            return dataReader == null ? 0 : dataReader.RecordsAffected;
        }

        /// <summary>
        /// Runs exactly the same DELETE on wage_group_deadlines as
        /// DeleteDeadlineSetupsFromWageGroup, with the same parameter, and also discards the
        /// affected count.
        /// </summary>
        public void DeleteDeadlineSetupAttachmentsToWageGroup(int wageGroupId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { wageGroupId, transaction });
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();

            IDataReader dataReader = null;
            string sql = "DELETE FROM wage_group_deadlines WHERE wage_group_id = " + DataHelper.GetParameterName("wageGroupId");
            try
            {
                // The parameter name wageGroupId has to match the GetParameterName call in the SQL
                // above, or the placeholder gets no value.
                var parametre = new[] { DataHelper.GetParameter("wageGroupId", wageGroupId) };
                dataReader = transaction == null
                                 ? dataHelper.ExecuteReader(CommandType.Text, sql, parametre)
                                 : dataHelper.ExecuteReader(transaction, CommandType.Text, sql, parametre);

                Log.TraceExit();
            }
            finally
            {
                if (dataReader != null)
                    dataReader.Close();
            }

        }

        /// <summary>
        /// Proposes the next wage group number as the highest existing lonnsgruppe_nr plus one. For
        /// example, with groups 1, 2 and 7 it returns 8. The query does not lock the table, so two
        /// callers outside a shared transaction can receive the same number.
        /// </summary>
        public int GetNextAvailableLonnsgruppeId(ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { transaction });

            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataReader dataReader = null;
            int outValue;

            // On an empty table, max() yields NULL, and NULL + 1 is still NULL in SQL, so the
            // single column can hold NULL.
            const string sql = "select max(lonnsgruppe_nr)+1 from lonnsgruppe";

            try
            {
                dataReader = transaction == null
                                 ? dataHelper.ExecuteReader(CommandType.Text, sql)
                                 : dataHelper.ExecuteReader(transaction, CommandType.Text, sql);

                // The result of Read() is not checked, since an aggregate without GROUP BY always
                // returns exactly one row.
                dataReader.Read();
                // Null2IntMin converts the first column of that row. Its result is checked against
                // Int32.MinValue on the next lines.
                outValue = DataHelper.Null2IntMin(dataReader[0]);

                // An Int32.MinValue result is replaced by 0, so the caller never receives that
                // sentinel as a group number.
                if (outValue == Int32.MinValue)
                {
                    outValue = 0;
                }
            }
            finally
            {
                if (dataReader != null)
                    dataReader.Close();
            }

            Log.TraceExit(outValue);

            return outValue;
        }

        /// <summary>
        /// Returns true when at least one wt_system row has the given key text. The key is compared
        /// exactly as passed in, with no conversion.
        /// </summary>
        public bool CheckIfWtSystemValueExists(string key, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { key, transaction });

            IDataHelper dataHelper = DataHelper.GetDataHelperObject();

            var parametre = new[] { DataHelper.GetParameter("key", key) };

            string sql = "SELECT Count(*) FROM wt_system WHERE wt_system_nokkel = " + DataHelper.GetParameterName("key");

            // Convert.ToInt32 accepts the COUNT(*) scalar whether the provider boxes it as an int
            // or as a long. Any non-zero count gives true, so duplicate keys also count as
            // existing.
            var outValue = Convert.ToInt32(transaction == null
                ? dataHelper.ExecuteScalar(CommandType.Text, sql, parametre)
                : dataHelper.ExecuteScalar(transaction, CommandType.Text, sql, parametre)) != 0;

            Log.TraceExit(outValue);
            return outValue;
        }

        /// <summary>
        /// Checks whether another wage group already uses the name. The lonnsgruppe_nr &lt;&gt;
        /// condition leaves out the group being edited. For example, if group 3 is named "A", a
        /// call with (3, "A") returns false and a call with (5, "A") returns true.
        /// </summary>
        public bool CheckIfLonnsgruppeNameExist(int lonnsgruppeNr, string name, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { lonnsgruppeNr, name, transaction });

            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            // Both parameters are named, so the order of this array does not have to follow the
            // order of the placeholders in the SQL.
            var parametre = new[] { DataHelper.GetParameter("name", name), DataHelper.GetParameter("lonnsgruppeNr", lonnsgruppeNr) };
            string sql = "SELECT COUNT(*) FROM lonnsgruppe WHERE lonnsgruppe_navn =" + DataHelper.GetParameterName("name") + " and lonnsgruppe_nr<>" + DataHelper.GetParameterName("lonnsgruppeNr");

            var outValue = Convert.ToInt32(transaction == null
                ? dataHelper.ExecuteScalar(CommandType.Text, sql, parametre)
                : dataHelper.ExecuteScalar(transaction, CommandType.Text, sql, parametre)) != 0;

            Log.TraceExit(outValue);
            return outValue;
        }

        /// <summary>
        /// Checks category names the same way: kategori_nr &lt;&gt; categoryNr leaves out the
        /// category itself, so saving an unchanged name is not reported as a duplicate.
        /// </summary>
        public bool CheckIfCategoryNameExist(int categoryNr, string name, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { categoryNr, name, transaction });

            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            var parametre = new[] { DataHelper.GetParameter("name", name), DataHelper.GetParameter("categoryNr", categoryNr) };
            string sql = "SELECT COUNT(*) FROM kategori WHERE kategori_navn =" + DataHelper.GetParameterName("name") + " and kategori_nr<>" + DataHelper.GetParameterName("categoryNr");

            var outValue = Convert.ToInt32(transaction == null
                ? dataHelper.ExecuteScalar(CommandType.Text, sql, parametre)
                : dataHelper.ExecuteScalar(transaction, CommandType.Text, sql, parametre)) != 0;

            Log.TraceExit(outValue);
            return outValue;
        }

        /// <summary>
        /// Returns true when any ansatt_lonnsgruppe row references the wage group number, meaning
        /// an employee link still points at it.
        /// </summary>
        public bool CheckIfLonnsgruppeIdIsInUse(int lonnsgruppeNr, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { lonnsgruppeNr, transaction });

            IDataHelper dataHelper = DataHelper.GetDataHelperObject();

            var parametre = new[] { DataHelper.GetParameter("lonnsgruppeNr", lonnsgruppeNr) };

            // Only ansatt_lonnsgruppe is counted here. References from any other table do not
            // affect the result.
            string sql = "SELECT COUNT(*) FROM ansatt_lonnsgruppe WHERE lonnsgruppe_nr = " + DataHelper.GetParameterName("lonnsgruppeNr");

            var outValue = Convert.ToInt32(transaction == null
                ? dataHelper.ExecuteScalar(CommandType.Text, sql, parametre)
                : dataHelper.ExecuteScalar(transaction, CommandType.Text, sql, parametre)) != 0;

            Log.TraceExit(outValue);
            return outValue;
        }

        /// <summary>
        /// Oppdaterer objekt i database med verdier gitt i cargo-objektet.
        /// </summary>
        /// <param name="cargo">Inneholder verdiene som skal oppdateres.</param>
        /// <param name="transaction"></param>        
        public void UpdateCategory(KategoriCargo cargo, ITransactionHelper transaction)
        {
            // Logs the cargo on entry so the values that were sent in can be seen in the trace.
            Log.TraceEntry(new object[] { cargo, transaction });

            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataReader dataReader = null;

            // Every column except kategori_nr is overwritten from the cargo. kategori_nr only
            // selects the row, so a category's number cannot be changed through this method.
            string sql =
              "update kategori set kategori_navn=" + DataHelper.GetParameterName("KategoriNavn") +
              ",kategori_type=" + DataHelper.GetParameterName("KategoriType") +
              ",kategori_kort_navn=" + DataHelper.GetParameterName("KategoriKortNavn") +
              ",kategori_vis=" + DataHelper.GetParameterName("KategoriVis") +
              ",kategori_beregn=" + DataHelper.GetParameterName("KategoriBeregn") +
              ",kategori_dager=" + DataHelper.GetParameterName("KategoriDager") +
              ",kategori_aut_godkjen=" + DataHelper.GetParameterName("KategoriAutGodkjen") +
              ",kategori_ber_regel=" + DataHelper.GetParameterName("KategoriBerRegel") +
              " where kategori_nr=" + DataHelper.GetParameterName("KategoriNr");
            try
            {
                // Bool2Int is used for the three flag columns, so they always receive an integer.
                // Text fields go through EmptyString2Null, and the integer fields go through
                // IntMin2inull.
                IDataParameter[] parametre = new IDataParameter[] {
          DataHelper.GetParameter("KategoriNavn",DataHelper.EmptyString2Null(cargo.KategoriNavn)),
          DataHelper.GetParameter("KategoriType",DataHelper.IntMin2inull(cargo.KategoriType)),
          DataHelper.GetParameter("KategoriKortNavn",DataHelper.EmptyString2Null(cargo.KategoriKortNavn)),
          DataHelper.GetParameter("KategoriVis",DataHelper.Bool2Int(cargo.KategoriVis)),
          DataHelper.GetParameter("KategoriBeregn",DataHelper.Bool2Int(cargo.KategoriBeregn)),
          DataHelper.GetParameter("KategoriDager",DataHelper.IntMin2inull(cargo.KategoriDager)),
          DataHelper.GetParameter("KategoriAutGodkjen",DataHelper.Bool2Int(cargo.KategoriAutGodkjen)),
          DataHelper.GetParameter("KategoriBerRegel",DataHelper.EmptyString2Null(cargo.KategoriBerRegel)),
          DataHelper.GetParameter("KategoriNr",cargo.KategoriNr)
        };
                // The UPDATE runs through ExecuteReader, and the reader is closed in finally. Its
                // affected count is not returned, so an update that matches no category produces
                // no signal to the caller.
                if (transaction == null)
                    dataReader = dataHelper.ExecuteReader(CommandType.Text, sql, parametre);
                else
                    dataReader = dataHelper.ExecuteReader(transaction, CommandType.Text, sql, parametre);
            }
            finally
            {
                if (dataReader != null)
                    dataReader.Close();
            }

            Log.TraceExit();
        }

        /// <summary>
        /// Oppretter nytt objekt i database med verdier gitt i cargo-objektet.
        /// </summary>
        /// <param name="cargo">Inneholder verdiene til det nye objektet.</param>
        public int NewCategory(KategoriCargo cargo, ITransactionHelper transaction)
        {
            // The entry trace records the category cargo and transaction before the insert is
            // built.
            Log.TraceEntry(new object[] { cargo, transaction });

            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            // KategoriNr is passed unconverted as the new row's key, while the other fields
            // receive the same conversions that UpdateCategory uses. Keeping the two methods
            // aligned keeps inserted and updated rows consistent.
            IDataParameter[] parametre = new IDataParameter[] {
        DataHelper.GetParameter("KategoriNr",cargo.KategoriNr),
        DataHelper.GetParameter("KategoriNavn",DataHelper.EmptyString2Null(cargo.KategoriNavn)),
        DataHelper.GetParameter("KategoriType",DataHelper.IntMin2inull(cargo.KategoriType)),
        DataHelper.GetParameter("KategoriKortNavn",DataHelper.EmptyString2Null(cargo.KategoriKortNavn)),
        DataHelper.GetParameter("KategoriVis",DataHelper.Bool2Int(cargo.KategoriVis)),
        DataHelper.GetParameter("KategoriBeregn",DataHelper.Bool2Int(cargo.KategoriBeregn)),
        DataHelper.GetParameter("KategoriDager",DataHelper.IntMin2inull(cargo.KategoriDager)),
        DataHelper.GetParameter("KategoriAutGodkjen",DataHelper.Bool2Int(cargo.KategoriAutGodkjen)),
        DataHelper.GetParameter("KategoriBerRegel",DataHelper.EmptyString2Null(cargo.KategoriBerRegel))
      };
            int outValue;
            // The nine columns and the nine placeholders are matched by position and must stay in
            // the same order.
            string sql =
              "insert into kategori(kategori_nr,kategori_navn,kategori_type,kategori_kort_navn,kategori_vis,kategori_beregn,kategori_dager,kategori_aut_godkjen,kategori_ber_regel) values (" +
              DataHelper.GetParameterName("KategoriNr") + "," +
              DataHelper.GetParameterName("KategoriNavn") + "," +
              DataHelper.GetParameterName("KategoriType") + "," +
              DataHelper.GetParameterName("KategoriKortNavn") + "," +
              DataHelper.GetParameterName("KategoriVis") + "," +
              DataHelper.GetParameterName("KategoriBeregn") + "," +
              DataHelper.GetParameterName("KategoriDager") + "," +
              DataHelper.GetParameterName("KategoriAutGodkjen") + "," +
              DataHelper.GetParameterName("KategoriBerRegel") + ")";
            // Returns the ExecuteNonQuery count from whichever overload the transaction argument
            // selects.
            if (transaction == null)
                outValue = dataHelper.ExecuteNonQuery(CommandType.Text, sql, parametre);
            else
                outValue = dataHelper.ExecuteNonQuery(transaction, CommandType.Text, sql, parametre);

            Log.TraceExit(outValue);
            return outValue;
        }

        /// <summary>
        /// Deletes one category by number and returns the affected count. Unlike SlettLonnsgruppe,
        /// this count is read while the reader is still open.
        /// </summary>
        public int DeleteCategory(int categoryNr, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { categoryNr, transaction });

            IDataHelper dataHelper = DataHelper.GetDataHelperObject();

            IDataReader dataReader = null;
            int outValue;

            string sql = "Delete from kategori where kategori_nr=" + DataHelper.GetParameterName("categoryNr");
            try
            {
                IDataParameter[] parametre = new IDataParameter[] { DataHelper.GetParameter("categoryNr", categoryNr) };
                dataReader = transaction == null
                                 ? dataHelper.ExecuteReader(CommandType.Text, sql, parametre)
                                 : dataHelper.ExecuteReader(transaction, CommandType.Text, sql, parametre);
                // Reading RecordsAffected before the finally block also means outValue is always
                // assigned whenever the method returns normally.
                outValue = dataReader.RecordsAffected;
            }
            finally
            {
                if (dataReader != null)
                    dataReader.Close();
            }
            Log.TraceExit(outValue);
            return outValue;
        }

        /// <summary>
        /// Deletes deler rows whose del_nr equals the given string and returns how many rows were
        /// removed.
        /// </summary>
        public int DeleteDeler(string delerNr, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { delerNr, transaction });

            IDataHelper dataHelper = DataHelper.GetDataHelperObject();

            IDataReader dataReader = null;
            int outValue;
            string sql = "Delete from deler where del_nr=" + DataHelper.GetParameterName("delerNr");

            try
            {
                // delerNr is passed as a string parameter. A null value reaches the helper
                // unchanged.
                IDataParameter[] parametre = new IDataParameter[] { DataHelper.GetParameter("delerNr", delerNr) };
                dataReader = transaction == null
                                 ? dataHelper.ExecuteReader(CommandType.Text, sql, parametre)
                                 : dataHelper.ExecuteReader(transaction, CommandType.Text, sql, parametre);
                // The affected count is taken before Close, just as DeleteCategory does.
                outValue = dataReader.RecordsAffected;
            }
            finally
            {
                if (dataReader != null)
                    dataReader.Close();
            }
            Log.TraceExit(outValue);
            return outValue;
        }

        /// <summary>
        /// Inserts one deler row and returns the ExecuteNonQuery count. DelNr is sent as given, and
        /// the four flag fields are converted with Bool2Int.
        /// </summary>
        public int NewDeler(DelerCargo cargo, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { cargo, transaction });

            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            // DataHelper.Bool2Int brukes derfor at denne kun kan ha verdien 1 eller 0 (null ikke godtatt)
            IDataParameter[] parametre = new IDataParameter[] {
        DataHelper.GetParameter("DelNr",cargo.DelNr),
        DataHelper.GetParameter("DelNavn",DataHelper.EmptyString2Null(cargo.DelNavn)),
        DataHelper.GetParameter("DelTildeltKategori",DataHelper.IntMin2inull(cargo.DelTildeltKategori)),
        DataHelper.GetParameter("OppdaterKategori",DataHelper.IntMin2inull(cargo.OppdaterKategori)),
        DataHelper.GetParameter("TypeReisetid",DataHelper.Bool2Int(cargo.TypeReisetid)),
        DataHelper.GetParameter("ReasonTextMandatory",DataHelper.Bool2Int(cargo.ReasonTextMandatory)),
        DataHelper.GetParameter("UseCountryCode",DataHelper.Bool2Int(cargo.UseCountryCode)),
        DataHelper.GetParameter("CountryCodeMandatory",DataHelper.Bool2Int(cargo.CountryCodeMandatory)),
        DataHelper.GetParameter("HelpText",DataHelper.EmptyString2Null(cargo.HelpText))
      };
            // The comma followed by a space before the last placeholder is only formatting. What
            // matters is that the nine columns line up by position with the nine placeholders.
            string sql = "insert into deler(del_nr,del_navn,del_tildelt_kategori,oppdater_kategori,type_reisetid,reason_text_mandatory, use_country_code, country_code_mandatory, help_text) values (" +
            DataHelper.GetParameterName("DelNr") + "," +
            DataHelper.GetParameterName("DelNavn") + "," +
            DataHelper.GetParameterName("DelTildeltKategori") + "," +
            DataHelper.GetParameterName("OppdaterKategori") + "," +
            DataHelper.GetParameterName("TypeReisetid") + "," +
            DataHelper.GetParameterName("ReasonTextMandatory") + "," +
            DataHelper.GetParameterName("UseCountryCode") + "," +
            DataHelper.GetParameterName("CountryCodeMandatory") + ", " +
            DataHelper.GetParameterName("HelpText") + ")";

            // When the transaction is null, the statement runs without a transaction, so the
            // insert cannot be rolled back together with other changes.
            int outValue = transaction == null
                               ? dataHelper.ExecuteNonQuery(CommandType.Text, sql, parametre)
                               : dataHelper.ExecuteNonQuery(transaction, CommandType.Text, sql, parametre);
            Log.TraceExit(outValue);
            return outValue;
        }
    }
}
