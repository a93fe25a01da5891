/*
 * Reads and writes single rows of the feature_flag table through DapperHelper, both within the
 * caller's transaction. Placeholders come from DataHelper.GetParameterName and are bound by
 * matching property names on an anonymous object, so the name used in the SQL and the property
 * name must agree.
 */
using Calmeria.Cargo.Config;
using Calmeria.DataAccess.Shared;
using SupportLibrary.Data;
using SupportLibrary.Logging;
using System;

namespace Calmeria.DataAccess.Config
{
    [Log]
    public class FeatureFlagSqlDb : AbstractDataAccess
    {
        /// <summary>
        /// Returns null when no row has the key, because QuerySingleOrDefault then yields null and
        /// the ?. stops there; otherwise it returns the stored IsEnabled value.
        /// </summary>
        public bool? GetFlag(String flagKey, ITransactionHelper t)
        {
            return DapperHelper.QuerySingleOrDefault<FeatureFlagCargo>(
                @"
                SELECT flag_key FlagKey, is_enabled IsEnabled, updated_at UpdatedAt, description Description
                FROM feature_flag
                WHERE flag_key = " + DataHelper.GetParameterName("flagKey"),
                new
                {
                    flagKey
                },
                t)?.IsEnabled;
        }

        public void UpsertFlag(String flagKey, bool isEnabled, ITransactionHelper t)
        {
            // This is a "SQL Server merge" statement, which relies on flag_key being a PRIMARY KEY or have a UNIQUE INDEX created
            // to stop the insert failing due to a race condition
            DapperHelper.Execute(
                @"
                MERGE feature_flag AS target
                USING (SELECT " + DataHelper.GetParameterName("flagKey") + @" AS flag_key) AS source
                ON target.flag_key = source.flag_key
                WHEN MATCHED THEN
                    UPDATE SET
                        is_enabled = " + DataHelper.GetParameterName("isEnabled") + @",
                        updated_at = SYSUTCDATETIME()
                WHEN NOT MATCHED THEN
                    INSERT (flag_key, is_enabled, updated_at)
                    VALUES ("+DataHelper.GetParameterName("flagKey")+", "+DataHelper.GetParameterName("isEnabled") + ", SYSUTCDATETIME());",
                new
                {
                    flagKey,
                    isEnabled
                },
                t);
        }
    }
}
