/*
 * Reads and writes shift plans and the data around them. That covers the plan header in shiftPlan,
 * its day rows in shiftplan_rows, its cycle hours in shiftplan_cycle_hours and the assignments of
 * positions to plans in ansatt_shiftplan. It also builds per-day counts of planned, absent and
 * sick positions for a date range. Most methods take an ITransactionHelper, call the DataHelper
 * overload without a transaction when it is null and otherwise run inside it, so a caller can
 * group several calls into one unit. Day rows and cycle hours are saved insert-only, so replacing
 * them means calling the matching delete method first, and day rows are stored under the id that
 * InsertShiftPlan returns. Most failures are rethrown wrapped in CouldNotFetchDataException,
 * CouldNotSaveDataException or CouldNotDeleteDataException, each carrying a ResourceName.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using Dapper;
using Calmeria.Cargo.Beregning;
using Calmeria.Cargo.Felles;
using Calmeria.Cargo.Kalender;
using Calmeria.Cargo.Sikkerhet;
using Calmeria.Cargo.ShiftPlan;
using Calmeria.DataAccess.Beregning;
using Calmeria.DataAccess.Felles;
using Calmeria.DataAccess.Sikkerhet;
using Calmeria.DataAccess.Shared;
using SupportLibrary.Data;
using SupportLibrary.Exceptions;
using SupportLibrary.Extensions;
using SupportLibrary.Logging;
using SupportLibrary.SupportLib;

namespace Calmeria.DataAccess.ShiftPlan
{
    /// <summary>
    /// Keeps no instance state: the only field is the static logger, and each method builds its
    /// SQL, parameters and readers locally. Methods that take a transaction are meant to be
    /// combined by the caller, for example InsertShiftPlan followed by InsertShiftPlanRows with the
    /// returned id in the same transaction.
    /// </summary>
    public class ShiftPlanSqlDb : AbstractDataAccess
    {
        /// <summary>
        /// Shared by all instances. Methods pair TraceEntry with TraceExit on success, and several
        /// log through TraceCatch before rethrowing.
        /// </summary>
        private static readonly ITraceLog Log = LogHelper.GetTraceLogger(typeof(ShiftPlanSqlDb));

        /// <summary>
        /// Only traces. There is no connection or helper to set up, because each method asks
        /// DataHelper for a data helper or uses the transaction it is given.
        /// </summary>
        public ShiftPlanSqlDb()
        {
            Log.TraceEntry();
            Log.TraceExit();
        }

        /// <summary>
        /// Lists the positions that have at least one ansatt_shiftplan row for the plan, joined to
        /// employee_position so that deleted positions drop out. It queries through Dapper on
        /// t.Connection and t.Transaction directly, so t has to be non-null here, with no fallback
        /// to a call without a transaction.
        /// </summary>
        [Log]
        public HashSet<long> ListPositionIdsUsingShiftPlan(int shiftPlanId, ITransactionHelper t)
        {
            // ansatt_shiftplan.ansatt_nr holds a position id, which is why it is matched against
            // ep.position_id. GetEmployeeAvailabilityInTimeRange relies on the same link between
            // the two tables.
            const string sql =
                @"SELECT DISTINCT ep.position_id FROM ansatt_shiftplan 
                JOIN employee_position ep ON ep.position_id = ansatt_nr
                WHERE shiftplan_nr = @shiftPlanId AND ep.position_id <> @resignedPosition AND ep.deleted = 0
                ORDER BY ep.position_id";
            // The id bound as resignedPosition is left out of the result even when it has an
            // assignment row. The HashSet gives callers constant-time membership tests.
            return new HashSet<long>(
                t.Connection.Query<long>(sql, new { shiftPlanId, resignedPosition = -999999L }, t.Transaction));
        }

        //Skiftplan syklusarbeiders timer

        /// <summary>
        /// Gets a cycle hours for the shift plan
        /// </summary>
        /// <param name="shiftPlanNr">the shift plan nummer to pick the cycle hours</param>
        /// <param name="transaction">the Sql database transaction</param>
        /// <returns>returns the cycle hours (FullTimeWeekHours, PositionInPercent, Tolerance and AvgCycleHours), or null if none are saved</returns>
        public CycleWorkHours GetShifPlanCycleHours(int shiftPlanNr, ITransactionHelper transaction)
        {
            Log.TraceEntry(shiftPlanNr, transaction);

            // The data helper is resolved per call. The query text and the parameter array must
            // use the same name, here shiftPlanNr, because GetParameterName only produces the
            // placeholder while GetParameter binds the value under that name.
            var dataHelper = DataHelper.GetDataHelperObject();
            IDataReader reader = null;
            // The column order in this SELECT is the order that reader[0] to reader[3] read below:
            // position_in_percent, full_time_week_hours, tolerance, avg_cycle_hours. Reordering
            // the SELECT without changing the indexes would swap values.
            string sql = @"SELECT position_in_percent, full_time_week_hours, tolerance, avg_cycle_hours FROM shiftplan_cycle_hours
                                 WHERE shiftplan_nr = " + DataHelper.GetParameterName("shiftPlanNr") + "";

            try
            {
                var parameters = new[]
                {
                    DataHelper.GetParameter("shiftPlanNr", shiftPlanNr)
                };

                // A null transaction runs the query outside any transaction. Passing one lets the
                // read see rows written earlier in that same transaction, such as cycle hours
                // saved just before.
                if (transaction == null)
                    reader = dataHelper.ExecuteReader(CommandType.Text, sql, parameters);
                else
                    reader = dataHelper.ExecuteReader(transaction, CommandType.Text, sql, parameters);

                CycleWorkHours data = null;

                // Only the first row is used. When there is no row the result is null, and NULL
                // columns read as 0.
                if (reader.Read())
                {
                    var positionInPercent = DataHelper.Null2doubleZero(reader[0]);
                    var fullTimeWeekHours = DataHelper.Null2doubleZero(reader[1]);
                    var tolerance = DataHelper.Null2doubleZero(reader[2]);
                    var calculatedAvgHoursFromCycle = DataHelper.Null2doubleZero(reader[3]);

                    // avg_cycle_hours is carried as CalculatedAvgHoursFromCycle.
                    // SaveShiftPlanCycleHours writes the same property back to that column.
                    data = new CycleWorkHours
                    {
                        FullTimeWeekHours = fullTimeWeekHours,
                        PositionInPercent = positionInPercent,
                        Tolerance = tolerance,
                        CalculatedAvgHoursFromCycle = calculatedAvgHoursFromCycle
                    };
                }

                Log.TraceExit(data);
                return data;

            }
            catch (Exception ex)
            {
                // The exception is logged and rethrown unchanged, not wrapped, so callers of this
                // method see the original exception. GetShiftPlan and the other header fetches
                // wrap theirs instead.
                Log.TraceCatch("Failed reading cycle hours for shift plan", ex);
                throw;
            }
            finally
            {
                // Runs on success and on failure, so the reader is closed even when Read or a
                // conversion throws. reader is still null here if ExecuteReader itself failed.
                if (reader != null)
                {
                    reader.Close();
                }
            }
        }

        /// <summary>
        /// Deletes cycle hours for a specified shift plan
        /// </summary>
        /// <param name="shiftPlanNr">the shift plan nummer to pick the cycle hours</param>
        /// <param name="transaction">the Sql database transaction</param>
        public void DeleteShiftPlanCycleHours(int shiftPlanNr, ITransactionHelper transaction)
        {
            Log.TraceEntry(shiftPlanNr, transaction);

            var dataHelper = DataHelper.GetDataHelperObject();
            IDataReader reader = null;
            // Removes every cycle hours row of the plan. When there is none, the statement affects
            // nothing and no error is raised, because the row count is not checked.
            string sql = @"DELETE FROM shiftplan_cycle_hours WHERE shiftplan_nr = " + DataHelper.GetParameterName("shiftPlanNr") + "";

            try
            {
                var parameters = new[]
                {
                    DataHelper.GetParameter("shiftPlanNr", shiftPlanNr)
                };

                // Same transaction choice as in GetShifPlanCycleHours. When cycle hours are
                // replaced, running this delete and the following SaveShiftPlanCycleHours in one
                // transaction keeps a failure between them from leaving the plan without a row.
                if (transaction == null)
                    dataHelper.ExecuteNonQuery(CommandType.Text, sql, parameters);
                else
                    dataHelper.ExecuteNonQuery(transaction, CommandType.Text, sql, parameters);

                Log.TraceExit();
            }
            catch (Exception ex)
            {
                Log.TraceCatch("Failed deleting cycle hours for shiftplan", ex);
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

        /// <summary>
        /// Saves cycle hours for a specified shift plan
        /// </summary>
        /// <param name="shiftPlanNr">the shift plan nummer to pick the cycle hours</param>
        /// <param name="cycleHours">cycle hours to be saved</param>
        /// <param name="transaction">the Sql database transaction</param>
        public void SaveShiftPlanCycleHours(int shiftPlanNr, CycleWorkHours cycleHours, ITransactionHelper transaction)
        {
            Log.TraceEntry(shiftPlanNr, cycleHours, transaction);

            var dataHelper = DataHelper.GetDataHelperObject();
            IDataReader reader = null;
            // This is a plain INSERT, so call DeleteShiftPlanCycleHours first to keep one row per
            // plan.
            string sql = @"INSERT INTO shiftplan_cycle_hours (shiftplan_nr, position_in_percent, full_time_week_hours, tolerance, avg_cycle_hours)
                                VALUES (" + DataHelper.GetParameterName("shiftPlanNr") + @", " + DataHelper.GetParameterName("PositionInPercent") + @",
                                " + DataHelper.GetParameterName("FullTimeWeekHours") + ", " + DataHelper.GetParameterName("Tolerance") + ", " + DataHelper.GetParameterName("CalculatedAvgHoursFromCycle") + ")";

            try
            {
                string sqlCommand = sql;
                // Each hour value goes through DoubleMinOr0ToDBNull before it is bound. A column
                // stored as NULL comes back as 0 from GetShifPlanCycleHours. A null cycleHours
                // throws here inside the try, is logged by TraceCatch and is rethrown.
                List<IDataParameter> parameters = new List<IDataParameter>
                {
                    DataHelper.GetParameter("shiftPlanNr", shiftPlanNr),
                    DataHelper.GetParameter("PositionInPercent", DataHelper.DoubleMinOr0ToDBNull(cycleHours.PositionInPercent)),
                    DataHelper.GetParameter("FullTimeWeekHours", DataHelper.DoubleMinOr0ToDBNull(cycleHours.FullTimeWeekHours)),
                    DataHelper.GetParameter("Tolerance", DataHelper.DoubleMinOr0ToDBNull(cycleHours.Tolerance)),
                    DataHelper.GetParameter("CalculatedAvgHoursFromCycle", DataHelper.DoubleMinOr0ToDBNull(cycleHours.CalculatedAvgHoursFromCycle))
                };

                // No row count is checked. A successful INSERT raises nothing, and a database
                // error reaches the catch below.
                if (transaction == null)
                    dataHelper.ExecuteNonQuery(CommandType.Text, sqlCommand, parameters.ToArray());
                else
                    dataHelper.ExecuteNonQuery(transaction, CommandType.Text, sqlCommand, parameters.ToArray());

                Log.TraceExit();
            }
            catch (Exception ex)
            {
                Log.TraceCatch("Failed saving cycle hours for shiftplan", ex);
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


        /// <summary>
        /// Loads plan headers only, without day rows (GetAllShiftPlansWithRows adds those), keyed
        /// by shiftplan_nr. With filteredOnActive false, every plan is returned.
        /// </summary>
        public GeneriskIdOgCargoListe<int, ShiftPlanCargo> GetAllShiftPlans(bool filteredOnActive, ITransactionHelper transaction)
        {
            Log.TraceEntry(filteredOnActive, transaction);
            var dataHelper = DataHelper.GetDataHelperObject();
            IDataReader dataReader = null;
            // Keyed by shift plan number. Each result row adds one entry.
            var cargoList = new Dictionary<int, ShiftPlanCargo>();

            // Passing filteredOnActive returns only plans that are not finished.
            var filter = filteredOnActive ? "WHERE finished=0" : string.Empty;

            // filter is one of two fixed strings, so string.Format places it in the text. This
            // query has no parameters.
            var sql = string.Format("SELECT * FROM shiftPlan {0} ORDER BY shiftplan_nr", filter);
            try
            {
                // With no parameters, the ExecuteReader overloads without a parameter list are
                // used.
                dataReader = transaction == null
                                 ? dataHelper.ExecuteReader(CommandType.Text, sql)
                                 : dataHelper.ExecuteReader(transaction, CommandType.Text, sql);
                // Built once before the loop around the same IDataReader, so its properties read
                // whichever row the last Read moved to.
                var reader = new ShiftPlanReader(dataReader);
                while (dataReader.Read())
                {
                    // Every plan field is passed by position to the ShiftPlanCargo constructor.
                    // GetShiftPlan, GetShiftPlanByAmlSetup and GetAllShiftPlansWithRows use the
                    // same argument order, so a change to the constructor touches all four.
                    var cargo = new ShiftPlanCargo(reader.ShiftplanNr, reader.Name, reader.NumberOfWeeks,
                                                   reader.IsPublicHolidayAllowed, reader.PublicHolidayId, reader.PublicHolidayShiftId, reader.AmlSetupId, reader.Finished);
                    // Dictionary.Add throws on a duplicate shiftplan_nr. That exception is wrapped
                    // as CouldNotFetchDataException.
                    cargoList.Add(cargo.ShiftPlanNr, cargo);
                }
            }
            catch (Exception exception)
            {
                // Any failure becomes CouldNotFetchDataException with the inner message appended.
                // That includes a database error, a conversion error or the duplicate key above.
                var cdfe = new CouldNotFetchDataException("ShiftPlan selection failed " + exception.Message, exception) { ResourceName = "WinTidFM_Generell_KlarteIkkeViseData" };
                throw cdfe;
            }
            finally
            {
                if (dataReader != null)
                    dataReader.Close();
            }

            // Built only after the reader is closed, from the complete dictionary.
            var liste = new GeneriskIdOgCargoListe<int, ShiftPlanCargo>(cargoList);
            Log.TraceExit(liste);
            return liste;
        }

        /// <summary>
        /// Loads one plan header by number, without its day rows, which GetShiftPlanRows reads
        /// separately.
        /// </summary>
        public ShiftPlanCargo GetShiftPlan(int shiftPlanNr, ITransactionHelper transaction)
        {
            Log.TraceEntry(shiftPlanNr, transaction);
            var dataHelper = DataHelper.GetDataHelperObject();
            IDataReader dataReader = null;
            ShiftPlanCargo cargo = null;

            var sql = "Select * from shiftPlan Where shiftplan_nr=" + DataHelper.GetParameterName("shiftPlanNr");
            try
            {
                // The shift plan number is bound as a parameter and is not written into the SQL
                // text.
                var parameters = new[] { DataHelper.GetParameter("shiftPlanNr", shiftPlanNr) };
                dataReader = transaction == null
                                 ? dataHelper.ExecuteReader(CommandType.Text, sql, parameters)
                                 : dataHelper.ExecuteReader(transaction, CommandType.Text, sql, parameters);
                // Returns null when no plan matches.
                if (dataReader.Read())
                {
                    // Here the ShiftPlanReader is created after the first Read, because only one
                    // row is read.
                    var reader = new ShiftPlanReader(dataReader);
                    cargo = new ShiftPlanCargo(reader.ShiftplanNr, reader.Name, reader.NumberOfWeeks,
                                               reader.IsPublicHolidayAllowed, reader.PublicHolidayId, reader.PublicHolidayShiftId, reader.AmlSetupId, reader.Finished);
                }
            }
            catch (Exception exception)
            {
                // The message carries the requested plan number, and the inner exception keeps the
                // original error.
                var cdfe = new CouldNotFetchDataException("ShiftPlan selection failed for the selected item: " + shiftPlanNr, exception) { ResourceName = "WinTidFM_Generell_KlarteIkkeViseData" };
                throw cdfe;
            }
            finally
            {
                if (dataReader != null)
                    dataReader.Close();
            }
            Log.TraceExit(cargo);
            return cargo;
        }

        /// <summary>
        /// Skiftplan knytningen til Avtalesettet
        /// Henter et rad med shiftplan basert på aml_setup_id
        /// </summary>
        /// <param name="amlSetupId"></param>
        /// <param name="transaction"></param>
        /// <returns></returns>
        public ShiftPlanCargo GetShiftPlanByAmlSetup(int amlSetupId, ITransactionHelper transaction)
        {
            Log.TraceEntry(amlSetupId, transaction);
            var dataHelper = DataHelper.GetDataHelperObject();
            IDataReader dataReader = null;
            ShiftPlanCargo cargo = null;

            // Looks the plan up by the setup id linked to it. InsertShiftPlan and UpdateShiftPlan
            // store that link from cargo.AmlSetupId through NullableInt2Null. A plan whose
            // aml_setup_id is NULL never matches this equality test.
            var sql = "Select * from shiftPlan Where aml_setup_id=" + DataHelper.GetParameterName("amlSetupId");
            try
            {
                var parameters = new[] { DataHelper.GetParameter("amlSetupId", amlSetupId) };
                dataReader = transaction == null
                                 ? dataHelper.ExecuteReader(CommandType.Text, sql, parameters)
                                 : dataHelper.ExecuteReader(transaction, CommandType.Text, sql, parameters);
                // When several plans share aml_setup_id, only the first row returned is used.
                // Returns null when none match.
                if (dataReader.Read())
                {
                    var reader = new ShiftPlanReader(dataReader);
                    cargo = new ShiftPlanCargo(reader.ShiftplanNr, reader.Name, reader.NumberOfWeeks,
                        reader.IsPublicHolidayAllowed, reader.PublicHolidayId, reader.PublicHolidayShiftId, reader.AmlSetupId, reader.Finished);
                }
            }
            catch (Exception exception)
            {
                // The message shows the setup id, not a plan number, as the item that failed.
                var cdfe = new CouldNotFetchDataException("ShiftPlan selection failed for the selected item: " + amlSetupId, exception) { ResourceName = "WinTidFM_Generell_KlarteIkkeViseData" };
                throw cdfe;
            }
            finally
            {
                if (dataReader != null)
                    dataReader.Close();
            }
            Log.TraceExit(cargo);
            return cargo;
        }

        /// <summary>
        /// Returns the plan's day rows as CycleDay objects. An unknown plan or a plan without rows
        /// gives an empty list, not null.
        /// </summary>
        public List<CycleDay> GetShiftPlanRows(int shiftPlanNr, ITransactionHelper transaction)
        {
            Log.TraceEntry(shiftPlanNr, transaction);

            var dataHelper = DataHelper.GetDataHelperObject();
            IDataReader dataReader = null;
            var cycleList = new List<CycleDay>();

            // ORDER BY day_nr fixes the order of the returned list, from the first day of the
            // cycle onwards.
            var sql = "SELECT * FROM shiftplan_rows WHERE shiftplan_nr = " + DataHelper.GetParameterName("shiftPlanNr") +
                      " ORDER BY day_nr";

            try
            {
                var parameters = new[]
                {
                    DataHelper.GetParameter("shiftPlanNr", shiftPlanNr)
                };

                dataReader = transaction == null
                                 ? dataHelper.ExecuteReader(CommandType.Text, sql, parameters)
                                 : dataHelper.ExecuteReader(transaction, CommandType.Text, sql, parameters);
                // Wraps the same reader once, before the loop. Each CycleDay is built from the day
                // number, the scheme number and the production scheme number only.
                var reader = new ShiftPlanRowsReader(dataReader);
                while (dataReader.Read())
                {
                    cycleList.Add(new CycleDay(reader.DayNr, reader.SchemaNr, reader.ProductionSchemaNr));
                }
                Log.TraceExit(cycleList);
                return cycleList;
            }
            catch (Exception ex)
            {
                // Errors are logged and rethrown unwrapped, unlike the header fetches, which wrap
                // them in CouldNotFetchDataException.
                Log.TraceCatch(ex);
                throw;
            }
            finally
            {
                if (dataReader != null)
                    dataReader.Close();
            }
        }

        /// <summary>
        /// Inserts a plan header and returns the new shiftplan_nr from the identity column;
        /// cargo.ShiftPlanNr is not sent. Day rows are stored afterwards with InsertShiftPlanRows,
        /// using the returned id.
        /// </summary>
        public int InsertShiftPlan(ShiftPlanCargo cargo, ITransactionHelper transaction)
        {
            Log.TraceEntry(cargo, transaction);
            int autogeneretedID;
            // The INSERT and the SELECT run as one batch. SCOPE_IDENTITY() therefore returns the
            // identity value created by this INSERT in this scope and hands it back through the
            // output parameter.
            var sql = @"INSERT INTO dbo.shiftPlan(name, number_of_weeks, is_public_holiday_allowed, public_holiday_id, public_holiday_shift_id,aml_setup_id,finished)
                                 VALUES(" + DataHelper.GetParameterName("ShiftPlanName") + "," + DataHelper.GetParameterName("NumberOfWeeks") + @",
                                " + DataHelper.GetParameterName("IsPublicHolidayAllowed") + "," + DataHelper.GetParameterName("PublicHolidayId") +
                                @",
                                " + DataHelper.GetParameterName("PublicHolidayShiftId") + "," + DataHelper.GetParameterName("AmlSetupId") + @",
                                " + DataHelper.GetParameterName("Finished") + ") SELECT " + DataHelper.GetParameterName("output") + " = SCOPE_IDENTITY()";
            try
            {
                var dataHelper = DataHelper.GetDataHelperObject();
                // Booleans are stored as integers through Bool2Int, and the nullable AmlSetupId
                // goes through NullableInt2Null. PublicHolidayId and PublicHolidayShiftId are
                // bound as they are.
                var parameters = new[]
                    {
                        DataHelper.GetParameter("ShiftPlanName", cargo.ShiftPlanName),
                        DataHelper.GetParameter("NumberOfWeeks", cargo.NumberOfWeeks),
                        DataHelper.GetParameter("IsPublicHolidayAllowed", DataHelper.Bool2Int(cargo.IsPublicHolidayAllowed)),
                        DataHelper.GetParameter("PublicHolidayId", cargo.PublicHolidayId),
                        DataHelper.GetParameter("PublicHolidayShiftId", cargo.PublicHolidayShiftId),
                        DataHelper.GetParameter("AmlSetupId", DataHelper.NullableInt2Null(cargo.AmlSetupId)),
                        DataHelper.GetParameter("Finished", DataHelper.Bool2Int(cargo.Finished)),
                        DataHelper.GetParameter("output", GeneralDbType.Int, 4, ParameterDirection.Output)
                    };

                // result is the affected row count from ExecuteNonQuery and is checked below.
                var result = transaction == null
                                 ? dataHelper.ExecuteNonQuery(CommandType.Text, sql, parameters)
                                 : dataHelper.ExecuteNonQuery(transaction, CommandType.Text
                                                              , sql, parameters);
                // The new id is read from the output parameter filled by SCOPE_IDENTITY(). It is
                // the last element of the array, so the order of the parameters must not change.
                autogeneretedID = (int)parameters[parameters.Length - 1].Value;

                // Zero affected rows is treated as a failure even when no database error was
                // raised.
                if (result == 0)
                {
                    var csde =
                        new CouldNotSaveDataException("ShiftPlan insertion failed ") { ResourceName = "WinTidFM_Generell_KlarteIkkeLagreData" };
                    throw csde;
                }
            }
            catch (DbException ex)
            {
                // Only DbException is wrapped here. Any other exception, such as a failing cast of
                // the output value, leaves the method unchanged.
                var csde =
                    new CouldNotSaveDataException("ShiftPlan insertion failed " + ex.Message, ex) { ResourceName = "WinTidFM_Generell_KlarteIkkeLagreData" };
                throw csde;
            }
            // autogeneretedID is assigned on every path that reaches here, because every path
            // without an assignment throws.
            Log.TraceExit(autogeneretedID);
            return autogeneretedID;
        }

        /// <summary>
        /// Stores the day rows of a plan. It only inserts, so rows already stored for shiftPlanNr
        /// stay in place. Replacing a plan's rows takes DeleteShiftPlanRows first, in the same
        /// transaction so that a failure does not leave the plan half replaced.
        /// </summary>
        public void InsertShiftPlanRows(int shiftPlanNr, List<CycleDay> cycleList, ITransactionHelper transaction)
        {
            Log.TraceEntry(shiftPlanNr, cycleList, transaction);

            // The lambda must return values in the column order of the INSERT text: shiftplan_nr,
            // day_nr, week_nr, skjema_nr, skjema_nr_prod. With 20 rows and batches of 8, three
            // statements are sent, with 8, 8 and 4 rows.
            try
            {
                // Writes the rows in batches of 8 rows per statement. The unset-value markers on
                // the scheme numbers are stored as NULL.
                BatchInsert("INSERT INTO shiftplan_rows(shiftplan_nr, day_nr, week_nr, skjema_nr, skjema_nr_prod)", cycleList,
                    cycle => new List<object>
                    {
                        shiftPlanNr,
                        cycle.DayNr,
                        cycle.WeekNr,
                        DataHelper.IntMin2inull(cycle.MusteringScheme),
                        DataHelper.IntMinChooseElement2Null(cycle.ProductionScheme)
                    }, 8, transaction);

                Log.TraceExit();
            }
            catch (Exception ex)
            {
                // Failures are logged and rethrown as they are. Rows from batches that already ran
                // stay written unless the caller's transaction is rolled back.
                Log.TraceCatch(ex);
                throw;
            }
        }

        /// <summary>
        /// Deletes every day row of the plan. No row count is checked, so a plan without rows is
        /// not an error.
        /// </summary>
        public void DeleteShiftPlanRows(int shiftPlanNr, ITransactionHelper transaction)
        {
            Log.TraceEntry(shiftPlanNr, transaction);
            var dataHelper = DataHelper.GetDataHelperObject();

            var sql = @"DELETE FROM shiftplan_rows WHERE shiftplan_nr=" + DataHelper.GetParameterName("shiftPlanNr");

            try
            {
                // IntMin2inull turns the unset marker into NULL. "= NULL" matches no row, so
                // nothing is deleted in that case.
                var parameters = new[]
                {
                    DataHelper.GetParameter("shiftPlanNr", DataHelper.IntMin2inull(shiftPlanNr))
                };

                if (transaction == null)
                {
                    dataHelper.ExecuteNonQuery(CommandType.Text, sql, parameters);
                }
                else
                {
                    dataHelper.ExecuteNonQuery(transaction, CommandType.Text, sql, parameters);
                }
            }
            catch (Exception dataAccessException)
            {
                // Any exception, not only DbException, is wrapped as CouldNotDeleteDataException
                // with the plan number in the message.
                var cdde = new CouldNotDeleteDataException("Failed to delete ShiftPlanRow for the selected item: " + shiftPlanNr, dataAccessException);
                cdde.ResourceName = "WinTidFM_Generell_KlarteIkkeSletteData";
                throw cdde;
            }
            Log.TraceExit();
        }

        /// <summary>
        /// Overwrites every header column of the plan identified by cargo.ShiftPlanNr with the
        /// values in cargo. Day rows and cycle hours are left alone.
        /// </summary>
        public void UpdateShiftPlan(ShiftPlanCargo cargo, ITransactionHelper transaction)
        {
            Log.TraceEntry(cargo, transaction);

            // The WHERE uses the ShiftPlanNr parameter, the last one in the array below. Every
            // other parameter sets a column.
            var sql = "UPDATE shiftPlan SET name=" + DataHelper.GetParameterName("ShiftPlanName") + @",
                                number_of_weeks=" + DataHelper.GetParameterName("NumberOfWeeks") + @" ,
                                is_public_holiday_allowed=" + DataHelper.GetParameterName("IsPublicHolidayAllowed") + @",
                                public_holiday_id=" + DataHelper.GetParameterName("PublicHolidayId") + @",
                                public_holiday_shift_id=" + DataHelper.GetParameterName("PublicHolidayShiftId") + ", aml_setup_id=" + DataHelper.GetParameterName("AmlSetupId") + @",
                                finished=" + DataHelper.GetParameterName("Finished") + " WHERE shiftplan_nr=" + DataHelper.GetParameterName("ShiftPlanNr") + " ";
            try
            {
                var dataHelper = DataHelper.GetDataHelperObject();
                // Value conversions match InsertShiftPlan, so a plan saved through either method
                // stores booleans and AmlSetupId the same way.
                var parameters = new[]
                    {
                        DataHelper.GetParameter("ShiftPlanName",  cargo.ShiftPlanName),
                        DataHelper.GetParameter("NumberOfWeeks",  cargo.NumberOfWeeks),
                        DataHelper.GetParameter("IsPublicHolidayAllowed", DataHelper.Bool2Int(cargo.IsPublicHolidayAllowed)),
                        DataHelper.GetParameter("PublicHolidayId",  cargo.PublicHolidayId),
                        DataHelper.GetParameter("PublicHolidayShiftId", cargo.PublicHolidayShiftId),
                        DataHelper.GetParameter("AmlSetupId", DataHelper.NullableInt2Null(cargo.AmlSetupId)),
                        DataHelper.GetParameter("Finished", DataHelper.Bool2Int(cargo.Finished)),
                        DataHelper.GetParameter("ShiftPlanNr",  cargo.ShiftPlanNr)
                    };

                var result = transaction == null
                                 ? dataHelper.ExecuteNonQuery(CommandType.Text, sql, parameters)
                                 : dataHelper.ExecuteNonQuery(transaction, CommandType.Text
                                                              , sql, parameters);
                // Zero affected rows means that no plan has this shiftplan_nr, and this is
                // reported as a save failure.
                if (result == 0)
                {
                    var csde = new CouldNotSaveDataException("ShiftPlan saving failed ") { ResourceName = "WinTidFM_Generell_KlarteIkkeLagreData" };
                    throw csde;
                }
            }
            catch (DbException ex)
            {
                // As in InsertShiftPlan, only DbException is turned into CouldNotSaveDataException
                // here.
                var csde = new CouldNotSaveDataException("ShiftPlan saving failed " + ex.Message, ex) { ResourceName = "WinTidFM_Generell_KlarteIkkeLagreData" };
                throw csde;
            }
            Log.TraceExit();
        }

        /// <summary>
        /// Deletes the plan header only. Its rows in shiftplan_rows, shiftplan_cycle_hours and
        /// ansatt_shiftplan are removed by DeleteShiftPlanRows, DeleteShiftPlanCycleHours and
        /// DeleteEmployeeShiftPlan. CheckIfShiftPlanIsInUse tells whether any assignment still
        /// points at the plan.
        /// </summary>
        public void DeleteShiftPlan(int shiftPlanNr, ITransactionHelper transaction)
        {
            Log.TraceEntry(shiftPlanNr, transaction);

            var dataHelper = DataHelper.GetDataHelperObject();

            var sql = "DELETE FROM shiftplan WHERE shiftplan_nr=" + DataHelper.GetParameterName("shiftPlanNr");

            try
            {
                // The plan number goes through IntMin2inull, as in DeleteShiftPlanRows. The row
                // count is not checked, so deleting an unknown plan ends without an error.
                var parameters = new[]
                {
                    DataHelper.GetParameter("shiftPlanNr",  DataHelper.IntMin2inull(shiftPlanNr))
                };

                if (transaction == null)
                    dataHelper.ExecuteNonQuery(CommandType.Text, sql, parameters);
                else
                    dataHelper.ExecuteNonQuery(transaction, CommandType.Text, sql, parameters);
            }
            catch (Exception dataAccessException)
            {
                var cdde = new CouldNotDeleteDataException("Failed to delete ShiftPlan for the selected item: " + shiftPlanNr, dataAccessException);
                cdde.ResourceName = "WinTidFM_Generell_KlarteIkkeSletteData";
                throw cdde;
            }
            Log.TraceExit();
        }

        /// <summary>
        /// Reports whether any position is assigned to the plan through ansatt_shiftplan. It does
        /// not look at day rows or cycle hours.
        /// </summary>
        public bool CheckIfShiftPlanIsInUse(int shiftPlanNr, ITransactionHelper transaction)
        {
            Log.TraceEntry(shiftPlanNr, transaction);
            var dataHelper = DataHelper.GetDataHelperObject();
            bool recordIsInUse;

            // COUNT(*) always yields exactly one row, zero when nothing matches, so ExecuteScalar
            // gives a number for the conversion below.
            var sql = "SELECT COUNT(*) FROM ansatt_shiftplan WHERE shiftplan_nr=" + DataHelper.GetParameterName("shiftPlanNr") + " ";

            try
            {
                var parameters = new[] { DataHelper.GetParameter("shiftPlanNr", shiftPlanNr) };

                var count = transaction == null
                                ? dataHelper.ExecuteScalar(CommandType.Text, sql, parameters)
                                : dataHelper.ExecuteScalar(transaction, CommandType.Text, sql, parameters);
                // Any assignment row counts as in use, whatever its dates.
                recordIsInUse = Convert.ToInt32(count) != 0;
            }
            catch (Exception exception)
            {
                var cdfe = new CouldNotFetchDataException("Error getting info for shiftplan: " + shiftPlanNr, exception)
                               {
                                   ResourceName = "WinTidFM_Generell_KlarteIkkeViseData"
                               };
                throw cdfe;
            }
            Log.TraceExit(recordIsInUse);
            return recordIsInUse;
        }

        /// <summary>
        /// Lists every assignment of the plan, keyed by ansatt_shiftplan_nr. employee_position is
        /// not joined, so assignments of deleted positions are included.
        /// </summary>
        public GeneriskIdOgCargoListe<int, EmployeeShiftPlanCargo> GetEmployeeShiftPlansByShiftPlanId(int shiftPlanNr, ITransactionHelper transaction)
        {
            Log.TraceEntry(shiftPlanNr, transaction);
            var dataHelper = DataHelper.GetDataHelperObject();
            IDataReader dataReader = null;
            var cargoList = new Dictionary<int, EmployeeShiftPlanCargo>();

            // ORDER BY from_date sets the order in which entries are added to the dictionary.
            var sql = "Select * from ansatt_shiftplan Where shiftplan_nr=" + DataHelper.GetParameterName("shiftPlanNr") + " ORDER BY from_date";
            try
            {
                var parameters = new[] { DataHelper.GetParameter("shiftPlanNr", shiftPlanNr) };
                dataReader = transaction == null
                                 ? dataHelper.ExecuteReader(CommandType.Text, sql, parameters)
                                 : dataHelper.ExecuteReader(transaction, CommandType.Text, sql, parameters);
                // Created once before the loop, as in GetAllShiftPlans. The same pattern and
                // constructor order repeat in GetEmployeeShiftPlans and
                // GetEmployeeShiftPlansByManager.
                var reader = new EmployeeShiftPlanReader(dataReader);
                while (dataReader.Read())
                {
                    // A repeated assignment number would make Dictionary.Add throw, and the catch
                    // below wraps that as CouldNotFetchDataException.
                    var cargo = new EmployeeShiftPlanCargo(reader.EmployeeShiftplanNr, reader.EmployeeNr, reader.ShiftplanNr,
                                                           reader.Week, reader.StartDate, reader.EndDate);
                    cargoList.Add(cargo.EmployeeShiftPlanNr, cargo);
                }
            }
            catch (Exception exception)
            {
                var cdfe = new CouldNotFetchDataException(string.Format("Employee ShiftPlan selection failed for shift: {0}", shiftPlanNr), exception) { ResourceName = "WinTidFM_Generell_KlarteIkkeViseData" };
                throw cdfe;
            }
            finally
            {
                if (dataReader != null)
                    dataReader.Close();
            }

            var liste = new GeneriskIdOgCargoListe<int, EmployeeShiftPlanCargo>(cargoList);
            Log.TraceExit(liste);
            return liste;
        }

        /// <summary>
        /// Returns, once each, the number of every plan that has at least one assignment row. It
        /// answers the CheckIfShiftPlanIsInUse question for all plans in one query.
        /// </summary>
        public List<int> GetInUseShiftPlanList(ITransactionHelper transaction)
        {
            Log.TraceEntry(transaction);
            var dataHelper = DataHelper.GetDataHelperObject();
            IDataReader dataReader = null;
            var inUseShiftPlanList = new List<int>();

            // DISTINCT removes repeats. There is no ORDER BY, so the list keeps the order in which
            // the database returns the rows.
            var sql = "SELECT Distinct shiftplan_nr FROM ansatt_shiftplan ";
            try
            {
                dataReader = transaction == null
                                 ? dataHelper.ExecuteReader(CommandType.Text, sql)
                                 : dataHelper.ExecuteReader(transaction, CommandType.Text, sql);
                while (dataReader.Read())
                {
                    // Column 0 is shiftplan_nr, converted to int.
                    inUseShiftPlanList.Add(Convert.ToInt32(dataReader[0]));
                }
            }
            catch (Exception exception)
            {
                var cdfe = new CouldNotFetchDataException("In Use ShiftPlan selection failed " + exception.Message, exception) { ResourceName = "WinTidFM_Generell_KlarteIkkeViseData" };
                throw cdfe;
            }
            finally
            {
                if (dataReader != null)
                    dataReader.Close();
            }
            Log.TraceExit(inUseShiftPlanList);
            return inUseShiftPlanList;
        }

        /// <summary>
        /// Lists all assignments of one position, matched on ansatt_nr and keyed by
        /// ansatt_shiftplan_nr.
        /// </summary>
        public GeneriskIdOgCargoListe<int, EmployeeShiftPlanCargo> GetEmployeeShiftPlans(long ansattNr, ITransactionHelper transaction)
        {
            Log.TraceEntry(ansattNr, transaction);
            var dataHelper = DataHelper.GetDataHelperObject();
            IDataReader dataReader = null;
            var cargoList = new Dictionary<int, EmployeeShiftPlanCargo>();

            var sql = "Select * from ansatt_shiftplan Where ansatt_nr=" + DataHelper.GetParameterName("ansattNr") + " ORDER BY from_date";
            try
            {
                // ansattNr is a long, matching the long position ids used in the other methods of
                // this class.
                var parameters = new[] { DataHelper.GetParameter("ansattNr", ansattNr) };
                dataReader = transaction == null
                                 ? dataHelper.ExecuteReader(CommandType.Text, sql, parameters)
                                 : dataHelper.ExecuteReader(transaction, CommandType.Text, sql, parameters);
                var reader = new EmployeeShiftPlanReader(dataReader);
                while (dataReader.Read())
                {
                    var cargo = new EmployeeShiftPlanCargo(reader.EmployeeShiftplanNr, reader.EmployeeNr, reader.ShiftplanNr,
                                                           reader.Week, reader.StartDate, reader.EndDate);
                    cargoList.Add(cargo.EmployeeShiftPlanNr, cargo);
                }
            }
            catch (Exception exception)
            {
                var cdfe = new CouldNotFetchDataException("Employee ShiftPlan selection failed for the employee: " + ansattNr, exception) { ResourceName = "WinTidFM_Generell_KlarteIkkeViseData" };
                throw cdfe;
            }
            finally
            {
                if (dataReader != null)
                    dataReader.Close();
            }

            var liste = new GeneriskIdOgCargoListe<int, EmployeeShiftPlanCargo>(cargoList);
            Log.TraceExit(liste);
            return liste;
        }

        /// <summary>
        /// Lists the assignments of every position in positionList in one query, keyed by
        /// ansatt_shiftplan_nr.
        /// </summary>
        public GeneriskIdOgCargoListe<int, EmployeeShiftPlanCargo> GetEmployeeShiftPlansByManager(List<long> positionList, ITransactionHelper transaction)
        {
            Log.TraceEntry(positionList, transaction);
            var dataHelper = DataHelper.GetDataHelperObject();
            IDataReader dataReader = null;
            var cargoList = new Dictionary<int, EmployeeShiftPlanCargo>();

            const string sql = "Select * from ansatt_shiftplan Where ({0} ) ORDER BY from_date";

            try
            {
                // An empty position list becomes "1=0", so no assignment row is returned.
                var queryPart = positionList.Count > 0 ? SQLHelper.ExpandInClause("ansatt_nr in ({0})", positionList) : "1=0";
                // SQLHelper.ExpandInClause writes the position ids into the SQL text, and the
                // query runs without parameters. A null positionList throws at Count inside the
                // try and is wrapped like any other failure.
                var nySql = string.Format(sql, queryPart);

                dataReader = transaction == null
                                 ? dataHelper.ExecuteReader(CommandType.Text, nySql)
                                 : dataHelper.ExecuteReader(transaction, CommandType.Text, nySql);
                var reader = new EmployeeShiftPlanReader(dataReader);
                while (dataReader.Read())
                {
                    var cargo = new EmployeeShiftPlanCargo(reader.EmployeeShiftplanNr, reader.EmployeeNr, reader.ShiftplanNr,
                                                           reader.Week, reader.StartDate, reader.EndDate);
                    cargoList.Add(cargo.EmployeeShiftPlanNr, cargo);
                }
            }
            catch (Exception exception)
            {
                var cdfe = new CouldNotFetchDataException("Employee ShiftPlan selection failed for the users: " + positionList, exception) { ResourceName = "WinTidFM_Generell_KlarteIkkeViseData" };
                throw cdfe;
            }
            finally
            {
                if (dataReader != null)
                    dataReader.Close();
            }

            var liste = new GeneriskIdOgCargoListe<int, EmployeeShiftPlanCargo>(cargoList);
            Log.TraceExit(liste);
            return liste;
        }

        /// <summary>
        /// Deletes one assignment by its own key, ansatt_shiftplan_nr. The plan and the position
        /// are not touched, and no row count is checked.
        /// </summary>
        public void DeleteEmployeeShiftPlan(int employeeShiftPlanNr, ITransactionHelper transaction)
        {
            Log.TraceEntry(employeeShiftPlanNr, transaction);

            var dataHelper = DataHelper.GetDataHelperObject();

            var sql = "DELETE FROM ansatt_shiftplan WHERE ansatt_shiftplan_nr=" + DataHelper.GetParameterName("employeeShiftPlanNr");

            try
            {
                var parameters = new[]
                {
                    DataHelper.GetParameter("employeeShiftPlanNr",  DataHelper.IntMin2inull(employeeShiftPlanNr))
                };

                if (transaction == null)
                    dataHelper.ExecuteNonQuery(CommandType.Text, sql, parameters);
                else
                    dataHelper.ExecuteNonQuery(transaction, CommandType.Text, sql, parameters);
            }
            catch (Exception dataAccessException)
            {
                var cdde = new CouldNotDeleteDataException("Failed to delete ansatt_shiftplan: " + employeeShiftPlanNr, dataAccessException);
                cdde.ResourceName = "WinTidFM_Generell_KlarteIkkeSletteData";
                throw cdde;
            }
            Log.TraceExit();
        }

        /// <summary>
        /// Inserts an assignment of a position to a plan and returns the new ansatt_shiftplan_nr
        /// from the identity column.
        /// </summary>
        public int InsertEmployeeShiftPlan(EmployeeShiftPlanCargo cargo, ITransactionHelper transaction)
        {
            Log.TraceEntry(cargo, transaction);
            int autogeneretedID;

            var sql = @"INSERT INTO ansatt_shiftplan (shiftplan_nr, ansatt_nr, from_date, end_date, week_nr)
                                 VALUES(" + DataHelper.GetParameterName("ShiftPlanNr") + "," + DataHelper.GetParameterName("AnsattNr") + "," + DataHelper.GetParameterName("StartDate") + @",
                                        " + DataHelper.GetParameterName("EndDate") + "," + DataHelper.GetParameterName("WeekNr") + ")";

            try
            {
                var dataHelper = DataHelper.GetDataHelperObject();

                // Appended to the INSERT so that both run in one batch and SCOPE_IDENTITY() refers
                // to this insert.
                sql = sql + " SELECT " + DataHelper.GetParameterName("output") + " = SCOPE_IDENTITY()";

                // Kept in its own variable so that the id is read from this object after the call,
                // whatever its place in the array.
                var output = DataHelper.GetParameter("output", GeneralDbType.Int, 4, ParameterDirection.Output);

                // Start and end dates go through EmptyDateTime2Null before they are bound. WeekNr
                // is stored in week_nr.
                var parameters = new[]
                    {
                        DataHelper.GetParameter("ShiftPlanNr", cargo.ShiftPlanNr),
                        DataHelper.GetParameter("AnsattNr", cargo.AnsattNr),
                        DataHelper.GetParameter("StartDate", DataHelper.EmptyDateTime2Null(cargo.StartDate)),
                        DataHelper.GetParameter("EndDate", DataHelper.EmptyDateTime2Null(cargo.EndDate)),
                        DataHelper.GetParameter("WeekNr", cargo.WeekNr),
                        output
                    };

                var result = transaction == null
                                 ? dataHelper.ExecuteNonQuery(CommandType.Text, sql, parameters)
                                 : dataHelper.ExecuteNonQuery(transaction, CommandType.Text
                                                              , sql, parameters);

                if (result == 0)
                {
                    var csde =
                        new CouldNotSaveDataException("Employee ShiftPlan saving failed ") { ResourceName = "WinTidFM_Generell_KlarteIkkeLagreData" };
                    throw csde;
                }
                // The id is read only after the row count has been checked.
                autogeneretedID = (int)output.Value;
            }
            catch (DbException ex)
            {
                // Only DbException is wrapped, the same as in InsertShiftPlan.
                var csde =
                    new CouldNotSaveDataException("Employee ShiftPlan saving failed " + ex.Message, ex) { ResourceName = "WinTidFM_Generell_KlarteIkkeLagreData" };
                throw csde;
            }
            Log.TraceExit(autogeneretedID);
            return autogeneretedID;
        }

        /// <summary>
        /// Rewrites every column of the assignment identified by cargo.EmployeeShiftPlanNr,
        /// including shiftplan_nr and ansatt_nr, so it can move an assignment to another plan or
        /// position.
        /// </summary>
        public void UpdateEmployeeShiftPlan(EmployeeShiftPlanCargo cargo, ITransactionHelper transaction)
        {
            Log.TraceEntry(cargo, transaction);

            var sql = "UPDATE ansatt_shiftplan SET shiftplan_nr=" + DataHelper.GetParameterName("ShiftPlanNr") + ", ansatt_nr=" + DataHelper.GetParameterName("AnsattNr") + @",
                                from_date=" + DataHelper.GetParameterName("StartDate") + ", end_date=" + DataHelper.GetParameterName("EndDate") + ", week_nr=" + DataHelper.GetParameterName("WeekNr") + @"
                                WHERE ansatt_shiftplan_nr=" + DataHelper.GetParameterName("EmployeeShiftPlanNr") + " ";
            try
            {
                var dataHelper = DataHelper.GetDataHelperObject();
                // EmployeeShiftPlanNr only selects the row in the WHERE clause. The dates go
                // through EmptyDateTime2Null, as on insert.
                var parameters = new[]
                    {
                        DataHelper.GetParameter("ShiftPlanNr",  cargo.ShiftPlanNr),
                        DataHelper.GetParameter("AnsattNr",  cargo.AnsattNr),
                        DataHelper.GetParameter("StartDate",  DataHelper.EmptyDateTime2Null(cargo.StartDate)),
                        DataHelper.GetParameter("EndDate",  DataHelper.EmptyDateTime2Null(cargo.EndDate)),
                        DataHelper.GetParameter("WeekNr", cargo.WeekNr),
                        DataHelper.GetParameter("EmployeeShiftPlanNr",  cargo.EmployeeShiftPlanNr)
                    };

                var result = transaction == null
                                 ? dataHelper.ExecuteNonQuery(CommandType.Text, sql, parameters)
                                 : dataHelper.ExecuteNonQuery(transaction, CommandType.Text
                                                              , sql, parameters);
                // Zero rows means that no assignment has this EmployeeShiftPlanNr.
                if (result == 0)
                {
                    var csde = new CouldNotSaveDataException("Ansatt_shiftplan updating failed ") { ResourceName = "WinTidFM_Generell_KlarteIkkeLagreData" };
                    throw csde;
                }
            }
            catch (DbException ex)
            {
                var csde = new CouldNotSaveDataException("Ansatt_shiftplan updating failed " + ex.Message, ex) { ResourceName = "WinTidFM_Generell_KlarteIkkeLagreData" };
                throw csde;
            }
            Log.TraceExit();

        }

        /// <summary>
        /// Loads every plan with its day rows in one query, instead of one GetShiftPlanRows call
        /// per plan, with the plans keyed by shiftplan_nr.
        /// </summary>
        public GeneriskIdOgCargoListe<int, ShiftPlanCargo> GetAllShiftPlansWithRows(ITransactionHelper transaction)
        {
            Log.TraceEntry(transaction);
            var dataHelper = DataHelper.GetDataHelperObject();
            IDataReader dataReader = null;
            var cargoList = new Dictionary<int, ShiftPlanCargo>();
            // Ordering by plan and then day_nr makes each plan's rows arrive together and in day
            // order, and they are appended to ShiftPlanRows in that order. For example, plan 3
            // with days 1 and 2 gives two joined rows. The first creates the cargo and adds day 1,
            // and the second finds it and adds day 2.
            var sql = @"SELECT s.shiftplan_nr, s.name, s.number_of_weeks, s.public_holiday_shift_id, s.public_holiday_id, s.is_public_holiday_allowed,
                                s.aml_setup_id, s.finished, sr.day_nr, sr.week_nr, sr.skjema_nr, sr.skjema_nr_prod
                                FROM ShiftPlan s LEFT JOIN Shiftplan_Rows sr ON (s.shiftplan_nr = sr.shiftplan_nr) ORDER BY s.shiftplan_nr, sr.day_nr";
            try
            {
                dataReader = transaction == null
                                 ? dataHelper.ExecuteReader(CommandType.Text, sql)
                                 : dataHelper.ExecuteReader(transaction, CommandType.Text, sql);
                // Reads both the header columns and the row columns of the joined result from the
                // same reader.
                var reader = new ShiftPlanWithRowsReader(dataReader);
                while (dataReader.Read())
                {
                    ShiftPlanCargo cargo;
                    // The left join gives one row per day row, so a plan seen before is reused. A
                    // plan with no rows still adds one CycleDay built from the null columns of the
                    // join.
                    if (!cargoList.TryGetValue(reader.ShiftplanNr, out cargo))
                    {
                        cargo = new ShiftPlanCargo(
                            reader.ShiftplanNr,
                            reader.Name,
                            reader.NumberOfWeeks,
                            reader.IsPublicHolidayAllowed,
                            reader.PublicHolidayId,
                            reader.PublicHolidayShiftId,
                            reader.AmlSetupId,
                            reader.Finished);
                        cargoList.Add(cargo.ShiftPlanNr, cargo);
                    }
                    // ShiftPlanRows must already be a list once the ShiftPlanCargo constructor has
                    // run, because rows are added to it here.
                    cargo.ShiftPlanRows.Add(new CycleDay(reader.DayNr, reader.SchemaNr, reader.ProductionSchemaNr));
                }

            }
            catch (Exception exception)
            {
                var cdfe = new CouldNotFetchDataException("ShiftPlan selection failed " + exception.Message, exception) { ResourceName = "WinTidFM_Generell_KlarteIkkeViseData" };
                throw cdfe;
            }
            finally
            {
                if (dataReader != null)
                    dataReader.Close();
            }
            var liste = new GeneriskIdOgCargoListe<int, ShiftPlanCargo>(cargoList);
            Log.TraceExit(liste);
            return liste;
        }


        /// <summary>
        /// Tilgjengelighet
        /// Henter en hash over hvem som er tilgjengelig på hvilke dager for det gitte tidsrommet
        /// </summary>
        public Dictionary<string, Availability> GetEmployeeAvailabilityInTimeRange(
            DateTime startTime, DateTime endTime, List<int> departmentIds, ITransactionHelper transaction
            )
        {
            // Builds, for each day from startTime to endTime, the number of positions planned on a
            // working scheme, how many of those are absent or sick, and per-position flags. All
            // data sets are read up front into dictionaries, and the day loop then works only from
            // those dictionaries.
            Log.TraceEntry(startTime, endTime, departmentIds, transaction);

            // Every query in this method passes transaction straight to ExecuteReader, with no
            // branch for a null transaction as in the other methods.
            var dataHelper = DataHelper.GetDataHelperObject();
            // Stays empty when departmentIds is empty, and then every query runs over all
            // departments.
            string filterDepartments = "";
            // With an empty department list no filter is added, so every department is included.
            // The fragment begins with AND and is appended to each query that follows.
            if (departmentIds.Count > 0)
            {
                // Skiftplan Hent avdelingene for hver enkelt ansatt og kun du ha mulighet til å se avdelinger du har rettigheter til
                filterDepartments = " AND " + SQLHelper.ExpandInClause(" ep.department_id IN ({0})", departmentIds);
            }

            // 1. Hent alle ansatte som er ansatt i alle koblinger i perioden
            string custom_sql = @"
                SELECT ansatt_nr, kalender_nr, ansatt_kalender_fra_dato 
                FROM ansatt_kalender ak INNER JOIN employee_position ep ON ak.ansatt_nr = ep.position_id
                WHERE (ep.position_end_date is null OR ep.position_end_date > " + DataHelper.GetParameterName("startTime") + @")
                AND ep.deleted = 0
                AND ak.ansatt_kalender_fra_dato between (SELECT MAX(ansatt_kalender_fra_dato)
                FROM ansatt_kalender where ansatt_nr = ep.position_id AND ansatt_kalender_fra_dato <= " + DataHelper.GetParameterName("startTime1") + ") AND " + DataHelper.GetParameterName("endTime") + @"
            ";
            // Step 1 keeps, per position, the calendar links whose from-date lies between the
            // latest link starting on or before startTime and endTime. This returns both the link
            // in force at the start and any link starting inside the range. Positions must not be
            // deleted and must end after startTime or have no end date. The department fragment
            // goes at the end of this WHERE.
            custom_sql += filterDepartments;

            // These readers are opened and closed without try/finally. If an exception is thrown
            // between open and Close, the reader stays open.
            var kalenderReader = dataHelper.ExecuteReader(transaction, CommandType.Text, custom_sql,
                DataHelper.GetParameter("startTime", startTime),
                DataHelper.GetParameter("startTime1", startTime),
                DataHelper.GetParameter("endTime", endTime)
            );
            // Maps a position to its calendar number. The value is null when the position is
            // present only because of a deviation (see step 4.5).
            var apparatPosisjonKalender = new Dictionary<long, int?>();
            // Every link read here ends up in apparatPosisjonKalender.
            while (kalenderReader.Read())
            {
                // Column 0 is the position id, read as a long, and column 1 the calendar number.
                long pos = Convert.ToInt64(kalenderReader[0]);
                int kal = Convert.ToInt32(kalenderReader[1]);
                // If a position has several calendar links in the period, the last row read wins,
                // because the query has no ORDER BY. Only one calendar per position is kept for
                // the whole range.
                apparatPosisjonKalender[pos] = kal;
            }
            // Closed before the next query is opened, so only one of these readers is open at a
            // time.
            kalenderReader.Close();
            
            
            // 2. Hent alle nødvendige kalenderregistreringer i samme tidsrom
            custom_sql = @"
                SELECT dato, kalender_nr, kalender_data_tid, skjema_nr, skjema_nr_prod FROM kalender_data kd WHERE kalender_nr IN (
                    SELECT kalender_nr FROM ansatt_kalender ak
                    JOIN employee_position ep ON ak.ansatt_nr = ep.position_id
                    AND (ep.position_end_date is null OR ep.position_end_date > " + DataHelper.GetParameterName("startTime") + @")
                    WHERE ep.deleted = 0 AND ak.ansatt_kalender_fra_dato BETWEEN (SELECT MAX(ansatt_kalender_fra_dato)
                    FROM ansatt_kalender WHERE ansatt_nr = ep.position_id AND ansatt_kalender_fra_dato <= kd.dato) AND kd.dato
                    " + filterDepartments + @"
               ) AND dato BETWEEN " + DataHelper.GetParameterName("startTime1") + " AND " + DataHelper.GetParameterName("endTime") + " AND kalender_data_tid = " + DataHelper.GetParameterName("wintidMinDate") + @"
            ";
            // Step 2 reads the calendar data rows in the range for any calendar in force on that
            // row's date for a qualifying position. The department fragment filters through the
            // subquery. Only rows whose kalender_data_tid equals the fixed DateTime bound as
            // wintidMinDate are returned. startTime and startTime1 carry the same value under two
            // names, one per placeholder.
            var kalenderDataReader = dataHelper.ExecuteReader(transaction, CommandType.Text, custom_sql,
                DataHelper.GetParameter("startTime", startTime),
                DataHelper.GetParameter("startTime1", startTime),
                DataHelper.GetParameter("endTime", endTime),
                DataHelper.GetParameter("wintidMinDate", new DateTime(2000,1,1))
            );
            // For each date and calendar, the last row read overwrites any earlier one.
            var kalenderDataRegistreringer = new Dictionary<string, Dictionary<int, SchemaNrs>>(); // <"yyyy-MM-dd", <kalender_nr, (schema_nr, schema_nr_prod)>>
            while (kalenderDataReader.Read())
            {
                // The date is cast directly and skjema_nr goes through Convert.ToInt32, and both
                // throw on DBNull, so only skjema_nr_prod may be NULL.
                DateTime dato = (DateTime) kalenderDataReader[0];
                int kalender_nr = Convert.ToInt32(kalenderDataReader[1]);
                var schemaNrMuster = Convert.ToInt32(kalenderDataReader[3]);
                int? schemaNrProd = kalenderDataReader[4] is DBNull ? null : Convert.ToInt32(kalenderDataReader[4]);
                // Dates are keyed as yyyy-MM-dd strings, which drops the time of day. The day loop
                // builds its keys in the same format, so any change must be made wherever these
                // keys are built.
                string datoString = dato.ToString("yyyy-MM-dd");
                if (!kalenderDataRegistreringer.ContainsKey(datoString))
                {
                    kalenderDataRegistreringer[datoString] = new Dictionary<int, SchemaNrs>();
                }
                kalenderDataRegistreringer[datoString][kalender_nr] = new SchemaNrs {
                    SchemaNrMustering = schemaNrMuster,
                    SchemaNrProduction = schemaNrProd
                };
            }
            kalenderDataReader.Close();


            // 3. Hent alle nødvendige beregningsskjemaer for å kunne bygge koden videre
            BeregningskjemaSqlDB bhl = new BeregningskjemaSqlDB();
            // Step 3 loads the calculation schemas with a null first argument. The day loop
            // indexes this list by a mustering scheme number to read IsWorkingSchema.
            BeregningsskjemaListe brukerKalenderListe = bhl.ListCalculationSchemas(null, transaction);
            
            
            // 4. Hent alle avvik 
            custom_sql = @"
                SELECT aak.dato, aak.ansatt_nr, aak.mskjema, aak.pskjema FROM ansatt_avvik_kalender aak
                JOIN employee_position ep ON aak.ansatt_nr = ep.position_id " + filterDepartments + @"
                WHERE aak.dato BETWEEN " + DataHelper.GetParameterName("startTime") + " AND " + DataHelper.GetParameterName("endTime") + @"
                AND (ep.position_end_date is null OR ep.position_end_date > " + DataHelper.GetParameterName("startTime1") + @")
                AND ep.deleted = 0"; ;

            // Step 4 reads calendar deviations per position and date in the range. The department
            // fragment lands after the JOIN condition and so becomes part of ON, which for this
            // inner join filters the same rows as a WHERE would. mskjema must be non-null, because
            // of the Convert.ToInt32 below.
            var avvikReader = dataHelper.ExecuteReader(transaction, CommandType.Text, custom_sql,
                DataHelper.GetParameter("startTime", startTime),
                DataHelper.GetParameter("endTime", endTime),
                DataHelper.GetParameter("startTime1", startTime)
            );
            // The last row for a date and position overwrites earlier ones, as with the calendar
            // data.
            var avvikRegistreringer = new Dictionary<string, Dictionary<long, SchemaNrs>>(); // <"yyyy-MM-dd", <ansatt_nr,>>
            
            while (avvikReader.Read())
            {
                // A deviation applies only on its own date, because the key drops any time of day.
                DateTime dato = (DateTime) avvikReader[0];
                string datoString = dato.ToString("yyyy-MM-dd");
                long ansatt_nr = Convert.ToInt64(avvikReader[1]);
                int schemaNrMuster = Convert.ToInt32(avvikReader[2]);
                int? schemaNrProd = avvikReader[3] is DBNull ? null : Convert.ToInt32(avvikReader[3]);

                // 4.5. Sett at personen har en avvik uavhengig av om personen er del av avgrensingen eller ikke
                if (!apparatPosisjonKalender.ContainsKey(ansatt_nr))
                {
                    // A null calendar marks a person added only because of a deviation.
                    // ContainsKey keeps a calendar number found in step 1, so it is not
                    // overwritten with null.
                    apparatPosisjonKalender.Add(ansatt_nr, null); // Bruk null som en markør på at personen er i listen fordi han er har avvik registrert
                }

                if (!avvikRegistreringer.ContainsKey(datoString))
                {
                    avvikRegistreringer[datoString] = new Dictionary<long, SchemaNrs>();
                }
                avvikRegistreringer[datoString][ansatt_nr] = new SchemaNrs {
                    SchemaNrMustering = schemaNrMuster,
                    SchemaNrProduction = schemaNrProd
                };
            }
            avvikReader.Close();


            // 5. Hent alle planlagte fraværsperioder
            custom_sql = @"
                SELECT fravaerskode_nr, ansatt_nr, planlagt_fravaer_fra_dato, planlagt_fravaer_til_dato FROM planlagt_fravaer pf
                JOIN employee_position ep ON pf.ansatt_nr = ep.position_id WHERE planlagt_fravaer_til_dato >= " + DataHelper.GetParameterName("startTime") + @"
                AND planlagt_fravaer_fra_dato <= " + DataHelper.GetParameterName("endTime") + @" AND ep.deleted = 0
                " + filterDepartments + @"
            ";

            // Step 5 reads the planned absences that overlap the range. For example, an absence
            // from day 1 to day 10, with a range from day 5 to day 20, passes both tests: it ends
            // after the start and begins before the end.
            var planlagtFravaerReader = dataHelper.ExecuteReader(transaction, CommandType.Text, custom_sql,
                DataHelper.GetParameter("startTime", startTime),
                DataHelper.GetParameter("endTime", endTime)
            );

            // A position may hold several periods. They are kept in read order, and the day loop
            // stops at the first one that covers the day.
            var planlagtFravaer = new Dictionary<long, List<AbsenceTimes>>(); // <ansatt_nr, <AbsenceTimes>>

            while (planlagtFravaerReader.Read())
            {
                long ansatt_nr = Convert.ToInt64(planlagtFravaerReader[1]);

                // Both ends of the period are cast directly, so they must be non-null DateTime
                // values.
                DateTime startTimeAbsence = (DateTime) planlagtFravaerReader[2];
                DateTime endTimeAbsence = (DateTime) planlagtFravaerReader[3];

                if (!planlagtFravaer.ContainsKey(ansatt_nr))
                {
                    planlagtFravaer[ansatt_nr] = new List<AbsenceTimes>();
                }

                planlagtFravaer[ansatt_nr].Add(new AbsenceTimes
                {
                    AbsenceStartTime = startTimeAbsence,
                    AbsenceEndTime = endTimeAbsence
                });
            }
            planlagtFravaerReader.Close();

            //Sykdom
            var avvik = dataHelper.ExecuteReader(transaction, CommandType.Text, @"SELECT avviks_nr, ansatt_nr, avvik_fradato, avvik_tildato FROM ansatt_avvik aa 
                JOIN employee_position ep ON aa.ansatt_nr = ep.position_id WHERE avvik_tildato >= " + DataHelper.GetParameterName("startTime") + @"
                AND avvik_fradato <= " + DataHelper.GetParameterName("endTime") + @" AND ep.deleted = 0 " + filterDepartments, 
                DataHelper.GetParameter("startTime", startTime), DataHelper.GetParameter("endTime", endTime)
            );

            // Sick leave comes from ansatt_avvik, using the same overlap test as planned absence,
            // and is collected per position in the same shape. This is a different table from the
            // calendar deviations of step 4.
            var sykdom = new Dictionary<long, List<SickLeaveTimes>>(); // <ansatt_nr, <SickLeaveTimes>>

            while (avvik.Read())
            {
                long ansatt_nr = Convert.ToInt64(avvik[1]);

                DateTime startTimeAbsence = (DateTime) avvik[2];
                DateTime endTimeAbsence = (DateTime) avvik[3];

                if (!sykdom.ContainsKey(ansatt_nr))
                {
                    sykdom[ansatt_nr] = new List<SickLeaveTimes>();
                }

                sykdom[ansatt_nr].Add(new SickLeaveTimes
                {
                    SickLeaveStartTime = startTimeAbsence,
                    SickLeaveEndTime = endTimeAbsence
                });
            }
            avvik.Close();

            // 3.5 Forbered for å bygge opp tilgjengeligheten
            // Var vi er i starten på iterasjonen (Starter på uken som tar hensyn til avdelingsdata)
            DateTime currentDate = startTime;
            // Keyed by yyyy-MM-dd. One entry is added for every day walked, even a day on which no
            // position qualifies.
            var availabilityDictionary = new Dictionary<string, Availability>();
            // Position data from BrukerSqlDb decides, day by day, which of the collected positions
            // are active. A position it does not return counts as inactive, because the filter
            // falls back to false.
            var brukerSqlDb = new BrukerSqlDb();
            // Loads position data for every person collected so far, including those with
            // deviations only, so that IsActiveOn can be checked each day.
            var positionCargos = brukerSqlDb.ListPositionsInLists(apparatPosisjonKalender.Keys.ToList(), transaction).Select(x => x.Value).ToList();
            // Walks every calendar day from startTime to endTime inclusive. When startTime is
            // later than endTime the loop never runs and an empty dictionary is returned. Keys are
            // "yyyy-MM-dd" strings, so a time of day on startTime is kept in currentDate and is
            // compared as is against absence and sick-leave bounds.
            while (currentDate <= endTime) // 6. Gå gjennom hver dag i perioden
            {
                // 6.1. Gå gjennom alle for alle dates folk har registreringer på ellers
                string datoStringKey = currentDate.ToString("yyyy-MM-dd");
                // The totals start at zero each day. Date is currentDate, which carries the time
                // of day of startTime.
                var availability = new Availability
                {
                    Planned = 0,
                    Absent = 0,
                    Sick = 0,
                    Positions = new Dictionary<long, Availability.PositionAvailability>(), // <ansatt_nr, (isPlanned, isAbsent)>
                    Date = currentDate
                };
                // Stored before the positions are processed, so the entry exists even when every
                // position is skipped.
                availabilityDictionary[datoStringKey] = availability;
                
                // Gjennomgang av hver posisjon
                foreach (KeyValuePair<long, int?> posisjonKalenderPair in apparatPosisjonKalender.Where(x => positionCargos.FirstOrDefault(y => y.PositionId == x.Key)?.IsActiveOn(availability.Date) ?? false))
                {
                    // Only positions whose cargo reports IsActiveOn for this day reach here. A
                    // position collected only because of a deviation can reach here too, with a
                    // null calendar.
                    long posisjon = posisjonKalenderPair.Key;
                    int? kalender = posisjonKalenderPair.Value; // Kalender Nr vil være null om personen er med på grunn av avvik.
                    // Set from exactly one source below. A position with neither a deviation nor
                    // calendar data on this day is skipped and does not appear in Positions for
                    // the day.
                    int schemaNrMuster;

                    // A deviation registered for the person on this date takes precedence over the
                    // calendar. The calendar is only consulted when there is no deviation and the
                    // person came in through step 1 with a calendar number.
                    if (avvikRegistreringer.ContainsKey(datoStringKey) && avvikRegistreringer[datoStringKey].ContainsKey(posisjon))
                    {
                        // For example, if position 7 uses calendar 12 with mustering scheme 4 on
                        // day D but has a deviation with scheme 9 on D, scheme 9 is used.
                        schemaNrMuster = avvikRegistreringer[datoStringKey][posisjon].SchemaNrMustering;
                    } else if (kalender != null && kalenderDataRegistreringer.ContainsKey(datoStringKey) && kalenderDataRegistreringer[datoStringKey].ContainsKey(kalender.Value))
                    {
                        // Reached only for a position with a calendar from step 1 and a calendar
                        // data row for that calendar on this date.
                        schemaNrMuster = kalenderDataRegistreringer[datoStringKey][kalender.Value].SchemaNrMustering;
                    } else
                    {
                        // Håndteres ikke fordi vi er for tidlig i kalenderen.
                        continue;
                    }
                    
                    // Each position is visited once per day, so this creates its entry, with all
                    // flags false, on the first visit.
                    if (!availabilityDictionary[datoStringKey].Positions.ContainsKey(posisjon))
                    {
                        var tempPosition = new Availability.PositionAvailability
                        {
                            IsPlanned = false,
                            IsAbsent = false,
                            IsSick = false,
                        };
                            
                        availabilityDictionary[datoStringKey].Positions[posisjon] = tempPosition;
                    }

                    // skalTelle is true only on working-scheme days. Sick and Absent totals go up
                    // only for those days, while the per-position IsSick and IsAbsent flags are
                    // set on any day that has a scheme.
                    bool skalTelle = false;
                    // Hvis disse mskjema er et arbeidsskjema.
                    if (brukerKalenderListe[schemaNrMuster].IsWorkingSchema)
                    {
                        skalTelle = true;
                        // Planned goes up once per position with a working scheme on the day.
                        // Three active positions, two of them on working schemes, give Planned =
                        // 2.
                        availabilityDictionary[datoStringKey].Planned++;
                        availabilityDictionary[datoStringKey].Positions[posisjon].IsPlanned = true;
                    }

                    // Oppdaterer med sykdom.
                    if (sykdom.ContainsKey(posisjon))
                    {
                        // posisjon er syk nå
                        foreach (var sykemelding in sykdom[posisjon])
                        {
                            // Both bounds are inclusive and are compared with currentDate,
                            // including its time of day. A leave ending at midnight of day D does
                            // not cover currentDate at 08:00 on D, but it does when startTime is
                            // at midnight.
                            if (sykemelding.SickLeaveStartTime <= currentDate && sykemelding.SickLeaveEndTime >= currentDate)
                            {
                                availabilityDictionary[datoStringKey].Positions[posisjon].IsSick = true;
                                if (skalTelle)
                                {
                                    availabilityDictionary[datoStringKey].Sick++;
                                }
                                // Only one overlapping sick-leave period is needed per day.
                                // Breaking out of the loop keeps Sick from going up more than once
                                // when periods overlap.
                                break;
                            }
                        }
                    }

                    // Oppdaterer med fravær.
                    if (planlagtFravaer.ContainsKey(posisjon))
                    {
                        // Fordi det eksisterer en iterasjon i posisjonkalender/AvvikKalender så vil felles kodet kunne holde.
                        // Det kommer bare en registrering per posisjon per dag der.

                        foreach (var fravær in planlagtFravaer[posisjon])
                        {
                            // The same inclusive comparison against currentDate as for sick leave.
                            if (fravær.AbsenceStartTime <= currentDate && fravær.AbsenceEndTime >= currentDate)
                            {
                                // A person who is both sick and on planned absence adds to Sick
                                // only, never to Absent, so the day totals do not count them
                                // twice. This works only because the sickness check runs first. If
                                // the two blocks swap places, the person is counted under both.
                                if (!availabilityDictionary[datoStringKey].Positions[posisjon].IsSick && skalTelle)
                                {
                                    availabilityDictionary[datoStringKey].Absent++;
                                }
                                // IsAbsent is set even when the position is sick. On a working
                                // day, a sick position on planned absence has IsSick and IsAbsent
                                // both true, while only Sick went up by one.
                                availabilityDictionary[datoStringKey].Positions[posisjon].IsAbsent = true;
                                // Likewise, overlapping planned absences add at most one to Absent
                                // for the day.
                                break;
                            }
                        }
                    }
                }
                
                // AddDays keeps the time of day. With startTime at 08:00 on day 1 and endTime at
                // 00:00 on day 3, days 1 and 2 are walked. Day 3 at 08:00 is later than endTime,
                // so the loop stops.
                currentDate = currentDate.AddDays(1);
            }

            Log.TraceExit(availabilityDictionary);
            return availabilityDictionary;
        }
        
        /// <summary>
        /// Hjelpeklasse for GetEmployeeAvailabilityInTimeRange
        /// </summary>
        private class SchemaNrs
        {
            /// <summary>
            /// Mustering scheme number for the day, the one checked for IsWorkingSchema.
            /// </summary>
            public int SchemaNrMustering;
            /// <summary>
            /// Production scheme number, null when the column was NULL.
            /// </summary>
            public int? SchemaNrProduction;
        }
        
        
        /// <summary>
        /// Hjelpeklasse for GetEmployeeAvailabilityInTimeRange
        /// </summary>
        private class AbsenceTimes
        {
            /// <summary>
            /// Start of a planned absence, inclusive in the day loop.
            /// </summary>
            public DateTime AbsenceStartTime;
            /// <summary>
            /// End of a planned absence, inclusive in the day loop.
            /// </summary>
            public DateTime AbsenceEndTime;
        }
        
        
        /// <summary>
        /// Hjelpeklasse for GetEmployeeAvailabilityInTimeRange
        /// </summary>
        private class SickLeaveTimes
        {
            /// <summary>
            /// Start of a sick-leave period from ansatt_avvik, inclusive in the day loop.
            /// </summary>
            public DateTime SickLeaveStartTime;
            /// <summary>
            /// End of the sick-leave period, inclusive in the day loop.
            /// </summary>
            public DateTime SickLeaveEndTime;

        }
        
        /// <summary>
        /// Lists the assignments of the given plans for all non-deleted positions. Passing null
        /// position ids to the overload below means no position filter.
        /// </summary>
        [Log]
        public List<EmployeeShiftPlanCargo> ListAssignedShiftPlansByIds(List<int> shiftPlanIds, ITransactionHelper transaction)
        {
            return ListAssignedShiftPlansByIds(shiftPlanIds, null, transaction);
        }

        /// <summary>
        /// Returns assignments joined to their positions, with the dates cut to the span where both
        /// the assignment and the position run. Plans and positions are optional filters: null
        /// skips a filter, while an empty positionIds returns nothing.
        /// </summary>
        [Log]
        public List<EmployeeShiftPlanCargo> ListAssignedShiftPlansByIds(List<int> shiftPlanIds, List<long> positionIds, ITransactionHelper transaction)
        {
            // An empty position list (as opposed to null) means "no positions", so the result is
            // empty without running a query. A null list means no filter on positions.
            if (positionIds != null && !positionIds.Any())
                return new List<EmployeeShiftPlanCargo>();

            // The column aliases match the EmployeeShiftPlanCargo properties, so Dapper maps them
            // by name, and renaming an alias leaves that property at its default. StartDate is the
            // later of position start and assignment start. EndDate is the assignment end when the
            // position ends later or either end is NULL, and otherwise the position end. Example:
            // an assignment from day 10 to day 40 and a position from day 5 to day 30 give
            // StartDate day 10 and EndDate day 30.
            const string sql =
                @"SELECT ansatt_shiftplan_nr AS EmployeeShiftPlanNr, shiftplan_nr AS ShiftPlanNr, ansatt_nr AS AnsattNr,
                                CASE WHEN position_start_date < from_date THEN from_date
                                ELSE position_start_date END AS StartDate,
                                CASE WHEN position_end_date > end_date OR position_end_date IS NULL or end_date IS NULL THEN end_date
                                ELSE position_end_date END AS EndDate, week_nr AS WeekNr
                                FROM ansatt_shiftplan JOIN employee_position ON ansatt_shiftplan.ansatt_nr = employee_position.position_id {0} ";
            // SqlInPartHelper builds the IN fragments from the given lists. It is disposed after
            // the query, so the query must run inside this using block.
            using (var inHelper =
                new SqlInPartHelper(transaction, 200, 1000, nameof(ListAssignedShiftPlansByIds)))
            {
                // employee_position.deleted = 0 is the base condition, and each IN fragment from
                // inHelper is added to it. Each clause is wrapped in parentheses when they are
                // joined, so conditions inside a fragment stay grouped.
                var whereClauses = new List<string>
                {
                    "employee_position.deleted = 0"
                };
                // A null or empty shiftPlanIds adds no filter, so assignments for every shift plan
                // are returned.
                if (!shiftPlanIds.IsNullOrEmpty())
                    whereClauses.Add(inHelper.GetInPart(shiftPlanIds, "shiftplan_nr"));
                // positionIds is null or non-empty here, because an empty list has already
                // returned. Only a non-empty list adds a filter.
                if (!positionIds.IsNullOrEmpty())
                    whereClauses.Add(inHelper.GetInPart(positionIds, "ansatt_nr"));

                // "employee_position.deleted = 0" is always present, so the WHERE clause is never
                // empty.
                var whereSql = "WHERE " + string.Join(" AND ", whereClauses.Select(clause => "(" + clause + ")"));

                // Runs while inHelper is still alive, with string.Format placing the WHERE text at
                // {0}. With shiftPlanIds 1 and 2 and no positions, the text ends in WHERE
                // (employee_position.deleted = 0) AND (the shiftplan_nr fragment).
                return DapperHelper.Query<EmployeeShiftPlanCargo>(string.Format(sql, whereSql), transaction).AsList();
            }
        }
    }
}
