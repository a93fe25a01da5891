/*
 * Runs read-only SQL queries for attendance, result-sum, pay-type accumulation,
 * department-assignment and result-per-date reports, and turns the rows into cargo objects, a
 * scalar or an XML document. Each method builds its command text, binds values through DataHelper
 * parameters, and runs on the caller's transaction or, when that is null, through the helper's
 * non-transactional overload. Two methods instead get a transaction object from
 * DataHelper.GetTransactionObject and finalize it themselves when the caller passed none. Lists of
 * positions or departments enter the SQL through SqlInPartHelper, and each such query runs inside
 * that helper's using block, so the helper is disposed only after its rows are read. Readers and
 * datasets are released in finally blocks, and entry and exit are traced through _log.
 */
using SupportLibrary.SupportLib;
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using Calmeria.Cargo.Konfigurasjon;
using SupportLibrary.Exceptions;
using SupportLibrary.Data;
using Calmeria.Cargo;
using Calmeria.Cargo.Felles;
using Calmeria.Cargo.Rapportering;
using Calmeria.DataAccess.Rapportering;
using SupportLibrary.Logging;
using Calmeria.DataAccess.Shared;
using System.Linq;

namespace Calmeria.DataAccess
{
    /// <summary>
    /// SQL Server implementasjon av RapporteringDB
    /// </summary>
    public partial class RapporteringSqlDB : AbstractDataAccess
    {
        /// <summary>
        /// Returns one row per position and calendar day in DateTimeInterval for the positions in
        /// EmployeeList. The optional SelectedDepartments list narrows the rows further. The LEFT
        /// JOIN on beregningsskjema keeps days whose schema number has no match, and SchemaHours is
        /// then null for those days. The INNER JOINs drop any day that has no aarskal or avdeling
        /// row.
        /// </summary>
        public List<AttendanceReportResultsCargo> ListAttendanceReportDays(AttendanceReportCargo reportCargo, ITransactionHelper transaction)
        {
            _log.TraceEntry(reportCargo, transaction);
            List<AttendanceReportResultsCargo> cargoList;
            IDataReader reader = null;
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();

            StringBuilder commandString = new StringBuilder("SELECT empp.salary_id AS LonnsNummer, empp.position_id AS PositionId, emp.last_name + ', ' + emp.first_name AS EmployeeName, ");
            commandString.Append(@"emp.external_employee_id AS ExternalEmployeeId,
                                empp.department_id AS DepartmentNo, emp.social_security_number AS PersonNo, avdeling.avdeling_navn AS DepartmentName,aarskal.dato AS CalendarDate,
                                aarskal.dato_navn AS CalendarDateName,
                                aarskal.uke_nr AS WeekNo,ansatt_dato.ansatt_dato_siste_ot_kode AS OvertimeCode,ansatt_dato.ansatt_dato_mskjema AS AnsattDatoMskjema,
                                beregningsskjema.skjema_arb_lengde AS SchemaHours, emp.vacation_taken AS AnsattFerieTatt, emp.vacation_allowance_current AS AnsattFerieRettTil,
                                emp.vacation_counted_in_days AS AnsattFerieDagerTimer, emp.vacation_allowance_last_year AS AnsattFerieRettTilIfjor, emp.vacation_transfer_year AS FerieOverfortAar
                                FROM employee emp
                                INNER JOIN employee_position empp ON (emp.employee_id = empp.employee_id)
                                INNER JOIN ansatt_dato ON (empp.position_id=ansatt_dato.ansatt_nr)
                                LEFT JOIN beregningsskjema ON (ansatt_dato.ansatt_dato_mskjema = beregningsskjema.skjema_nr)
                                INNER JOIN aarskal ON (ansatt_dato.dato=aarskal.dato )
                                INNER JOIN avdeling ON (empp.department_id=avdeling.avdeling_nr)
                                WHERE (ansatt_dato.dato BETWEEN " + DataHelper.GetParameterName("Start") + " AND " + DataHelper.GetParameterName("End") + ") AND emp.employee_id <> " + DataHelper.GetParameterName("EMPLOYEE_RESIGNED_EMPLOYEEID") + " AND (");
            using (SqlInPartHelper inPartConstructor = new SqlInPartHelper(transaction))
            {
                // The in-part compares empp.position_id with the PositionId of each EmployeeList
                // value, not with the dictionary keys.
                var employeeIds = reportCargo.EmployeeList.Values.Select(x => x.PositionId).ToList();
                string empIds = inPartConstructor.GetInPart(employeeIds, "empp.position_id");
                commandString.Append(empIds);
                // The department filter is added only for a non-empty list, so null or empty means
                // every department of the chosen positions. Because it sits inside the open
                // parenthesis, it is ANDed with the position in-part.
                if (reportCargo.SelectedDepartments != null && reportCargo.SelectedDepartments.Count > 0)
                {
                    commandString.AppendFormat(" AND empp.department_id IN ({0})", string.Join(",", reportCargo.SelectedDepartments));
                }
                commandString.Append(") ");

                // If Sortering matches none of the three cases, orderString stays empty and the
                // query has no ORDER BY, so row order is not fixed.
                string orderString = string.Empty;
                switch (reportCargo.Sortering)
                {
                    case SorteringTypeEnum.Ansatt:
                        orderString = "ORDER BY EmployeeName, PositionId, CalendarDate";
                        break;
                    case SorteringTypeEnum.ExternalEmployeeId:
                        orderString = "ORDER BY ExternalEmployeeId, PositionId, CalendarDate";
                        break;
                    case SorteringTypeEnum.Avdeling:
                        orderString = "ORDER BY DepartmentName, EmployeeName, PositionId, CalendarDate";
                        break;
                }
                commandString.Append(orderString);

                string command = commandString.ToString();

                try
                {
                    // These names must match the GetParameterName placeholders built into the
                    // command above: Start, End and EMPLOYEE_RESIGNED_EMPLOYEEID.
                    IDataParameter[] parameter = new IDataParameter[3];
                    parameter[0] = DataHelper.GetParameter("Start", DataHelper.DateTime2dbDateTimeFormat(reportCargo.DateTimeInterval.Start));
                    parameter[1] = DataHelper.GetParameter("End", DataHelper.DateTime2dbDateTimeFormat(reportCargo.DateTimeInterval.End));
                    // Rows whose emp.employee_id equals this bound value, -999, are left out of
                    // the result.
                    parameter[2] = DataHelper.GetParameter("EMPLOYEE_RESIGNED_EMPLOYEEID", -999);

                    reader = (transaction == null) ?
                        dataHelper.ExecuteReader(CommandType.Text, command, parameter) :
                        dataHelper.ExecuteReader(transaction, CommandType.Text, command, parameter);

                    cargoList = new List<AttendanceReportResultsCargo>();

                    // The wrapper reads from the same reader, so its properties give the current
                    // row and are valid only after each Read returns true.
                    AttendanceReportResultsReader reportReader = new AttendanceReportResultsReader(reader);

                    while (reader.Read())
                    {
                        AttendanceReportResultsCargo cargo = new AttendanceReportResultsCargo
                            (reportReader.LonnsNummer,
                            reportReader.PositionId,
                            reportReader.ExternalEmployeeId,
                            reportReader.EmployeeName,
                            reportReader.DepartmentNo,
                            reportReader.PersonNo,
                            reportReader.AnsattFerieTatt,
                            reportReader.AnsattFerieRettTil,
                            reportReader.AnsattFerieDagerTimer,
                            reportReader.AnsattFerieRettTilIfjor,
                            reportReader.FerieOverfoertAar,
                            reportReader.DepartmentName,
                            reportReader.CalendarDate,
                            reportReader.CalendarDateName,
                            reportReader.WeekNo,
                            reportReader.OvertimeCode,
                            reportReader.AnsattDatoMskjema,
                            reportReader.SchemaHours);
                        cargoList.Add(cargo);
                    }
                }
                finally
                {
                    // Closing in finally releases the reader even if mapping a row throws. In that
                    // case cargoList is never returned and the exception propagates.
                    if (reader != null) { reader.Close(); }
                }
            }
            _log.TraceExit(cargoList);
            return cargoList;
        }

        /// <summary>
        /// Returns one double for position ansattNr over the categories in kategorier, using only
        /// jobb_nr 0 rows of daglig_resultat. Which aggregate and which column are used depends on
        /// metode and kategoriDager. When no rows match, the result is 0.
        /// </summary>
        public double GetSumCategoriesForResultReport(SetupCategorySelectionCargoList kategorier,
            long ansattNr,
            DateTimeInterval datoer,
            int kategoriDager,
            Calmeria.Cargo.BeregningsMetodeEnum metode,
			ITransactionHelper transaction)
        {
            _log.TraceEntry(kategorier, ansattNr, datoer, kategoriDager, metode, transaction);
            StringBuilder commandString;
            // The interval is copied so that Saldo can replace it without touching the
            // caller's datoer. Other methods sum over the whole Start..End range.
            DateTimeInterval dateTimeConverted = new DateTimeInterval(datoer.Start, datoer.End, false);

            if (metode == Cargo.BeregningsMetodeEnum.Saldo)
            {
                // For Saldo the range shrinks to the end date alone, so only that day's
                // daglig_resultat_ut values are summed. For example, 1 Jan–31 Jan becomes 31
                // Jan–31 Jan.
                dateTimeConverted =
                    new DateTimeInterval(datoer.End, datoer.End, false);
                // Only the value 1 selects the days column. Any other kategoriDager, including 0,
                // selects the hours column daglig_resultat_ut.
                if (kategoriDager == 1)
                {
                    commandString = new StringBuilder("SELECT Sum(daglig_resultat_ut_dager) ");
                }
                else
                {
                    commandString = new StringBuilder("SELECT Sum(daglig_resultat_ut) ");
                }
            }
            else if (metode == Cargo.BeregningsMetodeEnum.Antall)
            {
                // Antall counts distinct dates instead of summing. Together with the filter added
                // further down, this gives the number of days that have a nonzero result in the
                // chosen categories.
                commandString = new StringBuilder("SELECT Count(DISTINCT dato) ");
            }
            else
            {
                // Every method other than Saldo and Antall falls here and sums the corrected
                // result (korrigert_resultat) over the whole copied interval.
                if (kategoriDager == 1)
                {
                    commandString = new StringBuilder("SELECT Sum(korrigert_resultat_dager) ");
                }
                else
                {
                    commandString = new StringBuilder("SELECT Sum(korrigert_resultat) ");
                }
            }
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();

            // This FROM/WHERE text is shared by all three SELECT forms, and the IN list is left
            // open for the category ids appended next.
            string restOfCommand = "FROM daglig_resultat WHERE ansatt_nr=" + DataHelper.GetParameterName("ansattNr") + " AND (dato BETWEEN " + DataHelper.GetParameterName("Start") + " AND " + DataHelper.GetParameterName("End") + ") AND jobb_nr=0 AND kategori_nr IN(";

            commandString.Append(restOfCommand);
            // i only marks whether the first id has been written, so commas go between ids. For
            // example, categories 3, 7 and 9 produce "3,7,9". The ids are inlined as text, not
            // bound as parameters.
            int i = 0;
            foreach (KeyValuePair<int, SetupCategorySelectionCargo> kvp in kategorier)
            {
                SetupCategorySelectionCargo kat = kvp.Value;

                if (i == 0)
                {
                    commandString.Append(kat.CategoryId.ToString());
                    i++;
                }
                else
                {
                    commandString.Append("," + kat.CategoryId.ToString());
                }
            }
            commandString.Append(") ");

            // This must come after the closing parenthesis of the IN list. It limits the Count
            // to rows where either the hours or the days result is nonzero.
            if (metode == Cargo.BeregningsMetodeEnum.Antall)
            {
                commandString.Append(" AND (daglig_resultat.korrigert_resultat<>0 OR daglig_resultat.korrigert_resultat_dager<>0)");
            }

            IDataParameter[] parameter = new IDataParameter[3];
            parameter[0] = DataHelper.GetParameter("ansattNr", ansattNr);
            // Start and End come from dateTimeConverted, so for Saldo both placeholders receive
            // datoer.End.
            parameter[1] = DataHelper.GetParameter("Start", dateTimeConverted.Start);
            parameter[2] = DataHelper.GetParameter("End", dateTimeConverted.End);

            object returnObject = (transaction == null) ?
               dataHelper.ExecuteScalar(CommandType.Text, commandString.ToString(), parameter) :
				dataHelper.ExecuteScalar(transaction, CommandType.Text, commandString.ToString(), parameter);

            _log.TraceExit(returnObject);
			// SUM over no rows yields a database null. The check below treats a value within
			// 0.00001 of Double.MinValue as that empty case and returns 0, so callers never see
			// the sentinel.
			double returnValue = DataHelper.Null2doubleMin(returnObject);
            if (Math.Abs(returnValue - Double.MinValue) < 0.00001)
			{
				returnValue = 0;
			}
			return returnValue;
        }

        /// <summary>
        /// Groups the daily results of one position, with jobbNr 0, between fraDato and tilDato by
        /// category and pay type from pay-type table lonnsartTabellNr. It sums days and hours for
        /// each group. The tables are joined by the equality conditions in the WHERE clause.
        /// </summary>
        public GeneriskIdOgCargoListe<int, AkkumulertUtLonnartCargo> HentAkkumulertUtLonnartPeriode(long ansattNr, int lonnsartTabellNr, DateTime fraDato, DateTime tilDato, ITransactionHelper transaction)
        {
            _log.TraceEntry(ansattNr, lonnsartTabellNr, fraDato, tilDato, transaction);

            GeneriskIdOgCargoListe<int, AkkumulertUtLonnartCargo> akkumulertUtLonnartListe;

            // The transaction object from GetTransactionObject is always used for the query. The
            // finally block finalizes it only when the caller passed null, so a caller's
            // transaction is left open for the caller.
            ITransactionHelper transactionHelper = DataHelper.GetTransactionObject(transaction);
            IDataReader reader = null;
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();

            // The job number is fixed at 0 but still bound as a parameter, like the other values.
            long jobbNr = 0;

            string selectCommand = @"SELECT kategori.kategori_nr,lonnart.lonnart,Sum(korrigert_resultat_dager) resultat_dager,Sum(korrigert_resultat) resultat_timer
                                FROM lonnsarttabell,lonnart,kategori,daglig_resultat
                                WHERE daglig_resultat.ansatt_nr=" + DataHelper.GetParameterName("ansattNr") + " AND daglig_resultat.jobb_nr=" + DataHelper.GetParameterName("jobbNr") + @"
                                AND lonnsarttabell.lonnsarttabell_nr=" + DataHelper.GetParameterName("lonnsartTabellNr") + @" AND (daglig_resultat.dato
                                    BETWEEN " + DataHelper.GetParameterName("fraDato") + " AND " + DataHelper.GetParameterName("tilDato") + @") AND
                                daglig_resultat.kategori_nr=lonnart.kategori_nr AND daglig_resultat.kategori_nr=kategori.kategori_nr AND lonnsarttabell.lonnsarttabell_nr=lonnart.lonnsarttabell_nr
                                GROUP BY  kategori.kategori_nr,lonnart.lonnart";

            try
            {
                // Only building the parameters and running the query are wrapped. A failure there
                // becomes CouldNotFetchDataException, naming ansattNr and keeping the original as
                // inner exception. Errors while reading rows propagate unwrapped.
                try
                {

                    IDataParameter[] parameters =
                        {
                            DataHelper.GetParameter("ansattNr", ansattNr),
                            DataHelper.GetParameter("jobbNr", jobbNr),
                            DataHelper.GetParameter("lonnsartTabellNr", lonnsartTabellNr),
                            DataHelper.GetParameter("fraDato", DataHelper.DateTime2dbDateTimeFormat(fraDato)),
                            DataHelper.GetParameter("tilDato", DataHelper.DateTime2dbDateTimeFormat(tilDato))
                        };

                    reader = dataHelper.ExecuteReader(transactionHelper, CommandType.Text, selectCommand, parameters);
                }
                catch (Exception exception)
                {
                    throw new CouldNotFetchDataException("Feil oppsto under henting av akkumulert resultat per dato til ansatt: " + ansattNr, exception);
                }

                akkumulertUtLonnartListe = new GeneriskIdOgCargoListe<int, AkkumulertUtLonnartCargo>();
                // Keys are assigned 1, 2, 3 and so on in reader order. The query has no ORDER BY,
                // so which group gets which key is not fixed.
                int i = 1;
                AkkumulertUtLonnartReader akkumulertUtLonnartReader = new AkkumulertUtLonnartReader(reader);
                while (reader.Read())
                {
                    AkkumulertUtLonnartCargo akkumulertUtLonnart
                        = new AkkumulertUtLonnartCargo(akkumulertUtLonnartReader.KategoriNr, akkumulertUtLonnartReader.Lonnart,
                        DataHelper.Konverter100Til60deler(akkumulertUtLonnartReader.ResultatTimer), akkumulertUtLonnartReader.ResultatDager.ToString());
                    akkumulertUtLonnartListe.Add(i, akkumulertUtLonnart);
                    ++i;
                }
            }
            finally
            {
                if (reader != null)
                {
                    reader.Dispose();
                }

                // Finalizing only the transaction object obtained above leaves a caller-supplied
                // transaction untouched.
                if (transaction == null)
                {
                    transactionHelper.FinalizeTransaction();
                }
            }
            _log.TraceExit(akkumulertUtLonnartListe);
            return akkumulertUtLonnartListe;
        }

        /// <summary>
        /// Returns every user-to-department assignment with the user and department details,
        /// ordered by user id, with no filter. The LEFT JOIN on employee adds no selected columns.
        /// </summary>
        public List<AssignedDepartmentsReportCargo> GetAssignedDepartmentsReport(ITransactionHelper transaction)
        {
            _log.TraceEntry(transaction);
            List<AssignedDepartmentsReportCargo> unprocessed = new List<AssignedDepartmentsReportCargo>();

            IDataReader reader = null;
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();

            string command = @"SELECT bruker.bruker_id AS UserId,bruker.bruker_navn AS UserName,bruker.bruker_ansatt_nr AS ExternalEmployeeId,
                            bruker.auto_avd_tildeling AS AssignmentMethod,avdeling.avdeling_nr AS DepartmentId,avdeling.avdeling_nr_alfa AS DepartmentIdAlpha,
                            avdeling.avdeling_navn AS DepartmentName FROM department_assignments JOIN avdeling ON avdeling.avdeling_nr=department_assignments.department_id
                            JOIN bruker ON bruker.bruker_id=department_assignments.user_id LEFT JOIN employee ON bruker.bruker_ansatt_nr=employee.employee_id ORDER BY bruker.bruker_id";

            try
            {
                reader = (transaction == null) ? dataHelper.ExecuteReader(CommandType.Text, command) :
                    dataHelper.ExecuteReader(transaction, CommandType.Text, command);

                AssignedDepartmentsReportCargoReader ada = new AssignedDepartmentsReportCargoReader(reader);
                while (reader.Read())
                {
                    // The constructor takes AssignmentMethod last, although the SELECT lists it
                    // fourth, so argument order follows the constructor, not the column order.
                    AssignedDepartmentsReportCargo adc = new AssignedDepartmentsReportCargo
                    (ada.UserId, ada.UserName, ada.ExternalEmployeeId, ada.DepartmentId, ada.DepartmentIdAlpha, ada.DepartmentName, ada.AssignmentMethod);
                    unprocessed.Add(adc);
                }
            }
            finally
            {
                if (reader != null) { reader.Close(); }
            }
            _log.TraceExit(unprocessed);
            return unprocessed;
        }

        /// <summary>
        /// Returns one row per department and assigned user for the department numbers in
        /// departments. Only non-negative department numbers are included, and rows are ordered by
        /// department name.
        /// </summary>
        public List<DepartmentsWithAssignedUsersReportCargo> GetDepartmentsWithAssignedUsersReport(List<int> departments, ITransactionHelper transaction)
        {
            _log.TraceEntry(departments, transaction);
            List<DepartmentsWithAssignedUsersReportCargo> unprocessed = new List<DepartmentsWithAssignedUsersReportCargo>();
            
            IDataReader reader = null;
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            
            // "WHERE 1=1" lets each later condition be appended starting with AND.
            StringBuilder commandString = new StringBuilder(@"
            SELECT  avdeling.avdeling_nr AS DepartmentId, avdeling_nr_alfa AS DepartmentIdAlpha, avdeling.avdeling_navn AS DepartmentName,
                    bruker.bruker_id AS UserId,bruker.bruker_navn AS UserName FROM avdeling
            JOIN department_assignments ON department_assignments.department_id = avdeling.avdeling_nr JOIN bruker ON bruker.bruker_id= department_assignments.user_id
            WHERE 1=1 AND avdeling.avdeling_nr >= 0");
            using (SqlInPartHelper inPartConstructor = new SqlInPartHelper(transaction))
            {
                // The in-part is matched against avdeling.avdeling_nr and appended after the fixed
                // conditions, inside the same WHERE.
                string depId = inPartConstructor.GetInPart(departments, "avdeling.avdeling_nr");
                commandString.Append("AND " + depId);
                commandString.Append(" ORDER BY avdeling.avdeling_navn");

                string command = commandString.ToString();

                try
                {
                    reader = (transaction == null) ?
                        dataHelper.ExecuteReader(CommandType.Text, command) :
                        dataHelper.ExecuteReader(transaction, CommandType.Text, command);

                    DepartmentsWithAssignedUsersReportCargoReader reportReader = new DepartmentsWithAssignedUsersReportCargoReader(reader);
                    while (reader.Read())
                    {
                        DepartmentsWithAssignedUsersReportCargo cargo = new DepartmentsWithAssignedUsersReportCargo(reportReader.DepartmentId, reportReader.DepartmentIdAlpha, reportReader.DepartmentName, reportReader.UserId, reportReader.UserName);
                        unprocessed.Add(cargo);
                    }
                }
                finally
                {
                    if (reader != null) { reader.Close(); }
                }
            }
            _log.TraceExit(unprocessed);
            return unprocessed;
        }

        /// <summary>
        /// Liste av ansatte som følger lønnsartabell numeret
        /// </summary>
        /// <param name="lonnsarttabellNr">Hvilket lønnsartabell en skal hente ansatte til.</param>
        /// <param name="transaction">En eventuell transaksjon.</param>
        /// <returns>En ordnet liste av alle ansatte under den aktuelle lønnsartabellen.</returns>
        public GeneriskIdOgVerdiListe<long, string> ListLonnsarttabellForValgteAnsatte(int lonnsarttabellNr, SalaryReportCargo reportCargo, ITransactionHelper transaction)
        {
            // Looks up id and name for employees on pay-type table lonnsarttabellNr, limited to
            // the PositionIds in EmployeeList and, when given, to SelectedDepartments. Rows go
            // into a Dictionary keyed by Id, so a repeated Id makes Add throw.
            _log.TraceEntry(lonnsarttabellNr, reportCargo, transaction);
            ITransactionHelper transactionHelper = DataHelper.GetTransactionObject(transaction);
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();

            IDataReader reader = null;
            Dictionary<long, string> lonnsarttabellListe = new Dictionary<long, string>();
            StringBuilder commandString = new StringBuilder(@"SELECT ansatt.ansatt_nr Id,ansatt.ansatt_navn Navn FROM ansatt,avdeling WHERE ansatt.lonnsarttabell_nr=" + DataHelper.GetParameterName("lonnsarttabellNr") + " AND avdeling.avdeling_nr=ansatt.avdeling_nr AND (");

            try
            {
                using (SqlInPartHelper inPartConstructor = new SqlInPartHelper(transactionHelper))
                {
                    var employeeList = reportCargo.EmployeeList.Values.Select(x => x.PositionId).ToList();
                    // The PositionId values from EmployeeList are compared with ansatt_nr here.
                    string empIds = inPartConstructor.GetInPart(employeeList, "ansatt_nr");

                    commandString.Append(empIds);
                    if (reportCargo.SelectedDepartments != null && reportCargo.SelectedDepartments.Count > 0)
                    {
                        commandString.AppendFormat("AND avdeling.avdeling_nr IN ({0})", string.Join(",", reportCargo.SelectedDepartments));
                    }
                    commandString.Append(")");

                    string orderString = string.Empty;
                    // A Sortering outside these cases leaves orderString empty, so no ORDER BY is
                    // added.
                    switch (reportCargo.Sortering)
                    {
                        case SorteringTypeEnum.Ansatt:
                            orderString = "ORDER BY Navn";
                            break;
                        case SorteringTypeEnum.Avdeling:
                            orderString = "ORDER BY avdeling.avdeling_navn, Navn";
                            break;
                        case SorteringTypeEnum.ExternalEmployeeId:
                            orderString = "ORDER BY ansatt.external_employee_id, Id";
                            break;
                    }
                    commandString.Append(orderString);

                    try
                    {
                        IDataParameter[] parameters = { DataHelper.GetParameter("lonnsarttabellNr", lonnsarttabellNr) };

                        // transactionHelper comes from GetTransactionObject, so the
                        // non-transactional branch runs only if that call returned null.
                        reader = (transactionHelper == null) ?
                            dataHelper.ExecuteReader(CommandType.Text, commandString.ToString(), parameters) :
                            dataHelper.ExecuteReader(transactionHelper, CommandType.Text, commandString.ToString(), parameters);

                        LongIdOgNavnReader lir = new LongIdOgNavnReader(reader);
                        while (reader.Read())
                        {
                            lonnsarttabellListe.Add(lir.Id, lir.Navn);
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
            }
            finally
            {
                // A transaction obtained here is finalized only after the helper above has dropped
                // its temp tables through it.
                if (transaction == null)
                {
                    transactionHelper.FinalizeTransaction();
                }
            }
            // The wrapper is built from the Dictionary, not from the reader, so the ORDER BY in
            // the query does not control the order of the returned list.
            GeneriskIdOgVerdiListe<long, string> unsortertListe = new GeneriskIdOgVerdiListe<long, string>(lonnsarttabellListe);
            _log.TraceExit(unsortertListe);
            return unsortertListe;

        }

        /// <summary>
        /// Returns the nonzero daily results for the selected positions between FraDato and TilDato
        /// as XML. The results can be limited by department, by category, and by category set-up
        /// when OppsettKode is positive. The dataset is renamed and the whole XML text is
        /// lowercased before it is loaded.
        /// </summary>
        public XmlDocumentSerializable ListResultatPrDatoRapport(RapportUtvalgsCargo cargo, ITransactionHelper transaction)
        {
            _log.TraceEntry(cargo, transaction);
            long jobbNr = 0;
            XmlDocumentSerializable xmlData = new XmlDocumentSerializable();
            DataSet ds = new DataSet("ResultatPrDatoRapport");
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            // The explicit cast throws if Liste holds an incompatible type. A null Liste stays
            // null, and the check below then skips the category filter.
            IdOgStrengListe cargoOppsetKoder = (IdOgStrengListe)cargo.Liste;


            using (SqlInPartHelper inPartConstructor = new SqlInPartHelper(transaction))
            {
                var employeeList = cargo.AnsattListe.Values.Select(x => x.PositionId).ToList();
                string empIds = inPartConstructor.GetInPart(employeeList, "position_id");

                string departmentString = "";
                if (cargo.SelectedDepartments != null && cargo.SelectedDepartments.Count > 0)
                {
                    var departments = string.Join(",", cargo.SelectedDepartments);
                    departmentString = " AND employee_position.department_id IN (" + departments + ")";
                }

                // Each selected category value is bound as its own parameter. For example, three
                // values give placeholders Kategori0, Kategori1 and Kategori2 in "kategori_nr
                // IN(...)".
                List<IDataParameter> categoryParameters = new List<IDataParameter>();
                string selectedCategoriesString = "";
                if (cargoOppsetKoder != null && cargoOppsetKoder.Count() > 0)
                {
                    List<string> categoryParameterNames = new List<string>();
                    foreach (string category in cargoOppsetKoder.Values)
                    {
                        // The name uses categoryParameters.Count before the Add, so numbering
                        // starts at 0 and has no gaps.
                        string parameterName = "Kategori" + categoryParameters.Count;
                        categoryParameterNames.Add(DataHelper.GetParameterName(parameterName));
                        categoryParameters.Add(DataHelper.GetParameter(parameterName, category));
                    }
                    string selectedCategories = string.Join(",", categoryParameterNames);

                    selectedCategoriesString = $" AND daglig_resultat.kategori_nr IN({selectedCategories})";
                }

                // A positive OppsettKode turns on three pieces together: the kategorioppsett join,
                // the oppsettid filter, and ordering by kategorioppsett.Sortering. With 0 or less,
                // all three are empty strings and the rows are unordered.
                bool hasOneSettings = cargo.OppsettKode > 0;
                var innerJoinKategoriOppsett = hasOneSettings ? "INNER JOIN kategorioppsett ON kategorioppsett.kategorinr=daglig_resultat.kategori_nr" : "";
                var innerOppsettKode = hasOneSettings ? "AND kategorioppsett.oppsettid = " + DataHelper.GetParameterName("OppsettKode") : "";
                var orderOppsett = hasOneSettings ? "ORDER BY kategorioppsett.Sortering" : "";

                // Besides the chosen filters, rows are kept only for categories with
                // kategori_vis=1 where the hours or days result is nonzero.
                var commandString = $@"SELECT daglig_resultat.ansatt_nr ansatt,daglig_resultat.dato dato,korrigert_resultat_dager resultat_dager,
                korrigert_resultat resultat_timer,kategori_navn,daglig_resultat.kategori_nr FROM daglig_resultat
                INNER JOIN kategori ON (daglig_resultat.kategori_nr=kategori.kategori_nr)
                INNER JOIN employee_position ON (employee_position.position_id = daglig_resultat.ansatt_nr)
                {innerJoinKategoriOppsett}
                WHERE ({empIds}) {departmentString} {selectedCategoriesString} {innerOppsettKode} AND jobb_nr = " + DataHelper.GetParameterName("jobbNr") + @" AND dato BETWEEN " + DataHelper.GetParameterName("FraDato") + " AND " + DataHelper.GetParameterName("TilDato") + $@"
                AND kategori.kategori_vis=1 AND (korrigert_resultat<>0 OR korrigert_resultat_dager<>0)
                {orderOppsett}";

                try
                {
                    List<IDataParameter> parameters = new List<IDataParameter>()
                    {
                        DataHelper.GetParameter("jobbNr", jobbNr),
                        DataHelper.GetParameter("FraDato", DataHelper.DateTime2dbDateTimeFormat(cargo.FraDato)),
                        DataHelper.GetParameter("TilDato", DataHelper.DateTime2dbDateTimeFormat(cargo.TilDato))
                    };
                    // The OppsettKode parameter is added only when its placeholder was written
                    // into the command, so the parameters and placeholders stay in step.
                    if (hasOneSettings)
                    {
                        parameters.Insert(0, DataHelper.GetParameter("OppsettKode", cargo.OppsettKode)); //int oppsettkode
                    }
                    parameters.AddRange(categoryParameters);

                    ds = (transaction == null) ?
                        dataHelper.ExecuteDataset(CommandType.Text, commandString, parameters.ToArray()) :
                        dataHelper.ExecuteDataset(transaction, CommandType.Text, commandString, parameters.ToArray());
                    // The dataset from ExecuteDataset replaces the one created earlier. Its name
                    // and first table name are set here so the XML element names are fixed.
                    ds.DataSetName = "ResultatPrDatoRapport";
                    ds.Tables[0].TableName = "ResultatPrDato";

                    // ToLower lowercases element names and data values alike, so text values such
                    // as kategori_navn come back in lower case.
                    xmlData.LoadXml(ds.GetXml().ToLower());
                }
                finally
                {
                    // Disposing in finally frees the dataset whether or not loading the XML
                    // succeeded. By that point the data is already copied into xmlData.
                    ds.Dispose();
                }
            }
            _log.TraceExit(xmlData);
            return xmlData;
        }

    }
}
