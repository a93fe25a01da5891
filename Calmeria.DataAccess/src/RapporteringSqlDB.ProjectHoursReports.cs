/*
 * Builds and runs the SQL behind several reports on time registrations, vacation balances and job
 * hours, plus a paged job search by name and pfelt names. Each report method assembles its SQL
 * text from a fixed template, an employee condition from SqlInPartHelper, an optional department
 * filter, and an ORDER BY chosen from the cargo's Sortering. Date bounds travel as the named
 * parameters Start and End, formatted by DateTime2dbDateTimeFormat. Every query goes through
 * DataHelper, inside the caller's transaction when one is given. BuildPfeltQuery supplies matching
 * pfelt column lists to TimerPrProsjektRapport's SELECT and GROUP BY.
 */
using Dapper;
using SupportLibrary.Data;
using SupportLibrary.Logging;
using Calmeria.Cargo;
using Calmeria.Cargo.Jobb;
using Calmeria.Cargo.Sikkerhet;
using Calmeria.DataAccess.Felles;
using Calmeria.DataAccess.Shared;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;

namespace Calmeria.DataAccess
{
    public partial class RapporteringSqlDB : AbstractDataAccess
    {
        /// <summary>
        /// Denne henter ut alle endringene som er gjort i en tidsperiode.
        /// Dette inkluderer avdeling, ansatt og hvem som godkjente dagen og når.
        /// Kun godkjente tidsregistreringer vises.
        /// </summary>
        /// <param name="reportCargo"></param>
        /// <param name="transaction"></param>
        /// <returns></returns>
        public DataSet RevisionReport(RevisionReportCargo reportCargo, ITransactionHelper transaction)
        {
            _log.TraceEntry(reportCargo, transaction);
            // Starts as an empty DataSet, so an empty EmployeeList returns an empty set rather
            // than null.
            var result = new DataSet();

            // {0} receives the employee condition. Start and End are written through
            // GetParameterName so the text matches the parameter names bound below.
            // ansatt_dato.ansatt_nr joins to a position id, so day rows are keyed by position, not
            // by employee. Only approval states 2 to 5 on non-deleted positions are returned.
            var ds = @"select avdeling.avdeling_nr as DeptNo, avdeling.avdeling_nr_alfa as DeptNoAlfa, avdeling_navn as Department, emp.external_employee_id as EmployeeNo,
                        empp.position_id AS PositionId, emp.last_name + ', ' + emp.first_name as EmployeeName, dato as ApprovedDate, ansatt_dato_godkjent_av as ApprovedBy,
                        ansatt_dato_godkjent_dato as ApprovedByDate
                        FROM ansatt_dato
                        INNER JOIN employee_position empp ON (ansatt_dato.ansatt_nr = empp.position_id)
                        INNER JOIN employee emp ON (emp.employee_id = empp.employee_id)
                        INNER JOIN avdeling ON (empp.department_id = avdeling.avdeling_nr)
                        WHERE ({0}) and (dato BETWEEN " + DataHelper.GetParameterName("Start") + " AND " + DataHelper.GetParameterName("End") + ") and ansatt_dato_godkjent IN(2,3,4,5) AND empp.deleted = 0";

            // The query runs inside this using block, before the helper is disposed; executing it
            // after the block would run it against a disposed helper.
            using (var sqlInPartHelper = new SqlInPartHelper(transaction, batchSize: 200, inlineParameterThreshold: 1000, callingMethodName: "RevisionReport"))
            {
                // With no employees, no SQL is sent and the empty DataSet is returned.
                if (reportCargo.EmployeeList.Count > 0)
                {
                    var dataHelper = DataHelper.GetDataHelperObject();
                    // The PositionId of every listed employee feeds the condition on
                    // empp.position_id; the returned text replaces {0} in the template.
                    var sqlIn = sqlInPartHelper.GetInPart(reportCargo.EmployeeList.Values.Select(x => x.PositionId), "empp.position_id");
                    // The template holds no other braces, so Format fills only {0}.
                    var sql = string.Format(ds, sqlIn);

                    // The department filter is appended after the date and approval conditions and
                    // before ORDER BY; a null or empty list leaves all departments in.
                    if (reportCargo.SelectedDepartments != null && reportCargo.SelectedDepartments.Count > 0)
                    {
                        // Department numbers are joined with commas, e.g. [3, 7] gives " AND
                        // empp.department_id IN (3,7)".
                        sql += string.Format(" AND empp.department_id IN ({0})", string.Join(",", reportCargo.SelectedDepartments));
                    }

                    // A Sortering value not listed below leaves this empty, so no ORDER BY is
                    // added.
                    string sortOrder = string.Empty;
                    switch (reportCargo.Sortering)
                    {
                        case SorteringTypeEnum.Ansatt:
                            // These names are select-list aliases, which ORDER BY may reference.
                            sortOrder = " ORDER BY EmployeeName, EmployeeNo, PositionId, ApprovedDate";
                            break;
                        case SorteringTypeEnum.Avdeling:
                            sortOrder = " ORDER BY Department, PositionId, EmployeeName, ApprovedDate";
                            break;
                        case SorteringTypeEnum.ExternalEmployeeId:
                            sortOrder = " ORDER BY EmployeeNo, PositionId";
                            break;
                    }

                    // ORDER BY must come last, after every WHERE addition.
                    sql = sql + sortOrder;

                    // The names here must match the GetParameterName calls embedded in the
                    // template.
                    var parameters = new IDataParameter[]
                    {
                        DataHelper.GetParameter("Start", DataHelper.DateTime2dbDateTimeFormat(reportCargo.DateTimeInterval.Start)),
                        DataHelper.GetParameter("End", DataHelper.DateTime2dbDateTimeFormat(reportCargo.DateTimeInterval.End))
                    };

                    // Without a transaction the overload without one runs the query; otherwise it
                    // runs in the caller's transaction.
                    result = transaction == null ?
                        dataHelper.ExecuteDataset(CommandType.Text, sql, parameters) :
                        dataHelper.ExecuteDataset(transaction, CommandType.Text, sql, parameters);
                }
            }

            _log.TraceExit(result);
            return result;
        }

        /// <summary>
        /// Denne utskriften returnerer feriedager for i år og i fjor.
        /// Samt opptjente antall feriedager og antall avviklede feriedager.
        /// Man ser i denne utskriften også hvordan feriedagene telles. Enten
        /// teller de i timer eller i dager.
        /// </summary>
        /// <param name="reportCargo"></param>
        /// <param name="transaction"></param>
        /// <returns></returns>
        public DataSet FerieRapport(FerieRapportCargo reportCargo, ITransactionHelper transaction)
        {
            _log.TraceEntry(reportCargo, transaction);
            var result = new DataSet();

            // TilgodeFeriedager is current allowance minus taken, e.g. 25 - 10 = 15;
            // UnpaidRemaining is the unpaid allowance minus its balance. A position qualifies when
            // the employee started on or before End and either has no end date or ended after
            // Start. It must also not have the employee id bound as EMPLOYEE_RESIGNED_EMPLOYEEID.
            var ds = @"SELECT avdeling.avdeling_nr AS AvdelingNr,avdeling.avdeling_nr_alfa AS AvdelingNrAlfa,avdeling_navn AS Avdeling, e.employee_id AS EmployeeId,
                              e.external_employee_id as ExternalEmployeeId, position_id AS PositionId,
                              last_name+', ' + first_name as Ansatt, e.vacation_counted_in_days AS FerieDagerTimer, e.vacation_allowance_original AS OpptjentFerie,
                              e.vacation_allowance_current AS FeriedagerIaar,e.vacation_allowance_last_year AS FeriedagerIfjor,e.vacation_taken AS BrukteFeriedager,
                              e.vacation_allowance_current-e.vacation_taken AS TilgodeFeriedager,e.vacation_transfer_year AS OverfortAar,
                              e.vacation_without_pay_balance AS UnpaidVacationBalance, e.vacation_allowance_without_pay AS UnpaidVacationAllowance,
                              e.vacation_allowance_without_pay-e.vacation_without_pay_balance AS UnpaidRemaining
                              FROM employee_position ep INNER JOIN employee e ON ep.employee_id = e.employee_id
                              INNER JOIN avdeling ON ep.department_id = avdeling.avdeling_nr
                              WHERE ({0}) AND (e.employee_start_date<=" + DataHelper.GetParameterName("End") + ") AND (e.employee_id <> " + DataHelper.GetParameterName("EMPLOYEE_RESIGNED_EMPLOYEEID") + ") AND ((e.employee_end_date>" + DataHelper.GetParameterName("Start") + ") OR (e.employee_end_date IS NULL))\r\n AND ep.deleted = 0";

            // An empty list skips the query and returns the empty DataSet; here the helper is
            // created only when there is something to query.
            if (reportCargo.EmployeeList.Count > 0)
            {
                var dataHelper = DataHelper.GetDataHelperObject();
                using (var sqlInPartHelper = new SqlInPartHelper(transaction, batchSize: 200, inlineParameterThreshold: 1000, callingMethodName: "FerieRapport"))
                {
                    // Position ids are matched on ep.position_id, the alias used in this template.
                    var sqlIn = sqlInPartHelper.GetInPart(reportCargo.EmployeeList.Values.Select(x => x.PositionId), "ep.position_id");
                    var sql = string.Format(ds, sqlIn);

                    if (reportCargo.SelectedDepartments != null && reportCargo.SelectedDepartments.Count > 0)
                    {
                        sql += string.Format(" AND ep.department_id IN ({0})", string.Join(",", reportCargo.SelectedDepartments));
                    }

                    string sortOrder = string.Empty;
                    switch (reportCargo.Sortering)
                    {
                        case SorteringTypeEnum.Ansatt:
                            // e.employee_start_date is not in the select list; ORDER BY can still
                            // use it because the query has no GROUP BY or DISTINCT.
                            sortOrder = " ORDER BY Ansatt, EmployeeId, e.employee_start_date";
                            break;
                        case SorteringTypeEnum.Avdeling:
                            sortOrder = " ORDER BY Avdeling, Ansatt, EmployeeId, e.employee_start_date";
                            break;
                        case SorteringTypeEnum.ExternalEmployeeId:
                            sortOrder = " ORDER BY ExternalEmployeeId, PositionId";
                            break;
                    }

                    sql = sql + sortOrder;

                    // The three names must match the three GetParameterName calls in the template;
                    // -999 is the value the employee id must differ from.
                    var parameters = new IDataParameter[]
                    {
                        DataHelper.GetParameter("End", DataHelper.DateTime2dbDateTimeFormat(reportCargo.DateTimeInterval.End)),
                        DataHelper.GetParameter("EMPLOYEE_RESIGNED_EMPLOYEEID", -999),
                        DataHelper.GetParameter("Start", DataHelper.DateTime2dbDateTimeFormat(reportCargo.DateTimeInterval.Start))
                    };

                    result = transaction == null ?
                        dataHelper.ExecuteDataset(CommandType.Text, sql, parameters) :
                        dataHelper.ExecuteDataset(transaction, CommandType.Text, sql, parameters);
                }
            }
            _log.TraceExit(result);
            return result;
        }

        /// <summary>
        /// Henter ut alle timene per ansatt og prosjekt i en tidsperiode
        /// </summary>
        /// <param name="reportCargo"></param>
        /// <param name="transaction"></param>
        /// <returns></returns>
        public XmlDocumentSerializable AnsattProsjektTimerRapport(AnsattProsjektTimerRapportCargo reportCargo, ITransactionHelper transaction)
        {
            _log.TraceEntry(reportCargo, transaction);
            // The result is this XML document, filled from the DataSet the query returns.
            var xmlDoc = new XmlDocumentSerializable();

            var dataHelper = DataHelper.GetDataHelperObject();
            // VisDetaljer changes five places together: the dato column, the invoice text column,
            // the korrigert_resultat > 0 filter, the extra GROUP BY columns and the date in the
            // ordering. They must stay in step, because every non-aggregated select column has to
            // appear in GROUP BY.
            var showDetails = reportCargo.VisDetaljer ? " dato as Dato," : "";
            // Timer is the sum of korrigert_resultat per group.
            var sql = new StringBuilder("select avdeling.avdeling_nr as AvdelingNr, avdeling_navn as Avdeling, emp.external_employee_id as AnsattNr,emp.last_name + ', ' + emp.first_name as Ansatt, jobb_navn as Prosjekt, " + showDetails
                + " kategori_navn AS KategoriNavn, Sum(korrigert_resultat) as Timer ");

            if (reportCargo.VisDetaljer)
            {
                // Null or empty invoice text comes back as a single space.
                sql.Append(", CASE WHEN FakturaTekst IS NULL OR FakturaTekst = '' THEN ' ' ELSE FakturaTekst END as InvoiceText");
            }

            sql.Append(" from daglig_resultat");
            sql.Append(" INNER JOIN jobb ON (daglig_resultat.jobb_nr = jobb.jobb_nr)");
            sql.Append(" INNER JOIN employee_position empp ON (daglig_resultat.ansatt_nr = empp.position_id)");
            sql.Append(" INNER JOIN employee emp ON (emp.employee_id = empp.employee_id)");
            sql.Append(" INNER JOIN avdeling ON (empp.department_id = avdeling.avdeling_nr)");
            sql.Append(" INNER JOIN kategori ON (daglig_resultat.kategori_nr=kategori.kategori_nr)");
            // This parenthesis is closed after the employee condition and the department filter,
            // so those two form one group ahead of the date range.
            sql.Append(" where daglig_resultat.jobb_nr > 0 AND empp.deleted = 0 AND (");

            using (var sqlInPartHelper = new SqlInPartHelper(transaction, batchSize: 200, inlineParameterThreshold: 1000, callingMethodName: "AnsattProsjektTimerRapport"))
            {
                var sqlIn = sqlInPartHelper.GetInPart(reportCargo.EmployeeList.Values.Select(x => x.PositionId), "empp.position_id");
                sql.Append(sqlIn);

                if (reportCargo.SelectedDepartments != null && reportCargo.SelectedDepartments.Count > 0)
                {
                    sql.AppendFormat(" AND empp.department_id IN ({0})", string.Join(",", reportCargo.SelectedDepartments));
                }

                // Closes the group opened in the WHERE clause, then adds the date range.
                sql.Append(") and dato between " + DataHelper.GetParameterName("Start") + " and " + DataHelper.GetParameterName("End"));

                if (reportCargo.VisDetaljer)
                {
                    // With details, rows with zero or negative hours are dropped before grouping.
                    sql.Append(" AND korrigert_resultat > 0");
                }

                // The parameters are built here but only passed when the query executes.
                var parameters = new IDataParameter[]
                {
                DataHelper.GetParameter("Start", DataHelper.DateTime2dbDateTimeFormat(reportCargo.DateTimeInterval.Start)),
                DataHelper.GetParameter("End", DataHelper.DateTime2dbDateTimeFormat(reportCargo.DateTimeInterval.End)),
                };

                // The name concatenation is repeated in full because GROUP BY cannot use the
                // Ansatt alias.
                sql.Append(" group by avdeling.avdeling_nr,avdeling_navn, emp.external_employee_id, emp.last_name + ', ' + emp.first_name, jobb_navn,kategori_navn");
                if (reportCargo.VisDetaljer)
                {
                    sql.Append(", FakturaTekst, dato");
                }

                string sortOrder = string.Empty;
                switch (reportCargo.Sortering)
                {
                    case SorteringTypeEnum.Ansatt:
                        // Aliases such as Ansatt and avdeling are mixed with jobb_navn, which is
                        // valid because jobb_navn is in the GROUP BY list.
                        sortOrder = " ORDER BY Ansatt, avdeling, jobb_navn";
                        break;
                    case SorteringTypeEnum.Avdeling:
                        sortOrder = " ORDER BY avdeling, Ansatt, jobb_navn";
                        break;
                    case SorteringTypeEnum.ExternalEmployeeId:
                        sortOrder = " ORDER BY AnsattNr, jobb_navn";
                        break;
                }

                if (reportCargo.VisDetaljer)
                {
                    // With details, rows inside each employee and project are further ordered by
                    // date.
                    sortOrder += ", dato";
                }

                sql.Append(sortOrder);

                // The DataSet is disposed as soon as its XML has been loaded into xmlDoc; GetXml
                // serialises its tables with one element per row.
                using (var ds = transaction == null ?
                   dataHelper.ExecuteDataset(CommandType.Text, sql.ToString(), parameters) :
                   dataHelper.ExecuteDataset(transaction, CommandType.Text, sql.ToString(), parameters))
                {
                    xmlDoc.LoadXml(ds.GetXml());
                }
            }

            _log.TraceExit(xmlDoc);

            return xmlDoc;
        }

        /// <summary>
        /// Turns each PfeltListe's type into a column reference jobb.pfeltN_nr, where N is the
        /// integer value of PfeltType, and ends each entry with a comma. For types 1 and 3 the
        /// select form is "jobb.pfelt1_nr AS Pfelt1,jobb.pfelt3_nr AS Pfelt3,", and the group-by
        /// form is "jobb.pfelt1_nr,jobb.pfelt3_nr,". Callers always append another column next, so
        /// they rely on the trailing comma. Every list is included, whether or not it holds values.
        /// </summary>
        private string BuildPfeltQuery(IEnumerable<PfeltListe> pfeltListe, bool isGroupBy)
        {
            var pfeltQuery = new StringBuilder();
            foreach (var pfelt in pfeltListe)
            {
                var pfeltType = (int)pfelt.PfeltType;
                pfeltQuery.Append("jobb.pfelt");
                pfeltQuery.Append(pfeltType);

                if (isGroupBy)
                    pfeltQuery.Append("_nr");
                else
                {
                    pfeltQuery.Append("_nr AS Pfelt");
                    pfeltQuery.Append(pfeltType);
                }

                pfeltQuery.Append(",");
            }

            return pfeltQuery.ToString();
        }

        /// <summary>
        /// Henter ut alle timene på prosjekter for en tidsperiode etter navn, pfelter og avdeling.
        /// </summary>
        /// <param name="rapportCargo"></param>
        /// <param name="transaction"></param>
        /// <returns></returns>
        public DataSet TimerPrProsjektRapport(ProsjektTimerRapportCargo rapportCargo, ITransactionHelper transaction, bool fromDashboard = false)
        {
            _log.TraceEntry(rapportCargo, transaction);
            DataSet result;
            var dataHelper = DataHelper.GetDataHelperObject();

            // Each piece appended after this ends with a comma or starts the aggregate, so the
            // select list stays well formed.
            var sql = new StringBuilder("SELECT jobb_navn AS prosjekt, jobb.jobb_nr AS JobNumber, ");

            // The same pfelt list is added to GROUP BY below whenever VisPfelter is set, which
            // keeps the select and grouping columns consistent.
            if (rapportCargo.VisPfelter)
            {
                sql.Append(BuildPfeltQuery(rapportCargo.PfeltListeListe, false));
            }

            // This expression is used both as the Employee column and in the detail GROUP BY.
            var employeeNavn = " e.last_name + ', ' + e.first_name";

            // Detail mode groups by department, employee, category and project; summary mode
            // groups by project only and joins only jobb.
            if (rapportCargo.VisDetaljer)
            {
                sql.Append("ep.department_id AS DepartmentNo, avdeling_navn AS Department, e.external_employee_id AS EmployeeId,");
                sql.Append(employeeNavn + " AS Employee, kategori_navn AS KategoriNavn, Sum(korrigert_resultat) " +
                           "AS Timer");
                // WHERE 1=1 lets every following condition start with AND.
                sql.Append(" FROM daglig_resultat\r\n                INNER JOIN employee_position ep ON (daglig_resultat.ansatt_nr = ep.position_id)\r\n                INNER JOIN employee e ON (ep.employee_id = e.employee_id)" +
                           "\r\n                INNER JOIN avdeling ON (ep.department_id = avdeling.avdeling_nr)\r\n                INNER JOIN jobb ON (daglig_resultat.jobb_nr = jobb.jobb_nr)" +
                           "\r\n                INNER JOIN kategori ON (daglig_resultat.kategori_nr=kategori.kategori_nr)\r\n                WHERE 1=1 ");
            }
            else
            {
                sql.Append(" Sum(korrigert_resultat) AS Timer FROM daglig_resultat\r\n                INNER JOIN jobb ON (daglig_resultat.jobb_nr = jobb.jobb_nr)\r\n                WHERE 1=1 ");
            }

            var pstParameters = new List<IDataParameter>();

            // Each pfelt list with values adds one parenthesised IN condition on its column. A
            // list with Count 0 adds no filter for that type.
            foreach (var kvp in rapportCargo.PfeltListeListe)
            {
                var pfeltListe = kvp;
                if (pfeltListe.Count > 0)
                {
                    sql.Append(" AND (");
                    // The doubled braces leave a literal {0} for ExpandInClauseAndParameterList to
                    // fill, e.g. pfelt2 gives "jobb.pfelt2_nr IN({0})".
                    var tmpQueryPart = $"jobb.pfelt{(int)pfeltListe.PfeltType}_nr IN({{0}})";

                    var resultat = pfeltListe.Values.Select(x => x.Nr).ToList();
                    // Returns the condition text and its parameters; the parameters join the
                    // shared list that is passed at execution.
                    var expandInClausePfelt = SQLHelper.ExpandInClauseAndParameterList(tmpQueryPart, resultat, pfeltListe.PfeltType.ToString());
                    pstParameters.AddRange(expandInClausePfelt.Parameters);
                    sql.Append(expandInClausePfelt.Query);

                    // A set NullValuesPfieldN flag widens this type's condition to also match jobs
                    // with no value, e.g. "(jobb.pfelt1_nr IN(...) OR jobb.pfelt1_nr IS NULL)".
                    switch (pfeltListe.PfeltType)
                    {
                        case PfeltTypeEnum.pfelt1:
                            if (rapportCargo.NullValuesPfield1) sql.Append(" OR jobb.pfelt1_nr IS NULL");
                            break;
                        case PfeltTypeEnum.pfelt2:
                            if (rapportCargo.NullValuesPfield2) sql.Append(" OR jobb.pfelt2_nr IS NULL");
                            break;
                        case PfeltTypeEnum.pfelt3:
                            if (rapportCargo.NullValuesPfield3) sql.Append(" OR jobb.pfelt3_nr IS NULL");
                            break;
                        case PfeltTypeEnum.pfelt4:
                            if (rapportCargo.NullValuesPfield4) sql.Append(" OR jobb.pfelt4_nr IS NULL");
                            break;
                        case PfeltTypeEnum.pfelt5:
                            if (rapportCargo.NullValuesPfield5) sql.Append(" OR jobb.pfelt5_nr IS NULL");
                            break;
                    }

                    // The closing parenthesis keeps the OR NULL branch local to this pfelt's
                    // condition.
                    sql.Append(") ");
                }
            }

            // The date range and jobb_nr > 0 apply in both detail and summary mode.
            sql.Append(" AND (dato BETWEEN " + DataHelper.GetParameterName("Start") + " AND " + DataHelper.GetParameterName("End") + ") AND jobb.jobb_nr>0 ");

            if (rapportCargo.VisDetaljer)
            {
                // Pfelt columns come between jobb.jobb_nr and the name expression;
                // BuildPfeltQuery's trailing comma separates them.
                sql.Append(" GROUP BY avdeling_navn, e.external_employee_id, ep.department_id, jobb.jobb_nr, ");
                if (rapportCargo.VisPfelter)
                {
                    sql.Append(BuildPfeltQuery(rapportCargo.PfeltListeListe, true));
                }
                sql.Append(employeeNavn + ", kategori_navn, jobb_navn");

                var sortOrder = string.Empty;
                // From the dashboard rows are always grouped by job name first; ProjectName sorting
                // exists only outside the dashboard.
                if (fromDashboard)
                {
                    switch (rapportCargo.Sortering)
                    {
                        case SorteringTypeEnum.Ansatt:
                            sortOrder = " ORDER BY jobb_navn, Employee, Department";
                            break;
                        case SorteringTypeEnum.Avdeling:
                            sortOrder = " ORDER BY jobb_navn, Department, Employee";
                            break;
                        case SorteringTypeEnum.ExternalEmployeeId:
                            sortOrder = " ORDER BY jobb_navn, EmployeeId";
                            break;
                    }
                }
                else
                {
                    switch (rapportCargo.Sortering)
                    {
                        case SorteringTypeEnum.Ansatt:
                            sortOrder = " ORDER BY Employee, Department, jobb_navn";
                            break;
                        case SorteringTypeEnum.Avdeling:
                            sortOrder = " ORDER BY Department, Employee, jobb_navn";
                            break;
                        case SorteringTypeEnum.ExternalEmployeeId:
                            sortOrder = " ORDER BY EmployeeId, jobb_navn";
                            break;
                        case SorteringTypeEnum.ProjectName:
                            // This ordering groups projects inside each department before ordering
                            // by employee.
                            sortOrder = " ORDER BY  Department, jobb_navn, Employee";
                            break;
                    }
                }

                sql.Append(sortOrder);
            }
            else
            {
                // Without pfelt columns this yields "GROUP BY jobb.jobb_nr,jobb_navn ORDER BY
                // jobb_navn".
                sql.Append(" GROUP BY jobb.jobb_nr,");
                if (rapportCargo.VisPfelter)
                {
                    sql.Append(BuildPfeltQuery(rapportCargo.PfeltListeListe, true));
                }
                sql.Append("jobb_navn");
                sql.Append(" ORDER BY jobb_navn");
            }

            // Start and End are added after any pfelt parameters; only their names tie them to the
            // SQL text.
            pstParameters.Add(DataHelper.GetParameter("Start", DataHelper.DateTime2dbDateTimeFormat(rapportCargo.DateTimeInterval.Start)));
            pstParameters.Add(DataHelper.GetParameter("End", DataHelper.DateTime2dbDateTimeFormat(rapportCargo.DateTimeInterval.End)));

            result = transaction == null ?
                dataHelper.ExecuteDataset(CommandType.Text, sql.ToString(), pstParameters.ToArray()) :
                dataHelper.ExecuteDataset(transaction, CommandType.Text, sql.ToString(), pstParameters.ToArray());

            _log.TraceExit(result);

            return result;
        }

        /// <summary>
        /// Henter ut liste med jobber basert på søkekriterier.
        /// Legg til * i tekststrengene for delvis match av søket.
        /// Resultatgrenser kan legges inn for å øke ytelsen av spørringen.
        /// Setter du count til 0 får du de 101 første treffene.
        /// Setter du count til f.eks. 1 vil du få 101 treff fra og med 101 til og med 201.
        /// Skulle du ikke kunne finne de resultatene du søker etter vil du normalt kunne finne det ved å bruke flere resultatgrenser.
        /// </summary>
        /// <param name="navn"></param>
        /// <param name="pfelt1Navn"></param>
        /// <param name="pfelt2Navn"></param>
        /// <param name="pfelt3Navn"></param>
        /// <param name="pfelt4Navn"></param>
        /// <param name="pfelt5Navn"></param>
        /// <param name="transaction"></param>
        /// <param name="count"></param>
        /// <returns></returns>
        public LongIdOgStrengListe ListJobsWithNameAndPfieldsWithResultLimits(String navn, String pfelt1Navn, String pfelt2Navn, String pfelt3Navn, String pfelt4Navn, String pfelt5Navn, ITransactionHelper transaction, int count = -1)
        {
            _log.TraceEntry(pfelt1Navn, pfelt2Navn, pfelt3Navn, pfelt4Navn, pfelt5Navn, transaction, count);
            LongIdOgStrengListe liste = new LongIdOgStrengListe();

            // Without a limit (count below 0, the default) every match comes back ordered by name.
            // With count 0 or more, the job query becomes a derived table numbered by jobb_navn,
            // and the outer query takes up to 101 rows whose number exceeds count * 100.
            String sqlQuery = "SELECT jobb_nr, jobb_navn FROM jobb";
            if (count >= 0)
            {
                // count 0 gives RowNumber > 0, rows 1 to 101; count 1 gives RowNumber > 100, rows
                // 101 to 201.
                sqlQuery = "SELECT TOP " + (100 + 1).ToString() + "* FROM(SELECT jobb_nr, jobb_navn, ROW_NUMBER() OVER (ORDER BY jobb_navn) AS RowNumber FROM jobb";
            }
            IDataReader sqlReader = null;
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            List<IDataParameter> parameters = new List<IDataParameter>();
            string[] pfeltTabeller = { "pfelt1", "pfelt2", "pfelt3", "pfelt4", "pfelt5" };
            string[] pfeltIDer = { "pfelt1_Nr", "pfelt2_Nr", "pfelt3_Nr", "pfelt4_Nr", "pfelt5_Nr" };
            string[] pfeltNavn = { "pfelt1_Navn", "pfelt2_Navn", "pfelt3_Navn", "pfelt4_Navn", "pfelt5_Navn" };
            // All five pfelt names and navn must be non-null, since ToLower and Replace throw on
            // null before any SQL runs; an empty string means no filter for that pfelt.
            String[] pfeltValues = { pfelt1Navn.ToLower(), pfelt2Navn.ToLower(), pfelt3Navn.ToLower(), pfelt4Navn.ToLower(), pfelt5Navn.ToLower() };
            for (var i = 0; i < pfeltValues.Length; i++)
            {
                // Each non-empty pfelt adds its table to FROM as a comma join; its join condition
                // is added in the third loop.
                if (pfeltValues[i].Length > 0)
                {
                    sqlQuery = sqlQuery + ", " + pfeltTabeller[i];
                }
            }
            sqlQuery = sqlQuery + " WHERE jobb_nr > 0 AND jobb_navn like " + DataHelper.GetParameterName("navn");
            // '*' becomes the LIKE wildcard and a trailing '%' is added, so "abc" matches names
            // starting with abc and "*abc" matches names containing abc.
            parameters.Add(DataHelper.GetParameter("navn", navn.Replace("*", "%") + "%"));
            for (var i = 0; i < pfeltValues.Length; i++)
            {
                if (pfeltValues[i].Length > 0)
                {
                    // Parameter names carry the pfelt index, e.g. pfield_name_2 for the third
                    // pfelt, and are created only for non-empty values.
                    sqlQuery = sqlQuery + " AND " + pfeltNavn[i] + " like " + DataHelper.GetParameterName(String.Format("pfield_name_{0}", i));
                    parameters.Add(DataHelper.GetParameter(String.Format("pfield_name_{0}", i), pfeltValues[i].Replace("*", "%") + "%"));
                }
            }
            for (var i = 0; i < pfeltValues.Length; i++)
            {
                if (pfeltValues[i].Length > 0)
                {
                    // Links jobb to each added pfelt table by its id column; without it the comma
                    // join would pair every job with every pfelt row.
                    sqlQuery = sqlQuery + " AND jobb." + pfeltIDer[i] + " = " + pfeltTabeller[i] + "." + pfeltIDer[i];
                }
            }
            if (count >= 0)
            {
                // Closes the derived table as A. The status filter sits inside it, so the row
                // numbers count only jobs with these statuses.
                sqlQuery = sqlQuery + " AND jobb_status in(0,-1,1,2,3,4)) A WHERE RowNumber > " + (count * 100).ToString();
            }
            else
                sqlQuery += " AND jobb_status in(0,-1,1,2,3,4) order by jobb_navn";
            try
            {
                sqlReader = transaction == null ?
                            dataHelper.ExecuteReader(CommandType.Text, sqlQuery, parameters.ToArray()) :
                            dataHelper.ExecuteReader(transaction, CommandType.Text, sqlQuery, parameters.ToArray());
                // JobbListeReader reads JobbNr and JobbNavn from the row sqlReader is positioned
                // on, so it sees each row as Read advances.
                JobbListeReader reader = new JobbListeReader(sqlReader);
                while (sqlReader.Read())
                {
                    liste.Add(reader.JobbNr, reader.JobbNavn);
                }
            }
            catch (Exception e)
            {
                // Any failure is rethrown with the search values in the message and the original
                // exception kept as the inner exception.
                throw new Exception("Klarte ikke å hente jobber. Navn:" + navn + " Pfelt1:" + pfelt1Navn + " Pfelt2:" + pfelt2Navn + " pfelt3:" + pfelt3Navn + " pfelt4:" + pfelt4Navn + " pfelt5:" + pfelt5Navn, e);
            }
            finally
            {
                // The reader is null when ExecuteReader itself failed; otherwise it is closed
                // whether or not reading succeeded.
                if (sqlReader != null)
                {
                    sqlReader.Close();
                }
            }

            _log.TraceExit(liste);

            return liste;
        }
    }
}
