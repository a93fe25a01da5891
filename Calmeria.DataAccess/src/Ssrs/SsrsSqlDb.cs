/*
 * Returns the name and path of every report the user reaches through user groups, their functions
 * and the report–function links, using one nested SQL query run via Dapper.
 */
using Dapper;
using SupportLibrary.Data;
using Calmeria.DataAccess.Shared;
using System.Collections.Generic;
using System.Linq;

namespace Calmeria.DataAccess.Ssrs
{
    public class SsrsSqlDb : AbstractDataAccess
    {
        private sealed class SsrsReportRow
        {
            public string? Name { get; set; }
            public string? Path { get; set; }
        }

        public IEnumerable<(string, string)> GetAllowedReportsForUser(string userId, ITransactionHelper t)
        {
            // The IF guard skips the SELECT when either report table is missing, so that case
            // produces no rows instead of an invalid-object error.
            string sql = $@"
                IF OBJECT_ID(N'dbo.ssrs_reports', N'U') IS NOT NULL
                    AND OBJECT_ID(N'dbo.ssrs_reports_functions', N'U') IS NOT NULL
                BEGIN
                    SELECT name as Name, path as Path FROM ssrs_reports WHERE id IN (
                        SELECT report_id FROM ssrs_reports_functions WHERE function_id IN (
                            SELECT funksjon_nr FROM brukergruppefunksjon WHERE brukergruppe_nr IN (
                                SELECT brukergruppe_nr FROM brukerbrukergruppe WHERE bruker_id = {DataHelper.GetParameterName("userId")}
                            )
                        )
                    )
                END";

            // The anonymous object's userId fills the parameter named by GetParameterName; null
            // Name or Path values pass through unchanged, since the operators only silence
            // nullability warnings.
            return DapperHelper.Query<SsrsReportRow>(sql, new { userId }, t)
                .Select(report => (report.Name!, report.Path!))
                .ToList();
        }
    }
}
