using System;
using System.Collections.Generic;
using System.Data;
using SupportLibrary.Logging;
using Calmeria.Cargo;
using SupportLibrary.Data;
using Calmeria.DataAccess.Felles;
using System.Data.Common;

using Calmeria.Cargo.Felles;
using Calmeria.Cargo.Kalender;
using SupportLibrary.Exceptions;
using Calmeria.DataAccess.Shared;
using System.Linq;
using System.Text;
using SupportLibrary;
using SupportLibrary.SupportLib;
using SupportLibrary.Extensions;

namespace Calmeria.DataAccess.Kalender
{
    /// <summary>
    /// Reads and writes calendar data: kalender rows, per-date kalender_data rows, kal_syklus cycle
    /// rows, calendar_cycle_hours, calendar series with their user links, ansatt_kalender
    /// assignments and aarskal. Each public method gets a helper from
    /// DataHelper.GetDataHelperObject and builds SQL text with placeholders from
    /// DataHelper.GetParameterName. It runs the command without a transaction when the transaction
    /// argument is null, or inside the given one otherwise. That lets callers group several calls,
    /// such as deleting and re-saving a calendar's rows, into one unit. The class has no instance
    /// fields, so nothing carries over between calls.
    /// </summary>
    public class KalenderSqlDB : AbstractDataAccess
    {
        /// <summary>
        /// Static and shared by all instances; most methods bracket their work with TraceEntry and
        /// TraceExit on this logger, and several log failures through TraceCatch before rethrowing.
        /// </summary>
        private static readonly ITraceLog Log = LogHelper.GetTraceLogger(typeof(KalenderSqlDB));

        /// <summary>
        /// Only traces entry and exit; with no per-instance state, one instance can serve any
        /// number of calls.
        /// </summary>
        public KalenderSqlDB()
        {
            Log.TraceEntry();
            Log.TraceExit();
        }

        /// <summary>
        /// List calendar data for a set of calendars for a specific date. This data is only retrieved if it exists on the database for a certain date and a certain calendar.
        /// In other words - this function does NOT ensure that there will be data on the list for all calendars.
        /// </summary>
        public List<KalenderDataCargo> GetCalendarDataForCalendarsInListOnDate(List<int> calendarNumberList, DateTime date, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { calendarNumberList, date, transaction });
            List<KalenderDataCargo> calendarDataList = new List<KalenderDataCargo>();

            // A null or empty list returns the empty result at once, before any SQL is built,
            // because an IN clause with no values is not valid SQL.
            if (calendarNumberList == null || calendarNumberList.Count == 0)
            {
                Log.TraceExit(calendarDataList);
                return calendarDataList;
            }

            IDataReader reader = null;
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            // {0} is filled below with the expanded IN expression, while the date is bound as a
            // parameter. GetParameter later binds a value under the same name that
            // GetParameterName put into the text, so the two names must stay identical.
            string commandText = "SELECT * FROM kalender_data WHERE ({0}) AND dato = " + DataHelper.GetParameterName("date");

            try
            {
                IDataParameter[] parameters = new IDataParameter[1];
                parameters[0] = DataHelper.GetParameter("date", date);

                // The inner template keeps its own {0} for ExpandInClause to fill from the
                // numbers, and its result replaces the outer {0} inside parentheses so the AND
                // applies to the whole IN expression. Example: numbers 3 and 7 select rows whose
                // kalender_nr is 3 or 7 and whose dato equals date.
                string inPart = SQLHelper.ExpandInClause("kalender_nr IN ({0})", calendarNumberList);
                string sqlWithInParts = String.Format(commandText, inPart);

                // With a null transaction the overload without one is used; otherwise the query
                // runs inside the caller's transaction and sees the changes made earlier in it.
                reader = transaction == null ?
                    dataHelper.ExecuteReader(CommandType.Text, sqlWithInParts, parameters) : dataHelper.ExecuteReader(transaction, CommandType.Text, sqlWithInParts, parameters);

                // Each row becomes one cargo. A calendar with no row on that date adds nothing, so
                // the result can be shorter than the input list, and a calendar with several rows
                // on the date adds each of them.
                while (reader.Read())
                {
                    KalenderDataReader kdr = new KalenderDataReader(reader);
                    KalenderDataCargo cargo = new KalenderDataCargo(kdr.KalenderNr, kdr.Dato, kdr.KalenderDataTid, kdr.MSkjemaNr, kdr.PSkjemaNr);
                    calendarDataList.Add(cargo);
                }
            }
            catch (Exception e)
            {
                // Any failure, database or not, is wrapped in CouldNotFetchDataException with the
                // original kept as inner exception; the finally block still closes the reader.
                throw new CouldNotFetchDataException("Failure fetching calendar data for list of calendars on date", e);
            }
            finally
            {
                // Runs on success and on failure; reader is still null when ExecuteReader itself
                // threw, hence the check.
                if (reader != null)
                    reader.Close();
            }

            Log.TraceExit(calendarDataList);
            return calendarDataList;
        }

        public GeneriskIdOgVerdiListe<int, string> ListKalender(ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { transaction });
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataReader reader = null;
            Dictionary<int, string> ret = new Dictionary<int, string>();
            // The Id and Navn aliases match the Id and Navn properties read through IdOgNavnReader
            // below; ListKalenderSeriesByBruker uses the same aliases with the same reader type.
            string currentSql = "Select kalender_nr Id,kalender_navn Navn from kalender ORDER BY kalender_nr";

            try
            {
                if (transaction == null)
                {
                    reader = dataHelper.ExecuteReader(CommandType.Text, currentSql);
                }
                else
                {
                    reader = dataHelper.ExecuteReader(transaction, CommandType.Text, currentSql);
                }

                // Built once before the loop; its properties are read after each Read call, so
                // every pass sees the row the underlying reader has just moved to.
                IdOgNavnReader idOgNavnReader = new IdOgNavnReader(reader);

                // Rows come ordered by kalender_nr into a dictionary keyed by number.
                // Dictionary.Add throws ArgumentException on a repeated key, and since this method
                // has only a finally block, that or any database error reaches the caller
                // unwrapped.
                while (reader.Read())
                {
                    ret.Add(idOgNavnReader.Id, idOgNavnReader.Navn);
                }
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }

            // An empty kalender table yields an empty wrapper, not null.
            GeneriskIdOgVerdiListe<int, string> niceList = (new GeneriskIdOgVerdiListe<int, string>(ret));
            Log.TraceExit(niceList);
            return niceList;
        }

        public GeneriskIdOgCargoListe<int, KalenderCargo> ListCalenderCargos(ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { transaction });
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataReader reader = null;
            Dictionary<int, KalenderCargo> ret = new Dictionary<int, KalenderCargo>();
            // With SELECT *, the columns are whatever kalender holds; KalenderReader picks out the
            // fourteen values the cargo needs.
            string currentSql = "Select * from kalender ORDER BY kalender_nr";

            try
            {
                if (transaction == null)
                {
                    reader = dataHelper.ExecuteReader(CommandType.Text, currentSql);
                }
                else
                {
                    reader = dataHelper.ExecuteReader(transaction, CommandType.Text, currentSql);
                }

                KalenderReader kalReader = new KalenderReader(reader);

                while (reader.Read())
                {
                    // The fourteen values are passed by position, so their order must match the
                    // KalenderCargo constructor. GetKalender and ListCalenderCargoSeriesByBruker
                    // repeat the same list and must be changed in step with it.
                    KalenderCargo cargo = new KalenderCargo(kalReader.KalenderNr,
                                                            kalReader.KalenderNavn,
                                                            kalReader.KalMedHelligdager,
                                                            kalReader.KalAutogenerering,
                                                            kalReader.KalSyklus,
                                                            kalReader.KalSommerFomDag,
                                                            kalReader.KalSommerFomMnd,
                                                            kalReader.KalSommerTomDag,
                                                            kalReader.KalSommerTomMnd,
                                                            kalReader.HellProfilNr,
                                                            kalReader.KalStartDato,
                                                            kalReader.HellProfilSkiftNr,
                                                            kalReader.FerieFaktor,
                                                            kalReader.AmlSetupId
                                                           );
                    // Keyed by cargo.KalenderNr; a repeated number would make Dictionary.Add
                    // throw, and the exception propagates unwrapped.
                    ret.Add(cargo.KalenderNr, cargo);
                }
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }

            // No rows gives an empty wrapper rather than null.
            GeneriskIdOgCargoListe<int, KalenderCargo> niceList = (new GeneriskIdOgCargoListe<int, KalenderCargo>(ret, false));
            Log.TraceExit(niceList);
            return niceList;
        }

        public KalenderCargo GetKalender(int kalenderNr, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { kalenderNr, transaction });
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataReader reader = null;
            KalenderCargo cargo = null;
            // The calendar number is bound as a parameter under the name kalenderNr, the same name
            // used with GetParameter below.
            string command_sql = "select * from kalender where kalender_nr=" + DataHelper.GetParameterName("kalenderNr");

            try
            {
                IDataParameter[] parameters = new IDataParameter[1];
                parameters[0] = DataHelper.GetParameter("kalenderNr", kalenderNr);

                if (transaction == null)
                {
                    reader = dataHelper.ExecuteReader(CommandType.Text, command_sql, parameters);
                }
                else
                {
                    reader = dataHelper.ExecuteReader(transaction, CommandType.Text, command_sql, parameters);
                }

                // Only the first row is read. When no calendar has this number, cargo stays null
                // and null is returned, so callers must test the result before use.
                if (reader.Read())
                {
                    // Created only after a row exists, unlike the list methods, which build their
                    // reader wrapper before the loop.
                    KalenderReader kalenderReader = new KalenderReader(reader);

                    cargo = new KalenderCargo(kalenderReader.KalenderNr,
                                              kalenderReader.KalenderNavn,
                                              kalenderReader.KalMedHelligdager,
                                              kalenderReader.KalAutogenerering,
                                              kalenderReader.KalSyklus,
                                              kalenderReader.KalSommerFomDag,
                                              kalenderReader.KalSommerFomMnd,
                                              kalenderReader.KalSommerTomDag,
                                              kalenderReader.KalSommerTomMnd,
                                              kalenderReader.HellProfilNr,
                                              kalenderReader.KalStartDato,
                                              kalenderReader.HellProfilSkiftNr,
                                              kalenderReader.FerieFaktor,
                                              kalenderReader.AmlSetupId
                                             );
                }
            }
            catch (DbException dbe)
            {
                // A database error is rethrown with the provider's message appended to the text
                // and no inner exception; any other error keeps the original as inner exception.
                // In both cases the finally block closes the reader.
                throw new CouldNotFetchDataException("Select kalender details Failed " + dbe.Message);
            }
            catch (Exception e)
            {
                throw new CouldNotFetchDataException("Error while selecting kalender details: ", e);
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }

            Log.TraceExit(cargo);
            return cargo;
        }

        public List<KalSyklusCargo> GetKalenderCycle(int kalenderNr, int summerCycle, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { kalenderNr, summerCycle, transaction });
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataReader reader = null;
            List<KalSyklusCargo> cargos = new List<KalSyklusCargo>();
            // Selects one calendar's cycle rows for one kal_syklus_sommertid value. ORDER BY
            // kal_syklus_dag_nummer makes list positions follow the day number in the cycle.
            // Example: rows stored as day 2 and then day 1 come back as day 1, day 2.
            string command_sql = "select * from kal_syklus where kalender_nr=" + DataHelper.GetParameterName("kalenderNr")
                                 + " And kal_syklus_sommertid=" + DataHelper.GetParameterName("summerCycle")
                                 + " ORDER BY kal_syklus_dag_nummer";
            try
            {
                // Two parameters, each bound under the name its placeholder uses in the text.
                IDataParameter[] parameters = new IDataParameter[2];
                parameters[0] = DataHelper.GetParameter("kalenderNr", kalenderNr);
                parameters[1] = DataHelper.GetParameter("summerCycle", summerCycle);


                if (transaction == null)
                {
                    reader = dataHelper.ExecuteReader(CommandType.Text, command_sql, parameters);
                }
                else
                {
                    reader = dataHelper.ExecuteReader(transaction, CommandType.Text, command_sql, parameters);
                }

                KalSyklusReader kalSyklusReader = new KalSyklusReader(reader);

                while (reader.Read())
                {
                    // One KalSyklusCargo per row, built from six positional values. A calendar
                    // with no rows for that flag gives an empty list, not null.
                    cargos.Add(new KalSyklusCargo(kalSyklusReader.KalenderNr,
                                                  kalSyklusReader.KalSyklusDagNummer,
                                                  kalSyklusReader.KalSyklusTid,
                                                  kalSyklusReader.KalSyklusSommertid,
                                                  kalSyklusReader.SkjemaNr,
                                                  kalSyklusReader.SkjemaNrProd
                                                 ));
                }
            }
            catch (DbException dbe)
            {
                throw new CouldNotFetchDataException("Select Kalender Cycles details Failed " + dbe.Message);
            }
            catch (Exception e)
            {
                throw new CouldNotFetchDataException("Error while selecting Kalender Cycles details: ", e);
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }

            return cargos;
        }

        public void DeleteCalendarCycleHours(int calendarNr, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { calendarNr, transaction });
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataReader reader = null;

            // Removes every calendar_cycle_hours row of the calendar. Deleting when no row exists
            // is not an error and changes nothing.
            string sql = "DELETE FROM calendar_cycle_hours" + 
                         " WHERE calendar_nr = " + DataHelper.GetParameterName("calendarNr");

            try
            {
                IDataParameter[] parameters = new IDataParameter[1];
                parameters[0] = DataHelper.GetParameter("calendarNr", calendarNr);

                if (transaction == null)
                {
                    dataHelper.ExecuteNonQuery(CommandType.Text, sql, parameters);
                }
                else
                {
                    dataHelper.ExecuteNonQuery(transaction, CommandType.Text, sql, parameters);
                }

                Log.TraceExit();
            }
            catch (Exception e)
            {
                // The failure is logged and the same exception rethrown with throw;, keeping its
                // stack trace. The methods that wrap errors in CouldNotFetchDataException behave
                // differently.
                Log.TraceCatch("Failed deleting cycle hours for calendar",e);
                throw;
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }
        }

        public void SaveCalendarCycleHours(int calendarNr, CycleWorkHours cycleHours, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { calendarNr, cycleHours, transaction });
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataReader reader = null;

            // Inserts one row per call and never removes an existing one. GetCalendarCycleHours
            // reads only the first row returned for a calendar, so replacing values needs
            // DeleteCalendarCycleHours first, best in the same transaction so a failure cannot
            // leave the calendar without its row.
            string sql = "INSERT INTO calendar_cycle_hours (" +
                         "calendar_nr, position_in_percent, full_time_week_hours, " +
                         "tolerance, avg_cycle_hours) VALUES (" +
                         DataHelper.GetParameterName("calendarNr") + ", " + DataHelper.GetParameterName("PositionInPercent") + ", " + DataHelper.GetParameterName("FullTimeWeekHours") + ", " +
                         DataHelper.GetParameterName("Tolerance") + ", " + DataHelper.GetParameterName("CalculatedAvgHoursFromCycle") + ")";
            try
            {
                // Five values, bound by the names used in the INSERT text. The four doubles from
                // cycleHours pass through DoubleMinOr0ToDBNull before binding. A null cycleHours
                // throws NullReferenceException here, which the catch block logs and rethrows.
                List<IDataParameter> parameters = new List<IDataParameter>()
                {
                    DataHelper.GetParameter("calendarNr", calendarNr),
                    DataHelper.GetParameter("PositionInPercent", DataHelper.DoubleMinOr0ToDBNull(cycleHours.PositionInPercent)),
                    DataHelper.GetParameter("FullTimeWeekHours", DataHelper.DoubleMinOr0ToDBNull(cycleHours.FullTimeWeekHours)),
                    DataHelper.GetParameter("Tolerance", DataHelper.DoubleMinOr0ToDBNull(cycleHours.Tolerance)),
                    DataHelper.GetParameter("CalculatedAvgHoursFromCycle", DataHelper.DoubleMinOr0ToDBNull(cycleHours.CalculatedAvgHoursFromCycle)),


                };

                // ToArray turns the list into the array that the ExecuteNonQuery overloads take.
                if (transaction == null)
                {
                    dataHelper.ExecuteNonQuery(CommandType.Text, sql, parameters.ToArray());
                }
                else
                {
                    dataHelper.ExecuteNonQuery(transaction, CommandType.Text, sql, parameters.ToArray());
                }

                Log.TraceExit();
            }
            catch (Exception e)
            {
                Log.TraceCatch("Failed saving cycle hours for calendar", e);
                throw;
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }
        }

        public CycleWorkHours GetCalendarCycleHours(int calendarNr, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { calendarNr, transaction });
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataReader reader = null;

            // The columns are listed explicitly because they are read by ordinal below: 0
            // position_in_percent, 1 full_time_week_hours, 2 tolerance, 3 avg_cycle_hours.
            // Reordering the SELECT changes which property receives which value.
            string sql = "SELECT position_in_percent, full_time_week_hours, tolerance, avg_cycle_hours" + 
                         " FROM calendar_cycle_hours" + 
                         " WHERE calendar_nr = " + DataHelper.GetParameterName("calendarNr");
            try
            {
                IDataParameter[] parameters = new IDataParameter[1];
                parameters[0] = DataHelper.GetParameter("calendarNr", calendarNr);

                if (transaction == null)
                {
                    reader = dataHelper.ExecuteReader(CommandType.Text, sql, parameters);
                }
                else
                {
                    reader = dataHelper.ExecuteReader(transaction, CommandType.Text, sql, parameters);
                }

                // Stays null when the calendar has no row, and that null is what the method
                // returns.
                CycleWorkHours retVal = null;

                // Only the first row is used, and any further rows for the calendar are ignored.
                // Each of the four columns passes through Null2doubleZero before being assigned to
                // the matching property.
                if (reader.Read())
                {
                    double pos = DataHelper.Null2doubleZero(reader[0]);
                    double fullTimeHours = DataHelper.Null2doubleZero(reader[1]);
                    double tol = DataHelper.Null2doubleZero(reader[2]);
                    double calculatedHoursFromCycle = DataHelper.Null2doubleZero(reader[3]);

                    retVal = new CycleWorkHours()
                    {
                        FullTimeWeekHours = fullTimeHours,
                        PositionInPercent =  pos,
                        Tolerance = tol,
                        CalculatedAvgHoursFromCycle = calculatedHoursFromCycle
                    };
                }

                // Tracing and the return happen inside the try, so the finally block closes the
                // reader after the result is built.
                Log.TraceExit(retVal);
                return retVal;
            }
            catch (Exception e)
            {
                Log.TraceCatch("Failed reading cycle hours for calendar", e);
                throw;
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }
        }

        public List<KalenderDataCargo> ListKalenderData(int kalenderNr, int year, DateTime startDate, DateTime endDate, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { kalenderNr, year, startDate, endDate, transaction });
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataReader reader = null;
            List<KalenderDataCargo> cargos = new List<KalenderDataCargo>();
            // BETWEEN includes both bounds, so rows dated exactly on startDate or endDate are
            // returned. Example: bounds on the first and last day of a month return the calendar's
            // rows for every day of that month.
            string command_sql = "select * from kalender_data where kalender_nr=" + DataHelper.GetParameterName("kalenderNr") +
                                 " and dato BETWEEN " + DataHelper.GetParameterName("startDate") +
                                 " and " + DataHelper.GetParameterName("endDate");
            try
            {
                IDataParameter[] parameters = new IDataParameter[3];
                parameters[0] = DataHelper.GetParameter("kalenderNr", kalenderNr);
                // Both bounds pass through EmptyDateTime2Null1900 before binding, unlike
                // GetCalendarDataForCalendarsInListOnDate and ListAllKalenderData, which bind
                // their dates unchanged.
                parameters[1] = DataHelper.GetParameter("startDate", DataHelper.EmptyDateTime2Null1900(startDate));
                parameters[2] = DataHelper.GetParameter("endDate", DataHelper.EmptyDateTime2Null1900(endDate));

                if (transaction == null)
                {
                    reader = dataHelper.ExecuteReader(CommandType.Text, command_sql, parameters);
                }
                else
                {
                    reader = dataHelper.ExecuteReader(transaction, CommandType.Text, command_sql, parameters);
                }

                KalenderDataReader kalenderDataReader = new KalenderDataReader(reader);

                while (reader.Read())
                {
                    // No ORDER BY is given, so list order is whatever the database returns.
                    // ListAllKalenderData and ListCalenderDataForCalendarsInDateRange sort by
                    // kalender_nr, dato and kalender_data_tid when order matters.
                    KalenderDataCargo cargo = new KalenderDataCargo(kalenderDataReader.KalenderNr,
                                                                    kalenderDataReader.Dato,
                                                                    kalenderDataReader.KalenderDataTid,
                                                                    kalenderDataReader.MSkjemaNr,
                                                                    kalenderDataReader.PSkjemaNr
                                                                   );
                    cargos.Add(cargo);
                }
            }
            catch (DbException dbe)
            {
                throw new CouldNotFetchDataException("List KalenderData Failed " + dbe.Message);
            }
            catch (Exception e)
            {
                throw new CouldNotFetchDataException("Error while retreiving KalenderData details: ", e);
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }

            Log.TraceExit(cargos);
            return cargos;
        }

        public void SaveNewCalendarData(List<KalenderDataCargo> cargos, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { cargos, transaction });
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataReader reader = null;
            StringBuilder valueString = new StringBuilder("");
            string prefix = "";
            // A single INSERT ... SELECT over a VALUES table constructor carries every row, so the
            // batch goes in as one statement that succeeds or fails as a whole. The alias sub(...)
            // names the five derived columns in the same order as the insert column list.
            string commandSql = @"
        INSERT INTO kalender_data (kalender_nr, dato, kalender_data_tid, skjema_nr, skjema_nr_prod)
            SELECT * FROM (VALUES {0}) sub(kalender_nr, dato, kalender_data_tid, skjema_nr, skjema_nr_prod)";

            try
            {
                // Builds the row tuples in list order. prefix is empty before the first tuple and
                // a comma after it, so two cargos give (a,b,c,d,e),(f,g,h,i,j) with no leading or
                // trailing comma.
                cargos.ForEach(cargo =>
                {
                    int kalNr = cargo.KalenderNr;
                    // These values are written into the SQL text rather than bound as parameters.
                    // Both dates are turned into text by DateTime2dbDateTimeStringFormat, and the
                    // three integers are formatted by String.Format.
                    string datoString = DataHelper.DateTime2dbDateTimeStringFormat(cargo.Dato);
                    string kalDataTidString = DataHelper.DateTime2dbDateTimeStringFormat(cargo.KalenderDataTid);
                    int mSkjemaNr = cargo.MSkjemaNr;
                    int pSkjemaNr = cargo.PSkjemaNr;

                    string rowValue = String.Format("{0},{1},{2},{3},{4}", kalNr, datoString, kalDataTidString, mSkjemaNr, pSkjemaNr);
                    valueString.Append(prefix + '(' + rowValue + ')');
                    prefix = ",";
                });

                // The joined tuples replace {0}. An empty cargos list would leave VALUES () in the
                // text, which is not a valid row list, so at least one cargo is needed; a null
                // list throws at ForEach, before any SQL runs.
                string executableSqlValue = String.Format(commandSql, valueString);
                if (transaction == null)
                {
                    dataHelper.ExecuteNonQuery(CommandType.Text, executableSqlValue);
                }
                else
                {
                    dataHelper.ExecuteNonQuery(transaction, CommandType.Text, executableSqlValue);
                }

                Log.TraceExit();
            }
            catch (DbException dbe)
            {
                // As in NewKalender, write errors are also wrapped in CouldNotFetchDataException.
                // Database errors keep only their message text, and other errors are kept as inner
                // exception.
                throw new CouldNotFetchDataException("Insert KalenderData Failed " + dbe.Message);
            }
            catch (Exception e)
            {
                throw new CouldNotFetchDataException("Error while inserting KalenderData details: ", e);
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }
        }

        public void DeleteCalenderDataForYear(int kalenderNr, int year, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { kalenderNr, year, transaction });

            IDataHelper dataHelper = DataHelper.GetDataHelperObject();

            // The year becomes its first and last day at midnight: year Y gives 1 January Y
            // through 31 December Y. A year outside 1 to 9999 makes the DateTime constructor throw
            // ArgumentOutOfRangeException before any SQL runs, outside the try, so TraceCatch does
            // not log it.
            DateTime lastDateOfYear = new DateTime(year, 12, 31);
            DateTime firstDateOfYear = new DateTime(year, 1, 1);

            // Built before the try, like the dates. kalenderNr passes through IntMin2inull and
            // both dates through EmptyDateTime2Null1900, matching ListKalenderData.
            IDataParameter[] parameters = 
            {
                DataHelper.GetParameter("kalenderNr", DataHelper.IntMin2inull(kalenderNr)),
                DataHelper.GetParameter("startDate", DataHelper.EmptyDateTime2Null1900(firstDateOfYear)),
                DataHelper.GetParameter("endDate", DataHelper.EmptyDateTime2Null1900(lastDateOfYear))
            };

            // Removes only that year's kalender_data rows for the calendar and leaves other years
            // alone; DeleteCalenderData removes every year.
            string sql = "DELETE FROM kalender_data WHERE kalender_nr = " + DataHelper.GetParameterName("kalenderNr")
                         + " AND dato BETWEEN " + DataHelper.GetParameterName("startDate") + " AND " + DataHelper.GetParameterName("endDate");
            try
            {
                if (transaction == null)
                {
                    dataHelper.ExecuteNonQuery(CommandType.Text, sql, parameters);
                }
                else
                {
                    dataHelper.ExecuteNonQuery(transaction, CommandType.Text, sql, parameters);
                }
            }
            catch (Exception e)
            {
                // Logs the calendar and year with the exception, then rethrows the original
                // unchanged.
                Log.TraceCatch(String.Format("Error deleting calendar {0} for year {1}", kalenderNr, year), e);
                throw;
            }

            Log.TraceExit();
        }

        public void DeleteCalenderData(int kalenderNr, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { kalenderNr, transaction });
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            // Deletes every kalender_data row of the calendar, whatever its date.
            string sql = "DELETE FROM kalender_data WHERE kalender_nr=" + DataHelper.GetParameterName("kalenderNr");

            try
            {
                IDataParameter[] parameters = new IDataParameter[1];
                parameters[0] = DataHelper.GetParameter("kalenderNr", DataHelper.IntMin2inull(kalenderNr));

                if (transaction == null)
                {
                    dataHelper.ExecuteNonQuery(CommandType.Text, sql, parameters);
                }
                else
                {
                    dataHelper.ExecuteNonQuery(transaction, CommandType.Text, sql, parameters);
                }
            }
            catch (DbException dbe)
            {
                throw new CouldNotFetchDataException("Delete kalender data Failed." + dbe.Message);
            }
            catch (Exception e)
            {
                throw new CouldNotFetchDataException("Error while deleting kalender data :", e);
            }

            Log.TraceExit();
        }

        public void DeleteCalenderCycle(int calendarId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { calendarId, transaction });

            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            // Removes the calendar's kal_syklus rows for every kal_syklus_sommertid value.
            // SaveCalendarCyclesInList only inserts, so rewriting a cycle needs this delete before
            // it.
            string sql = "DELETE FROM kal_syklus WHERE kalender_nr = " + DataHelper.GetParameterName("calendarId");

            try
            {
                IDataParameter[] parameters = new IDataParameter[1];
                parameters[0] = DataHelper.GetParameter("calendarId", DataHelper.IntMin2inull(calendarId));

                if (transaction == null)
                {
                    dataHelper.ExecuteNonQuery(CommandType.Text, sql, parameters);
                }
                else
                {
                    dataHelper.ExecuteNonQuery(transaction, CommandType.Text, sql, parameters);
                }
                Log.TraceExit();
            }
            catch (Exception e)
            {
                // Logged and rethrown unchanged; TraceExit is reached only on success.
                Log.TraceCatch(e);
                throw;
            }
        }

        public void DeleteCalender(int kalenderNr, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { kalenderNr, transaction });
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            // Deletes only the kalender row. Rows in kalender_data, kal_syklus and
            // calendar_cycle_hours are removed by their own methods in this class, and whether the
            // database accepts this delete while such rows remain depends on its constraints.
            string sql = "DELETE FROM kalender WHERE kalender_nr=" + DataHelper.GetParameterName("kalenderNr");

            try
            {
                IDataParameter[] parameters = new IDataParameter[1];
                parameters[0] = DataHelper.GetParameter("kalenderNr", DataHelper.IntMin2inull(kalenderNr));

                if (transaction == null)
                {
                    dataHelper.ExecuteNonQuery(CommandType.Text, sql, parameters);
                }
                else
                {
                    dataHelper.ExecuteNonQuery(transaction, CommandType.Text, sql, parameters);
                }
            }
            catch (DbException dbe)
            {
                throw new CouldNotFetchDataException("Delete kalender  Failed." + dbe.Message);
            }
            catch (Exception e)
            {
                throw new CouldNotFetchDataException("Error while deleting kalender  :", e);
            }

            Log.TraceExit();

        }

        public List<long> ListAllEmployeesForCalendars(List<int> calendarNrList, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { calendarNrList, transaction });
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataReader reader = null;
            List<long> employeeList = new List<long>();
            // Calendar numbers are written into the text by Hjelper.ReturnerListeSomCSV rather
            // than bound as parameters. DISTINCT returns each ansatt_nr once, even when it is
            // linked to several of the calendars.
            string sql = String.Format("SELECT DISTINCT ansatt_nr FROM ansatt_kalender WHERE kalender_nr IN ({0})", Calmeria.Cargo.Kalender.Hjelper.ReturnerListeSomCSV(calendarNrList));

            // With an empty list the query is not run and an empty list is returned.
            if (calendarNrList.Count > 0)
            {
                try
                {
                    if (transaction == null)
                    {
                        reader = dataHelper.ExecuteReader(CommandType.Text, sql);
                    }
                    else
                    {
                        reader = dataHelper.ExecuteReader(transaction, CommandType.Text, sql);
                    }
                    while (reader.Read())
                    {
                        // Convert.ToInt64 accepts whichever numeric type the provider returns for
                        // ansatt_nr; a database null here would throw InvalidCastException.
                        employeeList.Add(System.Convert.ToInt64(reader[0]));
                    }
                }
                finally
                {
                    if (reader != null)
                    {
                        reader.Close();
                    }
                }
            }

            Log.TraceExit(employeeList);
            return employeeList;
        }

        public List<int> ListAllCalendarsInUseForCalendarSeries(List<int> calendarNrList, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { calendarNrList, transaction });
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataReader reader = null;
            List<int> userList = new List<int>();

            // Returns the subset of the given calendar numbers that appear in ansatt_kalender,
            // each once, leaving out numbers with no assignment. Example: input 1, 2, 3 where only
            // 2 has rows gives [2].
            StringBuilder sql = new StringBuilder("SELECT DISTINCT kalender_nr FROM ansatt_kalender WHERE (");
            // The expanded IN expression goes inside the parenthesis opened in the SELECT text,
            // which the next Append closes.
            string inStatement = SQLHelper.ExpandInClause(" kalender_nr IN ({0})", calendarNrList);
            sql.Append(inStatement);
            sql.Append(")");


            // An empty list skips the query and returns an empty list, even though the text has
            // already been built.
            if (calendarNrList.Count > 0)
            {
                try
                {
                    if (transaction == null)
                    {
                        reader = dataHelper.ExecuteReader(CommandType.Text, sql.ToString());
                    }
                    else
                    {
                        reader = dataHelper.ExecuteReader(transaction, CommandType.Text, sql.ToString());
                    }
                    while (reader.Read())
                    {
                        userList.Add(System.Convert.ToInt32(reader[0]));
                    }
                }
                finally
                {
                    if (reader != null)
                    {
                        reader.Close();
                    }
                }
            }

            Log.TraceExit(userList);
            return userList;
        }

        public void SaveCalendarCyclesInList(List<KalSyklusCargo> cycleCargos, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { cycleCargos, transaction });
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();

            try
            {
                // BatchInsert, from the base class, receives the column list, the cargos, a
                // selector, the value 8 and the transaction. The selector must return exactly six
                // values in column order: calendar number, cycle day, time through
                // DateTime2dbDateTimeFormat, the sommertid value, and both skjema numbers through
                // IntMin2inull. Adding a column means changing both the text and the selector.
                BatchInsert<KalSyklusCargo>(
                    "INSERT INTO kal_syklus (" +
                           "kalender_nr, kal_syklus_dag_nummer, kal_syklus_tid, kal_syklus_sommertid, skjema_nr, skjema_nr_prod)",
                    cycleCargos, cycle =>
                       new List<object>()
                       {
                           cycle.KalenderNr,
                           cycle.CycleDayNumber,
                           DataHelper.DateTime2dbDateTimeFormat(cycle.KalSyklusTid),
                           cycle.KalSyklusSommertid,
                           DataHelper.IntMin2inull(cycle.SkjemaNr),
                           DataHelper.IntMin2inull(cycle.SkjemaNrProd)
                       }, 8, transaction);


                Log.TraceExit();
            }
            catch (Exception e)
            {
                Log.TraceCatch(e);
                throw;
            }
        }


        public void NewKalender(KalenderCargo cargo, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { cargo, transaction });

            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataReader reader = null;

            // Inserts one kalender row with an explicit kalender_nr, so the caller chooses the
            // number. CheckIfCalendarIDIsInUse and CheckIfCalendarNameIsInUse can test for clashes
            // first. The cargo's NrOfWeeksInCycle is stored in the number_of_weeks column.
            string insertString =

                  " INSERT INTO kalender (kalender_nr,kalender_navn,kal_med_helligdager,kal_autogenerering,number_of_weeks,kal_sommer_fom_dag,kal_sommer_fom_mnd,"
                + "kal_sommer_tom_dag,kal_sommer_tom_mnd,hell_profil_nr,kal_start_dato,hell_profil_skift_nr,ferie_faktor, aml_setup_id) VALUES"
                + " (" + DataHelper.GetParameterName("KalenderNr")
                + "," + DataHelper.GetParameterName("KalenderNavn")
                + "," + DataHelper.GetParameterName("KalMedHelligdager")
                + "," + DataHelper.GetParameterName("KalAutogenerering")
                + "," + DataHelper.GetParameterName("NrOfWeeksInCycle")
                + "," + DataHelper.GetParameterName("KalSommerFomDag")
                + "," + DataHelper.GetParameterName("KalSommerFomMnd")
                + "," + DataHelper.GetParameterName("KalSommerTomDag")
                + "," + DataHelper.GetParameterName("KalSommerTomMnd")
                + "," + DataHelper.GetParameterName("HellProfilNr")
                + "," + DataHelper.GetParameterName("KalStartDato")
                + "," + DataHelper.GetParameterName("HellProfilSkiftNr")
                + "," + DataHelper.GetParameterName("FerieFaktor")
                + "," + DataHelper.GetParameterName("AmlSetupId")

                    + ")";

            try
            {
                // One parameter per column, each bound under the name used in the text. KalenderNr
                // and KalenderNavn go in as given. The other integers pass through IntMin2inull,
                // FerieFaktor through DecimalMin2dcnull, AmlSetupId through NullableInt2Null and
                // KalStartDato through DateTime2dbDateTimeFormat.
                IDataParameter[] parameters = new IDataParameter[14];
                parameters[0] = DataHelper.GetParameter("KalenderNr", cargo.KalenderNr);
                parameters[1] = DataHelper.GetParameter("KalenderNavn", cargo.KalenderNavn);
                parameters[2] = DataHelper.GetParameter("KalMedHelligdager", DataHelper.IntMin2inull(cargo.KalMedHelligdager));
                parameters[3] = DataHelper.GetParameter("KalAutogenerering", DataHelper.IntMin2inull(cargo.KalAutogenerering));
                parameters[4] = DataHelper.GetParameter("NrOfWeeksInCycle", DataHelper.IntMin2inull(cargo.NrOfWeeksInCycle));
                parameters[5] = DataHelper.GetParameter("KalSommerFomDag", DataHelper.IntMin2inull(cargo.KalSommerFomDag));
                parameters[6] = DataHelper.GetParameter("KalSommerFomMnd", DataHelper.IntMin2inull(cargo.KalSommerFomMnd));
                parameters[7] = DataHelper.GetParameter("KalSommerTomDag", DataHelper.IntMin2inull(cargo.KalSommerTomDag));
                parameters[8] = DataHelper.GetParameter("KalSommerTomMnd", DataHelper.IntMin2inull(cargo.KalSommerTomMnd));
                parameters[9] = DataHelper.GetParameter("HellProfilNr", DataHelper.IntMin2inull(cargo.HellProfilNr));
                parameters[10] = DataHelper.GetParameter("KalStartDato", DataHelper.DateTime2dbDateTimeFormat(cargo.KalStartDato));
                parameters[11] = DataHelper.GetParameter("HellProfilSkiftNr", DataHelper.IntMin2inull(cargo.HellProfilSkiftNr));
                parameters[12] = DataHelper.GetParameter("FerieFaktor", DataHelper.DecimalMin2dcnull(cargo.FerieFaktor));
                parameters[13] = DataHelper.GetParameter("AmlSetupId", DataHelper.NullableInt2Null(cargo.AmlSetupId));


                if (transaction == null)
                {
                    dataHelper.ExecuteNonQuery(CommandType.Text, insertString, parameters);
                }
                else
                {
                    dataHelper.ExecuteNonQuery(transaction, CommandType.Text, insertString, parameters);
                }

            }
            catch (DbException dbe)
            {
                throw new CouldNotFetchDataException("Insert kalender details Failed " + dbe.Message);
            }
            catch (Exception e)
            {
                throw new CouldNotFetchDataException("Error while inserting the kalender details:", e);
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }

            Log.TraceExit();
        }

        public void UpdateKalender(KalenderCargo cargo, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { cargo, transaction });

            IDataHelper dataHelper = DataHelper.GetDataHelperObject();

            int recs;

            // Overwrites every column except kalender_nr, which appears only in the WHERE clause.
            // The cargo must therefore carry all values, not just the changed ones, because a
            // field left at its default is written too.
            string updateString =

              " UPDATE kalender SET kalender_navn=" + DataHelper.GetParameterName("KalenderNavn")
            + ", kal_med_helligdager=" + DataHelper.GetParameterName("KalMedHelligdager")
            + ", kal_autogenerering=" + DataHelper.GetParameterName("KalAutogenerering")
            + ", number_of_weeks=" + DataHelper.GetParameterName("NrOfWeeksInCycle")
            + ", kal_sommer_fom_dag=" + DataHelper.GetParameterName("KalSommerFomDag")
            + ", kal_sommer_fom_mnd=" + DataHelper.GetParameterName("KalSommerFomMnd")
            + ", kal_sommer_tom_dag=" + DataHelper.GetParameterName("KalSommerTomDag")
            + ", kal_sommer_tom_mnd=" + DataHelper.GetParameterName("KalSommerTomMnd")
            + ", hell_profil_nr=" + DataHelper.GetParameterName("HellProfilNr")
            + ", kal_start_dato=" + DataHelper.GetParameterName("KalStartDato")
            + ", hell_profil_skift_nr=" + DataHelper.GetParameterName("HellProfilSkiftNr")
            + ", ferie_faktor=" + DataHelper.GetParameterName("FerieFaktor")
            + ", aml_setup_id = " + DataHelper.GetParameterName("AmlSetupId")
            + " WHERE kalender_nr=" + DataHelper.GetParameterName("KalenderNr") + " ";


            try
            {
                // Differs from NewKalender in two conversions: the name passes through
                // EmptyString2Null and KalStartDato through EmptyDateTime2Null1900. KalenderNr is
                // bound last, under the name of the WHERE placeholder.
                IDataParameter[] parameters = new IDataParameter[14];
                parameters[0] = DataHelper.GetParameter("KalenderNavn", DataHelper.EmptyString2Null(cargo.KalenderNavn));
                parameters[1] = DataHelper.GetParameter("KalMedHelligdager", DataHelper.IntMin2inull(cargo.KalMedHelligdager));
                parameters[2] = DataHelper.GetParameter("KalAutogenerering", DataHelper.IntMin2inull(cargo.KalAutogenerering));
                parameters[3] = DataHelper.GetParameter("NrOfWeeksInCycle", DataHelper.IntMin2inull(cargo.NrOfWeeksInCycle));
                parameters[4] = DataHelper.GetParameter("KalSommerFomDag", DataHelper.IntMin2inull(cargo.KalSommerFomDag));
                parameters[5] = DataHelper.GetParameter("KalSommerFomMnd", DataHelper.IntMin2inull(cargo.KalSommerFomMnd));
                parameters[6] = DataHelper.GetParameter("KalSommerTomDag", DataHelper.IntMin2inull(cargo.KalSommerTomDag));
                parameters[7] = DataHelper.GetParameter("KalSommerTomMnd", DataHelper.IntMin2inull(cargo.KalSommerTomMnd));
                parameters[8] = DataHelper.GetParameter("HellProfilNr", DataHelper.IntMin2inull(cargo.HellProfilNr));
                parameters[9] = DataHelper.GetParameter("KalStartDato", DataHelper.EmptyDateTime2Null1900(cargo.KalStartDato));
                parameters[10] = DataHelper.GetParameter("HellProfilSkiftNr", DataHelper.IntMin2inull(cargo.HellProfilSkiftNr));
                parameters[11] = DataHelper.GetParameter("FerieFaktor", DataHelper.DecimalMin2dcnull(cargo.FerieFaktor));
                parameters[12] = DataHelper.GetParameter("AmlSetupId", DataHelper.NullableInt2Null(cargo.AmlSetupId));
                parameters[13] = DataHelper.GetParameter("KalenderNr", cargo.KalenderNr);


                // recs receives the number of rows changed; 0 means no calendar had that number,
                // which is not treated as an error.
                if (transaction == null)
                {
                    recs = dataHelper.ExecuteNonQuery(CommandType.Text, updateString, parameters);
                }
                else
                {
                    recs = dataHelper.ExecuteNonQuery(transaction, CommandType.Text, updateString, parameters);
                }
            }
            catch (DbException dbe)
            {
                throw new CouldNotFetchDataException("Update SickLeave CheckPoints Failed " + dbe.Message);
            }
            catch (Exception e)
            {
                throw new CouldNotFetchDataException("Error while updating SickLeave CheckPoints:", e);
            }

            // The row count is only traced, not returned, so a caller cannot tell from this method
            // whether any calendar was updated.
            Log.TraceExit(recs);
        }

        /// <summary>
        /// Method that lists the calendars within the calendar series the user has the rights to view
        /// </summary>
        /// <param name="brukerId"> bruker id </param>
        /// <returns>List of KalenderCargo </returns>
        public GeneriskIdOgCargoListe<int, KalenderCargo> ListCalenderCargoSeriesByBruker(string brukerId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { brukerId, transaction });
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataReader reader = null;
            Dictionary<int, KalenderCargo> ret = new Dictionary<int, KalenderCargo>();

            // Joins kalender with every calenderSeries row cs. Both ANY subqueries are correlated
            // to the same cs, so they yield that series' fromNr and toNr only when the user is
            // linked to it in BrukerCalenderSeries. A calendar qualifies when its number lies in
            // the range of at least one of the user's series. Example: with series 100 to 199
            // linked, calendar 150 is returned and 250 is not. ANY over an empty subquery is
            // false, so unlinked series add nothing.
            string currentSql = "SELECT DISTINCT kalender.* "
                              + "FROM kalender,calenderSeries cs "
                              + "WHERE kalender_nr>=any (SELECT cs.fromNr FROM BrukerCalenderSeries bcs WHERE bcs.calenderSeriesId=cs.calenderSeriesId AND brukerid=" + DataHelper.GetParameterName("brukerId") + ") "
                              + "AND kalender_nr<=any(select cs.toNr FROM BrukerCalenderSeries bcs WHERE bcs.calenderSeriesId=cs.calenderSeriesId AND brukerid=" + DataHelper.GetParameterName("brukerId1") + ") "
                              + "ORDER BY kalender_nr";

            try
            {
                // The same user id is bound twice, under one name for each subquery's placeholder.
                IDataParameter[] parameters = new IDataParameter[2];
                parameters[0] = DataHelper.GetParameter("brukerId", brukerId);
                parameters[1] = DataHelper.GetParameter("brukerId1", brukerId);

                if (transaction == null)
                {
                    reader = dataHelper.ExecuteReader(CommandType.Text, currentSql, parameters);
                }
                else
                {
                    reader = dataHelper.ExecuteReader(transaction, CommandType.Text, currentSql, parameters);
                }

                KalenderReader kalReader = new KalenderReader(reader);

                while (reader.Read())
                {
                    KalenderCargo cargo = new KalenderCargo(kalReader.KalenderNr,
                                                            kalReader.KalenderNavn,
                                                            kalReader.KalMedHelligdager,
                                                            kalReader.KalAutogenerering,
                                                            kalReader.KalSyklus,
                                                            kalReader.KalSommerFomDag,
                                                            kalReader.KalSommerFomMnd,
                                                            kalReader.KalSommerTomDag,
                                                            kalReader.KalSommerTomMnd,
                                                            kalReader.HellProfilNr,
                                                            kalReader.KalStartDato,
                                                            kalReader.HellProfilSkiftNr,
                                                            kalReader.FerieFaktor,
                                                            kalReader.AmlSetupId
                                                           );
                    // Keyed by number. DISTINCT over kalender.* keeps one row per calendar when
                    // several of the user's series overlap it, so Add sees each number once as
                    // long as kalender_nr is unique in kalender.
                    ret.Add(kalReader.KalenderNr, cargo);
                }


            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }

            GeneriskIdOgCargoListe<int, KalenderCargo> niceList = (new GeneriskIdOgCargoListe<int, KalenderCargo>(ret, false));
            Log.TraceExit(niceList);
            return niceList;
        }

        /// <summary>
        /// Method that lists the availiable series of calendars
        /// </summary>
        /// <param name="brukerId"> bruker id </param>
        /// <returns> list of series </returns>
        public GeneriskIdOgVerdiListe<int, string> ListKalenderSeriesByBruker(string brukerId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { brukerId, transaction });
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataReader reader = null;
            Dictionary<int, string> ret = new Dictionary<int, string>();

            // Applies the same series filter as ListCalenderCargoSeriesByBruker but returns only
            // calendar numbers and names, aliased Id and Navn, so the entries are calendars, not
            // series. A user with no links gets an empty list; CheckIfCalenderSeriesIsDefined
            // tells that case apart.
            string currentSql = "Select distinct kalender_nr Id,kalender_navn Navn from kalender,calenderSeries cs "
                                + "where kalender_nr >=any (select cs.fromNr from BrukerCalenderSeries bcs where bcs.calenderSeriesId = cs.calenderSeriesId and brukerid=" + DataHelper.GetParameterName("brukerId") + ") "
                                + "and kalender_nr <= any(select cs.toNr from BrukerCalenderSeries bcs where bcs.calenderSeriesId = cs.calenderSeriesId and brukerid=" + DataHelper.GetParameterName("brukerId1") + ") "
                                + "ORDER BY kalender_nr";

            try
            {
                IDataParameter[] parameters = new IDataParameter[2];
                parameters[0] = DataHelper.GetParameter("brukerId", brukerId);
                parameters[1] = DataHelper.GetParameter("brukerId1", brukerId);

                if (transaction == null)
                {
                    reader = dataHelper.ExecuteReader(CommandType.Text, currentSql, parameters);
                }
                else
                {
                    reader = dataHelper.ExecuteReader(transaction, CommandType.Text, currentSql, parameters);
                }

                IdOgNavnReader idOgNavnReader = new IdOgNavnReader(reader);

                while (reader.Read())
                {
                    ret.Add(idOgNavnReader.Id, idOgNavnReader.Navn);
                }
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }

            GeneriskIdOgVerdiListe<int, string> niceList = (new GeneriskIdOgVerdiListe<int, string>(ret));
            Log.TraceExit(niceList);
            return niceList;
        }

        /// <summary>
        /// This is a method used in several different flows to list all the availiable calendar series.
        /// </summary>
        /// <returns>All series of calendars</returns>
        public List<CalenderSeriesCargo> ListCalenderSeries(ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { transaction });
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataReader reader = null;
            List<CalenderSeriesCargo> cargos = new List<CalenderSeriesCargo>();

            // Every series row, with no filter and no ORDER BY, so order is whatever the database
            // returns.
            string sqlCommand = "select * from calenderSeries";

            try
            {
                if (transaction == null)
                {
                    reader = dataHelper.ExecuteReader(CommandType.Text, sqlCommand);
                }
                else
                {
                    reader = dataHelper.ExecuteReader(transaction, CommandType.Text, sqlCommand);
                }

                CalenderSeriesReader calenderSeriesReader = new CalenderSeriesReader(reader);

                while (reader.Read())
                {
                    // The id, description and both range ends are passed by position, in the order
                    // the CalenderSeriesCargo constructor takes them.
                    CalenderSeriesCargo cargo = new CalenderSeriesCargo(calenderSeriesReader.CalenderSeriesID,
                                                                        calenderSeriesReader.Description,
                                                                        calenderSeriesReader.FromNr,
                                                                        calenderSeriesReader.ToNr
                                                                        );
                    cargos.Add(cargo);
                }
            }

            catch (DbException dbe)
            {
                throw new CouldNotFetchDataException("List calender series Failed " + dbe.Message);
            }
            catch (Exception e)
            {
                throw new CouldNotFetchDataException("Error while retreiving calender series details: ", e);
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }
            Log.TraceExit(cargos);
            return cargos;
        }
        /// <summary>
        /// This is a method used in several different flows to check if the calenderSeriesId is in use.
        /// </summary>
        /// <param name="calenderSeriesId">calenderSeriesId</param>
        /// <returns>Returns true if calenderseries is in use</returns>
        public bool CheckIfCalenderSeriesIsInUse(long calenderSeriesId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { calenderSeriesId, transaction });
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            int exists;
            bool validate;
            // Counts links from users to the series in brukerCalenderSeries; any count above zero
            // makes the result true. DeleteCalenderSeries does not run this check itself.
            string sqlCommand = "SELECT COUNT(*) FROM brukerCalenderSeries WHERE calenderSeriesID = " + DataHelper.GetParameterName("calenderSeriesId");
            IDataParameter[] parameters = new IDataParameter[1];
            parameters[0] = DataHelper.GetParameter("calenderSeriesId", calenderSeriesId);

            // No try block here: a database error reaches the caller exactly as the helper throws
            // it.
            if (transaction == null)
            {
                exists = System.Convert.ToInt32(dataHelper.ExecuteScalar(CommandType.Text, sqlCommand, parameters));
            }
            else
            {
                exists = System.Convert.ToInt32(dataHelper.ExecuteScalar(transaction, CommandType.Text, sqlCommand, parameters));
            }

            validate = exists != 0;
            Log.TraceExit(validate);
            return validate;
        }

        /// <summary>
        /// This is a method used in several different flows to create a new calenderSeries.
        /// </summary>
        /// <param name="cargo">calenderSeriesCargo</param>

        public long NewCalenderSeries(CalenderSeriesCargo cargo, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { cargo, transaction });
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            long calenderid;
            // The INSERT and a SELECT assigning SCOPE_IDENTITY() to the output parameter run as
            // one batch, so the id read back is the one generated by this insert in this scope.
            // That is also why calenderSeriesID is absent from the column list.
            string insertString = "INSERT INTO calenderSeries(  fromNr, toNr, description) VALUES ("
                                 + DataHelper.GetParameterName("FromNr")
                                 + "," + DataHelper.GetParameterName("ToNr")
                                 + "," + DataHelper.GetParameterName("Description")
                                 + ") SELECT " + DataHelper.GetParameterName("output") + " = SCOPE_IDENTITY()";//sette calenderSeriesID

            try
            {
                IDataParameter[] parameters = new IDataParameter[4];

                parameters[0] = DataHelper.GetParameter("FromNr", DataHelper.IntMin2inull(cargo.FromNr));
                parameters[1] = DataHelper.GetParameter("ToNr", DataHelper.IntMin2inull(cargo.ToNr));
                parameters[2] = DataHelper.GetParameter("Description", cargo.Description);
                // Declared as an eight-byte BigInt output parameter, so the value assigned in the
                // batch comes back in it after execution.
                parameters[3] = DataHelper.GetParameter("output", GeneralDbType.BigInt, 8, ParameterDirection.Output);

                if (transaction == null)
                {
                    dataHelper.ExecuteNonQuery(CommandType.Text, insertString, parameters);
                }
                else
                {
                    dataHelper.ExecuteNonQuery(transaction, CommandType.Text, insertString, parameters);
                }
                // Read only after ExecuteNonQuery has returned; Convert.ToInt64 turns the
                // parameter's value into the long the method returns.
                calenderid = Convert.ToInt64(parameters[3].Value);
            }

            catch (DbException dbe)
            {
                throw new CouldNotFetchDataException("Insert Calender Series Failed " + dbe.Message);
            }
            catch (Exception e)
            {
                throw new CouldNotFetchDataException("Error while inserting Calender Series data : ", e);
            }
            Log.TraceExit(calenderid);
            return calenderid;
        }
        /// <summary>
        /// This is a method used in several different flows to update a calenderSeries.
        /// </summary>
        /// <param name="cargo">calenderSeriesCargo</param>
        public void UpdateCalenderSeries(CalenderSeriesCargo cargo, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { cargo, transaction });
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            int recs;

            // Overwrites fromNr, toNr and description of the series with this id. Changing the
            // range immediately changes which calendars the two ...ByBruker queries return for
            // users linked to the series.
            string updateString = "UPDATE calenderSeries"
                                    + " SET fromNr =" + DataHelper.GetParameterName("FromNr")
                                    + ", toNr =" + DataHelper.GetParameterName("ToNr")
                                    + ", description =" + DataHelper.GetParameterName("Description")
                                    + " WHERE calenderSeriesID=" + DataHelper.GetParameterName("CalenderSeriesID");
            try
            {
                IDataParameter[] parameters = new IDataParameter[4];
                parameters[0] = DataHelper.GetParameter("FromNr", DataHelper.IntMin2inull(cargo.FromNr));
                parameters[1] = DataHelper.GetParameter("ToNr", DataHelper.IntMin2inull(cargo.ToNr));
                parameters[2] = DataHelper.GetParameter("Description", cargo.Description);
                parameters[3] = DataHelper.GetParameter("CalenderSeriesID", cargo.CalenderSeriesID);

                if (transaction == null)
                {
                    recs = dataHelper.ExecuteNonQuery(CommandType.Text, updateString, parameters);
                }
                else
                {
                    recs = dataHelper.ExecuteNonQuery(transaction, CommandType.Text, updateString, parameters);
                }

            }
            catch (DbException dbe)
            {
                throw new CouldNotFetchDataException("Update calender Series Failed " + dbe.Message);
            }
            catch (Exception e)
            {
                throw new CouldNotFetchDataException("Error while updating Calender Series data: ", e);
            }

            // As in UpdateKalender, the row count is traced but not returned.
            Log.TraceExit(recs);
        }

        /// <summary>
        /// This is a method used in several different flows to delete a calenderSeries.
        /// </summary>
        /// <param name="calenderSeriesID">calenderSeriesID</param>
        public int DeleteCalenderSeries(long calenderSeriesID, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { calenderSeriesID, transaction });
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            int recs;
            // Returns the number of rows deleted, which is 0 when no series has the id. Rows in
            // brukerCalenderSeries that point to the series are not touched here.
            string deleteString = "DELETE FROM calenderSeries where "
                                    + "calenderSeriesID =" + DataHelper.GetParameterName("calenderSeriesID");

            try
            {
                IDataParameter[] parameters = new IDataParameter[1];
                parameters[0] = DataHelper.GetParameter("calenderSeriesID", calenderSeriesID);

                if (transaction == null)
                {
                    recs = dataHelper.ExecuteNonQuery(CommandType.Text, deleteString, parameters);
                }
                else
                {
                    recs = dataHelper.ExecuteNonQuery(transaction, CommandType.Text, deleteString, parameters);
                }
            }
            catch (DbException dbe)
            {
                throw new CouldNotFetchDataException("Delete calender series Failed " + dbe.Message);
            }
            catch (Exception e)
            {
                throw new CouldNotFetchDataException("Error while deleting calender series data: ", e);
            }
            Log.TraceExit(recs);
            return recs;

        }
        /// <summary>
        /// This is a method used to see if a calendarSeries is defined for a specific user. If not - no restrictions on viewing and editing calendars are applied
        /// </summary>
        /// <param name="brukerID"></param>
        /// <returns>true if a calendar series is defined for the user</returns>
        public bool CheckIfCalenderSeriesIsDefined(string brukerID, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { brukerID, transaction });
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            int exists;

            bool validate;
            // Counts series links for the user and returns true when there is at least one. For a
            // user with none, the ...ByBruker queries return empty results, so callers need this
            // check to tell no restriction apart from no visible calendars.
            string sqlCommand = "SELECT COUNT(*) FROM brukerCalenderSeries WHERE BrukerId = " + DataHelper.GetParameterName("brukerID");
            IDataParameter[] parameters = new IDataParameter[1];
            parameters[0] = DataHelper.GetParameter("brukerID", brukerID);
            if (transaction == null)
            {
                exists = System.Convert.ToInt32(dataHelper.ExecuteScalar(CommandType.Text, sqlCommand, parameters));
            }
            else
            {
                exists = System.Convert.ToInt32(dataHelper.ExecuteScalar(transaction, CommandType.Text, sqlCommand, parameters));
            }

            validate = exists != 0;
            Log.TraceExit(validate);
            return validate;
        }
        /// <summary>
        /// This method should work as a info calendar method. It should list the given information in all the aarskal for the specific date.
        /// </summary>
        /// <param name="dates">dates</param>
        /// <returns></returns>
        public List<YearCalendarCargo> ListYearCalendarBetweenDates(DateTimeInterval dates, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { transaction });
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataReader reader = null;
            List<YearCalendarCargo> cargos = new List<YearCalendarCargo>();
            // Reads aarskal rows whose dato lies between dates.Start and dates.End, both included.
            // The columns are listed explicitly, and YearCalendarCargoReader supplies the eight
            // values that are passed by position to the constructor.
            string sqlCommand = "SELECT dato,aar_nr,mnd_nr,uke_nr,ukedag_nr,dag_nr,hell_type,dato_navn "
                                + "FROM aarskal "
                                + "WHERE dato BETWEEN " + DataHelper.GetParameterName("Start") + " AND " + DataHelper.GetParameterName("End");
            try
            {
                IDataParameter[] parameters = new IDataParameter[2];
                parameters[0] = DataHelper.GetParameter("Start", dates.Start);
                parameters[1] = DataHelper.GetParameter("End", dates.End);

                if (transaction == null)
                {
                    reader = dataHelper.ExecuteReader(CommandType.Text, sqlCommand, parameters);
                }
                else
                {
                    reader = dataHelper.ExecuteReader(transaction, CommandType.Text, sqlCommand, parameters);
                }

                YearCalendarCargoReader yearCalendarCargoReader = new YearCalendarCargoReader(reader);

                while (reader.Read())
                {
                    YearCalendarCargo cargo = new YearCalendarCargo(yearCalendarCargoReader.Dato,
                                                                    yearCalendarCargoReader.AarNr,
                                                                    yearCalendarCargoReader.MndNr,
                                                                    yearCalendarCargoReader.UkeNr,
                                                                    yearCalendarCargoReader.UkedagNr,
                                                                    yearCalendarCargoReader.DagNr,
                                                                    yearCalendarCargoReader.HellType,
                                                                    yearCalendarCargoReader.DatoNavn
                                                                    );
                    cargos.Add(cargo);
                }
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }
            Log.TraceExit(cargos);
            return cargos;
        }

        /// <summary>
        /// This method should list the data for a list of calendars and a specified date range.
        /// </summary>
        /// <param name="startDate">date start</param>
        /// <param name="endDate">date end</param>
        /// <param name="calendarIds">calendar list</param>
        /// <param name="transaction">transaction object</param>
        /// <returns></returns>
        public Dictionary<int, Dictionary<DateTime, List<KalenderDataCargo>>> ListAllKalenderData
        (DateTime startDate, DateTime endDate, List<int> calendarIds, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { startDate, endDate, calendarIds, transaction });
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataReader reader = null;
            Dictionary<int, Dictionary<DateTime, List<KalenderDataCargo>>> returnCargo = new Dictionary<int, Dictionary<DateTime, List<KalenderDataCargo>>>();
            // {0} becomes either an empty string or the IN expression followed by AND. With no
            // calendar ids, the WHERE clause filters by date alone and returns data for every
            // calendar.
            string sql = "SELECT * FROM kalender_data WHERE {0} dato BETWEEN " + DataHelper.GetParameterName("startDate") + 
                                " and " + DataHelper.GetParameterName("endDate") + " ORDER BY kalender_nr, dato, kalender_data_tid";
            try
            {
                string calendarIdsString = "";
                // IsNullOrEmpty covers both null and an empty list, and either one means all
                // calendars. Example: ids 4 and 9 give WHERE (kalender_nr IN ...) AND dato BETWEEN
                // the two bounds.
                if (!calendarIds.IsNullOrEmpty())
                {
                    string inPart = SQLHelper.ExpandInClause("kalender_nr IN ({0})", calendarIds);
                    calendarIdsString = "(" + inPart + ") AND";
                }
                string sqlWithInParts = String.Format(sql, calendarIdsString);

                IDataParameter[] parameters = new IDataParameter[2];
                parameters[0] = DataHelper.GetParameter("startDate", startDate);
                parameters[1] = DataHelper.GetParameter("endDate", endDate);

                reader = transaction == null ? 
                    dataHelper.ExecuteReader(CommandType.Text, sqlWithInParts, parameters) : dataHelper.ExecuteReader(transaction, CommandType.Text, sqlWithInParts, parameters);

                KalenderDataReader kalenderDataReader = new KalenderDataReader(reader);

                while (reader.Read())
                {
                    KalenderDataCargo cargo = new KalenderDataCargo(kalenderDataReader.KalenderNr,
                                                                    kalenderDataReader.Dato,
                                                                    kalenderDataReader.KalenderDataTid,
                                                                    kalenderDataReader.MSkjemaNr,
                                                                    kalenderDataReader.PSkjemaNr
                                                                   );

                    // Groups rows by calendar, then by date, into a list of that date's rows.
                    // Example: two rows for calendar 4 on one date and one row for calendar 9 give
                    // returnCargo[4][date] with two entries and returnCargo[9][date] with one. The
                    // ORDER BY keeps each inner list sorted by kalender_data_tid.
                    if (!returnCargo.ContainsKey(cargo.KalenderNr))
                    {
                        returnCargo.Add(cargo.KalenderNr, new Dictionary<DateTime, List<KalenderDataCargo>>());
                    }

                    // kalenderDataReader.KalenderNr reads the same current row that
                    // cargo.KalenderNr was built from, so both give the same key.
                    if (!returnCargo[kalenderDataReader.KalenderNr].ContainsKey(cargo.Dato))
                    {
                        returnCargo[cargo.KalenderNr].Add(cargo.Dato, new List<KalenderDataCargo>());
                    }

                    returnCargo[cargo.KalenderNr][cargo.Dato].Add(cargo);
                }
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }

            // Calendars and dates without rows are missing keys, not empty entries, so lookups
            // need ContainsKey or TryGetValue.
            Log.TraceExit(returnCargo);
            return returnCargo;
        }


        /// <summary>
        /// This method should list the data for a list of calendars and a specified date range.
        /// </summary>
        /// <param name="calendarIdList">calendar list</param>
        /// <param name="startDate">date start</param>
        /// <param name="endDate">date end</param>
        /// <param name="transaction">transaction object</param>
        /// <returns></returns>
        public Dictionary<int, Dictionary<DateTime, List<KalenderDataCargo>>> ListCalenderDataForCalendarsInDateRange
            (IEnumerable<int> calendarIdList, DateTime startDate, DateTime endDate, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { new{ calendarIdList, startDate, endDate, transaction } });
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataReader reader = null;
            Dictionary<int, Dictionary<DateTime, List<KalenderDataCargo>>> returnCargo = 
                new Dictionary<int, Dictionary<DateTime, List<KalenderDataCargo>>>();
            // Unlike ListAllKalenderData, the IN expression is always added, with no branch for a
            // null or empty list. The date range comes first in the WHERE clause and the IN
            // expression follows in parentheses.
            string inPart = String.Format(SQLHelper.ExpandInClause("kalender_nr IN ({0})", calendarIdList));
            string sql = String.Format("SELECT * FROM kalender_data WHERE dato BETWEEN " + DataHelper.GetParameterName("startDate") +
                                " AND " + DataHelper.GetParameterName("endDate") + " AND ({0}) ORDER BY kalender_nr, dato, kalender_data_tid", inPart);
            try
            {
                IDataParameter[] parameters = new IDataParameter[2];
                parameters[0] = DataHelper.GetParameter("startDate", startDate);
                parameters[1] = DataHelper.GetParameter("endDate", endDate);

                reader = transaction == null ?
                    dataHelper.ExecuteReader(CommandType.Text, sql, parameters): dataHelper.ExecuteReader(transaction, CommandType.Text, sql, parameters);

                KalenderDataReader kalenderDataReader = new KalenderDataReader(reader);

                while (reader.Read())
                {
                    KalenderDataCargo cargo = new KalenderDataCargo(kalenderDataReader.KalenderNr,
                                                                    kalenderDataReader.Dato,
                                                                    kalenderDataReader.KalenderDataTid,
                                                                    kalenderDataReader.MSkjemaNr,
                                                                    kalenderDataReader.PSkjemaNr
                                                                   );

                    // Grouping works as in ListAllKalenderData: calendar, then date, then that
                    // date's rows in kalender_data_tid order.
                    if (!returnCargo.ContainsKey(cargo.KalenderNr))
                    {
                        returnCargo.Add(cargo.KalenderNr, new Dictionary<DateTime, List<KalenderDataCargo>>());
                    }

                    if (!returnCargo[kalenderDataReader.KalenderNr].ContainsKey(cargo.Dato))
                    {
                        returnCargo[cargo.KalenderNr].Add(cargo.Dato, new List<KalenderDataCargo>());
                    }

                    returnCargo[cargo.KalenderNr][cargo.Dato].Add(cargo);
                }
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }

            Log.TraceExit(returnCargo);
            return returnCargo;
        }


        /// <summary>
        /// Lists the CalendarAssignmentCargos for the given positions and for the special entry that says everyone
        /// </summary>
        /// <param name="positionIds">positions</param>
        /// <param name="transaction">transaction</param>
        /// <returns></returns>
        public List<CalendarAssignmentCargo> ListCalendarAssignmentsForPositionsOrEveryone(List<long> positionIds, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { positionIds, transaction });
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataReader reader = null;
            // {0} becomes either nothing or a WHERE clause built by SqlInPartHelper.
            string sqlTemplate = @"SELECT kalender_nr, ansatt_nr, ansatt_kalender_fra_dato FROM ansatt_kalender {0}";

            // The helper is created with the transaction, the values 200 and 1000 and the method
            // name. The finally block sits inside the using, so the reader is closed before the
            // helper is disposed.
            using (SqlInPartHelper inPartHelper = new SqlInPartHelper(transaction, 200, 1000, 
                        "ListCalendarAssignmentsForPositionsOrEveryone"))
            {
                try
                {
                    string inPart = "";
                    // A null or empty list leaves out the WHERE clause, so every ansatt_kalender
                    // row is returned.
                    if (!positionIds.IsNullOrEmpty())
                    {
                        string inExpression = inPartHelper.GetInPart(positionIds, "ansatt_nr");
                        inPart = "WHERE (" + inExpression + ")";
                    }

                    string sql = String.Format(sqlTemplate, inPart);

                    reader = transaction == null ? 
                        dataHelper.ExecuteReader(CommandType.Text, sql) : dataHelper.ExecuteReader(transaction, CommandType.Text, sql);
                    List<CalendarAssignmentCargo> cargos = new List<CalendarAssignmentCargo>();

                    while (reader.Read())
                    {
                        int kalNr = Convert.ToInt32(reader[0]);
                        long positionId = Convert.ToInt64(reader[1]);
                        // A null ansatt_kalender_fra_dato is passed through Null2EmptyDateTime
                        // instead of failing. kalender_nr and ansatt_nr must be non-null, because
                        // Convert throws on a database null.
                        DateTime fromDate = DataHelper.Null2EmptyDateTime(reader[2]);

                        CalendarAssignmentCargo cargo = 
                            new CalendarAssignmentCargo() { CalendarNr = kalNr, FromDate = fromDate, PositionId = positionId };

                        cargos.Add(cargo);
                    }

                    Log.TraceExit(cargos);
                    return cargos;
                }
                catch (Exception e)
                {
                    Log.TraceCatch("Failure listing ansatt_kalender entries", e);
                    throw;
                }
                finally
                {
                    if (reader != null)
                    {
                        reader.Close();
                    }
                }
            }
        }

        public List<int> ListCalendersInUseForPositions(List<long> positionIdList, ITransactionHelper transaction)
        {
            Log.TraceEntry(new { positionIdList, transaction });
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataReader reader = null;
            List<int> callendarNrs = new List<int>();

            // An empty list returns at once, before the SQL is built; a null list throws
            // NullReferenceException on Count.
            if (positionIdList.Count == 0)
            {
                return callendarNrs;
            }

            string inPart = String.Format(SQLHelper.ExpandInClause("ansatt_nr IN ({0})", positionIdList));
            // DISTINCT gives each calendar number once, even when several positions use it.
            string sql = String.Format("select distinct kalender_nr from ansatt_kalender where {0}", inPart);
            try
            {
                reader = transaction == null ? 
                    dataHelper.ExecuteReader(CommandType.Text, sql) : dataHelper.ExecuteReader(transaction, CommandType.Text, sql);

                while (reader.Read())
                {
                    callendarNrs.Add(Convert.ToInt32(reader[0]));
                }
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }
            Log.TraceExit(callendarNrs);
            return callendarNrs;
        }

        /// <summary>
        /// Returns the id (position Id) of all positions in the position table who uses the given calendar
        /// </summary>
        /// <param name="calendarNr">the id of the calendar</param>
        /// <param name="t">transaction</param>
        /// <returns></returns>
        [Log]
        public HashSet<long> ListPositionIdsUsingCalendar(int calendarNr, ITransactionHelper t)
        {
            // Runs through DapperHelper with an anonymous object whose property names match the
            // placeholder names, so renaming one means renaming the other. Joins ansatt_kalender
            // to kalender and employee_position. It keeps positions whose employee_position row
            // has deleted = 0 and whose id differs from the value bound as resignedPosParam.
            IEnumerable<long> positionIds = Shared.DapperHelper.Query<long>(
$@"SELECT DISTINCT ad.ansatt_nr FROM ansatt_kalender ad
            JOIN kalender kd ON ad.kalender_nr = kd.kalender_nr
            JOIN employee_position ep ON ep.position_id = ad.ansatt_nr
            WHERE kd.kalender_nr = {DataHelper.GetParameterName("calendarNrParam")}
                AND ep.deleted = 0
                AND ad.ansatt_nr <> {DataHelper.GetParameterName("resignedPosParam")}",
            new { calendarNrParam = calendarNr, resignedPosParam = -999999L }, t);

            // DISTINCT has already removed duplicates; the HashSet gives callers constant-time
            // membership tests.
            return new HashSet<long>(positionIds);
        }

        public bool CheckIfCalendarNameIsInUse(int kalenderNr, string kalenderName, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { kalenderNr, kalenderName, transaction });
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            int exists;

            bool isInUse;
            // Counts other calendars with the same name, excluding kalenderNr itself, so a
            // calendar keeps its own name without a clash. Example: with calendar 5 named A,
            // checking (5, A) counts 0 and returns false, while checking (6, A) counts 1 and
            // returns true.
            string sqlCommand = "SELECT COUNT(*) FROM kalender WHERE kalender_navn = "
                                 + DataHelper.GetParameterName("kalenderName")
                                 + " and kalender_nr<>" + DataHelper.GetParameterName("kalenderNr") + " ";

            IDataParameter[] parameters = new IDataParameter[2];
            parameters[0] = DataHelper.GetParameter("kalenderName", kalenderName);
            parameters[1] = DataHelper.GetParameter("kalenderNr", kalenderNr);

            if (transaction == null)
            {
                exists = System.Convert.ToInt32(dataHelper.ExecuteScalar(CommandType.Text, sqlCommand, parameters));
            }
            else
            {
                exists = System.Convert.ToInt32(dataHelper.ExecuteScalar(transaction, CommandType.Text, sqlCommand, parameters));
            }

            isInUse = exists != 0;
            Log.TraceExit(isInUse);
            return isInUse;
        }

        public bool CheckIfCalendarIDIsInUse(int kalenderNr, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { kalenderNr, transaction });
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            int exists;

            bool isInUse;
            // True when a kalender row with this number already exists, so NewKalender would be
            // inserting a number already taken; no try block, so errors reach the caller
            // unwrapped.
            string sqlCommand = "SELECT COUNT(*) FROM kalender WHERE kalender_nr = " + DataHelper.GetParameterName("kalenderNr");
            IDataParameter[] parameters = new IDataParameter[1];
            parameters[0] = DataHelper.GetParameter("kalenderNr", kalenderNr);

            if (transaction == null)
            {
                exists = System.Convert.ToInt32(dataHelper.ExecuteScalar(CommandType.Text, sqlCommand, parameters));
            }
            else
            {
                exists = System.Convert.ToInt32(dataHelper.ExecuteScalar(transaction, CommandType.Text, sqlCommand, parameters));
            }

            isInUse = exists != 0;
            Log.TraceExit(isInUse);
            return isInUse;
        }
    }
}
