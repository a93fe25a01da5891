/*
 * Runs the reporting queries for core-time registrations, latest registration status, planned
 * absence, daily results, authorizations, working-environment (AML) sums and position control.
 * Most methods follow one path: build SQL text, let a SqlInPartHelper turn the id list into a
 * condition spliced into a `{0}` placeholder, optionally add an ORDER BY picked from
 * SorteringTypeEnum, bind date parameters, and run the query. The query runs inside the caller's
 * transaction when one is given, or without one when it is null. Each row is read through a reader
 * type into a cargo object, and the cargo objects are collected in a list.
 * ListPlannedAbsenceOnCurrentDate maps rows through DapperHelper instead, and
 * GetAuthorizationReport has no id filter at all.
 */
using Dapper;
using log4net;
using Calmeria.Cargo;
using Calmeria.Cargo.Fravaer;
using Calmeria.Cargo.Grunndata;
using Calmeria.Cargo.Rapportering;
using Calmeria.Cargo.Sikkerhet;
using Calmeria.DataAccess.Felles;
using Calmeria.DataAccess.Rapportering;
using Calmeria.DataAccess.Shared;
using SupportLibrary.Data;
using SupportLibrary.Logging;
using SupportLibrary.SupportLib;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;

namespace Calmeria.DataAccess
{
    using Kryptering;
    public partial class RapporteringSqlDB : AbstractDataAccess
    {
        /// <summary>
        /// COre Time registration report
        /// </summary>
        public List<CoreTimeRegistrationsReportResultCargo> GetCoreTimeRegistrationsReport(EmployeeAssignmentCargoDictionaryList positionsList, DateTimeInterval dates, SorteringTypeEnum sortingMethod, ITransactionHelper transaction)
        {
            _log.TraceEntry(positionsList, dates, sortingMethod, transaction);

            var results = new List<CoreTimeRegistrationsReportResultCargo>();

            // Placeholder `{0}` receives the position-id condition and `{1}` the ORDER BY clause.
            // Only core-time registrations (stemp_kjaernetid=1) on non-deleted positions are
            // returned, and BETWEEN includes both Start and End. The parameter names come from
            // DataHelper.GetParameterName so their prefix matches the provider, and the same names
            // must be used in GetParameter below.
            string query = @"SELECT employee.employee_id AS EmployeeId,employee_position.position_id AS PositionId,employee.external_employee_id AS ExternalEmployeeId,
                            employee.first_name AS FirstName,employee.last_name AS LastName,avdeling.avdeling_nr AS DepartmentId,avdeling.avdeling_nr_alfa AS DepartmentIdAlpha,
                            avdeling.avdeling_navn AS DepartmentName,stemplinger.stemp_dato_tid AS RegistrationDate,stemplinger.stempling_type AS RegistrationType
                            FROM stemplinger JOIN employee_position ON position_id=stemplinger.ansatt_nr JOIN employee ON employee.employee_id=employee_position.employee_id
                            JOIN avdeling ON avdeling_nr=employee_position.department_id
                            WHERE ({0}) AND dato BETWEEN " + DataHelper.GetParameterName("Start") + " AND " + DataHelper.GetParameterName("End") + @" AND stemplinger.stemp_kjaernetid=1 AND employee_position.deleted = 0 {1}";

            // The helper lives for the whole using block because the condition it returns is only
            // used by the query run inside that block.
            using (var part = new SqlInPartHelper(transaction, 200, 1000, "GetCoreTimeRegistrationsReport"))
            {
                // Builds the condition from the PositionId of every value in the dictionary list,
                // against the qualified column employee_position.position_id, and the query wraps
                // it in parentheses.
                var positionIdsInPart = part.GetInPart<long>(positionsList.Select(x => x.Value.PositionId), "employee_position.position_id");
                // Stays empty when sortingMethod matches none of the three cases. `{1}` then
                // becomes an empty string and rows come back in whatever order the database
                // chooses.
                var orderByString = string.Empty;

                // Every ordering ends with RegistrationDate, so each person's registrations come
                // out chronologically. The ExternalEmployeeId sort adds PositionId to keep the
                // positions of one external id apart.
                switch (sortingMethod)
                {
                    case SorteringTypeEnum.Avdeling:
                        orderByString = "ORDER BY DepartmentName,LastName,FirstName,RegistrationDate";
                        break;
                    case SorteringTypeEnum.ExternalEmployeeId:
                        orderByString = "ORDER BY ExternalEmployeeId,PositionId,RegistrationDate";
                        break;
                    case SorteringTypeEnum.Ansatt:
                        orderByString = "ORDER BY LastName,FirstName,RegistrationDate";
                        break;
                }
                
                // string.Format fills both placeholders, so any literal brace added to the SQL
                // text would have to be doubled.
                var updatedQuery = string.Format(query, positionIdsInPart, orderByString);
                var db = DataHelper.GetDataHelperObject();
                IDataReader reader = null;
                // Both dates are formatted with DateTime2dbDateTimeFormat and bound under the
                // names "Start" and "End" used in the query text.
                IDataParameter[] queryParameters =
                {
                    DataHelper.GetParameter("Start", DataHelper.DateTime2dbDateTimeFormat(dates.Start)),
                    DataHelper.GetParameter("End", DataHelper.DateTime2dbDateTimeFormat(dates.End))
                };
                try
                {
                    // The transaction overload is used only when the caller passed one, so the
                    // read then sees that transaction's uncommitted changes.
                    reader = transaction == null ? db.ExecuteReader(CommandType.Text, updatedQuery, queryParameters) : db.ExecuteReader(transaction, CommandType.Text, updatedQuery, queryParameters);
                    while (reader.Read())
                    {
                        // The reader wrapper reads the current row by the column aliases in the
                        // SELECT, so renaming an alias there breaks the mapping.
                        var tempReader = new CoreTimeRegistrationsReportResultsCargoReader(reader);

                        var tempCargo = new CoreTimeRegistrationsReportResultCargo(tempReader.EmployeeId, tempReader.PositionId, tempReader.ExternalEmployeeId, tempReader.FirstName, tempReader.LastName, tempReader.DeartmentId, tempReader.DepartmentIdAlpha, tempReader.DepartmentName, tempReader.RegistrationDate, tempReader.RegistrationType);

                        results.Add(tempCargo);
                    }
                }
                finally
                {
                    // The reader is still null when ExecuteReader threw, which is why disposal is
                    // guarded.
                    if (reader != null)
                    {
                        reader.Dispose();
                    }
                }
            }

            // This runs only on the success path; an exception skips the exit trace in this
            // method.
            _log.TraceExit(results);
            return results;
        }

        /// <summary>
        /// Lister alle registreringer som er utført for en gitt medarbeider innfor den angitte tidsperiode
        /// </summary>
        /// <param name="positionsList">liste av stillinger som inngår i utvalg</param>
        /// <param name="registrationTypes">registreringstyper som er medtatt i utvalget</param>
        /// <param name="currentDate">den aktuelle dato som skal benyttes i utvalg og presentasjon</param>
        /// <param name="sortingMethod">metode som skal brukes ved sortering av data:  0 = lastname/firstname, 1= avdelingsnavn/lastname/firstname, 3 = external id</param>
        /// <param name="transaction">Databasetransaksjon som skal benyttes ved oppslag</param>
        /// <returns>Liste av Cargoobjekt som inneholder registreringstatus for den aktuelle dato</returns>
        public List<RegistrationsStatusReportResultsCargo> GetRegistrationStatusReport(EmployeeAssignmentCargoDictionaryList positionsList, List<string> registrationTypes, DateTime currentDate, SorteringTypeEnum sortingMethod, ITransactionHelper transaction)
        {
            _log.TraceEntry(positionsList, registrationTypes, currentDate, sortingMethod, transaction);

            var results = new List<RegistrationsStatusReportResultsCargo>();

            // Returns at most the latest registration per position. The correlated subquery takes
            // Max(stemp_dato_tid) over all registrations of that ansatt_nr, whatever their type
            // and date. The type filter in `{1}` is applied afterwards, so a position whose newest
            // registration has an unlisted type gives no row rather than an older row, and two
            // registrations sharing the newest timestamp give two rows. A position counts only if
            // it is active on currentDate: its start date is on or before it, and its end date is
            // null or on or after it. The LEFT JOIN keeps registrations without an absence code,
            // with AbsenceCodeName null.
            string query = @"
        SELECT employee_position.position_id AS PositionId, employee.external_employee_id AS ExternalEmployeeId,
            employee.first_name AS FirstName,employee.last_name AS LastName, employee_position.department_id AS DepartmentId,
            avdeling.avdeling_nr_alfa AS DepartmentIdAlpha, avdeling.avdeling_navn AS DepartmentName,
            stemplinger.stempling_type AS RegistrationType, stemplinger.stemp_dato_tid AS RegistrationTimeStamp,
            stemplinger.stemp_fravaerskode AS RegistrationAbsenceCode, fravaerskode.fravaerskode_navn AS AbsenceCodeName,
            stemplinger.stemplet_dato AS RegistrationDate
        FROM stemplinger
        JOIN employee_position ON position_id = stemplinger.ansatt_nr AND employee_position.deleted = 0 AND
            ({0}) AND
            employee_position.position_start_date <= " + DataHelper.GetParameterName("currentDate") + @" AND
            (employee_position.position_end_date IS NULL OR employee_position.position_end_date >= " + DataHelper.GetParameterName("currentDate1") + @")
        JOIN employee ON employee.employee_id = employee_position.employee_id AND employee.employee_id <> " + DataHelper.GetParameterName("EMPLOYEE_RESIGNED_EMPLOYEEID") + @"
        JOIN avdeling ON avdeling.avdeling_nr = employee_position.department_id
        LEFT JOIN fravaerskode ON fravaerskode_nr = stemplinger.stemp_fravaerskode
        WHERE stemplinger.stemp_dato_tid = (
            SELECT Max(stemp_dato_tid) FROM stemplinger s WHERE s.ansatt_nr = stemplinger.ansatt_nr) AND ({1}) {2}";

            // Same helper usage as the core-time report. Here the position condition sits inside
            // the JOIN ... ON clause, which for an inner join filters the same rows as a WHERE
            // condition would.
            using (var part = new SqlInPartHelper(transaction, 200, 1000, "GetRegistrationStatusReport"))
            {
                var positionIdsInPart = part.GetInPart<long>(positionsList.Select(x => x.Value.PositionId), "employee_position.position_id");
                var orderByString = string.Empty;
                // ExternalEmployeeId is the last key in the name-based orderings, so people
                // sharing a name keep a stable order.
                switch (sortingMethod)
                {
                    case SorteringTypeEnum.Avdeling:
                        orderByString = "ORDER BY DepartmentName,LastName,FirstName,ExternalEmployeeId";
                        break;
                    case SorteringTypeEnum.ExternalEmployeeId:
                        orderByString = "ORDER BY ExternalEmployeeId,PositionId";
                        break;
                    case SorteringTypeEnum.Ansatt:
                        orderByString = "ORDER BY LastName,FirstName,ExternalEmployeeId";
                        break;
                }
                // Expands the `{0}` in its own pattern into one generated parameter name per
                // registration type. It returns both the SQL text (Query) and the matching
                // parameters (Parameters), which are added to the parameter list below.
                var registrationsTypeInQuery = SQLHelper.ExpandInClauseAndParameterList("stemplinger.stempling_type IN ({0})", registrationTypes);
                // Three placeholders are filled here: the position condition, the type IN clause
                // and the ORDER BY text.
                var updatedQuery = string.Format(query, positionIdsInPart, registrationsTypeInQuery.Query, orderByString);

                var db = DataHelper.GetDataHelperObject();
                IDataReader reader = null;
                // currentDate is bound twice under two names because the query refers to it in two
                // places and each placeholder needs its own parameter. The employee id bound as
                // EMPLOYEE_RESIGNED_EMPLOYEEID (-999) is excluded by the employee join.
                List<IDataParameter> parameterlist = new List<IDataParameter>
                {
                    DataHelper.GetParameter("currentDate", DataHelper.DateTime2dbDateTimeFormat(currentDate)),
                    DataHelper.GetParameter("currentDate1", DataHelper.DateTime2dbDateTimeFormat(currentDate)),
                    DataHelper.GetParameter("EMPLOYEE_RESIGNED_EMPLOYEEID", -999)
                };
                // The type parameters must be added or the generated names in the IN clause would
                // stay unbound.
                parameterlist.AddRange(registrationsTypeInQuery.Parameters);

                try
                {
                    // ToArray is needed because ExecuteReader takes a parameter array, not a list.
                    reader = transaction == null ? db.ExecuteReader(CommandType.Text, updatedQuery, parameterlist.ToArray()) : db.ExecuteReader(transaction, CommandType.Text, updatedQuery, parameterlist.ToArray());
                    while (reader.Read())
                    {
                        var tempReader = new RegistrationStatusReportResultsCargoReader(reader);

                        var tempCargo = new RegistrationsStatusReportResultsCargo(tempReader.PositionId, tempReader.ExternalEmployeeId, tempReader.FirstName, tempReader.LastName, tempReader.DepartmentId, tempReader.DepartmentIdAlpha, tempReader.DepartmentName, tempReader.RegistrationTimeStamp, tempReader.RegistrationType, tempReader.RegistrationAbsenceCode, tempReader.AbsenceCodeName, tempReader.RegistrationDate);
                        results.Add(tempCargo);
                    }
                }
                finally
                {
                    if (reader != null)
                    {
                        reader.Dispose();
                    }
                    // Placed in finally, so the exit trace is written even when reading throws,
                    // and it then logs whatever rows were collected so far.
                    _log.TraceExit(results);
                }
            }
            return results;
        }

        /// <summary>
        /// Henter ut en liste med planlagt fravær som er aktuell for alle aktuelle stillinger på gitt dato
        /// 'date' brukes til å filtrere ut fraværsplanene som skal inkluderes
        /// Denne lister både planlagt fravær for hvert enkelt døgn, samt avviksperioder
        /// </summary>
        /// <param name="positionsList">Liste over stillinger som skal inkluderes</param>
        /// <param name="date">den dato som skal være gyldig ved utvelgelse av data</param>
        /// <param name="transaction">rutinen fortsetter transaksjonen som er angitt</param>         
        [Log]
        public List<FravaersPlanCargo> ListPlannedAbsenceOnCurrentDate(EmployeeAssignmentCargoDictionaryList positionsList, DateTime date, ITransactionHelper transaction)
        {
            // A UNION of two sources, each limited to periods that cover the given date.
            // Open-ended periods (null end date) count as covering it. The first source is
            // planlagt_fravaer; the second is the ansatt_avvik deviation periods. The second
            // SELECT fills the same column positions with its from date for both from columns, its
            // to date for both to columns, 0, empty strings and NULLs, a bound "all day" value and
            // date_type 0. UNION matches columns by position, so the first SELECT's column names
            // are what Dapper maps onto FravaersPlanCargo. UNION also drops rows that are
            // identical across both branches.
            string query = @"
                SELECT fravaerskode_nr,ansatt_nr,planlagt_fravaer_fra_dato,planlagt_fravaer_fra_tid,planlagt_fravaer_til_dato,
                        planlagt_fravaer_til_tid,planlagt_frav_r_godkjent,godkjent_av,godkjent_dato,approval_change_reason,FravaerAarsak, unikid,
                        is_all_day_absence, external_id,request_time, grouping_id, date_type
                FROM planlagt_fravaer WHERE {0} AND planlagt_fravaer_fra_dato<=" + DataHelper.GetParameterName("date") + @"
                AND (planlagt_fravaer_til_dato>=" + DataHelper.GetParameterName("date1") + @" OR planlagt_fravaer_til_dato IS NULL)
                UNION
                SELECT avviks_nr,ansatt_nr,avvik_fradato, avvik_fradato,avvik_tildato,avvik_tildato,0,'', NULL,'','',NULL, " + DataHelper.GetParameterName("isAllDayAbsence") + @",
                external_id,NULL,NULL,0 FROM ansatt_avvik WHERE {1}
                AND avvik_fradato<=" + DataHelper.GetParameterName("date2") + " AND (avvik_tildato>=" + DataHelper.GetParameterName("date3") + " OR avvik_tildato IS NULL)";

            using (var part = new SqlInPartHelper(transaction, 200, 1000, "ListPlannedAbsenceOnCurrentDate"))
            {
                // Two conditions are built from the same ids because each branch of the UNION
                // filters its own table's ansatt_nr column.
                var inPartFravarsPlanAnsattNr = part.GetInPart<long>(positionsList.Select(x => x.Value.PositionId), "planlagt_fravaer.ansatt_nr");
                var inPartAnsattAvvikAnsattNr = part.GetInPart<long>(positionsList.Select(x => x.Value.PositionId), "ansatt_avvik.ansatt_nr");

                var updatedQuery = string.Format(query, inPartFravarsPlanAnsattNr, inPartAnsattAvvikAnsattNr);
                // Dapper binds the anonymous object's property names to the parameter names. The
                // date appears four times in the query, so it is supplied four times as date,
                // date1, date2 and date3. isAllDayAbsence is bound as the string "1" and becomes
                // is_all_day_absence for every deviation row.
                var parameter = new { date = DataHelper.DateTime2dbDateTimeFormat(date),date1 = DataHelper.DateTime2dbDateTimeFormat(date),isAllDayAbsence = "1",date2=DataHelper.DateTime2dbDateTimeFormat(date),date3= DataHelper.DateTime2dbDateTimeFormat(date)};

                // AsList materializes the rows before the return leaves the using block and the
                // helper is disposed.
                return DapperHelper.Query<FravaersPlanCargo>(updatedQuery, parameter, transaction).AsList<FravaersPlanCargo>();

            }
             
        }

        /// <summary>
        /// Finner alle daglige resultatlinjer som faller maksimalt 1 dag utenfor den angitte periode
        /// Dette gjøres for å kunne levere et korrekt resultat for den enkelte medarbeider
        /// </summary>
        /// <param name="positionsList">Den liste av stillinger som skal sjekkes for endringer</param>
        /// <param name="selectedCategories">Den liste av kategorier som skal inkluderes</param>
        /// <param name="dates">det tidsrom som systemet skal returnere endringer for</param>
        /// <param name="transaction">rutinen fortsetter transaksjonen som er angitt</param>
        public List<DagligResultatTabellCargo> GetResultsForPositionsAndDates(EmployeeAssignmentCargoDictionaryList positionsList, KategoriListe selectedCategories, DateTimeInterval dates, ITransactionHelper transaction)
        {
            _log.TraceEntry(positionsList, selectedCategories, dates, transaction);

            // The category numbers are joined into the SQL text itself, not bound as parameters.
            // For categories 3 and 7 the clause becomes `kategori_nr In(3,7)`.
            var kategoriNumre = selectedCategories.Select(x => x.Value.KategoriNr);
            var kategoriList = string.Join(",", kategoriNumre);

            var results = new List<DagligResultatTabellCargo>();
            // Keeps only job 0 rows where either the corrected result or the corrected day count
            // is non-zero, for dates from Start to End inclusive. The range is exactly what dates
            // holds, so any extra day around the period has to be included by the caller.
            string query = @"SELECT * FROM daglig_resultat WHERE ({0}) AND kategori_nr In({1}) AND dato BETWEEN " + DataHelper.GetParameterName("Start") + " AND " + DataHelper.GetParameterName("End") + " AND jobb_nr=0 AND (korrigert_resultat<>0 OR korrigert_resultat_dager<>0)";

            using (var part = new SqlInPartHelper(transaction, 200, 1000, "GetResultsForPositionsAndDates"))
            {
                // The column is left unqualified because the query reads from a single table.
                var positionIdsInPart = part.GetInPart<long>(positionsList.Select(x => x.Value.PositionId), "ansatt_nr");
                var updatedQuery = string.Format(query, positionIdsInPart, kategoriList);

                var db = DataHelper.GetDataHelperObject();
                IDataReader reader = null;
                IDataParameter[] queryParameters =
                {
                    DataHelper.GetParameter("Start", DataHelper.DateTime2dbDateTimeFormat(dates.Start)),
                    DataHelper.GetParameter("End", DataHelper.DateTime2dbDateTimeFormat(dates.End))
                };
                try
                {
                    reader = transaction == null ? db.ExecuteReader(CommandType.Text, updatedQuery, queryParameters) : db.ExecuteReader(transaction, CommandType.Text, updatedQuery, queryParameters);
                    while (reader.Read())
                    {
                        var tempReader = new DagligResultatTabellReader(reader);

                        // SELECT * returns every column, and the reader wrapper picks out the ones
                        // this constructor needs by name.
                        var tempCargo = new DagligResultatTabellCargo(tempReader.AnsattNr, tempReader.Dato, tempReader.JobbNr, tempReader.KategoriNr, tempReader.DagligResultatInn, tempReader.DagligResultatResultat, tempReader.DagligResultatKorreksjon, tempReader.DagligResultatUt, tempReader.DagligResultatResultatMin, tempReader.DagligResultatDager, tempReader.DagligResultatGodkjent, tempReader.DagligResultatOverfort, tempReader.KorrigertResultat, tempReader.KorrigertResultatMin, tempReader.KorrigertResultatDager, tempReader.DagligResultatInnDager, tempReader.DagligResultatUtDager, tempReader.KorrTypeNr, tempReader.DagligResultatKommerFra, tempReader.FakturaTekst, tempReader.IsLocked, tempReader.OkBy, tempReader.OkDate, tempReader.IsOk);

                        results.Add(tempCargo);
                    }
                }
                finally
                {
                    if (reader != null)
                    {
                        reader.Dispose();
                    }
                }
            }
            // As in the core-time report, the exit trace is skipped when the query throws.
            _log.TraceExit(results);
            return results;
        }

        /// <summary>
        /// Lists users with an active delegation (FullmaktAktiv=1), each paired through a self-join
        /// on bruker with the user named in fullmaktbrukerid. The inner join drops a delegation
        /// whose target id matches no user, and rows are sorted by the delegating user's name. No
        /// parameters are needed, so the parameterless ExecuteReader overloads are used.
        /// </summary>
        public List<AuthorizationReportCargo> GetAuthorizationReport(ITransactionHelper transaction)
        {
            _log.TraceEntry(transaction);

            var db = DataHelper.GetDataHelperObject();
            IDataReader reader = null;

            List<AuthorizationReportCargo> tempList = new List<AuthorizationReportCargo>();
            const string query = @"SELECT bruker.bruker_navn AS UserName,bruker.bruker_id AS UserId,AuthorizedUser.bruker_navn AS AuthorizedUserName,
                    bruker.fullmaktbrukerid AS AuthorizedUserId,bruker.fullmaktfradato AS AuthorizedFromDate FROM bruker
                    JOIN bruker AuthorizedUser ON AuthorizedUser.bruker_id=bruker.fullmaktbrukerid WHERE bruker.FullmaktAktiv=1 ORDER BY UserName";

            try
            {
                reader = transaction == null ? db.ExecuteReader(CommandType.Text, query) : db.ExecuteReader(transaction, CommandType.Text, query);
                while (reader.Read())
                {
                    AuthorizationReportCargoReader cargoReader = new AuthorizationReportCargoReader(reader);
                    AuthorizationReportCargo tempCargo = new AuthorizationReportCargo(cargoReader.UserName, cargoReader.UserId, cargoReader.AuthorizedUserName, cargoReader.AuthorizedUserId, cargoReader.AuthorizedFromDate);
                    tempList.Add(tempCargo);
                }
            }
            finally
            {
                if (reader != null)
                {
                    reader.Dispose();
                }
                // Written in finally, so the list is logged even after a failed read.
                _log.TraceExit(tempList);
            }
            return tempList;
        }

        /// <summary>
        /// Returns a list of Aml summary report
        /// </summary>
        public List<AmlReportResultsCargo> GetAmlReport(List<EmployeeAssignmentCargo> employeeList, DateTimeInterval dates, SorteringTypeEnum sortingMethod, ITransactionHelper transaction)
        {
            _log.TraceEntry(employeeList, dates, sortingMethod, transaction);

            // The filter uses employee ids, not position ids. The sums of every position of a
            // listed employee are therefore returned, limited only to non-deleted positions.
            var employeeIds = employeeList.Select(f => f.EmployeeId).ToList();
            var results = new List<AmlReportResultsCargo>();

            // Unlike the other queries, the date parameters are written literally as @startDate
            // and @endDate instead of through GetParameterName, so this text relies on an
            // @-prefixed parameter syntax. The LEFT JOIN to aml_handle_violations matches on
            // employee and calculated date, so days nobody has handled still appear, with null
            // comment, handler and handling time.
            const string query = @"
        SELECT employee.employee_id EmployeeId, ep.position_id PositionId, employee.external_employee_id ExternalEmployeeId, sums.calculated_date CalculatedDate,
        employee.first_name FirstName, employee.last_name LastName,
        avdeling.avdeling_nr DepartmentId, avdeling.avdeling_nr_alfa DepartmentIdAlpha, avdeling.avdeling_navn DepartmentName,
        is_future_sum,overtime_today,overtime_current_week,overtime_cur_week_stipulated,overtime_4_weeks,overtime_26_weeks,overtime_52_weeks,
        violation_overtime_1wk,violation_overtime_4wk,violation_overtime_26wk,violation_overtime_52wk,workhours_today,workhours_current_week,
        workhours_8wk_avg_actual,workhours_8wk_avg_stipulated,violation_workhours_today,violation_workhours_week,violation_wrkh_week_stipulated,
        violation_rest_day,violation_rest_day_hours,violation_rest_week,violation_rest_week_hours,violation_workhours_8wk_avg,
        violation_26wk_avg,violation_52wk_avg,sums.setup_id,ahv.user_comment,
        ahv.handled_by_user_id,ahv.handled_date_time,ep.position_end_date
        FROM aml_accumulated_sums sums JOIN employee_position ep ON sums.position_id=ep.position_id
        JOIN employee ON employee.employee_id=sums.employee_id JOIN avdeling ON avdeling.avdeling_nr=ep.department_id
        LEFT JOIN aml_handle_violations ahv ON ahv.employee_id=sums.employee_id AND ahv.violation_date=sums.calculated_date
        WHERE ({0}) AND calculated_date between @startDate AND @endDate AND ep.deleted = 0 {1}";

            using (var part = new SqlInPartHelper(transaction, 200, 1000, "GetAmlReport"))
            {
                // The type argument of GetInPart is inferred from employeeIds, and the condition
                // targets sums.employee_id.
                var employeeIdInPart = part.GetInPart(employeeIds, "sums.employee_id");
                var orderByString = string.Empty;
                // Here the ExternalEmployeeId sort has no PositionId key, so rows for different
                // positions sharing an external id and date may come out in either order.
                switch (sortingMethod)
                {
                    case SorteringTypeEnum.Avdeling:
                        orderByString = "ORDER BY DepartmentName,LastName,FirstName,CalculatedDate";
                        break;
                    case SorteringTypeEnum.ExternalEmployeeId:
                        orderByString = "ORDER BY ExternalEmployeeId,CalculatedDate";
                        break;
                    case SorteringTypeEnum.Ansatt:
                        orderByString = "ORDER BY LastName,FirstName,CalculatedDate";
                        break;
                }
                var updatedQuery = string.Format(query, employeeIdInPart, orderByString);

                var db = DataHelper.GetDataHelperObject();
                IDataReader reader = null;
                IDataParameter[] queryParameters =
                {
                    DataHelper.GetParameter("startDate", DataHelper.DateTime2dbDateTimeFormat(dates.Start)),
                    DataHelper.GetParameter("endDate", DataHelper.DateTime2dbDateTimeFormat(dates.End))
                };
                try
                {
                    reader = transaction == null ? db.ExecuteReader(CommandType.Text, updatedQuery, queryParameters) : db.ExecuteReader(transaction, CommandType.Text, updatedQuery, queryParameters);
                    while (reader.Read())
                    {
                        var cargoReader = new AmlReportResultsCargoReader(reader);
                        // The arguments follow the constructor's parameter order, not the SELECT
                        // column order. For example, the 26- and 52-week average violations come
                        // before the rest violations, and ViolationWorkhours8WeekAverage comes
                        // last, so reordering must follow the constructor signature.
                        var tempCargo = new AmlReportResultsCargo(
                            cargoReader.EmployeeId,
                            cargoReader.PositionId,
                            cargoReader.ExternalEmployeeId,
                            cargoReader.CalculatedDate,
                            cargoReader.FirstName,
                            cargoReader.LastName,
                            cargoReader.DepartmentId,
                            cargoReader.DepartmentIdAlpha,
                            cargoReader.DepartmentName,
                            cargoReader.IsFutureSum,
                            cargoReader.OvertimeToday,
                            cargoReader.OvertimeCurrentWeek,
                            cargoReader.OvertimeCurrentWeekStipulated,
                            cargoReader.Overtime4Weeks,
                            cargoReader.Overtime26Weeks,
                            cargoReader.Overtime52Weeks,
                            cargoReader.ViolationOvertime1Week,
                            cargoReader.ViolationOvertime4Week,
                            cargoReader.ViolationOvertime26Week,
                            cargoReader.ViolationOvertime52Week,
                            cargoReader.WorkhoursToday,
                            cargoReader.WorkhoursCurrentWeek,
                            cargoReader.Workhours8WeekActual,
                            cargoReader.Workhours8WeekStipulated,
                            cargoReader.ViolationWorkhoursToday,
                            cargoReader.ViolationWorkhoursWeek,
                            cargoReader.ViolationWorkhoursWeekStipulated,
                            cargoReader.Violation26WeeksAverage,
                            cargoReader.Violation52WeeksAverage,
                            cargoReader.ViolationRestDay,
                            cargoReader.ViolationRestDayHours,
                            cargoReader.ViolationRestWeek,
                            cargoReader.ViolationRestWeekHours,
                            cargoReader.SetupId,
                            cargoReader.UserComment,
                            cargoReader.HandledByUserId,
                            cargoReader.HandledDateTime,
                            cargoReader.PositionEndDate,
                            cargoReader.ViolationWorkhours8WeekAverage
                            );
                        results.Add(tempCargo);
                    }
                }
                finally
                {
                    if (reader != null)
                    {
                        reader.Dispose();
                    }
                }
            }
            // Logged only when the read completes without an exception.
            _log.TraceExit(results);
            return results;
        }

        /// <summary>
        /// Retrieves a list of PositionControlReports based on own selections
        /// In this case on PositionId, date and the selectiontype 
        /// </summary>
        public List<PositionControlReportResultsCargo> ListPositionControlResults(IEnumerable<long> positionIds, DateTime date, HourCounterTypeEnum selectionType, ITransactionHelper transaction)
        {
            _log.TraceEntry(positionIds, date, selectionType, transaction);

            var results = new List<PositionControlReportResultsCargo>();

            using (var part = new SqlInPartHelper(transaction, 200, 1000, "ListPositionControlResults"))
            {
                // The query builder receives this helper so the position condition it creates is
                // used within the same using block. The text it returns must refer to a parameter
                // named "date", because that is the only parameter bound below.
                var query = BuildPositionControlReportQuery(positionIds, selectionType, part);
                var db = DataHelper.GetDataHelperObject();
                IDataReader reader = null;
                try
                {
                    // The single date is formatted the same way as in the other reports before
                    // binding.
                    IDataParameter[] queryParameters =
                    {
                        DataHelper.GetParameter("date", DataHelper.DateTime2dbDateTimeFormat(date))
                    };
                    reader = transaction == null ? db.ExecuteReader(CommandType.Text, query, queryParameters) : db.ExecuteReader(transaction, CommandType.Text, query, queryParameters);
                    while (reader.Read())
                    {
                        var tempReader = new PositionControlReportCargoReader(reader);

                        // selectionType comes from the method argument, not from the row, so every
                        // result carries the type that was asked for.
                        var tempCargo = new PositionControlReportResultsCargo(tempReader.PositionId, 
                            tempReader.ExternalEmployeeId, 
                            tempReader.ExternalPositionId, 
                            tempReader.FirstName,
                            tempReader.LastName,
                            tempReader.DepartmentId, 
                            tempReader.CyclePositionInPercent, 
                            tempReader.CycleFullTimeWeekHours, 
                            tempReader.CycleTolerance, 
                            tempReader.PositionWorkingPercentage, 
                            tempReader.PositionFullTimeWeekHours, 
                            tempReader.ScheduleId, 
                            tempReader.DepartmentIdAlpha,
                            tempReader.DepartmentName, 
                            tempReader.ScheduleName, 
                            selectionType,
                            tempReader.CycleAverageHours);

                        results.Add(tempCargo);
                    }
                }
                finally
                {
                    if (reader != null)
                    {
                        reader.Dispose();
                    }
                }
            }

            // Skipped when the query throws, as in the other reports that trace after the using
            // block.
            _log.TraceExit(results);
            return results;
        }

    }
}
