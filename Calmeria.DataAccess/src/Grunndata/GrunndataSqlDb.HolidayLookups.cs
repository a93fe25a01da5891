/*
 * Reads holiday reference data for the data access class through row counts on hell,
 * calculationextras, hell_bevegelige, hell_faste, hell_typer and aarskal, single-row lookups of
 * moveable and fixed holidays, months, weeks and years, and lists of hell rows for a range or the
 * whole table. Each method fetches a data helper, binds any input values as named parameters, and
 * runs its query either on its own or inside the caller's transaction when one is passed. Most
 * readers are wrapped in a typed reader object that turns the current row into a cargo object, and
 * every reader is closed in a finally block. The counting checks turn any non-zero count into
 * true, the single lookups return null when no row matches, and the list methods return an empty
 * list. The only shared state is the static trace logger.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Calmeria.Cargo;
using Calmeria.Cargo.Felles;
using SupportLibrary.Data;
using SupportLibrary.Logging;
using SupportLibrary.SupportLib;
using DateTime = System.DateTime;

namespace Calmeria.DataAccess.Grunndata
{
	/// <summary>
	/// Implements data access methods for Grunndata
	/// </summary>
	public partial class GrunndataSqlDb : AbstractDataAccess 
	{
        /// <summary>
        /// One trace logger shared by the methods here; each logs its arguments on entry and its
        /// result just before returning, so a method that throws leaves an entry with no matching
        /// exit.
        /// </summary>
        private static readonly ITraceLog Log = LogHelper.GetTraceLogger(typeof(GrunndataSqlDb));

	    /// <summary>
	    /// Checks if hellidagsTypeNr in HELL.
	    /// </summary>
	    /// <param name="hellidagsTypeNr">The hellidags type nr.</param>
	    /// <param name="transaction">The transaction.</param>
	    /// <returns></returns>
	    public bool CheckIfHellidagsTypeInHell(int hellidagsTypeNr, ITransactionHelper transaction)
        {
            Log.TraceEntry(hellidagsTypeNr, transaction);

            // Each method fetches its own helper here rather than keeping one in a field.
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataParameter[] parameters = new IDataParameter[] { DataHelper.GetParameter("hellidagsTypeNr", hellidagsTypeNr) };
            int _count;
            // The SQL text holds only the placeholder from GetParameterName, while the value
            // travels in the parameters array, so the name passed to GetParameter and to
            // GetParameterName must be the same string.
            string sql = "SELECT COUNT(*) FROM hell WHERE hell_typer_type = " + DataHelper.GetParameterName("hellidagsTypeNr") + " ";
            // A null transaction selects the overload without one; otherwise the query runs inside
            // the given transaction, so rows the caller has written in it count as well.
            if (transaction == null)
            {
                _count = Convert.ToInt32(dataHelper.ExecuteScalar(CommandType.Text, sql, parameters));
            }
            else
            {
                _count = Convert.ToInt32(dataHelper.ExecuteScalar(transaction, CommandType.Text, sql, parameters));
            }

            // COUNT(*) always yields exactly one row, so the scalar is present; a count of one or
            // more means at least one hell row carries this type number.
            var _ret = _count != 0;
            Log.TraceExit(_ret);
            return _ret;
        }

	    /// <summary>
	    /// Checks if hellidagsTypeNr in calculationextras.
	    /// </summary>
	    /// <param name="hellidagsTypeNr">The hellidags type nr.</param>
	    /// <param name="transaction">The transaction.</param>
	    /// <returns></returns>
	    public bool CheckIfHellidagsTypeInCalculationExtras(int hellidagsTypeNr, ITransactionHelper transaction)
        {
            Log.TraceEntry(hellidagsTypeNr, transaction);

            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataParameter[] parameters = new IDataParameter[] { DataHelper.GetParameter("hellidagsTypeNr", hellidagsTypeNr) };
            int _count;
            string sql = "SELECT COUNT(*) FROM calculationextras WHERE calculationextrasdaytype=" + DataHelper.GetParameterName("hellidagsTypeNr");
            if (transaction == null)
            {
                _count = Convert.ToInt32(dataHelper.ExecuteScalar(CommandType.Text, sql, parameters));
            }
            else
            {
                _count = Convert.ToInt32(dataHelper.ExecuteScalar(transaction, CommandType.Text, sql, parameters));
            }

            // True when any calculationextras row holds this number in calculationextrasdaytype.
            var _ret = _count != 0;
            Log.TraceExit(_ret);
            return _ret;
        }

	    /// <summary>
	    /// Checks if moveable holiday name exists.
	    /// </summary>
	    /// <param name="numberOfDays">The number of days.</param>
	    /// <param name="name">The name.</param>
	    /// <param name="transaction">The transaction.</param>
	    /// <returns></returns>
	    public bool CheckIfMoveableHolidayNameExists(int numberOfDays, string name, ITransactionHelper transaction)
        {
            Log.TraceEntry(numberOfDays, name, transaction);

            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataParameter[] parameters = new IDataParameter[] { DataHelper.GetParameter("name", name), DataHelper.GetParameter("numberOfDays", numberOfDays) };
            int _count;
            // Rows with the same name count only when their hell_bev_forskivning differs from
            // numberOfDays, so the holiday stored under that offset does not clash with itself.
            // Example: name X stored at offset 0 with numberOfDays 0 gives count 0 and false; if X
            // also sits at offset 3, the count is 1 and the result is true.
            string sql = "SELECT COUNT(*) FROM hell_bevegelige WHERE hell_bev_navn =" + DataHelper.GetParameterName("name") + " and (hell_bev_forskivning<>" + DataHelper.GetParameterName("numberOfDays") + ")";
            if (transaction == null)
            {
                _count = Convert.ToInt32(dataHelper.ExecuteScalar(CommandType.Text, sql, parameters));
            }
            else
            {
                _count = Convert.ToInt32(dataHelper.ExecuteScalar(transaction, CommandType.Text, sql, parameters));
            }

            var _ret = _count != 0;
            Log.TraceExit(_ret);
            return _ret;
        }

	    /// <summary>
	    /// Checks if fixed holiday name exists.
	    /// </summary>
	    /// <param name="monthNo">The month no.</param>
	    /// <param name="dayNo">The day no.</param>
	    /// <param name="name">The name.</param>
	    /// <param name="transaction">The transaction.</param>
	    /// <returns></returns>
	    public bool CheckIfFixedHolidayNameExists(int monthNo, int dayNo, string name, ITransactionHelper transaction)
        {
            Log.TraceEntry(monthNo, dayNo, name, transaction);

            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataParameter[] parameters = new IDataParameter[] { DataHelper.GetParameter("name", name), DataHelper.GetParameter("monthNo", monthNo), DataHelper.GetParameter("dayNo", dayNo) };
            int _count;
            // Only the row on exactly this month and day is left out, so the row being edited does
            // not count as a duplicate of itself.
            string sql = "SELECT COUNT(*) FROM hell_faste WHERE hell_faste_navn =" + DataHelper.GetParameterName("name") + " and (hell_faste_mnd_nr<>" + DataHelper.GetParameterName("monthNo") + " OR hell_faste_dag_nummer<>" + DataHelper.GetParameterName("dayNo") +")";
            if (transaction == null)
            {
                _count = Convert.ToInt32(dataHelper.ExecuteScalar(CommandType.Text, sql, parameters));
            }
            else
            {
                _count = Convert.ToInt32(dataHelper.ExecuteScalar(transaction, CommandType.Text, sql, parameters));
            }

            // Example: with name X, month 5 and day 17, a row X on month 5 day 17 is left out,
            // while a row X on month 5 day 1 or month 12 day 17 counts, because only one of the
            // two numbers has to differ.
            var _ret = _count != 0;
            Log.TraceExit(_ret);
            return _ret;
        }

	    /// <summary>
	    /// Gets the moveable holiday.
	    /// </summary>
	    /// <param name="numberOfDays">The number of days.</param>
	    /// <param name="transaction">The transaction.</param>
	    /// <returns></returns>
	    public MoveableHolidayCargo GetMoveableHoliday(int numberOfDays, ITransactionHelper transaction)
        {
            Log.TraceEntry(numberOfDays, transaction);

            MoveableHolidayCargo _ret = null;
            IDataParameter[] parameters;
            IDataReader dataReader = null;
            var dataHelper = DataHelper.GetDataHelperObject();

            // A moveable holiday is found by its offset in days alone.
            var sql = "SELECT * from hell_bevegelige WHERE hell_bev_forskivning=" + DataHelper.GetParameterName("numberOfDays");
            try
            {
                parameters = new IDataParameter[] { DataHelper.GetParameter("numberOfDays", numberOfDays) };

                if (transaction == null)
                {
                    dataReader = dataHelper.ExecuteReader(CommandType.Text, sql, parameters);
                }
                else
                {
                    dataReader = dataHelper.ExecuteReader(transaction, CommandType.Text, sql, parameters);
                }

                // Only the first row is read; further rows with the same offset are ignored, and
                // with no row _ret stays null.
                if (dataReader.Read())
                {
                    var reader = new MoveableHolidayReader(dataReader);
                    _ret = new MoveableHolidayCargo(reader.HellBevForskivning, reader.HellBevNavn, reader.HellTyperType, reader.HellBevBlokkNavn);
                }
            }
            finally
            {
                // dataReader is still null when ExecuteReader threw, hence the check; otherwise
                // the reader is closed whether or not building the cargo failed.
                if (dataReader != null) dataReader.Close();
            }
            Log.TraceExit(_ret);
            return _ret;
        }

	    /// <summary>
	    /// Gets the month.
	    /// </summary>
	    /// <param name="monthNo">The month no.</param>
	    /// <param name="transaction">The transaction.</param>
	    /// <returns></returns>
	    public MonthCargo GetMonth(int monthNo, ITransactionHelper transaction)
        {
            Log.TraceEntry(monthNo, transaction);

            var dataHelper = DataHelper.GetDataHelperObject();
            IDataReader dataReader = null;
            MonthCargo _ret = null;

            var sql = "SELECT * from mnd WHERE mnd_nr=" + DataHelper.GetParameterName("monthNo");
            try
            {
                var parameters = new IDataParameter[] { DataHelper.GetParameter("monthNo", monthNo) };
                if (transaction == null)
                {
                    dataReader = dataHelper.ExecuteReader(CommandType.Text, sql, parameters);
                }
                else
                {
                    dataReader = dataHelper.ExecuteReader(transaction, CommandType.Text, sql, parameters);
                }

                // Same single-row pattern: the first mnd row with this number becomes the cargo,
                // or null is returned.
                if (dataReader.Read())
                {
                    var reader = new MonthCargoReader(dataReader);
                    _ret = new MonthCargo(reader.MndNr, reader.MndNavn, reader.MndNavn3);
                }
            }
            finally
            {
                if (dataReader != null) dataReader.Close();
            }
            Log.TraceExit(_ret);
            return _ret;
        }

	    /// <summary>
	    /// Gets the week.
	    /// </summary>
	    /// <param name="week">The week.</param>
	    /// <param name="transaction">The transaction.</param>
	    /// <returns></returns>
	    public WeekCargo GetWeek(int week, ITransactionHelper transaction)
        {
            Log.TraceEntry(week, transaction);

            WeekCargo _ret = null;
            IDataParameter[] parameters;
            IDataReader dataReader = null;
            var dataHelper = DataHelper.GetDataHelperObject();

            var sql = "SELECT * from uke WHERE uke_nr=" + DataHelper.GetParameterName("week");
            try
            {
                parameters = new IDataParameter[] { DataHelper.GetParameter("week", week) };

                if (transaction == null)
                {
                    dataReader = dataHelper.ExecuteReader(CommandType.Text, sql, parameters);
                }
                else
                {
                    dataReader = dataHelper.ExecuteReader(transaction, CommandType.Text, sql, parameters);
                }

                // The first uke row with this number becomes the cargo; no row leaves _ret null.
                if (dataReader.Read())
                {
                    var reader = new WeekCargoReader(dataReader);
                    _ret = new WeekCargo(reader.UkeNr, reader.UkeNavn);                    
                }
            }
            finally
            {
                if (dataReader != null) dataReader.Close();
            }
            Log.TraceExit(_ret);
            return _ret;
        }

	    /// <summary>
	    /// Gets the year.
	    /// </summary>
	    /// <param name="year">The year.</param>
	    /// <param name="transaction">The transaction.</param>
	    /// <returns></returns>
	    public YearCargo GetYear(int year, ITransactionHelper transaction)
        {
            Log.TraceEntry(year, transaction);

            YearCargo _ret = null;
            IDataParameter[] parameters;
            IDataReader dataReader = null;
            var dataHelper = DataHelper.GetDataHelperObject();

            var sql = "SELECT * from aar WHERE aar_nr=" + DataHelper.GetParameterName("year");
            try
            {
                parameters = new IDataParameter[] { DataHelper.GetParameter("year", year) };

                if (transaction == null)
                {
                    dataReader = dataHelper.ExecuteReader(CommandType.Text, sql, parameters);
                }
                else
                {
                    dataReader = dataHelper.ExecuteReader(transaction, CommandType.Text, sql, parameters);
                }

                // The first aar row with this number becomes the cargo; no row leaves _ret null.
                if (dataReader.Read())
                {
                    var reader = new YearCargoReader(dataReader);
                    _ret = new YearCargo(reader.AarNr, reader.AarNavn);
                }
            }
            finally
            {
                if (dataReader != null) dataReader.Close();
            }
            Log.TraceExit(_ret);
            return _ret;
        }

        /// <summary>
        /// Check if holidays are generated for a given date or not
        /// </summary>
        /// <param name="date"> The date for which holidays should be genrated</param>
        /// <param name="transaction">The transaction.</param>
        /// <returns></returns>
        public bool CheckIfHolidaysAreGeneratedFromGivenDate(DateTime date, ITransactionHelper transaction)
        {
            Log.TraceEntry(date, transaction);

            var noOfRecords = 0;
            var dataHelper = DataHelper.GetDataHelperObject();
            
            // The comparison is strict, so rows dated exactly at the given value do not count;
            // only hell rows after it make the result true.
            var sql = "SELECT COUNT(*) from hell WHERE hell_dato>" + DataHelper.GetParameterName("date");
            try
            {
                var parameters = new IDataParameter[] { DataHelper.GetParameter("date", date) };

                if (transaction == null)
                {
                    noOfRecords = Convert.ToInt32(dataHelper.ExecuteScalar(CommandType.Text, sql, parameters));
                }
                else
                {
                    noOfRecords = Convert.ToInt32(dataHelper.ExecuteScalar(transaction, CommandType.Text, sql, parameters));
                }
            }
            catch
            {}

            // Any exception from the query or the conversion is caught above, leaving noOfRecords
            // at 0, so a failed query reports false instead of throwing. Unlike the other checks,
            // the trace exit logs the count, not the boolean.
            Log.TraceExit(noOfRecords);
            return noOfRecords !=0;
        }

	    /// <summary>
	    /// Gets the holidays in date interval.
	    /// </summary>
	    /// <param name="fromDate">From date.</param>
	    /// <param name="toDate">To date.</param>
	    /// <param name="transaction">The transaction.</param>
	    /// <returns></returns>
	    public List<HolidaysCargo> GetHolidaysInDateInterval(DateTime fromDate, DateTime toDate, ITransactionHelper transaction)
        {
            Log.TraceEntry(fromDate, toDate, transaction);

            IDataReader dataReader = null;
            var dataHelper = DataHelper.GetDataHelperObject();
            
            var sql = "SELECT * FROM hell WHERE hell_dato BETWEEN " + DataHelper.GetParameterName("Date") + " AND " + DataHelper.GetParameterName("Date1");

            try
            {
                // Both bounds are cut to midnight with .Date before binding, and BETWEEN includes
                // both ends. Example: from 14:30 on one day to 09:00 three days later matches rows
                // from midnight of the first day through midnight of the fourth.
                var parameters = new IDataParameter[] { DataHelper.GetParameter("Date", fromDate.Date), DataHelper.GetParameter("Date1", toDate.Date) };

                dataReader = transaction == null ? dataHelper.ExecuteReader(CommandType.Text, sql, parameters) : dataHelper.ExecuteReader(transaction, CommandType.Text, sql, parameters);

                var _holidaysList = new List<HolidaysCargo>();
                // The typed reader is built once, before the loop; its properties are read after
                // each Read, so each HolidaysCargo takes the row that Read has just moved to.
                var _holidaysRead = new HolidaysCargoReader(dataReader);
                while (dataReader.Read())
                {
                    var _holidays = new HolidaysCargo(_holidaysRead.HellDato, _holidaysRead.HellTyperType, _holidaysRead.HellNavn);
                    _holidaysList.Add(_holidays);
                }
                // TraceExit runs inside the try, before the finally closes the reader; no matching
                // rows give an empty list, not null.
                Log.TraceExit(_holidaysList);
                return _holidaysList;
            }
            finally
            {
                if (dataReader != null) dataReader.Close();
            }
        }

	    /// <summary>
	    /// Gets the holidays for period.
	    /// </summary>
	    /// <param name="dates">The dates.</param>
	    /// <param name="transaction">The transaction.</param>
	    /// <returns></returns>
	    public RelationCargoList<HolidaysCargo> GetHolidaysForPeriod(DateTimeInterval dates, ITransactionHelper transaction)
        {
            Log.TraceEntry(dates, transaction);

            // The list is created before the query, so it comes back empty rather than null when
            // no row matches.
            RelationCargoList<HolidaysCargo> _ret = new RelationCargoList<HolidaysCargo>();
            IDataReader dataReader = null;

            IDataHelper dataHelper = DataHelper.GetDataHelperObject();

            // Only the three columns the holiday reader uses are selected; unlike
            // GetHolidaysInDateInterval, the interval's Start and End are bound as given, with any
            // time part kept, and BETWEEN includes both ends.
            string sql = "SELECT hell_dato,hell_typer_type,hell_navn FROM hell WHERE hell_dato BETWEEN " + DataHelper.GetParameterName("Start") + " AND " + DataHelper.GetParameterName("End");

            try
            {
                IDataParameter[] parameters = new IDataParameter[] { DataHelper.GetParameter("Start", dates.Start), DataHelper.GetParameter("End", dates.End) };

                if (transaction == null)
                {
                    dataReader = dataHelper.ExecuteReader(CommandType.Text, sql, parameters);
                }
                else
                {
                    dataReader = dataHelper.ExecuteReader(transaction, CommandType.Text, sql, parameters);
                }
                var _holidaysRead = new HolidaysCargoReader(dataReader);
                while (dataReader.Read())
                {
                    var _holidays = new HolidaysCargo(_holidaysRead.HellDato, _holidaysRead.HellTyperType, _holidaysRead.HellNavn);
                    _ret.Add(_holidays);
                }

            }
            finally
            {
                if (dataReader != null) dataReader.Close();
            }
            Log.TraceExit(_ret);
            return _ret;
        }

	    /// <summary>
	    /// Gets all holidays.
	    /// </summary>
	    /// <param name="transaction">The transaction.</param>
	    /// <returns></returns>
	    public RelationCargoList<HolidaysCargo> GetAllHolidays(ITransactionHelper transaction)
        {
            Log.TraceEntry(transaction);

            RelationCargoList<HolidaysCargo> _ret = new RelationCargoList<HolidaysCargo>();
            IDataReader dataReader = null;

            IDataHelper dataHelper = DataHelper.GetDataHelperObject();

            // No WHERE clause: every hell row is loaded into the one list.
            string sql = "SELECT hell_dato,hell_typer_type,hell_navn FROM hell";

            try
            {
                if (transaction == null)
                {
                    dataReader = dataHelper.ExecuteReader(CommandType.Text, sql);
                }
                else
                {
                    dataReader = dataHelper.ExecuteReader(transaction, CommandType.Text, sql);
                }
                var _holidaysRead = new HolidaysCargoReader(dataReader);

                while (dataReader.Read())
                {
                    var _holidays = new HolidaysCargo(_holidaysRead.HellDato, _holidaysRead.HellTyperType, _holidaysRead.HellNavn);
                    _ret.Add(_holidays);
                }
            }
            finally
            {
                if (dataReader != null) dataReader.Close();
            }
            Log.TraceExit(_ret);
            return _ret;
        }

	    /// <summary>
	    /// Gets the fixed holiday.
	    /// </summary>
	    /// <param name="monthNo">The month no.</param>
	    /// <param name="dayNo">The day no.</param>
	    /// <param name="transaction">The transaction.</param>
	    /// <returns></returns>
	    public FixedHolidayCargo GetFixedHoliday(int monthNo, int dayNo, ITransactionHelper transaction)
        {
            Log.TraceEntry(monthNo, dayNo, transaction);

            FixedHolidayCargo _ret = null;
            IDataParameter[] parameters;
            IDataReader dataReader = null;
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();

            // A fixed holiday is keyed by month and day together, and both must match.
            string sql = "SELECT * from hell_faste WHERE hell_faste_mnd_nr=" + DataHelper.GetParameterName("monthNo") + " AND hell_faste_dag_nummer=" + DataHelper.GetParameterName("dayNo");
            try
            {
                parameters = new IDataParameter[] { DataHelper.GetParameter("monthNo", monthNo), DataHelper.GetParameter("dayNo", dayNo) };

                if (transaction == null)
                {
                    dataReader = dataHelper.ExecuteReader(CommandType.Text, sql, parameters);
                }
                else
                {
                    dataReader = dataHelper.ExecuteReader(transaction, CommandType.Text, sql, parameters);
                }

                if (dataReader.Read())
                {
                    var reader = new FixedHolidayReader(dataReader);
                    // The cargo takes month, day and name followed by the seven HellTyper weekday
                    // values from HellTyperMandag to HellTyperSondag, passed in that order, which
                    // has to line up with the constructor's parameter order.
                    _ret = new FixedHolidayCargo(reader.HellFasteMndNr, reader.HellFasteDagNummer, reader.HellFasteNavn, reader.HellTyperMandag, reader.HellTyperTirsdag, reader.HellTyperOnsdag, reader.HellTyperTorsdag, reader.HellTyperFredag, reader.HellTyperLordag, reader.HellTyperSondag);
                }
            }
            finally
            {
                if (dataReader != null) dataReader.Close();
            }
            Log.TraceExit(_ret);
            return _ret;
        }
        

	    /// <summary>
	    /// Checks if hellidagsType name exist.
	    /// </summary>
	    /// <param name="id">The id.</param>
	    /// <param name="name">The name.</param>
	    /// <param name="transaction">The transaction.</param>
	    /// <returns></returns>
	    public bool CheckIfHellidagsTypeNameExist(int id, string name, ITransactionHelper transaction)
        {
            Log.TraceEntry(id, name, transaction);

            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataParameter[] parameters = new IDataParameter[] { DataHelper.GetParameter("name", name),DataHelper.GetParameter("id",id) };
            int _count;
            // Rows with the same name count only when their hell_typer_type differs from id, so
            // keeping a type's current name gives false. Example: name Y held by type 3 with id 3
            // gives 0 and false; if type 5 also holds Y, the count is 1 and the result is true.
            string sql = "SELECT COUNT(*) FROM hell_typer WHERE hell_typer_navn =" + DataHelper.GetParameterName("name") + " and hell_typer_type<>" + DataHelper.GetParameterName("id");
            if (transaction == null)
            {
                _count = Convert.ToInt32(dataHelper.ExecuteScalar(CommandType.Text, sql, parameters));
            }
            else
            {
                _count = Convert.ToInt32(dataHelper.ExecuteScalar(transaction, CommandType.Text, sql, parameters));
            }

            var _ret = _count != 0;
            Log.TraceExit(_ret);
            return _ret;
        }

	    /// <summary>
	    /// Gets the next available hellidags type nr.
	    /// </summary>
	    /// <param name="transaction">The transaction.</param>
	    /// <returns></returns>
	    public int GetNextAvailableHellidagsTypeNr(ITransactionHelper transaction)
        {
            Log.TraceEntry(transaction);

            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataReader dataReader = null;

            int _ret;

            // An aggregate without GROUP BY returns one row even on an empty table, where MAX and
            // therefore the sum are NULL.
            string sql = "select max(hell_typer_type)+1 from hell_typer";
            
            try
            {
                if (transaction == null)
                {
                    dataReader = dataHelper.ExecuteReader(CommandType.Text, sql);
                }
                else
                {
                    dataReader = dataHelper.ExecuteReader(transaction, CommandType.Text, sql);
                }

                // The single Read relies on that one aggregate row being present.
                dataReader.Read();
                _ret = DataHelper.Null2IntMin(dataReader[0]);
                // An int.MinValue result, which this check treats as the NULL an empty hell_typer
                // gives, becomes 0, so numbering starts at 0. Example: types 0 to 7 present give
                // 8.
                if (_ret == int.MinValue)
                {
                    _ret = 0;
                }
            }
            finally
            {
                if (dataReader != null)
                    dataReader.Close();
            }

            Log.TraceExit(_ret);
            return _ret;
        }

	    /// <summary>
	    /// Gets the maximum date in yearly calendar.
	    /// </summary>
	    /// <param name="transaction">The transaction.</param>
	    /// <returns></returns>
	    public DateTime GetMaximumDateInYearlyCalendar(ITransactionHelper transaction)
        {
            Log.TraceEntry(transaction);

            var dataHelper = DataHelper.GetDataHelperObject();
            DateTime _maxDate;

            // MAX over all aarskal rows gives the last date in the yearly calendar; an empty table
            // gives NULL, which goes through Null2EmptyDateTime instead of a direct cast.
            const string command = "SELECT MAX(dato) FROM aarskal";

            if (transaction == null)
            {
				_maxDate = DataHelper.Null2EmptyDateTime(dataHelper.ExecuteScalar(CommandType.Text, command));
            }
            else
            {
				_maxDate = DataHelper.Null2EmptyDateTime(dataHelper.ExecuteScalar(transaction, CommandType.Text, command));
            }

            Log.TraceExit(_maxDate);
            return _maxDate;
        }

        /// <summary>
        /// Checks if year is generated in aarskal. Used to check if a given year is already generated in aarskal. The year is determined
        /// from the Date. The database enteries look like below:
        /// dato
        /// 2010-01-01
        /// :
        /// :
        /// 2010-12-31
        /// </summary>
        /// <param name="dato">The date.</param>
        /// <param name="transaction">The transaction.</param>
        /// <returns>
        ///   <c>true</c> if [is year added in aarskal] [the specified dato]; otherwise, <c>false</c>.
        /// </returns>
        public bool IsYearAddedInAarskal(DateTime dato, ITransactionHelper transaction)
        {
            Log.TraceEntry(transaction);

            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            int _count;
            IDataParameter[] parameters = new IDataParameter[] { DataHelper.GetParameter("dato", dato) };

            // Exact equality on dato: no year is extracted here, so the result is true only when a
            // row holds this exact value, including whatever time part dato carries.
            string sql = "select count(*) from aarskal where dato =" + DataHelper.GetParameterName("dato");
            if (transaction == null)
            {
                _count = Convert.ToInt32(dataHelper.ExecuteScalar(CommandType.Text, sql, parameters));
            }
            else
            {
                _count = Convert.ToInt32(dataHelper.ExecuteScalar(transaction, CommandType.Text, sql, parameters));
            }

            var _ret = _count != 0;
            Log.TraceExit(_ret);
            return _ret;
        }
	}
}
