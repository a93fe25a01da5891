/*
 * Reads, writes and deletes employee log entries in two tables: AnsattLogg, whose rows carry a
 * LoggType and a varslingid, and EmployeeLog, whose rows carry a warning_id. Every method builds
 * SQL text with DataHelper.GetParameterName for its placeholders and runs it through DapperHelper
 * inside the caller's transaction. Reads over AnsattLogg share one column list that aliases the
 * stored names to AnsattLoggCargo properties, and inserts and updates take their values from the
 * same cargo type. The bulk deletes remove EmployeeLog rows through EXISTS subqueries that link
 * warning_id to deadline rows in syketilfellefrister and, through them, to incidents in
 * syketilfelle, and remove AnsattLogg rows by date or through behandletvarsling.
 */
using Calmeria.Cargo.Ansatt;
using SupportLibrary.SupportLib;
using Dapper;
using SupportLibrary.Data;
using SupportLibrary.Logging;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Calmeria.Cargo;
using Calmeria.Cargo.Kalender;
using Calmeria.DataAccess.Felles;
using Calmeria.DataAccess.Shared;

namespace Calmeria.DataAccess.Ansatt
{
    /// <summary>
    /// Each method hands the given ITransactionHelper straight to DapperHelper, so none of them
    /// opens, commits or rolls back a transaction itself.
    /// </summary>
    [Log()]
    public class AnsattLoggSqlDB : AbstractDataAccess
    {
        /// <summary>
        /// Returnerer alle loggoppføringer av gitt loggtype for en ansatt
        /// </summary>
        /// <param name="positionId"></param>
        /// <param name="logType"></param>
        /// <returns></returns>
        public List<AnsattLoggCargo> GetLoggedItemsBasedOnLoggType(long positionId, LoggTypeEnum logType, ITransactionHelper transaction)
        {
            // Rows are filtered by employee and log type and returned with the highest LogId
            // first.
            string sql = "SELECT " + ConstructAnsattLoggSelectList() + " FROM AnsattLogg where AnsattNr=" + DataHelper.GetParameterName("positionId") + " AND LoggType=" + DataHelper.GetParameterName("logTypeInt") + " ORDER BY LogId DESC";
            // The enum is cast to int because the LoggType column is compared as a number; the
            // value is passed under the name logTypeInt to match the placeholder above.
            int intLogType = (int)logType;
            return DapperHelper.Query<AnsattLoggCargo>(sql, 
                new { positionId, logTypeInt=intLogType}, transaction
            ).AsList();
        }

        /// <summary>
        /// Returnerer loggoppføringer for alle eller én person. I tilfelle én person, må positionId være spesifisert.
        /// </summary>
        /// <param name="positionId">Ansatt for å hente hendelser fra</param>
        /// <returns></returns>
        public List<AnsattLoggCargo> GetLoggedItems(long? positionId, ITransactionHelper transaction)
        {
            // When positionId has a value it is formatted into the SQL text as a number; when it
            // is null no WHERE clause is added and entries for every employee come back.
            string strWhere = positionId.HasValue ? String.Format("WHERE AnsattNr = {0}", positionId) : string.Empty;
            return DapperHelper.Query<AnsattLoggCargo>("SELECT " + ConstructAnsattLoggSelectList() + " FROM AnsattLogg " + strWhere + " ORDER BY LogId DESC", new { positionId }, transaction).AsList();
        }

        /// <summary>
        /// Returnerer loggoppføringer gruppert per ansatt for en liste av ansatte.
        /// </summary>
        /// <param name="positionIdList">Ansatte for å hente hendelser fra</param>
        /// <returns></returns>
        public Dictionary<long, List<AnsattLoggCargo>> GetLoggedItemsForListOfPositions(List<long> positionIdList, ITransactionHelper transaction)
        {
            // The IN filter is built only for a list of 1 to 1000 ids; for a null list, an empty
            // list or more than 1000 ids the condition is empty and the query reads the whole
            // table.
            string whereCondition = (positionIdList != null && positionIdList.Count > 0 && positionIdList.Count <= 1000)
                                    ? "WHERE (" + SQLHelper.ExpandInClause("AnsattNr IN ({0})", positionIdList, 1000) + ")"
                                    : string.Empty;
            // Grouping happens in memory on EmployeeId, so the dictionary only has keys for
            // employees that have at least one row, and each group keeps the LogId-descending
            // order of the query.
            return DapperHelper.Query<AnsattLoggCargo>("SELECT " + ConstructAnsattLoggSelectList() + " FROM AnsattLogg " + whereCondition + " ORDER BY LogId DESC", transaction)
                .AsList().GroupBy(o => o.EmployeeId).ToDictionary(group => group.Key, group => group.ToList());
        }

        /// <summary>
        /// Legger til ny loggføring
        /// </summary>
        /// <param name="ansattLogg"></param>
        public void AddAnsattLogg(AnsattLoggCargo ansattLogg, ITransactionHelper transaction)
        {
            // The enum is stored as its integer value, as in the LoggType read above.
            int intLogType = (int)ansattLogg.LoggType;
            DynamicParameters parameters = new DynamicParameters(new { warningId=ansattLogg.WarningId, logType=intLogType, employeeId=ansattLogg.EmployeeId, title=ansattLogg.Title, description=ansattLogg.Description, createdDate=ansattLogg.CreatedDate, createdBy=ansattLogg.CreatedBy, isEncrypted=ansattLogg.IsEncrypted });
            
            // Column order here has to line up with the placeholder order, since VALUES is
            // positional.
            DapperHelper.Execute(@"INSERT INTO AnsattLogg (VarslingId,LoggType,AnsattNr,Tittel,Tekst,Opprettet,OpprettetAv,IsEncrypted) VALUES (" +
                                 DataHelper.GetParameterName("WarningId") + "," +
                                 DataHelper.GetParameterName("logType") + "," +
                                 DataHelper.GetParameterName("EmployeeId") + "," +
                                 DataHelper.GetParameterName("Title") + "," +
                                 DataHelper.GetParameterName("Description") + "," +
                                 DataHelper.GetParameterName("CreatedDate") + "," +
                                 DataHelper.GetParameterName("CreatedBy") + "," +
                                 DataHelper.GetParameterName("IsEncrypted") + ")",
                                 parameters, transaction);
        }
        /// <summary>
        /// Legger til ny loggføring
        /// </summary>
        /// <param name="ansattLogg"></param>
        public void AddEmployeeLog(AnsattLoggCargo ansattLogg, ITransactionHelper transaction)
        {
            // Unlike AddAnsattLogg, this insert has no log type because the EmployeeLog table has
            // no such column.
            DynamicParameters parameters = new DynamicParameters(new
            {
                warningId = ansattLogg.WarningId,
                employeeId = ansattLogg.EmployeeId,
                title = ansattLogg.Title,
                description = ansattLogg.Description,
                createdDate = ansattLogg.CreatedDate,
                createdBy = ansattLogg.CreatedBy,
                isEncrypted = ansattLogg.IsEncrypted
            });
            DapperHelper.Execute(@"INSERT INTO EmployeeLog (warning_id,employee_id,title,description,created_date,created_by,isencrypted) VALUES (" +
                                 DataHelper.GetParameterName("WarningId") + "," +
                                 DataHelper.GetParameterName("EmployeeId") + "," +
                                 DataHelper.GetParameterName("Title") + "," +
                                 DataHelper.GetParameterName("Description") + "," +
                                 DataHelper.GetParameterName("CreatedDate") + "," +
                                 DataHelper.GetParameterName("CreatedBy") + "," +
                                 DataHelper.GetParameterName("IsEncrypted") + ")",
                                 parameters, transaction);
        }

        /// <summary>
        /// oppdaterer eksisterende loggføring
        /// </summary>
        /// <param name="ansattLogg"></param>
        public void UpdateAnsattLogg(AnsattLoggCargo ansattLogg, ITransactionHelper transaction)
        {
            // CreatedDate and CreatedBy are overwritten too, so the caller must pass the values it
            // wants kept, not only the changed text.
            DynamicParameters parameters = new DynamicParameters(new {description=ansattLogg.Description, title=ansattLogg.Title, createdDate=ansattLogg.CreatedDate, createdBy=ansattLogg.CreatedBy, isEncrypted=ansattLogg.IsEncrypted, logId=ansattLogg.LogId });
            // The row is found by AnsattLoggId, which the select list reads back as LogId.
            DapperHelper.Execute(@"UPDATE AnsattLogg SET Tekst=" + DataHelper.GetParameterName("Description") + ", Tittel=" + DataHelper.GetParameterName("Title") + ", Opprettet=" + DataHelper.GetParameterName("CreatedDate") + ", OpprettetAv=" + DataHelper.GetParameterName("CreatedBy") + ", IsEncrypted=" + DataHelper.GetParameterName("IsEncrypted") + " WHERE AnsattLoggId=" + DataHelper.GetParameterName("LogId"), parameters, transaction);
        }

        /// <summary>
        /// delete employee log
        /// </summary>
        /// <param name="employeeId"></param>
        public void DeleteEmployeeLog(int employeeId, ITransactionHelper transaction)
        {
            // Removes every EmployeeLog row for the employee, whatever warning it is tied to.
            DapperHelper.Execute(@"DELETE FROM employeeLog WHERE employee_id=" + DataHelper.GetParameterName("employeeId"), new { employeeId }, transaction);
        }

        public void DeleteEmployeeLogBetweenDates(int? employeeId, DateTime fromDate, DateTime toDate, ITransactionHelper transaction)
        {
            // The two EXISTS clauses are left open here so the optional employee filter can go
            // inside the inner one; only incidents lying wholly within the range count, e.g. for
            // 1–31 March an incident from 3 to 10 March matches but one from 25 March to 5 April
            // does not.
            StringBuilder sqlBuilder = new StringBuilder("DELETE FROM employeelog WHERE EXISTS(SELECT * FROM syketilfellefrister \r\n" +
                    "                    WHERE syketilfellefrister.SyketilfelleFristerId=employeelog.warning_id AND \r\n" +
                    "                    EXISTS(SELECT * FROM syketilfelle WHERE syketilfelleid=syketilfellefrister.SyketilfelleId AND\r\n" +
                    "                    startDato>=" + DataHelper.GetParameterName("fromDate") +
                    " AND sluttdato<=" + DataHelper.GetParameterName("toDate"));

            // DynamicParameters is used instead of a plain anonymous object so the employee
            // parameter can be added later only when needed.
            DynamicParameters parameters = new DynamicParameters(new {fromDate, toDate});
            if (employeeId != null)
            {
                parameters.Add("EmployeeId", employeeId.Value);
                // The filter lands inside the syketilfelle subquery, so it restricts which
                // incidents match rather than filtering employeelog directly.
                sqlBuilder.Append(" AND syketilfelle.AnsattNr=" + DataHelper.GetParameterName("EmployeeId"));
            }
            // Closes both open EXISTS subqueries; this has to come after the optional filter or
            // that filter would fall outside the inner subquery.
            sqlBuilder.Append("))");
            DapperHelper.Execute(sqlBuilder.ToString(), parameters, transaction);
        }

        public void DeleteAnsattLoggBetweenDates(long? positionId, DateTimeInterval dates, ITransactionHelper transaction)
        {
            // Only AnsattLogg rows whose varslingid is 0 are deleted, and BETWEEN includes both
            // the Start and End instants.
            StringBuilder sqlBuilder = new StringBuilder("DELETE FROM ansattlogg WHERE varslingid=0 AND opprettet BETWEEN " + DataHelper.GetParameterName("Start") + " AND " + DataHelper.GetParameterName("End"));

            // Start and End are taken from the interval as given, so the caller decides whether
            // End is inclusive of a whole day.
            DynamicParameters parameters = new DynamicParameters(new {Start=dates.Start,End=dates.End});

            if (positionId != null)
            {
                parameters.Add("PositionId", positionId.Value);
                // Unlike the employeelog variant, this filter applies to ansattlogg directly.
                sqlBuilder.Append(" AND AnsattNr=" + DataHelper.GetParameterName("PositionId"));
            }
            DapperHelper.Execute(sqlBuilder.ToString(), parameters, transaction);
        }
        
        public void DeleteAnsattLoggWarningBetweenDates(long? positionId,DateTimeInterval dates, ITransactionHelper transaction)
        {
            // Rows are matched on the postponement date utsatttil in behandletvarsling, not on the
            // log row's own date, and the EXISTS parenthesis stays open for the optional filter.
            var sql = new StringBuilder("DELETE FROM ansattlogg WHERE Exists(SELECT * FROM behandletvarsling \r\n" +
                   "                   WHERE varslingid=ansattlogg.varslingid AND behandletvarsling.utsatttil BETWEEN " + DataHelper.GetParameterName("Start") + " AND " + DataHelper.GetParameterName("End") + " ");

            DynamicParameters parameters = new DynamicParameters(new { Start = dates.Start, End = dates.End });

            if (positionId != null)
            {
                parameters.Add("PositionId", positionId.Value);
                // The employee filter is on the behandletvarsling row, inside the subquery.
                sql.Append(" AND behandletvarsling.AnsattNr=" + DataHelper.GetParameterName("PositionId"));
            }
            // Closes the single EXISTS parenthesis after the optional employee condition.
            sql.Append(")");

            DapperHelper.Execute(sql.ToString(), parameters, transaction);
        }

        public void DeleteDeadlineNotesAfterIncidentEnd(int sickLeaveIncidentId, DateTime toDate, ITransactionHelper transaction)
        {
            // Deletes notes of one incident whose deadline FristDato is strictly after toDate; a
            // deadline falling exactly on toDate is kept.
            DapperHelper.Execute(@"DELETE from employeelog WHERE EXISTS
                (SELECT * from syketilfellefrister                 
                WHERE syketilfellefristerid = employeelog.warning_id
                AND syketilfellefrister.syketilfelleid=" + DataHelper.GetParameterName("sickLeaveIncidentId") + " AND syketilfellefrister.FristDato>" + DataHelper.GetParameterName("toDate") + ")",
                new { sickLeaveIncidentId, toDate }, transaction);
        }

        public void DeleteDeadlineNotesByDeadlineCheckpointId(int checkpointId, ITransactionHelper transaction)
        {
            // Deletes every note tied to any deadline row that has the given sjekkpunktid, across
            // all incidents.
            DapperHelper.Execute(@"DELETE FROM employeelog WHERE EXISTS(SELECT * FROM syketilfellefrister
                 WHERE sjekkpunktid=" + DataHelper.GetParameterName("checkpointId") + " AND SyketilfelleFristerId=employeelog.warning_id)", new { checkpointId }, transaction);
        }

        public void DeleteDeadlineNotesByEmployeeAndDate(int employeeId, DateTime incidentStartDate, ITransactionHelper transaction)
        {
            // The incident is identified by employee and an exact match on StartDato, so the date
            // passed must equal the stored start value.
            DapperHelper.Execute(@"DELETE FROM employeelog WHERE EXISTS 
                (SELECT * FROM syketilfellefrister 
                JOIN syketilfelle ON syketilfelle.syketilfelleid = syketilfellefrister.SyketilfelleId
                WHERE syketilfellefristerid=employeelog.warning_id
                AND syketilfelle.ansattnr=" + DataHelper.GetParameterName("employeeId") + " and syketilfelle.StartDato=" + DataHelper.GetParameterName("incidentStartDate") + ")",
                new { employeeId, incidentStartDate }, transaction);
        }

        public void DeleteEmployeeLogBySickleaveIncidentId(int sickleaveIncidentId, ITransactionHelper transaction)
        {
            // Deletes all notes tied to any deadline of the given incident, with no date limit.
            DapperHelper.Execute(@"DELETE FROM employeelog 
                    WHERE EXISTS(SELECT * FROM syketilfellefrister
                    WHERE SyketilfelleFristerId=employeelog.warning_id AND syketilfelleid=" + DataHelper.GetParameterName("sickleaveIncidentId") + ")",
                    new { sickleaveIncidentId }, transaction);
        }

        public void DeleteAnsattLogg(long positionId, ITransactionHelper transaction)
        {
            // Removes every AnsattLogg row for the employee, including those with a varslingid.
            DapperHelper.Execute(@"DELETE FROM ansattlogg WHERE ansattnr=" + DataHelper.GetParameterName("positionId"), new { positionId }, transaction);
        }

        /// <summary>
        /// oppdaterer eksisterende loggføring
        /// </summary>
        /// <param name="ansattLogg"></param>
        public void UpdateEmployeeLog(AnsattLoggCargo ansattLogg, ITransactionHelper transaction)
        {
            // Unlike UpdateAnsattLogg, this update also rewrites warning_id, so it can move a note
            // to a different deadline.
            DynamicParameters parameters = new DynamicParameters(new
            {
                description = ansattLogg.Description,
                title = ansattLogg.Title,
                createdDate = ansattLogg.CreatedDate,
                createdBy = ansattLogg.CreatedBy,
                warningId = ansattLogg.WarningId,
                isEncrypted = ansattLogg.IsEncrypted,
                logId = ansattLogg.LogId
            });
            DapperHelper.Execute(@"UPDATE EmployeeLog SET description=" + DataHelper.GetParameterName("Description") + ", title=" + DataHelper.GetParameterName("Title") + ", created_date=" +
                                 DataHelper.GetParameterName("CreatedDate") + ", created_by=" +
                                 DataHelper.GetParameterName("CreatedBy") + ", warning_id = " +
                                 DataHelper.GetParameterName("WarningId") + ",isencrypted = " + DataHelper.GetParameterName("IsEncrypted") + " WHERE log_id=" + DataHelper.GetParameterName("LogId"), parameters, transaction);
        }


        /// <summary>
        /// Returns the log_id of the row matching both employee and warning; the result for no
        /// match depends on DapperHelper.ExecuteScalar.
        /// </summary>
        public int GetEmployeeLogId(int employeeId, int warningId, ITransactionHelper transaction)
        {
            return DapperHelper.ExecuteScalar<int>("SELECT log_id FROM EmployeeLog WHERE employee_id=" + DataHelper.GetParameterName("employeeId") + " AND warning_id=" + DataHelper.GetParameterName("warningId") + " ",
                new { employeeId, warningId }, transaction);
        }

        public List<AnsattLoggCargo> ListSickLeaveIncidentLog(int employeeId, List<int> sickleaveDeadlines, ITransactionHelper transaction)
        {
            // The deadline ids are turned into text by Hjelper.ReturnerListeSomCSV and put into
            // the IN list as literal text, while employeeId stays a parameter.
            return DapperHelper.Query<AnsattLoggCargo>(string.Format("SELECT log_id, warning_id, employee_id, title, description, created_date, created_by,isencrypted FROM EmployeeLog WHERE employee_id=" 
            + DataHelper.GetParameterName("employeeId") + " AND warning_id IN({0})", Hjelper.ReturnerListeSomCSV(sickleaveDeadlines)), new { employeeId }, transaction).AsList();

        }

        public List<AnsattLoggCargo> ListSickLeaveIncidentLogForEmployee(int employeeId, ITransactionHelper transaction)
        {
            // Returns every EmployeeLog row for the employee; columns keep their stored names
            // here, unlike the aliased AnsattLogg list.
            return DapperHelper.Query<AnsattLoggCargo>("SELECT log_id, warning_id, employee_id, title, description, created_date, created_by, isencrypted FROM EmployeeLog WHERE employee_id=" + DataHelper.GetParameterName("employeeId"), new { employeeId }, transaction).AsList();
        }

        /// <summary>
        /// Shared by all AnsattLogg reads; the aliases map the stored column names to
        /// AnsattLoggCargo properties, while loggtype and isencrypted are left unaliased and
        /// matched by their own names.
        /// </summary>
        private string ConstructAnsattLoggSelectList()
        {
            return @" ansattloggid AS LogId,varslingid AS WarningId,loggtype,ansattnr AS EmployeeId,
                    tittel AS Title,tekst AS [Description],opprettet AS CreatedDate,opprettetav AS CreatedBy,
                    isencrypted ";
        }
    }
}
