/*
 * Moves time-registration data into an export table and tracks the state of each export run. One
 * status row per export type in status_eksport can be read, inserted and updated. Three queries
 * read untransferred production, absence and extras rows as cargo objects, and InsertProdExport
 * writes a cargo into prod_eksport. MarkDaysAsTransferred sets the flag that all three queries
 * filter on, so a marked employee day is left out of later reads. Every method apart from the
 * constructor takes an optional transaction helper: with null the statement runs on its own,
 * otherwise inside that transaction. No instance state is kept; each call fetches its own data
 * helper.
 */
#region using

using System;
using System.Collections.Generic;
using System.Data;

using SupportLibrary.Data;
using SupportLibrary.Logging;
using Calmeria.Cargo.Integration.Export;

#endregion using

namespace Calmeria.DataAccess.Integration
{
    #region public class ExportToDataWareHouseSqlDb : AbstractDataAccess

    /// <summary>
    /// Stateless data-access class whose public methods each build one parameterized SQL statement.
    /// Placeholder names always come from DataHelper.GetParameterName, so the text and the bound
    /// parameters stay in step whatever parameter syntax the helper uses.
    /// </summary>
    public class ExportToDataWareHouseSqlDb : AbstractDataAccess
    {
        #region public ExportToDataWareHouseSqlDb()

        /// <summary>
        /// Holds no state to set up and only writes trace entry and exit records, so one instance
        /// can serve any number of calls.
        /// </summary>
        public ExportToDataWareHouseSqlDb()
        {
            Log.TraceEntry();
            Log.TraceExit();
        }

        #endregion public ExportToDataWareHouseSqlDb()

        #region public int GetExportStatus(string exportType, ITransactionHelper transaction)

        /// <summary>
        /// Reads the status number stored for one export type. Returns -1 when no status_eksport
        /// row matches, so callers can tell a missing row apart from any stored status.
        /// </summary>
        public int GetExportStatus(string exportType, ITransactionHelper transaction)
        {
            Log.TraceEntry(exportType, transaction);

            // A data helper is fetched on every call rather than kept in a field, so instances
            // hold no connection state between calls.
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();

            IDataParameter[] parameters = new IDataParameter[]
                                        {
                                            DataHelper.GetParameter("exportType", exportType)
                                        };

            string sql = "SELECT status FROM status_eksport WHERE eksport_type=" + DataHelper.GetParameterName("exportType");

            // With a null transaction the helper runs the query on its own; otherwise the query
            // joins the caller's transaction and can see that transaction's uncommitted changes.
            object statusValue = transaction == null ?
                            dataHelper.ExecuteScalar(System.Data.CommandType.Text, sql, parameters) :
                            dataHelper.ExecuteScalar(transaction, System.Data.CommandType.Text, sql, parameters);

            // ExecuteScalar yields null when the query returns no row, which maps to -1. A stored
            // status is converted through its string form, so a stored 3 gives "3" and then 3.
            int status = statusValue == null ? -1 : int.Parse(statusValue.ToString());

            Log.TraceExit(status);
            return status;
        }
        #endregion public int GetExportStatus(string exportType, ITransactionHelper transaction)

        #region public void UpdateExportStatus(long status, DateTime lastChanged, string exportType, ITransactionHelper transaction)

        /// <summary>
        /// Overwrites the status and the sist_oppdatert timestamp of an existing status row. If no
        /// row has this eksport_type, the UPDATE matches nothing and the method still returns
        /// without error.
        /// </summary>
        public void UpdateExportStatus(long status, DateTime lastChanged, string exportType, ITransactionHelper transaction)
        {
            Log.TraceEntry(status, lastChanged, exportType, transaction);

            IDataHelper dataHelper = DataHelper.GetDataHelperObject();

            IDataParameter[] parameters = new IDataParameter[]
                                        {
                                            DataHelper.GetParameter("status", status),
                                            DataHelper.GetParameter("lastChanged", lastChanged),
                                            DataHelper.GetParameter("exportType", exportType)
                                        };

            // The three placeholders match the three parameters built above by name, so their
            // order in the array does not have to follow their order in the SQL.
            string sql = "UPDATE status_eksport SET status=" + DataHelper.GetParameterName("status") + ",sist_oppdatert=" + DataHelper.GetParameterName("lastChanged") +
                        " WHERE eksport_type=" + DataHelper.GetParameterName("exportType");

            // The statement goes through ExecuteScalar and any result is discarded; the only
            // effect is the update itself.
            if (transaction == null)
            {
                dataHelper.ExecuteScalar(System.Data.CommandType.Text, sql, parameters);
            }
            else
            {
                dataHelper.ExecuteScalar(transaction, System.Data.CommandType.Text, sql, parameters);
            }

            Log.TraceExit();
        }
        #endregion public void UpdateExportStatus(long status, DateTime lastChanged, string exportType, ITransactionHelper transaction)

        #region public void InsertExportStatus(long status, DateTime lastChanged, string exportType, ITransactionHelper transaction)

        /// <summary>
        /// Creates the status row for an export type. Because UpdateExportStatus changes nothing
        /// when the row is missing, a new export type needs this insert first. A type that is
        /// inserted twice ends up with two rows unless the table forbids it.
        /// </summary>
        public void InsertExportStatus(long status, DateTime lastChanged, string exportType, ITransactionHelper transaction)
        {
            Log.TraceEntry(status, transaction);

            IDataHelper dataHelper = DataHelper.GetDataHelperObject();

            IDataParameter[] parameters = new IDataParameter[]
                                        {
                                            DataHelper.GetParameter("status", status),
                                            DataHelper.GetParameter("lastChanged", lastChanged),
                                            DataHelper.GetParameter("exportType", exportType)
                                        };

            // The column list and the VALUES list use the same order: status, then timestamp, then
            // type.
            string sql = "INSERT INTO status_eksport(status,sist_oppdatert,eksport_type) VALUES(" + DataHelper.GetParameterName("status") + "," + DataHelper.GetParameterName("lastChanged") +
                         "," + DataHelper.GetParameterName("exportType") + ")";

            // The transaction choice works as in the other write methods: null runs the insert on
            // its own, otherwise inside the given transaction.
            if (transaction == null)
            {
                dataHelper.ExecuteScalar(System.Data.CommandType.Text, sql, parameters);
            }
            else
            {
                dataHelper.ExecuteScalar(transaction, System.Data.CommandType.Text, sql, parameters);
            }

            Log.TraceExit();
        }
        #endregion public void InsertExportStatus(long status, DateTime lastChanged, string exportType, ITransactionHelper transaction)

        #region public void DeleteOldTransactions(DateTime beforeDate, ITransactionHelper transaction)

        /// <summary>
        /// Removes rows from prod_eksport whose til_kl is strictly earlier than beforeDate.
        /// InsertProdExport fills til_kl from the cargo's OutTime. Rows with a NULL til_kl are
        /// never removed, because a comparison with NULL is not true in SQL.
        /// </summary>
        public void DeleteOldTransactions(DateTime beforeDate, ITransactionHelper transaction)
        {
            Log.TraceEntry(beforeDate, transaction);

            IDataHelper dataHelper = DataHelper.GetDataHelperObject();

            IDataParameter[] parameters = new IDataParameter[]
                                        {
                                            DataHelper.GetParameter("beforeDate", beforeDate)
                                        };

            // The comparison is strict, so a row ending exactly at beforeDate is kept.
            string sql = "DELETE FROM prod_eksport WHERE til_kl<" + DataHelper.GetParameterName("beforeDate");

            if (transaction == null)
            {
                dataHelper.ExecuteScalar(System.Data.CommandType.Text, sql, parameters);
            }
            else
            {
                dataHelper.ExecuteScalar(transaction, System.Data.CommandType.Text, sql, parameters);
            }

            Log.TraceExit();
        }
        #endregion public void DeleteOldTransactions(DateTime beforeDate, ITransactionHelper transaction)

        #region public void MarkDaysAsTransferred(long positionId, DateTime transferredDate, ITransactionHelper transaction)

        /// <summary>
        /// Sets prod_overfort to 1 on the ansatt_dato row for one position and date. All three
        /// Get...Transactions queries require ad.prod_overfort&lt;&gt;1, so once a day is marked it
        /// no longer appears in any of them.
        /// </summary>
        public void MarkDaysAsTransferred(long positionId, DateTime transferredDate, ITransactionHelper transaction)
        {
            Log.TraceEntry(positionId, transferredDate, transaction);

            IDataHelper dataHelper = DataHelper.GetDataHelperObject();

            IDataParameter[] parameters = new IDataParameter[]
                                        {
                                            DataHelper.GetParameter("positionId", positionId),
                                            DataHelper.GetParameter("transferredDate", transferredDate)
                                        };

            // dato is matched by equality, so transferredDate must equal the stored value exactly,
            // including any time part. Otherwise no row is updated and no error is raised.
            string sql = "UPDATE ansatt_dato SET prod_overfort=1 WHERE ansatt_nr=" + DataHelper.GetParameterName("positionId") +
                                " AND dato=" + DataHelper.GetParameterName("transferredDate");

            if (transaction == null)
            {
                dataHelper.ExecuteScalar(System.Data.CommandType.Text, sql, parameters);
            }
            else
            {
                dataHelper.ExecuteScalar(transaction, System.Data.CommandType.Text, sql, parameters);
            }

            Log.TraceExit();
        }
        #endregion public void MarkDaysAsTransferred(long positionId, DateTime transferredDate, ITransactionHelper transaction)

        #region public List<ExportToDataWareHouseCargo> GetProductionTransactions(DateTime startDate, ITransactionHelper transaction)

        /// <summary>
        /// Returns one cargo per stamp pair on untransferred days from startDate onward, for jobs
        /// with a number above zero and positions not flagged deleted. The list is ordered by
        /// position, stamping date and in-time. It is empty when nothing matches.
        /// </summary>
        public List<ExportToDataWareHouseCargo> GetProductionTransactions(DateTime startDate, ITransactionHelper transaction)
        {
            Log.TraceEntry(startDate, transaction);

            List<ExportToDataWareHouseCargo> exportCargoList = new List<ExportToDataWareHouseCargo>();
            IDataReader reader = null;

            IDataHelper dataHelper = DataHelper.GetDataHelperObject();

            // Joins each position to its employee days, stampings, stamp pairs, matching pair
            // results and job. The correlated subquery finds the highest sekvensnummer among that
            // day's stampings whose time of day equals the pair's in-time to the second, and keeps
            // only stamping rows with that sequence number. A pair with no stamping at the same
            // hour, minute and second gets a NULL maximum, fails the equality and drops out.
            string sql = @"SELECT  ep.position_id AS PositionId, ep.department_id AS DepartmentId,st.stemplet_dato AS RegistrationDate,stemp_par.dato AS RegistrationPairDate,stemp_par.stemp_par_inntid AS InTime,
           stemp_par.stemp_par_uttid AS OutTime, jobb.jobb_nr AS JobId,jobb.jobb_navn AS JobName,jobb.pfelt1_nr AS Pfield1Id,jobb.pfelt2_nr AS Pfield2Id,
           jobb.pfelt3_nr AS Pfield3Id,jobb.pfelt4_nr AS Pfield4Id,jobb.pfelt5_nr AS Pfield5Id
           FROM employee_position ep JOIN ansatt_dato ad ON ad.ansatt_nr=ep.position_id JOIN stemplinger st ON st.ansatt_nr=ad.ansatt_nr AND st.dato=ad.dato
           JOIN stemp_par ON stemp_par.ansatt_nr=st.ansatt_nr AND stemp_par.dato=st.dato JOIN stemp_par_resultater spr ON spr.ansatt_nr=stemp_par.ansatt_nr AND spr.dato=stemp_par.dato 
           AND spr.jobb_nr=stemp_par.jobb_nr AND spr.stemp_par_inntid=stemp_par.stemp_par_inntid AND spr.stemp_par_start_dag=stemp_par.stemp_par_start_dag
           JOIN jobb ON jobb.jobb_nr=stemp_par.jobb_nr WHERE ad.prod_overfort<>1 AND stemp_par.dato>=" + 
DataHelper.GetParameterName("startDate") +
@" AND jobb.jobb_nr>0
           AND st.sekvensnummer = (
                 SELECT Max(sekvensnummer) FROM
                 stemplinger 
                 WHERE ansatt_nr=stemp_par.ansatt_nr 
                 AND dato=stemp_par.dato 
                 -- Consider only time part for now since date part of the stemplinger.tid is fixed date 2000-01-01 while
                 -- stemp_par.stemp_par_inntid date part could be current date or fixed date (2000-01-01)
                 --AND tid=stemp_par.stemp_par_inntid
                
                 AND DATEPART(HOUR, tid) = DATEPART(HOUR, stemp_par.stemp_par_inntid)
	             AND DATEPART(MINUTE, tid) = DATEPART(MINUTE, stemp_par.stemp_par_inntid)
	             AND DATEPART(SECOND, tid) = DATEPART(SECOND, stemp_par.stemp_par_inntid)
           )
           AND ep.deleted = 0
           ORDER BY PositionId,RegistrationDate,InTime";
            
            try
            {
                string commandText = sql;

                // Here the start date goes through DateTime2dbDateTimeFormat before binding. The
                // absence and extras queries bind the raw DateTime instead.
                IDataParameter[] parameters = new IDataParameter[]
                                            {
                                                DataHelper.GetParameter("startDate", DataHelper.DateTime2dbDateTimeFormat(startDate))
                                            };

                // The reader stays null if ExecuteReader throws, which is why the finally block
                // checks for null before closing.
                reader = transaction == null ?
                            dataHelper.ExecuteReader(System.Data.CommandType.Text, commandText, parameters) :
                            dataHelper.ExecuteReader(transaction, System.Data.CommandType.Text, commandText, parameters);

                // Each row is wrapped in a reader object that exposes the aliased columns as typed
                // properties. The wrapper is created per row because it reads the reader's current
                // row.
                while (reader.Read())
                {
                    ExportToDataWareHouseProdTransCargoReader prodReader = new ExportToDataWareHouseProdTransCargoReader(reader);

                    // This overload takes job and field identifiers but no wage type. That is the
                    // shape that separates production cargo from the absence and extras cargo
                    // built below.
                    exportCargoList.Add(new ExportToDataWareHouseCargo(prodReader.PositionId, prodReader.DepartmentId,
                                                        prodReader.InTime,prodReader.OutTime, prodReader.JobId, prodReader.JobName, prodReader.Pfield1Id,
                                                        prodReader.Pfield2Id, prodReader.Pfield3Id, prodReader.Pfield4Id, prodReader.Pfield5Id, prodReader.RegistrationDate));
                }
            }
            finally
            {
                // Closing in finally frees the reader even when Read or a cargo constructor throws
                // partway through the loop. Rows already added are then lost along with the
                // exception.
                if (reader != null)
                {
                    reader.Close();
                }
            }

            Log.TraceExit(exportCargoList);
            return exportCargoList;
        }
        #endregion public List<ExportToDataWareHouseCargo> GetProductionTransactions(DateTime startDate, ITransactionHelper transaction)

        #region public List<ExportToDataWareHouseCargo> GetAbsenceTransactions(DateTime startDate, int wageType, ITransactionHelper transaction)

        /// <summary>
        /// Returns one cargo per stamp pair and wage type on untransferred days from startDate
        /// onward, for pairs with a job number above zero. Wage types come from lonnart rows in the
        /// table numbered wageType. Rows are ordered by position, date and in-time.
        /// </summary>
        public List<ExportToDataWareHouseCargo> GetAbsenceTransactions(DateTime startDate, int wageType, ITransactionHelper transaction)
        {
            Log.TraceEntry(startDate, transaction);

            List<ExportToDataWareHouseCargo> exportCargoList = new List<ExportToDataWareHouseCargo>();
            IDataReader reader = null;

            IDataHelper dataHelper = DataHelper.GetDataHelperObject();

            // lonnart is joined on the category of the pair result. If several lonnart rows in the
            // chosen table share that category, the same pair comes back once per row, each with
            // its own WageType.
            string sql = @"SELECT ep.position_id AS PositionId,ep.department_id AS DepartmentId,stemp_par.dato AS RegistrationDate,stemp_par.stemp_par_inntid AS InTime,
                            stemp_par.stemp_par_uttid AS OutTime, lonnart.lonnart AS WageType FROM employee_position ep JOIN ansatt_dato ad ON ad.ansatt_nr=ep.position_id 
                            JOIN stemp_par ON stemp_par.ansatt_nr=ad.ansatt_nr AND stemp_par.dato=ad.dato JOIN stemp_par_resultater spr ON spr.ansatt_nr=stemp_par.ansatt_nr AND spr.dato=stemp_par.dato 
                            AND spr.jobb_nr=stemp_par.jobb_nr AND spr.stemp_par_inntid=stemp_par.stemp_par_inntid AND spr.stemp_par_start_dag=stemp_par.stemp_par_start_dag 
                            JOIN lonnart ON lonnart.kategori_nr=spr.kategori_nr WHERE stemp_par.dato>=" + 
DataHelper.GetParameterName("startDate") +
@" AND ad.prod_overfort<>1 AND stemp_par.jobb_nr>0 AND lonnart.lonnsarttabell_nr=" + DataHelper.GetParameterName("wageType") +
@" 
                            AND ep.deleted = 0 
                            ORDER BY PositionId,RegistrationDate,InTime";

            try
            {
                string commandText = sql;

                // startDate is bound as a plain DateTime, and wageType selects
                // lonnart.lonnsarttabell_nr rather than a single wage code.
                IDataParameter[] parameters = new IDataParameter[]
                                            {
                                                DataHelper.GetParameter("startDate", startDate),
                                                DataHelper.GetParameter("wageType", wageType)
                                            };

                // Uses the caller's transaction when one is given, so that rows marked or inserted
                // in it are seen consistently.
                reader = transaction == null ?
                            dataHelper.ExecuteReader(System.Data.CommandType.Text, commandText, parameters) :
                            dataHelper.ExecuteReader(transaction, System.Data.CommandType.Text, commandText, parameters);

                while (reader.Read())
                {
                    // Absence rows need their own reader class because the selected columns differ
                    // from the production query, with WageType and no job fields.
                    ExportToDataWareHouseAbsenceTransCargoReader absReader = new ExportToDataWareHouseAbsenceTransCargoReader(reader);

                    // This overload carries wage type and in/out times but no job or field
                    // identifiers.
                    exportCargoList.Add(new ExportToDataWareHouseCargo(absReader.PositionId, absReader.DepartmentId, 
                                                        absReader.WageType, absReader.InTime, absReader.OutTime, absReader.RegistrationDate));
                }
            }
            finally
            {
                // Closes the reader on every path once it has been opened, including when an
                // exception is thrown.
                if (reader != null)
                {
                    reader.Close();
                }
            }

            Log.TraceExit(exportCargoList);
            return exportCargoList;
        }
        #endregion public List<ExportToDataWareHouseCargo> GetAbsenceTransactions(DateTime startDate, int wageType, ITransactionHelper transaction)

        #region public List<ExportToDataWareHouseCargo> GetExtrasTransactions(DateTime startDate, int wageType, ITransactionHelper transaction)

        /// <summary>
        /// Reads daily results instead of stamp pairs. It returns one cargo per untransferred daily
        /// result from startDate onward whose corrected result or corrected day count is non-zero,
        /// paired with each lonnart row of the result's category in table wageType. Rows are
        /// ordered by position and date only.
        /// </summary>
        public List<ExportToDataWareHouseCargo> GetExtrasTransactions(DateTime startDate, int wageType, ITransactionHelper transaction)
        {
            Log.TraceEntry(startDate, transaction);

            List<ExportToDataWareHouseCargo> exportCargoList = new List<ExportToDataWareHouseCargo>();
            IDataReader reader = null;

            IDataHelper dataHelper = DataHelper.GetDataHelperObject();

            // The kategori join supplies CategoryDays for each row. The condition
            // (korrigert_resultat<>0 OR korrigert_resultat_dager<>0) keeps a row when either value
            // is set. For example, 0 hours and 1 day is kept, but 0 and 0 is dropped.
            string sql = @"SELECT ep.position_id AS PositionId,ep.department_id AS DepartmentId,lonnart.lonnart AS WageType,dr.dato as RegistrationDate,jobb.jobb_nr AS JobId,jobb.jobb_navn AS JobName,
                                jobb.pfelt1_nr AS Pfield1Id,jobb.pfelt2_nr AS Pfield2Id,jobb.pfelt3_nr AS Pfield3Id,jobb.pfelt4_nr AS pfield4Id,jobb.pfelt5_nr AS Pfield5Id,
                                dr.korrigert_resultat AS Result, dr.korrigert_resultat_dager AS ResultDay,kategori.kategori_dager AS CategoryDays FROM 
                                employee_position ep JOIN ansatt_dato ad ON ad.ansatt_nr=ep.position_id JOIN daglig_resultat dr ON dr.ansatt_nr=ad.ansatt_nr AND dr.dato=ad.dato 
                                JOIN kategori ON kategori.kategori_nr=dr.kategori_nr JOIN jobb ON jobb.jobb_nr=dr.jobb_nr JOIN lonnart ON lonnart.kategori_nr=dr.kategori_nr 
                                WHERE dr.dato>=" + 
DataHelper.GetParameterName("startDate") + 
@" AND dr.jobb_nr>0 AND (dr.korrigert_resultat<>0 OR dr.korrigert_resultat_dager<>0) AND ad.prod_overfort<>1 AND lonnart.lonnsarttabell_nr=" + 
DataHelper.GetParameterName("wageType") + 
@" 
                                AND ep.deleted = 0 
                                ORDER BY PositionId,RegistrationDate";

            try
            {
                string commandText = sql;

                // As in the absence query, startDate is bound unconverted and wageType filters on
                // lonnsarttabell_nr.
                IDataParameter[] parameters = new IDataParameter[]
                                            {
                                                DataHelper.GetParameter("startDate", startDate),
                                                DataHelper.GetParameter("wageType", wageType)
                                            };

                // The transaction choice matches the other read methods: with a null transaction
                // the query runs on its own.
                reader = transaction == null ?
                            dataHelper.ExecuteReader(System.Data.CommandType.Text, commandText, parameters) :
                            dataHelper.ExecuteReader(transaction, System.Data.CommandType.Text, commandText, parameters);

                while (reader.Read())
                {
                    // The extras reader maps the daily-result columns, including Result, ResultDay
                    // and CategoryDays, which the other two queries do not select.
                    ExportToDataWareHouseExtraTransCargoReader extraReader = new ExportToDataWareHouseExtraTransCargoReader(reader);

                    // This overload takes the corrected result values and category days instead of
                    // in/out times.
                    exportCargoList.Add(new ExportToDataWareHouseCargo(extraReader.PositionId, extraReader.DepartmentId, extraReader.WageType, extraReader.JobId,
                                                        extraReader.Pfield1Id, extraReader.Pfield2Id, extraReader.Pfield3Id, extraReader.Pfield4Id, extraReader.Pfield5Id,
                                                        extraReader.Result, extraReader.ResultDay, extraReader.CategoryDays, extraReader.RegistrationDate));
                }
            }
            finally
            {
                // Guarantees the reader is closed before the list is returned or an exception
                // propagates.
                if (reader != null)
                {
                    reader.Close();
                }
            }

            Log.TraceExit(exportCargoList);
            return exportCargoList;
        }
        #endregion public List<ExportToDataWareHouseCargo> GetExtrasTransactions(DateTime startDate, int wageType, ITransactionHelper transaction)

        #region public int InsertProdExport(ExportToDataWareHouseCargo cargo, ITransactionHelper transaction)

        /// <summary>
        /// Writes one cargo as a new prod_eksport row with overfort set to 0. The same method
        /// serves production, absence and extras cargo, since it binds every field and leaves
        /// conversion to DataHelper.
        /// </summary>
        public int InsertProdExport(ExportToDataWareHouseCargo cargo, ITransactionHelper transaction)
        {
            Log.TraceEntry(cargo, transaction);
            
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();

            // Each cargo value is passed through the DataHelper conversion that matches its type
            // before binding. The last entry is an Int output parameter of size 4 that is declared
            // to receive the new row's identity.
            IDataParameter[] parameters = new IDataParameter[]
                                        {
                                            DataHelper.GetParameter("PositionId", DataHelper.DecimalMin2dcnull(cargo.PositionId)),
                                            DataHelper.GetParameter("DepartmentId", DataHelper.IntMin2inull(cargo.DepartmentId)),
                                            DataHelper.GetParameter("WageType", DataHelper.EmptyString2Null(cargo.WageType)),
                                            DataHelper.GetParameter("InTime", DataHelper.DateTime2dbDateTimeFormat(cargo.InTime)),
                                            DataHelper.GetParameter("OutTime", DataHelper.DateTime2dbDateTimeFormat(cargo.OutTime)),
                                            DataHelper.GetParameter("JobId", DataHelper.DecimalMin2dcnull(cargo.JobId)),
                                            DataHelper.GetParameter("JobName", DataHelper.EmptyString2Null(cargo.JobName)),
                                            DataHelper.GetParameter("Pfield1Id", DataHelper.EmptyString2Null(cargo.Pfield1Id)),
                                            DataHelper.GetParameter("Pfield2Id", DataHelper.EmptyString2Null(cargo.Pfield2Id)),
                                            DataHelper.GetParameter("Pfield3Id", DataHelper.EmptyString2Null(cargo.Pfield3Id)),
                                            DataHelper.GetParameter("Pfield4Id", DataHelper.EmptyString2Null(cargo.Pfield4Id)),
                                            DataHelper.GetParameter("Pfield5Id", DataHelper.EmptyString2Null(cargo.Pfield5Id)),
                                            DataHelper.GetParameter("Quantity", DataHelper.DoubleMinToDBNull(cargo.Quantity)),
                                            DataHelper.GetParameter("LastChangedDate", DataHelper.DateTime2dbDateTimeFormat(cargo.LastChangedDate)),
                                            DataHelper.GetParameter("output", GeneralDbType.Int, 4, ParameterDirection.Output)
                                        };

            // The command is a batch: the INSERT, followed by SELECT assigning SCOPE_IDENTITY() to
            // the output parameter. SCOPE_IDENTITY returns the identity generated in this batch's
            // scope, so identities created by triggers on the table are not picked up.
            string sql = "INSERT INTO prod_eksport(ansatt_nr,avdeling_nr,kode,fra_kl,til_kl,jobb_nr,jobb_navn,pfelt1_nr,pfelt2_nr,pfelt3_nr,pfelt4_nr,pfelt5_nr,antall,sist_endret,overfort) VALUES (" +
                                    DataHelper.GetParameterName("PositionId") + "," + DataHelper.GetParameterName("DepartmentId") +
                                    "," + DataHelper.GetParameterName("WageType") + 
                                    "," + DataHelper.GetParameterName("InTime") + 
                                    "," + DataHelper.GetParameterName("OutTime") + 
                                    "," + DataHelper.GetParameterName("JobId") + 
                                    "," + DataHelper.GetParameterName("JobName") + 
                                    "," + DataHelper.GetParameterName("Pfield1Id") + 
                                    "," + DataHelper.GetParameterName("Pfield2Id") + 
                                    "," + DataHelper.GetParameterName("Pfield3Id") + 
                                    "," + DataHelper.GetParameterName("Pfield4Id") + 
                                    "," + DataHelper.GetParameterName("Pfield5Id") + 
                                    "," + DataHelper.GetParameterName("Quantity") +
                                    "," + DataHelper.GetParameterName("LastChangedDate") + ",0) SELECT " + DataHelper.GetParameterName("output") + " = SCOPE_IDENTITY()";
            // The returned value is what ExecuteNonQuery reports, not the identity placed in the
            // output parameter.
            int result = transaction == null ? 
                            dataHelper.ExecuteNonQuery(System.Data.CommandType.Text, sql, parameters) :
                            dataHelper.ExecuteNonQuery(transaction, System.Data.CommandType.Text, sql, parameters);

            Log.TraceExit(result);
            return result;
        }
        #endregion public int InsertProdExport(ExportToDataWareHouseCargo cargo, ITransactionHelper transaction)

        #region Variables

        /// <summary>
        /// A single static trace logger shared by all instances, tagged with this class's type so
        /// that entry and exit records can be traced back to it.
        /// </summary>
        private static readonly ITraceLog Log = LogHelper.GetTraceLogger(typeof(ExportToDataWareHouseSqlDb));

        #endregion Variables
    }
    #endregion public class ExportToDataWareHouseSqlDb : AbstractDataAccess
}
