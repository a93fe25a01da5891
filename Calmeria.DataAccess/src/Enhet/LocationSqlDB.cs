/*
 * Runs the list, read, insert, update, delete and in-use SQL for the Location table through
 * DapperHelper, passing the caller's ITransactionHelper to every call. Statements join fixed SQL
 * text with placeholders from DataHelper.GetParameterName. The values travel in anonymous objects
 * whose property names match those placeholders, so a renamed placeholder or property breaks the
 * binding. IsLocationInUse probes four other tables for the same id.
 */
using System.Collections.Generic;
using log4net;
using Calmeria.Cargo.Enhet;
using static Dapper.SqlMapper;
using Calmeria.DataAccess.Shared;
using SupportLibrary.Data;
using SupportLibrary.Exceptions;
using SupportLibrary.Logging;
using System.Data.Common;
using System.Runtime.ConstrainedExecution;

namespace Calmeria.DataAccess.Enhet
{
    [LogAttribute]
    public class LocationSqlDB : AbstractDataAccess
    {
        public List<LocationCargo> ListLocations(ITransactionHelper t)
        {
            // There is no WHERE clause, so every Location row is returned.
            var statement = "SELECT location_id, display_id, name FROM Location";

            return DapperHelper.Query<LocationCargo>(statement, t).AsList();
        }
        public LocationCargo GetLocationById(int locationId, ITransactionHelper t)
        {
            string statement = "SELECT location_id, display_id, name FROM Location WHERE location_id = " +
                DataHelper.GetParameterName("locationId");

            var args = new { locationId = locationId };

            return DapperHelper.QuerySingleOrDefault<LocationCargo>(statement, args, t);
        }

        public int AddLocation(LocationCargo location, ITransactionHelper t)
        {
            // OUTPUT INSERTED.location_id makes SQL Server return the location_id the database
            // assigned to the new row, and ExecuteScalar hands that single value back as an int.
            string statement =
                $"INSERT INTO Location (display_id, name) " +
                $"OUTPUT INSERTED.location_id " +
                $"VALUES ({DataHelper.GetParameterName("DisplayId")}, {DataHelper.GetParameterName("Name")})";

            // The anonymous members take the names DisplayId and Name from the source properties,
            // which matches the two placeholders above.
            var args = new { location.DisplayId, location.Name };

            return DapperHelper.ExecuteScalar<int>(statement, args, t);
        }

        public int UpdateLocation(LocationCargo location, ITransactionHelper t)
        {
            // OUTPUT INSERTED.location_id returns the id of the updated row. When no row has the
            // given LocationId, the statement outputs nothing.
            string statement =
               $"UPDATE Location SET display_id = {DataHelper.GetParameterName("DisplayId")}, name = {DataHelper.GetParameterName("Name")} " +
               $"OUTPUT INSERTED.location_id " +
               $"WHERE location_id = {DataHelper.GetParameterName("LocationId")}";

            var args = new { location.DisplayId, location.Name, location.LocationId };

            return DapperHelper.ExecuteScalar<int>(statement, args, t);
        }

        public void DeleteLocation(int locationId, ITransactionHelper t)
        {
            string sql = $"DELETE FROM Location WHERE location_id = {DataHelper.GetParameterName("locationId")}";
            object args = new { locationId = locationId };

            DapperHelper.Execute(sql, args, t);
        }

        public bool IsLocationInUse(int id, ITransactionHelper t)
        {
            // SELECT TOP 1 1 yields one row holding 1 when any of the four EXISTS tests finds the
            // id, and no row otherwise. The row is drawn from the location table, so a match also
            // needs at least one row there. The embedded line breaks and spaces only lay out the
            // SQL text.
            string statement =
                "SELECT TOP 1 1 FROM location l WHERE\r\n            " +
                $"EXISTS (SELECT * FROM work_schedule_template WHERE location_id = {DataHelper.GetParameterName("id")})\r\n            OR\r\n            " +
                $"EXISTS(SELECT * FROM shift_type WHERE location_id = {DataHelper.GetParameterName("secondId")})\r\n            OR\r\n            " +
                $"EXISTS(SELECT * FROM work_schedule_overview_row WHERE location_id = {DataHelper.GetParameterName("thirdId")})\r\n            OR\r\n            " +
                $"EXISTS(SELECT * FROM shift_summary WHERE location_id = {DataHelper.GetParameterName("fourthId")})";

            // Each placeholder has its own name, so the same id is bound four times, once per
            // EXISTS test. For example, id 7 sets id, secondId, thirdId and fourthId all to 7.
            object args = new { id, secondId = id, thirdId = id, fourthId = id };

            int res = DapperHelper.ExecuteScalar<int>(statement, args, t);

            // The query selects 1 on a match, so a result of 1 gives true.
            return res > 0;
        }
    }
}
