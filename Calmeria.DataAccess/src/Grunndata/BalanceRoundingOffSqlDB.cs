/*
 * Reads and writes rows of the Periode_avrunding and periode_avvik tables, keyed by
 * lonnsgruppe_nr. The read methods run a query, wrap the returned reader in
 * BalanceRoundingOffReader or DivergingCycleReader, and copy each row into a new cargo object;
 * they return an empty list when no row matches. The write methods turn cargo fields into provider
 * parameters through DataHelper converters and run a non-query. Every method accepts a
 * transaction; when it is null, the call runs through the helper's overloads that take no
 * transaction. Most failures are rethrown as CouldNot*DataException with a resource key, but
 * GetBalanceRoundingOffList and GetDivergingCycle let exceptions pass through unwrapped.
 */
using System;
using System.Collections.Generic;
using System.Data;
using SupportLibrary.Data;
using SupportLibrary.Exceptions;
using Calmeria.Cargo.Grunndata;
using SupportLibrary.Logging;
namespace Calmeria.DataAccess.Grunndata
{
	public class BalanceRoundingOffSqlDB : AbstractDataAccess
	{
		#region enum
		/// <summary>
		/// A single static logger is shared by all instances and records entry and exit with the
		/// arguments.
		/// </summary>
		private static readonly ITraceLog Log = LogHelper.GetTraceLogger(typeof(BalanceRoundingOffSqlDB));
		#endregion

		public BalanceRoundingOffSqlDB()
		{
			Log.TraceEntry();
			Log.TraceExit();
		}

		/// <summary>
		/// Returns only the rows of one salary group that differ from the plain daily setup. The
		/// full table comes from GetBalanceRoundingOffList.
		/// </summary>
		public List<BalanceRoundingOffCargo> GetBalanceRoundingOff(int lonnsgruppNr, ITransactionHelper transaction)
		{
			Log.TraceEntry(lonnsgruppNr, transaction);
			List<BalanceRoundingOffCargo> balanceRoundingOffList = new List<BalanceRoundingOffCargo>();
			IDataReader reader = null;

			IDataHelper iDataHelper = DataHelper.GetDataHelperObject();

			// A row is kept when its daily setting is not the default (flag not 1, or min or max
			// not 0), or when the flag is 1 and it has an excess category. For example, avr=1,
			// min=0, max=0 with overskytende_kategori_nr=0 is dropped, and the same row with
			// overskytende_kategori_nr=5 is returned. Under SQL null logic, a comparison against a
			// NULL column is never true.
			string strSQLCommand =
				"SELECT * FROM Periode_avrunding " +
				"WHERE lonnsgruppe_nr= " + DataHelper.GetParameterName("lonnsgruppNr") +
				    " AND ((per_avr_daglig_avr <> 1 or per_avr_daglig_min <> 0 or per_avr_daglig_max <> 0)" +
				    " OR (per_avr_daglig_avr = 1 AND overskytende_kategori_nr <> 0))";


			try
			{
				// The name given to GetParameter must match the one given to GetParameterName
				// above, or the placeholder in the SQL stays unbound.
				IDataParameter[] parameters =
				{
					DataHelper.GetParameter("lonnsgruppNr", lonnsgruppNr),
				};
				// A transaction was passed, so the query runs inside it and can see that
				// transaction's uncommitted inserts and deletes.
				reader = (transaction == null) ? iDataHelper.ExecuteReader(CommandType.Text, strSQLCommand, parameters)
					: iDataHelper.ExecuteReader(transaction, CommandType.Text, strSQLCommand, parameters);
			}
			catch (Exception exception)
			{
				// Only failures while running the query get this wrapper and its resource key.
				// Errors raised while reading rows in the next block propagate as they are.
				CouldNotFetchDataException couldNotFetchDataException =
					new CouldNotFetchDataException("Error retrieving balance rounding off details for the given lonnsgruppeNr. ", exception);
				couldNotFetchDataException.ResourceName = "WinTidFM_Generell_KlarteIkkeViseData";
				throw couldNotFetchDataException;
			}

			try
			{
				// The wrapper must be built over the same reader that Read() advances, because its
				// properties read the current row on every call.
				BalanceRoundingOffReader rdr = new BalanceRoundingOffReader(reader);
				while (reader.Read())
				{
					// The arguments are positional and follow the cargo constructor's order:
					// periodical, yearly, monthly, weekly, daily, divergent, with the excess
					// category last. This is not the enum order, so check the order whenever the
					// constructor changes.
					BalanceRoundingOffCargo balanceRoundingOffDetail = new BalanceRoundingOffCargo(
						rdr.LonnsgruppeNr, rdr.KategoriNr, rdr.PeriodicalRoundingOff, rdr.PeriodicalMin, rdr.PeriodicalMax,
						rdr.YearlyRoundingOff, rdr.YearlyMin, rdr.YearlyMax, rdr.MonthlyRoundingOff, rdr.MonthlyMin, rdr.MonthlyMax,
						rdr.WeeklyRoundingOff, rdr.WeeklyMin, rdr.WeeklyMax, rdr.DailyRoundingOff, rdr.DailyMin, rdr.DailyMax,
						rdr.DivergentRoundingOff, rdr.DivergentMin, rdr.DivergentMax, rdr.ExcessKategoriNr);
					balanceRoundingOffList.Add(balanceRoundingOffDetail);
				}
			}
			finally
			{
				// Closing in finally releases the reader even when building a cargo throws part
				// way through the rows.
				if (reader != null)
				{
					reader.Close();
				}
			}

			Log.TraceExit(balanceRoundingOffList);
			return balanceRoundingOffList;
		}

		/// <summary>
		/// Returns every Periode_avrunding row, sorted by lonnsgruppe_nr, with no filter. It has no
		/// catch, so the caller receives the provider's exception as it is.
		/// </summary>
		public List<BalanceRoundingOffCargo> GetBalanceRoundingOffList(ITransactionHelper transaction)
		{
			Log.TraceEntry(transaction);
			List<BalanceRoundingOffCargo> balanceRoundingOffList = new List<BalanceRoundingOffCargo>();
			IDataReader reader = null;
			IDataHelper iDataHelper = DataHelper.GetDataHelperObject();
			string strSQLCommand = "SELECT * FROM periode_avrunding order by lonnsgruppe_nr";

			try
			{
				// The execute call sits inside the same try as the loop, so if it throws, reader
				// is still null and the finally skips Close.
				reader = (transaction == null) ? iDataHelper.ExecuteReader(CommandType.Text, strSQLCommand)
					: iDataHelper.ExecuteReader(transaction, CommandType.Text, strSQLCommand);

				BalanceRoundingOffReader rdr = new BalanceRoundingOffReader(reader);
				while (reader.Read())
				{
					BalanceRoundingOffCargo balanceRoundingOffDetail = new BalanceRoundingOffCargo(
						rdr.LonnsgruppeNr, rdr.KategoriNr, rdr.PeriodicalRoundingOff, rdr.PeriodicalMin, rdr.PeriodicalMax,
						rdr.YearlyRoundingOff, rdr.YearlyMin, rdr.YearlyMax, rdr.MonthlyRoundingOff, rdr.MonthlyMin, rdr.MonthlyMax,
						rdr.WeeklyRoundingOff, rdr.WeeklyMin, rdr.WeeklyMax, rdr.DailyRoundingOff, rdr.DailyMin, rdr.DailyMax,
						rdr.DivergentRoundingOff, rdr.DivergentMin, rdr.DivergentMax, rdr.ExcessKategoriNr); 
					balanceRoundingOffList.Add(balanceRoundingOffDetail);
				}
			}
			finally
			{
				if (reader != null)
				{
					reader.Close();
				}
			}

			Log.TraceExit(balanceRoundingOffList);
			return balanceRoundingOffList;
		}

		/// <summary>
		/// Inserts one Periode_avrunding row from the cargo. Nothing checks for an existing row
		/// first, so duplicate keys are left to the database.
		/// </summary>
		public void NewBalanceRoundingOff(BalanceRoundingOffCargo cargo, ITransactionHelper transaction)
		{
			Log.TraceEntry(cargo, transaction);

			IDataHelper iDataHelper = DataHelper.GetDataHelperObject();

			// The column list has 21 entries, with max listed before min in each group, and the
			// VALUES placeholders follow exactly that order. A new column must be added at the
			// same position in both lists and in the parameter array.
			string strSQLCommand = "INSERT INTO Periode_avrunding " +
					"(lonnsgruppe_nr,kategori_nr,overskytende_kategori_nr,per_avr_periode_avr,per_avr_periode_max,per_avr_periode_min" +
					",per_avr_aar_avr ,per_avr_aar_max,per_avr_aar_min,per_avr_mnd_avr,per_avr_mnd_max,per_avr_mnd_min" +
					",per_avr_ukentlig_avr ,per_avr_ukentlig_max,per_avr_ukentlig_min,per_avr_daglig_avr,per_avr_daglig_max" +
					",per_avr_daglig_min,per_avr_per_avv_avr ,per_avr_per_avv_max,per_avr_per_avv_min) " +
					"VALUES (" +
					DataHelper.GetParameterName("LonnsgruppeNr") + "," +
					DataHelper.GetParameterName("CategoryNr") + "," +
					DataHelper.GetParameterName("ExcessCategory") + "," +
					DataHelper.GetParameterName("PeriodicallyRoundingOff") + "," +
					DataHelper.GetParameterName("PeriodicallyMax") + "," +
					DataHelper.GetParameterName("PeriodicallyMin") + "," +
					DataHelper.GetParameterName("YearlyRoundingOff") + "," +
					DataHelper.GetParameterName("YearlyMax") + "," +
					DataHelper.GetParameterName("YearlyMin") + "," +
					DataHelper.GetParameterName("MonthlyRoundingOff") + "," +
					DataHelper.GetParameterName("MonthlyMax") + "," +
					DataHelper.GetParameterName("MonthlyMin") + "," +
					DataHelper.GetParameterName("WeeklyRoundingOff") + "," +
					DataHelper.GetParameterName("WeeklyMax") + "," +
					DataHelper.GetParameterName("WeeklyMin") + "," +
					DataHelper.GetParameterName("DailyRoundingOff") + "," +
					DataHelper.GetParameterName("DailyMax") + "," +
					DataHelper.GetParameterName("DailyMin") + "," +
					DataHelper.GetParameterName("DivergentRoundingOff") + "," +
					DataHelper.GetParameterName("DivergentMax") + "," +
					DataHelper.GetParameterName("DivergentMin") + ")";

			try
			{
				// The flags go through Bool2Int. Min and max go through DoubleMinToDBNull and the
				// excess category through IntMin2inull, the counterparts of the Null2…Min
				// conversions used by the reader. Because the parameters are built inside the try,
				// a conversion failure is also wrapped as a save error.
				IDataParameter[] parameters =
				{
					DataHelper.GetParameter("LonnsgruppeNr", cargo.LonnsgruppeNr),					
					DataHelper.GetParameter("CategoryNr", cargo.CategoryNr),
					DataHelper.GetParameter("ExcessCategory", DataHelper.IntMin2inull(cargo.ExcessCategory)),
					DataHelper.GetParameter("PeriodicallyRoundingOff", DataHelper.Bool2Int(cargo.PeriodicallyRoundingOff)),
					DataHelper.GetParameter("PeriodicallyMax", DataHelper.DoubleMinToDBNull(cargo.PeriodicallyMax)),
					DataHelper.GetParameter("PeriodicallyMin", DataHelper.DoubleMinToDBNull(cargo.PeriodicallyMin)),
					DataHelper.GetParameter("YearlyRoundingOff", DataHelper.Bool2Int(cargo.YearlyRoundingOff)),
					DataHelper.GetParameter("YearlyMax", DataHelper.DoubleMinToDBNull(cargo.YearlyMax)),
					DataHelper.GetParameter("YearlyMin", DataHelper.DoubleMinToDBNull(cargo.YearlyMin)),
					DataHelper.GetParameter("MonthlyRoundingOff", DataHelper.Bool2Int(cargo.MonthlyRoundingOff)),
					DataHelper.GetParameter("MonthlyMax", DataHelper.DoubleMinToDBNull(cargo.MonthlyMax)),
					DataHelper.GetParameter("MonthlyMin", DataHelper.DoubleMinToDBNull(cargo.MonthlyMin)),
					DataHelper.GetParameter("WeeklyRoundingOff", DataHelper.Bool2Int(cargo.WeeklyRoundingOff)),
					DataHelper.GetParameter("WeeklyMax", DataHelper.DoubleMinToDBNull(cargo.WeeklyMax)),
					DataHelper.GetParameter("WeeklyMin", DataHelper.DoubleMinToDBNull(cargo.WeeklyMin)),
					DataHelper.GetParameter("DailyRoundingOff", DataHelper.Bool2Int(cargo.DailyRoundingOff)),
					DataHelper.GetParameter("DailyMax", DataHelper.DoubleMinToDBNull(cargo.DailyMax)),
					DataHelper.GetParameter("DailyMin", DataHelper.DoubleMinToDBNull(cargo.DailyMin)),
					DataHelper.GetParameter("DivergentRoundingOff", DataHelper.Bool2Int(cargo.DivergentRoundingOff)),
					DataHelper.GetParameter("DivergentMax", DataHelper.DoubleMinToDBNull(cargo.DivergentMax)),
					DataHelper.GetParameter("DivergentMin", DataHelper.DoubleMinToDBNull(cargo.DivergentMin))
				};

				// Parameters bind by name, so their order in the array does not have to match the
				// SQL.
				if (transaction == null)
					iDataHelper.ExecuteNonQuery(CommandType.Text, strSQLCommand, parameters);
				else
					iDataHelper.ExecuteNonQuery(transaction, CommandType.Text, strSQLCommand, parameters);
			}
			catch (Exception exception)
			{
				// Whatever the cause, the caller gets a CouldNotSaveDataException with the inner
				// exception attached and the resource key for a generic save failure.
				CouldNotSaveDataException couldNotSaveDataException = new CouldNotSaveDataException("Error while inserting Balance Rounding Off : ", exception);
				couldNotSaveDataException.ResourceName = "WinTidFM_Generell_KlarteIkkeLagreData";
				throw couldNotSaveDataException;
			}

			Log.TraceExit();
		}

		/// <summary>
		/// Removes every rounding row of the salary group, across all categories. The affected-row
		/// count is ignored, so deleting a group with no rows is not an error.
		/// </summary>
		public void DeleteBalanceRoundingOff(int lonnsgruppeNr, ITransactionHelper transaction)
		{
			Log.TraceEntry(lonnsgruppeNr, transaction);

			IDataHelper iDataHelper = DataHelper.GetDataHelperObject();

			string strSQLCommand = "DELETE FROM Periode_avrunding " +
				"WHERE lonnsgruppe_nr=" + DataHelper.GetParameterName("lonnsgruppeNr");

			try
			{
				IDataParameter[] parameters =
				{
					DataHelper.GetParameter("lonnsgruppeNr", lonnsgruppeNr),
				};

				if (transaction == null)
					iDataHelper.ExecuteNonQuery(CommandType.Text, strSQLCommand, parameters);
				else
					iDataHelper.ExecuteNonQuery(transaction, CommandType.Text, strSQLCommand, parameters);
			}
			catch (Exception exception)
			{
				CouldNotDeleteDataException couldNotDeleteDataException = new CouldNotDeleteDataException("Error while deleting Balance Rounding Off: ", exception);
				couldNotDeleteDataException.ResourceName = "WinTidFM_Generell_KlarteIkkeSletteData";
				throw couldNotDeleteDataException;
			}

			Log.TraceExit();
		}

		/// <summary>
		/// Narrows the delete to a single salary group and category pair.
		/// </summary>
		public void DeleteBalanceRoundingOffByCategorySalary(int salaryGroupId, int categoryNr, ITransactionHelper transaction)
		{
			Log.TraceEntry(categoryNr, salaryGroupId, transaction);

			IDataHelper iDataHelper = DataHelper.GetDataHelperObject();

			string strSQLCommand = "DELETE FROM Periode_avrunding " +
				"WHERE lonnsgruppe_nr=" + DataHelper.GetParameterName("salaryGroupId") +
                " AND kategori_nr=" + DataHelper.GetParameterName("categoryNr");

			try
			{
				IDataParameter[] parameters =
				{
					DataHelper.GetParameter("salaryGroupId", salaryGroupId),
					DataHelper.GetParameter("categoryNr", categoryNr),
				};

				if (transaction == null)
					iDataHelper.ExecuteNonQuery(CommandType.Text, strSQLCommand, parameters);
				else
					iDataHelper.ExecuteNonQuery(transaction, CommandType.Text, strSQLCommand, parameters);
			}
			catch (Exception exception)
			{
				CouldNotDeleteDataException couldNotDeleteDataException = new CouldNotDeleteDataException("Error while deleting Balance Rounding Off: ", exception);
				couldNotDeleteDataException.ResourceName = "WinTidFM_Generell_KlarteIkkeSletteData";
				throw couldNotDeleteDataException;
			}

			Log.TraceExit();
		}

		/// <summary>
		/// Reads periode_avvik rows sorted by avv_periode_start_dato, either for one salary group
		/// or for all of them when lonnsgruppNr is null. It has no catch block.
		/// </summary>
		public List<DivergingCycleCargo> GetDivergingCycle(ITransactionHelper transaction, int? lonnsgruppNr = null)
        {
            Log.TraceEntry(lonnsgruppNr, transaction);
            List<DivergingCycleCargo> divergingCycleList = new List<DivergingCycleCargo>();
            IDataReader reader = null;

            IDataHelper iDataHelper = DataHelper.GetDataHelperObject();

            // For example, lonnsgruppNr = 3 gives "SELECT * FROM periode_avvik WHERE
            // lonnsgruppe_nr= <param> ORDER BY avv_periode_start_dato", while null leaves the
            // clause empty and returns the whole table in date order.
            string lonnsgruppeNrConditionPart = lonnsgruppNr != null ? "WHERE lonnsgruppe_nr= " + DataHelper.GetParameterName("lonnsgruppNr") : "";

            string strSQLCommand = string.Format("SELECT * FROM periode_avvik {0} ORDER BY avv_periode_start_dato", lonnsgruppeNrConditionPart);

            try
            {
                // The parameter list is built under the same null test as the WHERE clause, so the
                // SQL never holds a placeholder without a matching parameter.
                IDataParameter[] parameters = lonnsgruppNr != null
                    ? new[]
                    {DataHelper.GetParameter("lonnsgruppNr", lonnsgruppNr)}
                    : new IDataParameter[0];

                reader = (transaction == null) ? iDataHelper.ExecuteReader(CommandType.Text, strSQLCommand, parameters)
                    : iDataHelper.ExecuteReader(transaction, CommandType.Text, strSQLCommand, parameters);

                DivergingCycleReader rdr = new DivergingCycleReader(reader);
                while (reader.Read())
                {
                    DivergingCycleCargo divergingCycleDetail = new DivergingCycleCargo(rdr.LonnsgruppeNr, rdr.Date, rdr.Description);
                    divergingCycleList.Add(divergingCycleDetail);
                }
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }

            Log.TraceExit(divergingCycleList);
            return divergingCycleList;
        }
        /// <summary>
        /// Inserts one periode_avvik row taken from the cargo's salary group, date and description.
        /// </summary>
        public void NewDivergingCycle(DivergingCycleCargo cargo, ITransactionHelper transaction)
        {
            Log.TraceEntry(cargo, transaction);

            IDataHelper iDataHelper = DataHelper.GetDataHelperObject();

            // With no column list, the three values bind by position, so the table must have
            // exactly these three columns in this order: salary group, date, description.
            string strSQLCommand = "INSERT INTO Periode_avvik " +
                                   "VALUES(" + 
                                   DataHelper.GetParameterName("LonnsgruppeNr") + "," +
                                   DataHelper.GetParameterName("Date") + "," +
                                   DataHelper.GetParameterName("Description") + ")";
           
            try
            {
                // The date is passed through DateTime2dbDateTimeFormat, and the description
                // through EmptyString2Null before it is bound.
                IDataParameter[] parameters =
                {
                    DataHelper.GetParameter("LonnsgruppeNr", cargo.LonnsgruppeNr),
                    DataHelper.GetParameter("Date", DataHelper.DateTime2dbDateTimeFormat(cargo.Date)),
                    DataHelper.GetParameter("Description", DataHelper.EmptyString2Null(cargo.Description))
                };

                if (transaction == null)
                    iDataHelper.ExecuteNonQuery(CommandType.Text, strSQLCommand, parameters);
                else
                    iDataHelper.ExecuteNonQuery(transaction, CommandType.Text, strSQLCommand, parameters);
            }
            catch (Exception exception)
            {
                CouldNotSaveDataException couldNotSaveDataException = new CouldNotSaveDataException("Error while inserting Diverging Cycle", exception);
                couldNotSaveDataException.ResourceName = "WinTidFM_Generell_KlarteIkkeLagreData";
                throw couldNotSaveDataException;
            }

            Log.TraceExit();
        }

        /// <summary>
        /// Removes every periode_avvik row of the salary group; no matching rows is not an error.
        /// </summary>
        public void DeleteDivergingCycle(int lonnsgruppeNr, ITransactionHelper transaction)
        {
            Log.TraceEntry(lonnsgruppeNr, transaction);

            IDataHelper iDataHelper = DataHelper.GetDataHelperObject();

            string strSQLCommand = "DELETE FROM Periode_avvik " +
                "WHERE lonnsgruppe_nr=" + DataHelper.GetParameterName("lonnsgruppeNr");

            try
            {
                IDataParameter[] parameters =
                {
                    DataHelper.GetParameter("lonnsgruppeNr", lonnsgruppeNr)
                };

                if (transaction == null)
                    iDataHelper.ExecuteNonQuery(CommandType.Text, strSQLCommand, parameters);
                else
                    iDataHelper.ExecuteNonQuery(transaction, CommandType.Text, strSQLCommand, parameters);
            }
            catch (Exception exception)
            {
                CouldNotDeleteDataException couldNotDeleteDataException = new CouldNotDeleteDataException("Error while deleting Divering Cycle: ", exception);
                couldNotDeleteDataException.ResourceName = "WinTidFM_Generell_KlarteIkkeSletteData";
                throw couldNotDeleteDataException;
            }
            Log.TraceExit();
        }
    }
}
