/*
 * Reads and writes an employee's project choices in AnsattFordelingsvalgJobb, the daily results in
 * daglig_resultat, and the per-day allocation-done flag in ansatt_dato. Each method gets a helper
 * from DataHelper and builds SQL with provider-specific parameter names. The helper runs the
 * statement alone when transaction is null, or inside the given transaction otherwise, so callers
 * can group several calls into one unit. A DbException is rethrown as CouldNotSave, CouldNotFetch
 * or CouldNotDeleteDataException, with the key values in the message. Readers are closed in
 * finally blocks. SetProjectWeekOkStatusForEmployee uses Dapper with fixed @-named parameters
 * instead.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using Calmeria.Cargo;
using Calmeria.Cargo.Prosjekt;
using Calmeria.Cargo.Shared;
using Calmeria.DataAccess.Felles;
using Calmeria.DataAccess.Shared;
using SupportLibrary.Data;
using SupportLibrary.Exceptions;
using SupportLibrary.Logging;
using SupportLibrary.SupportLib;

namespace Calmeria.DataAccess.Prosjekt
{
    /// <summary>
    /// Has no instance fields, so one instance can serve any number of calls; the only shared state
    /// is the static trace log.
    /// </summary>
    public class ProsjektSqlDB : AbstractDataAccess
    {
        private static readonly ITraceLog Log = LogHelper.GetTraceLogger(typeof (ProsjektSqlDB));
        #region Constructors

        public ProsjektSqlDB()
        {
            Log.TraceEntry();

            Log.TraceExit();
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Sets the allocation-done flag for one existing employee and date; this is the flag that
        /// SetProjectWeekOkStatusForEmployee later requires to be 1.
        /// </summary>
        public void RedigerAnsattDato(long ansattNr, DateTime dato, bool fordelt, ITransactionHelper transaction)
        {
            Log.TraceEntry(ansattNr, dato, fordelt, transaction);

            var dbHelper = DataHelper.GetDataHelperObject();
            int res;

            // Parameter names come from GetParameterName so the placeholder prefix matches the
            // provider. Each name must equal the one given to GetParameter below, or the statement
            // fails at run time.
            string sqlOriginal = @"UPDATE ansatt_dato " +
                                       "SET ansatt_dato_fordelt_ferdig = " + DataHelper.GetParameterName("fordelt") +
                                       " WHERE ansatt_nr = " + DataHelper.GetParameterName("ansattNr") +
                                       " AND dato = " + DataHelper.GetParameterName("dato");

            try
            {
                // The flag is written as an integer through Bool2Int; elsewhere in this class the
                // column is compared with 1.
                var param = new[]
                                {
                                    DataHelper.GetParameter("fordelt", DataHelper.Bool2Int(fordelt)),
                                    DataHelper.GetParameter("ansattNr", ansattNr),
                                    DataHelper.GetParameter("dato", dato)
                                };

                res = transaction == null
                          ? dbHelper.ExecuteNonQuery(CommandType.Text, sqlOriginal, param)
                          : dbHelper.ExecuteNonQuery(transaction, CommandType.Text, sqlOriginal, param);
            }
            catch (DbException ex)
            {
                throw new CouldNotSaveDataException(
                    "Oppdatering av ansatt_dato feilet. Ansattnr: " + ansattNr + " dato: " + dato.ToLongDateString(), ex);
            }

            // Zero rows means no ansatt_dato row exists for that employee and date. The update
            // never inserts a row, so this case is reported as a failed save rather than passing
            // silently.
            if (res == 0)
            {
                throw new CouldNotSaveDataException("Oppdatering av ansatt_dato feilet. Ansattnr: " + ansattNr +
                                                    " dato: " +
                                                    dato.ToLongDateString());
            }

            Log.TraceExit();
        }

        /// <summary>
        /// Returns every project choice of the employee, keyed by job number. The result is an
        /// empty list when there are none.
        /// </summary>
        public ProjectInfoCargoList ListProjects(long ansattNr, ITransactionHelper transaction)
        {
            Log.TraceEntry(ansattNr, transaction);

            var projectList = new ProjectInfoCargoList();
            IDataReader dr = null;

            var dbHelper = DataHelper.GetDataHelperObject();

            string sqlOriginal =
                @"SELECT * FROM AnsattFordelingsvalgJobb WHERE ansatt_nr = " + DataHelper.GetParameterName("ansattNr");

            try
            {
                var param = new[]
                                {
                                    DataHelper.GetParameter("ansattNr", ansattNr)
                                };
                dr = transaction == null
                         ? dbHelper.ExecuteReader(CommandType.Text, sqlOriginal, param)
                         : dbHelper.ExecuteReader(transaction, CommandType.Text, sqlOriginal, param);

                // The wrapper is built once over the same reader, and its properties are read
                // again after each dr.Read(), so each iteration sees the current row.
                var fv = new FordelingsvalgJobbReader(dr);

                while (dr.Read())
                {
                    projectList.Add(fv.JobbNr,
                        new ProjectInfoCargo
                        {
                            JobId = fv.JobbNr,
                            DisplayOrder = fv.DisplayOrder,
                            IsDefault = fv.DefaultProject
                        });
                }
            }
            catch (DbException ex)
            {
                throw new CouldNotFetchDataException(
                    "Feil oppsto under henting av fordelingsvalg jobb liste til ansatt med ansatt ID=" + ansattNr,
                    ex);
            }
            finally
            {
                // dr is still null if ExecuteReader itself threw, hence the check before Close.
                if (dr != null)
                {
                    dr.Close();
                }
            }

            Log.TraceExit(projectList);
            return projectList;
        }

        /// <summary>
        /// Fetches one project choice and throws if the employee has no row for that job.
        /// </summary>
        public ProjectInfoCargo GetProject(long ansattNr, long jobbNr, ITransactionHelper transaction)
        {
            Log.TraceEntry(ansattNr, transaction);

            ProjectInfoCargo projectInfo;
            IDataReader dr = null;

            var dbHelper = DataHelper.GetDataHelperObject();

            string sqlOriginal =
                @"SELECT * FROM AnsattFordelingsvalgJobb WHERE ansatt_nr = " + DataHelper.GetParameterName("ansattNr") + " AND jobb_nr = " + DataHelper.GetParameterName("jobbNr");

            try
            {
                var param = new[] { 
                                    DataHelper.GetParameter("ansattNr", ansattNr),
                                    DataHelper.GetParameter("jobbNr", jobbNr)
                                };
                dr = transaction == null
                         ? dbHelper.ExecuteReader(CommandType.Text, sqlOriginal, param)
                         : dbHelper.ExecuteReader(transaction, CommandType.Text, sqlOriginal, param);

                var ajr = new FordelingsvalgJobbReader(dr);

                // An absent row throws InvalidOperationException. That is not a DbException, so it
                // passes through the catch unwrapped, while finally still closes the reader.
                if (!dr.Read())
                {
                    throw new InvalidOperationException(String.Format("Project with ansatt_nr={0} and jobb_nr={1} does not exist.", ansattNr, jobbNr));
                }

                // Only DisplayOrder and IsDefault are copied from the row.
                projectInfo = new ProjectInfoCargo
                {
                    DisplayOrder = ajr.DisplayOrder,
                    IsDefault = ajr.DefaultProject,
                };
            }
            catch (DbException ex)
            {
                throw new CouldNotFetchDataException(
                    "Feil oppsto under henting av fordelingsvalg jobb liste til ansatt med ansatt ID=" + ansattNr,
                    ex);
            }
            finally
            {
                if (dr != null)
                {
                    dr.Close();
                }
            }

            Log.TraceExit(projectInfo);
            return projectInfo;
        }

        /// <summary>
        /// The affected row count is not checked, so deleting a project the employee does not have
        /// completes without error.
        /// </summary>
        public void DeleteProject(long ansattNr, long jobbNr, ITransactionHelper transaction)
        {
            Log.TraceEntry(ansattNr, jobbNr, transaction);

            var dbHelper = DataHelper.GetDataHelperObject();

            string sqlOriginal =
                @"DELETE FROM AnsattFordelingsvalgJobb WHERE ansatt_nr = " + DataHelper.GetParameterName("ansattNr") + " and jobb_nr = " + DataHelper.GetParameterName("jobbNr"); 

            try
            {
                var param = new[] { 
                                    DataHelper.GetParameter("ansattNr", ansattNr),
                                    DataHelper.GetParameter("jobbNr", jobbNr)
                                };
                if( transaction == null )
                {
                    dbHelper.ExecuteNonQuery(CommandType.Text, sqlOriginal, param);
                }
                else
                {
                    dbHelper.ExecuteNonQuery(transaction, CommandType.Text, sqlOriginal, param);
                }
            }
            catch (DbException ex)
            {
                throw new CouldNotDeleteDataException(
                    "Deleting project from database failed: Ansattnr=" + ansattNr + "jobbNr:" + jobbNr,
                    ex);
            }

            Log.TraceExit();
        }

        public void CreateProject(long ansattNr, long jobbNr, ITransactionHelper transaction)
        {
            Log.TraceEntry(ansattNr, jobbNr, transaction);

            var dbHelper = DataHelper.GetDataHelperObject();

            // Only the two key columns are given; the other columns get whatever the table
            // supplies on insert.
            string sqlOriginal =
                @"INSERT INTO AnsattFordelingsvalgJobb (ansatt_Nr, jobb_Nr) VALUES (" +
                DataHelper.GetParameterName("ansattNr") + ", " +
                DataHelper.GetParameterName("jobbNr") + ")";
            try
            {
                var param = new[] { 
                                    DataHelper.GetParameter("ansattNr", ansattNr),
                                    DataHelper.GetParameter("jobbNr", jobbNr)
                                };
                if( transaction == null )
                {
                    dbHelper.ExecuteNonQuery(CommandType.Text, sqlOriginal, param);
                }
                else
                {
                    dbHelper.ExecuteNonQuery(transaction, CommandType.Text, sqlOriginal, param);
                }
            }
            catch (DbException ex)
            {
                // Every DbException here is tagged with the project-exists warning resource,
                // whatever its actual cause, so a duplicate insert and a connection failure reach
                // the caller with the same ResourceName.
                CouldNotSaveDataException retEx = new CouldNotSaveDataException("Creating project failed: Ansattnr=" + ansattNr + "jobbNr:" + jobbNr, ex);
                retEx.ResourceName = "Mobil_TimeRegistrering_Warning_AddProject_ProjectExists";
                throw retEx;
            }

            Log.TraceExit();
        }

        /// <summary>
        /// Overwrites both DefaultProject and display_order for one row. Setting defaultProject to
        /// true does not clear the flag on the employee's other rows; ClearDefaultProjects does
        /// that.
        /// </summary>
        public void UpdateProject(long ansattNr, long jobbNr, bool defaultProject, int? displayOrder, ITransactionHelper transaction)
        {
            Log.TraceEntry(ansattNr, jobbNr, defaultProject, transaction);

            var dbHelper = DataHelper.GetDataHelperObject();

            string sqlOriginal =
                @"UPDATE AnsattFordelingsvalgJobb SET DefaultProject = " + DataHelper.GetParameterName("defaultProject") + ", display_order = " + DataHelper.GetParameterName("displayOrder") +
                    " WHERE  ansatt_nr = " + DataHelper.GetParameterName("ansattNr") + " AND jobb_nr = " + DataHelper.GetParameterName("jobbNr") + " ";
            try
            {
                var param = new[] {
                                      DataHelper.GetParameter("defaultProject", DataHelper.Bool2Int(defaultProject)),
                                      DataHelper.GetParameter("displayOrder", DataHelper.NullableInt2Null(displayOrder)),
                                      DataHelper.GetParameter("ansattNr", ansattNr),
                                      DataHelper.GetParameter("jobbNr", jobbNr)
                                  };
                if( transaction == null )
                {
                    dbHelper.ExecuteNonQuery(CommandType.Text, sqlOriginal, param);
                }
                else
                {
                    dbHelper.ExecuteNonQuery(transaction, CommandType.Text, sqlOriginal, param);
                }
            }
            catch (DbException ex)
            {
                throw new CouldNotSaveDataException(
                    "Lagre AnsattFordelingsvalgJobb feilet: Ansattnr=" + ansattNr + "jobbNr:" + jobbNr, ex);
            }

            Log.TraceExit();
        }

        public void ClearDefaultProjects(long ansattNr, ITransactionHelper transaction)
        {
            Log.TraceEntry(ansattNr, transaction);

            var dbHelper = DataHelper.GetDataHelperObject();

            // Only rows currently at 1 are touched, so an employee with no default project updates
            // zero rows, and that is not treated as an error.
            string sqlOriginal =
                @"UPDATE AnsattFordelingsvalgJobb SET DefaultProject = 0 WHERE DefaultProject = 1 AND ansatt_nr = " + DataHelper.GetParameterName("ansattNr");
            try
            {
                var param = new[] { 
                                    DataHelper.GetParameter("ansattNr", ansattNr),
                                };
                if( transaction == null )
                {
                    dbHelper.ExecuteNonQuery(CommandType.Text, sqlOriginal, param);
                }
                else
                {
                    dbHelper.ExecuteNonQuery(transaction, CommandType.Text, sqlOriginal, param);
                }
            }
            catch (DbException ex)
            {
                throw new CouldNotSaveDataException(
                    "Setting default projects to false failed: AnsattNr=" + ansattNr, ex);
            }

            Log.TraceExit();
        }

        /// <summary>
        /// Answers whether the employee has a choice row for the given job number.
        /// </summary>
        public bool ProjectExists(long ansattNr, long projectId, ITransactionHelper transaction)
        {
            Log.TraceEntry(ansattNr, projectId, transaction);

            var dbHelper = DataHelper.GetDataHelperObject();

            string SqlOriginal = @"SELECT 1 FROM AnsattFordelingsvalgJobb WHERE ansatt_nr=" + DataHelper.GetParameterName("ansattNr") + " AND jobb_nr=" + DataHelper.GetParameterName("projectId");

            try
            {
                var param = new[] { 
                                    DataHelper.GetParameter("ansattNr", ansattNr),
                                    DataHelper.GetParameter("projectId", projectId)
                                };

                Log.TraceExit();
                // SELECT 1 yields no row when the project is absent. If the helper returns null
                // for that, Convert.ToInt32(null) gives 0 and the result is false; a present row
                // gives 1 > 0, which is true.
                return transaction == null
                         ? Convert.ToInt32(dbHelper.ExecuteScalar(CommandType.Text, SqlOriginal, param)) > 0
                         : Convert.ToInt32(dbHelper.ExecuteScalar(transaction, CommandType.Text, SqlOriginal, param)) > 0;
            }
            catch (DbException ex)
            {
                throw new CouldNotSaveDataException("Failed to check if project " + projectId + " exists for ansatt nr " + ansattNr, ex);
            }
        }

        /// <summary>
        /// Collects the daily results of several positions for one category over an inclusive date
        /// range, using only rows not tied to a job (jobb_nr = 0).
        /// </summary>
        public DatoOgDoubleListe ListResultsForAllocation(List<long> positionIdList, DateTimeInterval dates, int categoryId, ITransactionHelper transaction)
        {
            Log.TraceEntry(positionIdList, dates, categoryId, transaction);

            var resultListe = new DatoOgDoubleListe();
            IDataReader dr = null;

            string SqlOriginal = @"SELECT * FROM daglig_resultat WHERE ansatt_nr in({0}) " +
                "AND dato BETWEEN " + DataHelper.GetParameterName("Start") + " and " + DataHelper.GetParameterName("End") +
                " AND kategori_nr = " + DataHelper.GetParameterName("categoryId") + " AND jobb_nr = 0";

            try
            {
                var dbHelper = DataHelper.GetDataHelperObject();

                // Ids are joined as literal text into the IN list, for example ids 12 and 34
                // become "in(12,34)"; since they are longs, only digits and minus signs can
                // appear. An empty list gives "in()", so at least one id is needed.
                string sql = string.Format(SqlOriginal, string.Join(",", positionIdList));

                // BETWEEN includes both ends, so Start and End dates themselves are part of the
                // range.
                var param = new[]{ DataHelper.GetParameter("Start", dates.Start), 
                                   DataHelper.GetParameter("End", dates.End), 
                                   DataHelper.GetParameter("categoryId", categoryId),
                };

                dr = transaction == null
                    ? dbHelper.ExecuteReader(CommandType.Text, sql, param)
                    : dbHelper.ExecuteReader(transaction, CommandType.Text, sql, param);

                var dreader = new DagligResultatTabellReader(dr);
                while (dr.Read())
                {
                    // Results are keyed by date alone. If two positions have a result on the same
                    // date, only the first row read for that date is kept, as in the method below.
                    if (!resultListe.ContainsKey(dreader.Dato))
                    {
                        resultListe.Add(dreader.Dato, dreader.KorrigertResultat);
                    }
                }

            }
            catch (DbException ex)
            {
                throw new CouldNotFetchDataException("Feil oppsto under henting av resultater fra dato: " + dates.Start.ToLongDateString() + " til dato: " + dates.End.ToLongDateString(), ex);
            }
            finally
            {
                if (dr != null) dr.Close();
            }

            Log.TraceExit(resultListe);
            return resultListe;
        }

        /// <summary>
        /// Collects one employee's daily results for one category over an inclusive date range,
        /// limited to the given job numbers.
        /// </summary>
        public DatoOgDoubleListe ListResultaterTilFordelingByListOfPersonalProjects(long ansattNr, DateTime fraDato, DateTime tilDato, int kategoriNr, List<long> listPersonalProjects, ITransactionHelper transaction)
        {
            Log.TraceEntry(ansattNr, fraDato, tilDato, kategoriNr, listPersonalProjects, transaction);

            var resultListe = new DatoOgDoubleListe();

            IDataReader dr = null;
            string SqlOriginal = @"SELECT * FROM daglig_resultat WHERE ansatt_nr = " + DataHelper.GetParameterName("ansattNr") +
                                     " AND dato BETWEEN " + DataHelper.GetParameterName("fraDato") + " and " + DataHelper.GetParameterName("tilDato") +
                                     " AND kategori_nr = " + DataHelper.GetParameterName("kategoriNr") + " AND ({0})";
            try
            {
                var dbHelper = DataHelper.GetDataHelperObject();

                // ExpandInClause gets the job numbers with a limit of 1000. The {0} slot sits
                // inside parentheses in the SQL, so whatever condition it builds stays one term,
                // ANDed with the employee, date and category filters.
                string inClause = SQLHelper.ExpandInClause("jobb_nr IN ({0})", listPersonalProjects, 1000);
                string sql = string.Format(SqlOriginal, inClause);

                var param = new[]{ DataHelper.GetParameter("ansattNr", ansattNr), 
                                   DataHelper.GetParameter("fraDato", fraDato), 
                                   DataHelper.GetParameter("tilDato", tilDato),
                                   DataHelper.GetParameter("kategoriNr", kategoriNr)
                };

                dr = transaction == null
                    ? dbHelper.ExecuteReader(CommandType.Text, sql, param)
                    : dbHelper.ExecuteReader(transaction, CommandType.Text, sql, param);

                var dreader = new DagligResultatTabellReader(dr);
                while (dr.Read())
                {
                    // With several jobs in the list, only the first row read for a date is kept
                    // and the values are not summed. For example, if job 10 has 7.5 and job 20 has
                    // 2.0 on the same day, only one of them is returned, and with no ORDER BY the
                    // database decides which.
                    if (!resultListe.ContainsKey(dreader.Dato))
                    {
                        resultListe.Add(dreader.Dato, dreader.KorrigertResultat);
                    }
                }

            }
            catch (DbException ex)
            {
                throw new CouldNotFetchDataException("Feil oppsto under henting av resultater for ansatt nr: " + ansattNr + " fra dato: " + fraDato.ToLongDateString() + " til dato: " + tilDato.ToLongDateString(), ex);
            }
            finally
            {
                if (dr != null) dr.Close();
            }

            Log.TraceExit(resultListe);
            return resultListe;
        }

        /// <summary>
        /// Removes every project choice of the employee in one statement; an employee with none is
        /// not an error.
        /// </summary>
        public void DeleteAllProjectsForEmployee(long ansattNr, ITransactionHelper transaction)
        {
            Log.TraceEntry(ansattNr, transaction);

            var dbHelper = DataHelper.GetDataHelperObject();

            string SqlOriginal =
                @"DELETE FROM AnsattFordelingsvalgJobb WHERE ansatt_nr = " + DataHelper.GetParameterName("ansattNr");

            try
            {
                var param = new[] {
                                    DataHelper.GetParameter("ansattNr", ansattNr)
                                };
                if (transaction == null)
                {
                    dbHelper.ExecuteNonQuery(CommandType.Text, SqlOriginal, param);
                }
                else
                {
                    dbHelper.ExecuteNonQuery(transaction, CommandType.Text, SqlOriginal, param);
                }
            }
            catch (DbException ex)
            {
                throw new CouldNotDeleteDataException(
                    "Deleting all projects for employee failed: Ansattnr=" + ansattNr,
                    ex);
            }
        }

        #endregion Public methods

        [Log]
        public void SetProjectWeekOkStatusForEmployee(long positionId, long jobNr, DateTime startDate, DateTime endDate, DateTime? okDate, string okBy, bool isOk, ITransactionHelper t)
        {
            // Uses T-SQL UPDATE ... FROM with a join. Approval fields change only for the given
            // position and job, between startDate and endDate inclusive, and only on rows with
            // daglig_resultat_kommer_fra = 1 whose day in ansatt_dato has the allocation-done flag
            // set. Days not yet marked through RedigerAnsattDato keep their old status.
            const string sqlOriginal =
                @"UPDATE daglig_resultat
                SET daglig_resultat.is_ok = @isOk,
                    daglig_resultat.ok_by = @okBy,
                    daglig_resultat.ok_date = @okDate
                FROM daglig_resultat dr
                INNER JOIN ansatt_dato ad ON ad.dato = dr.dato AND ad.ansatt_nr = dr.ansatt_nr
                WHERE dr.ansatt_nr = @positionId AND dr.jobb_nr = @jobNr
                AND dr.daglig_resultat_kommer_fra = 1 AND ad.ansatt_dato_fordelt_ferdig = 1 AND dr.dato >= @startDate
                AND dr.dato <= @endDate";

            // The anonymous object's property names must match the @ names in the SQL. A null
            // okDate is sent as a database null.
            DapperHelper.Execute(sqlOriginal, new { isOk, positionId, jobNr, startDate, endDate, okDate, okBy }, t);
        }
    }
}
