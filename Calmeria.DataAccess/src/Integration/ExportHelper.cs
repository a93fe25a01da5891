/*
 * Adds a wage-group filter to an export query the caller is assembling. When the setup selects by
 * wage group, it gathers the matching position ids, loads them into a table-valued parameter and
 * appends an INNER JOIN on it to the caller's StringBuilder.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Text;
using Calmeria.Cargo;
using Calmeria.Cargo.Integration.Export;
using SupportLibrary.Data;
using SupportLibrary.Exceptions;

namespace Calmeria.DataAccess.Integration
{
    internal class ExportHelper
    {
        private static DataTable ToPositionIdTvp(IEnumerable<long> ids)
        {
            var dt = new DataTable();
            dt.Columns.Add("Id", typeof(long));  // matches ID
            foreach (var id in ids)
                dt.Rows.Add(id);
            return dt;
        }

        internal static void AddWageGroupTvpIfNeeded(
            long ansattNr,
            ExportSetupCargo exportSetupCargo,
            ManualExportCargo manualExportCargo,
            List<IDataParameter> parameterList,
            StringBuilder sql,
            ITransactionHelper transaction)
        {
            // Only selection mode 4 is handled; any other value leaves sql and parameterList
            // untouched.
            if (exportSetupCargo.Selection != 4)
                return;

            // With AssignedEmployeesOnly set, ids come from assigned employees whose WageGroupId
            // text matches a selected id; otherwise the employees in the selected groups are
            // fetched, and int.Parse throws on a non-numeric id.
            var positionIds = exportSetupCargo.AssignedEmployeesOnly ? exportSetupCargo.AssignedEmployees
                    .Where(x => manualExportCargo.SelectionIdsList.Contains(x.Value.WageGroupId.ToString()))
                    .Select(x => x.Value.PositionId).ToList() :
                    new AnsattSqlDB().ListAllEmployeesInWageGroups(manualExportCargo.SelectionIdsList.Select(int.Parse).ToList(),
                                                                   manualExportCargo.Todate,
                                                                   new RegistrationMethodEnum(),
                                                                   transaction);
            if (!positionIds.Any())
            {
                var ex = new DataNotFoundException("No employees with selected wageGroups") { ResourceName = "WinTidFM_Generell_DataFantesIkke" };
                throw ex;
            }

            // The empty check runs before this filter, so an ansattNr outside the groups yields an
            // empty table and no rows rather than the exception; -1 means no single-employee
            // filter.
            if (ansattNr != -1)
                positionIds = positionIds.Where(x => x == ansattNr).ToList();

            var positionIdTable = ToPositionIdTvp(positionIds);
            parameterList.Add(DataHelper.GetStructuredParameter("@PositionIds", positionIdTable, "dbo.BigintIdList"));
            // The join refers to alias ep, so the caller's SQL must already alias a table as ep at
            // a point where a join is valid.
            sql.AppendLine("INNER JOIN @PositionIds AS tvp ON tvp.Id = ep.position_id");
        }
    }
}
