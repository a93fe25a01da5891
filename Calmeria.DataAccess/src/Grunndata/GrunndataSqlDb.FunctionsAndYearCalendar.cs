/*
 * Reads and writes the funksjon table and the calendar tables (aar, mnd, uke, aarskal, hell,
 * hell_typer, hell_bevegelige) for the partial GrunndataSqlDb class. Every method follows one
 * path: fetch an IDataHelper, build SQL whose placeholders come from DataHelper.GetParameterName,
 * bind values under the same names with DataHelper.GetParameter, then run the statement in the
 * given transaction, or on its own when that is null. Each method that calls ExecuteReader closes
 * the reader in a finally block. Only the three funksjon methods turn a DbException into a
 * CouldNotSaveDataException; the others let database errors reach the caller unchanged.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using Microsoft.Data.SqlClient;
using SupportLibrary.Data;
using SupportLibrary.Exceptions;
using SupportLibrary.Logging;
using Calmeria.Cargo;
using Calmeria.Cargo.Felles;

namespace Calmeria.DataAccess.Grunndata
{
    public partial class GrunndataSqlDb : AbstractDataAccess
    {
        /// <summary>
        /// Inserts one funksjon row from the five values. Each placeholder name in the SQL must
        /// have a parameter with the same name in the array below; renaming one side alone leaves a
        /// placeholder unbound and the insert fails.
        /// </summary>
        public void CreateFunksjon(int funksjonNr, string name, bool isReadOnly, Moduls applicationNr, FunksjonType functionType,
            ITransactionHelper transaction)
        {
            Log.TraceEntry(funksjonNr, name, isReadOnly, applicationNr, functionType, transaction);
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            // GetParameterName gives the placeholder text for each name, so the SQL carries no
            // values; the values travel separately in the parameter array.
            string sql = "INSERT INTO funksjon(funksjon_nr, navn, kunles, applikasjon_nr, funksjon_type) " +
                                  "VALUES (" +
                                  DataHelper.GetParameterName("funksjonNr") + "," +
                                  DataHelper.GetParameterName("name") + "," +
                                  DataHelper.GetParameterName("isReadOnly") + "," +
                                  DataHelper.GetParameterName("applicationNr") + "," +
                                  DataHelper.GetParameterName("functionType") + ")";

            try
            {
                // isReadOnly is stored as an int through Bool2Int, and both enums are stored as
                // their int values, so kunles, applikasjon_nr and funksjon_type hold numbers, not
                // names.
                IDataParameter[] parameters =
                {
                    DataHelper.GetParameter("funksjonNr", funksjonNr),
                    DataHelper.GetParameter("name", name),
                    DataHelper.GetParameter("isReadOnly", DataHelper.Bool2Int(isReadOnly)),
                    DataHelper.GetParameter("applicationNr", (int)applicationNr),
                    DataHelper.GetParameter("functionType", (int)functionType)
                };
                // A null transaction runs the statement on its own. A non-null one enlists it, so
                // it commits or rolls back with the caller's other work. Every method below makes
                // the same choice.
                if (transaction == null)
                    dataHelper.ExecuteNonQuery(CommandType.Text, sql, parameters);
                else
                    dataHelper.ExecuteNonQuery(transaction, CommandType.Text, sql, parameters);
            }
            catch (DbException ex)
            {
                // The DbException is kept as the inner exception, so its details survive while
                // callers catch a single type.
                var e = new CouldNotSaveDataException(
                    string.Format(
                        "Failed to create new funksjon: {0} {1} {2} {3}",
                        funksjonNr, name, isReadOnly, applicationNr), ex);
                // ResourceName gives callers a resource key to look up. Create and update share
                // the save key, and delete uses the delete key.
                e.ResourceName = "WinTidFM_Generell_KlarteIkkeLagreData";
                throw e;
            }
            // Only reached on success, because the throw above skips it.
            Log.TraceExit();
        }

        /// <summary>
        /// Overwrites the name, kunles, application and type of the function whose funksjon_nr
        /// matches; funksjon_nr itself can't be changed here. An unknown number updates no row and
        /// raises no error, because the affected count is never checked.
        /// </summary>
        public void UpdateFunksjon(int funksjonNr, string name, bool isReadOnly, Moduls applicationNr, FunksjonType functionType,
            ITransactionHelper transaction)
        {
            Log.TraceEntry(funksjonNr, name, isReadOnly, applicationNr, functionType, transaction);
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            string sql = "UPDATE funksjon SET navn=" + DataHelper.GetParameterName("name") +
                                  ", kunles=" + DataHelper.GetParameterName("isReadOnly") +
                                  ", applikasjon_nr=" + DataHelper.GetParameterName("applicationNr") +
                                  ", funksjon_type=" + DataHelper.GetParameterName("functionType") +
                                  " WHERE funksjon_nr=" + DataHelper.GetParameterName("funksjonNr");

            try
            {
                IDataParameter[] parameters =
                {
                    DataHelper.GetParameter("name", name),
                    DataHelper.GetParameter("isReadOnly", DataHelper.Bool2Int(isReadOnly)),
                    DataHelper.GetParameter("applicationNr", (int)applicationNr),
                    DataHelper.GetParameter("functionType", (int)functionType),
                    DataHelper.GetParameter("funksjonNr", funksjonNr)
                };
                if (transaction == null)
                    dataHelper.ExecuteNonQuery(CommandType.Text, sql, parameters);
                else
                    dataHelper.ExecuteNonQuery(transaction, CommandType.Text, sql, parameters);
            }
            catch (DbException ex)
            {
                var e = new CouldNotSaveDataException(
                    string.Format(
                        "Failed to update funksjon: {0} {1} {2} {3}",
                        funksjonNr, name, isReadOnly, applicationNr), ex);
                e.ResourceName = "WinTidFM_Generell_KlarteIkkeLagreData";
                throw e;
            }
            Log.TraceExit();
        }

        /// <summary>
        /// Removes the function row by number. A number that does not exist is not reported. Only a
        /// DbException is turned into CouldNotSaveDataException, with the delete resource key.
        /// </summary>
        public void DeleteFunksjon(int funksjonNr, ITransactionHelper transaction)
        {
            Log.TraceEntry(funksjonNr, transaction);
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            string sql = "DELETE FROM funksjon WHERE funksjon_nr=" + DataHelper.GetParameterName("funksjonNr");

            try
            {
                IDataParameter[] parameters = {DataHelper.GetParameter("funksjonNr", funksjonNr)};
                if (transaction == null)
                    dataHelper.ExecuteNonQuery(CommandType.Text, sql, parameters);
                else
                    dataHelper.ExecuteNonQuery(transaction, CommandType.Text, sql, parameters);
            }
            catch (DbException ex)
            {
                var e = new CouldNotSaveDataException(string.Format("Failed to delete funksjon: {0}", funksjonNr), ex);
                e.ResourceName = "WinTidFM_Generell_KlarteIkkeSletteData";
                throw e;
            }
            Log.TraceExit();
        }

        /// <summary>
        /// Removes the year's aarskal rows, except dates that also appear in kalender_data, and
        /// returns how many were deleted. Example: if year 2024 has 366 aarskal rows and 3 of those
        /// dates exist in kalender_data, 363 rows go and 3 stay. The DELETE runs through
        /// ExecuteReader, and the count comes from that reader's RecordsAffected.
        /// </summary>
        public int DeleteFromYearCalendar(int year, ITransactionHelper transaction)
        {
            Log.TraceEntry(year, transaction);
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataReader dr = null;

            // Under SQL's three-valued logic, a null dato in kalender_data makes NOT IN match no
            // row, so nothing is deleted for that year.
            var sql = "DELETE FROM aarskal " +
                      "WHERE aar_nr=" + DataHelper.GetParameterName("year") + " AND dato NOT IN (SELECT dato FROM kalender_data)";
            try
            {
                IDataParameter[] parameters = { DataHelper.GetParameter("year", year) };
                if (transaction == null)
                    dr = dataHelper.ExecuteReader(CommandType.Text, sql, parameters);
                else
                    dr = dataHelper.ExecuteReader(transaction, CommandType.Text, sql, parameters);
            }
            finally
            {
                // The reader is closed before RecordsAffected is read. ADO.NET readers keep that
                // property readable after Close, which is why it can be logged and returned below.
                dr?.Close();
            }

            Log.TraceExit(dr?.RecordsAffected);
            // Zero comes back only when no reader was returned. A failing ExecuteReader throws and
            // never reaches this line.
            return dr == null ? 0 : dr.RecordsAffected;
        }

        /// <summary>
        /// Deletes every hell row whose hell_dato falls in the range, both ends included, and
        /// returns the count from RecordsAffected as above. Example: firstDate 1 Jan and lastDate
        /// 31 Dec, both at midnight, remove the year's midnight-dated rows, including 31 Dec
        /// itself. If firstDate is later than lastDate, nothing matches and the count is 0.
        /// </summary>
        public int DeleteFromPlannedHolidays(DateTime firstDate, DateTime lastDate, ITransactionHelper transaction)
        {
            Log.TraceEntry(firstDate, lastDate, transaction);
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataReader dr = null;

            var sql = "DELETE FROM hell " +
                      "WHERE hell_dato >= " + DataHelper.GetParameterName("firstDate") +
                      " AND hell_dato <= " + DataHelper.GetParameterName("lastDate");
            try
            {
                IDataParameter[] parameters =
                {
                    DataHelper.GetParameter("firstDate", firstDate),
                    DataHelper.GetParameter("lastDate", lastDate)
                };
                if (transaction == null)
                    dr = dataHelper.ExecuteReader(CommandType.Text, sql, parameters);
                else
                    dr = dataHelper.ExecuteReader(transaction, CommandType.Text, sql, parameters);
            }
            finally
            {
                dr?.Close();
            }

            Log.TraceExit(dr?.RecordsAffected);
            return dr == null ? 0 : dr.RecordsAffected;
        }

        /// <summary>
        /// Lists holidays in the inclusive range together with their type name. The query joins
        /// hell to hell_typer on hell_typer_type in the WHERE clause, which works as an inner join,
        /// so a holiday whose type has no hell_typer row is left out. There is no ORDER BY, so the
        /// list follows the database's order. A range with no holidays gives an empty list, not
        /// null.
        /// </summary>
        public RelationCargoList<PlannedHolidaysCargo> ListPlannedHolidaysCargo(DateTime firstDate, DateTime lastDate, ITransactionHelper transaction)
        {
            Log.TraceEntry(firstDate, lastDate, transaction);
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataReader dr = null;
            var cargoList = new List<PlannedHolidaysCargo>();

            var sql = "select hell.hell_dato,hell_typer.hell_typer_navn,hell.hell_navn from hell,hell_typer " +
                      "where hell.hell_dato>=" + DataHelper.GetParameterName("firstDate") +
                      " and hell.hell_dato<=" + DataHelper.GetParameterName("lastDate") +
                      " and hell.hell_typer_type=hell_typer.hell_typer_type";
            try
            {
                IDataParameter[] parameters =
                {
                    DataHelper.GetParameter("firstDate",DataHelper.DateTime2dbDateTimeFormat(firstDate)),
                    DataHelper.GetParameter("lastDate",DataHelper.DateTime2dbDateTimeFormat(lastDate))
                };
                if (transaction == null)
                    dr = dataHelper.ExecuteReader(CommandType.Text, sql, parameters);
                else
                    dr = dataHelper.ExecuteReader(transaction, CommandType.Text, sql, parameters);
                // The reader wrapper is made once over dr. Its properties are read after each
                // Read, so each cargo takes the current row's date, type name and holiday name.
                var plannedHolidaysCargoReader = new PlannedHolidaysCargoReader(dr);
                while (dr.Read())
                {
                    var item = new PlannedHolidaysCargo(plannedHolidaysCargoReader.HellDato, plannedHolidaysCargoReader.HellTyperNavn,
                        plannedHolidaysCargoReader.HellNavn);
                    cargoList.Add(item);
                }
            }
            finally
            {
                dr?.Close();
            }

            // Built after the finally block, so the reader is already closed when the list is
            // wrapped and returned.
            var retVal = new RelationCargoList<PlannedHolidaysCargo>(cargoList);
            Log.TraceExit(retVal);
            return retVal;
        }

        /// <summary>
        /// Loads one holiday type by its number, or null if none matches. Only the first row is
        /// read, and SELECT * leaves picking the columns to HellidagsTypeReader.
        /// </summary>
        public HellidagsTypeCargo HentHellidagsType(int hellTyperNr, ITransactionHelper transaction)
        {
            Log.TraceEntry(hellTyperNr, transaction);
            HellidagsTypeCargo retVal = null;
            IDataReader dr = null;
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();

            var sql = "SELECT * from hell_typer WHERE hell_typer_type = " + DataHelper.GetParameterName("hellTyperNr");

            try
            {
                IDataParameter[] parameters = {DataHelper.GetParameter("hellTyperNr", hellTyperNr)};
                if (transaction == null)
                    dr = dataHelper.ExecuteReader(CommandType.Text, sql, parameters);
                else
                    dr = dataHelper.ExecuteReader(transaction, CommandType.Text, sql, parameters);
                if (dr.Read())
                {
                    var reader = new HellidagsTypeReader(dr);
                    retVal = new HellidagsTypeCargo(reader.HellTyperType, reader.HellTyperNavn);
                }
            }
            finally
            {
                dr?.Close();
            }

            Log.TraceExit(retVal);
            return retVal;
        }

        /// <summary>
        /// Deletes every movable holiday row whose name is exactly oldName, so several rows sharing
        /// that name all go. Nothing is returned, so the caller can't tell whether any row matched.
        /// </summary>
        public void DeleteMoveableHolidayByName(string oldName, ITransactionHelper transaction)
        {
            Log.TraceEntry(oldName, transaction);
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataReader dr = null;

            var sql = "delete from hell_bevegelige where hell_bev_navn=" + DataHelper.GetParameterName("oldName");
            try
            {
                IDataParameter[] parameters = { DataHelper.GetParameter("oldName", oldName) };
                if (transaction == null)
                    dr = dataHelper.ExecuteReader(CommandType.Text, sql, parameters);
                else
                    dr = dataHelper.ExecuteReader(transaction, CommandType.Text, sql, parameters);
            }
            finally
            {
                dr?.Close();
            }

            Log.TraceExit();
        }

        /// <summary>
        /// Inserts one month row and returns ExecuteNonQuery's result. There is no try/catch here,
        /// unlike the funksjon methods, so a database error, for instance a key clash, reaches the
        /// caller as the provider's own exception.
        /// </summary>
        public int AddMonth(MonthCargo cargo, ITransactionHelper transaction)
        {
            Log.TraceEntry(cargo, transaction);

            IDataHelper dataHelper = DataHelper.GetDataHelperObject();

            var sql = "INSERT INTO mnd(mnd_nr, mnd_navn, mnd_navn_3) " +
                      "VALUES(" + DataHelper.GetParameterName("MndNr") +
                      "," + DataHelper.GetParameterName("MndNavn") +
                      "," + DataHelper.GetParameterName("MndNavn3") + ")";

            // No reader is opened in this method, so it needs no finally block. Each cargo value
            // passes through a DataHelper conversion helper before it is bound.
            IDataParameter[] parameters =
            {
                DataHelper.GetParameter("MndNr", DataHelper.Null2IntMin(cargo.MndNr)),
                DataHelper.GetParameter("MndNavn", DataHelper.EmptyString2Null(cargo.MndNavn)),
                DataHelper.GetParameter("MndNavn3", DataHelper.EmptyString2Null(cargo.MndNavn3))
            };

            int retVal = transaction == null
                ? dataHelper.ExecuteNonQuery(CommandType.Text, sql, parameters)
                : dataHelper.ExecuteNonQuery(transaction, CommandType.Text, sql, parameters);

            Log.TraceExit(retVal);
            return retVal;
        }

        /// <summary>
        /// Inserts one week row in the same way AddMonth inserts a month, with the same
        /// conversions, error handling and return value.
        /// </summary>
        public int AddWeek(WeekCargo cargo, ITransactionHelper transaction)
        {
            Log.TraceEntry(cargo, transaction);

            IDataHelper dataHelper = DataHelper.GetDataHelperObject();

            var sql = "INSERT INTO uke(uke_nr, uke_navn) " +
                      "VALUES(" + DataHelper.GetParameterName("UkeNr") +
                      "," + DataHelper.GetParameterName("UkeNavn") + ")";

            IDataParameter[] parameters =
            {
                DataHelper.GetParameter("UkeNr", DataHelper.Null2IntMin(cargo.UkeNr)),
                DataHelper.GetParameter("UkeNavn", DataHelper.EmptyString2Null(cargo.UkeNavn))
            };

            int retVal = transaction == null
                ? dataHelper.ExecuteNonQuery(CommandType.Text, sql, parameters)
                : dataHelper.ExecuteNonQuery(transaction, CommandType.Text, sql, parameters);

            Log.TraceExit(retVal);
            return retVal;
        }

        /// <summary>
        /// Inserts one day into aarskal with its year, month, week, weekday and day numbers,
        /// holiday type and name. GetYearCalendar and SaveYearCalendar find rows by dato, while
        /// DeleteFromYearCalendar and ListYearCalendarDateNames select them by aar_nr, so both
        /// columns need values that fit those lookups.
        /// </summary>
        public int AddYearCalendar(YearCalendarCargo cargo, ITransactionHelper transaction)
        {
            Log.TraceEntry(cargo, transaction);

            IDataHelper dataHelper = DataHelper.GetDataHelperObject();

            var sql = "INSERT INTO aarskal(dato,aar_nr,mnd_nr,uke_nr,ukedag_nr,dag_nr,hell_type,dato_navn) " +
                      "VALUES(" + DataHelper.GetParameterName("Dato") +
                      "," + DataHelper.GetParameterName("AarNr") +
                      "," + DataHelper.GetParameterName("MndNr") +
                      "," + DataHelper.GetParameterName("UkeNr") +
                      "," + DataHelper.GetParameterName("UkedagNr") +
                      "," + DataHelper.GetParameterName("DagNr") +
                      "," + DataHelper.GetParameterName("HellType") +
                      "," + DataHelper.GetParameterName("DatoNavn") + ")";

            IDataParameter[] parameters =
            {
                DataHelper.GetParameter("Dato", DataHelper.DateTime2dbDateTimeFormat(cargo.Dato)),
                DataHelper.GetParameter("AarNr", DataHelper.Null2IntMin(cargo.AarNr)),
                DataHelper.GetParameter("MndNr", DataHelper.Null2IntMin(cargo.MndNr)),
                DataHelper.GetParameter("UkeNr", DataHelper.Null2IntMin(cargo.UkeNr)),
                DataHelper.GetParameter("UkedagNr", DataHelper.Null2IntMin(cargo.UkedagNr)),
                DataHelper.GetParameter("DagNr", DataHelper.Null2IntMin(cargo.DagNr)),
                DataHelper.GetParameter("HellType", DataHelper.Null2IntMin(cargo.HellType)),
                DataHelper.GetParameter("DatoNavn", DataHelper.EmptyString2Null(cargo.DatoNavn))
            };

            int retVal = transaction == null
                ? dataHelper.ExecuteNonQuery(CommandType.Text, sql, parameters)
                : dataHelper.ExecuteNonQuery(transaction, CommandType.Text, sql, parameters);

            Log.TraceExit(retVal);
            return retVal;
        }

        /// <summary>
        /// Inserts one year row into aar, with the same conversions and error handling as AddMonth.
        /// </summary>
        public int AddYear(YearCargo cargo, ITransactionHelper transaction)
        {
            Log.TraceEntry(cargo, transaction);
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();

            var sql = "INSERT INTO aar(aar_nr, aar_navn) " +
                      "VALUES(" + DataHelper.GetParameterName("AarNr") +
                      "," + DataHelper.GetParameterName("AarNavn") + ")";

            IDataParameter[] parameters =
            {
                DataHelper.GetParameter("AarNr", DataHelper.Null2IntMin(cargo.AarNr)),
                DataHelper.GetParameter("AarNavn", DataHelper.EmptyString2Null(cargo.AarNavn))
            };

            int retVal = transaction == null
                ? dataHelper.ExecuteNonQuery(CommandType.Text, sql, parameters)
                : dataHelper.ExecuteNonQuery(transaction, CommandType.Text, sql, parameters);

            Log.TraceExit(retVal);
            return retVal;
        }

        /// <summary>
        /// Inserts one holiday into hell, the table that DeleteFromPlannedHolidays and
        /// ListPlannedHolidaysCargo read by date range. retVal starts at 0, but a failing insert
        /// throws past the return, so a caller only ever receives ExecuteNonQuery's own result.
        /// </summary>
        public int AddHoliday(HolidaysCargo cargo, ITransactionHelper transaction)
        {
            Log.TraceEntry(cargo, transaction);
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataReader dr = null;
            int retVal = 0;

            var sql = "INSERT INTO hell(hell_dato, hell_typer_type, hell_navn) " +
                      "VALUES(" + DataHelper.GetParameterName("HellDato") +
                      "," + DataHelper.GetParameterName("HellTyperType") +
                      "," + DataHelper.GetParameterName("HellNavn") + ")";
            try
            {
                IDataParameter[] parameters =
                {
                    DataHelper.GetParameter("HellDato", DataHelper.DateTime2dbDateTimeFormat(cargo.HellDato)),
                    DataHelper.GetParameter("HellTyperType", DataHelper.Null2IntMin(cargo.HellTyperType)),
                    DataHelper.GetParameter("HellNavn", DataHelper.EmptyString2Null(cargo.HellNavn))
                };
                retVal = transaction == null
                    ? dataHelper.ExecuteNonQuery(CommandType.Text, sql, parameters)
                    : dataHelper.ExecuteNonQuery(transaction, CommandType.Text, sql, parameters);
            }
            finally
            {
                dr?.Close();
            }

            Log.TraceExit(retVal);
            return retVal;
        }

        /// <summary>
        /// Changes the type and name of the holiday dated HellDato. The date acts only as the key
        /// and can't be changed here. Every hell row with that exact date is updated, and a date
        /// with no row updates nothing without any error. The UPDATE runs through ExecuteReader,
        /// and its count is dropped.
        /// </summary>
        public void SaveHoliday(HolidaysCargo cargo, ITransactionHelper transaction)
        {
            Log.TraceEntry(cargo, transaction);
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataReader dr = null;

            var sql = "UPDATE hell SET hell_typer_type=" + DataHelper.GetParameterName("HellTyperType") +
                      ",hell_navn=" + DataHelper.GetParameterName("HellNavn") + " WHERE hell_dato=" + DataHelper.GetParameterName("HellDato");
            try
            {
                IDataParameter[] parameters =
                {
                    DataHelper.GetParameter("HellTyperType", cargo.HellTyperType),
                    DataHelper.GetParameter("HellNavn", cargo.HellNavn),
                    DataHelper.GetParameter("HellDato", cargo.HellDato)
                };
                if (transaction == null)
                    dr = dataHelper.ExecuteReader(CommandType.Text, sql, parameters);
                else
                    dr = dataHelper.ExecuteReader(transaction, CommandType.Text, sql, parameters);
            }
            finally
            {
                dr?.Close();
            }

            Log.TraceExit();
        }

        /// <summary>
        /// Renames the week with the given uke_nr. An unknown number changes nothing and raises no
        /// error.
        /// </summary>
        public void SaveWeek(WeekCargo cargo, ITransactionHelper transaction)
        {
            Log.TraceEntry(cargo, transaction);
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataReader dr = null;

            var sql = "UPDATE uke SET uke_navn=" + DataHelper.GetParameterName("UkeNavn") + " WHERE uke_nr=" + DataHelper.GetParameterName("UkeNr");
            try
            {
                IDataParameter[] parameters =
                {
                    DataHelper.GetParameter("UkeNavn", cargo.UkeNavn),
                    DataHelper.GetParameter("UkeNr", cargo.UkeNr)
                };
                if (transaction == null)
                    dr = dataHelper.ExecuteReader(CommandType.Text, sql, parameters);
                else
                    dr = dataHelper.ExecuteReader(transaction, CommandType.Text, sql, parameters);
            }
            finally
            {
                dr?.Close();
            }

            Log.TraceExit();
        }

        /// <summary>
        /// Returns the distinct years in aarskal by reading every dato and keeping each year the
        /// first time it appears. Example: rows dated 31 Dec 2023, 1 Jan 2024 and 2 Jan 2024 give
        /// [2023, 2024]. The query has no ORDER BY, so the years are in order of first appearance,
        /// not sorted. An empty table gives an empty list.
        /// </summary>
        public List<int> ListGeneratedYearsInYearlyCalendar(ITransactionHelper transaction)
        {
            Log.TraceEntry(transaction);
            IDataReader dr = null;
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();

            var sql = "SELECT dato FROM aarskal";
            try
            {
                if (transaction == null)
                    dr = dataHelper.ExecuteReader(CommandType.Text, sql);
                else
                    dr = dataHelper.ExecuteReader(transaction, CommandType.Text, sql);

                var retVal = new List<int>();
                while (dr.Read())
                {
                    // A null dato goes through Null2EmptyDateTime, and the year it yields is
                    // collected like any other.
                    var dt = DataHelper.Null2EmptyDateTime(dr[0]);
                    // Contains is a linear search, but the list holds one entry per year, so it
                    // stays short even when aarskal has many rows.
                    if (!retVal.Contains(dt.Year))
                        retVal.Add(dt.Year);
                }
                // TraceExit and the return sit inside the try, so the finally closes the reader
                // only after the list is complete.
                Log.TraceExit(retVal);
                return retVal;
            }
            finally
            {
                dr?.Close();
            }
        }

        /// <summary>
        /// Fetches the aarskal row for exactly this date, or null if none matches. The WHERE clause
        /// uses plain equality, so a date carrying a time of day matches only a row stored with
        /// that same time. Only the first row is read.
        /// </summary>
        public YearCalendarCargo GetYearCalendar(DateTime date, ITransactionHelper transaction)
        {
            Log.TraceEntry(date, transaction);
            YearCalendarCargo retVal = null;
            IDataReader dr = null;
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();

            var sql = "SELECT * FROM aarskal WHERE dato = " + DataHelper.GetParameterName("date");
            try
            {
                IDataParameter[] parameters = {DataHelper.GetParameter("date", date)};
                if (transaction == null)
                    dr = dataHelper.ExecuteReader(CommandType.Text, sql, parameters);
                else
                    dr = dataHelper.ExecuteReader(transaction, CommandType.Text, sql, parameters);
                if (dr.Read())
                {
                    var reader = new YearCalendarCargoReader(dr);
                    retVal = new YearCalendarCargo(reader.Dato, reader.AarNr, reader.MndNr, reader.UkeNr, reader.UkedagNr, reader.DagNr,
                        reader.HellType, reader.DatoNavn);
                }
            }
            finally
            {
                dr?.Close();
            }

            Log.TraceExit(retVal);
            return retVal;
        }

        /// <summary>
        /// Returns dag_nr and dato_navn for every aarskal row of the year. The aliases ID and navn
        /// rename the columns to the names IdOgNavnReader reads as Id and Navn. A year with no rows
        /// gives an empty list.
        /// </summary>
        public IdOgStrengListe ListYearCalendarDateNames(int year, ITransactionHelper transaction)
        {
            Log.TraceEntry(year, transaction);
            var retVal = new IdOgStrengListe();
            IDataReader dr = null;
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();

            var sql = "SELECT dag_nr ID, dato_navn navn FROM aarskal WHERE aar_nr = " + DataHelper.GetParameterName("year");
            try
            {
                IDataParameter[] parameters = {DataHelper.GetParameter("year", year)};
                if (transaction == null)
                    dr = dataHelper.ExecuteReader(CommandType.Text, sql, parameters);
                else
                    dr = dataHelper.ExecuteReader(transaction, CommandType.Text, sql, parameters);
                var reader = new IdOgNavnReader(dr);
                while (dr.Read())
                    retVal.Add(reader.Id, reader.Navn);
            }
            finally
            {
                dr?.Close();
            }

            Log.TraceExit(retVal);
            return retVal;
        }

        /// <summary>
        /// Rewrites every aarskal field except dato for the row with this date, because dato serves
        /// only as the key. A date with no row updates nothing and raises no error. The values are
        /// bound exactly as the cargo holds them, and the update count is dropped.
        /// </summary>
        public void SaveYearCalendar(YearCalendarCargo cargo, ITransactionHelper transaction)
        {
            Log.TraceEntry(cargo, transaction);
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataReader dr = null;

            var sql = "UPDATE aarskal SET aar_nr=" + DataHelper.GetParameterName("AarNr") +
                      ", mnd_nr=" + DataHelper.GetParameterName("MndNr") +
                      ", uke_nr=" + DataHelper.GetParameterName("UkeNr") +
                      ", ukedag_nr=" + DataHelper.GetParameterName("UkedagNr") +
                      ", dag_nr=" + DataHelper.GetParameterName("DagNr") +
                      ", hell_type=" + DataHelper.GetParameterName("HellType") +
                      ", dato_navn=" + DataHelper.GetParameterName("DatoNavn") +
                      " WHERE dato=" + DataHelper.GetParameterName("Dato");
            try
            {
                IDataParameter[] parameters =
                {
                    DataHelper.GetParameter("AarNr", cargo.AarNr),
                    DataHelper.GetParameter("MndNr", cargo.MndNr),
                    DataHelper.GetParameter("UkeNr", cargo.UkeNr),
                    DataHelper.GetParameter("UkedagNr", cargo.UkedagNr),
                    DataHelper.GetParameter("DagNr", cargo.DagNr),
                    DataHelper.GetParameter("HellType", cargo.HellType),
                    DataHelper.GetParameter("DatoNavn", cargo.DatoNavn),
                    DataHelper.GetParameter("Dato", cargo.Dato)
                };
                if (transaction == null)
                    dr = dataHelper.ExecuteReader(CommandType.Text, sql, parameters);
                else
                    dr = dataHelper.ExecuteReader(transaction, CommandType.Text, sql, parameters);
            }
            finally
            {
                dr?.Close();
            }

            Log.TraceExit();
        }
    }
}
