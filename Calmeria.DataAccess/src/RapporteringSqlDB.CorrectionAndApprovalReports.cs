/*
 * Runs report queries against the time-registration database and turns the rows into cargo
 * objects, an XML document or a DataSet. Five of the six methods filter by the PositionId values
 * in the cargo's EmployeeList. They do this through a SqlInPartHelper, whose condition text is
 * appended to the SQL and which is disposed when its using block ends, so each of those queries is
 * run inside that block. Date limits and card lengths are bound as named parameters, while job,
 * category, status and department numbers are written into the SQL text. Every method runs through
 * the given transaction when one is passed and on its own otherwise.
 */
namespace Calmeria.DataAccess
{
	using System;
	using System.Collections.Generic;
	using System.Data;
	using System.Globalization;
	using System.IO;
	using System.Linq;
	using System.Text;
	using System.Xml.Serialization;
	using Cargo;
	using CommandTypeCommon = System.Data.CommandType;
	using DbTypeCommon = System.Data.DbType;
	using FileAccess = System.IO.FileAccess;
	using log4net;
    using Cargo.Grunndata;
	using Cargo.Sikkerhet;
	using Cargo.Resultat;
	using Cargo.Felles;
	using Dapper;
	using Resources;
	using SupportLibrary.Data;
	using SupportLibrary.Logging;
	using System.Diagnostics.CodeAnalysis;
    public partial class  RapporteringSqlDB : AbstractDataAccess
    {
        /// <summary>
        /// Load a list of sum events in a date interval. Used by the reports.
        /// </summary>
        /// <param name="reportCargo">The Filter parameters.</param>
        /// <param name="transaction">The transaction object in which this should be executed.</param>
        /// <returns>List of IndataReportResultsCargo objects.</returns>
        public List<IndataReportResultsCargo> ListIndataReport(IndataReportCargo reportCargo, int cardNoLength, ITransactionHelper transaction)
        {
			// Logs the arguments on entry; the matching TraceExit logs the result list.
			_log.TraceEntry(new object[] { reportCargo, transaction });

			List<IndataReportResultsCargo> cargos = new List<IndataReportResultsCargo>();
            // Each stamp line in inndata is matched to its employee through the card number
            // embedded in the line. Characters 4-5 of the line give the stamp type, whose 'kort'
            // row in st_blokker holds the block's start position and length, and the card number
            // is the last cardNoLength characters of that block. Example: start 10, length 8 and
            // cardNoLength 6 give SUBSTRING(line, 12, 6), characters 12 to 17. If those characters
            // hold any non-digit, the CASE yields null, the join to ansatt matches nothing and the
            // stamp is left out of the report.
            StringBuilder sql = new StringBuilder(
                "SELECT inndata_stemp_datotid AS StempDatotid," +
                @"ansatt.external_employee_id AS EmployeeNo,
                            ansatt.ansatt_etternavn + ', ' + ansatt.ansatt_fornavn AS EmployeeName,
                            'StempType' AS StempType,
                            inndata_status AS Status,
                            0 AS KortNummer,
                            'TerminalAdresse' AS TerminalAdresse,
                            inndata_dato AS Dato,
                            inndata_linje AS Linje,
                            0 AS AntallStemp
                            FROM inndata
                            JOIN st_blokker on substring(inndata_linje, 4, 2)=stempling_type --join by stempling type and we only need kort nr startindex and length within inndata_linje
                             AND st_blokker_navn='kort'
                            JOIN ansatt
                              ON ansatt.ansatt_kort = CASE WHEN SUBSTRING(inndata_linje, (st_blokker_fra_pos+st_blokker_lengde)-" +
                              DataHelper.GetParameterName("cardNoLength") + "," + DataHelper.GetParameterName("cardNoLength1") +
                              ") LIKE '%[^0-9]%' THEN null " +
                              "ELSE CAST(SUBSTRING(inndata_linje, (st_blokker_fra_pos+st_blokker_lengde)-" + DataHelper.GetParameterName("cardNoLength2") + "," + DataHelper.GetParameterName("cardNoLength3") + ") AS BIGINT) END" +
                              @"
                            WHERE inndata_stemp_datotid BETWEEN " + DataHelper.GetParameterName("Start") + " AND " + DataHelper.GetParameterName("End")
                               );

            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataReader dataReader = null;
            

            // With VisDetaljer set, only stamps with a negative status or status 2 are kept;
            // otherwise every status in the interval is listed.
            if (reportCargo.VisDetaljer)
            {
                sql.Append(" AND (inndata_status < 0 OR inndata_status = 2)");
            }

            // The helper builds the position-id condition and is disposed at the end of this
            // block, so running the query and reading its rows both happen inside it.
            using (var sqlInPartHelper = new Calmeria.DataAccess.Shared.SqlInPartHelper(transaction, 200, 1000, "ListIndataReport"))
            {
                // The condition is built from the PositionId of each employee in the list and is
                // tested against ansatt_nr.
                string inPart = sqlInPartHelper.GetInPart<long>(reportCargo.EmployeeList.Values.Select(x => x.PositionId), "ansatt_nr");
                sql.Append(" AND (" + inPart + ")");
                // ORDER BY must follow every WHERE condition, so it is appended last; rows come
                // back in stamp time order.
                sql.Append(" ORDER BY inndata_stemp_datotid");
                try
                {
                // Each of the four card-length placeholders in the SQL has its own parameter name,
                // and all four carry the same cardNoLength value. The interval limits are
                // converted to the database date-time format, and BETWEEN includes both ends.
                IDataParameter[] parameters = new IDataParameter[]
                {
                    DataHelper.GetParameter("cardNoLength", cardNoLength),
                    DataHelper.GetParameter("cardNoLength1", cardNoLength),
                    DataHelper.GetParameter("cardNoLength2", cardNoLength),
                    DataHelper.GetParameter("cardNoLength3", cardNoLength),
                    DataHelper.GetParameter("Start", DataHelper.DateTime2dbDateTimeFormat(reportCargo.DateTimeInterval.Start)),
                    DataHelper.GetParameter("End", DataHelper.DateTime2dbDateTimeFormat(reportCargo.DateTimeInterval.End))};

                // With no transaction the command runs on its own; otherwise it is executed
                // through the given transaction.
                dataReader = transaction == null ?
                    dataHelper.ExecuteReader(CommandType.Text, sql.ToString(), parameters) :
                    dataHelper.ExecuteReader(transaction, CommandType.Text, sql.ToString(), parameters);

                IndataReportResultsReader reader = new IndataReportResultsReader(dataReader);

                while (dataReader.Read())
                {
                    // StempType, KortNummer and TerminalAdresse are read from fixed literal
                    // columns of the select, not from stored data.
                    IndataReportResultsCargo cargo = new IndataReportResultsCargo(
                        reader.StempDatotid, reader.EmployeeNo, reader.EmployeeName, reader.StempType, reader.Status,
                        reader.KortNummer, reader.TerminalAdresse, reader.Dato, reader.Linje);

                    cargos.Add(cargo);
                }
                }
                finally
                {
                    //Must close the data-reader to release SQL Server session.
                    if (dataReader != null)
                        dataReader.Dispose();
                }
            }
            _log.TraceExit(cargos);
			return cargos;
        }

        /// <summary>
        /// Loads corrections with a correction type above zero, dated within the interval, for the
        /// listed employees. They are limited to the listed jobs or, when TakeAllPfields is set, to
        /// every job number above zero. No query runs and an empty list is returned when
        /// EmployeeList is empty, or when JobList is empty and TakeAllPfields is not set.
        /// </summary>
        public ResultatKorreksjonListe GetJobReportResultCorrectionsCategories(JobReportCargo reportCargo, ITransactionHelper transaction)
        {
			_log.TraceEntry(new object[] { reportCargo, transaction });
            // i first tells the first job number from the rest, then is reset and reused as the
            // 1-based key of each result row.
            int i = 0;
            ResultatKorreksjonListe cargos = new ResultatKorreksjonListe();
            // The SQL ends with an open parenthesis; the employee condition fills it and the job
            // filter below closes it.
            StringBuilder sql = new StringBuilder("SELECT * FROM resultat_korreksjon WHERE resultat_korreksjon.korreksjon_type_nr>0 AND (resultat_korreksjon.dato BETWEEN " + DataHelper.GetParameterName("Start") + " AND " + DataHelper.GetParameterName("End") + ") AND (");

            using (var sqlInPartHelper = new Calmeria.DataAccess.Shared.SqlInPartHelper(transaction, 200, 1000, "GetJobReportResultCorrectionsCategories"))
            {
                if (reportCargo.EmployeeList.Count > 0)
                {
                    if ((reportCargo.JobList.Count > 0) || (reportCargo.TakeAllPfields))
                    {
                        // Created only once it is known that a query will run.
                        IDataHelper dataHelper = DataHelper.GetDataHelperObject();
                        IDataReader dataReader = null;
                        var inPart = sqlInPartHelper.GetInPart<long>(reportCargo.EmployeeList.Values.Select(x => x.PositionId), "resultat_korreksjon.ansatt_nr");

                        // The WHERE now reads "... AND (<employee condition>" with the parenthesis
                        // still open.
                        sql.Append(inPart);

                        if (reportCargo.TakeAllPfields)
                        {
                            // Closes the employee parenthesis and accepts any job number above
                            // zero, without looking at JobList.
                            sql.Append(") AND resultat_korreksjon.jobb_nr > 0 ");
                        }
                        else
                        {
                            // Builds ") AND resultat_korreksjon.jobb_nr in (a,b,...)". The first
                            // job closes the employee parenthesis and opens the list, and each
                            // later job adds a comma and its number. Example: jobs 4 and 9 give ")
                            // AND resultat_korreksjon.jobb_nr in (4,9)".
                            foreach (JobbCargo pfield in reportCargo.JobList)
                            {
                                // The invariant culture keeps culture-specific formatting out of
                                // the number written into the SQL text.
                                string jobNr = pfield.Nr.ToString(CultureInfo.InvariantCulture);
                                if (i == 0)
                                {
                                    sql.Append(") AND resultat_korreksjon.jobb_nr in (" + jobNr);
                                }
                                else
                                {
                                    sql.Append("," + jobNr);
                                }
                                i++;
                            }
                            // Closes the job list opened by the first job.
                            sql.Append(")");
                        }

                        string sqlQuery = sql.ToString();
                        try
                        {
                            IDataParameter[] parameters = new IDataParameter[]
                        {
                            DataHelper.GetParameter("Start", DataHelper.DateTime2dbDateTimeFormat(reportCargo.DateTimeInterval.Start)),
                            DataHelper.GetParameter("End", DataHelper.DateTime2dbDateTimeFormat(reportCargo.DateTimeInterval.End))
                        };

                            dataReader = (transaction == null)
                                ? dataHelper.ExecuteReader(CommandType.Text, sqlQuery, parameters)
                                : dataHelper.ExecuteReader(transaction, CommandType.Text, sqlQuery, parameters);
                            ResultatKorreksjonReader reader = new ResultatKorreksjonReader(dataReader);
                            // Reset so that the first row read gets key 1.
                            i = 0;
                            while (dataReader.Read())
                            {
                                i++;
                                ResultatkorreksjonCargo cargo = new ResultatkorreksjonCargo(reader.AnsattNr, reader.Dato, reader.JobbNr, reader.KategoriNr, reader.Korreksjonverdi, reader.Aarsak, reader.KorreksjonTypeNr, reader.BrukerId, reader.KorreksjonOpprettet);

                                // Rows are keyed by their place in the result (1, 2, 3 and so on),
                                // so the keys follow the order the database returns; the query has
                                // no ORDER BY.
                                cargos.Add(i, cargo);
                            }
                        }
                        finally
                        {
                            // Disposing the reader releases the SQL Server session even when
                            // reading throws.
                            if (dataReader != null)
                                dataReader.Dispose();
                        }
                    }
                }
            }
            _log.TraceExit(cargos);
			return cargos;
        }

        /// <summary>
        /// Loads the visible categories (kategori_vis = 1) whose numbers are in categoryNoList. A
        /// number with no visible category is simply absent from the result.
        /// </summary>
        public KategoriListe GetReportCategoryHeader(List<int> categoryNoList, ITransactionHelper transaction)
        {
			_log.TraceEntry(new object[] { categoryNoList, transaction });
            int i = 0;
            KategoriListe cargos = new KategoriListe();
            StringBuilder sql = new StringBuilder("SELECT * FROM kategori WHERE kategori_vis=1 AND ");
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            IDataReader dataReader = null;

            // The numbers are written into the SQL as an IN list rather than bound as parameters.
            // Example: [3, 7] gives "kategori_vis=1 AND  kategori_nr in (3, 7)".
            foreach (int nr in categoryNoList)
            {
                if (i == 0)
                {
                    sql.Append(" kategori_nr in (" + nr.ToString());
                }
                else
                {
                    sql.Append(", " + nr.ToString());
                }
                i++;
            }
            sql.Append(")");
            string sqlQuery = sql.ToString();

            try
            {
                // No parameters are passed, since every value is already in the SQL text.
                dataReader = transaction == null ?
                    dataHelper.ExecuteReader(CommandType.Text, sqlQuery) :
                    dataHelper.ExecuteReader(transaction, CommandType.Text, sqlQuery);
                KategoriReader reader = new KategoriReader(dataReader);

                while (dataReader.Read())
                {
                    KategoriCargo cargo = new KategoriCargo(reader.KategoriNr, reader.KategoriNavn, reader.KategoriType, reader.KategoriVis, reader.KategoriDager, reader.KategoriBeregn, reader.KategoriKortNavn, reader.KategoriAutGodkjen, reader.KategoriBerRegel);

                    // Each category is stored under its own KategoriNr.
                    cargos.Add(reader.KategoriNr, cargo);
                }
            }
            finally
            {
                //Must close the data-reader to release SQL Server session.
                if (dataReader != null)
                    dataReader.Dispose();
            }
            _log.TraceExit(cargos);
			return cargos;
        }

        /// <summary>
        /// This report list all correction within a given date interval, departmentid, category and jobber.
        /// </summary>
        /// <param name="reportCargo">The ResultCorrectionReportCargo cargo</param>
        /// <param name="transaction">The Transaction object</param>
        /// <returns>Returns the result in an XmlDocumentSerializable cargo</returns>
        public XmlDocumentSerializable ListResultCorrections(ResultCorrectionReportCargo reportCargo, ITransactionHelper transaction)
        {
			_log.TraceEntry(new object[] { reportCargo, transaction });
            
            // Filled below with the query's rows rendered as XML.
            XmlDocumentSerializable cargo = new XmlDocumentSerializable();
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            StringBuilder sql = new StringBuilder(
                @"SELECT avdeling.avdeling_nr as DepartmentNo, avdeling.avdeling_navn as DepartmentName, emp.external_employee_id as EmployeeNo,
                          emp.last_name + ', ' + emp.first_name as EmployeeName, ");

            // Only correction types 2 and 3 are selected; they are formatted into the SQL as
            // literals, while the dates go in as the Start and End parameters. The inner joins
            // drop any correction whose type, job, category, position, employee or department row
            // is missing. The WHERE ends with an open parenthesis for the employee condition.
            sql.Append(string.Format(@"resultat_korreksjon.dato as CorrectionDate, kategori.kategori_navn as CategoryName, resultat_korreksjon.resultat_korreksjon_verdi as CorrectionValue,
                korreksjon_type.korreksjon_type_nr as CorrectionType,
                resultat_korreksjon.bruker_id as CorrectedByUser, resultat_korreksjon.resultat_korreksjon_opprettet as CorrectedDate, jobb.jobb_navn as JobName,
                resultat_korreksjon.resultat_korreksjon_grunn as CorrectionReason
                FROM resultat_korreksjon
                INNER JOIN korreksjon_type ON (korreksjon_type.korreksjon_type_nr=resultat_korreksjon.korreksjon_type_nr)
                INNER JOIN jobb ON (jobb.jobb_nr=resultat_korreksjon.jobb_nr)
                INNER JOIN kategori ON (resultat_korreksjon.kategori_nr=kategori.kategori_nr)
                INNER JOIN employee_position empp ON (resultat_korreksjon.ansatt_nr = empp.position_id)
                INNER JOIN employee emp ON (emp.employee_id = empp.employee_id)
                INNER JOIN avdeling ON (empp.department_id = avdeling.avdeling_nr)
                WHERE korreksjon_type.korreksjon_type_nr IN ({0}, {1})
                AND (resultat_korreksjon.dato between {2} AND {3}) AND (", 2, 3, DataHelper.GetParameterName("Start"), DataHelper.GetParameterName("End")));
            using (var sqlInPartHelper = new Calmeria.DataAccess.Shared.SqlInPartHelper(transaction, 200, 1000, "ListResultCorrections"))
            {
                // Matched against empp.position_id, the position the correction belongs to.
                string inPart = sqlInPartHelper.GetInPart<long>(reportCargo.EmployeeList.Values.Select(x => x.PositionId), "empp.position_id");

                sql.Append(inPart);
                // When departments are selected, rows must also belong to one of them. The ids are
                // joined with commas into an IN list, so 10 and 20 give " AND empp.department_id
                // IN (10,20)". When the list is null or empty, no department filter applies.
                if (reportCargo.SelectedDepartments != null && reportCargo.SelectedDepartments.Count > 0)
                {
                    sql.AppendFormat(" AND empp.department_id IN ({0})", String.Join(",", reportCargo.SelectedDepartments));
                }
                // Closes the parenthesis opened after the date condition, so the department filter
                // sits inside it together with the employee condition.
                sql.Append(") ");
                string sortOrder = string.Empty;
                // Any sort value not listed here leaves sortOrder empty, and the rows come without
                // an ORDER BY.
                switch (reportCargo.Sortering)
                {
                    case SorteringTypeEnum.Ansatt:
                        sortOrder = "ORDER BY EmployeeName, DepartmentName";
                        break;
                    case SorteringTypeEnum.Avdeling:
                        sortOrder = "ORDER BY DepartmentName, EmployeeName";
                        break;
                    case SorteringTypeEnum.ExternalEmployeeId:
                        sortOrder = "ORDER BY emp.external_employee_id";
                        break;
                }

                sql.Append(sortOrder);

                DataSet dataSet = null;
                try
                {

                IDataParameter[] parameters = new IDataParameter[]
                                {
                                    DataHelper.GetParameter("Start", DataHelper.DateTime2dbDateTimeFormat(reportCargo.DateTimeInterval.Start)),
                                    DataHelper.GetParameter("End", DataHelper.DateTime2dbDateTimeFormat(reportCargo.DateTimeInterval.End))
                                };

                // Intentionally not caching this dataset.
                dataSet = transaction == null ?
                           dataHelper.ExecuteDataset(CommandType.Text, sql.ToString(), parameters) :
                           dataHelper.ExecuteDataset(transaction, CommandType.Text, sql.ToString(), parameters);

                // GetXml renders the DataSet with the column aliases as element names, and that
                // text becomes the returned document; the DataSet itself is not kept.
                cargo.LoadXml(dataSet.GetXml());
                }
                finally
                {
                    // Disposed even when the query or the XML load throws.
                    dataSet?.Dispose();
                }
            }
            _log.TraceExit(cargo);
			return cargo;
        }

        /// <summary>
        /// Returns one row per listed position with employee, position, company, department,
        /// current shift plan and current aml setup details. The rows are read into a DataSet that
        /// the caller then owns and must dispose.
        /// </summary>
        public DataSet EmployeeInfoReport(
            EmployeeInfoReportCargo reportCargo, ITransactionHelper transaction)
        {
            _log.TraceEntry(new object[] { reportCargo, transaction });
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            DataSet set = null;
            // The two LEFT JOIN subqueries keep positions that have no current setup or shift
            // plan, leaving nulls in those columns. The setup subquery picks one
            // employee_aml_setup row per employee that is valid on @Today. ROW_NUMBER puts rows
            // with an end date before open-ended ones, then the latest from_date, then the highest
            // id, and only rn = 1 is joined. Example: with one open-ended row and one ending next
            // month, both valid today, the dated row is picked. A shift plan qualifies if its
            // period covers @Today, or if it started by @Today and has no end date.
            StringBuilder sql = new StringBuilder(
                "SELECT employee.last_name + ', ' + employee.first_name AS EmployeeName,");
            sql.Append(@"employee.phone AS Phone,employee.external_employee_id AS EmployeeId, ep.description AS PositionDescription,
            firma.firma_navn AS CompanyName,avdeling.avdeling_nr AS DepartmentId,avdeling.avdeling_nr_alfa AS DepartmentIdAlpha,
            avdeling.avdeling_navn AS DepartmentName,ep.position_start_date AS PositionStartDate,
            ep.position_end_date AS PositionEndDate, ep.working_percentage AS WorkingPercentage, ep.card_number AS CardNumber,
            ep.salary_id AS SalaryId,employee.gender AS Gender,ep.salary_table_id AS SalaryTableId,employee.vacation_allowance_current AS VacationAllowanceCurrent,
            employee.vacation_allowance_original AS VacationAllowanceOriginal,employee.birth_date AS BirthDate,ep.position_category_id AS PositionCategoryId,
            employee.social_security_number AS SocialSecurityNumber, employee.email AS Email,ep.setup_id AS SetupId,ep.project_setup_id ProjectSetupId,
            employee.username AS UserName, ep.default_job_selection AS DefaultJobSelection,ep.pfield1_id AS Pfield1Id,ep.pfield2_id AS Pfield2Id,
            ep.pfield3_id AS Pfield3Id,ep.pfield4_id AS Pfield4Id, ep.pfield5_id AS Pfield5Id,ep.cost_center_type AS CostCenterType,
            ShiftPlan.name as ShiftPlanName, ShiftPlan.shiftplan_nr as ShiftPlanNr, employee.self_declared_sickleave_lock AS SelfDeclaredSickleaveLock,
            AmlSetup.setup_id AS WeaSetupId, amlsetup.[Name] AS WeaSetupName
             FROM employee
             JOIN employee_position ep ON ep.employee_id= employee.employee_id
            INNER JOIN avdeling ON avdeling.avdeling_nr = ep.department_id
            INNER JOIN firma ON firma.firma_nr = ep.company_id
            LEFT JOIN (
                SELECT eas.employee_id, eas.aml_setup_id AS setup_id, aml_setup.[name]
                FROM employee_aml_setup eas
                INNER JOIN aml_setup ON aml_setup.setup_id = eas.aml_setup_id
                INNER JOIN (
                    SELECT employee_aml_setup_id,
                           ROW_NUMBER() OVER (PARTITION BY employee_id
                                              ORDER BY CASE WHEN to_date IS NULL THEN 1 ELSE 0 END,
                                                       from_date DESC,
                                                       employee_aml_setup_id DESC) AS rn
                    FROM employee_aml_setup
                    WHERE from_date <= @Today
                      AND (to_date IS NULL OR to_date >= @Today)
                ) pick ON pick.employee_aml_setup_id = eas.employee_aml_setup_id AND pick.rn = 1
            ) AmlSetup ON employee.employee_id = AmlSetup.employee_id
            LEFT JOIN (Select ShiftPlan.name, ShiftPlan.shiftplan_nr, Ansatt_Shiftplan.ansatt_nr from ShiftPlan
            INNER JOIN Ansatt_Shiftplan ON Ansatt_Shiftplan.shiftplan_nr = ShiftPlan.shiftplan_nr
            AND Ansatt_Shiftplan.ansatt_nr = ansatt_nr AND ((@Today BETWEEN Ansatt_Shiftplan.from_date AND Ansatt_Shiftplan.end_date) OR
             (@Today>= Ansatt_Shiftplan.from_date AND Ansatt_Shiftplan.end_date IS NULL))) ShiftPlan ON ep.position_id = ShiftPlan.ansatt_nr
            WHERE ep.position_id <> -9999 AND (");
            using (var sqlInPartHelper = new Calmeria.DataAccess.Shared.SqlInPartHelper(transaction, 200, 1000, "EmployeeInfoReport"))
            {
                // Matched against ep.position_id, so an employee with several listed positions
                // gets one row for each.
                string inPart = sqlInPartHelper.GetInPart<long>(reportCargo.EmployeeList.Values.Select(x => x.PositionId), "ep.position_id");

                sql.Append(inPart);
                sql.Append(") ");
                string sortOrder = string.Empty;
                // Sort values not listed here leave no ORDER BY.
                switch (reportCargo.Sortering)
                {
                    case SorteringTypeEnum.Ansatt:
                        sortOrder = "ORDER BY EmployeeName";
                        break;
                    case SorteringTypeEnum.Avdeling:
                        sortOrder = "ORDER BY DepartmentName, EmployeeName";
                        break;
                    case SorteringTypeEnum.ExternalEmployeeId:
                        sortOrder = "ORDER BY employee.external_employee_id, ep.position_id";
                        break;
                }

                sql.Append(sortOrder);

                // @Today is DateTime.Today, the local date at midnight, so both "current" tests
                // compare against the start of today.
                IDataParameter[] parameters = new IDataParameter[]
                {
                        DataHelper.GetParameter("Today", DataHelper.DateTime2dbDateTimeFormat(DateTime.Today)),
                        DataHelper.GetParameter("EMPLOYEE_RESIGNED_POSITIONID_EXTERNALEMPID", -999999L)
                }; 

                // No finally follows: the DataSet is returned as it is, so disposing it is left to
                // the caller.
                set = transaction == null ?
                    dataHelper.ExecuteDataset(CommandType.Text, sql.ToString(), parameters) :
                    dataHelper.ExecuteDataset(transaction, CommandType.Text, sql.ToString(), parameters);
            }
            _log.TraceExit(set);
            return set;
        }

        /// <summary>
        /// This report lists avdeling, employee and the number of registrations within a date interval and also which godkjenning status
        /// It lists registrations for a given list of departments and for a given list of employees.
        /// </summary>
        /// <param name="reportSelectionCargo">The GodkjenningRapportCargo cargo</param>
        /// <param name="transaction">The transaction object</param>
        /// <returns>A list of the result.</returns>
        public List<GodkjenningRapportResultsCargo> GodkjenningsRapport(GodkjenningRapportCargo reportSelectionCargo, ITransactionHelper transaction)
        {
			_log.TraceEntry(new object[] { reportSelectionCargo, transaction });
            DataSet dataSet = new DataSet();
			List<GodkjenningRapportResultsCargo> result = new List<GodkjenningRapportResultsCargo>();
            IDataReader dataReader = null;
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();

            // The query is a format template: {0} takes the employee condition, {1} the approval
            // statuses, {2} the optional department filter and {3} the ORDER BY, while only the
            // dates are bound as parameters. It counts ansatt_dato rows per department, position,
            // approval status and the two managers, for positions not marked deleted. A position
            // therefore appears once for each status it has in the interval. Managers come from
            // LEFT JOINs, and CONCAT turns a missing manager's name into ", ".
            string query = @"SELECT avdeling.avdeling_nr AS DepartmentNo, avdeling.avdeling_nr_alfa AS DepartmentNoAlfa, avdeling.avdeling_navn AS DepartmentName,
                            emp.external_employee_id as EmployeeNo, empp.position_id AS PositionId, CONCAT(emp.last_name, ', ', emp.first_name) AS EmployeeName,
                            ansatt_dato.ansatt_dato_godkjent AS Approved,emp2.employee_id AS PositionManagerId, emp3.employee_id AS DepartmentManagerId,
                            CONCAT(emp2.last_name, ', ', emp2.first_name) AS PositionManagerName, CONCAT(emp3.last_name, ', ',emp3.first_name) AS DepartmentManagerName,
                            Count(dato) AS DateCount FROM ansatt_dato
                            INNER JOIN employee_position empp ON (ansatt_dato.ansatt_nr = empp.position_id)
                            INNER JOIN employee emp ON (emp.employee_id = empp.employee_id)
                            INNER JOIN avdeling ON (empp.department_id = avdeling.avdeling_nr)
                            LEFT JOIN employee emp2 ON emp2.employee_id = empp.manager_employee_id
                            LEFT JOIN employee emp3 ON emp3.employee_id = avdeling.manager_ansatt_nr
                            WHERE ansatt_dato.dato BETWEEN " + DataHelper.GetParameterName("Start") + " AND " + DataHelper.GetParameterName("End") + @" AND empp.deleted = 0 AND ({0}) AND ansatt_dato.ansatt_dato_godkjent In({1}) {2}
                            GROUP BY avdeling.avdeling_nr, avdeling.avdeling_nr_alfa, avdeling.avdeling_navn, emp.external_employee_id,
                            empp.position_id, CONCAT(emp.last_name, ', ', emp.first_name), ansatt_dato.ansatt_dato_godkjent,emp2.employee_id,emp3.employee_id,
                            CONCAT(emp2.last_name, ', ', emp2.first_name), CONCAT(emp3.last_name, ', ', emp3.first_name) {3}";

            using (var sqlInPartHelper = new Calmeria.DataAccess.Shared.SqlInPartHelper(transaction, 200, 1000, "GodkjenningsRapport"))
            {
                string inPartSql = sqlInPartHelper.GetInPart<long>(reportSelectionCargo.EmployeeList.Values.Select(x => x.PositionId), "empp.position_id");

                //Convert list of values to a string statement
                string inSqlGodkjenningStatus = String.Join(",", (reportSelectionCargo.GodkjenningStatusList));
                string deptSql = string.Empty;

                // With departments selected, only positions in them are counted; otherwise deptSql
                // stays empty and {2} leaves nothing in the SQL.
                if (reportSelectionCargo.SelectedDepartments != null && reportSelectionCargo.SelectedDepartments.Count > 0)
                {
                    deptSql = " AND empp.department_id IN(" + string.Join(",", (reportSelectionCargo.SelectedDepartments)) + ")";
                }

                string orderSql = string.Empty;
                // ExternalEmployeeId sorts by EmployeeNo, then PositionId, so several positions of
                // one employee stay together; any other value leaves {3} empty.
                switch (reportSelectionCargo.Sortering)
                {
                    case SorteringTypeEnum.Ansatt:
                        orderSql = " ORDER BY EmployeeName";
                        break;
                    case SorteringTypeEnum.Avdeling:
                        orderSql = " ORDER BY DepartmentName, EmployeeName";
                        break;
                    case SorteringTypeEnum.ExternalEmployeeId:
                        orderSql = " ORDER BY EmployeeNo, PositionId";
                        break;
                }

                // Example: statuses 0 and 1 with departments 5 and 8 fill the template to "... AND
                // ansatt_dato.ansatt_dato_godkjent In(0,1)  AND empp.department_id IN(5,8)",
                // followed by the GROUP BY and any ORDER BY.
                string sqlRunAsAt = string.Format(query, inPartSql, inSqlGodkjenningStatus, deptSql, orderSql);
                try
                {
                IDataParameter[] parameters = new IDataParameter[]
                {
                    DataHelper.GetParameter("Start", DataHelper.DateTime2dbDateTimeFormat(reportSelectionCargo.DateTimeInterval.Start)),
                    DataHelper.GetParameter("End", DataHelper.DateTime2dbDateTimeFormat(reportSelectionCargo.DateTimeInterval.End))
                };

                dataReader = transaction == null ?
                    dataHelper.ExecuteReader(CommandType.Text, sqlRunAsAt, parameters) :
                    dataHelper.ExecuteReader(transaction, CommandType.Text, sqlRunAsAt, parameters);
                GodkjenningResultsCargoReader reader = new GodkjenningResultsCargoReader(dataReader);

                while (dataReader.Read())
                {
                    // Number receives DateCount, the count of ansatt_dato rows in the group for
                    // that approval status.
                    GodkjenningRapportResultsCargo cargo = new GodkjenningRapportResultsCargo
                    {
                        DepartmentNo = reader.DepartmentNo,
                        DepartmentNoAlfa = reader.DepartmentNoAlfa,
                        DepartmentName = reader.DepartmentName,
                        EmployeeNo = reader.EmployeeNo,
                        PositionId = reader.PositionId,
                        EmployeeName = reader.EmployeeName,
                        Approved = reader.Approved,
                        Number = reader.DateCount,
                        PositionManagerId = reader.PositionManagerId,
                        DepartmentManagerId = reader.DepartmentManagerId,
                        PositionManagerName = reader.PositionManagerName,
                        DepartmentManagerName = reader.DepartmentManagerName
                    };
                    result.Add(cargo);
                }
                }
                finally
                {
                    //Must close the data-reader to release SQL Server session.
                    if (dataReader != null)
                        dataReader.Dispose();
                }
            }
            _log.TraceExit(dataSet);
			return result;
        }
    }
}
