/*
 * Reads and writes department rows in the avdeling table, plus lookups in the firma,
 * stillingskategori and ansatt tables and clean-up of department references in several shift
 * tables. Most methods get an IDataHelper from DataHelper.GetDataHelperObject and build SQL with
 * placeholders from DataHelper.GetParameterName. They run it on its own when the transaction
 * argument is null, or inside the given ITransactionHelper otherwise. Readers are closed in
 * finally blocks, so a failed read does not leave one open. A few methods go through DapperHelper
 * with anonymous or DynamicParameters objects instead. The only shared state is the static trace
 * logger.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using Dapper;
using log4net;
using SupportLibrary;
using SupportLibrary.Data;
using SupportLibrary.Exceptions;
using SupportLibrary.Extensions;
using SupportLibrary.Logging;
using Calmeria.Cargo;
using Calmeria.Cargo.Enhet;
using Calmeria.Cargo.Felles;
using Calmeria.DataAccess.Felles;
using Calmeria.DataAccess.Shared;

namespace Calmeria.DataAccess
{
    using Kryptering;
    /// <summary>
    /// Stateless data-access class: each call builds its own helper, command and reader, so one
    /// instance can serve any number of calls in sequence.
    /// </summary>
    public class EnhetSqlDB : AbstractDataAccess
    {
        /// <summary>
        /// Only traces entry and exit; there are no instance fields to set up.
        /// </summary>
        public EnhetSqlDB()
        {
            Log.TraceEntry();
            Log.TraceExit();
        }

        /// <summary>
        /// Static, so every instance writes to the same trace logger.
        /// </summary>
        private static readonly ITraceLog Log = LogHelper.GetTraceLogger(typeof(EnhetSqlDB));

        /// <summary>
        /// Returns every firma row as an id/name pair, with no filter and no ordering.
        /// </summary>
        public IdOgStrengListe ListFirma(ITransactionHelper transaction)
        {
            Log.TraceEntry(transaction);

            IdOgStrengListe cargo = new IdOgStrengListe();
            IDataReader reader = null;

            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            // Columns are renamed to id and navn; ListAvdeling and ListStillingKategori use the
            // same aliases with IdOgNavnReader.
            string query = "Select firma_nr id,firma_navn navn from firma";

            try
            {
                // A null transaction runs the query on its own; otherwise it runs inside the
                // caller's transaction and sees that transaction's uncommitted changes.
                reader = transaction == null ? dataHelper.ExecuteReader(CommandType.Text, query) : dataHelper.ExecuteReader(transaction, CommandType.Text, query);
                // The wrapper is created once, before the loop, and its Id and Navn are read after
                // each reader.Read(), so they reflect the row the loop has just moved to.
                IdOgNavnReader idnavnreader = new IdOgNavnReader(reader);

                while (reader.Read())
                    cargo.Add(idnavnreader.Id, idnavnreader.Navn);
            }
            catch (DbException ex)
            {
                // Database errors get the same message as any other failure; the original
                // exception is kept as the inner exception.
                throw new CouldNotFetchDataException("Feil oppsto under henting av firma list", ex);
            }
            catch (Exception ex)
            {
                throw new CouldNotFetchDataException("Feil oppsto under henting av firma list", ex);
            }
            finally
            {
                // The reader is still null if ExecuteReader threw, hence the check before closing.
                if (reader != null)
                    reader.Close();
            }

            Log.TraceExit(cargo);
            return cargo;
        }

        /// <summary>
        /// Like ListAvdeling, but keyed by the string avdeling_nr_alfa column and read through
        /// IdNavnOgNavnReader.
        /// </summary>
        public StringIdOgStringListe ListAvdelingAlfa(ITransactionHelper transaction)
        {
            Log.TraceEntry(transaction);

            StringIdOgStringListe cargo = new StringIdOgStringListe();
            IDataReader reader = null;

            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            // The avdeling_nr >= 0 filter leaves out rows with negative department numbers, as do
            // most department queries in this class.
            string query = "Select avdeling_nr_alfa id,avdeling_navn navn FROM avdeling " +
                           "WHERE avdeling_nr >= 0";

            try
            {
                reader = transaction == null ? dataHelper.ExecuteReader(CommandType.Text, query) : dataHelper.ExecuteReader(transaction, CommandType.Text, query);
                IdNavnOgNavnReader idnavnreader = new IdNavnOgNavnReader(reader);

                while (reader.Read())
                    cargo.Add(idnavnreader.Id, idnavnreader.Navn);
            }
            catch (DbException ex)
            {
                throw new CouldNotFetchDataException("Feil oppsto under henting av avdeling list", ex);
            }
            catch (Exception ex)
            {
                throw new CouldNotFetchDataException("Feil oppsto under henting av avdeling list", ex);
            }
            finally
            {
                if (reader != null)
                    reader.Close();
            }

            Log.TraceExit(cargo);
            return cargo;
        }

        /// <summary>
        /// Returns departments with non-negative avdeling_nr as integer id/name pairs, in the order
        /// the database returns them.
        /// </summary>
        public IdOgStrengListe ListAvdeling(ITransactionHelper transaction)
        {
            Log.TraceEntry(transaction);

            IdOgStrengListe cargo = new IdOgStrengListe();
            IDataReader reader = null;

            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            string query = "Select avdeling_nr id,avdeling_navn navn FROM avdeling " +
                           "WHERE avdeling_nr >= 0";

            try
            {
                reader = transaction == null ? dataHelper.ExecuteReader(CommandType.Text, query) : dataHelper.ExecuteReader(transaction, CommandType.Text, query);
                IdOgNavnReader idnavnreader = new IdOgNavnReader(reader);

                while (reader.Read())
                    cargo.Add(idnavnreader.Id, idnavnreader.Navn);
            }
            catch (DbException ex)
            {
                throw new CouldNotFetchDataException("Feil oppsto under henting av avdeling list", ex);
            }
            catch (Exception ex)
            {
                throw new CouldNotFetchDataException("Feil oppsto under henting av avdeling list", ex);
            }
            finally
            {
                if (reader != null)
                    reader.Close();
            }

            Log.TraceExit(cargo);
            return cargo;
        }

        /// <summary>
        /// Builds full AvdelingCargo objects from five columns. There is no catch block, so
        /// database exceptions reach the caller unwrapped rather than as
        /// CouldNotFetchDataException.
        /// </summary>
        public AvdelingListe ListAvdelingIdAlfa(ITransactionHelper transaction)
        {
            Log.TraceEntry(transaction);

            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataReader reader = null;
            AvdelingListe cargo;
            string query = "SELECT avdeling_nr, avdeling_navn, konsern_nr, avdeling_nr_alfa, manager_ansatt_nr FROM avdeling WHERE avdeling_nr >= 0";
            try
            {
                reader = transaction == null ? dataHelper.ExecuteReader(CommandType.Text, query) : dataHelper.ExecuteReader(transaction, CommandType.Text, query);
                var avdelinger = new List<AvdelingCargo>();
                var departmentReader = new DepartmentReader(reader);
                // Rows are advanced through DepartmentReader.Read() here, rather than the raw
                // reader as in the other loops.
                while (departmentReader.Read())
                {
                    avdelinger.Add(new AvdelingCargo(departmentReader.DepartmentId, departmentReader.Name, departmentReader.KonsernNr, departmentReader.AlphaId, departmentReader.ManagerEmployeeId));
                }

                // cargo is assigned only after every row is read; any exception leaves the method
                // before the trace call.
                cargo = new AvdelingListe(avdelinger);
            }
            finally
            {
                if (reader != null)
                    reader.Close();
            }
            Log.TraceExit(cargo);
            return cargo;
        }

        /// <summary>
        /// Looks up one department by its alfa id. The value is bound as a parameter; only the
        /// placeholder name is concatenated into the SQL text.
        /// </summary>
        public AvdelingCargo HentAvdelingAlfa(string avdelingNr, ITransactionHelper transaction)
        {
            Log.TraceEntry(avdelingNr, transaction);

            AvdelingCargo cargo = null;
            IDataReader reader = null;

            IDataHelper dataHelper = DataHelper.GetDataHelperObject();

            IDataParameter[] parms ={
				DataHelper.GetParameter("avdelingNr", avdelingNr)
                };
            string query = "select * from avdeling where avdeling_nr_alfa=" + DataHelper.GetParameterName("avdelingNr");

            try
            {
                reader = transaction == null ? dataHelper.ExecuteReader(CommandType.Text, query, parms) : dataHelper.ExecuteReader(transaction, CommandType.Text, query, parms);

                // No matching row raises DataNotFoundException. Because it is thrown inside the
                // try, the catch below wraps it, so the caller receives it as the inner exception
                // of a CouldNotFetchDataException.
                if (!reader.Read())
                {
                    var exception = new DataNotFoundException("Angitt avdeling fantes ikke i databasen. Avdeling_nr = " + avdelingNr);

                    if (reader != null)
                        reader.Close();

                    throw exception;
                }

                // Only the first matching row is turned into a cargo; any further rows with the
                // same alfa id are ignored.
                var departmentReader = new DepartmentReader(reader);
                cargo = new AvdelingCargo(departmentReader.DepartmentId, departmentReader.Name, departmentReader.KonsernNr, departmentReader.AlphaId, departmentReader.ManagerEmployeeId);
            }
            catch (Exception ex)
            {
                throw new CouldNotFetchDataException("Feil oppsto under henting av avdeling_nr:" + avdelingNr, ex);
            }
            finally
            {
                if (reader != null)
                    reader.Close();
            }

            Log.TraceExit(cargo);
            return cargo;
        }

        /// <summary>
        /// Returns (number, name) pairs for the given department numbers. Unlike the list methods
        /// above, this query has no avdeling_nr &gt;= 0 filter.
        /// </summary>
        public List<(int departmentid, string departmentName)> ListDepartmentNamesForDepartmentIds(IEnumerable<int> departmentIds, ITransactionHelper transaction)
        {
            Log.TraceEntry(departmentIds);

            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataReader reader = null;
            List<(int departmentid, string departmentName)> cargo = new List<(int departmentid, string departmentName)>();
            string query = "SELECT avdeling_nr, avdeling_navn FROM avdeling WHERE ({0})";

            try
            {
                // SQLHelper.ExpandInClause fills the IN list from departmentIds, and the result is
                // wrapped in parentheses inside the outer WHERE template.
                string queryA = string.Format(
                    query,
                    SQLHelper.ExpandInClause(
                        "avdeling_nr in ({0})",
                        departmentIds)
                    );

                reader = transaction == null
                    ? dataHelper.ExecuteReader(
                    CommandType.Text,
                    queryA)
                    : dataHelper.ExecuteReader(
                    transaction,
                    CommandType.Text,
                    queryA);

                while (reader.Read())
                {
                    // DataHelper.Null2IntMin turns a NULL number into int.MinValue, the same
                    // sentinel GetMaxDepartmentID checks for.
                    var avdelingValue = (departmentid: DataHelper.Null2IntMin(reader[0]), departmentName: DataHelper.Null2NullString(reader[1]));

                    cargo.Add(avdelingValue);
                }
                // Exit is traced inside the try and without the result, so a failed call traces
                // only the catch.
                Log.TraceExit();
            }
            catch (Exception ex)
            {
                // Logs the exception and rethrows it with a bare throw, which keeps the original
                // stack trace; it is not wrapped.
                Log.TraceCatch(ex);
                throw;
            }
            finally
            {
                if (reader != null)
                    reader.Close();
            }

            return cargo;
        }

        /// <summary>
        /// Same flow as HentAvdelingAlfa, but matching the numeric avdeling_nr: a missing row
        /// reaches the caller as a DataNotFoundException inside a CouldNotFetchDataException.
        /// </summary>
        public AvdelingCargo HentAvdeling(int avdelingNr, ITransactionHelper transaction)
        {
            Log.TraceEntry(avdelingNr, transaction);

            AvdelingCargo cargo = null;
            IDataReader reader = null;

            IDataHelper dataHelper = DataHelper.GetDataHelperObject();

            IDataParameter[] parms ={
				DataHelper.GetParameter("avdelingNr", avdelingNr)
                };
            string query = "select * from avdeling where avdeling_nr = " + DataHelper.GetParameterName("avdelingNr");

            try
            {
                reader = transaction == null ? dataHelper.ExecuteReader(CommandType.Text, query, parms) : dataHelper.ExecuteReader(transaction, CommandType.Text, query, parms);

                if (!reader.Read())
                {
                    var exception = new DataNotFoundException("Angitt avdeling fantes ikke i databasen. Avdeling_nr = " + avdelingNr);

                    if (reader != null)
                        reader.Close();

                    throw exception;
                }

                var departmentReader = new DepartmentReader(reader);
                cargo = new AvdelingCargo(departmentReader.DepartmentId, departmentReader.Name, departmentReader.KonsernNr, departmentReader.AlphaId, departmentReader.ManagerEmployeeId);
            }
            catch (Exception ex)
            {
                throw new CouldNotFetchDataException("Feil oppsto under henting av avdeling_nr:" + avdelingNr, ex);
            }
            finally
            {
                if (reader != null)
                    reader.Close();
            }

            Log.TraceExit(cargo);
            return cargo;
        }
    

        /// <summary>
        /// Tracing comes from LogAttribute instead of explicit Log calls. With a null or empty
        /// departmentIds there is no extra filter, and every department with avdeling_nr &gt;= 0 is
        /// returned.
        /// </summary>
        [LogAttribute]
        public List<DepartmentNameNrCargo> ListDepartmentNameNrAlfa(List<int> departmentIds, ITransactionHelper transaction)
        {
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataReader reader = null;

            var cargo = new List<DepartmentNameNrCargo>();
            string query = @"SELECT avdeling_nr, avdeling_navn, avdeling_nr_alfa FROM avdeling WHERE avdeling_nr >= 0";

            try
            {
                string expDeptIds = "";
                if (!departmentIds.IsNullOrEmpty())
                {
                    string queryDept = SQLHelper.ExpandInClause(
                        "avdeling_nr IN ({0})",
                         departmentIds);

                    // For ids [3, 7] the final SQL becomes the base query followed by " AND ("
                    // plus the expanded IN clause and ")". The parentheses keep the expansion
                    // grouped under the AND.
                    expDeptIds = " AND (" + queryDept + ")";
                }
                string queryA = query + expDeptIds;

                reader = transaction == null
                    ? dataHelper.ExecuteReader(CommandType.Text, queryA)
                    : dataHelper.ExecuteReader(transaction,
                    CommandType.Text, queryA);

                var departmentReader = new DepartmentNameNrReader(reader);

                while (reader.Read())
                {
                    cargo.Add(new DepartmentNameNrCargo(departmentReader.DepartmentNr,
                        departmentReader.DepartmentName,
                        departmentReader.DepartmentNrAlpha));
                }

                // Returning from inside the try still runs the finally block, so the reader is
                // closed after the list is built.
                return cargo;
            }
            finally
            {
                if (reader != null)
                    reader.Close();
            }
        }

        /// <summary>
        /// Loads all job-category rows into a dictionary keyed by id and wraps it in
        /// GeneriskIdOgVerdiListe.
        /// </summary>
        public GeneriskIdOgVerdiListe<int, string> ListStillingKategori(ITransactionHelper transaction)
        {
            Log.TraceEntry(transaction);
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataReader reader = null;

            var ret = new Dictionary<int, string>();

            string query = "Select stillingskategori_nr Id,stillingskategori_navn Navn from stillingskategori";

            try
            {
                reader = transaction == null
                           ? dataHelper.ExecuteReader(CommandType.Text, query)
                           : dataHelper.ExecuteReader(transaction,
                                                      CommandType.Text, query);

                var idnavnreader = new IdOgNavnReader(reader);

                // Dictionary.Add throws ArgumentException if two rows share an id; nothing here
                // catches it.
                while (reader.Read())
                    ret.Add(idnavnreader.Id, idnavnreader.Navn);
            }
            finally
            {
                if (reader != null)
                    reader.Close();
            }

            var cargo = new GeneriskIdOgVerdiListe<int, string>(ret);
            Log.TraceExit(cargo);
            return cargo;
        }

        /// <summary>
        /// Returns every column of each department with non-negative avdeling_nr. This is the only
        /// list query here with an ORDER BY, so the result is sorted by number.
        /// </summary>
        public RelationCargoList<AvdelingCargo> ListDepartment(ITransactionHelper transaction)
        {
            Log.TraceEntry(transaction);
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataReader reader = null;

            var cargos = new List<AvdelingCargo>();

            string query = "SELECT * FROM avdeling WHERE avdeling_nr >= 0 ORDER BY avdeling_nr ASC";

            try
            {
                reader = transaction == null
                    ? dataHelper.ExecuteReader(CommandType.Text, query)
                             : dataHelper.ExecuteReader(transaction, CommandType.Text, query);

                var departmentReader = new DepartmentReader(reader);

                while (reader.Read())
                {
                    var cargo = new AvdelingCargo(departmentReader.DepartmentId, departmentReader.Name, departmentReader.KonsernNr, departmentReader.AlphaId,departmentReader.ManagerEmployeeId);
                    cargos.Add(cargo);
                }
            }
            finally
            {
                if (reader != null)
                    reader.Close();
            }

            var returns = new RelationCargoList<AvdelingCargo>(cargos);
            Log.TraceExit(returns);
            return returns;
        }

        /// <summary>
        /// Returns the highest non-negative avdeling_nr, or 0 when there is none. For example, rows
        /// 0, 4 and 9 give 9.
        /// </summary>
        public int GetMaxDepartmentID(ITransactionHelper transaction)
        {
            Log.TraceEntry(transaction);
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataReader reader = null;

            int cnt;
            string query = "select max(avdeling_nr) from avdeling WHERE avdeling_nr >= 0";

            try
            {
                reader = transaction == null ? dataHelper.ExecuteReader(CommandType.Text, query) : dataHelper.ExecuteReader(transaction, CommandType.Text, query);

                // An aggregate query always returns exactly one row, so the result of Read() is
                // not checked.
                reader.Read();

                // MAX over no rows is NULL, which Null2IntMin turns into int.MinValue and the next
                // check turns into 0.
                cnt = DataHelper.Null2IntMin(reader[0]);
                if (cnt == int.MinValue)
                    cnt = 0;
            }
            finally
            {
                if (reader != null)
                    reader.Close();
            }
            Log.TraceExit(cnt);
            return cnt;
        }

        /// <summary>
        /// Inserts one department with the number supplied by the caller; nothing here generates a
        /// number or sets konsern_nr.
        /// </summary>
        public void NewDepartment(AvdelingCargo avdelingCargo, ITransactionHelper transaction)
        {
            Log.TraceEntry(avdelingCargo, transaction);
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();

            int iRows;

            string query =
                "INSERT INTO avdeling (avdeling_nr, avdeling_navn, avdeling_nr_alfa, manager_ansatt_nr) VALUES (" +
                DataHelper.GetParameterName("AvdelingNr") + "," +
                DataHelper.GetParameterName("Navn") + "," +
                DataHelper.GetParameterName("Alfa") + "," +
                DataHelper.GetParameterName("ManagerEmployeeId") + ")";

            try
            {
                // Navn and Alfa go through DataHelper.EmptyString2Null and ManagerEmployeeId
                // through DataHelper.IntMin2inull before binding, the same conversions
                // UpdateDepartment applies.
                IDataParameter[] parms = {DataHelper.GetParameter("AvdelingNr", avdelingCargo.AvdelingNr),
                                          DataHelper.GetParameter("Navn", DataHelper.EmptyString2Null(avdelingCargo.Navn)),
                                          DataHelper.GetParameter("Alfa", DataHelper.EmptyString2Null(avdelingCargo.Alfa)),
                                          DataHelper.GetParameter("ManagerEmployeeId", DataHelper.IntMin2inull(avdelingCargo.ManagerEmployeeId))
                                          };

                iRows = transaction == null
                    ? dataHelper.ExecuteNonQuery(CommandType.Text, query, parms)
                    : dataHelper.ExecuteNonQuery(transaction, CommandType.Text,
                    query, parms);
            }
            catch (DbException errEx)
            {
                // For database errors, only the DbException message is put into the new
                // exception's text; other errors are attached as the inner exception.
                throw new CouldNotFetchDataException("Insert new department Failed " + errEx.Message);
            }
            catch (Exception ex)
            {
                throw new CouldNotFetchDataException("Error while inserting new department setup: ", ex);
            }

            // The affected-row count is only traced; callers get no result from the insert.
            Log.TraceExit(iRows);
        }

        /// <summary>
        /// Overwrites name, alfa id and manager of the row with the given AvdelingNr. A number that
        /// matches no row changes nothing and raises no error.
        /// </summary>
        public void UpdateDepartment(AvdelingCargo cargo, ITransactionHelper transaction)
        {
            Log.TraceEntry(cargo, transaction);
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataReader reader = null;

            string query =
                "update avdeling set avdeling_navn=" + DataHelper.GetParameterName("Navn") +
                    ",avdeling_nr_alfa=" + DataHelper.GetParameterName("Alfa") +
                    ", manager_ansatt_nr=" + DataHelper.GetParameterName("ManagerEmployeeId") +
                    " where avdeling_nr=" + DataHelper.GetParameterName("AvdelingNr");

            try
            {
                IDataParameter[] parms ={
                                            DataHelper.GetParameter("Navn", DataHelper.EmptyString2Null(cargo.Navn)),
                                            DataHelper.GetParameter("Alfa", DataHelper.EmptyString2Null(cargo.Alfa)),
                                            DataHelper.GetParameter("ManagerEmployeeId", DataHelper.IntMin2inull(cargo.ManagerEmployeeId)),
                                            DataHelper.GetParameter("AvdelingNr", cargo.AvdelingNr)
                                        };

                reader = transaction == null ? dataHelper.ExecuteReader(CommandType.Text, query, parms) : dataHelper.ExecuteReader(transaction, CommandType.Text, query, parms);
            }
            finally
            {
                if (reader != null)
                    reader.Close();
            }
            Log.TraceExit();
        }


        /// <summary>
        /// Returns the ansatt_nr of every ansatt row whose avdeling_nr is in departmentList. An
        /// empty list skips the database and returns an empty list.
        /// </summary>
        public List<long> ListAllEmployeesInDepartments(List<int> departmentList, ITransactionHelper transaction)
        {
            Log.TraceEntry(departmentList, transaction);

            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataReader reader = null;
            var employeeIds = new List<long>();
            // The IN clause and query text are built before the Count check, so they are built
            // even when the query does not run.
            string departments = SQLHelper.ExpandInClause("avdeling_nr in ({0})", departmentList);

            string query = string.Format("select ansatt_nr from ansatt where ({0})", departments);


            if (departmentList.Count > 0)
            {
                try
                {
                    reader = transaction == null ? dataHelper.ExecuteReader(CommandType.Text, query) : dataHelper.ExecuteReader(transaction,
                    CommandType.Text, query);

                    while (reader.Read())
                    {
                        // Convert.ToInt64 accepts any numeric column type the provider returns for
                        // ansatt_nr.
                        employeeIds.Add(Convert.ToInt64(reader[0]));
                    }
                }
                finally
                {
                    if (reader != null)
                        reader.Close();
                }
            }

            Log.TraceExit(employeeIds);
            return employeeIds;
        }

        /// <summary>
        /// True when at least one avdeling row has this number. There is no &gt;= 0 filter here, so
        /// negative numbers count too.
        /// </summary>
        public bool CheckIfDepartmentNrExists(int departmentNr, ITransactionHelper transaction)
        {
            Log.TraceEntry(departmentNr, transaction);
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();

            IDataParameter[] parms ={
                                            DataHelper.GetParameter("departmentNr", departmentNr)
                                        };

            string query = "SELECT count(*) FROM avdeling WHERE avdeling_nr =" + DataHelper.GetParameterName("departmentNr");

            var cnt = Convert.ToInt32(transaction == null ? dataHelper.ExecuteScalar(CommandType.Text, query, parms) : dataHelper.ExecuteScalar(transaction, CommandType.Text, query, parms)) != 0;
            Log.TraceExit(cnt);
            return cnt;
        }

        /// <summary>
        /// Counts departments with this number that ansatt rows also point at. For example,
        /// department 5 with employees gives a non-zero count and true; employees pointing at 5
        /// with no avdeling row give 0 and false.
        /// </summary>
        public bool CheckIfDepartmentIdIsInUse(int departmentNr, ITransactionHelper transaction)
        {
            Log.TraceEntry(departmentNr, transaction);
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();

            IDataParameter[] parms ={
                                            DataHelper.GetParameter("departmentNr", departmentNr)
                                        };

            string query = "SELECT count(*) FROM avdeling WHERE avdeling_nr in(select avdeling_nr from ansatt where avdeling_nr=" + DataHelper.GetParameterName("departmentNr") + ")";

            var cnt = Convert.ToInt32(transaction == null ? dataHelper.ExecuteScalar(CommandType.Text, query, parms) : dataHelper.ExecuteScalar(transaction, CommandType.Text, query, parms)) != 0;
            Log.TraceExit(cnt);
            return cnt;
        }

        /// <summary>
        /// The outer SELECT TOP 1 1 yields the value 1 only when avdeling has at least one row and
        /// either EXISTS finds this department in shift_type or department_to_publish_to; otherwise
        /// it yields no row.
        /// </summary>
        [LogAttribute]
        public bool CheckIfDepartmentIdIsInUseInShiftType(int departmentNr, ITransactionHelper transaction)
        {
            var query = @"
                SELECT TOP 1 1 FROM avdeling a WHERE
                EXISTS(SELECT TOP 1 1 FROM shift_type WHERE department_id=" + DataHelper.GetParameterName("departmentNr1") + @")
                OR
                EXISTS(SELECT TOP 1 1 FROM department_to_publish_to WHERE department_id = " + DataHelper.GetParameterName("departmentNr2") + ")";

            // The same number is bound twice under two names, one for each placeholder in the SQL.
            var p = new DynamicParameters(new
            {
                departmentNr1 = departmentNr,
                departmentNr2 = departmentNr
            });

            int? value = DapperHelper.ExecuteScalar<int>(query, p, transaction);
            // True when the helper returns the selected 1.
            return value != 0;
        }

        /// <summary>
        /// COUNT(*) always returns exactly one row, which suits QuerySingle; any count above zero
        /// means the department is referenced.
        /// </summary>
        [LogAttribute]
        public bool IsDepartmentInUseByPublishedShifts(int departmentId, ITransactionHelper t)
        {
            var sql = "SELECT COUNT(*) FROM work_schedule_overview_published_shift_department WHERE department_id = " + DataHelper.GetParameterName("departmentId");
            var parameters = new DynamicParameters(new
            {
                departmentId = departmentId
            });
            var count = DapperHelper.QuerySingle<int>(sql, parameters, t);
            return count > 0;
        }

        /// <summary>
        /// Deletes the avdeling row with this number and returns the RecordsAffected reported by
        /// the reader, or 0 when no reader was obtained.
        /// </summary>
        public int DeleteDepartment(int departmentNr, ITransactionHelper transaction)
        {
            Log.TraceEntry(departmentNr, transaction);
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataReader reader = null;

            string query = "Delete from avdeling WHERE avdeling_nr=" + DataHelper.GetParameterName("departmentNr");
            try
            {
                IDataParameter[] parms ={
                                            DataHelper.GetParameter("departmentNr", departmentNr)
                                        };

                 reader = transaction == null ? dataHelper.ExecuteReader(CommandType.Text, query, parms) : dataHelper.ExecuteReader(transaction, CommandType.Text, query, parms);
            }
            finally
            {
                if (reader != null)
                    reader.Close();
            }
            Log.TraceExit(reader?.RecordsAffected);
            return reader == null ? 0 : reader.RecordsAffected;
        }

        /// <summary>
        /// Rewrites every shift_shift_department row pointing at departmentNrToChange to the fixed
        /// value -999, bound as EMPLOYEE_RESIGNED_DEPARTMENTID. Returns the number of rows changed.
        /// </summary>
        public int ChangeDepartmentNrInShiftsPublishedToDepartmentsWithResignedId(int departmentNrToChange, ITransactionHelper transaction)
        {
            Log.TraceEntry(departmentNrToChange, transaction);
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataReader reader = null;

            //Brukes når en avdeling blir slettet eller avdelingsnr blir endret
            string query = "UPDATE shift_shift_department SET avdeling_nr = " + DataHelper.GetParameterName("EMPLOYEE_RESIGNED_DEPARTMENTID") + " WHERE avdeling_nr = " + DataHelper.GetParameterName("departmentNrToChange");
            try
            {
                IDataParameter[] parms ={
                                            DataHelper.GetParameter("EMPLOYEE_RESIGNED_DEPARTMENTID", -999),
                                            DataHelper.GetParameter("departmentNrToChange", departmentNrToChange)
                                        };

                reader = transaction == null ? dataHelper.ExecuteReader(CommandType.Text, query, parms) : dataHelper.ExecuteReader(transaction, CommandType.Text, query, parms);
            }
            finally
            {
                if (reader != null)
                    reader.Close();
            }
            Log.TraceExit(reader?.RecordsAffected);
            return reader == null ? 0 : reader.RecordsAffected;
        }

        /// <summary>
        /// Same rewrite as the previous method, applied to department_id in shift_published_shift.
        /// </summary>
        public int ChangeDepartmentNrInShiftsPublishedFromDepartmentWithResignedId(int departmentNrToChange, ITransactionHelper transaction)
        {
            Log.TraceEntry(departmentNrToChange, transaction);
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataReader reader = null;

            //Brukes når en avdeling blir slettet eller avdelingsnr blir endret
            string query = "UPDATE shift_published_shift SET department_id = " + DataHelper.GetParameterName("EMPLOYEE_RESIGNED_DEPARTMENTID") + " WHERE department_id = " + DataHelper.GetParameterName("departmentNrToChange");
            try
            {
                IDataParameter[] parms ={
                                            DataHelper.GetParameter("EMPLOYEE_RESIGNED_DEPARTMENTID", -999),
                                            DataHelper.GetParameter("departmentNrToChange", departmentNrToChange)
                                        };

                reader = transaction == null ? dataHelper.ExecuteReader(CommandType.Text, query, parms) : dataHelper.ExecuteReader(transaction, CommandType.Text, query, parms);
            }
            finally
            {
                if (reader != null)
                    reader.Close();
            }
            Log.TraceExit(reader?.RecordsAffected);
            return reader == null ? 0 : reader.RecordsAffected;
        }

        /// <summary>
        /// Removes every row in work_schedule_overview_published_shift_department for this
        /// department. The id is a long here, and parameters are passed as an anonymous object to
        /// DapperHelper.Execute.
        /// </summary>
        public void DeleteDepartmentUsagesFromPublishedShifts(long departmentId, ITransactionHelper t)
        {
            //Brukes når en avdeling blir slettet eller avdelingsnr blir endret
            var query = "DELETE FROM work_schedule_overview_published_shift_department WHERE department_id = " + DataHelper.GetParameterName("departmentId");
            var p = new
            {
                departmentId = departmentId
            };

            DapperHelper.Execute(query, p, t);
        }

        /// <summary>
        /// True when a different department already uses this alfa id. The department itself is
        /// left out, so saving a department with its own value does not count: department 4 with
        /// alfa X gives false for (4, X) and true for (5, X).
        /// </summary>
        public bool CheckIfAlfaIdIsInUse(int departmentNr, string alfa, ITransactionHelper transaction)
        {
            Log.TraceEntry(departmentNr, alfa, transaction);

            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataParameter[] parms = {
                DataHelper.GetParameter("alfa", alfa),
                DataHelper.GetParameter("departmentNr", departmentNr)
            };
            string query = "SELECT COUNT(*) FROM avdeling WHERE avdeling_nr_alfa = " + DataHelper.GetParameterName("alfa") + " and avdeling_nr<>" + DataHelper.GetParameterName("departmentNr");

            int cnt = Convert.ToInt32(transaction == null
                                            ? dataHelper.ExecuteScalar(CommandType.Text, query, parms)
                                            : dataHelper.ExecuteScalar(transaction, CommandType.Text, query, parms));
            var exists = cnt != 0;
            Log.TraceExit(exists);
            return exists;
        }

        /// <summary>
        /// Same rule as CheckIfAlfaIdIsInUse, applied to avdeling_navn. The match is plain SQL
        /// equality, so how case and trailing spaces compare depends on the database collation.
        /// </summary>
        public bool CheckIfDepartmentNameIsInUse(int departmentNr, string departmentName, ITransactionHelper transaction)
        {
            Log.TraceEntry(departmentNr, departmentName, transaction);

            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataParameter[] parms = {
                 DataHelper.GetParameter("departmentName", departmentName),
                 DataHelper.GetParameter("departmentNr",departmentNr)
            };
            string query = "SELECT COUNT(*) FROM avdeling WHERE avdeling_navn = " + DataHelper.GetParameterName("departmentName") + " and avdeling_nr<>" + DataHelper.GetParameterName("departmentNr")+" ";

            int cnt = Convert.ToInt32(transaction == null
                                          ? dataHelper.ExecuteScalar(CommandType.Text, query, parms)
                                          : dataHelper.ExecuteScalar(transaction, CommandType.Text, query, parms));
            var exists = cnt != 0;
            Log.TraceExit(exists);
            return exists;
        }
    }
}
