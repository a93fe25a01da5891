/*
 * Reads absence-statistics input from the reporting database. It fetches employee positions
 * filtered by gender, birth date, work percentage and organisation, the calculated absences that
 * overlap a period, each day's schema working length per position, and sums of daily results for
 * chosen absence categories. Each method fills the numbered placeholders of its SQL text with
 * IN-conditions built by a SqlInPartHelper and binds the dates as named parameters. It then runs
 * the statement inside the caller's transaction, or without one when none is given, and maps the
 * rows into cargo objects or a single sum. The methods do not depend on each other, and each one
 * opens and closes its own reader or scalar call.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Text;
using System.Linq;
using SupportLibrary.Data;
using SupportLibrary.Logging;
using SupportLibrary.Exceptions;
using Calmeria.Cargo;
using Calmeria.Cargo.Felles;
using SupportLibrary.SupportLib;
using Calmeria.Cargo.Beregning;
using Calmeria.DataAccess.Rapportering;
using Calmeria.Cargo.Rapportering;
using Calmeria.DataAccess.Shared;
using Calmeria.Cargo.Konfigurasjon;

namespace Calmeria.DataAccess
{
    /// <summary>
    /// Sql klasse for rapportering
    /// </summary>
    public partial class RapporteringSqlDB : AbstractDataAccess
    {
        /// <summary>
        /// Metode for safe henting av alle ansatte med begrensinger
        /// </summary>
        /// <param name="genders">List of genders that are included in data retrieval</param>
        /// <param name="userId">Brukernavn til brukeren som henter</param>
        /// <param name="reportDateInterval">Datoer som raporten går på</param>
        /// <param name="departmentList">List of departments to include in data retrieval, null for all departments</param>
        /// <param name="firmList">List of firms to include in data retrieval, null for all firms</param>
        /// <param name="positionCategoryList">List of position categories to include in data retrieval, null for all position categories</param>
        /// <param name="employeeBirthdateRange">Højeste alder på inkludere ansatte</param>
        /// <param name="workPercentageUpper">Lavest arbeidsprosent på ansatte som skal være med</param>
        /// <param name="workPercentageMax">Høyeste arbeidsprosent på ansatte som skal være med</param>
        /// <param name="transaction"></param>
        /// <returns>Liste med ansatte som passer kriteriene</returns>
        public List<AbsenceStatisticsEmployeeWithPositionsCargo> ListAllEmployeesGenderGroupAge(
            List<GenderEnum> genders, string userId, DateTimeInterval reportDateInterval, IEnumerable<int> departmentList,
              IEnumerable<int> firmList, IEnumerable<int> positionCategoryList, DateTimeInterval employeeBirthdateRange, double workPercentageUpper, double workPercentageMax,
              ITransactionHelper transaction)
        {
            _log.TraceEntry(genders, userId, reportDateInterval, departmentList, positionCategoryList, employeeBirthdateRange, workPercentageUpper, workPercentageMax, transaction);
            var employees = new List<AbsenceStatisticsEmployeeWithPositionsCargo>();
            // Placeholder {0} sits inside the birth-date parentheses, so it can widen that test
            // with an OR. Placeholders {1} to {3} take the department, firm and position-category
            // conditions, and {4} takes the gender list. The inner join keeps only positions that
            // position_assignments_calc returns for the user id. The EXISTS clause keeps only
            // positions with at least one ansatt_dato row inside the report interval. Both BETWEEN
            // tests include their end values.
            var query = @"
            SELECT employee.first_name AS FirstName,employee.last_name AS LastName,employee.employee_id AS EmployeeId,employee_position.position_id AS PositionId,
            employee_position.department_id AS DepartmentId, employee_position.company_id as FirmId, employee_position.position_category_id AS PositionCategoryId,
            employee_position.working_percentage AS WorkingPercentage, employee.gender AS Gender
            FROM employee_position
            JOIN employee ON employee.employee_id=employee_position.employee_id
            INNER JOIN position_assignments_calc(" + DataHelper.GetParameterName("userId0") + ") pac ON employee_position.position_id = pac.position_id"
+ @"
            WHERE (employee.birth_date BETWEEN " + DataHelper.GetParameterName("Start") + " AND " + DataHelper.GetParameterName("End") + @" {0})
            AND employee_position.working_percentage BETWEEN " + DataHelper.GetParameterName("workPercentageUpper") + " AND " + DataHelper.GetParameterName("workPercentageMax") + @"
            AND ({1})
            AND ({2})
            AND ({3})
            AND employee.gender IN({4})
            AND EXISTS (SELECT * FROM ansatt_dato WHERE ansatt_nr=employee_position.position_id AND dato BETWEEN " + DataHelper.GetParameterName("Start1") + " AND " + DataHelper.GetParameterName("End1") + @")
            AND employee_position.deleted = 0";

            // The SQL is formatted, run and read to the end inside this using block, so anything
            // the helper sets up for the IN parts is still in place while the statement runs.
            using (var helper = new SqlInPartHelper(transaction, 200, 1000, "ListAllEmployeesGenderGroupAge"))
            {
                // A null list becomes the always-true condition 1=1, so that dimension is not
                // filtered at all. A non-null list is turned into a condition on the named column
                // by GetInPart.
                string departmentInPart = departmentList == null ? "1=1"
                                : helper.GetInPart(departmentList, "employee_position.department_id");
                string firmInPart = firmList == null ? "1=1"
                    : helper.GetInPart(firmList, "employee_position.company_id");
                string positionCategoryInPart = positionCategoryList == null ? "1=1"
                                : helper.GetInPart(positionCategoryList, "employee_position.position_category_id");
                var dateQuery = "";
                // A birth-date start equal to the platform minimum date is treated as "no
                // birth-date limit". Matching then also takes employees whose birth date is NULL.
                if (employeeBirthdateRange.Start == PublicConstants.DATETIME_MINVALUE_FOR_WINTID())
                {
                    // Hvis man har datoer helt i starten så betyr det at man vil ha med alle datoer som ikke er satt også,
                    // Dette gjøres fordi SupportData tidligere sendte begrensninger som 0001-01-01 som betyr ikke valgt.
                    dateQuery = "OR employee.birth_date IS NULL ";
                    // The range actually bound to Start/End becomes today minus 100 years up to
                    // today. Called on a day in March, it covers birth dates from that day a
                    // hundred years back to the same day this year, plus NULL birth dates through
                    // the OR clause.
                    employeeBirthdateRange.Start = DateTime.Today.AddYears(-100);
                    employeeBirthdateRange.End = DateTime.Today;
                }
                // Each gender enum is cast to its underlying integer and the values are joined
                // with commas. Two members with values 1 and 2 give "1,2", and the filter reads
                // employee.gender IN(1,2). These values are written into the SQL text, not bound
                // as parameters.
                var genderParam = string.Join(",", genders.Select(x => (int)x));
                // The argument order must follow the placeholder numbers in the query: {0} is the
                // birth-date extension, then department, firm and position category, then the
                // gender list.
                string sqlStatement = string.Format(query, dateQuery, departmentInPart, firmInPart, positionCategoryInPart, genderParam);

                IDataHelper dataHelper = DataHelper.GetDataHelperObject();
                IDataReader dr = null;
                try
                {
                    // Each name here must match a name embedded through GetParameterName in the
                    // query. Start/End carry the birth-date range, read after any widening above.
                    // Start1/End1 carry the report interval. The work-percentage bounds pass
                    // through DoubleMinToDBNull before binding.
                    var dbParameters = new List<IDataParameter>
                    {
                        DataHelper.GetUserIdParam("userId0", userId),
                        DataHelper.GetParameter("Start", DataHelper.DateTime2dbDateTimeFormat(employeeBirthdateRange.Start)),
                        DataHelper.GetParameter("End", DataHelper.DateTime2dbDateTimeFormat(employeeBirthdateRange.End)),
                        DataHelper.GetParameter("workPercentageUpper", DataHelper.DoubleMinToDBNull(workPercentageUpper)),
                        DataHelper.GetParameter("workPercentageMax", DataHelper.DoubleMinToDBNull(workPercentageMax)),
                        DataHelper.GetParameter("Start1", DataHelper.DateTime2dbDateTimeFormat(reportDateInterval.Start)),
                        DataHelper.GetParameter("End1", DataHelper.DateTime2dbDateTimeFormat(reportDateInterval.End))
                    };

                    // With no transaction the reader runs on its own. Otherwise it runs inside the
                    // caller's transaction, so it sees the state of that transaction.
                    dr = transaction == null ? dataHelper.ExecuteReader(CommandType.Text, sqlStatement, dbParameters.ToArray())
                                             : dataHelper.ExecuteReader(transaction, CommandType.Text, sqlStatement, dbParameters.ToArray());

                    // The wrapper is built once over the live reader. Its properties read whatever
                    // row dr.Read() has moved to.
                    var reader = new AbsenceStatisticsEmployeeWithPositionsCargoReader(dr);
                    while (dr.Read())
                    {
                        // Each row is one position, so an employee with two matching positions
                        // produces two cargo objects. Each object carries a one-element position
                        // list.
                        var positionsIdList = new List<long> { reader.PositionId };
                        var employee = new AbsenceStatisticsEmployeeWithPositionsCargo(reader.FirstName, reader.LastName, reader.EmployeeId, positionsIdList,
                            reader.DepartmentId, reader.FirmId, reader.PositionCategoryId, reader.WorkingPercentage, reader.Gender);
                        employees.Add(employee);
                    }
                }
                catch(Exception e)
                {
                    // The exception is logged and rethrown with "throw;". The caller gets the
                    // original exception and stack trace, not a wrapped one.
                    _log.TraceCatch(e);
                    throw;
                }
                finally
                {
                    // dr stays null if ExecuteReader threw, so the reader is closed only when it
                    // was actually opened.
                    if (dr != null)
                    {
                        dr.Close();
                    }
                }
            }
            _log.TraceExit(employees);
            return employees;
        }

        /// <summary>
        /// Metode for å hente BeregnetFravaer for fravær som overlapper gitte datoer og stillingsnummer
        /// </summary>
        /// <param name="positionsIdList">Liste med stillingsnr</param>
        /// <param name="dateTimeInterval">Datointervall som fravaret må overlappe</param>
        /// <param name="fravaersKoder">Fraværskodene som det skal hentes resultat for</param>
        /// <param name="transaction"></param>
        /// <returns>Liste med BeregnetFravaerCargo</returns>
        public List<BeregnetFravaerCargo> ListBeregnetFravaerForAnsatt(List<long> positionsIdList, DateTimeInterval dateTimeInterval, List<int> fravaersKoder,
            ITransactionHelper transaction)
        {
            _log.TraceEntry(positionsIdList, dateTimeInterval, fravaersKoder, transaction);
            var allAbsences = new List<BeregnetFravaerCargo>();
            // An absence overlaps the interval when it starts on or before End and either ends on
            // or after Start or has no end date. With an interval of 5 to 20 March, an absence
            // from 1 to 10 March is included, and so is an open-ended absence from January. An
            // absence from 21 March is excluded. Rows come back in start-date order.
            const string query = @"SELECT ansatt_nr,fravaerskode_nr,fravaer_fra_dato,fravaer_til_dato,antall_kal_dager,antall_frav_dager,antall_dogn,sum_frav_minutter,sum_frav_tid,frav_jobb_nr,fravaer_godkjent,
            fravaer_overfort,til_sykedag,fravaer_behandlet,absence_percentage,is_initial_sick_absence FROM fravaer
            WHERE ({0}) AND fravaer_fra_dato<=@End AND (fravaer_til_dato>=@Start OR fravaer_til_dato IS NULL) AND ({1}) ORDER BY fravaer_fra_dato";

            using (var helper = new SqlInPartHelper(transaction, 200, 1000, "ListBeregnetFravaerForAnsatt"))
            {
                // These lists are not checked for null here. Both go straight to GetInPart, so the
                // caller must supply them.
                string positionsIdlistInPart = helper.GetInPart(positionsIdList, "ansatt_nr");
                string absenceCodesInPart = helper.GetInPart(fravaersKoder, "fravaerskode_nr");
                var sqlStatement = string.Format(query, positionsIdlistInPart, absenceCodesInPart);

                IDataReader dr = null;
                IDataHelper dataHelper = DataHelper.GetDataHelperObject();
                try
                {
                    IDataParameter[] dataParameters =
                    {
                        DataHelper.GetParameter("End", DataHelper.DateTime2dbDateTimeFormat(dateTimeInterval.End)),
                        DataHelper.GetParameter("Start", DataHelper.DateTime2dbDateTimeFormat(dateTimeInterval.Start))
                    };

                    if (transaction == null)
                    {
                        dr = dataHelper.ExecuteReader(CommandType.Text, sqlStatement, dataParameters);
                    }
                    else
                    {
                        dr = dataHelper.ExecuteReader(transaction, CommandType.Text, sqlStatement, dataParameters);
                    }
                    // The reader wrapper is built once, and its properties follow the current row
                    // of dr.
                    var reader = new CalculatedAbsenceReader(dr);
                    while (dr.Read())
                    {
                        // The arguments follow the order of the BeregnetFravaerCargo constructor.
                        // Each one is taken from the matching column of the current row.
                        allAbsences.Add(new BeregnetFravaerCargo(
                            reader.PositionId,
                            reader.AbsenceCodeId,
                            reader.AbsenceFromDate,
                            reader.AbsenceToDate,
                            reader.NumberOfCalendarDays,
                            reader.NumberOfDaysCalculated,
                            reader.NumberOfContinuousDays,
                            reader.SumAbsenceMinutes,
                            reader.SumAbsenceTime,
                            reader.AbsenceJobId,
                            reader.AbsenceApproved,
                            reader.AbsenceTransferred,
                            reader.SickDaysSoFar,
                            reader.AbsenceHandled,
                            reader.AbsencePercentage,
                            reader.IsInitialSickAbsence
                        ));
                    }
                }
                catch (DbException e)
                {
                    // Only DbException is wrapped, with the original kept as inner exception. Any
                    // other exception passes through unchanged.
                    throw new CouldNotFetchDataException("Feil oppsto under henting av beregnet fravaer liste til stillinger", e);
                }
                finally
                {
                    // Close the datareader if it isn't null
                    if (dr != null)
                    {
                        dr.Close();
                    }
                }
            }
            _log.TraceExit(allAbsences);
            return allAbsences;
        }

        /// <summary>
        /// Metode for henting av arbeidslengde fra beregningsskjemaet, settes inn i det enkelte stillingsnummeret
        /// og metoden returnerer en liste med stillingsnr med tilhørende timer den personen skal jobbe
        /// </summary>
        /// <param name="positionsIdList">Listen med stillingsnr som skal hentes for</param>
        /// <param name="datoer">De datoene som skal inkluderes i uthentningen</param>
        /// <param name="transaction"></param>
        /// <returns>Liste med objekt som inneholder skjemanr og tiden den ansatte skal jobbe denne dagen satt i beregningsskjemaet</returns>
        public BeregningsskjemaListe HentArbLenAnsatt(List<long> positionsIdList, DateTimeInterval datoer, ITransactionHelper transaction)
        {
            _log.TraceEntry(positionsIdList, datoer, transaction);
            var arbLenAnsatt = new BeregningsskjemaListe();

            IDataReader dr = null;
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            // The comma join plus the schema-number equality gives one row per ansatt_dato row in
            // range, joined with its schema. The same schema therefore appears once for each
            // position and day that uses it. BETWEEN includes both dates.
            var sqlStatement = "SELECT * FROM beregningsskjema,ansatt_dato WHERE (beregningsskjema.skjema_nr=ansatt_dato.ansatt_dato_mskjema) AND ({0})"
+ " AND (ansatt_dato.dato BETWEEN " + DataHelper.GetParameterName("Start") + " AND " + DataHelper.GetParameterName("End") + ")";

            using (var helper = new SqlInPartHelper(transaction, 200, 1000, "HentArbLenAnsatt"))
            {
                // The position condition is applied to ansatt_dato.ansatt_nr, the table that
                // carries the date.
                string positionsIdlistInPart = helper.GetInPart(positionsIdList, "ansatt_dato.ansatt_nr");
                sqlStatement = string.Format(sqlStatement, positionsIdlistInPart);

                try
                {
                    IDataParameter[] dataParameters =
                    {
                        DataHelper.GetParameter("Start", DataHelper.DateTime2dbDateTimeFormat(datoer.Start)),
                        DataHelper.GetParameter("End", DataHelper.DateTime2dbDateTimeFormat(datoer.End))
                    };
                    if (transaction == null)
                    {
                        dr = dataHelper.ExecuteReader(CommandType.Text, sqlStatement, dataParameters);
                    }
                    else
                    {
                        dr = dataHelper.ExecuteReader(transaction, CommandType.Text, sqlStatement, dataParameters);
                    }
                    // Keys start at 1 and grow by one per row in the order the database returns
                    // them, since the query has no ORDER BY. Three rows get keys 1, 2 and 3.
                    var i = 1;
                    while (dr.Read())
                    {
                        // A new reader wrapper is made for each row over the same dr.
                        var reader = new BeregningsskjemaReader(dr);
                        var cargo = new BeregningsskjemaCargo(reader.SkjemaNr, reader.SkjemaNavn, reader.BerAvrNr, reader.BerFrvNr,
                            reader.BerFleksNr, reader.SkjemaArbLengde, reader.DognUtvidelse, reader.NydagEtter,
                            reader.MinMaksNr, reader.DognUtvidelseMinus, reader.SkalByttes, reader.HelligdagVerdi, reader.BrukOtOppsett, reader.KortSkjemaNavn,
                            reader.PauseNr, reader.UseFixedValueForVacation, reader.NumberOfHours, reader.NumberOfDays, reader.SchemaTypeCode);
                        arbLenAnsatt.Add(i, cargo);
                        i++;
                    }
                }
                catch (DbException e)
                {
                    // The DbException is turned into a CouldNotFetchDataException whose text ends
                    // with the database message.
                    throw new CouldNotFetchDataException("Hent Beregningskjema Liste feilet: Feilmelding:" + e.Message);
                }
                finally
                {
                    // Close the datareader if it isn't null
                    if (dr != null)
                    {
                        dr.Close();
                    }
                }
            }
            _log.TraceExit(arbLenAnsatt);
            return arbLenAnsatt;
        }

        /// <summary>
        /// Metode for henting av arbeidslengde fra beregningsskjemaet, settes inn i det enkelte stillingsnummeret
        /// og metoden returnerer en liste med stillingsnr med tilhørende timer den personen skal jobbe
        /// </summary>
        /// <param name="positionsIdList">Listen med stillingsnr som skal hentes for</param>
        /// <param name="datoer">De datoene som skal inkluderes i uthentningen</param>
        /// <param name="transaction"></param>
        /// <returns>Liste med objekt som inneholder ansatt, dato og tiden den ansatte skal jobbe denne dagen satt i beregningsskjemaet</returns>
        public EmployeeWorkHourListe HentArbLenAnsattWithDato(List<long> positionsIdList, DateTimeInterval datoer, ITransactionHelper transaction)
        {
            _log.TraceEntry(positionsIdList, datoer, transaction);
            var arbLenAnsatt = new EmployeeWorkHourListe();

            IDataReader dr = null;
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            // Only days whose schema working length has a non-zero hour or minute part are
            // returned. 00:00 is excluded, while 07:30 and 00:15 are included. Seconds are not
            // looked at.
            var sqlStatement = @"SELECT skjema_nr as SchemaNr,ansatt_nr as AnsattNr,skjema_arb_lengde as SkjemaArbLengde,dato as Dato,helligdag_verdi as HelligdagVerdi
                                FROM beregningsskjema,ansatt_dato WHERE (beregningsskjema.skjema_nr=ansatt_dato.ansatt_dato_mskjema) AND ({0}) AND (ansatt_dato.dato BETWEEN " + DataHelper.GetParameterName("Start") + " AND " + DataHelper.GetParameterName("End") + @")
                                AND (DATEPART(HH, skjema_arb_lengde) != 0 OR DATEPART(mi, skjema_arb_lengde) != 0)";

            using (var helper = new SqlInPartHelper(transaction, 200, 1000, "HentArbLenAnsattWithDato"))
            {
                // The position condition is applied to ansatt_dato.ansatt_nr, the table that
                // carries the date.
                string positionsIdlistInPart = helper.GetInPart(positionsIdList, "ansatt_dato.ansatt_nr");
                sqlStatement = string.Format(sqlStatement, positionsIdlistInPart);
                sqlStatement = new StringBuilder(sqlStatement).ToString();

                try
                {
                    IDataParameter[] dataParameters =
                    {
                        DataHelper.GetParameter("Start", DataHelper.DateTime2dbDateTimeFormat(datoer.Start)),
                        DataHelper.GetParameter("End", DataHelper.DateTime2dbDateTimeFormat(datoer.End))
                    };
                    if (transaction == null)
                    {
                        dr = dataHelper.ExecuteReader(CommandType.Text, sqlStatement, dataParameters);
                    }
                    else
                    {
                        dr = dataHelper.ExecuteReader(transaction, CommandType.Text, sqlStatement, dataParameters);
                    }
                    // Keys are numbered from 1 in the order the reader returns rows. There is no
                    // ORDER BY, so that order is not fixed by the query.
                    var i = 1;
                    while (dr.Read())
                    {
                        var reader = new EmployeeWorkHourReader(dr);
                        // Only schema number, position, working length and date are carried into
                        // the cargo.
                        var cargo = new EmployeeWorkHourCargo(reader.SchemaNr, reader.AnsattNr, reader.SkjemaArbLengde, reader.Dato);
                        arbLenAnsatt.Add(i, cargo);
                        i++;
                    }
                }
                catch (DbException e)
                {
                    throw new CouldNotFetchDataException("Hent Beregningskjema Liste feilet: Feilmelding:" + e.Message);
                }
                finally
                {
                    // Close the datareader if it isn't null
                    if (dr != null)
                    {
                        dr.Close();
                    }
                }
            }
            _log.TraceExit(arbLenAnsatt);
            return arbLenAnsatt;
        }

        /// <summary>
        /// Metode for henting av arbeidslengde fra beregningsskjemaet, settes inn i det enkelte stillingsnummeret
        /// og metoden returnerer en liste med stillingsnr med tilhørende timer den personen skal jobbe
        /// </summary>
        /// <param name="positionsIdList">Listen med stillingsnr som skal hentes for</param>
        /// <param name="schemaNumbers">Listen med skjemanummere som skal hentes for</param>
        /// <param name="datoer">De datoene som skal inkluderes i uthentningen</param>
        /// <param name="transaction"></param>
        /// <returns>Liste med objekt som inneholder ansatt, dato og tiden den ansatte skal jobbe denne dagen satt i beregningsskjemaet</returns>
        public EmployeeWorkHourListe GetWorkHoursForPositionDatesAndSchemas(List<long> positionsIdList, List<int> schemaNumbers, DateTimeInterval datoer, ITransactionHelper transaction)
        {
            _log.TraceEntry(positionsIdList, datoer, transaction);
            var arbLenAnsatt = new EmployeeWorkHourListe();

            IDataReader dr = null;
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            // The query is the same day-by-day working-length query as the method above, with
            // placeholder {1} added to limit the rows to the given schema numbers. Days with a
            // zero-length schema are left out here too.
            var sqlStatement = @"SELECT skjema_nr as SchemaNr,ansatt_nr as AnsattNr,skjema_arb_lengde as SkjemaArbLengde,dato as Dato
                                FROM beregningsskjema,ansatt_dato WHERE (beregningsskjema.skjema_nr=ansatt_dato.ansatt_dato_mskjema) AND ({0}) AND (ansatt_dato.dato BETWEEN " + DataHelper.GetParameterName("Start") + " AND " + DataHelper.GetParameterName("End") + @")
                                AND (DATEPART(HH, skjema_arb_lengde) != 0 OR DATEPART(mi, skjema_arb_lengde) != 0) AND ({1})";

            using (var helper = new SqlInPartHelper(transaction, 200, 1000, "GetWorkHoursForPositionDatesAndSchemas"))
            {
                string positionsIdlistInPart = helper.GetInPart(positionsIdList, "ansatt_dato.ansatt_nr");
                // The schema condition is built on the unqualified skjema_nr column from
                // beregningsskjema.
                string schemasInPart = helper.GetInPart(schemaNumbers, "skjema_nr");
                // Positions fill {0} and schemas fill {1}, matching their places in the query.
                sqlStatement = string.Format(sqlStatement, positionsIdlistInPart, schemasInPart);

                try
                {
                    IDataParameter[] dataParameters =
                    {
                        DataHelper.GetParameter("Start", DataHelper.DateTime2dbDateTimeFormat(datoer.Start)),
                        DataHelper.GetParameter("End", DataHelper.DateTime2dbDateTimeFormat(datoer.End))
                    };
                    if (transaction == null)
                    {
                        dr = dataHelper.ExecuteReader(CommandType.Text, sqlStatement, dataParameters);
                    }
                    else
                    {
                        dr = dataHelper.ExecuteReader(transaction, CommandType.Text, sqlStatement, dataParameters);
                    }
                    // Keys are numbered from 1 in the order the reader returns rows. There is no
                    // ORDER BY, so that order is not fixed by the query.
                    var i = 1;
                    while (dr.Read())
                    {
                        var reader = new EmployeeWorkHourReader(dr);
                        var cargo = new EmployeeWorkHourCargo(reader.SchemaNr, reader.AnsattNr, reader.SkjemaArbLengde, reader.Dato);
                        arbLenAnsatt.Add(i, cargo);
                        i++;
                    }
                }
                catch (DbException e)
                {
                    throw new CouldNotFetchDataException("Hent Beregningskjema Liste feilet: Feilmelding:" + e.Message);
                }
                finally
                {
                    // Close the datareader if it isn't null
                    if (dr != null)
                    {
                        dr.Close();
                    }
                }
            }
            _log.TraceExit(arbLenAnsatt);
            return arbLenAnsatt;
        }

        /// <summary>
        /// Metode for uthenting av dagsverdier i perioden for fraværskoder som overstyrer hellig,
        /// disse skal ikke inkluderes i ferieutbetaling
        /// </summary>
        /// <param name="positionIdList">Liste med stillingsnr</param>
        /// <param name="dates">De datoene som skal inkluderes i uthentningen</param>
        /// <param name="absenceCodeList">Listen med fraværskoder</param>
        /// <param name="transaction"></param>
        /// <returns>Summen av dagsverdiene som ikke skal ha med på ferieutbetaling</returns>
        public double GetResultsForAbsenceCodesThatOverrideHoliday(List<long> positionIdList, DateTimeInterval dates, List<int> absenceCodeList, ITransactionHelper transaction)
        {
            _log.TraceEntry(positionIdList, dates, absenceCodeList, transaction);
            object oDailyResult;
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            // The query sums korrigert_resultat of daily results on job number 0. Each daily
            // category number must equal an absence code plus 1000, so code 5 matches category
            // 1005, and that code must have overstyr_hellig=1. The day's schema must have a
            // working length of 00:00 and a non-zero holiday value. A schema with 00:00 work and
            // 07:30 holiday value counts, while one with 07:30 work does not.
            string sqlStatement = @"SELECT Sum(korrigert_resultat) FROM daglig_resultat JOIN ansatt_dato ON ansatt_dato.ansatt_nr=daglig_resultat.ansatt_nr AND ansatt_dato.dato=daglig_resultat.dato
                JOIN fravaerskode ON daglig_resultat.kategori_nr=fravaerskode.fravaerskode_nr+1000 JOIN beregningsskjema ON ansatt_dato.ansatt_dato_mskjema=beregningsskjema.skjema_nr
                WHERE ({0}) AND ({1}) AND daglig_resultat.dato BETWEEN " + DataHelper.GetParameterName("Start") + @"
                    AND " + DataHelper.GetParameterName("End") + @" AND daglig_resultat.jobb_nr= 0 AND fravaerskode.overstyr_hellig=1
                AND (DATEPART(HH, beregningsskjema.skjema_arb_lengde)=0 AND DATEPART(mi, beregningsskjema.skjema_arb_lengde)=0
                AND (DATEPART(HH, beregningsskjema.helligdag_verdi)<>0 OR DATEPART(mi, beregningsskjema.helligdag_verdi)<>0))";

            using (var helper = new SqlInPartHelper(transaction, 200, 1000, "GetResultsForAbsenceCodesThatOverrideHoliday"))
            {
                string positionsIdlistInPart = helper.GetInPart(positionIdList, "daglig_resultat.ansatt_nr");
                // The code list is matched against fravaerskode.fravaerskode_nr, the plain code,
                // not the category number offset by 1000.
                string absenceCodesInpart = helper.GetInPart(absenceCodeList, "fravaerskode.fravaerskode_nr");
                sqlStatement = string.Format(sqlStatement, positionsIdlistInPart, absenceCodesInpart);

                try
                {
                    IDataParameter[] dataParameters =
                    {
                        DataHelper.GetParameter("Start", DataHelper.DateTime2dbDateTimeFormat(dates.Start)),
                        DataHelper.GetParameter("End", DataHelper.DateTime2dbDateTimeFormat(dates.End))
                    };
                    if (transaction == null)
                    {
                        oDailyResult = dataHelper.ExecuteScalar(CommandType.Text, sqlStatement, dataParameters);
                    }
                    else
                    {
                        oDailyResult = dataHelper.ExecuteScalar(transaction, CommandType.Text, sqlStatement, dataParameters);
                    }
                }
                catch (Exception e)
                {
                    // Any exception from building parameters or running the scalar is wrapped,
                    // with the original kept as inner exception.
                    throw new CouldNotFetchDataException("An error occurred while categories not included for the absence statistics report, Report failed.", e);
                }
            }
            _log.TraceExit(oDailyResult);
            // SUM over no matching rows gives NULL, which is converted here through
            // Null2doubleMin.
            double dailyResultSum = DataHelper.Null2doubleMin(oDailyResult);
            // A value within 0.001 of double.MinValue is treated as "no data" and returned as 0.0,
            // so callers get a plain zero when nothing matched.
            if ((Math.Abs(dailyResultSum - double.MinValue) < 0.001))
                dailyResultSum = 0.0;
            return dailyResultSum;

        }

        /// <summary>
        /// Metode for uthenting av dagsverdier i perioden for fraværskoder som ikke trekkes fra
        /// disse skal ikke inkluderes i ferieutbetaling
        /// </summary>
        /// <param name="positionsIdList">Liste med stillingsnr</param>
        /// <param name="datoer">De datoene som skal inkluderes i uthentningen</param>
        /// <param name="absenceCategoryList">Listen med fraværskoder</param>
        /// <param name="transaction"></param>
        /// <returns>Summen av dagsverdiene som ikke skal ha med på ferieutbetaling</returns>
        public double HentDagligResultatPeriodeAnsatt(List<long> positionsIdList, DateTimeInterval datoer,
            List<int> absenceCategoryList, ITransactionHelper transaction)
        {
            _log.TraceEntry(positionsIdList, datoer, absenceCategoryList, transaction);
            object oDailyResult;
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            // Only positive korrigert_resultat on job number 0 within the dates is summed. The
            // EXISTS clause also requires an absence row for the same position whose code plus the
            // offset in {2} equals the day's category. That absence must cover the day, with an
            // open end date counting as still running.
            string sqlStatement = @"SELECT Sum(korrigert_resultat) FROM daglig_resultat WHERE ({0}) AND jobb_nr = 0 AND daglig_resultat.korrigert_resultat > 0
                    AND ({1}) AND dato BETWEEN " + DataHelper.GetParameterName("Start") + " and " + DataHelper.GetParameterName("End") + @" AND EXISTS (SELECT * FROM fravaer WHERE ansatt_nr=daglig_resultat.ansatt_nr
                    AND fravaerskode_nr+{2}=daglig_resultat.kategori_nr AND daglig_resultat.dato >= fravaer_fra_dato AND (daglig_resultat.dato <= fravaer_til_dato OR fravaer_til_dato IS NULL))";

            using (var helper = new SqlInPartHelper(transaction, 200, 1000, "HentDagligResultatPeriodeAnsatt"))
            {
                // The category list is matched directly against daglig_resultat.kategori_nr, so it
                // must hold category numbers such as 1005, not plain absence codes.
                string kategoriInPart = helper.GetInPart(absenceCategoryList, "daglig_resultat.kategori_nr");
                string positionsIdlistInPart = helper.GetInPart(positionsIdList, "ansatt_nr");
                // The category condition fills {0}, the positions fill {1}, and 1000 fills {2}.
                // The EXISTS clause therefore reads
                // fravaerskode_nr+1000=daglig_resultat.kategori_nr.
                sqlStatement = string.Format(sqlStatement, kategoriInPart, positionsIdlistInPart, 1000);

                try
                {
                    IDataParameter[] dataParameters =
                    {
                        DataHelper.GetParameter("Start", DataHelper.DateTime2dbDateTimeFormat(datoer.Start)),
                        DataHelper.GetParameter("End", DataHelper.DateTime2dbDateTimeFormat(datoer.End))
                    };
                    if (transaction == null)
                    {
                        oDailyResult = dataHelper.ExecuteScalar(CommandType.Text, sqlStatement, dataParameters);
                    }
                    else
                    {
                        oDailyResult = dataHelper.ExecuteScalar(transaction, CommandType.Text, sqlStatement, dataParameters);
                    }
                }
                catch (Exception e)
                {
                    // Any exception from building parameters or running the scalar is wrapped,
                    // with the original kept as inner exception.
                    throw new CouldNotFetchDataException("An error occurred while categories not included for the absence statistics report, Report failed.", e);
                }
            }
            _log.TraceExit(oDailyResult);
            // Unlike GetResultsForAbsenceCodesThatOverrideHoliday, the value from Null2doubleMin
            // is returned as it is, with no mapping to 0.0. Callers must handle whatever it yields
            // for a NULL sum.
            return DataHelper.Null2doubleMin(oDailyResult);
        }

        /// <summary>
        /// Metode for henting av sum from dagligresultat som overlapper med arbeidsskjemaet
        /// </summary>
        /// <param name="positionsIdList">Stillingsnr som summering skal gjøres for</param>
        /// <param name="datoer">De datoene som skal hentes for</param>
        /// <param name="kategoriListe">Fraværskategorier som ikke skal inkluderes</param>
        /// <param name="transaction"></param>
        /// <returns>Sum av dagligresultat som ligger på dager der det er arbeidstimer satt</returns>
        public double GetDailyResultsNotIncludedInWorkhours(List<long> positionsIdList, DateTimeInterval datoer,
            FravaerOppsettKategorierListe kategoriListe, ITransactionHelper transaction)
        {
            _log.TraceEntry(positionsIdList, datoer, kategoriListe, transaction);
            object oDailyResult;
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            // The query sums only positive korrigert_resultat on job number 0 for days whose
            // schema has a working length above zero in hours or minutes. The daily result's
            // category must be one of the keys in {1}. The join matches daily results to
            // ansatt_dato on both position and date.
            string sqlStatement = @"SELECT Sum(daglig_resultat.korrigert_resultat) FROM beregningsskjema JOIN ansatt_dato ON ansatt_dato.ansatt_dato_mskjema=beregningsskjema.skjema_nr
                        JOIN daglig_resultat ON daglig_resultat.ansatt_nr=ansatt_dato.ansatt_nr AND daglig_resultat.dato=ansatt_dato.dato
                        WHERE ({0}) AND ansatt_dato.dato BETWEEN " + DataHelper.GetParameterName("Start") + " AND " + DataHelper.GetParameterName("End") + @"
                        AND daglig_resultat.kategori_nr IN({1}) AND daglig_resultat.korrigert_resultat>0 AND daglig_resultat.jobb_nr=0
                        AND (DATEPART(HH, beregningsskjema.skjema_arb_lengde)>0 OR DATEPART(mi, beregningsskjema.skjema_arb_lengde)>0)";

            using (var helper = new SqlInPartHelper(transaction, 200, 1000, "GetDailyResultsNotIncludedInWorkhours"))
            {
                string positionsIdlistInPart = helper.GetInPart(positionsIdList, "ansatt_dato.ansatt_nr");

                var stringBuilder = new StringBuilder();
                int i = 0;
                // The dictionary keys are written as a comma-separated list. Keys 1005 and 1010
                // give "1005, 1010", and the filter reads kategori_nr IN(1005, 1010). The keys are
                // integers, so only digits and separators reach the SQL text.
                foreach (int key in kategoriListe.Keys)
                {
                    // The first key is appended alone and every later one gets a ", " prefix, so
                    // the list has no leading or trailing comma.
                    if (i == 0)
                    {
                        stringBuilder.Append(key);
                    }
                    else
                    {
                        stringBuilder.Append(", " + key.ToString());
                    }
                    i++;
                }
                string kategorier = stringBuilder.ToString();
                // Positions fill {0} and the category list fills {1}, matching their places in the
                // query.
                sqlStatement = string.Format(sqlStatement, positionsIdlistInPart, kategorier);
                try
                {
                    IDataParameter[] dataParameters =
                    {
                        DataHelper.GetParameter("Start", DataHelper.DateTime2dbDateTimeFormat(datoer.Start)),
                        DataHelper.GetParameter("End", DataHelper.DateTime2dbDateTimeFormat(datoer.End))
                    };
                    if (transaction == null)
                    {
                        oDailyResult = dataHelper.ExecuteScalar(CommandType.Text, sqlStatement, dataParameters);
                    }
                    else
                    {
                        oDailyResult = dataHelper.ExecuteScalar(transaction, CommandType.Text, sqlStatement, dataParameters);
                    }
                }
                catch (Exception e)
                {
                    // Any exception from building parameters or running the scalar is wrapped,
                    // with the original kept as inner exception.
                    throw new CouldNotFetchDataException("An error occurred while categories not included for the absence statistics report, Report failed.", e);
                }
            }
            _log.TraceExit(oDailyResult);
            // As in HentDagligResultatPeriodeAnsatt, the value from Null2doubleMin is returned
            // without a zero mapping for an empty match.
            return DataHelper.Null2doubleMin(oDailyResult);

        }
    }
}
