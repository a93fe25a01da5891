/*
 * Loads the start and end dates of every employee row except the one whose id equals -999, and
 * returns one interval per employee. Rows come back in whatever order the database yields them,
 * since the query has no ORDER BY.
 */
using Calmeria.Cargo.Widgets.EmployeeHeadcount;
using SupportLibrary.Data;
using SupportLibrary.Logging;
using System.Collections.Generic;
using System.Data;

namespace Calmeria.DataAccess.Dashboard.Widget.EmployeeHeadcount
{
    [Log]
    public class EmployeeHeadcountSqlDb : AbstractDataAccess
    {
        public List<EmployeeWorkIntervalInfo> ListEmployeeWorkInfo(ITransactionHelper transaction)
        {
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();

            IDataReader reader = null;
            try
            {
                // The excluded id goes in as a parameter rather than being written into the SQL
                // text.
                IDataParameter[] parameters =
                {
                    DataHelper.GetParameter("EMPLOYEE_RESIGNED_EMPLOYEEID",
                        -999)
                };

                var q =
                    "SELECT employee_start_date, employee_end_date FROM employee WHERE employee_id <> @EMPLOYEE_RESIGNED_EMPLOYEEID";

                var headcounts = new List<EmployeeWorkIntervalInfo>();
                reader = transaction == null
                    ? dataHelper.ExecuteReader(CommandType.Text, q, parameters)
                    : dataHelper.ExecuteReader(transaction, CommandType.Text, q, parameters);
                while (reader.Read())
                {
                    var empStartDate = DataHelper.Null2EmptyDateTime(reader[0]);
                    // The end date uses a nullable conversion, while the start date does not.
                    var empEndDate = DataHelper.Null2NullableDateTime(reader[1]);

                    var info = new EmployeeWorkIntervalInfo() { EndDate = empEndDate, StartDate = empStartDate };

                    headcounts.Add(info);
                }

                // When no rows match, the caller gets an empty list, not null.
                return headcounts;
            }
            finally
            {
                // Make sure to close the data reader so the commonly used connection can be closed.
                if (reader != null)
                {
                    reader.Close();
                }
            }
        }
    }
}
