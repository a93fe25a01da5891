/*
 * Builds a per-employee export of one database table as a list of object arrays: first a header
 * row of column names taken from INFORMATION_SCHEMA, then one array for each matching data row.
 * Before any data is read, it looks up the zero-based positions of the columns the cargo marks as
 * sensitive and blanks those slots in every data row. Table and column identifiers from the cargo
 * are bracket-quoted into the SQL, while the employee id, the table name and the sensitive column
 * names are bound as parameters.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using SupportLibrary.Data;
using SupportLibrary.Logging;
using Calmeria.Cargo.Integration.Export;


namespace Calmeria.DataAccess.Integration
{
    public class ExportUserDataSqlDb : AbstractDataAccess
    {
        private static readonly ITraceLog Log = LogHelper.GetTraceLogger(typeof(ExportUserDataSqlDb));

        /// <summary>
        /// Returns only the header row, or an empty list, when no columns are found for the table.
        /// Otherwise it appends one masked array for each row whose ForeignKeyColumn value appears
        /// in PrimaryKeyColumn of the PrimaryKeyTable rows that have employee_id equal to
        /// employeeId.
        /// </summary>
        public List<object[]> TableToCsv(GdprReportCargo cargo, string employeeId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { employeeId, cargo, transaction });
            var dataHelper = DataHelper.GetDataHelperObject();
            IDataReader dataReader = null;

            //identify any columns in the table that need to be masked
            var sensitiveDataIndexes = GetSensitiveDataColumnsIndexes(cargo, transaction);


            //get the table headers
            var rows = GetTableHeaders(cargo.TableName, transaction);
            try
            {
                var dataParameters = new IDataParameter[] { DataHelper.GetParameter(nameof(employeeId), employeeId) };
                var whereClause = string.Empty;

                // No header row means the table name matched no column in INFORMATION_SCHEMA, so
                // the data query is skipped and the empty list is returned.
                if (rows.Any())
                {
                    if (string.IsNullOrEmpty(whereClause))
                    {
                        //make sure the tables rows belong to the person
                        whereClause =
                            "WHERE " + QuoteIdentifier(cargo.ForeignKeyColumn) +
                            " IN (SELECT " + QuoteIdentifier(cargo.PrimaryKeyColumn) + " FROM " + QuoteIdentifier(cargo.PrimaryKeyTable) + " WHERE employee_id = " + DataHelper.GetParameterName(nameof(employeeId)) + ")";
                    }
                }
                else
                { //meaning this means that there is no matching headers we should return it with null fields.
                    return rows;
                }

                var selectSqlToExportCustData = "SELECT * FROM " + QuoteIdentifier(cargo.TableName) + " " + whereClause;

                dataReader = string.IsNullOrEmpty(employeeId)
                    ? dataHelper.ExecuteReader(transaction, CommandType.Text, selectSqlToExportCustData) : dataHelper.ExecuteReader(transaction, CommandType.Text, selectSqlToExportCustData, dataParameters);
                while (dataReader.Read())
                {
                    // SELECT * returns columns in ordinal order, the same order the header row
                    // uses, so the zero-based sensitive indexes, which are taken from ordinal
                    // positions, line up with the slots of this array.
                    var row = new object[dataReader.FieldCount];
                    dataReader.GetValues(row);
                    rows.Add(CleanSensitiveValues(row, sensitiveDataIndexes));
                }
            }
            finally
            {
                dataReader?.Close();
            }
            Log.TraceExit(rows);
            return rows;
        }

        private List<object[]> GetTableHeaders(string tableName, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { tableName, transaction });
            var dataHelper = DataHelper.GetDataHelperObject();
            IDataReader reader = null;
            var rows = new List<object[]>();

            try
            {
                // Sorting by ORDINAL_POSITION in descending order makes the first row read carry
                // the largest position, and that value sets the header length. Each name then goes
                // to slot position minus one. For example, positions 3, 2, 1 create a 3-slot array
                // filled at 2, 1, 0.
                var strQuery = "SELECT ordinal_position, column_name FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME = " +
                         DataHelper.GetParameterName(nameof(tableName)) +
                         " ORDER BY ORDINAL_POSITION DESC";
                reader = dataHelper.ExecuteReader(transaction, CommandType.Text, strQuery,
                    new IDataParameter[] { DataHelper.GetParameter(nameof(tableName), tableName) });

                object[] headerRow = null;

                while (reader.Read())
                {
                    int ordinalPosition = Convert.ToInt32(reader[0]);
                    if (headerRow == null)
                    {
                        headerRow = new object[ordinalPosition];
                    }
                    headerRow[ordinalPosition - 1] = reader[1];
                }
                // A table with no columns gives an empty list rather than a list holding a null
                // header.
                if (headerRow != null)
                {
                    rows.Add(headerRow);
                }
            }
            finally
            {
                reader?.Close();
            }
            Log.TraceExit(rows);
            return rows;
        }

        private int[] GetSensitiveDataColumnsIndexes(GdprReportCargo cargo, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { cargo, transaction });
            var dataHelper = DataHelper.GetDataHelperObject();
            IDataReader reader = null;

            // Returns null when no sensitive columns are named; CleanSensitiveValues treats null
            // as nothing to mask.
            if (cargo.SensitiveDataColumns == null) return null;

            var i = cargo.SensitiveDataColumns.Count;
            // Sized by the requested count. If some names are not found, the unfilled leading
            // slots are dropped before returning.
            var rows = new int[i];
            try
            {
                var parameters = new List<IDataParameter> { DataHelper.GetParameter(nameof(cargo.TableName), cargo.TableName) };
                var columnParameterNames = new List<string>();
                foreach (var columnName in cargo.SensitiveDataColumns)
                {
                    // Each requested name gets its own numbered parameter (sensitiveColumn0,
                    // sensitiveColumn1, and so on), so the names are bound in the IN list instead
                    // of being spliced into the SQL text.
                    var parameterName = "sensitiveColumn" + columnParameterNames.Count;
                    columnParameterNames.Add(DataHelper.GetParameterName(parameterName));
                    parameters.Add(DataHelper.GetParameter(parameterName, columnName));
                }
                // With an empty name list the IN list becomes '', which keeps the SQL valid while
                // matching no named column.
                var sensitiveDataColumns = columnParameterNames.Count == 0 ? "''" : string.Join(", ", columnParameterNames);
                var strQuery = "SELECT ordinal_position, column_name FROM INFORMATION_SCHEMA.COLUMNS WHERE TABLE_NAME = " +
                         DataHelper.GetParameterName(nameof(cargo.TableName)) +
                         " AND COLUMN_NAME IN (" +
                         sensitiveDataColumns +
                         ") ORDER BY ORDINAL_POSITION DESC";

                reader = dataHelper.ExecuteReader(transaction, CommandType.Text, strQuery, parameters.ToArray());

                // Rows arrive in descending position and are written from the end of the array
                // backwards, so the kept tail is in ascending order. For example, if three names
                // are asked for and positions 7 and 2 are found, the code sets rows[2]=6 and
                // rows[1]=1, i ends at 1, and Skip(1) returns [1, 6].
                while (reader.Read())
                {
                    //(1-index based to 0- index based)
                    rows[i - 1] = Convert.ToInt32(reader[0]) - 1;
                    i--;
                }
            }
            finally
            {
                reader?.Close();
            }
            return rows.Skip(i).ToArray();
        }

        /// <summary>
        /// Wraps each dot-separated part in square brackets and doubles any closing bracket inside
        /// it, so "dbo.My]Table" becomes "[dbo].[My]]Table]"; a null name becomes "[]".
        /// </summary>
        private static string QuoteIdentifier(string name)
        {
            return string.Join(".", (name ?? string.Empty).Split('.')
                .Select(part => "[" + part.Replace("]", "]]") + "]"));
        }

        /// <summary>
        /// Overwrites the sensitive slots of the row in place with empty strings and returns the
        /// same array; a null index array leaves the row unchanged.
        /// </summary>
        private object[] CleanSensitiveValues(object[] data, int[] sensitiveDataIndexes)
        {
            if (sensitiveDataIndexes != null)
            {
                sensitiveDataIndexes.ToList().ForEach(x => { data[x] = string.Empty; });
            }
            return data;
        }
    }
}
