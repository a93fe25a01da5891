/*
 * Reads and writes shared reference data with SQL run through the data helper. That data covers
 * system values in wt_system and wt_bruker_system, categories, absence codes, supplement parts and
 * overtime codes. Each method gets its own helper from DataHelper.GetDataHelperObject and builds
 * SQL text with provider parameter names from DataHelper.GetParameterName. It runs the statement
 * alone when the transaction argument is null, or inside the caller's transaction otherwise. Read
 * methods turn each row into cargo objects or id/name lists through small reader classes and close
 * the reader in a finally block. The class keeps no instance state, so the methods can be called
 * in any order.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using Calmeria.Cargo;
using Calmeria.Cargo.Felles;
using Calmeria.Cargo.Grunndata;
using Calmeria.DataAccess.Felles;
using SupportLibrary.Data;
using SupportLibrary.Exceptions;
using SupportLibrary.Logging;

namespace Calmeria.DataAccess.Grunndata
{
	/// <summary>
	/// SQL DataAccess for fellesdata.
	/// </summary>
	public partial class GrunndataSqlDb : AbstractDataAccess
	{
		/// <summary>
		/// Comma-separated column list for the overtidskode table; the embedded \r\n and
		/// indentation are plain whitespace to the SQL parser, so the list can be dropped straight
		/// into a SELECT column position.
		/// </summary>
		private const string OvertimeCodeColumnList = "overtidskode_nr,overtidskode_navn,ot_regn_min,ot_regn_maks,ot_over_til_kat,ot_multiplisere,ot_nullstill,ot_2_timer,ot_vakt,\r\n            ot_kode_9,ot_2_antall_timer,ot_min_grense,ot_deltid,ot_till_kat,fast_kategori,sone_kat,kat_i_norm,oppdat_sum_ot,oppdat_sum_tid,oppdat_monst,oppdat_ksted,\r\n            oppdat_prod,tilstedetid,fast_kat_tilstede,sone_kat_tilstede,stemp_krav,min_krav_kategori,oppdat_sum_ot_reell,oppdat_sum_tid_reell,type_kode,min_krav,bruk_fleks_sone,\r\n            oppdat_tillegg,overskytende,reason_text_mandatory,exempt_from_wea_rest_violation,help_text";

		/// <summary>
		/// Holds no fields to set up; the constructor only traces entry and exit, and every method
		/// acquires its database helper per call.
		/// </summary>
		public GrunndataSqlDb()
		{
			Log.TraceEntry();
			Log.TraceExit();
		}


        ///<summary>
        /// Hent overstyring av systemverdier fra wt_system
        ///</summary>
        /// <param name="nokkel">Cargo Enumtype for nökkleltype</param>
		/// <param name="transaction">Eventuell aktiv transaction</param>
        /// <returns>Verdien i wt_system.wt_system_verdi funnet med nökkel</returns>
		public string HentWtSystemVerdi(wtSystemNokkelEnum nokkel, ITransactionHelper transaction)
		{
			Log.TraceEntry(nokkel, transaction);

			// Stays null unless a row is found, so callers can tell a missing key (null) from a
			// key whose stored value is NULL, which DBNull.ToString() turns into an empty string.
			string verdi = null;
			var wtSystemDataset = new DataSet();
			wtSystemDataset.Tables.Add("wt_system");
			wtSystemDataset.Tables["wt_system"].Columns.Add("wt_system_verdi");
			var databaseHandler = DataHelper.GetDataHelperObject();
			// The key is bound as a parameter whose value is the enum member's name from
			// ToString(), so wt_system_nokkel must hold that exact text, e.g. the member name
			// rather than its number.
			string sql = "select wt_system_verdi from wt_system where wt_system_nokkel=" + DataHelper.GetParameterName("nokkel");
			try
			{
				IDataParameter[] parms ={
						DataHelper.GetParameter("@nokkel", nokkel.ToString())};
				// The passed transaction goes through DataHelper.GetTransactionObject first;
				// whatever comes back decides below whether the query runs standalone (null) or
				// inside that transaction.
				transaction = DataHelper.GetTransactionObject(transaction);

				// ExecuteDataset returns a new DataSet that replaces the local one, so the finally
				// block clears and disposes the set that actually holds the result.
				wtSystemDataset = (transaction == null) ?
					databaseHandler.ExecuteDataset(CommandType.Text, sql, parms) :
					databaseHandler.ExecuteDataset(transaction, CommandType.Text, sql, parms);

				// An empty result leaves verdi null; when several rows share the key, only the
				// first row's first column is used.
				if (wtSystemDataset.Tables[0].Rows.Count > 0)
				{
					// The value is turned into a string before the finally block clears the
					// DataSet, so the returned string stays valid after Clear and Dispose.
					verdi = wtSystemDataset.Tables[0].Rows[0][0].ToString();
				}
			}
			catch (Exception e)
			{
				// Any exception, not only database ones, is wrapped with the key name so callers
				// see one exception type for a failed lookup.
				throw new CouldNotFetchDataException("Feil oppsto under henting av system verdi for nøkkel ID=" + nokkel.ToString(), e);
			}
			finally
			{
				// Runs on both success and failure; verdi has already been read, so clearing here
				// cannot affect the returned value.
				wtSystemDataset.Clear();
				wtSystemDataset.Dispose();
			}
			return verdi;
		}

        /// <summary>
        /// Sjekker om spesiell kundeobjekt eksisterer
        /// </summary>
        /// <param name="customerName">Kundenavn</param>
        /// <param name="transaction">Eventuell aktiv transaction</param>
        /// <returns>True hvis kunden har spesiell kundeobjekt</returns>
        public bool HasCustomerSpecificObject(string customerName, ITransactionHelper transaction)
        {
            Log.TraceEntry(customerName, transaction);
            var databaseHandler = DataHelper.GetDataHelperObject();

            IDataParameter[] parms = {
                                DataHelper.GetParameter("customerName", customerName) };
            // COUNT(*) always yields one row, so ExecuteScalar gives a number even when no
            // kunde_objekter row matches; errors from this call are not wrapped and reach the
            // caller as thrown.
            var sql = "SELECT COUNT(*) FROM kunde_objekter WHERE kunde_navn =" + DataHelper.GetParameterName("customerName");
            var result = (transaction == null)
                ? Convert.ToInt32(databaseHandler.ExecuteScalar(CommandType.Text, sql, parms))
                : Convert.ToInt32(databaseHandler.ExecuteScalar(transaction, CommandType.Text, sql, parms));
            // Any positive count means true; e.g. two rows for the same kunde_navn still give
            // true, and zero rows give false.
            var hasValue = result != 0;
            Log.TraceExit(hasValue);
            return hasValue;
        }


        /// <summary>
        /// Hent overstyring av systemverdier fra wt_bruker_system
        /// </summary>
        /// <param name="nokkel">Cargo Enumtype for nökkleltype</param>
        /// <param name="brukerId">Bruker ID</param>
        /// <param name="transaction">Eventuell aktiv transaction</param>
        /// <returns>Verdien i wt_bruker_system.wt_bruker_system_verdi funnet med nökkel og brukerId</returns>
        public string HentWtBrukerSystemVerdi(wtBrukerSystemNokkelenum nokkel, string brukerId, ITransactionHelper transaction)
        {
            Log.TraceEntry(nokkel, brukerId, transaction);

            string verdi = null;
            var wtSystemDataset = new DataSet();
            wtSystemDataset.Tables.Add("wt_bruker_system");
            wtSystemDataset.Tables["wt_bruker_system"].Columns.Add("wt_bruker_system_verdi");

            IDataHelper databaseHandler = DataHelper.GetDataHelperObject();
            // Both the key and the user id are part of the WHERE clause, so a value is per user; a
            // key stored for another bruker_id is not returned here.
            string sql = "select wt_bruker_system_verdi from wt_bruker_system where wt_bruker_system_nokkel=" +
                         DataHelper.GetParameterName("nokkel") + " and bruker_id=" + DataHelper.GetParameterName("brukerId");
            try
            {
                // The key is bound as the enum member's name from ToString(), and brukerId is
                // passed through as given.
                IDataParameter[] parms ={
						DataHelper.GetParameter("nokkel", nokkel.ToString()),
                        DataHelper.GetParameter("brukerId", brukerId)
                                        };
                if (transaction == null)
                {
                    wtSystemDataset = databaseHandler.ExecuteDataset(CommandType.Text, sql, parms);
                }
                else
                {
                    wtSystemDataset = databaseHandler.ExecuteDataset(transaction, CommandType.Text, sql, parms);
                }

                // As in HentWtSystemVerdi, no row leaves verdi null and a NULL column becomes an
                // empty string; only the first row is read.
                if (wtSystemDataset.Tables[0].Rows.Count > 0)
                {
                    verdi = wtSystemDataset.Tables[0].Rows[0][0].ToString();
                }
            }
            catch (Exception e)
            {
                // Every exception type is wrapped, with the key name in the message for tracing.
                throw new CouldNotFetchDataException("Feil oppsto under henting av bruker system verdi for nøkkel ID=" + nokkel.ToString(), e);
            }
            // Reached only when no exception was thrown, since this step sits after the try/catch
            // and outside any finally.
            wtSystemDataset.Clear();
            return verdi;
        }

        /// <summary>
        /// Oppdaterer wtsystem rad med nøkkel.
        /// </summary>
        /// <param name="cargo"></param>
        /// <param name="transaction"></param>
        public void UpdateWtSystemValue(WtSystemCargo cargo, ITransactionHelper transaction)
        {
            Log.TraceEntry(cargo, transaction);

            int rowsAffected;
            // All three data columns are overwritten on every call, so a caller who wants to keep
            // the current filter or sort order must pass those values in the cargo again.
            var sqlStatement = "UPDATE wt_system SET wt_system_verdi = " +
                               DataHelper.GetParameterName("cargo") + ", wt_system_filter = " + DataHelper.GetParameterName("Filter")
                               + ", wt_system_sortering = " + DataHelper.GetParameterName("Sort") + " WHERE wt_system_nokkel = " + DataHelper.GetParameterName("Key");

            try
            {
                IDataHelper databaseHandler = DataHelper.GetDataHelperObject();
                // Value and Filter go through DataHelper.EmptyString2Null and Sort through
                // DataHelper.IntMin2inull before binding; Key is bound unchanged and selects the
                // row.
                IDataParameter[] parms ={
                    DataHelper.GetParameter("cargo",DataHelper.EmptyString2Null(cargo.Value)),
                    DataHelper.GetParameter("Filter",DataHelper.EmptyString2Null(cargo.Filter)),
                    DataHelper.GetParameter("Sort",DataHelper.IntMin2inull(cargo.Sort)),
                    DataHelper.GetParameter("Key",cargo.Key)
					};

                // The affected-row count is kept so the method can tell a successful update from a
                // key that matched nothing.
                rowsAffected = (transaction == null)
                    ? databaseHandler.ExecuteNonQuery(CommandType.Text, sqlStatement, parms)
                    : databaseHandler.ExecuteNonQuery(transaction, CommandType.Text, sqlStatement, parms);
            }
            catch (DbException e)
            {
                // Only DbException is wrapped here; other exception types from building parameters
                // or running the statement propagate unchanged.
                throw new CouldNotSaveDataException("Oppdatere wtsystem feilet. nøkkel = " + cargo.Key +
                                                " verdi = " + cargo.Value, e);
            }

            // Zero rows means no wt_system row has cargo.Key, so the method throws instead of
            // returning quietly; this method never inserts, and NewWtSystemValue is the way to
            // create a missing key.
            if (rowsAffected == 0)
            {
                throw new CouldNotSaveDataException("Oppdatere wtsystem feilet Ingen rader ble oppdatert. Mangler nøkkelen? nøkkel = " + cargo.Key +
                                                  " verdi = " + cargo.Value);
            }
            Log.TraceExit();
        }

        /// <summary>
        /// Ny WtSystem verdi.
        /// </summary>
        /// <param name="cargo"></param>
        /// <param name="transaction"></param>
        /// <returns></returns>
        public int NewWtSystemValue(WtSystemCargo cargo, ITransactionHelper transaction)
        {
            Log.TraceEntry(cargo, transaction);

            var databaseHandler = DataHelper.GetDataHelperObject();
            // The same helper conversions as UpdateWtSystemValue apply to Value, Filter and Sort,
            // so a row written here and one updated there store these fields the same way.
            IDataParameter[] parms = {
                                DataHelper.GetParameter("Key",cargo.Key), 
                                DataHelper.GetParameter("cargo",DataHelper.EmptyString2Null(cargo.Value)), 
                                DataHelper.GetParameter("Filter",DataHelper.EmptyString2Null(cargo.Filter)), 
                                DataHelper.GetParameter("Sort",DataHelper.IntMin2inull(cargo.Sort)) };
            // Inserts a new key; nothing here checks for an existing row first, so a duplicate key
            // is handled only by whatever the database enforces on wt_system_nokkel.
            var sql = "INSERT INTO wt_system (wt_system_nokkel,wt_system_verdi,wt_system_filter,wt_system_sortering) VALUES ("
                + DataHelper.GetParameterName("Key") + "," + DataHelper.GetParameterName("cargo") + "," + DataHelper.GetParameterName("Filter") + "," + DataHelper.GetParameterName("Sort") + ")";
            // The affected-row count is returned to the caller as is, normally 1; exceptions are
            // not wrapped, unlike the update methods.
            var affectedRows = (transaction == null)
                           ? databaseHandler.ExecuteNonQuery(CommandType.Text, sql, parms)
                           : databaseHandler.ExecuteNonQuery(transaction, CommandType.Text, sql, parms);
            Log.TraceExit(affectedRows);
            return affectedRows;
        }


		/// <summary>
		/// Updates only wt_system_verdi for the row whose key is the enum member's name, leaving
		/// filter and sort untouched, unlike UpdateWtSystemValue.
		/// </summary>
		public void RedigerWtSystemVerdi(wtSystemNokkelEnum nokkel, string verdi, ITransactionHelper transaction)
		{
			Log.TraceEntry(nokkel, verdi, transaction);

			int rowsAffected;

			string sqlStatement = "update wt_system set wt_system_verdi = " + DataHelper.GetParameterName("verdi") +
									" where wt_system_nokkel = " + DataHelper.GetParameterName("nokkel");
			try
			{
				IDataHelper databaseHandler = DataHelper.GetDataHelperObject();
				// verdi passes through EmptyString2Null, the same conversion the cargo-based
				// update applies to Value.
				IDataParameter[] parms ={
					DataHelper.GetParameter("verdi",DataHelper.EmptyString2Null(verdi)),
					DataHelper.GetParameter("nokkel",nokkel.ToString())
					};

				rowsAffected = (transaction == null)
					? databaseHandler.ExecuteNonQuery(CommandType.Text, sqlStatement, parms)
					: databaseHandler.ExecuteNonQuery(transaction, CommandType.Text, sqlStatement, parms);
			}
			catch (DbException e)
			{
				throw new CouldNotSaveDataException("Oppdatere wtsystem feilet. nøkkel = " + nokkel.ToString() +
												" verdi = " + verdi, e);
			}

			// No matched row means the key name is not in wt_system; the method throws rather than
			// insert it.
			if (rowsAffected == 0)
			{
				throw new CouldNotSaveDataException("Oppdatere wtsystem feilet. Mangler nøkkelen? nøkkel = " + nokkel.ToString() +
												  " verdi = " + verdi);
			}
			Log.TraceExit();
		}
		public KategoriListe ListKategorier(KategoriTypeEnum type, ITransactionHelper transaction)
		{
			Log.TraceEntry(type, transaction);

			var kategoriListe = new KategoriListe();
			IDataReader dataReader = null;
			var databaseHandler = DataHelper.GetDataHelperObject();
			// The parameter is named GetHashCode only as a label; what matters is that its value,
			// set below, is compared with kategori_type, and ORDER BY kategori_nr fills the list
			// in ascending number order.
			string sql = "select * from kategori where kategori_type=" + DataHelper.GetParameterName("GetHashCode") + " ORDER BY kategori_nr";
			try
			{
				// The bound value is the enum's GetHashCode() result, so kategori_type is compared
				// with a number derived from the enum, not with the member's name as the wt_system
				// methods do.
				IDataParameter[] parms = { DataHelper.GetParameter("GetHashCode", type.GetHashCode()) };

				dataReader = (transaction == null) ?
					databaseHandler.ExecuteReader(CommandType.Text, sql, parms) :
					databaseHandler.ExecuteReader(transaction, CommandType.Text, sql, parms);

				while (dataReader.Read())
				{
					var kategoriReader = new KategoriReader(dataReader);
					var kategoriCargo = new KategoriCargo(kategoriReader.KategoriNr, kategoriReader.KategoriNavn, kategoriReader.KategoriType, kategoriReader.KategoriVis,kategoriReader.KategoriDager, kategoriReader.KategoriBeregn, kategoriReader.KategoriKortNavn, kategoriReader.KategoriAutGodkjen, kategoriReader.KategoriBerRegel);
					// Entries are keyed by KategoriNr; kategori_nr is expected to be unique, since
					// each row adds one entry under its own number.
					kategoriListe.Add(kategoriReader.KategoriNr, kategoriCargo);
				}
			}
			catch (DbException e)
			{
				// Only DbException is wrapped, with the requested type in the message; the reader
				// is still closed by the finally block.
				throw new CouldNotFetchDataException("Hent kategori Liste feilet: Type=" + type.ToString(), e);
			}
			finally
			{
				if (dataReader != null)
				{
					dataReader.Close();
				}
			}
			Log.TraceExit(kategoriListe);

			return kategoriListe;
		}
        /// <summary>
        /// Hent alle kategorier som kan utløse ukentlig hviletid
        /// </summary>
        /// <param name="transaction"> Eventuell aktiv transaction.</param>
        /// <returns>En liste med Kategoricargo.</returns>
		public KategoriListe ListCategoryUnauthorizedBreak(ITransactionHelper transaction)
		{
			Log.TraceEntry(transaction);
			// Unlike ListKategorier, this list is filtered by number ranges rather than by type
			// and has no ORDER BY, so entry order follows what the database returns.
			var categoryList = new KategoriListe();
			IDataReader dataReader = null;
			var databaseHandler = DataHelper.GetDataHelperObject();
			// Selects categories 2 and 4 plus every number above 2000; e.g. 2 and 2001 are
			// included, while 3 and 2000 are not.
			string sql = "select * from kategori where kategori_nr in(2,4) or kategori_nr > 2000";
			try
			{
				dataReader = (transaction == null) ?
					databaseHandler.ExecuteReader(CommandType.Text, sql) :
					databaseHandler.ExecuteReader(transaction, CommandType.Text, sql);

				while (dataReader.Read())
				{
					var kategoriReader = new KategoriReader(dataReader);
					var kategoriCargo = new KategoriCargo(kategoriReader.KategoriNr, kategoriReader.KategoriNavn, kategoriReader.KategoriType, kategoriReader.KategoriVis, kategoriReader.KategoriDager,kategoriReader.KategoriBeregn, kategoriReader.KategoriKortNavn, kategoriReader.KategoriAutGodkjen, kategoriReader.KategoriBerRegel);
					categoryList.Add(kategoriReader.KategoriNr, kategoriCargo);
				}
				// The list was just loaded from the database, so its change flag is reset after
				// filling to show no unsaved edits.
				categoryList.IsChanged = false;
				Log.TraceExit(categoryList);

				// Returning from inside try still runs the finally block, so the reader is closed
				// after the list is built and before the caller gets it.
				return categoryList;
			}
			catch (DbException dbException)
			{
				throw new CouldNotFetchDataException("Hent kategori Liste feilet.", dbException);
			}
			finally
			{
				if (dataReader != null)
				{
					dataReader.Close();
				}
			}
		}
        /// <summary>
        /// Hent ut regel kategorier.
        /// </summary>
        /// <param name="transaction"></param>
        /// <returns></returns>
		public KategoriListe ListCategory(ITransactionHelper transaction)
		{
			Log.TraceEntry(transaction);
			var categoryList = new KategoriListe();
			IDataReader dataReader = null;
			var databaseHandler = DataHelper.GetDataHelperObject();
			// Keeps numbers below 4000 except the inclusive 1000–1999 band; e.g. 999 and 2000 are
			// returned, while 1000, 1999 and 4000 are not.
			string sql = "select * from kategori where kategori_nr<4000 and (kategori_nr not between 1000 and 1999)";

			try
			{
				dataReader = (transaction == null) ?
					databaseHandler.ExecuteReader(CommandType.Text, sql) :
					databaseHandler.ExecuteReader(transaction, CommandType.Text, sql);

				while (dataReader.Read())
				{
					var kategoriReader = new KategoriReader(dataReader);
					var kategoriCargo = new KategoriCargo(kategoriReader.KategoriNr, kategoriReader.KategoriNavn, kategoriReader.KategoriType, kategoriReader.KategoriVis, kategoriReader.KategoriDager, kategoriReader.KategoriBeregn, kategoriReader.KategoriKortNavn, kategoriReader.KategoriAutGodkjen, kategoriReader.KategoriBerRegel);
					categoryList.Add(kategoriReader.KategoriNr, kategoriCargo);
				}
				// As in ListCategoryUnauthorizedBreak, the freshly loaded list is marked
				// unchanged; ListKategorier and ListKategorierAlle do not reset this flag.
				categoryList.IsChanged = false;
				Log.TraceExit(categoryList);

				return categoryList;
			}
			catch (DbException dbException)
			{
                throw new CouldNotFetchDataException("Hent kategori Liste feilet", dbException);
			}
			finally
			{
				if (dataReader != null)
				{
					dataReader.Close();
				}
			}
		}

		public KategoriListe ListKategorierAlle(ITransactionHelper transaction)
		{
			Log.TraceEntry(transaction);

			var kategoriListe = new KategoriListe();
			IDataReader dataReader = null;
			var databaseHandler = DataHelper.GetDataHelperObject();
			// No filter, so every category row is loaded, in ascending kategori_nr order.
			string sql = "select * from kategori ORDER BY kategori_nr";
			try
			{
                dataReader = (transaction == null) ?
                    databaseHandler.ExecuteReader(CommandType.Text, sql) :
                    databaseHandler.ExecuteReader(transaction, CommandType.Text, sql);

				while (dataReader.Read())
				{
					var kategoriReader = new KategoriReader(dataReader);
					var kategoriCargo = new KategoriCargo(kategoriReader.KategoriNr, kategoriReader.KategoriNavn, kategoriReader.KategoriType, kategoriReader.KategoriVis, kategoriReader.KategoriDager, kategoriReader.KategoriBeregn, kategoriReader.KategoriKortNavn, kategoriReader.KategoriAutGodkjen, kategoriReader.KategoriBerRegel);
					kategoriListe.Add(kategoriReader.KategoriNr, kategoriCargo);
                }
            }
			catch (DbException e)
			{
				throw new CouldNotFetchDataException("Hent kategori Liste  alle feilet", e);
			}
			finally
			{
				if (dataReader != null)
				{
					dataReader.Close();
				}
			}
			Log.TraceExit(kategoriListe);

			return kategoriListe;
		}

        /// <summary>
        /// Hent en kategori
        /// </summary>
        /// <param name="categoryNr"></param>
        /// <param name="transaction"></param>
        /// <returns></returns>
        public KategoriCargo GetCategory(int categoryNr, ITransactionHelper transaction)
        {
            Log.TraceEntry(categoryNr, transaction);
	        IDataReader dataReader = null;
            var databaseHandler = DataHelper.GetDataHelperObject();
            // Stays null when no row has this number, which is how callers can detect a missing
            // category.
            KategoriCargo category = null;

            string sql = "select * from kategori WHERE kategori_nr=" + DataHelper.GetParameterName("categoryNr");
            try
            {
                IDataParameter[] parms = { DataHelper.GetParameter("categoryNr", categoryNr) };

                dataReader = (transaction == null)
                    ? databaseHandler.ExecuteReader(CommandType.Text, sql, parms)
                    : databaseHandler.ExecuteReader(transaction, CommandType.Text, sql, parms);

                // The loop overwrites category on each row, so if more than one row matched, the
                // last one read would be returned.
                while (dataReader.Read())
                {
                    var kategoriReader = new KategoriReader(dataReader);
                    category = new KategoriCargo(kategoriReader.KategoriNr, kategoriReader.KategoriNavn, kategoriReader.KategoriType, kategoriReader.KategoriVis, kategoriReader.KategoriDager, kategoriReader.KategoriBeregn, kategoriReader.KategoriKortNavn, kategoriReader.KategoriAutGodkjen, kategoriReader.KategoriBerRegel);
                }

            }
            catch (DbException e)
            {
                // The message text is the same as ListKategorierAlle's, so the exception type and
                // call stack, not the message, identify this method.
                throw new CouldNotFetchDataException("Hent kategori Liste  alle feilet", e);
            }
            finally
            {
                if (dataReader != null)
                {
                    dataReader.Close();
                }

            }
            Log.TraceExit(category);

            return category;
        }

		public KategoriListe ListKategorierAnsattTillegg(int kategoriNr, ITransactionHelper transaction)
		{
			Log.TraceEntry(kategoriNr, transaction);

			var kategoriListe = new KategoriListe();
			IDataReader dataReader = null;
			IDataHelper databaseHandler = DataHelper.GetDataHelperObject();
            // Returns visible categories (kategori_vis = 1) numbered at or above the given number;
            // e.g. kategoriNr 100 returns visible categories 100, 101 and up, in ascending order.
            string sql = "SELECT * FROM kategori WHERE kategori_nr>=" + DataHelper.GetParameterName("kategoriNr") + " AND kategori_vis=1 ORDER BY kategori_nr";
			try
			{
				IDataParameter[] parms ={
					DataHelper.GetParameter("kategoriNr", kategoriNr) };

				dataReader = (transaction == null) ?
					databaseHandler.ExecuteReader(CommandType.Text, sql, parms) :
					databaseHandler.ExecuteReader(transaction, CommandType.Text, sql, parms);

				while (dataReader.Read())
				{
					var kategoriReader = new KategoriReader(dataReader);
					var kategoriCargo = new KategoriCargo(kategoriReader.KategoriNr, kategoriReader.KategoriNavn, kategoriReader.KategoriType, kategoriReader.KategoriVis, kategoriReader.KategoriDager, kategoriReader.KategoriBeregn, kategoriReader.KategoriKortNavn, kategoriReader.KategoriAutGodkjen, kategoriReader.KategoriBerRegel);
					kategoriListe.Add(kategoriReader.KategoriNr, kategoriCargo);
				}
			}
            catch (Exception exception)
			{
                // Any exception type is wrapped here, not only DbException as in the other
                // category lists.
                throw new CouldNotFetchDataException("Hent kategori Liste for variable tillegg feilet", exception);
			}
			finally
			{
				if (dataReader != null)
				{
					dataReader.Close();
				}
			}
			Log.TraceExit(kategoriListe);

			return kategoriListe;
		}

        /// <summary>
        /// Henter kategoriene i liste.
        /// </summary>
        /// <param name="categoryNrs">Ider på kategorier som skal hentes.</param>
        /// <param name="transaction"></param>
        /// <returns></returns>
        public List<KategoriCargo> ListCategoriesInList(IEnumerable<int> categoryNrs, ITransactionHelper transaction)
		{
            Log.TraceEntry(categoryNrs, transaction);

            var kategoriListe = new List<KategoriCargo>();
            IDataReader dataReader = null;
            IDataHelper databaseHandler = DataHelper.GetDataHelperObject();
            const string sqlTemplate = "SELECT * FROM kategori WHERE {0}";
            try
            {
                // SQLHelper.ExpandInClause fills the IN list from categoryNrs; the numbers end up
                // in the SQL text itself, so no parameter array is passed to the reader calls
                // below.
                var clause = SQLHelper.ExpandInClause("kategori_nr IN ({0})", categoryNrs);                

                // The expanded clause replaces {0} in the template, giving a statement such as
                // SELECT * FROM kategori WHERE kategori_nr IN (...).
                var sql = string.Format(sqlTemplate, clause);
                dataReader = (transaction == null) ?
                    databaseHandler.ExecuteReader(CommandType.Text, sql) :
                    databaseHandler.ExecuteReader(transaction, CommandType.Text, sql);

                while (dataReader.Read())
                {
                    var kategoriReader = new KategoriReader(dataReader);
                    var kategoriCargo = new KategoriCargo(kategoriReader.KategoriNr, kategoriReader.KategoriNavn, kategoriReader.KategoriType, kategoriReader.KategoriVis, kategoriReader.KategoriDager, kategoriReader.KategoriBeregn, kategoriReader.KategoriKortNavn, kategoriReader.KategoriAutGodkjen, kategoriReader.KategoriBerRegel);
                    // Rows go into a plain List in the order the database returns them, with no
                    // keying by number, unlike the KategoriListe methods.
                    kategoriListe.Add(kategoriCargo);
                }
            }
            catch (Exception exception)
            {
                // The exception is traced and rethrown with throw;, which keeps the original stack
                // trace and type; nothing is wrapped here.
                Log.TraceCatch(exception);
                throw;
            }
            finally
            {
                if (dataReader != null)
                {
                    dataReader.Close();
                }
            }
            Log.TraceExit(kategoriListe);

            return kategoriListe;
        }

		public IdOgStrengListe ListSumKategorier(int kategoriNr, ITransactionHelper transaction)
		{
			Log.TraceEntry(kategoriNr, transaction);

			var kategoriListe = new IdOgStrengListe();
			IDataReader dataReader = null;
			IDataHelper databaseHandler = DataHelper.GetDataHelperObject();
			// The GROUP BY in the subquery collapses repeated sum_kategori rows, so a category
			// linked to hoved_nr several times appears once; e.g. three rows for category 5 under
			// the same hoved_nr give one entry for 5.
			string sql = "SELECT k.kategori_nr id, k.kategori_navn navn FROM kategori k JOIN (SELECT kategori_nr FROM sum_kategori WHERE hoved_nr=" + DataHelper.GetParameterName("kategoriNr") + " GROUP BY kategori_nr) sk ON sk.kategori_nr = k.kategori_nr";
			try
			{
				IDataParameter[] parms ={
					DataHelper.GetParameter("kategoriNr", kategoriNr) };

				dataReader = (transaction == null) ?
					databaseHandler.ExecuteReader(CommandType.Text, sql, parms) :
					databaseHandler.ExecuteReader(transaction, CommandType.Text, sql, parms);

				while (dataReader.Read())
				{
					var idOgNavnReader = new IdOgNavnReader(dataReader);
					// The id and navn aliases in the SQL are the column names IdOgNavnReader reads
					// from each row.
					kategoriListe.Add(idOgNavnReader.Id, idOgNavnReader.Navn);
				}
			}
			catch (DbException e)
			{
				throw new CouldNotFetchDataException("Hent sum kategori Liste feilet: Kategori Nr=" + kategoriNr.ToString(), e);
			}
			finally
			{
				if (dataReader != null)
				{
					dataReader.Close();
				}
			}
			Log.TraceExit(kategoriListe);

			return kategoriListe;
		}

		public IdOgStrengListe ListFravaersKoder(ITransactionHelper transaction)
		{
			Log.TraceEntry(transaction);

			var fravaersKoderListe = new IdOgStrengListe();
			IDataReader dataReader = null;
			IDataHelper databaseHandler = DataHelper.GetDataHelperObject();
			// Reads every absence code with columns aliased to id and navn for IdOgNavnReader; no
			// ORDER BY, so order is whatever the database returns.
			string sql = "select fravaerskode_nr id,fravaerskode_navn navn from fravaerskode ";
			try
			{
				dataReader = (transaction == null) ?
					databaseHandler.ExecuteReader(CommandType.Text, sql) :
					databaseHandler.ExecuteReader(transaction, CommandType.Text, sql);

				while (dataReader.Read())
				{
					var idOgNavnReader = new IdOgNavnReader(dataReader);
					fravaersKoderListe.Add(idOgNavnReader.Id, idOgNavnReader.Navn);
				}
			}
			catch (DbException e)
			{
			  throw new CouldNotFetchDataException("List Fraværskoder feilet.", e);
			}
			finally
			{
				if (dataReader != null)
				{
					dataReader.Close();
				}
			}
			Log.TraceExit(fravaersKoderListe);

			return fravaersKoderListe;
		}


        /// <summary>
        /// Hent liste med alle tilleggenheter i systemet
        /// </summary>
        /// <param name="transaction"></param>
        /// <returns></returns>
		public StringIdOgStringListe ListVariableTillegg(ITransactionHelper transaction)
		{
			Log.TraceEntry(transaction);

			var variableTilleggsListe = new StringIdOgStringListe();
			IDataReader dataReader = null;
			IDataHelper databaseHandler = DataHelper.GetDataHelperObject();
			// The del_nr id and del_navn navn aliases are read by IdNavnOgNavnReader into a
			// StringIdOgStringListe, which takes ids as strings rather than ints.
			string sql = "select del_nr id,del_navn navn from deler";
			try
			{
				dataReader = (transaction == null) ?
					databaseHandler.ExecuteReader(CommandType.Text, sql) :
					databaseHandler.ExecuteReader(transaction, CommandType.Text, sql);

				while (dataReader.Read())
				{
					var idOgNavnReader = new IdNavnOgNavnReader(dataReader);
					variableTilleggsListe.Add(idOgNavnReader.Id, idOgNavnReader.Navn);
				}
			}
			catch (DbException e)
			{
				// This overload wraps the DbException without a message, unlike most methods in
				// this class.
				throw new CouldNotFetchDataException(e);
			}
			finally
			{
				if (dataReader != null)
				{
					dataReader.Close();
				}
			}
			Log.TraceExit(variableTilleggsListe);
			return variableTilleggsListe;
		}

        /// <summary>
        /// Hent liste med alle overtidskoder.
        /// </summary>
        /// <param name="transaction"></param>
        /// <returns></returns>
		public IdOgStrengListe ListOvertidsKoder(ITransactionHelper transaction)
		{
			Log.TraceEntry(transaction);
			var overtidsKoderListe = new IdOgStrengListe();

			IDataReader dataReader = null;
			IDataHelper databaseHandler = DataHelper.GetDataHelperObject();
			// Lists every overtime code regardless of type_kode;
			// ListOvertidsKoderUtenOppmoteEllerFastVerdi below is the filtered variant.
			string sql = "select overtidskode_nr id,overtidskode_navn navn from overtidskode ";
			try
			{
				dataReader = (transaction == null) ?
					databaseHandler.ExecuteReader(CommandType.Text, sql) :
					databaseHandler.ExecuteReader(transaction, CommandType.Text, sql);

				while (dataReader.Read())
				{
					var idOgNavnReader = new IdOgNavnReader(dataReader);
					overtidsKoderListe.Add(idOgNavnReader.Id, idOgNavnReader.Navn);
				}
			}
			catch (DbException e)
			{
				throw new CouldNotFetchDataException("Klarte ikke liste overtidskoder", e);
			}
			finally
			{
				if (dataReader != null)
				{
					dataReader.Close();
				}
			}
			Log.TraceExit(overtidsKoderListe);

			return overtidsKoderListe;
		}

        /// <summary>
        /// Henter overtidskoder uten oppmøte eller fast verdi
        /// </summary>
        /// <returns>En streng <code>IdOgStrengListe</code> med overtidskoder</returns>
        public IdOgStrengListe ListOvertidsKoderUtenOppmoteEllerFastVerdi(ITransactionHelper transaction)
        {
            Log.TraceEntry(transaction);
            var overtidsKoderListe = new IdOgStrengListe();

            IDataReader dataReader = null;
            IDataHelper databaseHandler = DataHelper.GetDataHelperObject();
	        // Only codes with type_kode = 0 are returned; the result has the same id and navn
	        // shape as ListOvertidsKoder, so either list can feed the same consumer.
	        string sql = "select overtidskode_nr id,overtidskode_navn navn from overtidskode WHERE type_kode = 0  ";
            try
            {
                dataReader = (transaction == null) ?
                    databaseHandler.ExecuteReader(CommandType.Text, sql) :
                    databaseHandler.ExecuteReader(transaction, CommandType.Text, sql);

                while (dataReader.Read())
                {
                    var idOgNavnReader = new IdOgNavnReader(dataReader);
                    overtidsKoderListe.Add(idOgNavnReader.Id, idOgNavnReader.Navn);
                }
            }
            catch (DbException e)
            {
                // As in ListVariableTillegg, the DbException is wrapped without a message, so the
                // inner exception carries the detail.
                throw new CouldNotFetchDataException(e);
            }
            finally
            {
                if (dataReader != null)
                {
                    dataReader.Close();
                }
            }
            Log.TraceExit(overtidsKoderListe);

            return overtidsKoderListe;
        }


	}
}
