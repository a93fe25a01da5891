/*
 * Sums a result column per department or per firm for each calendar month, limited to the
 * positions that position_assignments_calc returns for a user and to rows dated within an
 * inclusive date range. Both methods follow the same path. An optional IN filter is built from the
 * selected ids and appended to a fixed query. The query runs inside the given transaction when
 * there is one, and each row is filed under the first day of its month. The reader is closed in a
 * finally block whether reading succeeds or throws.
 */
using Calmeria.Cargo.Widgets.DepartmentOvertime;
using Calmeria.Cargo.Widgets.FirmOvertime;
using Calmeria.DataAccess.Felles;
using SupportLibrary.Data;
using SupportLibrary.Extensions;
using SupportLibrary.Logging;
using System;
using System.Collections.Generic;
using System.Data;

namespace Calmeria.DataAccess.Dashboard.Widget.DepartmentOvertime
{
    [Log]
    public class OvertimeStatisticsSqlDb : AbstractDataAccess
    {
        /// <summary>
        /// Returns a map from the first day of each month to that month's department entries, and a
        /// month with no matching rows gets no key. For example, rows (department 4, month 3),
        /// (department 7, month 3) and (department 4, month 4) of one year give two keys: day 1 of
        /// month 3 holds two entries and day 1 of month 4 holds one.
        /// </summary>
        public Dictionary<DateTime, List<DepartmentOvertimeInfo>> ListDepartmentOvertimeInfo(string userId, DateTime startDate, DateTime endDate, List<int> selectedDepartments, ITransactionHelper transaction)
        {
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();

            
            IDataReader reader = null;
            try
            {
                var filterString = "";
                // A null or empty selection adds no filter, so every department reached through
                // the user's positions is counted.
                if (!selectedDepartments.IsNullOrEmpty())
                {
                    var clause = SQLHelper.ExpandInClause("dept.avdeling_nr IN ({0})", selectedDepartments);
                    // The clause is wrapped in parentheses and joined with AND, so it narrows the
                    // existing WHERE conditions rather than standing beside them.
                    filterString = " AND (" + clause + ")";
                }
                // ON 1=1 pairs every department with every position the function returns, and the
                // employee_position join then keeps only pairs where that position belongs to the
                // department. The kategori_nr value is written into the text as a constant, while
                // the user id and the dates go in as parameters. BETWEEN includes both endpoints.
                var query = $@"
                SELECT dept.avdeling_nr, dept.avdeling_navn, DATEPART(Year, dr.dato) Year, DATEPART(Month, dr.dato) Month, sum(dr.korrigert_resultat)
                    FROM avdeling dept
                JOIN position_assignments_calc(@userId0) pac ON 1=1
                JOIN employee_position pos ON pos.department_id = dept.avdeling_nr AND pos.position_id = pac.position_id
                JOIN daglig_resultat dr ON dr.ansatt_nr = pac.position_id
                WHERE dr.jobb_nr = 0 AND dr.kategori_nr = {99} AND dr.dato BETWEEN @startDate AND @endDate
                    {filterString}
                    GROUP BY dept.avdeling_nr, dept.avdeling_navn, DATEPART(Year, dr.dato), DATEPART(Month, dr.dato)
                    ORDER BY Year asc, Month asc";

                // These parameter names must match @userId0, @startDate and @endDate in the query
                // text.
                IDataParameter[] parameters =
                {
                    DataHelper.GetUserIdParam("userId0", userId),
                    DataHelper.GetParameter("startDate", startDate),
                    DataHelper.GetParameter("endDate", endDate)
                };

                var items = new Dictionary<DateTime, List<DepartmentOvertimeInfo>>();
                // When a transaction is passed, the query runs inside it; otherwise it runs
                // without one.
                reader = transaction == null
                    ? dataHelper.ExecuteReader(CommandType.Text, query, parameters)
                    : dataHelper.ExecuteReader(transaction, CommandType.Text, query, parameters);

                while (reader.Read())
                {
                    var departmentId = DataHelper.Null2IntMin(reader[0]);
                    var departmentName = DataHelper.Null2NullString(reader[1]);
                    var year = DataHelper.Null2IntMin(reader[2]);
                    var month = DataHelper.Null2IntMin(reader[3]);
                    var hours = DataHelper.Null2doubleZero(reader[4]);

                    // Day 1 of the row's month is the key, so every department of one month shares
                    // one list.
                    var date = new DateTime(year, month, 1);


                    // The first row of a month creates and registers its list, and later rows of
                    // that month append to the same list.
                    if (!items.TryGetValue(date, out var itemsInner))
                    {
                        itemsInner = new List<DepartmentOvertimeInfo>();
                        items.Add(date, itemsInner);
                    }

                    var info = new DepartmentOvertimeInfo()
                    {
                        DepartmentId = departmentId,
                        DepartmentName = departmentName,
                        Hours = hours
                    };

                    itemsInner.Add(info);
                }

                return items;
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

        /// <summary>
        /// Same flow as the department method, but rows are grouped per firm. Firms are matched
        /// through employee_position.company_id against firm.firma_nr and filtered by
        /// selectedFirms.
        /// </summary>
        public Dictionary<DateTime, List<FirmOvertimeInfo>> ListFirmOvertimeInfo(string userId, DateTime startDate, DateTime endDate, List<int> selectedFirms, ITransactionHelper transaction)
        {
            IDataHelper dataHelper = DataHelper.GetDataHelperObject();

            IDataReader reader = null;
            try
            {
                var filterString = "";
                if (!selectedFirms.IsNullOrEmpty())
                {
                    var clause = SQLHelper.ExpandInClause("firm.firma_nr IN ({0})", selectedFirms);
                    filterString = " AND (" + clause + ")";
                }

                var query = $@"
                SELECT firm.firma_nr, firm.firma_navn, DATEPART(Year, dr.dato) Year, DATEPART(Month, dr.dato) Month, sum(dr.korrigert_resultat)
                    FROM firma firm
                JOIN position_assignments_calc(@userId0) pac ON 1=1
                JOIN employee_position pos ON pos.company_id = firm.firma_nr AND pos.position_id = pac.position_id
                JOIN daglig_resultat dr ON dr.ansatt_nr = pac.position_id
                WHERE dr.jobb_nr = 0 AND dr.kategori_nr = {99} AND dr.dato BETWEEN @startDate AND @endDate
                    {filterString}
                    GROUP BY firm.firma_nr, firm.firma_navn, DATEPART(Year, dr.dato), DATEPART(Month, dr.dato)
                    ORDER BY Year asc, Month asc";

                IDataParameter[] parameters =
                {
                    DataHelper.GetUserIdParam("userId0", userId),
                    DataHelper.GetParameter("startDate", startDate),
                    DataHelper.GetParameter("endDate", endDate)
                };

                var items = new Dictionary<DateTime, List<FirmOvertimeInfo>>();
                reader = transaction == null
                    ? dataHelper.ExecuteReader(CommandType.Text, query, parameters)
                    : dataHelper.ExecuteReader(transaction, CommandType.Text, query, parameters);

                while (reader.Read())
                {
                    var firmId = DataHelper.Null2IntMin(reader[0]);
                    var firmName = DataHelper.Null2NullString(reader[1]);
                    var year = DataHelper.Null2IntMin(reader[2]);
                    var month = DataHelper.Null2IntMin(reader[3]);
                    var hours = DataHelper.Null2doubleZero(reader[4]);

                    // As in the department method, the grouped row's year and month give the day-1
                    // key for that month.
                    var date = new DateTime(year, month, 1);


                    if (!items.TryGetValue(date, out var itemsInner))
                    {
                        itemsInner = new List<FirmOvertimeInfo>();
                        items.Add(date, itemsInner);
                    }

                    var info = new FirmOvertimeInfo()
                    {
                        FirmId = firmId,
                        FirmName = firmName,
                        Hours = hours
                    };

                    itemsInner.Add(info);
                }

                return items;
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
