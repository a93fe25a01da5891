/*
 * Counts employees and reads work-scheme rows, day-length rows and summed daily results for report
 * statistics. Each method builds a SQL text, fills its numbered placeholders with IN clauses from
 * SqlInPartHelper, binds dates, percentages, gender and user id as parameters, and runs the
 * command through an IDataHelper. Every query joins position_assignments_calc with the user id and
 * keeps only rows where employee_position.deleted is 0. A null transaction runs the command on its
 * own; otherwise it runs inside the given transaction. Three methods share a birth-date rule: a
 * start equal to PublicConstants.DATETIME_MINVALUE_FOR_WINTID() widens the filter to the last
 * hundred years plus employees with no birth date.
 */
using System;
using Calmeria.DataAccess.Shared;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using Calmeria.Cargo;
using Calmeria.Cargo.Beregning;
using Calmeria.Cargo.Felles;
using Calmeria.Cargo.Konfigurasjon;
using Calmeria.Cargo.Rapportering.AbsenceStatistics;
using SupportLibrary.Data;
using SupportLibrary.Logging;
using SupportLibrary.SupportLib;

namespace Calmeria.DataAccess
{
    /// <summary>
    /// Class to handle SQL-methods for the report-methods
    /// </summary>
    public partial class RapporteringSqlDB:AbstractDataAccess
    {
        /// <summary>
        /// Hent antall ansatte i løpet av en måned for et kjønn, gruppe og alder
        /// </summary>
        /// <param name="gender"></param> 
        /// <param name="tilDato"></param> 
        /// <param name="fraDato"></param>
        /// <param name="userId"></param> 
        /// <param name="avdelingList"></param>
        /// <param name="positionCategoryList">Liste med brukergrupper som skal brukes til filtrering</param>
        /// <param name="fodselsAar"></param>
        /// <param name="prosent1"></param>
        /// <param name="prosent2"></param>
        /// <param name="transaction"></param> 
        /// <returns></returns>
        public Int32 HentAntallAnsatteILoepetAvMaanedenKjonnGruppeAlder(GenderEnum gender, DateTime tilDato, DateTime fraDato, string userId, GeneriskIdOgVerdiListe<int, string> avdelingList, GeneriskIdOgVerdiListe<int, string> positionCategoryList, DateTimeInterval fodselsAar, Double prosent1, Double prosent2, ITransactionHelper transaction)
        {
            // Every argument, including the transaction, is traced on entry; the matching
            // TraceExit or TraceCatch comes later in the method.
            _log.TraceEntry(gender, tilDato, fraDato, userId, avdelingList, positionCategoryList, fodselsAar, prosent1, prosent2, transaction);

            // count is assigned only inside the try, and the catch rethrows, so the return is
            // reached only with a value read from the database.
            int count;

            // Counts employees of one gender with at least one non-deleted position overlapping
            // the period: it starts on or before tilDato and ends on or after fraDato or has no
            // end date. Example: with fraDato the first and tilDato the last day of a month, a
            // position ending mid-month and an open one both match. An employee holding two
            // matching positions is counted once, because EXISTS is tested per employee row. {0}
            // and {1} receive the department and position-category IN clauses.
            string sqlWhere =
               @"
            SELECT Count(*) FROM employee
            WHERE EXISTS (
            SELECT * FROM employee_position ep
            INNER JOIN position_assignments_calc(" + DataHelper.GetParameterName("userId0") +
            @") pac ON ep.position_id = pac.position_id
            WHERE ep.position_start_date<=" + DataHelper.GetParameterName("tilDato") + @" AND (ep.position_end_date>=" + DataHelper.GetParameterName("fraDato") + @" OR ep.position_end_date IS NULL)
            AND ep.employee_id=employee.employee_id AND ep.working_percentage BETWEEN " + DataHelper.GetParameterName("prosent1") + " AND " + DataHelper.GetParameterName("prosent2") + @" AND ({0})
            AND ({1}) AND ep.deleted = 0)
            AND gender=" + DataHelper.GetParameterName("gender");

            // The birth filter is a plain inclusive BETWEEN with no IS NULL branch, so employees
            // without a birth date are not counted here. fodselsAar is bound as given, with no
            // sentinel handling.
            sqlWhere += @" AND birth_date BETWEEN " + DataHelper.GetParameterName("Start") + " AND " + DataHelper.GetParameterName("End");

            // The helper gets the transaction and this method's name. The query runs inside the
            // using block, before the helper is disposed.
            using (SqlInPartHelper sipHelper = new SqlInPartHelper(transaction, 200, 1000, "HentAntallAnsatteILoepetAvMaanedenKjonnGruppeAlder"))
            {
                // avdelingList is not null-checked, so a department list must be supplied; its
                // keys become the IN clause on ep.department_id.
                string avdelingInPart = sipHelper.GetInPart(avdelingList.Keys, "ep.department_id");
                // A null position-category list becomes 1=1, which makes that AND term always true
                // and removes the category filter.
                string positionCategoryInPart = positionCategoryList == null ? "1=1" : sipHelper.GetInPart(positionCategoryList.Keys, "ep.position_category_id");
                // Only the IN clauses are spliced into the SQL text; all other values are bound as
                // parameters. The SQL must contain no other braces, or string.Format throws a
                // FormatException.
                sqlWhere = string.Format(sqlWhere, avdelingInPart, positionCategoryInPart);

                IDataHelper helper = DataHelper.GetDataHelperObject();
                try
                {
                    // Each name here must match a placeholder built with GetParameterName in the
                    // SQL. Dates pass through DateTime2dbDateTimeFormat and percentages through
                    // DoubleMinToDBNull before binding. BETWEEN is inclusive: with 50 and 100,
                    // positions at exactly 50 % and 100 % both match.
                    List<IDataParameter> dataParameterList = new List<IDataParameter>
                {
                    DataHelper.GetUserIdParam("userId0", userId),
                    DataHelper.GetParameter(@"tilDato", DataHelper.DateTime2dbDateTimeFormat(tilDato)),
                    DataHelper.GetParameter(@"fraDato", DataHelper.DateTime2dbDateTimeFormat(fraDato)),
                    DataHelper.GetParameter(@"prosent1", DataHelper.DoubleMinToDBNull(prosent1)),
                    DataHelper.GetParameter(@"prosent2", DataHelper.DoubleMinToDBNull(prosent2)),
                    DataHelper.GetParameter(@"gender", (int) gender),
                };
                
                    // Start and End bind the birth range used by the birth_date term appended
                    // above.
                    dataParameterList.AddRange(new List<IDataParameter>
                                       {
                                           DataHelper.GetParameter(@"Start", DataHelper.DateTime2dbDateTimeFormat(fodselsAar.Start)),
                                           DataHelper.GetParameter(@"End", DataHelper.DateTime2dbDateTimeFormat(fodselsAar.End))
                                       });
                    
                    // Count(*) yields a single scalar, converted with Convert.ToInt32. The
                    // overload with the transaction is used only when one is given.
                    count = transaction == null ? Convert.ToInt32(helper.ExecuteScalar(CommandType.Text, sqlWhere, dataParameterList.ToArray())) :
                        Convert.ToInt32(helper.ExecuteScalar(transaction, CommandType.Text, sqlWhere, dataParameterList.ToArray()));
                }
                catch (Exception ex)
                {
                    // Any exception is logged and rethrown with throw;, so callers see the
                    // original exception and stack.
                    _log.TraceCatch(ex);
                    throw;
                }
            }
            _log.TraceExit(count);
            return count;
        }

        /// <summary>
        /// Hent aktuelle ansattes arbeidstidsprofil for et gitt kjønn/gruppe/alder i angitt periode
        /// </summary>
        /// <param name="gender"></param>
        /// <param name="userId"></param>
        /// <param name="datoer"></param>
        /// <param name="avdelingList"></param>
        /// <param name="firmList"></param>
        /// <param name="positionCategoryList">Liste med brukergrupper som skal brukes til filtrering</param>
        /// <param name="fodselsAar"></param>
        /// <param name="prosent2"></param>
        /// <param name="prosent1"></param>
        /// <param name="transaction"></param> 
        /// <returns></returns>
        public BeregningsskjemaListe HentArbLenKjonnGruppeAlder(GenderEnum gender, string userId, DateTimeInterval datoer, GeneriskIdOgVerdiListe<int, string> avdelingList, GeneriskIdOgVerdiListe<int, string> firmList, GeneriskIdOgVerdiListe<int, string> positionCategoryList, DateTimeInterval fodselsAar, Double prosent1, Double prosent2, ITransactionHelper transaction)
        {
            _log.TraceEntry(gender, userId, datoer, avdelingList, firmList, positionCategoryList, fodselsAar, prosent1, prosent2, transaction);

            // Filled in reader order under a running index; an empty result gives an empty list,
            // not null.
            BeregningsskjemaListe returnList = new BeregningsskjemaListe();

            // Returns one row per ansatt_dato entry in the period, with its scheme, position and
            // employee joined, filtered by gender, birth range, working percentage, departments,
            // firms and position categories. {0} sits inside the birth_date parentheses, so the
            // optional IS NULL branch is ORed only with the birth range and not with the whole
            // WHERE clause. SELECT * spans all joined tables; BeregningsskjemaReader reads the
            // scheme fields from each row.
            string sql = @"
            SELECT * FROM beregningsskjema JOIN ansatt_dato ON ansatt_dato_mskjema=beregningsskjema.skjema_nr JOIN employee_position ON position_id=ansatt_dato.ansatt_nr
            JOIN employee ON employee.employee_id=employee_position.employee_id
            INNER JOIN position_assignments_calc(" + DataHelper.GetParameterName("userId0") + @") pac ON employee_position.position_id = pac.position_id
            WHERE employee.gender=" + DataHelper.GetParameterName("gender") + " AND ansatt_dato.dato BETWEEN " + DataHelper.GetParameterName("Start") + " AND " + DataHelper.GetParameterName("End") + @"
            AND (employee.birth_date BETWEEN " + DataHelper.GetParameterName("Start1") + " AND " + DataHelper.GetParameterName("End1") + @" {0})
            AND employee_position.working_percentage BETWEEN " + DataHelper.GetParameterName("prosent1") + " AND " + DataHelper.GetParameterName("prosent2") + @"
            AND ({1})
            AND ({2})
            AND ({3})
            AND employee_position.deleted = 0";

            // The query is read to the end inside this using block, before the helper is disposed.
            using (SqlInPartHelper sipHelper = new SqlInPartHelper(transaction, 200, 1000, "HentArbLenKjonnGruppeAlder"))
            {
                // The department list is required here too; firmList and positionCategoryList may
                // be null.
                string avdelingInPart = sipHelper.GetInPart(avdelingList.Keys, "employee_position.department_id");
                string firmInPart = firmList == null ? "1=1" : sipHelper.GetInPart(firmList.Keys, "employee_position.company_id");
                string positionCategoryInPart = positionCategoryList == null ? "1=1" : sipHelper.GetInPart(positionCategoryList.Keys, "employee_position.position_category_id");
                // Stays empty unless the sentinel start is given, so {0} normally adds nothing.
                var null1 = "";
                // The sentinel start switches on the open birth filter. Example: the term becomes
                // (employee.birth_date BETWEEN Start1 AND End1 OR employee.birth_date IS NULL ),
                // with Start1 a hundred years before today and End1 today. Employees with no birth
                // date, and those born in that span, then match.
                if (fodselsAar.Start == PublicConstants.DATETIME_MINVALUE_FOR_WINTID())
                {
                    null1 = " OR employee.birth_date IS NULL ";
                    // fodselsAar is changed here, before Start1 and End1 are bound from it below.
                    fodselsAar.Start = DateTime.Today.AddYears(-100);
                    fodselsAar.End = DateTime.Today;
                }
                // Fills the four placeholders in order: birth null branch, department, firm and
                // position-category parts.
                sql = string.Format(sql, null1, avdelingInPart, firmInPart, positionCategoryInPart);

                // Declared outside the try so that finally can close it. It stays null if
                // ExecuteReader throws.
                IDataReader reader = null;

                IDataHelper helper = DataHelper.GetDataHelperObject();
                try
                {
                    List<IDataParameter> dataParameterList = new List<IDataParameter>
                {
                    DataHelper.GetUserIdParam("userId0", userId),
                    DataHelper.GetParameter(@"gender", (int) gender),
                    DataHelper.GetParameter(@"Start", DataHelper.DateTime2dbDateTimeFormat(datoer.Start)),
                    DataHelper.GetParameter(@"End", DataHelper.DateTime2dbDateTimeFormat(datoer.End)),
                    DataHelper.GetParameter(@"Start1", DataHelper.DateTime2dbDateTimeFormat(fodselsAar.Start)),
                    DataHelper.GetParameter(@"End1", DataHelper.DateTime2dbDateTimeFormat(fodselsAar.End)),
                    DataHelper.GetParameter(@"prosent1", DataHelper.DoubleMinToDBNull(prosent1)),
                    DataHelper.GetParameter(@"prosent2", DataHelper.DoubleMinToDBNull(prosent2))
                };

                    // Uses the overload with the transaction only when one is supplied, as in the
                    // other methods.
                    reader = transaction == null
                                ? helper.ExecuteReader(CommandType.Text, sql, dataParameterList.ToArray())
                                : helper.ExecuteReader(transaction, CommandType.Text, sql, dataParameterList.ToArray());

                    // Keys start at 1: three rows give keys 1, 2 and 3. The SQL has no ORDER BY,
                    // so which scheme gets which key follows the database's row order.
                    int index = 1;

                    while (reader.Read())
                    {
                        // A new reader wrapper is made for each row and reads the current row's
                        // scheme columns.
                        BeregningsskjemaReader beregningsskjemaReader = new BeregningsskjemaReader(reader);

                        // A separate cargo is built per row. When several dates use one scheme,
                        // the list holds that scheme once for each matching date.
                        BeregningsskjemaCargo beregningsskjemaCargo = new BeregningsskjemaCargo(
                            beregningsskjemaReader.SkjemaNr, beregningsskjemaReader.SkjemaNavn,
                            beregningsskjemaReader.BerAvrNr, beregningsskjemaReader.BerFrvNr,
                            beregningsskjemaReader.BerFleksNr, beregningsskjemaReader.SkjemaArbLengde,
                            beregningsskjemaReader.DognUtvidelse, beregningsskjemaReader.NydagEtter,
                            beregningsskjemaReader.MinMaksNr, beregningsskjemaReader.DognUtvidelseMinus,
                            beregningsskjemaReader.SkalByttes, beregningsskjemaReader.HelligdagVerdi,
                            beregningsskjemaReader.BrukOtOppsett, beregningsskjemaReader.KortSkjemaNavn,
                            beregningsskjemaReader.PauseNr , beregningsskjemaReader.UseFixedValueForVacation, 
                            beregningsskjemaReader.NumberOfHours,beregningsskjemaReader.NumberOfDays,
                            beregningsskjemaReader.SchemaTypeCode);

                        // Adds under the running key before the key is incremented for the next
                        // row.
                        returnList.Add(index, beregningsskjemaCargo);
                        index++;
                    }
                }
                catch (DbException dbEx)
                {
                    // Only DbException is caught and logged here; other exception types leave the
                    // method without TraceCatch.
                    _log.TraceCatch(dbEx);
                    throw;
                }
                finally
                {
                    // Closes the reader on success and on error; the null check covers a failed
                    // ExecuteReader.
                    if (reader != null)
                        reader.Close();
                }
            }
            // The trace and return happen after the using block, once the helper has been
            // disposed.
            _log.TraceExit(returnList);
            return returnList;
        }


        /// <summary>
        /// Hent alle dagsarbeidsskjemaer for aktuelt bedrift og/eller avdelinger i en periode, med,
        /// kjønn, dato, avdelingsnr, foretaksnr og skjemalengde
        /// </summary>
        /// <param name="userId"></param> 
        /// <param name="dateInterval"></param>
        /// <param name="departmentIds"></param> 
        /// <param name="firmIds"></param>
        /// <param name="positionCategoryList">Liste med brukergrupper som skal brukes til filtrering</param>
        /// <param name="birthdateInterval"></param>
        /// <param name="transaction"></param>
        /// <returns></returns>
        public List<AbsenceStatisticsWorkDayLengthDt> ListDayWorkSchemeLengthInfoForDepartmentsOrFirmsInInterval(string userId, DateTimeInterval dateInterval, List<int> departmentIds, List<int> firmIds, List<int> positionCategoryList, DateTimeInterval birthdateInterval, ITransactionHelper transaction)
        {
            // Traces the arguments on entry; positionCategoryList appears twice in the call.
            _log.TraceEntry(userId, dateInterval, departmentIds, firmIds, positionCategoryList, birthdateInterval, positionCategoryList, transaction);

            // A new interval is built from the birth range, so the sentinel handling below changes
            // this copy and not the birthdateInterval object passed in.
            DateTimeInterval correctedBirthdateInterval = new DateTimeInterval(birthdateInterval.Start, birthdateInterval.End, false);

            List<AbsenceStatisticsWorkDayLengthDt> returnList = new List<AbsenceStatisticsWorkDayLengthDt>();

// Returns one row per ansatt_dato entry in the period, holding date, gender, department, firm and
// scheme length. There is no gender or working-percentage filter, so every gender is returned and
// is read from each row.
string sql = @"
            SELECT ansatt_dato.dato, employee.gender, employee_position.department_id, employee_position.company_id, beregningsskjema.skjema_arb_lengde FROM beregningsskjema 
            JOIN ansatt_dato ON ansatt_dato_mskjema = beregningsskjema.skjema_nr 
            JOIN employee_position ON position_id = ansatt_dato.ansatt_nr
            JOIN employee ON employee.employee_id = employee_position.employee_id
            INNER JOIN position_assignments_calc(" + DataHelper.GetParameterName("userId0") + @") pac ON employee_position.position_id = pac.position_id
            WHERE ansatt_dato.dato BETWEEN " + DataHelper.GetParameterName("Start") + " AND " + DataHelper.GetParameterName("End") + @"
            AND (employee.birth_date BETWEEN " + DataHelper.GetParameterName("Start1") + " AND " + DataHelper.GetParameterName("End1") + @" {0})
            AND ({1})
            AND ({2})
            AND ({3})
            AND employee_position.deleted = 0";

            using (SqlInPartHelper sipHelper = new SqlInPartHelper(transaction, 200, 1000, "ListDayWorkSchemeLengthInfoForDepartmentsOrFirmsInInterval"))
            {
                // Unlike the first two methods, the department list may also be null; each null
                // list becomes 1=1 and drops that filter.
                string departmentsInPart = departmentIds == null ? "1=1" : sipHelper.GetInPart(departmentIds, "employee_position.department_id");
                string firmsInPart = firmIds == null ? "1=1" : sipHelper.GetInPart(firmIds, "employee_position.company_id");
                string positionCategoryInPart = positionCategoryList == null ? "1=1" : sipHelper.GetInPart(positionCategoryList, "employee_position.position_category_id");
                // Empty unless the sentinel start is given; otherwise the birth term is a plain
                // BETWEEN over the passed range.
                var nullMsg1 = "";
                // The test reads the original birthdateInterval, and only the corrected copy
                // receives the hundred-year span.
                if (birthdateInterval.Start == PublicConstants.DATETIME_MINVALUE_FOR_WINTID())
                {
                    nullMsg1 = "OR employee.birth_date IS NULL ";
                    correctedBirthdateInterval.Start = DateTime.Today.AddYears(-100);
                    correctedBirthdateInterval.End = DateTime.Today;
                }
                // Binds only the user id, the period and the birth range; department, firm and
                // category ids are written into the IN parts.
                List<IDataParameter> dataParameterList = new List<IDataParameter>
                                          {
                        DataHelper.GetUserIdParam("userId0", userId),
                        DataHelper.GetParameter(@"Start", DataHelper.DateTime2dbDateTimeFormat(dateInterval.Start)),
                        DataHelper.GetParameter(@"End", DataHelper.DateTime2dbDateTimeFormat(dateInterval.End)),
                        DataHelper.GetParameter(@"Start1", DataHelper.DateTime2dbDateTimeFormat(correctedBirthdateInterval.Start)),
                        DataHelper.GetParameter(@"End1", DataHelper.DateTime2dbDateTimeFormat(correctedBirthdateInterval.End)),
                    };

                // Formats into sql2, so the template in sql keeps its placeholders.
                string sql2 = string.Format(sql, nullMsg1, departmentsInPart, firmsInPart, positionCategoryInPart);

                IDataReader reader = null;

                IDataHelper helper = DataHelper.GetDataHelperObject();
                try
                {
                    // Selects the overload with the transaction only when one is supplied.
                    reader = transaction == null
                                ? helper.ExecuteReader(CommandType.Text, sql2, dataParameterList.ToArray())
                                : helper.ExecuteReader(transaction, CommandType.Text, sql2, dataParameterList.ToArray());

                    while (reader.Read())
                    {
                        // Columns are read by position 0 to 4, matching the SELECT list, so
                        // reordering that list shifts these reads. Null values are mapped by the
                        // DataHelper Null2 helpers instead of being cast directly.
                        DateTime date = DataHelper.Null2EmptyDateTime(reader[0]);
                        // The gender column is read as an int and cast to GenderEnum, with no
                        // check that the value is a defined member.
                        GenderEnum gender = (GenderEnum) (DataHelper.Null2IntMin(reader[1]));
                        int departmentId = DataHelper.Null2IntMin(reader[2]);
                        int firmId = DataHelper.Null2IntMin(reader[3]);
                        // The scheme length column is read as a DateTime and stored as Length.
                        DateTime workSchemeLenth = DataHelper.Null2EmptyDateTime(reader[4]);

                        AbsenceStatisticsWorkDayLengthDt workDayLength = new AbsenceStatisticsWorkDayLengthDt
                                                                             {
                                                                                 Date = date,
                                                                                 DepartmentId = departmentId,
                                                                                 FirmId = firmId,
                                                                                 Gender = gender,
                                                                                 Length = workSchemeLenth
                                                                             };
                        // One element is added per row, so the list has exactly as many entries as
                        // the query returned rows.
                        returnList.Add(workDayLength);
                    }
                }
                catch (DbException dbEx)
                {
                    // Only DbException is logged; other exceptions pass through without
                    // TraceCatch.
                    _log.TraceCatch(dbEx);
                    throw;
                }
                finally
                {
                    // Closes the reader on every exit from the try, including a thrown exception.
                    if (reader != null)
                        reader.Close();
                }
            }

            _log.TraceExit(returnList);
            return returnList;
        }

        /// <summary>
        /// Hent alle dagsresultater for aktuelt bedrift og/eller avdelinger i en periode, med,
        /// kjønn, dato, avdelingsnr, foretaksnr og skjemalengde
        /// </summary>
        /// <param name="userId"></param>
        /// <param name="dateInterval"></param>
        /// <param name="departmentIds"></param> 
        /// <param name="firmIds"></param>
        /// <param name="positionCategoryList">Liste med brukergrupper som skal brukes til filtrering</param>
        /// <param name="categoryList"></param>
        /// <param name="birthdateInterval"></param>
        /// <param name="transaction"></param>
        /// <returns></returns>
        public List<DayResultInfo> ListDayResultsMapForDepartmentsOrFirmsInInterval(string userId, DateTimeInterval dateInterval, List<int> departmentIds, List<int> firmIds, List<int> positionCategoryList,List<int> categoryList, DateTimeInterval birthdateInterval, ITransactionHelper transaction)
        {
            // Traces the arguments on entry; firmIds is not among the traced values.
            _log.TraceEntry(userId, dateInterval, departmentIds, positionCategoryList, categoryList, birthdateInterval, transaction);
            List<DayResultInfo> returnList = new List<DayResultInfo>();

            IDataHelper helper = DataHelper.GetDataHelperObject();
            IDataReader reader = null;
            // Stays empty unless the birth-range start is the sentinel.
            string nullMsg1 = "";

            // Sums korrigert_resultat per date, gender, department and firm, counting only rows
            // with jobb_nr 0 and a positive corrected result. Example: two positions with the same
            // date, gender, department and firm, with results 3.5 and 4, give one row of 7.5. A
            // row with result 0 is excluded before summing. {4} adds the kategori_nr filter on
            // daglig_resultat.
            string sql = @"SELECT daglig_resultat.dato, employee.gender, employee_position.department_id, employee_position.company_id, SUM(daglig_resultat.korrigert_resultat)
            FROM daglig_resultat
            JOIN employee_position ON position_id=daglig_resultat.ansatt_nr
            JOIN employee ON employee.employee_id=employee_position.employee_id
            INNER JOIN position_assignments_calc(" + DataHelper.GetParameterName("userId0") + @") pac ON employee_position.position_id = pac.position_id
            WHERE daglig_resultat.jobb_nr = 0 AND daglig_resultat.korrigert_resultat > 0
            AND daglig_resultat.dato BETWEEN " + DataHelper.GetParameterName("Start") + " AND " + DataHelper.GetParameterName("End") + @"
            AND (employee.birth_date BETWEEN " + DataHelper.GetParameterName("Start1") + " AND " + DataHelper.GetParameterName("End1") + @" {0})
            AND ({1})
            AND ({2})
            AND ({3})
            AND ({4})
            AND employee_position.deleted = 0
            GROUP BY daglig_resultat.dato, employee.gender, employee_position.department_id, employee_position.company_id";

            using (SqlInPartHelper sipHelper = new SqlInPartHelper(transaction, 200, 1000, "ListDayResultsMapForDepartmentsOrFirmsInInterval"))
            {
                // Each of the four lists may be null, and a null list turns its term into 1=1.
                string departmentsInPart = departmentIds == null ? "1=1" : sipHelper.GetInPart(departmentIds, "employee_position.department_id");
                string firmsInPart = firmIds == null ? "1=1" : sipHelper.GetInPart(firmIds, "employee_position.company_id");
                string positionCategoryInPart = positionCategoryList == null ? "1=1" : sipHelper.GetInPart(positionCategoryList, "employee_position.position_category_id");
                // The category filter applies to daglig_resultat.kategori_nr, so it selects result
                // rows rather than positions.
                string categoryInPart = categoryList == null ? "1=1" : sipHelper.GetInPart(categoryList, "daglig_resultat.kategori_nr");

                // The corrected copy is built here from the passed range, and only this copy is
                // changed for the sentinel case.
                DateTimeInterval correctedBirthdateInterval = new DateTimeInterval(birthdateInterval.Start, birthdateInterval.End, false);
                if (birthdateInterval.Start == PublicConstants.DATETIME_MINVALUE_FOR_WINTID())
                {
                    nullMsg1 = "OR employee.birth_date IS NULL ";
                    correctedBirthdateInterval.Start = DateTime.Today.AddYears(-100);
                    correctedBirthdateInterval.End = DateTime.Today;
                }
                // Parameter names must match the placeholders built with GetParameterName in the
                // SQL.
                List<IDataParameter> dataParameterList = new List<IDataParameter>
                                          {
                        DataHelper.GetUserIdParam("userId0", userId),
                        DataHelper.GetParameter(@"Start", DataHelper.DateTime2dbDateTimeFormat(dateInterval.Start)),
                        DataHelper.GetParameter(@"End", DataHelper.DateTime2dbDateTimeFormat(dateInterval.End)),
                        DataHelper.GetParameter(@"Start1", DataHelper.DateTime2dbDateTimeFormat(correctedBirthdateInterval.Start)),
                        DataHelper.GetParameter(@"End1", DataHelper.DateTime2dbDateTimeFormat(correctedBirthdateInterval.End)),
                    };

                // Fills five placeholders: birth null branch, departments, firms, position
                // categories and categories.
                string sql2 = string.Format(sql, nullMsg1, departmentsInPart, firmsInPart, positionCategoryInPart, categoryInPart);

                try
                {
                    // Uses the overload with the transaction only when one is supplied.
                    reader = transaction == null
                                ? helper.ExecuteReader(CommandType.Text, sql2, dataParameterList.ToArray())
                                : helper.ExecuteReader(transaction, CommandType.Text, sql2, dataParameterList.ToArray());
                    while (reader.Read())
                    {
                        // The columns follow the SELECT list: date, gender, department, firm and
                        // then the summed result at index 4.
                        DateTime date = DataHelper.Null2EmptyDateTime(reader[0]);
                        GenderEnum gender = (GenderEnum) (DataHelper.Null2IntMin(reader[1]));
                        int departmentId = DataHelper.Null2IntMin(reader[2]);
                        int firmId = DataHelper.Null2IntMin(reader[3]);
                        // The SUM column is converted with Null2doubleZero before it is stored as
                        // ResultPerDay.
                        double summed_resultat = DataHelper.Null2doubleZero(reader[4]);

                        DayResultInfo dayResult = new DayResultInfo
                                                      {
                                                          Date = date,
                                                          DepartmentId = departmentId,
                                                          FirmId = firmId,
                                                          Gender = gender,
                                                          ResultPerDay = summed_resultat
                                                      };
                        // One element is added per group, so each date, gender, department and
                        // firm combination appears once.
                        returnList.Add(dayResult);
                    }
                }
                catch (Exception ex)
                {
                    // Here every exception type is logged before it is rethrown.
                    _log.TraceCatch(ex);
                    throw;
                }
                finally
                {
                    // Closes the reader whether reading finished or failed.
                    if (reader != null)
                        reader.Close();
                }
            }
            _log.TraceExit(returnList);
            return returnList;
        }

        /// <summary>
        /// Hent daglig resultatet for angitt kjønn i angitt periode for alle ansatte (kav og ej kav) i avdelingen
        /// </summary>
        /// <param name="datoer"></param>
        /// <param name="gender"></param>
        /// <param name="userId"></param> 
        /// <param name="avdelingList"></param>
        /// <param name="firmList"></param>
        /// <param name="positionTypeList">Liste med brukergrupper som skal brukes til filtrering</param>
        /// <param name="kategoriListe"></param>
        /// <param name="fodselsAar"></param>
        /// <param name="prosent1"></param>
        /// <param name="prosent2"></param>
        /// <param name="transaction"></param> 
        /// <returns></returns>
        public Double RetrieveDailyResultPeriodGenderGroupAge(GenderEnum gender, string userId, DateTimeInterval datoer, GeneriskIdOgVerdiListe<int, string> avdelingList, GeneriskIdOgVerdiListe<int, string> firmList, GeneriskIdOgVerdiListe<int, string> positionTypeList, FravaerOppsettKategorierListe kategoriListe, DateTimeInterval fodselsAar, Double prosent1, Double prosent2, ITransactionHelper transaction)
        {
            // Traces the arguments on entry, including both percentage bounds.
            _log.TraceEntry(gender, userId, datoer, avdelingList, firmList, positionTypeList, kategoriListe, fodselsAar, prosent1, prosent2, transaction);
            // Holds the raw scalar; the conversion to double happens only at the return.
            object returnObject;

            IDataHelper helper = DataHelper.GetDataHelperObject();
            var nullMsg1 = "";
            // Returns a single sum of corrected positive results with jobb_nr 0 over the whole
            // period, with no grouping. It is filtered by gender, working percentage, birth range,
            // departments, firms, position categories and categories. Both BETWEEN terms are
            // inclusive, so with prosent1 50 and prosent2 100, positions at exactly 50 % and 100 %
            // both count.
            string sql = @"
            SELECT Sum(korrigert_resultat)
            FROM daglig_resultat
            JOIN employee_position ON position_id=daglig_resultat.ansatt_nr
            JOIN employee ON employee.employee_id=employee_position.employee_id
            INNER JOIN position_assignments_calc(" + DataHelper.GetParameterName("userId0") + @") pac ON employee_position.position_id = pac.position_id
            WHERE daglig_resultat.jobb_nr=0 AND daglig_resultat.korrigert_resultat > 0
            AND daglig_resultat.dato BETWEEN " + DataHelper.GetParameterName("Start") + " AND " + DataHelper.GetParameterName("End") + @"
            AND employee_position.working_percentage BETWEEN " + DataHelper.GetParameterName("prosent1") + " AND " + DataHelper.GetParameterName("prosent2") + @"
            AND employee.gender=" + DataHelper.GetParameterName("gender") + @"
            AND (employee.birth_date BETWEEN " + DataHelper.GetParameterName("Start1") + " AND " + DataHelper.GetParameterName("End1") + @" {0})
            AND ({1})
            AND ({2})
            AND ({3})
            AND ({4})
            AND employee_position.deleted = 0";

            using (SqlInPartHelper sipHelper = new SqlInPartHelper(transaction, 200, 1000, "RetrieveDailyResultPeriodGenderGroupAge"))
            {
                // Only the Keys of each id/value list go into the IN clauses; the values are not
                // used.
                string avdelingInPart = sipHelper.GetInPart(avdelingList.Keys, "employee_position.department_id");
                string firmInPart = firmList == null ? "1=1" : sipHelper.GetInPart(firmList.Keys, "employee_position.company_id");
                string positionTypeInPart = positionTypeList == null ? "1=1" : sipHelper.GetInPart(positionTypeList.Keys, "employee_position.position_category_id");
                string kategoriInPart = sipHelper.GetInPart(kategoriListe.Keys, "daglig_resultat.kategori_nr");

                // With the sentinel start, fodselsAar is changed here so that Start1 and End1
                // below bind the hundred-year span and the IS NULL branch is added.
                if (fodselsAar.Start == PublicConstants.DATETIME_MINVALUE_FOR_WINTID())
                {
                    nullMsg1 = "OR employee.birth_date IS NULL ";
                    fodselsAar.Start = DateTime.Today.AddYears(-100);
                    fodselsAar.End = DateTime.Today;
                }

                // Department and category lists are used without null checks, so both must be
                // supplied; only firmList and positionTypeList may be null.
                sql = string.Format(sql, nullMsg1, avdelingInPart, positionTypeInPart, kategoriInPart, firmInPart);

                try
                {
                    // Binds the period, both percentage bounds, gender and the birth range; the
                    // list ids are already in the SQL text.
                    var dataParameterList = new List<IDataParameter>
                                                {
                                                    DataHelper.GetUserIdParam("userId0", userId),
                                                    DataHelper.GetParameter(
                                                        @"Start",
                                                        DataHelper.
                                                            DateTime2dbDateTimeFormat(
                                                                datoer.
                                                                    Start)),
                                                    DataHelper.GetParameter(
                                                        @"End",
                                                        DataHelper.
                                                            DateTime2dbDateTimeFormat(
                                                                datoer.End)),
                                                    DataHelper.GetParameter(@"prosent1",DataHelper.DoubleMinToDBNull(prosent1)),
                                                    DataHelper.GetParameter(@"prosent2",DataHelper.DoubleMinToDBNull(prosent2)),
                                                    DataHelper.GetParameter(@"gender",(int) gender),
                                                    DataHelper.GetParameter(
                            @"Start1",
                            DataHelper.DateTime2dbDateTimeFormat(fodselsAar.Start)),
                                                    DataHelper.GetParameter(
                            @"End1",
                            DataHelper.DateTime2dbDateTimeFormat(fodselsAar.End)),
                                                };

                    // ExecuteScalar returns the one SUM value. In SQL, a SUM over no matching rows
                    // is NULL rather than 0.
                    returnObject = transaction == null ? helper.ExecuteScalar(CommandType.Text, sql, dataParameterList.ToArray()) : helper.ExecuteScalar(transaction, CommandType.Text, sql, dataParameterList.ToArray());
                }
                catch (Exception ex)
                {
                    // Every exception type is logged here and rethrown unchanged.
                    _log.TraceCatch(ex);
                    throw;
                }

            }
            // The raw scalar is traced before it is converted.
            _log.TraceExit(returnObject);
            // The scalar, including the NULL from an empty match, is converted by Null2doubleMin,
            // so what an empty period returns is set by that helper and not by the query.
            return DataHelper.Null2doubleMin(returnObject);
        }
    }
}
