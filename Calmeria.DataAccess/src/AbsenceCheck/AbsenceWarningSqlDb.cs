/*
 * Loads absence data for an absence check and manages its warning rows in net_fravaerssjekk. Two
 * queries read the data: absence records joined with employee and company settings, and daily
 * result rows, both for a set of positions, categories and a date interval. The other methods
 * delete and insert warning rows. Each method builds its SQL with SQLHelper.ExpandInClause for id
 * lists and DataHelper.GetParameterName for named parameters. It then runs the SQL through
 * DapperHelper on the transaction helper the caller passes in.
 */
using Dapper;
using Calmeria.Cargo;
using Calmeria.Cargo.AbsenceCheck;
using Calmeria.DataAccess.Felles;
using Calmeria.DataAccess.Shared;
using SupportLibrary.Data;
using SupportLibrary.Logging;
using SupportLibrary.SupportLib;
using System.Collections.Generic;

namespace Calmeria.DataAccess.AbsenceCheck
{
    /// <summary>
    /// Every method takes the caller's ITransactionHelper t, so several calls can run inside one
    /// transaction that the caller controls.
    /// </summary>
    [Log]
    public class AbsenceWarningSqlDb : AbstractDataAccess
    {
        #region Versjon 2014.02.8.x og nyere
        /// <summary>
        /// Returns one row per absence and position, carrying the employee's personal self-declared
        /// and sick-child settings next to the company's. Rows come sorted by position and then
        /// absence start date, so the results can be read per position in date order.
        /// </summary>
        public List<AbsenceWarningDataCargo> GetAbsenceWarningDataList(List<long> positionsList,List<int> categories, DateTimeInterval dates, ITransactionHelper t)
        {
            var queryCategories = SQLHelper.ExpandInClause("fravaer.fravaerskode_nr IN({0}) ", categories);
            // Position lists can be long, so a cap of 1000 items per IN list is passed here. The
            // WHERE wraps each expanded clause in parentheses so that whatever text it expands to
            // is grouped before the ANDs.
            var queryPositions = SQLHelper.ExpandInClause("employee_position.position_id IN({0}) ", positionsList, maxItemsInClause: 1000);

            // The date test keeps every absence that overlaps the interval, not only those inside
            // it. For example, with an interval of 10–20 January, an absence from 5 to 12 January
            // passes because 5 ≤ 20 and 12 ≥ 10.
            return DapperHelper.Query<AbsenceWarningDataCargo>($@"
            SELECT 
                employee.Employee_id AS EmployeeId, employee.external_employee_id AS ExternalEmployeeId,employee_position.position_id AS PositionId,employee.first_name AS EmployeeFirstName, employee.last_name AS EmployeeLastName,
                employee.employee_start_date AS EmployeeFromDate,

                employee.self_declared_rule AS AdEmRegel,employee.self_declared_rule_from_date AS AdEmRegelFraDato, employee.self_declared_sickleave_lock AS AdEmSperretTilDato,employee.max_self_declared_leave AS AdEmMaks, employee.self_declared_period AS AdEmMaksPeriode,
                employee.sick_child_counted_in_hours AS AdSbSjekkType, employee.sick_child_max_days AS AdSbMaksDager,employee.sick_child_max_hours AS AdSbMaksTimer,employee.advanced_work_hours as AdvancedWorkHours,
                employee.sick_child_adjustment as SickChildAdjustment,employee.sick_child_days as SickChildDays,

                firma.egn_regel AS FirmaEmRegel,firma.egn_regel_fradato AS FirmaEmRegelFraDato, firma.syktb_sjekktype AS FirmaSbSjekkType,firma.syktb_maks AS FirmaSbMaksDager,firma.syktb_maks_timer AS FirmaSbMaksTimer,
                
                fravaer.fravaerskode_nr AS AbsenceCode,fravaer.fravaer_fra_dato AS AbsenceFromDate, fravaer.fravaer_til_dato AS AbsenceToDate,fravaer.antall_kal_dager AS AntallKalDager,fravaer.antall_frav_dager AS AntallFravDager,
                fravaer.antall_dogn AS AntallDogn,fravaer.til_sykedag AS TilSykedag, fravaer.sum_frav_tid AS SumFravTid,fravaer.fravaer_behandlet AS FravaerBehandlet,
                fravaerskode.fravaerskode_navn AS AbsenceCodeName
            
            FROM employee_position
            JOIN employee ON employee_position.employee_id=employee.employee_id
            JOIN fravaer ON employee_position.position_id=fravaer.ansatt_nr           
            JOIN firma ON employee_position.company_id=firma.firma_nr
            JOIN fravaerskode ON fravaer.fravaerskode_nr=fravaerskode.fravaerskode_nr
            WHERE ({queryCategories}) AND ({queryPositions}) AND fravaer.fravaer_fra_dato<={DataHelper.GetParameterName("End")} AND fravaer.fravaer_til_dato>={DataHelper.GetParameterName("Start")} AND deleted = 0
            ORDER BY employee_position.position_id, fravaer.fravaer_fra_dato", new
            {
                End = dates.End,
                Start = dates.Start
            }, t)
            .AsList();
        }

        /// <summary>
        /// Reads raw daily_resultat rows in the interval for the given positions and categories,
        /// keeping only rows with jobb_nr = 0 and a korrigert_resultat above zero.
        /// </summary>
        public List<DagligResultatTabellCargo> GetAbsenceResultsDataList(List<long> positionsIdList, List<int> absenceCodes, DateTimeInterval dateTimeInterval, ITransactionHelper t)
        {
            // ansatt_nr is matched against position ids here, just as fravaer.ansatt_nr is joined
            // to position_id in the query above.
            var queryPositions = SQLHelper.ExpandInClause("ansatt_nr IN ({0}) ", positionsIdList, maxItemsInClause: 1000);
            var queryCategories = SQLHelper.ExpandInClause("kategori_nr IN ({0}) ", absenceCodes);

            // BETWEEN includes both ends, so rows dated exactly Start or End are returned.
            return DapperHelper.Query<DagligResultatTabellCargo>($"SELECT * FROM daglig_resultat WHERE ({queryPositions}) " +
                $"AND dato BETWEEN {DataHelper.GetParameterName("Start")} AND {DataHelper.GetParameterName("End")} AND jobb_nr=0 AND korrigert_resultat>0 " +
                $"AND ({queryCategories})",
                new { Start = dateTimeInterval.Start, End = dateTimeInterval.End},
                t)
                .AsList();
        }

        /// <summary>
        /// The id list is expanded straight into the SQL text, with no parameter object, and every
        /// warning row for those ids is removed.
        /// </summary>
        public void DeleteAbsenceWarningOutputListForEmployeeIds(List<int> employeeIds, ITransactionHelper t)
        {
            string query = SQLHelper.ExpandInClause("ansatt_nr IN ({0}) ", employeeIds);
            DapperHelper.Execute($"DELETE FROM net_fravaerssjekk WHERE ({query})", t);
        }

        public void DeleteAbsenceWarningOutputListForEmployee(int employeeId, ITransactionHelper t)
        {
            // Only the single id is bound as a parameter, and all of that employee's warning rows
            // are deleted.
            DapperHelper.Execute($"DELETE FROM net_fravaerssjekk WHERE ansatt_nr = {DataHelper.GetParameterName("employeeId")}", new { employeeId = employeeId }, t);
        }

        /// <summary>
        /// Inserts one warning row. Each placeholder built by GetParameterName must have the exact
        /// same name as a property of the anonymous object below, or Dapper cannot bind the value.
        /// </summary>
        public void NewAbsenceWarningOutputList(AbsenceWarningOutputCargo varslingOutputCargo, ITransactionHelper t)
        {
            DapperHelper.Execute("INSERT INTO net_fravaerssjekk (ansatt_nr,fravaerskode,fravaer_fradato,ansatt_navn,feiltekst,feilet_dato,behandlet) " +
                "VALUES (" +
                DataHelper.GetParameterName("ansatt_nr") + "," +
                DataHelper.GetParameterName("fravaerskode") + "," +
                DataHelper.GetParameterName("fravaer_fradato") + "," +
                DataHelper.GetParameterName("ansatt_navn") + "," +
                DataHelper.GetParameterName("feiltekst") + "," +
                DataHelper.GetParameterName("feilet_dato") + "," +
                DataHelper.GetParameterName("behandlet") + ")", 
                new
                {
                    ansatt_nr = varslingOutputCargo.EmployeeId,
                    fravaerskode = varslingOutputCargo.AbsenceCode,
                    fravaer_fradato = varslingOutputCargo.AbsenceFromDate,
                    ansatt_navn = varslingOutputCargo.EmployeeName,
                    feiltekst = varslingOutputCargo.ErrorMessage,
                    feilet_dato = varslingOutputCargo.ErrorDate,
                    behandlet = varslingOutputCargo.Processed
                },
                t);
        }

        #endregion
    }
}
