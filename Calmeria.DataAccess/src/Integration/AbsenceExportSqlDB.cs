/*
 * Reads three kinds of absence export data from the database and turns each result row into a
 * cargo object: per-day non-sick results from daglig_resultat, whole sick-absence spans from
 * ansatt_avvik, and per-day schedule work length from ansatt_dato. Each public method builds its
 * SQL text in a StringBuilder in a fixed order: the select and joins, then the ExportHelper
 * wage-group hook, then WHERE, then filters from the private Frame* helpers. The same parameter
 * list is passed to the helpers so they can add their own parameters. Each method runs the query
 * on the given transaction or without one when it is null, and maps rows in a read loop.
 * DataNotFoundException passes through, any other failure becomes CouldNotFetchDataException, and
 * the reader is always closed.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using SupportLibrary.Data;
using SupportLibrary.Exceptions;
using SupportLibrary.Logging;
using System.Linq;
using Calmeria.DataAccess.Felles;
using Calmeria.Cargo.Integration;
using Calmeria.Cargo.Integration.Export;

namespace Calmeria.DataAccess.Integration
{
    /// <summary>
    /// Holds no instance state beyond its static logger, so one instance can serve any number of
    /// calls. Every query method builds its own StringBuilder and parameter list per call.
    /// </summary>
    public class AbsenceExportSqlDB : AbstractDataAccess
    {
        /// <summary>
        /// A static logger shared by all instances; every method uses it only for entry and exit
        /// tracing.
        /// </summary>
        private static readonly ITraceLog Log = LogHelper.GetTraceLogger(typeof(AbsenceExportSqlDB));

        /// <summary>
        /// Does no setup work: it only writes entry and exit trace records.
        /// </summary>
        public AbsenceExportSqlDB()
        {
            Log.TraceEntry();
            Log.TraceExit();
        }

        /// <summary>
        /// List the non-sick absences between the given start date and end date (inclusive) for all
        /// employees and for each day in that date range and the result associated along with that
        /// date.
        /// </summary>
        /// <param name="manualExportCargo">Holds start and end date of export.</param>
        /// <param name="exportSetupCargo">Holds couple of other filters.</param>
        /// <param name="lonnsarttabellNr">Wage type table number.</param>
        /// <param name="transaction">Database transaction.</param>
        /// <returns>List of AbsenceExportCargo objects</returns>
        public List<AbsenceExportCargo> ListAbsenceDataDayByDay(ManualExportCargo manualExportCargo, ExportSetupCargo exportSetupCargo, int lonnsarttabellNr, string userId, ITransactionHelper transaction)
        {
            // Passes -1 as the position number. FramePositionQuery treats -1 as "no single
            // position", so the export covers every position the other filters allow.
            return ListAbsenceDataDayByDay(-1, manualExportCargo, exportSetupCargo, lonnsarttabellNr, userId, transaction);
        }

        /// <summary>
        /// List the non-sick absences between the given start date and end date (inclusive) for all
        /// employees and for each day in that date range and the result associated along with that
        /// date.
        /// </summary>
        /// <param name="ansattNr">Employee position ID</param>
        /// <param name="manualExportCargo">Holds start and end date of export.</param>
        /// <param name="exportSetupCargo">Holds couple of other filters.</param>
        /// <param name="lonnsarttabellNr">Wage type table number.</param>
        /// <param name="userId">User ID. </param>
        /// <param name="transaction">Database transaction.</param>
        /// <returns>List of AbsenceExportCargo objects</returns>
        public List<AbsenceExportCargo> ListAbsenceDataDayByDay(long ansattNr, ManualExportCargo manualExportCargo, ExportSetupCargo exportSetupCargo, int lonnsarttabellNr, string userId, ITransactionHelper transaction)
        {
            // The position number is not traced here, unlike the sick-code overload.
            Log.TraceEntry(manualExportCargo, exportSetupCargo, transaction);
            IDataReader reader = null;
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            StringBuilder query = new StringBuilder();
            List<AbsenceExportCargo> absenceExportCargoList = new List<AbsenceExportCargo>();

            // The date parameters are created up front because FrameMandatoryConditionQuery refers
            // to Fromdate and Todate by name. The helpers called later may append more parameters,
            // so the list must stay mutable until the query runs.
            List<IDataParameter> parameterList = new List<IDataParameter>
            {    
                DataHelper.GetParameter("lonnsarttabellNr", lonnsarttabellNr),
                DataHelper.GetParameter("Fromdate", DataHelper.DateTime2dbDateTimeFormat(manualExportCargo.Fromdate)),
                DataHelper.GetParameter("Todate", DataHelper.DateTime2dbDateTimeFormat(manualExportCargo.Todate))
            };

            try
            {

                // Each result row is one day of one position in one category. Employee, position,
                // department, wage type and schedule columns come from the joins. kategori_nr is
                // returned minus 1000; for example 1005 comes back as 5.
                query.AppendLine("SELECT ");
                query.AppendLine(" ep.external_position_id, ep.position_correlation_id, daglig_resultat.ansatt_nr as position_id, ep.salary_id as ansatt_lonnsnummer,  ep.company_id as firma_nr,ep.position_category_id as stillingskategori_nr,");
                query.AppendLine(" ep.department_id as avdeling_nr, avdeling.avdeling_nr_alfa, daglig_resultat.dato, ");
                query.AppendLine(" daglig_resultat.korrigert_resultat, daglig_resultat.korrigert_resultat_dager, lonnart.lonnart, kategori.kategori_dager, e.social_security_number as ansatt_person_nr, lonnart.ExportResultOption, daglig_resultat.kategori_nr-1000 as kategori_nr, e.external_employee_id, ansatt_dato.ansatt_dato_mskjema, e.birth_date ");
                query.AppendLine(" FROM daglig_resultat");
                query.AppendLine(" JOIN employee_position ep ON ep.position_id = daglig_resultat.ansatt_nr");
                query.AppendLine(" JOIN employee e  ON e.employee_id = ep.employee_id");
                query.AppendLine(" JOIN avdeling ON avdeling.avdeling_nr = ep.department_id");
                query.AppendLine(" JOIN lonnart ON lonnart.kategori_nr = daglig_resultat.kategori_nr");
                query.AppendLine(" JOIN kategori ON kategori.kategori_nr = daglig_resultat.kategori_nr");
                // Joining ansatt_dato on both position and date gives exactly the schedule row for
                // the result's own day. ansatt_dato_mskjema is read from that row, and
                // FrameApprovalLevelConditionQuery later reads frav_overfort from it.
                query.AppendLine(" JOIN ansatt_dato ON ansatt_dato.ansatt_nr = daglig_resultat.ansatt_nr AND ansatt_dato.dato = daglig_resultat.dato");

                // Called before the WHERE keyword, so whatever it appends must be join text, not a
                // condition. It may also add parameters to parameterList.
                ExportHelper.AddWageGroupTvpIfNeeded(ansattNr, exportSetupCargo, manualExportCargo, parameterList, query, transaction);

                query.AppendLine("WHERE");
                // The parameter name is built with GetParameterName so it matches the parameter
                // created as "lonnsarttabellNr". The wage table number is therefore sent as a
                // value, not pasted into the SQL text.
                query.AppendLine(" (lonnart.lonnsarttabell_nr = " + DataHelper.GetParameterName("lonnsarttabellNr") + "  and lonnart.kategori_nr = kategori.kategori_nr) AND ");
                query.AppendLine(" (daglig_resultat.ansatt_nr= ansatt_dato.ansatt_nr and daglig_resultat.dato=ansatt_dato.dato) ");
                // Only rows with jobb_nr 0 are exported. A row must also have a non-zero result in
                // a unit its wage type exports. For example, a row with 0 hours, 1 day and
                // ExportResultOption 3 passes through the second branch. The same row with option
                // 1 matches neither branch and is dropped.
                query.AppendLine(" AND (daglig_resultat.jobb_nr = 0 AND ");
                query.AppendLine("((daglig_resultat.korrigert_resultat <> 0 AND lonnart.ExportResultOption in (1, 3, 4)) OR  ");
                query.AppendLine("(daglig_resultat.korrigert_resultat_dager <> 0 AND lonnart.ExportResultOption in (2, 3)))) ");
                query.AppendLine(" AND ep.deleted = 0");
                // Every condition appended after this starts with AND, so this fragment must come
                // right after the fixed conditions. The false argument picks the daglig_resultat
                // date-range version.
                query.AppendLine(" AND " + FrameMandatoryConditionQuery(false));

                // With NoSelection, no firm or department filter is added. The query then covers
                // all positions that the later position filter allows.
                if (exportSetupCargo.Selection != (int)ExportSetupSelectionEnum.NoSelection)
                {
                    string selectionCondition = FrameSelectionConditionQuery(ansattNr, exportSetupCargo, manualExportCargo, transaction);
                    query.AppendLine(selectionCondition);
                }

                // An approval level other than 0, 1 or 2 yields an empty string. In that case
                // neither the approval filter nor the frav_overfort filter is applied.
                query.AppendLine(FrameApprovalLevelConditionQuery(exportSetupCargo, false));
                // Called last among the WHERE filters because it appends to parameterList. The
                // array is taken from the list only after this call.
                string positionQuery = FramePositionQuery(ansattNr, exportSetupCargo, userId, parameterList);
                query.Append(positionQuery);

                // Execution failures are wrapped here with the setup ID in the message. The outer
                // catch below then handles the thrown exception like any other.
                try
                {
                    IDataParameter[] parameterArray = parameterList.ToArray();
                    string queryString = query.ToString();
                    reader = transaction == null ? dataHelper.ExecuteReader(CommandType.Text, queryString, parameterArray) : dataHelper.ExecuteReader(transaction, CommandType.Text, queryString, parameterArray);
                }
                catch (Exception ex)
                {
                    throw new CouldNotFetchDataException("Error occurred while getting the absence export data for setup with ID =" + exportSetupCargo.SetupId.ToString(), ex);
                }

                // The wrapper is built once around the open reader. Its properties are read after
                // each Read call inside the loop, so they take values from the current row.
                NonSickAbsenceExportReader nonSickAbsenceExportReader = new NonSickAbsenceExportReader(reader);

                while (reader.Read())
                {
                    // The row's single date is passed as both start and end, so each cargo covers
                    // exactly one day. MSchema is set separately because the constructor has no
                    // argument for it.
                    AbsenceExportCargo absenceExportCargo = new AbsenceExportCargo(nonSickAbsenceExportReader.ExternalPositionId, nonSickAbsenceExportReader.CorrelationId, nonSickAbsenceExportReader.PositionId, nonSickAbsenceExportReader.EmployeeWageNr, nonSickAbsenceExportReader.FirmId, nonSickAbsenceExportReader.DepartmentId, nonSickAbsenceExportReader.DepartmentAlfaId, nonSickAbsenceExportReader.Date,nonSickAbsenceExportReader.Date,nonSickAbsenceExportReader.Lonnart, nonSickAbsenceExportReader.CategoryType, nonSickAbsenceExportReader.ResultInHours, nonSickAbsenceExportReader.ResultInDays, nonSickAbsenceExportReader.JobCategoryId, nonSickAbsenceExportReader.EmployeePersonNumber, nonSickAbsenceExportReader.ExportResultOption, nonSickAbsenceExportReader.ExternalEmployeeId, nonSickAbsenceExportReader.Fravaerskode, nonSickAbsenceExportReader.EmployeeDateOfBirth)
                    {
                        MSchema = nonSickAbsenceExportReader.MSkjema
                    };

                    absenceExportCargoList.Add(absenceExportCargo);
                }

                // An empty result returns an empty list, not an exception. Only a
                // DataNotFoundException raised below this method passes through unchanged.
                Log.TraceExit(absenceExportCargoList);
                return absenceExportCargoList;
            }
            catch (DataNotFoundException)
            {
                throw;
            }
            catch (Exception ex)
            {
                // Any other failure, including a FormatException from parsing selection IDs, is
                // wrapped. The wrapper carries the setup ID and a resource name for the
                // user-facing message.
                CouldNotFetchDataException exc = new CouldNotFetchDataException("Error occurred while getting the absence export data for setup with ID =" + exportSetupCargo.SetupId.ToString(), ex)
                {
                    ResourceName = "WinTidFM_Generell_KlarteIkkeViseData"
                };
                throw exc;
            }
            finally
            {
                // Runs on success and on failure. The reader stays null when the query fails
                // before it opens, hence the null check.
                if (reader != null)
                {
                    reader.Close();
                }
            }
        }

        /// <summary>
        /// List the sick absences between the given start date and end date (inclusive) for all
        /// employees and for each day in that date range and the result associated along with that
        /// date.
        /// </summary>
        /// <param name="manualExportCargo">Holds start and end date of export.</param>
        /// <param name="exportSetupCargo">Holds couple of other filters.</param>
        /// <param name="transaction">Database transaction.</param>
        /// <returns>List of AbsenceExportCargo objects</returns>
        public List<AbsenceExportCargo> ListAbsenceDataForSickCodes(ManualExportCargo manualExportCargo, ExportSetupCargo exportSetupCargo, string userId, ITransactionHelper transaction)
        {
            // Passes -1 so no single-position filter is added and all matching positions are
            // exported.
            return ListAbsenceDataForSickCodes(-1, manualExportCargo, exportSetupCargo, userId, transaction);
        }

        /// <summary>
        /// List the sick absences between the given start date and end date (inclusive) for all
        /// employees and for each day in that date range and the result associated along with that
        /// date.
        /// </summary>
        /// <param name="ansattNr"> Employee position ID</param>
        /// <param name="manualExportCargo">Holds start and end date of export.</param>
        /// <param name="exportSetupCargo">Holds couple of other filters.</param>
        /// <param name="transaction">Database transaction.</param>
        /// <param name="userId">User ID. </param>
        /// <returns>List of AbsenceExportCargo objects</returns>
        public List<AbsenceExportCargo> ListAbsenceDataForSickCodes(long ansattNr, ManualExportCargo manualExportCargo, ExportSetupCargo exportSetupCargo, string userId, ITransactionHelper transaction)
        {
            Log.TraceEntry(ansattNr, manualExportCargo, exportSetupCargo, transaction);
            IDataReader reader = null;
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            StringBuilder query = new StringBuilder();
            List<AbsenceExportCargo> absenceExportCargoList = new List<AbsenceExportCargo>();

            // Only the two dates are needed here. The wage table number is fixed in the query text
            // rather than passed in.
            List<IDataParameter> parameterList = new List<IDataParameter>
            {
                DataHelper.GetParameter("Todate", DataHelper.DateTime2dbDateTimeFormat(manualExportCargo.Todate)),
                DataHelper.GetParameter("Fromdate", DataHelper.DateTime2dbDateTimeFormat(manualExportCargo.Fromdate)),
            };

            try
            {

                query.AppendLine("SELECT ");
                // Each row is one absence record with its own from and to dates. It is not split
                // into days.
                query.AppendLine(" ep.external_position_id, ep.position_correlation_id, ansatt_avvik.ansatt_nr as position_id, ep.salary_id as ansatt_lonnsnummer, ep.company_id as firma_nr, ep.position_category_id as stillingskategori_nr,");
                query.AppendLine(" ep.department_id as avdeling_nr, avdeling.avdeling_nr_alfa, ");
                query.AppendLine(" ansatt_avvik.avvik_fradato, ansatt_avvik.avvik_tildato, lonnart.lonnart,  ansatt_avvik.avvik_verdi, e.social_security_number as ansatt_person_nr, lonnart.ExportResultOption, e.external_employee_id, e.birth_date ");
                query.AppendLine(" FROM ansatt_avvik");
                query.AppendLine(" INNER JOIN employee_position ep ON ep.position_id       = ansatt_avvik.ansatt_nr");
                query.AppendLine(" INNER JOIN employee e ON e.employee_id = ep.employee_id");
                query.AppendLine(" INNER JOIN avdeling ON avdeling.avdeling_nr = ep.department_id");
                // avviks_nr is shifted by 1000 to meet the kategori_nr scale used by lonnart; for
                // example, avviks_nr 5 matches kategori_nr 1005. The wage table number is fixed in
                // the text, unlike the day-by-day query.
                query.AppendLine(" INNER JOIN lonnart ON lonnart.kategori_nr = ansatt_avvik.avviks_nr + 1000 AND lonnart.lonnsarttabell_nr = 760");
                // Joined on position only. Without the date condition on the WHERE line, each
                // absence would repeat once per ansatt_dato row of that position.
                query.AppendLine(" INNER JOIN ansatt_dato ON ansatt_dato.ansatt_nr = ansatt_avvik.ansatt_nr");

                ExportHelper.AddWageGroupTvpIfNeeded(ansattNr, exportSetupCargo, manualExportCargo, parameterList, query, transaction);

                // Picks the single ansatt_dato row on the absence's end date, capped at Todate.
                // For example, an absence ending on day 20 in a range ending on day 15 uses the
                // row for day 15. That row supplies the approval and frav_overfort values checked
                // later.
                query.AppendLine(@" WHERE (ansatt_dato.dato = CASE WHEN (ansatt_avvik.avvik_tildato > " + DataHelper.GetParameterName("Todate") + ") THEN " + DataHelper.GetParameterName("Todate") + " ELSE ansatt_avvik.avvik_tildato END ) ");

                // The true argument picks the overlap test on avvik_fradato and avvik_tildato
                // instead of a single day.
                query.AppendLine(" AND " + FrameMandatoryConditionQuery(true));
                query.AppendLine(" AND ep.deleted = 0");

                if (exportSetupCargo.Selection != (int)ExportSetupSelectionEnum.NoSelection)
                {
                    string selectionCondition = FrameSelectionConditionQuery(ansattNr, exportSetupCargo, manualExportCargo, transaction);
                    query.AppendLine(selectionCondition);
                }

                // The approval filter here checks ansatt_dato.ansatt_dato_godkjent on the row
                // chosen above. It does not check daglig_resultat.
                query.AppendLine(FrameApprovalLevelConditionQuery(exportSetupCargo, true));
                string positionQuery = FramePositionQuery(ansattNr, exportSetupCargo, userId, parameterList);
                query.Append(positionQuery);

                // Unlike the day-by-day method, execution errors here reach the outer catch
                // directly without an inner wrapper. The final exception is the same type either
                // way.
                string queryString = query.ToString();
                IDataParameter[] parameterArray = parameterList.ToArray();
                reader = transaction == null ? dataHelper.ExecuteReader(CommandType.Text, queryString, parameterArray) :
                                                dataHelper.ExecuteReader(transaction, CommandType.Text, queryString, parameterArray);

                SickAbsenceExportReader sickAbsenceExportReader = new SickAbsenceExportReader(reader);
                while (reader.Read())
                {
                    // Start and end dates come straight from the absence row and are not clipped
                    // to the export range. An absence overlapping the range edge is returned with
                    // its full span.
                    AbsenceExportCargo absenceExportCargo = new AbsenceExportCargo(sickAbsenceExportReader.ExternalPositionId, sickAbsenceExportReader.CorrelationId, sickAbsenceExportReader.PositionId, sickAbsenceExportReader.EmployeeWageNr, sickAbsenceExportReader.FirmId, sickAbsenceExportReader.DepartmentId, sickAbsenceExportReader.DepartmentAlfaId, sickAbsenceExportReader.StartDate, sickAbsenceExportReader.EndDate, sickAbsenceExportReader.Lonnart, sickAbsenceExportReader.Percentage, sickAbsenceExportReader.JobCategoryId, sickAbsenceExportReader.EmployeePersonNumber, sickAbsenceExportReader.ExportResultOption, sickAbsenceExportReader.ExternalEmployeeId, sickAbsenceExportReader.EmployeeDateOfBirth);
                    absenceExportCargoList.Add(absenceExportCargo);
                }

                Log.TraceExit(absenceExportCargoList);
                return absenceExportCargoList;
            }
            catch (DataNotFoundException)
            {
                throw;
            }
            catch (Exception ex)
            {
                CouldNotFetchDataException exc = new CouldNotFetchDataException("Error occurred while getting the absence export data for setup with ID =" + exportSetupCargo.SetupId.ToString(), ex)
                {
                    ResourceName = "WinTidFM_Generell_KlarteIkkeViseData"
                };
                throw exc;
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }
        }

        /// <summary>
        /// Passes -1 so no single-position filter is added.
        /// </summary>
        public List<AbsenceCalculationCargo> ListAbsenceCalculationDataForSickCodes(ManualExportCargo manualExportCargo, ExportSetupCargo exportSetupCargo, string userId, ITransactionHelper transaction)
        {
            return ListAbsenceCalculationDataForSickCodes(-1, manualExportCargo, exportSetupCargo, userId, transaction);
        }

        /// <summary>
        /// Returns one row per position and scheduled day in the range. Each row carries the
        /// schedule's skjema_arb_lengde, and only rows at or above the minArbLen threshold are
        /// kept.
        /// </summary>
        public List<AbsenceCalculationCargo> ListAbsenceCalculationDataForSickCodes(long ansattNr, ManualExportCargo manualExportCargo, ExportSetupCargo exportSetupCargo, string userId, ITransactionHelper transaction)
        {
            Log.TraceEntry(manualExportCargo, exportSetupCargo, transaction);
            IDataReader reader = null;
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();
            StringBuilder query = new StringBuilder();
            List<AbsenceCalculationCargo> absenceCalculationCargoList = new List<AbsenceCalculationCargo>();
            // Starts empty because the date and threshold parameters are added after the
            // wage-group hook and selection text are appended.
            List<IDataParameter> parameterList = new List<IDataParameter>();
            // Sent as a date parameter and compared with skjema_arb_lengde. Rows whose value is
            // below this threshold are dropped.
            DateTime minArbLen = new DateTime(2000, 1, 1);

            try
            {

                query.AppendLine(" SELECT ansatt_dato.ansatt_nr, ansatt_dato.dato, beregningsskjema.skjema_arb_lengde ");
                query.AppendLine(" FROM ansatt_dato ");
                query.AppendLine(" INNER JOIN employee_position ep ON ep.position_id = ansatt_dato.ansatt_nr");
                query.AppendLine(" INNER JOIN beregningsskjema ON beregningsskjema.skjema_nr = ansatt_dato.ansatt_dato_mskjema");

                ExportHelper.AddWageGroupTvpIfNeeded(ansattNr, exportSetupCargo, manualExportCargo, parameterList, query, transaction);

                // ep.deleted = 0 is the first WHERE condition. This lets the selection filter and
                // the date conditions that follow each start with AND.
                query.AppendLine(" WHERE ep.deleted = 0");

                if (exportSetupCargo.Selection != (int)ExportSetupSelectionEnum.NoSelection)
                {
                    string selectionCondition = FrameSelectionConditionQuery(ansattNr, exportSetupCargo, manualExportCargo, transaction);
                    query.AppendLine(selectionCondition);
                }
                // No mandatory-condition or approval filter is used here. Rows are limited only by
                // the scheduled date range, the work-length threshold, selection and position.
                query.AppendLine(" AND ( ansatt_dato.dato >= " + DataHelper.GetParameterName("Fromdate") + " ) AND  ( ansatt_dato.dato <= " + DataHelper.GetParameterName("Todate") + " ) AND  ");
                query.AppendLine(" ( beregningsskjema.skjema_arb_lengde >= " + DataHelper.GetParameterName("arbLen") + ")");
                parameterList.Add(DataHelper.GetParameter("Fromdate", DataHelper.DateTime2dbDateTimeFormat(manualExportCargo.Fromdate)));
                parameterList.Add(DataHelper.GetParameter("Todate", DataHelper.DateTime2dbDateTimeFormat(manualExportCargo.Todate)));
                parameterList.Add(DataHelper.GetParameter("arbLen", DataHelper.DateTime2dbDateTimeFormat(minArbLen)));

                string positionQuery = FramePositionQuery(ansattNr, exportSetupCargo, userId, parameterList);
                query.Append(positionQuery);

                // Sorted by position and then date, so each position's days come out together and
                // in order.
                query.AppendLine(" ORDER BY ansatt_dato.ansatt_nr, dato");
                string queryString = query.ToString();
                IDataParameter[] parameterArray = parameterList.ToArray();

                reader = transaction == null ? dataHelper.ExecuteReader(CommandType.Text, queryString, parameterArray) :
                                                dataHelper.ExecuteReader(transaction, CommandType.Text, queryString, parameterArray);

                AbsenceCalculationReader absenceCalculationReader = new AbsenceCalculationReader(reader);
                while (reader.Read())
                {
                    // Each row maps to one cargo holding the position, the day and the work
                    // length.
                    AbsenceCalculationCargo absenceCalculationCargo = new AbsenceCalculationCargo(absenceCalculationReader.AnsattNr, absenceCalculationReader.Dato, absenceCalculationReader.SkjemaArbLengde);
                    absenceCalculationCargoList.Add(absenceCalculationCargo);
                }

            }
            catch (DataNotFoundException)
            {
                throw;
            }
            catch (Exception ex)
            {
                CouldNotFetchDataException exc = new CouldNotFetchDataException("Error occurred while getting the absence export data for setup with ID =" + exportSetupCargo.SetupId.ToString(), ex)
                {
                    ResourceName = "WinTidFM_Generell_KlarteIkkeViseData"
                };
                throw exc;
            }
            finally
            {
                if (reader != null)
                {
                    reader.Close();
                }
            }

            // Tracing and the return sit after the try block. They run only when no exception
            // escaped, because every catch rethrows.
            Log.TraceExit(absenceCalculationCargoList);
            return absenceCalculationCargoList;
        }

        /// <summary>
        /// Frames the mandatory condition query.
        /// </summary>
        /// <param name="forAbsence">if set to <c>true</c> [for absence].</param>
        /// <returns>Sql conditions</returns>
        private string FrameMandatoryConditionQuery(bool forAbsence)
        {
            Log.TraceEntry();
            StringBuilder conditionBuilder = new StringBuilder();

            if (forAbsence)
            {
                // An absence is kept when it overlaps the export range, that is, it starts on or
                // before Todate and ends on or after Fromdate. The position must also overlap the
                // absence, with a NULL end date meaning open-ended. For example, an absence on
                // days 3 to 10 with a range of days 8 to 20 is kept.
                conditionBuilder.AppendLine(@"(
                    ansatt_avvik.avvik_fradato <= " + DataHelper.GetParameterName("Todate") + @"
                    AND ansatt_avvik.avvik_tildato >= " + DataHelper.GetParameterName("Fromdate") + @"
                    AND ep.position_start_date <= ansatt_avvik.avvik_tildato
                    AND (ep.position_end_date IS NULL OR ep.position_end_date >= ansatt_avvik.avvik_fradato)
                )");
            }
            else
            {
                // A day is kept when it lies within Fromdate and Todate inclusive. The position
                // must also be active on that day, with a NULL position end date counting as still
                // active.
                conditionBuilder.AppendLine(@"(
                    (daglig_resultat.dato >= " + DataHelper.GetParameterName("Fromdate") + @")
                    AND (daglig_resultat.dato <= " + DataHelper.GetParameterName("Todate") + @")
                    AND ep.position_start_date <= daglig_resultat.dato
                    AND (ep.position_end_date IS NULL OR ep.position_end_date >= daglig_resultat.dato)
                )");
            }

            Log.TraceExit(conditionBuilder);
            return conditionBuilder.ToString();
        }

        /// <summary>
        /// Frames the report selection criteria query.
        /// </summary>
        /// <param name="positionId">The position unique identifier.</param>
        /// <param name="exportSetupCargo">The export setup cargo.</param>
        /// <param name="manualExportCargo">The manual export cargo.</param>
        /// <param name="transaction">The transaction.</param>
        /// <returns>Sql condition</returns>
        private string FrameSelectionConditionQuery(long positionId, ExportSetupCargo exportSetupCargo, ManualExportCargo manualExportCargo, ITransactionHelper transaction)
        {
            // Each returned fragment starts with AND, so it can follow any earlier condition. The
            // selected IDs are parsed with int.Parse; a non-numeric ID throws, and the calling
            // method wraps that in CouldNotFetchDataException.
            switch ((ExportSetupSelectionEnum)exportSetupCargo.Selection)
            {
                case ExportSetupSelectionEnum.Firm:
                    return " AND (" + SQLHelper.ExpandInClause(" ep.company_id IN({0}) ", manualExportCargo.SelectionIdsList.Select(int.Parse)) + ")";
                case ExportSetupSelectionEnum.Department:
                // Department and alphanumeric department selections use the same filter on the
                // department id.
                case ExportSetupSelectionEnum.AlphaNumericDepartment:
                    return " AND (" + SQLHelper.ExpandInClause(" ep.department_id IN({0}) ", manualExportCargo.SelectionIdsList.Select(int.Parse)) + ")";
                // No condition is added here for wage-group selection.
                case ExportSetupSelectionEnum.WageGroup:
                    return string.Empty;
                default:
                    return string.Empty;
            }
        }

        /// <summary>
        /// Frames the approval level condition query.
        /// </summary>
        /// <param name="exportSetupCargo">The export setup cargo.</param>
        /// <param name="forAbsence">if set to <c>true</c> [for absence].</param>
        /// <returns>Sql conditions</returns>
        private string FrameApprovalLevelConditionQuery(ExportSetupCargo exportSetupCargo, bool forAbsence)
        {
            Log.TraceEntry(exportSetupCargo);
            StringBuilder conditionBuilder = new StringBuilder();

            if (forAbsence)
            {
                // All three levels also require frav_overfort to be 0 or NULL. Level 0 accepts any
                // godkjent value of 0 or more. Level 1 accepts only 2 to 5. Level 2 widens that
                // set with 1 and 7.
                if (exportSetupCargo.ApprovalLevel == 0)
                {
                    conditionBuilder.AppendLine(" AND (ansatt_dato.ansatt_dato_godkjent >=0 AND (ansatt_dato.frav_overfort=0 OR ansatt_dato.frav_overfort IS NULL)) ");
                }
                else if (exportSetupCargo.ApprovalLevel == 1)
                {
                    conditionBuilder.AppendLine(" AND (ansatt_dato.ansatt_dato_godkjent in (2,3,4,5) AND (ansatt_dato.frav_overfort=0 OR ansatt_dato.frav_overfort IS NULL)) ");
                }
                else if (exportSetupCargo.ApprovalLevel == 2)
                {
                    conditionBuilder.AppendLine(" AND (ansatt_dato.ansatt_dato_godkjent in (1,2,3,4,5,7) AND (ansatt_dato.frav_overfort=0 OR ansatt_dato.frav_overfort IS NULL)) ");
                }
            }
            else
            {
                // Same level rules as the sick-absence branch, but checked on
                // daglig_resultat_godkjent. The frav_overfort check still reads the ansatt_dato
                // row joined on the same day.
                if (exportSetupCargo.ApprovalLevel == 0)
                {
                    conditionBuilder.AppendLine(" AND (daglig_resultat.daglig_resultat_godkjent  >=0 AND (ansatt_dato.frav_overfort=0 OR ansatt_dato.frav_overfort IS NULL)) ");
                }
                else if (exportSetupCargo.ApprovalLevel == 1)
                {
                    conditionBuilder.AppendLine(" AND (daglig_resultat.daglig_resultat_godkjent  in (2,3,4,5) AND (ansatt_dato.frav_overfort=0 OR ansatt_dato.frav_overfort IS NULL)) ");
                }
                else if (exportSetupCargo.ApprovalLevel == 2)
                {
                    conditionBuilder.AppendLine(" AND (daglig_resultat.daglig_resultat_godkjent  in (1,2,3,4,5,7) AND (ansatt_dato.frav_overfort=0 OR ansatt_dato.frav_overfort IS NULL)) ");
                }
            }

            Log.TraceExit(conditionBuilder);
            return conditionBuilder.ToString();
        }

        /// <summary>
        /// Frames the position query.
        /// </summary>
        /// <param name="positionId">The position unique identifier.</param>
        /// <param name="exportSetupCargo">The export setup cargo.</param>
        /// <param name="userId">The user unique identifier.</param>
        /// <param name="parameterList">The parameter list.</param>
        /// <returns>Sql condition</returns>
        private string FramePositionQuery(long positionId, ExportSetupCargo exportSetupCargo, string userId, List<IDataParameter> parameterList)
        {
            Log.TraceEntry(positionId, exportSetupCargo);
            string positionQuery;
            // -1 is the marker used by the overloads for "all positions". Any other value limits
            // the query to that one position and adds its parameter to the shared list.
            if (positionId != -1)
            {
                parameterList.Add(DataHelper.GetParameter("positionId", positionId));
                positionQuery = " AND ep.position_id = " + DataHelper.GetParameterName("positionId") + " ";
            }
            else if (exportSetupCargo.AssignedEmployeesOnly && exportSetupCargo.Selection != (int)ExportSetupSelectionEnum.WageGroup)
            {
                parameterList.Add(DataHelper.GetUserIdParam("userId0", userId));
                string assignedEmployeesSubQuery = " ep.position_id IN(select position_id from position_assignments_calc(" + DataHelper.GetParameterName("userId0") + ")) ";
                positionQuery = " AND " + assignedEmployeesSubQuery + " ";
            }
            else
            {
                // With no position filter, the caller's query text is left unchanged by this step.
                positionQuery = string.Empty;
            }

            Log.TraceExit(positionQuery);
            return positionQuery;
        }
    }
}
