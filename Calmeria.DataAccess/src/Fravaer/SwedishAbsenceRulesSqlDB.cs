/*
 * Stores and reads syk_sverige rows keyed by avtale_nr, and the syk_sverige_koder rows filed under
 * an avtale_nr. Every method builds parameterized SQL with DataHelper.GetParameterName, binds the
 * values with GetParameter and runs the statement through a fresh IDataHelper. When an
 * ITransactionHelper is passed, the overload that takes it is used; when it is null, the
 * standalone overload is used. The insert, update, delete and code-list methods rewrap failures as
 * CouldNotFetchDataException, while the two existence checks and ListSykSverige let exceptions
 * pass through unchanged. SykSverigeReader and SykSverigeKoderReader turn result rows into cargo
 * objects.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using Calmeria.Cargo.Fravaer;
using Calmeria.Cargo.Felles;
using SupportLibrary.Data;
using SupportLibrary.Exceptions;
using SupportLibrary.Logging;

namespace Calmeria.DataAccess.Fravaer
{
    /// <summary>
    /// Declares no instance fields of its own, and each method gets its own IDataHelper from
    /// DataHelper.GetDataHelperObject.
    /// </summary>
    public class SwedishAbsenceRulesSqlDB : AbstractDataAccess
    {
        /// <summary>
        /// Shared by all instances. TraceExit is reached only when a method succeeds, because
        /// failures throw before it.
        /// </summary>
        private static readonly ITraceLog Log = LogHelper.GetTraceLogger(typeof(SwedishAbsenceRulesSqlDB));

		public SwedishAbsenceRulesSqlDB()
		{
			Log.TraceEntry();
			Log.TraceExit();
		}

		/// <summary>
		/// Inserts one syk_sverige row from the cargo. AvtaleNr and Navn are bound as they are,
		/// while every other int setting goes through DataHelper.IntMin2inull first. The names in
		/// the parameter array match the placeholders built into sql, and they appear in the same
		/// order.
		/// </summary>
		public void NewSykSverige(SykSverigeCargo cargo, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { cargo, transaction });
            IDataParameter[] sqlArguments;
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();

            string sql = "INSERT INTO syk_sverige (avtale_nr , avtale_navn , maks_karens , nytt_tilfelle , delvis_kode_25 , delvis_kode_50 , delvis_kode_75 , karens_kode , sykt_barn_kode) " +
                         "VALUES (" +
						 DataHelper.GetParameterName("AvtaleNr") + "," +
                         DataHelper.GetParameterName("Navn") + "," +
                         DataHelper.GetParameterName("MaksimumKarens") + "," +
                         DataHelper.GetParameterName("NyttTilfelle") + "," +
                         DataHelper.GetParameterName("Delvis25") + "," +
                         DataHelper.GetParameterName("Delvis50") + "," +
                         DataHelper.GetParameterName("Delvis75") + "," +
                         DataHelper.GetParameterName("KarensKode") + "," +
						 DataHelper.GetParameterName("SyktBarnKode") + ")";

            try
            {
                sqlArguments = new IDataParameter[9] {
					DataHelper.GetParameter("AvtaleNr", cargo.AvtaleNr),
					DataHelper.GetParameter("Navn", cargo.Navn),
					DataHelper.GetParameter("MaksimumKarens", DataHelper.IntMin2inull(cargo.MaksimumKarens)),
					DataHelper.GetParameter("NyttTilfelle", DataHelper.IntMin2inull(cargo.NyttTilfelle)),
					DataHelper.GetParameter("Delvis25", DataHelper.IntMin2inull(cargo.Delvis25)),
					DataHelper.GetParameter("Delvis50", DataHelper.IntMin2inull(cargo.Delvis50)),
					DataHelper.GetParameter("Delvis75", DataHelper.IntMin2inull(cargo.Delvis75)),
					DataHelper.GetParameter("KarensKode", DataHelper.IntMin2inull(cargo.KarensKode)),
					DataHelper.GetParameter("SyktBarnKode", DataHelper.IntMin2inull(cargo.SyktBarnKode))
				};
                // A null transaction runs the insert on its own; otherwise the insert runs inside
                // the caller's transaction. Every other method here chooses its overload the same
                // way.
                if (transaction == null)
                    dataHelper.ExecuteNonQuery(CommandType.Text, sql, sqlArguments);
                else
                    dataHelper.ExecuteNonQuery(transaction, CommandType.Text, sql, sqlArguments);
            }
            catch (DbException ex)
            {
                // A DbException is rewrapped with only its message kept, and any other exception
                // is wrapped with the original as the inner exception. The DbException handler has
                // to come first, because C# does not allow a catch for a derived type after a
                // catch for its base type.
                throw new CouldNotFetchDataException("Insert syk_sverige  Failed " + ex.Message);
            }
            catch (Exception ex)
            {
                throw new CouldNotFetchDataException("Error while inserting syk_sverige :", ex);
            }

            Log.TraceExit();
        }

        /// <summary>
        /// Overwrites all eight settings of the syk_sverige row whose avtale_nr equals
        /// cargo.AvtaleNr. avtale_nr is used only in the WHERE clause, so this method cannot change
        /// it. res is logged but neither checked nor returned.
        /// </summary>
        public void UpdateSykSverige(SykSverigeCargo cargo, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { cargo, transaction });
            IDataParameter[] sqlArguments;
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            int res;

            string sql = "UPDATE syk_sverige set avtale_navn=" + DataHelper.GetParameterName("Navn") + " , maks_karens=" + DataHelper.GetParameterName("MaksimumKarens") +
                         " , nytt_tilfelle=" + DataHelper.GetParameterName("NyttTilfelle") + " , delvis_kode_25=" + DataHelper.GetParameterName("Delvis25") + " , delvis_kode_50=" + DataHelper.GetParameterName("Delvis50") +
                         " , delvis_kode_75=" + DataHelper.GetParameterName("Delvis75") + " , karens_kode=" + DataHelper.GetParameterName("KarensKode") + " , sykt_barn_kode=" + DataHelper.GetParameterName("SyktBarnKode") +
                         " where avtale_nr =" + DataHelper.GetParameterName("AvtaleNr"); 

            try
            {
                // The array follows the order of the placeholders in sql, so AvtaleNr comes last,
                // for the WHERE clause.
                sqlArguments = new IDataParameter[9] { DataHelper.GetParameter("Navn", cargo.Navn), DataHelper.GetParameter("MaksimumKarens", DataHelper.IntMin2inull(cargo.MaksimumKarens)), DataHelper.GetParameter("NyttTilfelle", DataHelper.IntMin2inull(cargo.NyttTilfelle)), DataHelper.GetParameter("Delvis25", DataHelper.IntMin2inull(cargo.Delvis25)), DataHelper.GetParameter("Delvis50", DataHelper.IntMin2inull(cargo.Delvis50)), DataHelper.GetParameter("Delvis75", DataHelper.IntMin2inull(cargo.Delvis75)), DataHelper.GetParameter("KarensKode", DataHelper.IntMin2inull(cargo.KarensKode)), DataHelper.GetParameter("SyktBarnKode", DataHelper.IntMin2inull(cargo.SyktBarnKode)), DataHelper.GetParameter("AvtaleNr", cargo.AvtaleNr) };
                if (transaction == null)
                    res = dataHelper.ExecuteNonQuery(CommandType.Text, sql, sqlArguments);
                else
                    res = dataHelper.ExecuteNonQuery(transaction, CommandType.Text, sql, sqlArguments);

            }
            catch (DbException ex)
            {
                throw new CouldNotFetchDataException("Update syk_sverige Failed " + ex.Message);
            }
            catch (Exception ex)
            {
                throw new CouldNotFetchDataException("Error while updating syk_sverige: ", ex);
            }

            Log.TraceExit(res);
        }

		/// <summary>
		/// Deletes the syk_sverige rows for avtaleNr and returns the count that the helper's
		/// ExecuteNonQuery reports. Rows in syk_sverige_koder are left alone; DeleteSykSverigeKoder
		/// removes those.
		/// </summary>
		public int DeleteSykSverige(int avtaleNr, ITransactionHelper transaction)
		{
			Log.TraceEntry(new object[] { avtaleNr, transaction });

			IDataParameter[] sqlArguments;
			IDataHelper dataHelper = DataHelper.GetDataHelperObject();
			int res;

			string sql = "Delete from syk_sverige where avtale_nr =" + DataHelper.GetParameterName("avtaleNr");

			try
			{
				sqlArguments = new IDataParameter[1] { DataHelper.GetParameter("avtaleNr", avtaleNr) };
				if (transaction == null)
					res = dataHelper.ExecuteNonQuery(CommandType.Text, sql, sqlArguments);
				else
					res = dataHelper.ExecuteNonQuery(transaction, CommandType.Text, sql, sqlArguments);

			}
			catch (DbException ex)
			{
				throw new CouldNotFetchDataException("Delete syk_sverige Failed " + ex.Message);
			}
			catch (Exception ex)
			{
				throw new CouldNotFetchDataException("Error while deleting syk_sverige: ", ex);
			}

			Log.TraceExit(res);
            return res;
		}

		/// <summary>
		/// Reports whether another avtale_nr already uses name. Rows with the given avtalNr are
		/// excluded, so a row keeping its own name is not counted. Example: with rows (1, "A") and
		/// (2, "B"), checking (1, "A") counts 0 and returns false, while checking (2, "A") counts 1
		/// and returns true.
		/// </summary>
		public bool CheckIfSykSeverigeNameExist(int avtalNr, string name, ITransactionHelper transaction)
		{
			Log.TraceEntry(new object[] { avtalNr, name, transaction });

			IDataHelper dataHelper = DataHelper.GetDataHelperObject();
			int value;

			string sql = "SELECT COUNT(*) FROM syk_sverige  " +
						 "WHERE avtale_navn = " + DataHelper.GetParameterName("name") +" and avtale_nr <>" +
						 DataHelper.GetParameterName("avtalNr")+" ";

			IDataParameter[] sqlArguments = new IDataParameter[2] { DataHelper.GetParameter("name", name),
				DataHelper.GetParameter("avtalNr", avtalNr)
				};

			// There is no try/catch here, so database errors reach the caller unwrapped.
			// Convert.ToInt32 accepts whichever boxed numeric type the provider returns for
			// COUNT(*).
			if (transaction == null)
				value = Convert.ToInt32(dataHelper.ExecuteScalar(CommandType.Text, sql, sqlArguments));
			else
				value = Convert.ToInt32(dataHelper.ExecuteScalar(transaction, CommandType.Text, sql, sqlArguments));

			bool result = (value != 0);

			Log.TraceExit(result);

			return result;
		}

		/// <summary>
		/// Returns true when COUNT(*) finds at least one syk_sverige row with this avtale_nr and
		/// false when it finds none. Errors are not wrapped, as in the name check.
		/// </summary>
		public bool CheckIfSykSverigeIDIsInUse(int avtalNr, ITransactionHelper transaction)
		{
			Log.TraceEntry(new object[] { avtalNr, transaction });

			IDataHelper dataHelper = DataHelper.GetDataHelperObject();
			int value;

			string sql = "Select count(*) from syk_sverige  " +
						 "where avtale_nr = "+ DataHelper.GetParameterName("avtalNr")+" ";

			IDataParameter[] sqlArguments;

			sqlArguments = new IDataParameter[1] { DataHelper.GetParameter("avtalNr", avtalNr) };

			if (transaction == null)
				value = Convert.ToInt32(dataHelper.ExecuteScalar(CommandType.Text, sql, sqlArguments));
			else
				value = Convert.ToInt32(dataHelper.ExecuteScalar(transaction, CommandType.Text, sql, sqlArguments));

			bool result = (value != 0);

			Log.TraceExit(result);

			return result;
		}

		/// <summary>
		/// Loads every syk_sverige_koder row for avtaleNr, sorted by prosent and then dag_nr. When
		/// no row matches, the loop never runs and an empty list comes back.
		/// </summary>
		public List<SykSverigeKoderCargo> GetSykSverigeKoder(int avtaleNr, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { avtaleNr, transaction });

            IDataParameter[] sqlArguments;
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataReader result = null;

            List<SykSverigeKoderCargo> list = new List<SykSverigeKoderCargo>();
            string sql = "Select * from syk_sverige_koder " +
                         "where avtale_nr =" + DataHelper.GetParameterName("avtaleNr") + " " +
                         "order by prosent, dag_nr";


            try
            {
                sqlArguments = new IDataParameter[1] { DataHelper.GetParameter("avtaleNr", avtaleNr) };

                if (transaction == null)
                    result = dataHelper.ExecuteReader(CommandType.Text, sql, sqlArguments);
                else
                    result = dataHelper.ExecuteReader(transaction, CommandType.Text, sql, sqlArguments);

                // One wrapper serves the whole loop: each result.Read() moves to the next row, and
                // the wrapper's properties then return that row's values.
                SykSverigeKoderReader reader = new SykSverigeKoderReader(result);

                while (result.Read())
                {
                    // The avtale_nr read from the row is not passed to the cargo; only the five
                    // code fields are.
                    SykSverigeKoderCargo cargo = new SykSverigeKoderCargo(reader.FraKode, reader.TilKode, reader.DagNr, reader.Percent, reader.DagTeller);
                    list.Add(cargo);
                }
            }
            catch (DbException ex)
            {
                throw new CouldNotFetchDataException("Select syk_sverige_koder Failed " + ex.Message);
            }
            catch (Exception ex)
            {
                throw new CouldNotFetchDataException("Error while selecting syk_sverige_koder: ", ex);
            }
            finally
            {
                // Runs both on success and on failure. result is still null if ExecuteReader
                // threw, which is why it is checked.
                if (result != null)
                    result.Close();
            }

            Log.TraceExit(list);
            return list;

        }

		/// <summary>
		/// Inserts one code row under avtaleNr, which comes from the argument and not from the
		/// cargo. Every cargo value goes through IntMin2inull before it is bound. The helper's
		/// result is logged but not returned.
		/// </summary>
		public void NewSykSverigeKoder(int avtaleNr, SykSverigeKoderCargo cargo, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { avtaleNr, cargo, transaction });
            IDataParameter[] sqlArguments;
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            int result;

            string sql = "INSERT into syk_sverige_koder(avtale_nr, fra_kode, til_kode, dag_nr, prosent, dag_teller) " +
                         "Values (" + DataHelper.GetParameterName("avtaleNr") + "," + 
                                      DataHelper.GetParameterName("FraKode") + "," + 
                                      DataHelper.GetParameterName("TilKode") + "," + 
                                      DataHelper.GetParameterName("DagNr") + "," + 
                                      DataHelper.GetParameterName("Percent") + "," + 
                                      DataHelper.GetParameterName("DagTeller") + ")";
            
            try
            {
                sqlArguments = new IDataParameter[6] { DataHelper.GetParameter("avtaleNr", avtaleNr), 
                                                       DataHelper.GetParameter("FraKode", DataHelper.IntMin2inull(cargo.FraKode)), 
                                                       DataHelper.GetParameter("TilKode", DataHelper.IntMin2inull(cargo.TilKode)), 
                                                       DataHelper.GetParameter("DagNr",DataHelper.IntMin2inull(cargo.DagNr)), 
                                                       DataHelper.GetParameter("Percent", DataHelper.IntMin2inull(cargo.Percent)), 
                                                       DataHelper.GetParameter("DagTeller", DataHelper.IntMin2inull(cargo.DagTeller)) 
                                                       };
                if (transaction == null)
                    result = dataHelper.ExecuteNonQuery(CommandType.Text, sql, sqlArguments);
                else
                    result = dataHelper.ExecuteNonQuery(transaction, CommandType.Text, sql, sqlArguments);
            }
            catch (DbException ex)
            {
                throw new CouldNotFetchDataException("Insert syk_sverige_koder Failed " + ex.Message);
            }
            catch (Exception ex)
            {
                throw new CouldNotFetchDataException("Error while inserting syk_sverige_koder: ", ex);
            }

            Log.TraceExit(result);
        }

		/// <summary>
		/// Removes every syk_sverige_koder row for avtaleNr in one statement and returns the count
		/// the helper reports.
		/// </summary>
		public int DeleteSykSverigeKoder(int avtaleNr, ITransactionHelper transaction)
		{
			Log.TraceEntry(new object[] { avtaleNr, transaction });

			IDataParameter[] sqlArguments;
			IDataHelper dataHelper = DataHelper.GetDataHelperObject();
			int res;

			string sql = "Delete from syk_sverige_koder " +
						 "where avtale_nr =" + DataHelper.GetParameterName("avtaleNr");

			try
			{
				sqlArguments = new IDataParameter[1] { DataHelper.GetParameter("avtaleNr", avtaleNr) };
				if (transaction == null)
					res = dataHelper.ExecuteNonQuery(CommandType.Text, sql, sqlArguments);
				else
					res = dataHelper.ExecuteNonQuery(transaction, CommandType.Text, sql, sqlArguments);
			}
			catch (DbException ex)
			{
				throw new CouldNotFetchDataException("Delete syk_sverige_koder Failed " + ex.Message);
			}
			catch (Exception ex)
			{
				throw new CouldNotFetchDataException("Error while deleting syk_sverige_koder : ", ex);
			}

			Log.TraceExit(res);
            return res;
		}


		/// <summary>
		/// Reads all syk_sverige rows into a dictionary keyed by AvtaleNr and wraps it in a
		/// GeneriskIdOgCargoListe. There is no catch, so errors reach the caller unwrapped, while
		/// the finally block still closes the reader.
		/// </summary>
		public GeneriskIdOgCargoListe<int, SykSverigeCargo> ListSykSverige(ITransactionHelper transaction)
		{
			Log.TraceEntry(new object[] { transaction });

			IDataHelper dataHelper = DataHelper.GetDataHelperObject();
			IDataReader rdr = null;

			Dictionary<int, SykSverigeCargo> cargolist = new Dictionary<int, SykSverigeCargo>();

			string sql = "Select * from syk_sverige";

			try
			{
				if (transaction == null)
					rdr = dataHelper.ExecuteReader(CommandType.Text, sql);
				else
					rdr = dataHelper.ExecuteReader(transaction, CommandType.Text, sql);

				SykSverigeReader reader = new SykSverigeReader(rdr);

				while (rdr.Read())
				{
					SykSverigeCargo cargo = new SykSverigeCargo(reader.AvtaleNr, reader.AvtaleNavn, reader.MaksKarens, reader.NyttTilFelle, reader.DelvisKode25, reader.DelvisKode50, reader.DelvisKode75, reader.SyktBarnKode, reader.KarensKode);
					// Dictionary.Add throws ArgumentException if two rows share an avtale_nr,
					// which ends the listing.
					cargolist.Add(cargo.AvtaleNr, cargo);
				}
			}

			finally
			{
				if (rdr != null)
					rdr.Close();
			}

			GeneriskIdOgCargoListe<int, SykSverigeCargo> idlist = new GeneriskIdOgCargoListe<int, SykSverigeCargo>(cargolist, false);
			Log.TraceExit(idlist);
			return idlist;
         }
    }
}
