/*
 * Reads absence-check rules and calculated absence records. GetAbsenceCheckValues and
 * GetAbsenceSickChildRuleValues read the fravsjekk rule table, and GetAbsenceWtSystemValues reads
 * key-value settings from wt_system. The two absence queries read fravaer rows for a set of
 * positions, filtered by absence codes and dates. Each method runs on the caller's transaction
 * and, except the single-row rule read, returns a list.
 */
using Dapper;
using SupportLibrary.Data;
using SupportLibrary.Extensions;
using SupportLibrary.Logging;
using SupportLibrary.SupportLib;
using Calmeria.Cargo;
using Calmeria.Cargo.AbsenceCheck;
using Calmeria.DataAccess.Felles;
using Calmeria.DataAccess.Shared;
using System;
using System.Collections.Generic;

namespace Calmeria.DataAccess.AbsenceCheck
{
    [Log]
    public class AbsenceCheckSqlDb : AbstractDataAccess
    {
        public List<AbsenceCheckCargo> GetAbsenceCheckValues(ITransactionHelper t)
        {
            // The aliases rename the short fravsjekk columns to the cargo's property names, and
            // unaliased columns are mapped by their own names. Rows come ordered by fs_id.
            var resultRows = DapperHelper.Query<AbsenceCheckCargo>(@"SELECT fs_id,fs_arbgiv_periode AS EmployerPeriod,fs_egn_maks AS MaxSelfDeclared,fs_egn_periodelengde AS MaxDuringEmployerPeriod,fs_egn_sperre_nyansatt AS MinMonthsEmployedBeforeSelfDeclared,fs_egn_nulles AS CountBeforeSuspendedDate,
            fs_egn_etter_syk,fs_syktb_sjekktype AS SickChildCheckType,fs_syktb_maks AS SickChildMaxDays,fs_syktb_sperre_nyansatt AS MinWeeksEmployedBeforeSickChild,fs_syktb_sperre_perm AS MinWeeksAfterLeaveSickChild,arb_etter_perm_sb AS SickChildLeaveDuration,
            fs_varsel AS WarningWhenLast,fs_egn_varsel AS WarningWhenLastBut1,fs_syk_sperre_nyansatt AS MinDaysEmployedBeforeSick,fs_egn_varsel_periode AS WarningWhenTooMany,syktb_maks_timer AS SickChildMaxHours,calculated_one_child,
            calculated_two_children,calculated_more_than_two_children,min_weeks_after_leave_before_selfdeclared FROM fravsjekk ORDER BY fs_id", t);
            return resultRows.AsList();
        }

        public List<WtSystemCargo> GetAbsenceWtSystemValues(List<string> keyList, ITransactionHelper t)
        {
            var list = new List<WtSystemCargo>();
            // A null or empty key list returns an empty list without querying.
            if (keyList.IsNullOrEmpty())
            {
                return list;
            }
            var keyListQuery = SQLHelper.ExpandInClauseAndDynamicParameters("wt_system_nokkel In({0})", keyList);
            var parameters = new DynamicParameters();
            // A parameter named 0 with the string value 0 is added before the expanded key
            // parameters. The WHERE clause then drops settings whose value is the string 0, as
            // well as NULL values.
            parameters.Add("0", "0");
            parameters.AddDynamicParams(keyListQuery.DynamicParameters);
            list = DapperHelper.Query<WtSystemCargo>($@"
            SELECT wt_system_nokkel as [Key],wt_system_verdi as Value,wt_system_filter as Filter,wt_system_sortering as Sort
            FROM wt_system WHERE wt_system_verdi <> {DataHelper.GetParameterName("0")} AND ({keyListQuery.Query}) AND wt_system_verdi IS NOT NULL", 
            parameters, t).AsList();
            return list;
        }

        public List<BeregnetFravaerCargo> GetLatestCalculatedAbsenceByDateAndAbsenceCodes(List<long> positionsIdList, DateTime date, IEnumerable<int> absenceCodes, ITransactionHelper t)
        {
            string positionIdInClause = SQLHelper.ExpandInClause("ansatt_nr in ({0})", positionsIdList, 1000);
            string absenceCodeInClause = SQLHelper.ExpandInClause("fravaerskode_nr in ({0})", absenceCodes);

            // The subquery finds the latest fravaer_til_dato strictly before date among the given
            // positions and absence codes. The outer query then returns all rows of those
            // positions ending on that day, filtered by position and end date only. When no
            // earlier row exists, MAX gives NULL, the equality never holds and the list is empty.
            var resultRows = DapperHelper.Query<BeregnetFravaerCargo>($@"SELECT ansatt_nr,fravaerskode_nr,fravaer_fra_dato,fravaer_til_dato,antall_kal_dager,antall_frav_dager,
                antall_dogn,sum_frav_minutter,sum_frav_tid,frav_jobb_nr,fravaer_godkjent,
                fravaer_overfort,til_sykedag,fravaer_behandlet, absence_percentage 
                FROM fravaer
                WHERE ({positionIdInClause}) 
                AND fravaer_til_dato=(SELECT Max(fravaer_til_dato) FROM fravaer WHERE ({positionIdInClause}) AND fravaer_til_dato<" + DataHelper.GetParameterName("date") + $" AND {absenceCodeInClause})",
                new
                {
                    date = date
                }, t);
            return resultRows.AsList();
        }

        public List<BeregnetFravaerCargo> ListCalculatedAbsence(List<long> positionsIdList, DateTimeInterval dateTimeInterval, List<int> absenceCodes, ITransactionHelper t)
        {
            string positionIdInClause = SQLHelper.ExpandInClause("ansatt_nr in ({0})", positionsIdList, 1000);
            string absenceCodeInClause = SQLHelper.ExpandInClause("fravaerskode_nr in ({0})", absenceCodes);

            // The overlap test keeps absences starting on or before End and ending on or after
            // Start, so touching ends count. For an interval from day 10 to day 20, an absence
            // from day 5 to day 10 is returned. Results are ordered by start date.
            var resultRows = DapperHelper.Query<BeregnetFravaerCargo>($@"SELECT ansatt_nr,fravaerskode_nr,fravaer_fra_dato,fravaer_til_dato,antall_kal_dager,antall_frav_dager,
            antall_dogn,sum_frav_minutter,sum_frav_tid,frav_jobb_nr,fravaer_godkjent,fravaer_overfort,til_sykedag,
            fravaer_behandlet,absence_percentage FROM fravaer
            WHERE ({positionIdInClause}) AND fravaer_fra_dato<=" + DataHelper.GetParameterName("End") + " AND fravaer_til_dato>=" +
            DataHelper.GetParameterName("Start") + $" AND ({absenceCodeInClause}) ORDER BY fravaer_fra_dato",
            new
            {
                End = dateTimeInterval.End,
                Start = dateTimeInterval.Start,
            }, t);
            return resultRows.AsList();
        }

        public AbsenceSickChildRulesCargo GetAbsenceSickChildRuleValues(int ruleType, ITransactionHelper t)
        {
            // ruleType is used as the fs_id, and only the three per-child columns of that
            // fravsjekk row are read.
            return DapperHelper.QuerySingleOrDefault<Calmeria.Cargo.AbsenceCheck.AbsenceSickChildRulesCargo>(
                "SELECT calculated_one_child,calculated_two_children,calculated_more_than_two_children " +
                "FROM fravsjekk WHERE fs_id=" + DataHelper.GetParameterName("absenceCheckId"), new { absenceCheckId = ruleType }, t);
        }
    }
}
