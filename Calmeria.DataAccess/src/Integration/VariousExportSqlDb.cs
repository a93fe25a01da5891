/*
 * Reads time results from the database for payroll-style exports and turns each result row into a
 * VariousExportCargo. Each public list method builds its SQL text in a StringBuilder, collects
 * matching parameters alongside it, runs the query with or without the given transaction, and
 * closes the reader in a finally block. The overloads without a position pass -1, which means no
 * single-position filter. Shared private Frame helpers supply the date and position-validity
 * condition, the selection, the approval level and the ordering. Per-period variants group and sum
 * results; cost center variants fold one row per level into one cargo and then merge matching
 * cargos.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using SupportLibrary.Logging;
using Calmeria.Cargo;
using Calmeria.Cargo.Felles;
using Calmeria.Cargo.Integration;
using Calmeria.Cargo.Integration.Export;
using Calmeria.Cargo.Jobb;
using SupportLibrary.Data;
using SupportLibrary.SupportLib;
using SupportLibrary.Exceptions;
using Calmeria.DataAccess.Felles;
using System.Linq;

namespace Calmeria.DataAccess.Integration
{
    /// <summary>
    /// The class handles variuos export database access.
    /// </summary>
    public class VariousExportSqlDb : AbstractDataAccess
    {
        /// <summary>
        /// One logger shared by every instance. Each method brackets its work with TraceEntry and
        /// TraceExit, and the exit call receives the list or SQL fragment being returned.
        /// </summary>
        private static readonly ITraceLog Log = LogHelper.GetTraceLogger(typeof(VariousExportSqlDb));

        /// <summary>
        /// The class holds no instance state, so the constructor only traces. Each query method
        /// creates its own data helper, SQL builder and result list on every call, so one instance
        /// can serve many calls.
        /// </summary>
        public VariousExportSqlDb()
        {
            Log.TraceEntry();

            Log.TraceExit();
        }

        /// <summary>
        /// Lists various exports. Makes shure that all the avgtid is collcted and returned. Adds one extra row if overlapping date range.
        /// </summary>
        /// <param name="manualExportCargo"></param>
        /// <param name="exportSetupCargo"></param>
        /// <param name="transaction">The transaction object.</param>
        /// <returns>The list of cargo objects.</returns>
        public List<VariousExportCargo> ListMusteringVariousExportDataPerDay(ManualExportCargo manualExportCargo, ExportSetupCargo exportSetupCargo, ITransactionHelper transaction)
        {
            // Passing -1 tells the overload that no single position is requested, so the position
            // join and the ansattNr parameter are not added to the query.
            return ListMusteringVariousExportDataPerDay(-1, manualExportCargo, exportSetupCargo, transaction);
        }

        /// <summary>
        /// Lists various exports. Makes shure that all the avgtid is collcted and returned. Adds one extra row if overlapping date range.
        /// </summary>
        /// <param name="ansattNr">The positionId.</param>
        /// <param name="manualExportCargo"></param>
        /// <param name="exportSetupCargo"></param>
        /// <param name="transaction">The transaction object.</param>
        /// <returns>The list of cargo objects.</returns>
        public List<VariousExportCargo> ListMusteringVariousExportDataPerDay(long ansattNr, ManualExportCargo manualExportCargo, ExportSetupCargo exportSetupCargo, ITransactionHelper transaction)
        {
            // Returns one cargo per matching daglig_resultat row, with no grouping. A position
            // with results on three days for one lonnart therefore yields three cargos. The period
            // bounds stored on each cargo come from manualExportCargo, not from the row.
            Log.TraceEntry(ansattNr, manualExportCargo, exportSetupCargo, transaction);
            // Declared before the try so the finally block can close it whichever step fails. It
            // stays null if building the text or ExecuteReader throws, and the null check then
            // skips Close.
            IDataReader reader = null;
            var dataHelper = DataHelper.GetDataHelperObject();
            var sqlQuery = new StringBuilder();
            // Returned as it is, so when no row matches the caller gets this empty list rather
            // than null.
            var lonnartCargoList = new List<VariousExportCargo>();

            try
            {
                // Each parameter added to this list must carry the same name as a placeholder
                // written into the query text through GetParameterName, whether here or inside a
                // helper.
                var sqlParameters = new List<IDataParameter>();

                sqlQuery.AppendLine(@"SELECT ");
                // The per-period variant selects the same columns under the same aliases, and both
                // are read through MusteringVariousExportReader. A column renamed or added here
                // usually needs the same change there.
                sqlQuery.AppendLine(@" ep.external_position_id, ep.position_correlation_id, daglig_resultat.ansatt_nr as position_id, ep.salary_id as ansatt_lonnsnummer, ep.position_category_id as stillingskategori_nr, ep.company_id as firma_nr, ");
                sqlQuery.AppendLine(@" ep.department_id as avdeling_nr, avdeling.avdeling_nr_alfa, daglig_resultat.dato, ");
                sqlQuery.AppendLine(@" lonnart.lonnart, daglig_resultat.korrigert_resultat, daglig_resultat.korrigert_resultat_dager, e.social_security_number as ansatt_person_nr, exportresultoption, ");
                sqlQuery.AppendLine(@" e.external_employee_id, aarskal.uke_nr, e.birth_date ");

                #region Sql statement
                // The inner joins to employee_position and employee drop result rows whose
                // position or employee row is missing.
                sqlQuery.AppendLine(@" FROM daglig_resultat ");
                sqlQuery.AppendLine(@" INNER JOIN employee_position ep ON daglig_resultat.ansatt_nr = ep.position_id ");
                sqlQuery.AppendLine(@" INNER JOIN employee e ON ep.employee_id = e.employee_id ");
                // The position join is a derived table built from the ansattNr parameter and
                // compared with daglig_resultat.ansatt_nr. It must therefore be appended after
                // daglig_resultat is in the FROM clause, as it is here.
                if (ansattNr != -1)
                {
                    sqlQuery.Append(FramePositionQuery(ansattNr, exportSetupCargo));
                    sqlParameters.Add(DataHelper.GetParameter("ansattNr", ansattNr));
                }
                // The Fromdate and Todate placeholders are written later by
                // FrameMandatoryConditionQuery under exactly these names. Both dates pass through
                // DateTime2dbDateTimeFormat before binding.
                sqlParameters.Add(DataHelper.GetParameter("Fromdate", DataHelper.DateTime2dbDateTimeFormat(manualExportCargo.Fromdate)));
                sqlParameters.Add(DataHelper.GetParameter("Todate", DataHelper.DateTime2dbDateTimeFormat(manualExportCargo.Todate)));
                sqlQuery.AppendLine(@" INNER JOIN avdeling ON ep.department_id = avdeling.avdeling_nr ");
                // Joining ansatt_dato on both position and date gives the per-day row that the OT
                // criteria and the approval level conditions below read. A result day without an
                // ansatt_dato row is dropped.
                sqlQuery.AppendLine(@" INNER JOIN ansatt_dato ON daglig_resultat.ansatt_nr= ansatt_dato.ansatt_nr and daglig_resultat.dato=ansatt_dato.dato ");
                // A category can be tied to several lonnart rows, one per wage table. The
                // lonnsarttabell_nr condition near the end narrows this to the table chosen for
                // the setup or for the position.
                sqlQuery.AppendLine(@" INNER JOIN lonnart ON daglig_resultat.kategori_nr = lonnart.kategori_nr");
                // This call receives both the builder and the parameter list, so it may add text
                // and parameters. It sits after the lonnart join and before WHERE, so any text it
                // appends falls among the joins.
                ExportHelper.AddWageGroupTvpIfNeeded(ansattNr, exportSetupCargo, manualExportCargo, sqlParameters, sqlQuery, transaction);
                // A left join, so result rows whose date is missing from aarskal are kept; uke_nr
                // is then null.
                sqlQuery.AppendLine(@" LEFT JOIN aarskal ON daglig_resultat.dato = aarskal.dato");
                sqlQuery.AppendLine(@" WHERE ");
                // jobb_nr = 0 limits this query to results not booked on a job or a cost center.
                // The cost center queries take jobb_nr below zero, and the production queries take
                // jobb_nr above zero.
                sqlQuery.AppendLine(@" daglig_resultat.jobb_nr = 0 AND ");
                // A row is kept when either the corrected result or the corrected day count is
                // non-zero. Rows that are zero in both never become export lines.
                sqlQuery.AppendLine(@"((daglig_resultat.korrigert_resultat <> 0 ) OR  ");
                sqlQuery.AppendLine(@"(daglig_resultat.korrigert_resultat_dager <> 0 )) ");
                sqlQuery.AppendLine(" AND ep.deleted = 0 ");
                // With OT criteria on, a lonnart row passes when its otCriteria equals the day's
                // last OT code in ansatt_dato, or when it is -1, which passes regardless of the
                // code.
                if (exportSetupCargo.UseOtCriteria)
                {
                    sqlQuery.AppendLine(@" AND (lonnart.otCriteria = ansatt_dato.ansatt_dato_siste_ot_kode OR lonnart.otCriteria = -1)");
                }
                // Adds the inclusive date range and the requirement that the position is active on
                // the result date. Its placeholders are the Fromdate and Todate parameters added
                // above.
                sqlQuery.AppendLine(@" AND " + FrameMandatoryConditionQuery());
                // Selection 0 skips the helper entirely. Other values go through its switch, which
                // returns an empty string for any value it does not handle.
                if (exportSetupCargo.Selection != 0)
                {
                    var selectSql = FrameSelectionConditionQuery(ansattNr, exportSetupCargo, manualExportCargo, transaction);
                    sqlQuery.AppendLine(selectSql);
                }
                // The helper returns an empty string when the approval level matches none of its
                // three handled levels. Approval and transfer state are then left unfiltered.
                sqlQuery.AppendLine(FrameApprovalLevelConditionQuery(exportSetupCargo));
                // With an explicit WageType, every position reads lonnart from that one table.
                // Otherwise each position uses its own salary_table_id, so positions on different
                // tables can map the same category to different lonnart codes.
                if (exportSetupCargo.WageType.HasValue)
                {
                    sqlQuery.AppendLine(" AND lonnart.lonnsarttabell_nr = " + DataHelper.GetParameterName("WageType") + " ");
                    sqlParameters.Add(DataHelper.GetParameter("WageType", exportSetupCargo.WageType));
                }
                else
                {
                    sqlQuery.AppendLine(" AND lonnart.lonnsarttabell_nr = ep.salary_table_id");
                }
                // The ORDER BY must stay the last clause, after every optional condition above has
                // been appended.
                sqlQuery.AppendLine(FrameOrderByClause(exportSetupCargo));
                #endregion Sql statement
                IDataParameter[] param = sqlParameters.ToArray();

                var query = sqlQuery.ToString();
                // Uses the caller's transaction when one is given, so the read joins that unit of
                // work. With null, the overload without a transaction is used instead.
                reader = transaction == null
                            ? dataHelper.ExecuteReader(CommandType.Text, query, param)
                            : dataHelper.ExecuteReader(transaction, CommandType.Text, query, param);

                // The wrapper is built once around the reader. Its properties are read after each
                // Read call, so they reflect the current row.
                var lonnartReader = new MusteringVariousExportReader(reader);

                // Each row becomes one cargo carrying the row's own date and week number, plus the
                // requested from and to dates.
                while (reader.Read())
                {
                    var lonnartCargo = new VariousExportCargo(lonnartReader.ExternalPositionId, lonnartReader.CorrelationId, lonnartReader.PositionId, lonnartReader.EmployeeWageNr, lonnartReader.FirmId,
                                                    lonnartReader.DepartmentId, lonnartReader.DepartmentAlfaId, lonnartReader.Date, manualExportCargo.Fromdate,
                                                    manualExportCargo.Todate, lonnartReader.WageType, lonnartReader.Result, lonnartReader.ResultInDays,
                                                    lonnartReader.JobCategoryId, lonnartReader.EmployeePersonNumber, lonnartReader.ExportResultOption, lonnartReader.ExternalEmployeeId,
                                                    lonnartReader.WeekNr, lonnartReader.EmployeeDateOfBirth);
                    lonnartCargoList.Add(lonnartCargo);
                }

                Log.TraceExit(lonnartCargoList);
                return lonnartCargoList;
            }
            catch (DataNotFoundException)
            {
                throw;
            }
            catch (Exception ex)
            {
                // Every other failure, including errors while building the query text or reading
                // rows, is wrapped in CouldNotFetchDataException. The wrapper carries the setup id
                // in its message and a resource name for the user message.
                var exception = new CouldNotFetchDataException("Error occurred while getting the various export data for setup with ID =" + exportSetupCargo.SetupId.ToString(), ex);
                exception.ResourceName = "WinTidFM_Generell_KlarteIkkeViseData";
                throw exception;
            }
            finally
            {
                // Runs on success and on every exception path, so the reader is closed before the
                // list is returned or the exception leaves the method.
                if (reader != null)
                {
                    reader.Close();
                }
            }
        }

        /// <summary>
        /// Lists various exports. Sums up all the avgtid incomplete period. Adds one result for incomplet period.
        /// </summary>
        /// <param name="manualExportCargo"></param>
        /// <param name="exportSetupCargo"></param>
        /// <param name="transaction">The transaction object.</param>
        /// <returns>The list of cargo objects.</returns>
        public List<VariousExportCargo> ListMusteringVariousExportDataPerPeriod(ManualExportCargo manualExportCargo, ExportSetupCargo exportSetupCargo, ITransactionHelper transaction)
        {
            // The -1 sentinel skips the single-position join, as in the per-day overload.
            return ListMusteringVariousExportDataPerPeriod(-1, manualExportCargo, exportSetupCargo, transaction);
        }

        /// <summary>
        /// Lists various exports. Sums up all the avgtid incomplete period. Adds one result for incomplet period.
        /// </summary>
        /// <param name="ansattNr">The positionId.</param>
        /// <param name="manualExportCargo"></param>
        /// <param name="exportSetupCargo"></param>
        /// <param name="transaction">The transaction object.</param>
        /// <returns>The list of cargo objects.</returns>
        public List<VariousExportCargo> ListMusteringVariousExportDataPerPeriod(long ansattNr, ManualExportCargo manualExportCargo, ExportSetupCargo exportSetupCargo, ITransactionHelper transaction)
        {
            // Returns one cargo per group of position fields, lonnart and employee fields, with
            // corrected result and days summed over every day in the range. Example: 7.5, 7.5 and
            // 3 on three days for one lonnart give one cargo with 18.
            Log.TraceEntry(ansattNr, manualExportCargo, exportSetupCargo, transaction);
            IDataReader reader = null;

            var dataHelper = DataHelper.GetDataHelperObject();
            var sqlQuery = new StringBuilder();
            var lonnartCargoList = new List<VariousExportCargo>();

            try
            {
                var sqlParameters = new List<IDataParameter>();

                sqlQuery.AppendLine(@"SELECT ");

                #region Sql statement
                sqlQuery.AppendLine(@" ep.external_position_id, ep.position_correlation_id, daglig_resultat.ansatt_nr as position_id, ep.salary_id as ansatt_lonnsnummer,ep.position_category_id as stillingskategori_nr,  ep.company_id as firma_nr,");
                sqlQuery.AppendLine(@" ep.department_id as avdeling_nr, avdeling.avdeling_nr_alfa, ");
                // getdate() fills the date column with the database server's current time. Every
                // period row therefore carries the run time instead of a result date.
                sqlQuery.AppendLine(@"getdate() dato, ");
                // NOTE We can not group by "daglig_resultat.dato" because the SELECT statement should be "design like a to-one but run like a to-many".
                // NOTE Use "to-one" when...
                // NOTE ..."Result" is calculated on the "days registered" and not from "date" in the registration. OT is accounted for based on the date in the registration.
                // NOTE ..."Result" is calculated on "DateDynamic" and "timereglings dato" and hence all days in the period.
                // NOTE    The first will generate one row for the period and the second will generate one row for each day in the period and some sort of grouping have to be used.
                // NOTE ..."Red.timer" should be exported for rest of days when employee is absent for initial days.
                sqlQuery.AppendLine(@" lonnart.lonnart, ");
                sqlQuery.AppendLine(@" SUM(daglig_resultat.korrigert_resultat) korrigert_resultat, SUM(daglig_resultat.korrigert_resultat_dager) korrigert_resultat_dager ,  e.social_security_number as ansatt_person_nr, exportresultoption, ");
                // uke_nr is returned as null because a grouped row spans several days. This keeps
                // the column set equal to the per-day query read by the same reader type.
                sqlQuery.AppendLine(@" e.external_employee_id, null AS uke_nr, e.birth_date ");

                // The joins and conditions from here through the wage table condition match the
                // per-day query, except that there is no aarskal join, since no week number is
                // needed. A change to one usually belongs in both.
                sqlQuery.AppendLine(@" FROM daglig_resultat ");
                sqlQuery.AppendLine(@" INNER JOIN employee_position ep ON daglig_resultat.ansatt_nr = ep.position_id ");
                sqlQuery.AppendLine(@" INNER JOIN employee e ON ep.employee_id = e.employee_id ");
                if (ansattNr != -1)
                {
                    sqlQuery.Append(FramePositionQuery(ansattNr, exportSetupCargo));
                    sqlParameters.Add(DataHelper.GetParameter("ansattNr", ansattNr));
                }
                sqlParameters.Add(DataHelper.GetParameter("Fromdate", DataHelper.DateTime2dbDateTimeFormat(manualExportCargo.Fromdate)));
                sqlParameters.Add(DataHelper.GetParameter("Todate", DataHelper.DateTime2dbDateTimeFormat(manualExportCargo.Todate)));
                sqlQuery.AppendLine(@" INNER JOIN avdeling ON ep.department_id = avdeling.avdeling_nr ");
                sqlQuery.AppendLine(@" INNER JOIN ansatt_dato ON daglig_resultat.ansatt_nr= ansatt_dato.ansatt_nr and daglig_resultat.dato=ansatt_dato.dato ");
                sqlQuery.AppendLine(@" INNER JOIN lonnart ON daglig_resultat.kategori_nr = lonnart.kategori_nr");
                ExportHelper.AddWageGroupTvpIfNeeded(ansattNr, exportSetupCargo, manualExportCargo, sqlParameters, sqlQuery, transaction);
                sqlQuery.AppendLine(@" WHERE ");
                sqlQuery.AppendLine(@" daglig_resultat.jobb_nr = 0 AND ");
                sqlQuery.AppendLine(@"((daglig_resultat.korrigert_resultat <> 0 ) OR  ");
                sqlQuery.AppendLine(@"(daglig_resultat.korrigert_resultat_dager <> 0 )) ");
                sqlQuery.AppendLine(" AND ep.deleted = 0 ");
                if (exportSetupCargo.UseOtCriteria)
                {
                    sqlQuery.AppendLine(@" AND (lonnart.otCriteria = ansatt_dato.ansatt_dato_siste_ot_kode OR lonnart.otCriteria = -1)");
                }
                sqlQuery.AppendLine(@" AND " + FrameMandatoryConditionQuery());
                if (exportSetupCargo.Selection != 0)
                {
                    var selectSql = FrameSelectionConditionQuery(ansattNr, exportSetupCargo, manualExportCargo, transaction);
                    sqlQuery.AppendLine(selectSql);
                }
                sqlQuery.AppendLine(FrameApprovalLevelConditionQuery(exportSetupCargo));
                if (exportSetupCargo.WageType.HasValue)
                {
                    sqlQuery.AppendLine(" AND lonnart.lonnsarttabell_nr = " + DataHelper.GetParameterName("WageType") + " ");
                    sqlParameters.Add(DataHelper.GetParameter("WageType", exportSetupCargo.WageType));
                }
                else
                {
                    sqlQuery.AppendLine(" AND lonnart.lonnsarttabell_nr = ep.salary_table_id");
                }

                #region Sub query
                // Every non-aggregated column of the select list appears here, except the
                // getdate() date and the null week number. A column added to the select list must
                // also be added here, or the database rejects the query. Two lonnart codes for one
                // position give two grouped rows.
                sqlQuery.AppendLine(" Group by ep.external_position_id, ep.position_correlation_id, daglig_resultat.ansatt_nr, ep.salary_id, ep.position_category_id, ep.company_id,");
                sqlQuery.AppendLine(" ep.department_id, avdeling.avdeling_nr_alfa, lonnart.lonnart, e.social_security_number, exportresultoption, e.external_employee_id, e.birth_date ");

                #endregion

                // Ordering by daglig_resultat.ansatt_nr is accepted on the grouped rows because
                // that column is part of the GROUP BY.
                sqlQuery.AppendLine(FrameOrderByClause(exportSetupCargo));
                #endregion Sql statement
                var query = sqlQuery.ToString();
                IDataParameter[] param = sqlParameters.ToArray();
                reader = transaction == null
                            ? dataHelper.ExecuteReader(CommandType.Text, query, param)
                            : dataHelper.ExecuteReader(transaction, CommandType.Text, query, param);

                var lonnartReader = new MusteringVariousExportReader(reader);

                while (reader.Read())
                {
                    var lonnartCargo = new VariousExportCargo(lonnartReader.ExternalPositionId, lonnartReader.CorrelationId, lonnartReader.PositionId, lonnartReader.EmployeeWageNr, lonnartReader.FirmId,
                                                    lonnartReader.DepartmentId, lonnartReader.DepartmentAlfaId, lonnartReader.Date, manualExportCargo.Fromdate,
                                                    manualExportCargo.Todate, lonnartReader.WageType, lonnartReader.Result, lonnartReader.ResultInDays,
                                                    lonnartReader.JobCategoryId, lonnartReader.EmployeePersonNumber, lonnartReader.ExportResultOption, lonnartReader.ExternalEmployeeId,
                                                    string.Empty, lonnartReader.EmployeeDateOfBirth);
                    lonnartCargoList.Add(lonnartCargo);
                }

                Log.TraceExit(lonnartCargoList);
                return lonnartCargoList;
            }
            catch (DataNotFoundException)
            {
                throw;
            }
            catch (Exception ex)
            {
                var exception = new CouldNotFetchDataException("Error occurred while getting the various export data for setup with ID =" + exportSetupCargo.SetupId.ToString(), ex);
                exception.ResourceName = "WinTidFM_Generell_KlarteIkkeViseData";
                throw exception;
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
        /// Lists various exports for cost center based calculations. Makes shure that all the avgtid is collcted and returned. Adds one extra row if overlapping date range.
        /// </summary>
        /// <param name="exportSetupCargo"></param>
        /// <param name="manualExportCargo"></param>
        /// <param name="maxCostCenterLevelDefined">The maximum number of cost center levels defined for a company.</param>
        /// <param name="transaction"></param>
        /// <returns></returns>
        public List<VariousExportCargo> ListCostCenterVariousExportDataPerDay(ManualExportCargo manualExportCargo, ExportSetupCargo exportSetupCargo, int maxCostCenterLevelDefined, ITransactionHelper transaction)
        {
            // The -1 sentinel skips the single-position join; every position passing the other
            // filters takes part.
            return ListCostCenterVariousExportDataPerDay(-1, manualExportCargo, exportSetupCargo, maxCostCenterLevelDefined, transaction);
        }

        /// <summary>
        /// Lists various exports for cost center based calculations. Makes shure that all the avgtid is collcted and returned. Adds one extra row if overlapping date range.
        /// </summary>
        /// <param name="ansattNr">The positionId.</param>
        /// <param name="exportSetupCargo"></param>
        /// <param name="manualExportCargo"></param>
        /// <param name="maxCostCenterLevelDefined">The maximum number of cost center levels defined for a company.</param>
        /// <param name="transaction"></param>
        /// <returns></returns>
        public List<VariousExportCargo> ListCostCenterVariousExportDataPerDay(long ansattNr, ManualExportCargo manualExportCargo, ExportSetupCargo exportSetupCargo, int maxCostCenterLevelDefined, ITransactionHelper transaction)
        {
            // Handles results booked on cost centers. Each result row joins to one ksted_verdier
            // row per cost center level. The read loop folds those rows into one cargo per cost
            // center, then merges cargos with compatible levels within each position, date and
            // lonnart group.
            Log.TraceEntry(ansattNr, manualExportCargo, exportSetupCargo, maxCostCenterLevelDefined, transaction);
            IDataReader reader = null;
            var dataHelper = DataHelper.GetDataHelperObject();
            var sqlQuery = new StringBuilder();
            var variousExportCargoList = new List<VariousExportCargo>();

            try
            {
                var sqlParameters = new List<IDataParameter>();

                sqlQuery.AppendLine(@"SELECT ");

                #region Sql statement

                sqlQuery.AppendLine(@" ep.external_position_id, ep.position_correlation_id, daglig_resultat.ansatt_nr as position_id, ep.salary_id as ansatt_lonnsnummer, ep.position_category_id as stillingskategori_nr, ep.company_id as firma_nr,");
                sqlQuery.AppendLine(@" ep.department_id as avdeling_nr, avdeling.avdeling_nr_alfa, daglig_resultat.dato, ");
                sqlQuery.AppendLine(@" lonnart.lonnart, daglig_resultat.korrigert_resultat, ");
                sqlQuery.AppendLine(@" ksted_verdier.ks_v_data_nr, ksted_verdier.ks_v_nivaa_nr, ksted_verdier.ks_v_ks_id, daglig_resultat.korrigert_resultat_dager, e.social_security_number as ansatt_person_nr, exportresultoption, ");
                sqlQuery.AppendLine(@" e.external_employee_id, aarskal.uke_nr, e.birth_date, ");

                // Holds the text compared with lonnsarttabell_nr inside the count subquery. It is
                // the wageTypeTableNr placeholder when the setup fixes a wage table, and the
                // position's salary_table_id column otherwise.
                string parameterWageTypeTvpSqlParameterName = DataHelper.GetParameterName("wageTypeTableNr") ?? "";
                if (exportSetupCargo.WageType.HasValue)
                {
                    sqlParameters.Add(DataHelper.GetParameter("wageTypeTableNr", exportSetupCargo.WageType));
                }
                else
                {
                    parameterWageTypeTvpSqlParameterName = "ep.salary_table_id";
                }

                // Counts lonnart rows with the same lonnart code in the chosen wage table, that
                // is, how many categories feed that code. Example: categories 7 and 8 mapped to
                // one code give 2, which makes the loop put each level-1 row in its own group.
                sqlQuery.AppendLine(@" (select count(*) from lonnart l where l.lonnart = lonnart.lonnart and l.lonnsarttabell_nr = " + parameterWageTypeTvpSqlParameterName + ") as category_count_for_wage_type ");

                sqlQuery.AppendLine(@" FROM daglig_resultat INNER JOIN employee_position ep ON daglig_resultat.ansatt_nr = ep.position_id");
                sqlQuery.AppendLine(@" INNER JOIN employee e ON ep.employee_id = e.employee_id ");
                if (ansattNr != -1)
                {
                    sqlQuery.Append(FramePositionQuery(ansattNr, exportSetupCargo));
                    sqlParameters.Add(DataHelper.GetParameter("ansattnr", ansattNr));
                }
                sqlQuery.AppendLine(@" INNER JOIN avdeling ON ep.department_id = avdeling.avdeling_nr ");
                sqlQuery.AppendLine(@" INNER JOIN ansatt_dato ON daglig_resultat.ansatt_nr= ansatt_dato.ansatt_nr and daglig_resultat.dato=ansatt_dato.dato ");
                sqlQuery.AppendLine(@" INNER JOIN lonnart ON daglig_resultat.kategori_nr = lonnart.kategori_nr");
                // firma supplies the cost center setup number of the position's company, and every
                // ksted_verdier row of that setup is joined. The conditions below keep only the
                // rows for the booked cost center.
                sqlQuery.AppendLine(@" INNER JOIN firma ON ep.company_id = firma.firma_nr");
                sqlQuery.AppendLine(@" INNER JOIN ksted_verdier ON firma.ks_oppsett_nr = ksted_verdier.ks_v_oppsett_nr");
                ExportHelper.AddWageGroupTvpIfNeeded(ansattNr, exportSetupCargo, manualExportCargo, sqlParameters, sqlQuery, transaction);
                sqlQuery.AppendLine(@" LEFT JOIN aarskal ON daglig_resultat.dato = aarskal.dato");
                // The constant-true condition lets every following condition start with AND,
                // whichever optional ones are added.
                sqlQuery.AppendLine(" WHERE 1 = 1");
                if (exportSetupCargo.UseOtCriteria)
                {
                    sqlQuery.AppendLine(@" AND (lonnart.otCriteria = ansatt_dato.ansatt_dato_siste_ot_kode OR lonnart.otCriteria = -1)");
                }
                // A negative jobb_nr marks a cost center booking, and its absolute value is the
                // ks_v_ks_id. Example: jobb_nr -42 matches the ksted_verdier rows with ks_v_ks_id
                // 42, one per level.
                sqlQuery.AppendLine(@" AND ( daglig_resultat.jobb_nr < 0 ) AND ");
                sqlQuery.AppendLine(@"( ksted_verdier.ks_v_ks_id = (daglig_resultat.jobb_nr * -1) ) AND  ");
                // Caps the returned levels at maxCostCenterLevelDefined. The trailing AND is
                // appended here because the fragment itself ends without one.
                sqlQuery.AppendLine(FrameCostCenterLevelConditionQuery(maxCostCenterLevelDefined) + " AND ");
                sqlQuery.AppendLine(@"((daglig_resultat.korrigert_resultat <> 0) OR ");
                sqlQuery.AppendLine(@"(daglig_resultat.korrigert_resultat_dager <> 0)) ");
                sqlQuery.AppendLine(" AND ep.deleted = 0 ");
                sqlQuery.AppendLine(@" AND " + FrameMandatoryConditionQuery());
                // The date parameters are added after the mandatory condition text that names
                // them; only the names need to match.
                sqlParameters.Add(DataHelper.GetParameter("Fromdate", DataHelper.DateTime2dbDateTimeFormat(manualExportCargo.Fromdate)));
                sqlParameters.Add(DataHelper.GetParameter("Todate", DataHelper.DateTime2dbDateTimeFormat(manualExportCargo.Todate)));
                if (exportSetupCargo.Selection != 0)
                {
                    var selectSql = FrameSelectionConditionQuery(ansattNr, exportSetupCargo, manualExportCargo, transaction);
                    sqlQuery.AppendLine(selectSql);
                }
                // The approval condition reads ansatt_dato, which is joined above on both position
                // and date.
                sqlQuery.AppendLine(FrameApprovalLevelConditionQuery(exportSetupCargo));

                if (exportSetupCargo.WageType.HasValue)
                {
                    sqlQuery.AppendLine(" AND lonnart.lonnsarttabell_nr = " + DataHelper.GetParameterName("wageType") + " ");
                    sqlParameters.Add(DataHelper.GetParameter("wageType", exportSetupCargo.WageType));
                }
                else
                {
                    sqlQuery.AppendLine(" AND lonnart.lonnsarttabell_nr = ep.salary_table_id");
                }

                sqlQuery.AppendLine(FrameOrderByClause(exportSetupCargo));

                #endregion Sql statement

                var query = sqlQuery.ToString();
                IDataParameter[] param = sqlParameters.ToArray();

                reader = transaction == null
                            ? dataHelper.ExecuteReader(CommandType.Text, query, param)
                            : dataHelper.ExecuteReader(transaction, CommandType.Text, query, param);

                // A separate reader type is used because these rows also carry the cost center id,
                // level, job id and category count.
                var lonnartReader = new CostCenterVariousExportReader(reader);

                //Since we use joins, the received records should be converted into Salaryexport object and also the joins
                // should be adjusted to avoid multiple array objecs build for sorting jobs.
                bool isFirstRecord = true;

                // The cargo being filled. It is pushed into the group when the next cost center
                // starts, and added with the group flush when a boundary is hit.
                VariousExportCargo lonnartCargo = null;

                // These start values differ from a first row's values, so the first row read opens
                // a group, unless its position id equals long.MinValue.
                string lastWageTypePerPositionId = string.Empty;
                DateTime dateTimeLastWageTypePerPositionId = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
                long lastPositionId = long.MinValue;
                // Gathers the cargos of the current group, one per cost center, before they are
                // merged and copied to the result.
                List<VariousExportCargo> lonnartArraySort = new List<VariousExportCargo>();

                // Int32.MinValue makes the first row of each group create a new cargo.
                int lastCostCenterJobId = Int32.MinValue;
                while (reader.Read())
                {
                    // Converted so the row date can be compared exactly with the date that opened
                    // the current group.
                    DateTime dateTimeCurrentWageTypePerPositionId = Convert.ToDateTime(lonnartReader.Date);
                    // True only for level-1 rows whose lonnart code is fed by more than one
                    // category. Such a row opens a new group, so cargos coming from different
                    // categories are never merged together.
                    bool hasMultipleCategories = lonnartReader.CategoryCountForWageType > 1 && lonnartReader.CostCenterLevel == 1;
                    // A new group starts when the position, the date or the lonnart code differs
                    // from the previous row, or for a level-1 row of a multi-category code.
                    if (lastPositionId != Convert.ToInt64(lonnartReader.PositionId)
                            || DateTime.Compare(dateTimeLastWageTypePerPositionId, dateTimeCurrentWageTypePerPositionId) != 0
                            || lastWageTypePerPositionId != lonnartReader.WageType // If next wage type is NOT the same as previous one
                            || hasMultipleCategories) //If current row has more then one category mapped to wage. This categories should be exported in seperate rows.
                    {
                        //Moving lonnartCargoList array object elements to a new array, after having finished with the joining activity.
                        if (lonnartCargo != null)
                        {
                            lonnartArraySort.Add(lonnartCargo);
                            if (lonnartArraySort.Count > 0)
                            {
                                lonnartArraySort = JoinRecordsBasedonCostCenterLevels(lonnartArraySort, maxCostCenterLevelDefined);
                                variousExportCargoList.AddRange(lonnartArraySort);
                            }
                        }

                        // Initiallizing new array.
                        lonnartArraySort = new List<VariousExportCargo>();

                        lastPositionId = Convert.ToInt64(lonnartReader.PositionId);
                        dateTimeLastWageTypePerPositionId = dateTimeCurrentWageTypePerPositionId;
                        lastWageTypePerPositionId = lonnartReader.WageType;
                        // Resetting the cost center id forces the first row of the new group to
                        // create a new cargo. This holds even when its cost center equals the last
                        // one of the previous group.
                        lastCostCenterJobId = Int32.MinValue;

                        isFirstRecord = true;
                    }

                    //When we read a next ksted for the same PostionID construct the Parent Cargo object for that Position. This is for keeping
                    //track of the incompatible ksteds
                    if (lastCostCenterJobId != Convert.ToInt64(lonnartReader.CostCenterJobId))
                    {
                        // Pushes the finished cargo before replacing it. This is skipped for the
                        // first cost center of a group, whose predecessor was already flushed.
                        if (!isFirstRecord)
                            lonnartArraySort.Add(lonnartCargo);

                        // The first row of a cost center creates the cargo and passes its
                        // CostCenterId to the constructor. Rows for further levels fill
                        // CostCenterLevel2 to 5 below.
                        lonnartCargo = new VariousExportCargo(lonnartReader.ExternalPositionId, lonnartReader.CorrelationId, lonnartReader.PositionId, lonnartReader.EmployeeWageNr, lonnartReader.FirmID,
                                                            lonnartReader.DepartmentID, lonnartReader.DepartmentAlfaID, lonnartReader.Date, manualExportCargo.Fromdate,
                                                            manualExportCargo.Todate, lonnartReader.WageType, lonnartReader.Result, lonnartReader.CostCenterId, lonnartReader.ResultInDays,
                                                            lonnartReader.JobCategoryId, lonnartReader.EmployeePersonNumber, lonnartReader.ExportResultOption, lonnartReader.ExternalEmployeeId,
                                                            lonnartReader.WeekNr, lonnartReader.EmployeeDateOfBirth);
                        isFirstRecord = false;
                        // Convert.ToInt32 throws OverflowException for a CostCenterJobId outside
                        // the Int32 range, so ids must fit in an int.
                        lastCostCenterJobId = Convert.ToInt32(lonnartReader.CostCenterJobId);
                    }
                    else
                    {
                        // Reached only when a row repeats the current cost center id. In that case
                        // a cargo already exists unless the id equals the Int32.MinValue start
                        // value.
                        if (lonnartCargo == null)
                            throw new InvalidOperationException("Cargo not initialized properly");

                        // Level rows 2 to 5 set the matching property; a further row of any other
                        // level adds nothing. Example: levels 1, 2 and 3 of cost center 42 give
                        // one cargo with CostCenterLevel2 and CostCenterLevel3 set.
                        if (lonnartReader.CostCenterLevel == 2)
                        {
                            lonnartCargo.CostCenterLevel2 = lonnartReader.CostCenterId;
                        }
                        else if (lonnartReader.CostCenterLevel == 3)
                        {
                            lonnartCargo.CostCenterLevel3 = lonnartReader.CostCenterId;
                        }
                        else if (lonnartReader.CostCenterLevel == 4)
                        {
                            lonnartCargo.CostCenterLevel4 = lonnartReader.CostCenterId;
                        }
                        else if (lonnartReader.CostCenterLevel == 5)
                        {
                            lonnartCargo.CostCenterLevel5 = lonnartReader.CostCenterId;
                        }
                    }
                }

                // On last read we must add last record to list. All others records are added in the if above.
                if (lonnartCargo != null)
                {
                    lonnartArraySort.Add(lonnartCargo);
                    if (lonnartArraySort.Count > 0)
                    {
                        lonnartArraySort = JoinRecordsBasedonCostCenterLevels(lonnartArraySort, maxCostCenterLevelDefined);
                        variousExportCargoList.AddRange(lonnartArraySort);
                    }
                }

                Log.TraceExit(variousExportCargoList);
                return variousExportCargoList;
            }
            finally
            {
                // There is no catch block, so query and conversion errors reach the caller as
                // thrown, not wrapped, after the reader is closed here.
                if (reader != null)
                {
                    reader.Close();
                }
            }
        }

        /// <summary>
        /// Lists various exports for cost center based calculations. Sums up all the avgtid incomplete period. Adds one result for incomplet period.
        /// </summary>
        /// <param name="exportSetupCargo"></param>
        /// <param name="manualExportCargo"></param>
        /// <param name="maxCostCenterLevelDefined">The maximum number of cost center levels defined for a company.</param>
        /// <param name="transaction"></param>
        /// <returns></returns>
        public List<VariousExportCargo> ListCostCenterVariousExportDataPerPeriod(ManualExportCargo manualExportCargo, ExportSetupCargo exportSetupCargo, int maxCostCenterLevelDefined, ITransactionHelper transaction)
        {
            // The -1 sentinel skips the single-position join, as in the per-day cost center
            // overload.
            return ListCostCenterVariousExportDataPerPeriod(-1, manualExportCargo, exportSetupCargo, maxCostCenterLevelDefined, transaction);
        }

        /// <summary>
        /// Lists various exports for cost center based calculations. Sums up all the avgtid incomplete period. Adds one result for incomplet period.
        /// </summary>
        /// <param name="ansattNr">The positionId.</param>
        /// <param name="exportSetupCargo"></param>
        /// <param name="manualExportCargo"></param>
        /// <param name="maxCostCenterLevelDefined">The maximum number of cost center levels defined for a company.</param>
        /// <param name="transaction"></param>
        /// <returns></returns>
        public List<VariousExportCargo> ListCostCenterVariousExportDataPerPeriod(long ansattNr, ManualExportCargo manualExportCargo, ExportSetupCargo exportSetupCargo, int maxCostCenterLevelDefined, ITransactionHelper transaction)
        {
            // Works like the per-day cost center method, but results are summed over the range per
            // position fields, lonnart and cost center level row. Grouping in the loop uses only
            // position and lonnart, since every row carries the same getdate() date.
            Log.TraceEntry(ansattNr, manualExportCargo, exportSetupCargo, maxCostCenterLevelDefined, transaction);
            IDataReader reader = null;
            var dataHelper = DataHelper.GetDataHelperObject();
            var sqlQuery = new StringBuilder();
            var variousExportCargoList = new List<VariousExportCargo>();

            try
            {
                var sqlParameters = new List<IDataParameter>();

                #region Sql statement
                // NOTE We can not group by "daglig_resultat.dato" because the SELECT statement should be "design like a to-one but run like a to-many".
                // NOTE Use "to-one" when...
                // NOTE ..."Result" is calculated on the "days registered" and not from "date" in the registration. OT is accounted for based on the date in the registration.
                // NOTE ..."Result" is calculated on "DateDynamic" and "timereglings dato" and hence all days in the period.
                // NOTE    The first will generate one row for the period and the second will generate one row for each day in the period and some sort of grouping have to be used.
                // NOTE ..."Red.timer" should be exported for rest of days when employee is absent for initial days.
                sqlQuery.AppendLine(@"SELECT ");
                sqlQuery.AppendLine(@" ep.external_position_id, ep.position_correlation_id, daglig_resultat.ansatt_nr as position_id, ep.salary_id as ansatt_lonnsnummer, ep.position_category_id as stillingskategori_nr,  ep.company_id as firma_nr,");
                sqlQuery.AppendLine(@" ep.department_id as avdeling_nr, avdeling.avdeling_nr_alfa, ");
                // getdate() gives every row the run time, which is why the read loop below does
                // not compare dates.
                sqlQuery.AppendLine(@"getdate() dato, ");
                sqlQuery.AppendLine(@" lonnart.lonnart, sum(daglig_resultat.korrigert_resultat) korrigert_resultat, ");
                sqlQuery.AppendLine(@" ksted_verdier.ks_v_data_nr, ksted_verdier.ks_v_nivaa_nr, ksted_verdier.ks_v_ks_id, sum(daglig_resultat.korrigert_resultat_dager) korrigert_resultat_dager, e.social_security_number as ansatt_person_nr, exportresultoption, ");
                // category_count_for_wage_type is selected as NULL so the column set matches the
                // per-day query. The loop here never reads it.
                sqlQuery.AppendLine(@" e.external_employee_id, null AS uke_nr, e.birth_date, NULL as category_count_for_wage_type");

                sqlQuery.AppendLine(@" FROM daglig_resultat INNER JOIN employee_position ep ON daglig_resultat.ansatt_nr = ep.position_id");
                sqlQuery.AppendLine(@" INNER JOIN employee e ON ep.employee_id = e.employee_id ");
                if (ansattNr != -1)
                {
                    sqlQuery.Append(FramePositionQuery(ansattNr, exportSetupCargo));
                    sqlParameters.Add(DataHelper.GetParameter("ansattNr", ansattNr));
                }
                sqlQuery.AppendLine(@" INNER JOIN avdeling ON ep.department_id = avdeling.avdeling_nr ");
                sqlQuery.AppendLine(@" INNER JOIN ansatt_dato ON daglig_resultat.ansatt_nr= ansatt_dato.ansatt_nr and daglig_resultat.dato=ansatt_dato.dato ");
                sqlQuery.AppendLine(@" INNER JOIN lonnart ON daglig_resultat.kategori_nr = lonnart.kategori_nr");
                sqlQuery.AppendLine(@" INNER JOIN firma ON ep.company_id = firma.firma_nr");
                sqlQuery.AppendLine(@" INNER JOIN ksted_verdier ON firma.ks_oppsett_nr = ksted_verdier.ks_v_oppsett_nr");
                ExportHelper.AddWageGroupTvpIfNeeded(ansattNr, exportSetupCargo, manualExportCargo, sqlParameters, sqlQuery, transaction);
                sqlQuery.AppendLine(" WHERE 1 = 1");
                if (exportSetupCargo.UseOtCriteria)
                {
                    sqlQuery.AppendLine(@" AND (lonnart.otCriteria = ansatt_dato.ansatt_dato_siste_ot_kode OR lonnart.otCriteria = -1)");
                }
                sqlQuery.AppendLine(@" AND ( daglig_resultat.jobb_nr < 0 ) AND   ");
                sqlQuery.AppendLine(@"( ksted_verdier.ks_v_ks_id = (daglig_resultat.jobb_nr * -1) ) AND  ");
                sqlQuery.AppendLine(FrameCostCenterLevelConditionQuery(maxCostCenterLevelDefined) + " AND ");
                sqlQuery.AppendLine(@"((daglig_resultat.korrigert_resultat <> 0 ) OR ");
                sqlQuery.AppendLine(@"(daglig_resultat.korrigert_resultat_dager <> 0 )) ");

                sqlQuery.AppendLine(" AND ep.deleted = 0 ");
                sqlQuery.AppendLine(@" AND " + FrameMandatoryConditionQuery());
                sqlParameters.Add(DataHelper.GetParameter("Fromdate", DataHelper.DateTime2dbDateTimeFormat(manualExportCargo.Fromdate)));
                sqlParameters.Add(DataHelper.GetParameter("Todate", DataHelper.DateTime2dbDateTimeFormat(manualExportCargo.Todate)));
                if (exportSetupCargo.Selection != 0)
                {
                    var selectSql = FrameSelectionConditionQuery(ansattNr, exportSetupCargo, manualExportCargo, transaction);
                    sqlQuery.AppendLine(selectSql);
                }
                sqlQuery.AppendLine(FrameApprovalLevelConditionQuery(exportSetupCargo));
                if (exportSetupCargo.WageType.HasValue)
                {
                    sqlQuery.AppendLine(" AND lonnart.lonnsarttabell_nr = " + DataHelper.GetParameterName("WageType") + " ");
                    sqlParameters.Add(DataHelper.GetParameter("WageType", exportSetupCargo.WageType));
                }
                else
                {
                    sqlQuery.AppendLine(" AND lonnart.lonnsarttabell_nr = ep.salary_table_id");
                }

                #region Sub query
                // The GROUP BY includes every selected ksted_verdier column, so sums stay separate
                // per cost center and level. Each summed level row then feeds the same fold loop
                // as the per-day variant.
                sqlQuery.AppendLine(" Group by ep.external_position_id, ep.position_correlation_id, daglig_resultat.ansatt_nr, ep.salary_id , ep.position_category_id,  ep.company_id,");
                sqlQuery.AppendLine(" ep.department_id, avdeling.avdeling_nr_alfa,  lonnart.lonnart,  ksted_verdier.ks_v_data_nr, ");
                sqlQuery.AppendLine(@" ksted_verdier.ks_v_nivaa_nr, ksted_verdier.ks_v_ks_id, e.social_security_number, exportresultoption, ");
                sqlQuery.AppendLine(@" e.external_employee_id, e.birth_date ");
                #endregion

                // For cost center setups, the order keeps all level rows of one cost center
                // together in level order, which the fold loop below needs.
                sqlQuery.AppendLine(FrameOrderByClause(exportSetupCargo));

                #endregion Sql statement

                var query = sqlQuery.ToString();
                IDataParameter[] param = sqlParameters.ToArray();

                reader = transaction == null
                            ? dataHelper.ExecuteReader(CommandType.Text, query, param)
                            : dataHelper.ExecuteReader(transaction, CommandType.Text, query, param);

                var lonnartReader = new CostCenterVariousExportReader(reader);

                //Since we use joins, the received records should be converted into Salaryexport object and also the joins
                // should be adjusted to avoid multiple array objecs build for sorting jobs.
                bool isFirstRecord = true;

                VariousExportCargo lonnartCargo = null;

                string lastWageTypePerPositionId = string.Empty;
                long lastPositionId = long.MinValue;
                List<VariousExportCargo> lonnartArraySort = new List<VariousExportCargo>();

                int lastCostCenterJobId = Int32.MinValue;
                while (reader.Read())
                {
                    // A group here is one position and one lonnart code. There is no
                    // multi-category split, so all cost centers of that pair are merged together.
                    if (lastPositionId != Convert.ToInt64(lonnartReader.PositionId) || lastWageTypePerPositionId != lonnartReader.WageType) // If next wage type is NOT the same as previous one
                    {
                        //Moving lonnartCargoList array object elements to a new array, after having finished with the joining activity.
                        if (lonnartCargo != null)
                        {
                            lonnartArraySort.Add(lonnartCargo);
                            if (lonnartArraySort.Count > 0)
                            {
                                lonnartArraySort = JoinRecordsBasedonCostCenterLevels(lonnartArraySort, maxCostCenterLevelDefined);
                                variousExportCargoList.AddRange(lonnartArraySort);
                            }
                        }

                        // Initiallizing new array.
                        lonnartArraySort = new List<VariousExportCargo>();

                        lastPositionId = Convert.ToInt64(lonnartReader.PositionId);
                        lastWageTypePerPositionId = lonnartReader.WageType;
                        // Resetting forces the first row of the new group to start a new cargo,
                        // even when the cost center id repeats.
                        lastCostCenterJobId = Int32.MinValue;

                        isFirstRecord = true;
                    }

                    //When we read a next ksted for the same PostionID construct the Parent Cargo object for that Position. This is for keeping
                    //track of the incompatible ksteds
                    if (lastCostCenterJobId != Convert.ToInt64(lonnartReader.CostCenterJobId))
                    {
                        if (!isFirstRecord)
                            lonnartArraySort.Add(lonnartCargo);

                        lonnartCargo = new VariousExportCargo(lonnartReader.ExternalPositionId, lonnartReader.CorrelationId, lonnartReader.PositionId, lonnartReader.EmployeeWageNr, lonnartReader.FirmID,
                                                        lonnartReader.DepartmentID, lonnartReader.DepartmentAlfaID, lonnartReader.Date, manualExportCargo.Fromdate,
                                                        manualExportCargo.Todate, lonnartReader.WageType, lonnartReader.Result, lonnartReader.CostCenterId, lonnartReader.ResultInDays,
                                                        lonnartReader.JobCategoryId, lonnartReader.EmployeePersonNumber, lonnartReader.ExportResultOption, lonnartReader.ExternalEmployeeId,
                                                        string.Empty, lonnartReader.EmployeeDateOfBirth);
                        isFirstRecord = false;
                        lastCostCenterJobId = Convert.ToInt32(lonnartReader.CostCenterJobId);
                        // continue skips the level assignments for the row that just created the
                        // cargo.
                        continue;
                    }
                    else if (lonnartReader.CostCenterLevel == 2)
                    {
                        lonnartCargo.CostCenterLevel2 = lonnartReader.CostCenterId;
                    }
                    else if (lonnartReader.CostCenterLevel == 3)
                    {
                        lonnartCargo.CostCenterLevel3 = lonnartReader.CostCenterId;
                    }
                    else if (lonnartReader.CostCenterLevel == 4)
                    {
                        lonnartCargo.CostCenterLevel4 = lonnartReader.CostCenterId;
                    }
                    else if (lonnartReader.CostCenterLevel == 5)
                    {
                        lonnartCargo.CostCenterLevel5 = lonnartReader.CostCenterId;
                    }
                }

                // On last read we must add last record to list. All others records are added in the if above.
                if (lonnartCargo != null)
                {
                    lonnartArraySort.Add(lonnartCargo);
                    if (lonnartArraySort.Count > 0)
                    {
                        lonnartArraySort = JoinRecordsBasedonCostCenterLevels(lonnartArraySort, maxCostCenterLevelDefined);
                        variousExportCargoList.AddRange(lonnartArraySort);
                    }
                }

                Log.TraceExit(variousExportCargoList);
                return variousExportCargoList;
            }
            finally
            {
                // Without a catch block, failures reach the caller unwrapped after the reader is
                // closed here.
                if (reader != null)
                {
                    reader.Close();
                }
            }
        }

        /// <summary>
        /// List the various exports for the production.
        /// </summary>
        /// <param name="manualExportCargo"></param>
        /// <param name="exportSetupCargo"></param>
        /// <param name="transaction"></param>
        /// <returns></returns>
        public List<VariousExportCargo> ListProductionVariousExportDataPerDay(ManualExportCargo manualExportCargo, ExportSetupCargo exportSetupCargo, ITransactionHelper transaction)
        {
            // The -1 sentinel skips the single-position join, so the query runs over all positions
            // that pass the other filters.
            return ListProductionVariousExportDataPerDay(-1, manualExportCargo, exportSetupCargo, transaction);
        }

        /// <summary>
        /// List the various exports for the production.
        /// </summary>
        /// <param name="ansattNr">positionId.</param>
        /// <param name="manualExportCargo"></param>
        /// <param name="exportSetupCargo"></param>
        /// <param name="transaction"></param>
        /// <returns></returns>
        public List<VariousExportCargo> ListProductionVariousExportDataPerDay(long ansattNr, ManualExportCargo manualExportCargo, ExportSetupCargo exportSetupCargo, ITransactionHelper transaction)
        {
            // Reads results booked on jobs, those with jobb_nr above zero. It returns one cargo
            // per row, with the job's pfelt values and the day's stamp totals for antall and vrak.
            Log.TraceEntry(ansattNr, manualExportCargo, exportSetupCargo, transaction);
            IDataReader reader = null;
            var dataHelper = DataHelper.GetDataHelperObject();
            var sqlQuery = new StringBuilder();
            var lonnartCargoList = new List<VariousExportCargo>();

            try
            {
                var sqlParameters = new List<IDataParameter>();

                #region Sql Statement

                sqlQuery.AppendLine(@"SELECT ");
                sqlQuery.AppendLine(@"ep.external_position_id, ep.position_correlation_id, daglig_resultat.ansatt_nr as position_id, ep.salary_id as ansatt_lonnsnummer, ep.company_id as firma_nr, ");
                sqlQuery.AppendLine(@"ep.department_id as avdeling_nr, avdeling.avdeling_nr_alfa, daglig_resultat.dato, lonnart.lonnart, ");
                sqlQuery.AppendLine(@"daglig_resultat.korrigert_resultat, daglig_resultat.korrigert_resultat_dager, ");
                sqlQuery.AppendLine(@"daglig_resultat.jobb_nr, jobb.pfelt1_nr, jobb.pfelt2_nr, jobb.pfelt3_nr,jobb.pfelt4_nr, jobb.pfelt5_nr, ep.position_category_id as stillingskategori_nr, e.social_security_number as ansatt_person_nr, exportresultoption, daglig_resultat.FakturaTekst, ");
                sqlQuery.AppendLine(@"temp.antall, temp.vrak ");
                sqlQuery.AppendLine(@",e.external_employee_id, aarskal.uke_nr, e.birth_date ");
                // The query starts from employee_position and joins daglig_resultat afterwards.
                // The position join below therefore comes after that join, since it references
                // daglig_resultat.
                sqlQuery.AppendLine(@" FROM employee_position ep INNER JOIN employee e ON ep.employee_id = e.employee_id ");

                sqlQuery.AppendLine(@" INNER JOIN avdeling ON ep.department_id = avdeling.avdeling_nr ");
                sqlQuery.AppendLine(@" INNER JOIN daglig_resultat ON ep.position_id = daglig_resultat.ansatt_nr ");

                if (ansattNr != -1)
                {
                    sqlQuery.Append(FramePositionQuery(ansattNr, exportSetupCargo));
                    sqlParameters.Add(DataHelper.GetParameter("ansattNr", ansattNr));
                }

                // The kategori join sits between daglig_resultat and lonnart. A row whose category
                // is missing from kategori is dropped.
                sqlQuery.AppendLine(@" INNER JOIN kategori ON kategori.kategori_nr = daglig_resultat.kategori_nr ");
                sqlQuery.AppendLine(@" INNER JOIN lonnart ON kategori.kategori_nr = lonnart.kategori_nr ");
                sqlQuery.AppendLine(@" INNER JOIN ansatt_dato ON daglig_resultat.ansatt_nr = ansatt_dato.ansatt_nr AND daglig_resultat.dato = ansatt_dato.dato ");

                // The jobb join supplies the pfelt columns used by the optional pfield filter.
                // Rows whose job number has no jobb row are dropped.
                sqlQuery.AppendLine(@" INNER JOIN jobb ON daglig_resultat.jobb_nr = jobb.jobb_nr ");
                ExportHelper.AddWageGroupTvpIfNeeded(ansattNr, exportSetupCargo, manualExportCargo, sqlParameters, sqlQuery, transaction);

                sqlQuery.AppendLine(@" LEFT JOIN ");
                // The subquery sums stemp_par_res_antall and stemp_par_res_vrak per position and
                // day. dato is converted to a yyyymmdd string so that stamps at different times on
                // one day fall into one group.
                sqlQuery.AppendLine(@"(SELECT ansatt_nr, " + FrameDatetimeToDateQuery("dato") + " as dato, SUM(stemp_par_res_antall) AS antall, SUM(stemp_par_res_vrak) AS vrak ");
                sqlQuery.AppendLine(@"FROM stemp_par_resultater ");
                // Fromdate1 and Todate1 carry the same dates as Fromdate and Todate, under
                // separate names, for this subquery's own range filter.
                sqlQuery.AppendLine(@"WHERE dato >= " + DataHelper.GetParameterName("Fromdate1") + " AND  dato <= " + DataHelper.GetParameterName("Todate1") + " GROUP BY " + FrameDatetimeToDateQuery("dato") + @", ansatt_nr) temp ");
                sqlParameters.Add(DataHelper.GetParameter("Fromdate1", DataHelper.DateTime2dbDateTimeFormat(manualExportCargo.Fromdate)));
                sqlParameters.Add(DataHelper.GetParameter("Todate1", DataHelper.DateTime2dbDateTimeFormat(manualExportCargo.Todate)));
                // The grouped day string is compared with daglig_resultat.dato, and SQL Server
                // converts the string to the column's date type, so it lines up with day values
                // that have no time part. The left join keeps result rows with no stamps.
                sqlQuery.AppendLine(@"ON daglig_resultat.ansatt_nr = temp.ansatt_nr AND daglig_resultat.dato = temp.dato ");
                sqlQuery.AppendLine(@" LEFT JOIN aarskal ON daglig_resultat.dato = aarskal.dato");
                sqlQuery.AppendLine(@"WHERE 1=1");
                if (exportSetupCargo.UseOtCriteria)
                {
                    sqlQuery.AppendLine(@" AND (lonnart.otCriteria = ansatt_dato.ansatt_dato_siste_ot_kode OR lonnart.otCriteria = -1)");
                }
                // Only job bookings with a non-zero corrected result pass. Unlike the attendance
                // queries, a row with only a day count is not exported here.
                sqlQuery.AppendLine(@"AND ((daglig_resultat.jobb_nr > 0) AND(daglig_resultat.korrigert_resultat <> 0)) ");
                sqlQuery.AppendLine(" AND ep.deleted = 0 ");
                sqlQuery.AppendLine(@"AND " + FrameMandatoryConditionQuery());
                // These are the parameters for the mandatory condition just appended; the subquery
                // uses its own pair.
                sqlParameters.AddRange(new IDataParameter[]
                {
                    DataHelper.GetParameter("Fromdate", DataHelper.DateTime2dbDateTimeFormat(manualExportCargo.Fromdate)),
                    DataHelper.GetParameter("Todate", DataHelper.DateTime2dbDateTimeFormat(manualExportCargo.Todate))
                });
                if (exportSetupCargo.Selection != 0)
                {
                    var selectSql = FrameSelectionConditionQuery(ansattNr, exportSetupCargo, manualExportCargo, transaction);
                    sqlQuery.AppendLine(selectSql);
                }
                // For setups of type P with a registration method other than All, Production keeps
                // positions whose default_job_selection is not 3. Any other method keeps only
                // positions where it is 3.
                if (exportSetupCargo.SetupTypeEnum == ExportTypeEnum.P && exportSetupCargo.RegistrationMethod != RegistrationMethodEnum.All)
                {
                    sqlQuery.AppendLine(exportSetupCargo.RegistrationMethod == RegistrationMethodEnum.Production ? " AND ep.default_job_selection <> 3" : " AND ep.default_job_selection = 3");
                }
                sqlQuery.AppendLine(FrameApprovalLevelConditionQuery(exportSetupCargo));
                if (exportSetupCargo.WageType.HasValue)
                {
                    sqlQuery.AppendLine(" AND lonnart.lonnsarttabell_nr = " + DataHelper.GetParameterName("WageType") + " ");
                    sqlParameters.Add(DataHelper.GetParameter("WageType", exportSetupCargo.WageType));
                }
                else
                {
                    sqlQuery.AppendLine(" AND lonnart.lonnsarttabell_nr = ep.salary_table_id");
                }
                // Appends the pfield include and exclude clauses with their parameters. The null
                // check matters because the helper returns null for a null filter.
                if (exportSetupCargo.PfieldFilter != null)
                {
                    var pfieldFilterQueryWithParameters = GetPfieldFilterQueryWithParameters(exportSetupCargo.PfieldFilter);
                    sqlQuery.AppendLine(pfieldFilterQueryWithParameters.Query);
                    sqlParameters.AddRange(pfieldFilterQueryWithParameters.Parameters);
                }
                sqlQuery.AppendLine(FrameOrderByClause(exportSetupCargo));

                #endregion Sql Statement

                // Only query execution is wrapped in CouldNotFetchDataException here. Failures
                // while building the text above, or while reading rows below, reach the caller
                // unwrapped.
                try
                {
                    var query = sqlQuery.ToString();
                    IDataParameter[] param = sqlParameters.ToArray();
                    reader = transaction == null
                                ? dataHelper.ExecuteReader(CommandType.Text, query, param)
                                : dataHelper.ExecuteReader(transaction, CommandType.Text, query, param);
                }
                catch (Exception ex)
                {
                    var exception = new CouldNotFetchDataException("Error occurred while getting the various export data for setup with ID =" + exportSetupCargo.SetupId.ToString(), ex);
                    exception.ResourceName = "WinTidFM_Generell_KlarteIkkeViseData";
                    throw exception;
                }

                var producktionReader = new ProductionVariousExportReader(reader);

                while (reader.Read())
                {
                    // Each row becomes one cargo with the job number, the five pfelt values, the
                    // invoice text and the day's stamp totals.
                    var lonnartCargo = new VariousExportCargo(producktionReader.ExternalPositionId, producktionReader.CorrelationId, producktionReader.PositionId,
                                                    producktionReader.EmployeeWageNr, producktionReader.FirmId, producktionReader.DepartmentId, producktionReader.DepartmentAlfaId, producktionReader.Date, manualExportCargo.Fromdate,
                                                    manualExportCargo.Todate, producktionReader.WageType, producktionReader.Result, producktionReader.ResultInDays, producktionReader.JobbNr,
                                                    producktionReader.PField1, producktionReader.PField2, producktionReader.PField3, producktionReader.PField4, producktionReader.PField5,
                                                    producktionReader.JobCategoryId, producktionReader.EmployeePersonNumber, producktionReader.ExportResultOption, producktionReader.InvoiceText,
                                                    producktionReader.Antall, producktionReader.Vrak, producktionReader.ExternalEmployeeId, producktionReader.WeekNr, producktionReader.EmployeeDateOfBirth);
                    lonnartCargoList.Add(lonnartCargo);
                }
                Log.TraceExit(lonnartCargoList);
                return lonnartCargoList;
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
        /// Builds extra AND conditions on the job's pfelt columns from a filter that maps keys to
        /// lists of values. It returns the SQL text together with its parameters, for callers that
        /// have a jobb join in their query.
        /// </summary>
        private QueryWithParameters GetPfieldFilterQueryWithParameters(PfieldFilter pfieldFilter)
        {
            // Turns one key and its values into LIKE tests joined by OR. Example: key pfield2 with
            // two values and prefix include0 tests jobb.pfelt2_nr against the include0key0 and
            // include0key1 placeholders. The key goes into the text itself; only the values become
            // parameters.
            string queryFunc(string key, List<string> values, string keyPrefix)
            {
                return string.Join(" OR ", values.Select((v, j) => $"{key.Replace("pfield", "jobb.pfelt")}_nr LIKE " +
                        $"{DataHelper.GetParameterName($"{keyPrefix}key{j}")}"));
            }

            // Creates one parameter per value, under the names used in the text, and turns each
            // '*' into the SQL '%' wildcard. For example, A* matches any value starting with A.
            List<IDataParameter> paramsFunc(string key, List<string> values, string keyPrefix)
            {
                return values.Select((v, k) => DataHelper.GetParameter($"{keyPrefix}key{k}", v.Replace('*', '%'))).ToList();
            }

            StringBuilder sqlQuery = new StringBuilder();

            // A null filter yields null instead of an empty result, so callers must check the
            // filter before calling.
            if (pfieldFilter == null)
            {
                return null;
            }

            var sqlParameters = new List<IDataParameter>();

            // Each included key adds its own AND group, so a row must match at least one value of
            // every included key.
            if(pfieldFilter.IncludedPfields != null)
            {
                var includeIndex = 0;
                foreach (var pair in pfieldFilter.IncludedPfields)
                {
                    // The running index gives each key its own prefix (include0, include1 and so
                    // on), so parameter names never clash between keys.
                    var keyPrefix = "include" + includeIndex++;
                    sqlQuery.Append($" AND ({queryFunc(pair.Key, pair.Value, keyPrefix)})");
                    sqlParameters.AddRange(paramsFunc(pair.Key, pair.Value, keyPrefix));
                }
            }

            if(pfieldFilter.ExcludedPfields != null)
            {
                var excludeIndex = 0;
                foreach (var pair in pfieldFilter.ExcludedPfields)
                {
                    var keyPrefix = "exclude" + excludeIndex++;
                    // Excluded keys add AND NOT groups, so a row matching any value of an excluded
                    // key is dropped. The exclude prefixes keep these names apart from the include
                    // ones.
                    sqlQuery.Append($" AND NOT ({queryFunc(pair.Key, pair.Value, keyPrefix)})");
                    sqlParameters.AddRange(paramsFunc(pair.Key, pair.Value, keyPrefix));
                }
            }

            // The text starts with AND when any key was present and is empty when the filter holds
            // no keys. Callers append both the text and the parameters.
            return new QueryWithParameters(sqlQuery.ToString(), sqlParameters);
        }

        /// <summary>
        /// List the various exports for the production.
        /// </summary>
        /// <param name="manualExportCargo"></param>
        /// <param name="exportSetupCargo"></param>
        /// <param name="dynamicSqlFieldList"></param>
        /// <param name="dynamicGroupbyClause"></param>
        /// <param name="transaction"></param>
        /// <returns></returns>
        public List<VariousExportCargo> ListProductionVariousExportDataPerPeriod(ManualExportCargo manualExportCargo, ExportSetupCargo exportSetupCargo, string dynamicSqlFieldList, string dynamicGroupbyClause, ITransactionHelper transaction)
        {
            // The -1 sentinel skips the single-position join; the caller's dynamic field list and
            // group-by text pass through unchanged.
            return ListProductionVariousExportDataPerPeriod(-1, manualExportCargo, exportSetupCargo, dynamicSqlFieldList, dynamicGroupbyClause, transaction);
        }

        /// <summary>
        /// List the various exports for the production.
        /// </summary>
        /// <param name="ansattNr">positionId.</param>
        /// <param name="manualExportCargo"></param>
        /// <param name="exportSetupCargo"></param>
        /// <param name="transaction"></param>
        /// <returns></returns>
        public List<VariousExportCargo> ListProductionVariousExportDataPerPeriod(long ansattNr, ManualExportCargo manualExportCargo, ExportSetupCargo exportSetupCargo, string dynamicSqlFieldList, string dynamicGroupbyClause, ITransactionHelper transaction)
        {
            // Sums production results per position fields, lonnart, invoice text and any
            // caller-supplied fields over the whole range. The stamp totals are summed the same
            // way.
            Log.TraceEntry(ansattNr, manualExportCargo, exportSetupCargo, dynamicSqlFieldList, dynamicGroupbyClause, transaction);
            IDataReader reader = null;

            var dataHelper = DataHelper.GetDataHelperObject();
            var sqlQuery = new StringBuilder();
            var lonnartCargoList = new List<VariousExportCargo>();

            try
            {
                var sqlParameters = new List<IDataParameter>();

                #region Sql statement
                sqlQuery.AppendLine(@"SELECT ");
                sqlQuery.AppendLine(@" ep.external_position_id, ep.position_correlation_id, daglig_resultat.ansatt_nr as position_id, ep.salary_id as ansatt_lonnsnummer,  ep.company_id as firma_nr,");
                sqlQuery.AppendLine(@" ep.department_id as avdeling_nr, avdeling.avdeling_nr_alfa,");
                sqlQuery.AppendLine(@"getdate() dato, ");

                // NOTE We can not group by "daglig_resultat.dato" because the SELECT statement should be "design like a to-one but run like a to-many".
                // NOTE Use "to-one" when...
                // NOTE ..."Result" is calculated on the "days registered" and not from "date" in the registration. OT is accounted for based on the date in the registration.
                // NOTE ..."Result" is calculated on "DateDynamic" and "timereglings dato" and hence all days in the period.
                // NOTE    The first will generate one row for the period and the second will generate one row for each day in the period and some sort of grouping have to be used.
                // NOTE ..."Red.timer" should be exported for rest of days when employee is absent for initial days.
                sqlQuery.AppendLine(@"  lonnart.lonnart, sum(daglig_resultat.korrigert_resultat ) korrigert_resultat, sum(daglig_resultat.korrigert_resultat_dager) korrigert_resultat_dager, ep.position_category_id as stillingskategori_nr, e.social_security_number as ansatt_person_nr, exportresultoption, daglig_resultat.FakturaTekst   ");
                // The dynamic field list sits right after FakturaTekst and before the sum of
                // antall. A non-empty value must therefore begin with a comma and must not end
                // with one, and each plain column it adds also needs to appear in
                // dynamicGroupbyClause.
                sqlQuery.AppendLine(dynamicSqlFieldList);
                // Sums the per-day stamp totals from the subquery over the rows of each group.
                sqlQuery.AppendLine(@", sum(temp.antall) antall, sum(temp.vrak) vrak");
                sqlQuery.AppendLine(@", e.external_employee_id, null AS uke_nr, e.birth_date ");
                sqlQuery.AppendLine(@" FROM employee_position ep INNER JOIN employee e ON ep.employee_id = e.employee_id ");
                sqlQuery.AppendLine(@" INNER JOIN avdeling ON ep.department_id = avdeling.avdeling_nr ");

                sqlQuery.AppendLine(@" INNER JOIN daglig_resultat ON ep.position_id = daglig_resultat.ansatt_nr ");

                if (ansattNr != -1)
                {
                    // Appended after the daglig_resultat join because the derived position table
                    // is compared with daglig_resultat.ansatt_nr.
                    sqlQuery.AppendLine(FramePositionQuery(ansattNr, exportSetupCargo));
                    sqlParameters.Add(DataHelper.GetParameter("ansattNr", ansattNr));
                }

                sqlQuery.AppendLine(@" INNER JOIN kategori ON kategori.kategori_nr = daglig_resultat.kategori_nr ");
                sqlQuery.AppendLine(@" INNER JOIN lonnart ON kategori.kategori_nr = lonnart.kategori_nr ");
                sqlQuery.AppendLine(@" INNER JOIN ansatt_dato ON daglig_resultat.ansatt_nr = ansatt_dato.ansatt_nr AND daglig_resultat.dato = ansatt_dato.dato ");

                sqlQuery.AppendLine(@" INNER JOIN jobb ON daglig_resultat.jobb_nr = jobb.jobb_nr ");
                ExportHelper.AddWageGroupTvpIfNeeded(ansattNr, exportSetupCargo, manualExportCargo, sqlParameters, sqlQuery, transaction);

                sqlQuery.AppendLine(@" LEFT JOIN ");
                sqlQuery.AppendLine(@"(SELECT ansatt_nr, " + FrameDatetimeToDateQuery("dato") + " as dato, SUM(stemp_par_res_antall) AS antall, SUM(stemp_par_res_vrak) AS vrak ");
                sqlQuery.AppendLine(@"FROM stemp_par_resultater ");
                sqlQuery.AppendLine(@"WHERE dato >= " + DataHelper.GetParameterName("Fromdate1") + " AND  dato <= " + DataHelper.GetParameterName("Todate1") + " GROUP BY " + FrameDatetimeToDateQuery("dato") + @", ansatt_nr) temp ");
                // Fromdate and Todate serve the mandatory condition further down, while Fromdate1
                // and Todate1 serve the stamp subquery; both pairs hold the same dates.
                sqlParameters.Add(DataHelper.GetParameter("Fromdate", DataHelper.DateTime2dbDateTimeFormat(manualExportCargo.Fromdate)));
                sqlParameters.Add(DataHelper.GetParameter("Todate", DataHelper.DateTime2dbDateTimeFormat(manualExportCargo.Todate)));
                sqlParameters.Add(DataHelper.GetParameter("Fromdate1", DataHelper.DateTime2dbDateTimeFormat(manualExportCargo.Fromdate)));
                sqlParameters.Add(DataHelper.GetParameter("Todate1", DataHelper.DateTime2dbDateTimeFormat(manualExportCargo.Todate)));
                sqlQuery.AppendLine(@"ON daglig_resultat.ansatt_nr = temp.ansatt_nr AND daglig_resultat.dato = temp.dato ");
                sqlQuery.AppendLine(@" WHERE 1=1");
                if (exportSetupCargo.UseOtCriteria)
                {
                    sqlQuery.AppendLine(@" AND (lonnart.otCriteria = ansatt_dato.ansatt_dato_siste_ot_kode OR lonnart.otCriteria = -1)");
                }
                // As in the per-day production query, only job bookings with a non-zero corrected
                // result are summed.
                sqlQuery.AppendLine(@"AND ((daglig_resultat.jobb_nr > 0 ) AND( daglig_resultat.korrigert_resultat <> 0 ) )");
                sqlQuery.AppendLine(" AND ep.deleted = 0 ");
                sqlQuery.AppendLine(@" AND " + FrameMandatoryConditionQuery());
                if (exportSetupCargo.Selection != 0)
                {
                    var selectSql = FrameSelectionConditionQuery(ansattNr, exportSetupCargo, manualExportCargo, transaction);
                    sqlQuery.AppendLine(selectSql);
                }
                if (exportSetupCargo.SetupTypeEnum == ExportTypeEnum.P && exportSetupCargo.RegistrationMethod != RegistrationMethodEnum.All)
                {
                    sqlQuery.AppendLine(exportSetupCargo.RegistrationMethod == RegistrationMethodEnum.Production ? " AND ep.default_job_selection <> 3" : " AND ep.default_job_selection = 3");
                }
                sqlQuery.AppendLine(FrameApprovalLevelConditionQuery(exportSetupCargo));
                if (exportSetupCargo.WageType.HasValue)
                {
                    sqlQuery.AppendLine(" AND lonnart.lonnsarttabell_nr = " + DataHelper.GetParameterName("WageType") + " ");
                    sqlParameters.Add(DataHelper.GetParameter("WageType", exportSetupCargo.WageType));
                }
                else
                {
                    sqlQuery.AppendLine(" AND lonnart.lonnsarttabell_nr = ep.salary_table_id");
                }
                if (exportSetupCargo.PfieldFilter != null)
                {
                    var pfieldFilterQueryWithParameters = GetPfieldFilterQueryWithParameters(exportSetupCargo.PfieldFilter);
                    sqlQuery.AppendLine(pfieldFilterQueryWithParameters.Query);
                    sqlParameters.AddRange(pfieldFilterQueryWithParameters.Parameters);
                }

                #region Group by

                // FakturaTekst is part of the grouping, so rows that differ in invoice text stay
                // separate period lines.
                sqlQuery.AppendLine(@" Group by ep.external_position_id, ep.position_correlation_id, daglig_resultat.ansatt_nr, ep.salary_id,  ep.company_id, ep.department_id, ");
                sqlQuery.AppendLine(@" avdeling.avdeling_nr_alfa, lonnart.lonnart, ep.position_category_id, e.social_security_number, ");
                sqlQuery.AppendLine(@" exportresultoption, daglig_resultat.FakturaTekst, e.external_employee_id, e.birth_date ");
                // Appended directly after e.birth_date, so a non-empty dynamic group-by text must
                // begin with a comma.
                sqlQuery.AppendLine(dynamicGroupbyClause);
                #endregion
                sqlQuery.AppendLine(FrameOrderByClause(exportSetupCargo));
                #endregion Sql statement

                // Only query execution is wrapped in CouldNotFetchDataException; building and
                // reading failures pass unwrapped.
                try
                {
                    var query = sqlQuery.ToString();
                    IDataParameter[] param = sqlParameters.ToArray();
                    reader = transaction == null
                                ? dataHelper.ExecuteReader(CommandType.Text, query, param)
                                : dataHelper.ExecuteReader(transaction, CommandType.Text, query, param);
                }
                catch (Exception ex)
                {
                    var exception = new CouldNotFetchDataException("Error occurred while getting the various export data for setup with ID =" + exportSetupCargo.SetupId.ToString(), ex);
                    exception.ResourceName = "WinTidFM_Generell_KlarteIkkeViseData";
                    throw exception;
                }
                var producktionReader = new ProductionVariousExportReader(reader);

                while (reader.Read())
                {
                    // The week number is passed as an empty string because each grouped row spans
                    // several days.
                    var lonnartCargo = new VariousExportCargo(producktionReader.ExternalPositionId, producktionReader.CorrelationId, producktionReader.PositionId,
                                                    producktionReader.EmployeeWageNr, producktionReader.FirmId, producktionReader.DepartmentId, producktionReader.DepartmentAlfaId, producktionReader.Date, manualExportCargo.Fromdate,
                                                    manualExportCargo.Todate, producktionReader.WageType, producktionReader.Result, producktionReader.ResultInDays, producktionReader.JobbNr,
                                                    producktionReader.PField1, producktionReader.PField2, producktionReader.PField3, producktionReader.PField4, producktionReader.PField5,
                                                    producktionReader.JobCategoryId, producktionReader.EmployeePersonNumber, producktionReader.ExportResultOption, producktionReader.InvoiceText,
                                                    producktionReader.Antall, producktionReader.Vrak, producktionReader.ExternalEmployeeId,
                                                    string.Empty, producktionReader.EmployeeDateOfBirth);
                    lonnartCargoList.Add(lonnartCargo);
                }
                Log.TraceExit(lonnartCargoList);
                return lonnartCargoList;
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
        /// List the various exports for the production using the registrations.
        /// </summary>
        /// <param name="manualExportCargo"></param>
        /// <param name="exportSetupCargo"></param>
        /// <param name="transaction"></param>
        /// <param name="ansattNr">positionId, or -1 for the first assigned employee's.</param>
        /// <returns></returns>
        public List<VariousExportCargo> ListProductionVariousExportDataPerDayUsingRegistrations(ManualExportCargo manualExportCargo, ExportSetupCargo exportSetupCargo, ITransactionHelper transaction, long ansattNr = -1)
        {
            // Reads job registrations for one position from stemplinger, not from daglig_resultat.
            // It keeps the latest registration per job and day and returns one cargo per distinct
            // row, without result values.
            Log.TraceEntry(manualExportCargo, exportSetupCargo, transaction);
            IDataReader reader = null;

            var dataHelper = DataHelper.GetDataHelperObject();

            // For each job, position and day, the query below keeps the registration with the
            // highest sekvensnummer among those with the latest opprettet. Example: rows created
            // at 08:00 with sekvensnummer 1, and at 09:00 with 3 and 4, leave only the 09:00 row
            // with 4. Only positions that are active and not deleted on the registration date
            // count.
            var result = new List<VariousExportCargo>();

            // This query differs from the (one used for professional users) on following points, thus making it unusable when job balances are to be exported (but still usable by batchexporter):
            //      1/ Job.TransferStatus has different meaning "Never has been transferred and will never be transferred" vs "Has been transferred already". Further the transfer-status is not reported to database and is always false hence.
            //      2/ Since we are registered the jobs in stemplinger and employee_position for the employee should be safe to use.
            //      3/ Daglig_resultat is not considered here because job registrations regarding payrolling does not seems to double jobbregistration in the daglig_resulta.
            string sqlQuery = @"SELECT DISTINCT ep.external_position_id, ep.position_id, ep.position_correlation_id, e.external_employee_id, ep.company_id, ep.department_id, ep.salary_id, 
				s.stemp_dato_tid AS registration_date, 
				s.stemp_jobb_nr AS job_nr, 
				jobb.jobb_status AS job_status, 
                avdeling.avdeling_nr_alfa AS department_id_alfa,
                jobb.pfelt1_nr, jobb.pfelt2_nr, jobb.pfelt3_nr,jobb.pfelt4_nr, jobb.pfelt5_nr 
                FROM stemplinger s 
                INNER JOIN employee_position ep ON s.ansatt_nr = ep.position_id 
                INNER JOIN employee e ON ep.employee_id = e.employee_id 
                INNER JOIN jobb ON s.stemp_jobb_nr = jobb.jobb_nr 
                INNER JOIN avdeling ON ep.department_id = avdeling.avdeling_nr 
                WHERE dato >= " + DataHelper.GetParameterName("Fromdate") + " AND dato <= " + DataHelper.GetParameterName("Todate") + @"
                AND ep.deleted = 0
                AND ep.position_start_date <= s.dato
                AND (ep.position_end_date IS NULL OR ep.position_end_date >= s.dato)
                AND ansatt_nr = " + DataHelper.GetParameterName("PositionId") + @" AND stemp_jobb_nr != 0 
                AND s.sekvensnummer = (SELECT MAX(sekvensnummer) FROM stemplinger st WHERE st.stemp_jobb_nr = s.stemp_jobb_nr 
					AND st.ansatt_nr = s.ansatt_nr
					AND st.dato = s.dato
					AND opprettet = (SELECT MAX(opprettet) FROM stemplinger ste WHERE ste.stemp_jobb_nr = s.stemp_jobb_nr 
					    AND ste.ansatt_nr = s.ansatt_nr
					    AND ste.dato = s.dato))";

            // Without ansattNr the position id is taken from the first assigned employee.
            // AssignedEmployees must then hold at least one entry, or First throws
            // InvalidOperationException, which is outside the try and is not wrapped.
            var parameters = new List<IDataParameter>
            {
                DataHelper.GetParameter("Fromdate", DataHelper.DateTime2dbDateTimeFormat(manualExportCargo.Fromdate)),
                DataHelper.GetParameter("Todate", DataHelper.DateTime2dbDateTimeFormat(manualExportCargo.Todate)),
                DataHelper.GetParameter("PositionId", (ansattNr != -1 ? ansattNr : exportSetupCargo.AssignedEmployees.Values.First().PositionId).ToString())
            };

            // The optional filters are appended to the finished text, each starting with AND, so
            // they extend its WHERE clause; their parameters join the list.
            try
            {
                // Here SelectionIdsList is read as job numbers, unlike in
                // FrameSelectionConditionQuery, where it holds company or department ids.
                // ExpandInClauseAndParameterList returns the IN text and its parameters together.
                if(manualExportCargo.SelectionIdsList != null && manualExportCargo.SelectionIdsList.Count > 0)
                {
                    var jobNrQueryWithParameters = SQLHelper.ExpandInClauseAndParameterList(" jobb.jobb_nr IN ({0}) ", manualExportCargo.SelectionIdsList, null);
                    sqlQuery += " AND (" + jobNrQueryWithParameters.Query + ")";
                    parameters.AddRange(jobNrQueryWithParameters.Parameters);
                }
                // Reuses the pfield filter helper; the null check is needed because the helper
                // returns null for a null filter.
                if(exportSetupCargo.PfieldFilter != null)
                {
                    var pfieldFilterQueryWithParameters = GetPfieldFilterQueryWithParameters(exportSetupCargo.PfieldFilter);
                    sqlQuery += pfieldFilterQueryWithParameters.Query;
                    parameters.AddRange(pfieldFilterQueryWithParameters.Parameters);
                }
                var sqlParam = parameters.ToArray();

                reader = transaction == null
                            ? dataHelper.ExecuteReader(CommandType.Text, sqlQuery, sqlParam)
                            : dataHelper.ExecuteReader(transaction, CommandType.Text, sqlQuery, sqlParam);

                var variousExport = new ProductionVariousExportUsingRegistrationsReader(reader);

                while (reader.Read())
                {
                    // Uses the registration constructor overload, which takes only position, job,
                    // department and pfelt fields.
                    var cargo = new VariousExportCargo(variousExport.ExternalPositionId,
                        variousExport.PositionId, variousExport.CorrelationId, variousExport.ExternalEmployeeId,
                        variousExport.RegistrationDate, variousExport.JobbNr, variousExport.JobStatus, variousExport.CompanyId,
                        variousExport.DepartmentId, variousExport.DepartmentIdAlfa, variousExport.SalaryId,
                        variousExport.PField1, variousExport.PField2, variousExport.PField3, variousExport.PField4, variousExport.PField5);

                    result.Add(cargo);
                }

                Log.TraceExit(result);

                return result;
            }
            catch (Exception ex)
            {
                // Wraps every exception raised in the try, DataNotFoundException included, unlike
                // the mustering methods, which let that type pass.
                var exception = new CouldNotFetchDataException("Error occurred while getting the various export data for setup with ID =" + exportSetupCargo.SetupId.ToString(), ex);
                exception.ResourceName = "WinTidFM_Generell_KlarteIkkeViseData";
                throw exception;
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
        /// Lists wage type and country code pairs, by date within the requested range. The pairs
        /// are reached through deler records whose assigned category matches each lonnart row's
        /// category.
        /// </summary>
        public List<ExportCountryCodeCargo> GetCountyCodesWithWageTypes(ManualExportCargo manualExportCargo, ITransactionHelper transaction)
        {
            Log.TraceEntry(manualExportCargo, transaction);
            IDataReader reader = null;

            var dataHelper = DataHelper.GetDataHelperObject();

            var result = new List<ExportCountryCodeCargo>();

            // The WHERE on deler_uttak.dato discards lonnart rows with no deler_uttak match,
            // because dato is then null. A deler_uttak row without a country code stays, with a
            // null code.
            string sqlQuery = @"SELECT lonnart.lonnart as wage_type, country_codes.code, dato as date FROM lonnart
                LEFT JOIN deler ON lonnart.kategori_nr = deler.del_tildelt_kategori
                LEFT JOIN deler_uttak ON deler_uttak.del_nr = deler.del_nr 
                LEFT JOIN country_codes ON country_codes.id = deler_uttak.country_code_id
              WHERE deler_uttak.dato >= " + DataHelper.GetParameterName("Fromdate") + " and deler_uttak.dato <= " + DataHelper.GetParameterName("Todate");

            try
            {
                var parameters = new List<IDataParameter>
                {
                    DataHelper.GetParameter("Fromdate", DataHelper.DateTime2dbDateTimeFormat(manualExportCargo.Fromdate)),
                    DataHelper.GetParameter("Todate", DataHelper.DateTime2dbDateTimeFormat(manualExportCargo.Todate))
                };

                // Runs in the caller's transaction when one is given, as the other list methods
                // do.
                reader = transaction == null
                            ? dataHelper.ExecuteReader(CommandType.Text, sqlQuery, parameters.ToArray())
                            : dataHelper.ExecuteReader(transaction, CommandType.Text, sqlQuery, parameters.ToArray());

                var variousExport = new CountryCodesReader(reader);

                while (reader.Read())
                {
                    // One cargo per row, holding only the code, the wage type and the date;
                    // duplicates from repeated deler_uttak rows are kept.
                    var cargo = new ExportCountryCodeCargo
                    {
                        CountryCode = variousExport.CountryCode,
                        WageType = variousExport.WageType,
                        Date = variousExport.Date
                    };

                    result.Add(cargo);
                }

                Log.TraceExit(result);

                return result;
            }
            catch (Exception ex)
            {
                // Any failure in the try is wrapped with a fixed message, since there is no setup
                // id here.
                var exception = new CouldNotFetchDataException("Error occurred while getting the country codes data", ex);
                exception.ResourceName = "WinTidFM_Generell_KlarteIkkeViseData";
                throw exception;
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
        /// Makes the Datetime column value as a Date value.
        /// </summary>
        /// <returns></returns>
        private string FrameDatetimeToDateQuery(string variableName)
        {
            // CONVERT style 112 yields yyyymmdd, eight characters, so the time of day is dropped
            // and all values of one day compare equal as text.
            return "CONVERT(VARCHAR(10), " + variableName + ", 112)";
        }

        /// <summary>
        /// Returns condition to make sure that the query is complete only with the cost center level restrictions.
        /// </summary>
        /// <returns></returns>
        private string FrameCostCenterLevelConditionQuery(int maxCostCenterLevelDefined)
        {
            // The level is an int written into the text as digits. Example: 3 gives a condition of
            // ks_v_nivaa_nr <= 3, dropping rows for levels 4 and 5.
            Log.TraceEntry(maxCostCenterLevelDefined);
            var conditionQuery = new StringBuilder();
            conditionQuery.AppendLine(@" (ksted_verdier.ks_v_nivaa_nr <= " + maxCostCenterLevelDefined.ToString() + ")");
            Log.TraceExit(conditionQuery);
            return conditionQuery.ToString();
        }

        /// <summary>
        /// Make the mandatory conditions.
        /// </summary>
        /// <returns></returns>
        private string FrameMandatoryConditionQuery()
        {
            Log.TraceEntry();
            var conditionQuery = new StringBuilder();
            // Both range ends are inclusive. The position must have started on or before the
            // result date and must have no end date or end on or after it. The text uses the
            // daglig_resultat and ep names, so it fits only queries that use those names.
            conditionQuery.AppendLine(@"(
                (daglig_resultat.dato >= " + DataHelper.GetParameterName("Fromdate") + @")
                AND (daglig_resultat.dato <= " + DataHelper.GetParameterName("Todate") + @")
                AND ep.position_start_date <= daglig_resultat.dato
                AND (ep.position_end_date IS NULL OR ep.position_end_date >= daglig_resultat.dato)
            )");
            Log.TraceExit(conditionQuery);
            return conditionQuery.ToString();
        }

        // Helper to avoid the long "AND (" + SQLHelper.ExpandInClause(pattern, ids) + ")" concatenations
        private static string AndWrapped(string pattern, IEnumerable<int> ids)
            => " AND (" + SQLHelper.ExpandInClause(pattern, ids) + ")";

        /// <summary>
        /// Retrun the dynamic query string for applying the neccessory restriction by using the parameters passd.
        /// </summary>
        /// <param name="exportSetupCargo"></param>
        /// <param name="manualExportCargo"></param>
        /// <param name="transaction"></param>
        /// <returns>Condition part of the query for the export types.</returns>
        private string FrameSelectionConditionQuery(long positionId, ExportSetupCargo exportSetupCargo, ManualExportCargo manualExportCargo, ITransactionHelper transaction)
        {
            // Selection ids are parsed with int.Parse, so a non-numeric entry throws
            // FormatException. The mustering methods wrap that in CouldNotFetchDataException,
            // while the cost center and production methods let it reach the caller as thrown.
            switch ((ExportSetupSelectionEnum)exportSetupCargo.Selection)
            {
                case ExportSetupSelectionEnum.Firm:
                    // Keeps positions whose company is among the selected ids.
                    return AndWrapped(@" ep.company_id IN({0}) ", manualExportCargo.SelectionIdsList.Select(int.Parse));

                case ExportSetupSelectionEnum.Department:
                // The alphanumeric department selection filters the same way as selected
                // departments.
                case ExportSetupSelectionEnum.AlphaNumericDepartment:
                    // Both department selections keep positions whose department_id is among the
                    // selected ids.
                    return AndWrapped(@" ep.department_id IN({0}) ", manualExportCargo.SelectionIdsList.Select(int.Parse));

                case ExportSetupSelectionEnum.NoSelection:
                default:
                    // Returning an empty string leaves the query unfiltered by company or
                    // department.
                    return string.Empty;
            }
        }

        /// <summary>
        /// Retrun the dynamic query string for applying the ApprovalLevelRestriction by using the parameters passd.
        /// </summary>
        /// <param name="exportSetupCargo"></param>
        /// <returns>ApprovalLevel query filter</returns>
        private string FrameApprovalLevelConditionQuery(ExportSetupCargo exportSetupCargo)
        {
            Log.TraceEntry(exportSetupCargo);
            var conditionQuery = new StringBuilder();
            /*
             * Condition depends on the mapping operator chooses in the export setup
             * All the approved entries ===> ApprovalLevel = '0'
             * Approved and TransferableToSalaryProduction ===> ApprovalLevel = '1'
             * Approved, TransferableToSalaryProduction and NotApproved ===> ApprovalLevel = '2'
             */
            if (exportSetupCargo.SetupType == ExportTypeEnum.P.ToString()) // Salary Production Export
            {
                // SetupType is a string compared with the enum name, so only the exact text P
                // takes the branch that checks prod_overfort. Every other type checks
                // lonn_overfort. ApprovalLevel is compared with each member's GetHashCode, which
                // serves as the member's number here.
                if (exportSetupCargo.ApprovalLevel == ExportSetupApprovalLevel.AllResults.GetHashCode())
                {
                    // AllResults accepts any approval code of zero or above. A transfer flag of 0
                    // or null keeps only days not yet transferred.
                    conditionQuery.AppendLine(@" AND (ansatt_dato.ansatt_dato_godkjent >=0 AND (ansatt_dato.prod_overfort=0 OR ansatt_dato.prod_overfort IS NULL)) ");
                }
                else if (exportSetupCargo.ApprovalLevel == ExportSetupApprovalLevel.ApprovedByManager.GetHashCode())
                {
                    // The other two levels accept only fixed sets of approval codes. Each still
                    // requires the day not to have been transferred.
                    conditionQuery.AppendLine(@" AND (ansatt_dato.ansatt_dato_godkjent in (2,3,4,5) AND (ansatt_dato.prod_overfort=0 OR ansatt_dato.prod_overfort IS NULL)) ");
                }
                else if (exportSetupCargo.ApprovalLevel == ExportSetupApprovalLevel.ApprovedByEmployee.GetHashCode())
                {
                    conditionQuery.AppendLine(@" AND (ansatt_dato.ansatt_dato_godkjent in (1,2,3,4,5,7) AND (ansatt_dato.prod_overfort=0 OR ansatt_dato.prod_overfort IS NULL)) ");
                }
            }
            else // Salary Export
            {
                if (exportSetupCargo.ApprovalLevel == ExportSetupApprovalLevel.AllResults.GetHashCode())
                {
                    // The non-P branch applies the same three levels, with lonn_overfort as the
                    // transfer flag.
                    conditionQuery.AppendLine(@" AND (ansatt_dato.ansatt_dato_godkjent >=0 AND (ansatt_dato.lonn_overfort=0 OR ansatt_dato.lonn_overfort IS NULL)) ");
                }
                else if (exportSetupCargo.ApprovalLevel == ExportSetupApprovalLevel.ApprovedByManager.GetHashCode())
                {
                    conditionQuery.AppendLine(@" AND (ansatt_dato.ansatt_dato_godkjent in (2,3,4,5) AND (ansatt_dato.lonn_overfort=0 OR ansatt_dato.lonn_overfort IS NULL)) ");
                }
                else if (exportSetupCargo.ApprovalLevel == ExportSetupApprovalLevel.ApprovedByEmployee.GetHashCode())
                {
                    conditionQuery.AppendLine(@" AND (ansatt_dato.ansatt_dato_godkjent in (1,2,3,4,5,7) AND (ansatt_dato.lonn_overfort=0 OR ansatt_dato.lonn_overfort IS NULL)) ");
                }
            }
            Log.TraceExit(conditionQuery);
            return conditionQuery.ToString();
        }

        /// <summary>
        /// Retrun the dynamic query string for applying the order by clause by using the parameters passd.
        /// </summary>
        /// <param name="exportSetupCargo"></param>
        /// <returns>Condition part of the query for the export types.</returns>
        private string FrameOrderByClause(ExportSetupCargo exportSetupCargo)
        {
            Log.TraceEntry(exportSetupCargo);
            // Rows are always ordered by position first. For cost center setups the order adds date
            // (detail only), wage type, cost center id and level. The cost center reading loops
            // rely on this order to keep each group together.
            var orderByClause = " Order by daglig_resultat.ansatt_nr";
            // The extra columns apply only to setups of type C, whose queries join ksted_verdier.
            // SumLevel 1 adds the date because the per-day loop splits groups on date; other
            // levels omit it.
            if (exportSetupCargo.SetupType == ExportTypeEnum.C.ToString())
            {
                if (exportSetupCargo.SumLevel == 1) // Detalj
                {
                    orderByClause = orderByClause + ", daglig_resultat.dato, lonnart.lonnart, ksted_verdier.ks_v_ks_id,  ksted_verdier.ks_v_nivaa_nr";
                }
                else // Sum
                {
                    orderByClause = orderByClause + ", lonnart.lonnart, ksted_verdier.ks_v_ks_id, ksted_verdier.ks_v_nivaa_nr";
                }
            }
            Log.TraceExit(orderByClause);
            return orderByClause;
        }

        /// <summary>
        /// Frame the position query only for the current positionId if it is provided.
        /// </summary>
        /// <param name="positionId"></param>
        /// <param name="exportSetupCargo"></param>
        /// <returns>Condition part of the query for the export types.</returns>
        private string FramePositionQuery(long positionId, ExportSetupCargo exportSetupCargo)
        {
            Log.TraceEntry(positionId, exportSetupCargo);
            var query = string.Empty;
            // If user selects Ansatt instead of employee and there is only number , that is considered as
            // Ansatt. While exporting the information we use two sorts of filters to match the employee
            // records with none or not valid employee/ansatt records and the correct one. This next if condition will take care
            // of the employee records.
            if (positionId != -1)
            {
                // A VALUES row constructor makes a one-row derived table pl with column
                // positionId. Joining it to daglig_resultat.ansatt_nr restricts results to that
                // position.
                query = " INNER JOIN (values (" + DataHelper.GetParameterName("ansattNr") + @")) pl (positionId) on pl.positionId = daglig_resultat.ansatt_nr ";
            }
            //Only process the export for assigned employees if main employee is not selected.
            else if (exportSetupCargo.AssignedEmployeesOnly && exportSetupCargo.Selection != (int)ExportSetupSelectionEnum.NoSelection)
            {
                // Here the assigned position ids are written into the text one row each. Example:
                // ids 5 and 9 give values (5), (9), which keeps results for those two positions
                // only.
                query = " INNER JOIN (values (" + string.Join("), (", exportSetupCargo.AssignedEmployees.Values.Select(x => x.PositionId)) + @")) pl (positionId) on pl.positionId = daglig_resultat.ansatt_nr ";
            }
            Log.TraceExit(query);
            return query;
        }

        /// <summary>
        /// Joins the records found in the array for various cost center levels.
        /// For example,
        /// Array1 { Lonnartcategory1, Amount, const1, const2, const3 }
        /// Array2 { Lonnartcategory1, Amount, const1, const2, const3 }
        /// Array3 { Lonnartcategory1, Amount, const1, const2, const3 }
        /// Array4 { Lonnartcategory2, Amount, const1, const2, const3 }
        /// After joining -
        /// Array1 { JoinedLonnartcategory1AndLonnartCategory2, Amount, const1, const2, const3 }
        /// 
        /// Habit: Joins array nodes based on the lonnart attribute that is to be found in the LonnartCargo object.
        /// </summary>
        private List<VariousExportCargo> JoinRecordsBasedonCostCenterLevels(List<VariousExportCargo> lonnartCargoList, int maxCostCenterLevelsDefined)
        {
            // Merges cargos of one group in place, collapsing the list. Each kept cargo absorbs
            // the results and days of every later cargo whose levels are compatible with it.
            // Merged cargos are left out of the returned list.
            Log.TraceEntry(lonnartCargoList, maxCostCenterLevelsDefined);
            var indexToRemoveList = new List<int>();
            var lonnartCargoListtemporary = new List<VariousExportCargo>();
            try
            {
                for (int indexOutter = 0; indexOutter < lonnartCargoList.Count; indexOutter++)
                {
                    // Indexes already merged into an earlier cargo are skipped, so each cargo is
                    // counted once.
                    if (!indexToRemoveList.Contains(indexOutter))
                    {
                        VariousExportCargo lonnartCargotempForJoiningRecord = lonnartCargoList[indexOutter];
    
                        for (int indexInner = indexOutter + 1; indexInner < lonnartCargoList.Count; indexInner++)
                        {
                            if (!indexToRemoveList.Contains(indexInner))
                            {
                                VariousExportCargo lonnartCargotempForMatchingRecords = lonnartCargoList[indexInner];
    
                                // Level 1 must match exactly. Each further level up to the defined
                                // maximum must match or be blank on either side.
                                bool isMatchingRecordFound = lonnartCargotempForJoiningRecord.CostCenterLevel1 == lonnartCargotempForMatchingRecords.CostCenterLevel1;
                                if (maxCostCenterLevelsDefined >= 2)
                                {
                                    // Trim runs only when the two values differ, so a null level
                                    // within the checked range then raises NullReferenceException.
                                    // Example: levels 10/20 and 10/blank match when the maximum is
                                    // 2.
                                    isMatchingRecordFound = isMatchingRecordFound &&
                                                            (lonnartCargotempForJoiningRecord.CostCenterLevel2 == lonnartCargotempForMatchingRecords.CostCenterLevel2 ||
                                                            lonnartCargotempForJoiningRecord.CostCenterLevel2.Trim() == string.Empty ||
                                                            lonnartCargotempForMatchingRecords.CostCenterLevel2.Trim() == string.Empty);
                                }
                                if (maxCostCenterLevelsDefined >= 3)
                                {
                                    isMatchingRecordFound = isMatchingRecordFound &&
                                                            (lonnartCargotempForJoiningRecord.CostCenterLevel3 == lonnartCargotempForMatchingRecords.CostCenterLevel3 ||
                                                            lonnartCargotempForJoiningRecord.CostCenterLevel3.Trim() == string.Empty ||
                                                            lonnartCargotempForMatchingRecords.CostCenterLevel3.Trim() == string.Empty);
                                }
                                if (maxCostCenterLevelsDefined >= 4)
                                {
                                    isMatchingRecordFound = isMatchingRecordFound &&
                                                            (lonnartCargotempForJoiningRecord.CostCenterLevel4 == lonnartCargotempForMatchingRecords.CostCenterLevel4 ||
                                                            lonnartCargotempForJoiningRecord.CostCenterLevel4.Trim() == string.Empty ||
                                                            lonnartCargotempForMatchingRecords.CostCenterLevel4.Trim() == string.Empty);
                                }
                                if (maxCostCenterLevelsDefined >= 5)
                                {
                                    isMatchingRecordFound = isMatchingRecordFound &&
                                                            (lonnartCargotempForJoiningRecord.CostCenterLevel5 == lonnartCargotempForMatchingRecords.CostCenterLevel5 ||
                                                            lonnartCargotempForJoiningRecord.CostCenterLevel5.Trim() == string.Empty ||
                                                            lonnartCargotempForMatchingRecords.CostCenterLevel5.Trim() == string.Empty);
                                }
                                if (isMatchingRecordFound)
                                {
                                    // Calculation values are added, not overwritten.
                                    double resultSum = Convert.ToDouble(lonnartCargotempForJoiningRecord.Result) + Convert.ToDouble(lonnartCargotempForMatchingRecords.Result);
                                    double daySum = Convert.ToDouble(lonnartCargotempForJoiningRecord.ResultInDays) + Convert.ToDouble(lonnartCargotempForMatchingRecords.ResultInDays);
    
                                    // Example: results 3 and 2, with days 0.5 and 0.25, leave the
                                    // kept cargo at 5 and 0.75. Its level values stay as they
                                    // were, even where it was blank and the match was not.
                                    lonnartCargotempForJoiningRecord.Result = resultSum;
                                    lonnartCargotempForJoiningRecord.ResultInDays = daySum;
                                    // The matched index is marked, so it is never used again as an
                                    // outer or inner candidate. Each match is folded into the
                                    // first compatible cargo only.
                                    indexToRemoveList.Add(indexInner);
                                }
                            }
                        }
                        // The outer cargo is added once, whether or not anything matched. The
                        // returned list keeps first-seen order and holds the same, now updated,
                        // objects.
                        lonnartCargoListtemporary.Add(lonnartCargotempForJoiningRecord);
                        indexToRemoveList.Add(indexOutter);
                    }
                }
            }
            catch (Exception e)
            {
                // Logs the failure and rethrows it with its stack trace intact.
                Log.TraceCatch(e);
                throw;
            }
            Log.TraceExit(lonnartCargoListtemporary);
            // Always return list so we have extra safety when removing items (eg loops inside this loop).
            return lonnartCargoListtemporary;
        }
    }
}
