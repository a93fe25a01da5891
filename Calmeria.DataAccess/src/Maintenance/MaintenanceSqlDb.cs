/*
 * Returns the absences that overlap a date interval for a set of positions. It combines recorded
 * deviations from ansatt_avvik and planned absences from planlagt_fravaer in one UNION query, and
 * Dapper maps the rows onto AbsenceStateOnDay by column alias.
 */
using System.Collections.Generic;
using Calmeria.Cargo.Maintenance;
using Dapper;
using Calmeria.DataAccess.Shared;
using SupportLibrary.Data;
using SupportLibrary.Logging;
using SupportLibrary.SupportLib;

namespace Calmeria.DataAccess.Maintenance
{
    [Log]
    #region Class MaintenanceSqlDb

    public static class MaintenanceSqlDb
    {
        public static List<AbsenceStateOnDay> GetAbsenceStateOnDay(List<long> positions, DateTimeInterval dates, ITransactionHelper transaction)
        {
            // An empty list returns at once, without touching the database or the transaction.
            if(positions.Count == 0)
                return new List<AbsenceStateOnDay>();

            using (var sqlInPartHelper = new SqlInPartHelper(transaction, 200, 1000, "GetAbsenceStateOnDay"))
            {
                var inPart = sqlInPartHelper.GetInPart(positions, "ansatt_nr");

                // Both halves share the ansatt_nr IN fragment and the overlap test, from <= End
                // and to >= Start. An absence from the 5th to the 10th therefore matches an
                // interval from the 10th to the 12th. The first half has no times and is always
                // all-day. The second half reports Percentage 0 and leaves out rows whose approval
                // column equals 2. UNION also drops duplicate rows.
                var query = string.Format(@"SELECT fravaerskode.fravaerskode_navn AS AbsenceName, avvik_verdi AS [Percentage], avvik_fradato AS FromDate,
                            avvik_tildato AS ToDate, null as FromTime, null as ToTime, 1 as IsAllDayAbsence
                        FROM ansatt_avvik JOIN fravaerskode ON fravaerskode_nr=avviks_nr
                        WHERE ({0}) AND avvik_fradato <= @End AND avvik_tildato >= @Start
                        UNION
                        SELECT fravaerskode.fravaerskode_navn AS AbsenceName, 0 AS [Percentage], planlagt_fravaer_fra_dato AS FromDate,
                            planlagt_fravaer_til_dato AS ToDate, planlagt_fravaer_fra_tid as FromTime, planlagt_fravaer_til_tid as ToTime, is_all_day_absence AS IsAllDayAbsence
                        FROM planlagt_fravaer JOIN fravaerskode ON fravaerskode.fravaerskode_nr=planlagt_fravaer.fravaerskode_nr WHERE ({1})
                        AND planlagt_fravaer_fra_dato <= @End  AND planlagt_fravaer_til_dato >= @Start AND planlagt_fravaer.planlagt_frav_r_godkjent <> {2}",
                        inPart, inPart, 2);

                // transaction.Connection is dereferenced here, so a transaction is required.
                return transaction.Connection.Query<AbsenceStateOnDay>(query, new {dates.End, dates.Start}, transaction.Transaction).AsList();
            }
        }       
    }
    #endregion
}
