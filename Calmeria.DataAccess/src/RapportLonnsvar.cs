/*
 * Holds two read-only views over report result sets. The first covers absence rows with absence
 * code, period, percentage and hour/day measures. The second covers rows that pair overtime and
 * work-hour totals over several windows with boolean violation flags and handling details. Both
 * work the same way: a private enum lists the columns, the constructor passes the enum type to
 * DataReaderWrapper, and each property reads one column of the current row. It does so by casting
 * the member to an int, looking up indexArray, and converting the raw value with a DataHelper
 * helper into a fixed C# type.
 */
using System;
using System.Data;
using SupportLibrary.Data;

namespace Calmeria.DataAccess
{
    /// <summary>
    /// Several measures come in three forms: plain, Original and All, for example AbsenceHours,
    /// AbsenceHoursOriginal and AbsenceHoursAll. Each form reads its own column, so callers must
    /// pick the form they need; none is derived from another here.
    /// </summary>
    public class AbsenceReportResultsReader : DataReaderWrapper
    {
        /// <summary>
        /// The 23 members' positions select indexArray slots. For example, ExternalEmployeeId is
        /// member 22, so its getter reads indexArray[22]. Appending after it leaves existing slots
        /// alone, while inserting earlier shifts every later slot.
        /// </summary>
        enum AbsenceReportResultsReaderEnum
        {
            EmployeeId,
            PositionId,
            EmployeeName,
            DepartmentName,
            DepartmentNo,
            DepartmentNoAlpha,
            AbsenceCodeName,
            AbsenceCodeNo,
            FromDate,
            ToDate,
            AbsencePercentage,
            AbsenceHours,
            AbsenceHoursOriginal,
            AbsenceDays,
            AbsenceDaysOriginal,
            AbsenceDaysTotal,
            AbsenceDaysTotalOriginal,
            FromDateAll,
            ToDateAll,
            AbsenceHoursAll,
            AbsenceDaysAll,
            AbsenceDaysTotalAll,
            ExternalEmployeeId
        }

        /// <summary>
        /// Read as int, while PositionId and ExternalEmployeeId are long. The three identifiers
        /// therefore need conversion before being compared or stored together.
        /// </summary>
        public int EmployeeId
        {
            get{return DataHelper.Null2IntMin(dataReader[indexArray[(int)AbsenceReportResultsReaderEnum.EmployeeId]]);}
        }
        public long PositionId
        {
            get { return DataHelper.Null2LongMin(dataReader[indexArray[(int)AbsenceReportResultsReaderEnum.PositionId]]); }
        }
        public string EmployeeName
        {
            get { return DataHelper.Null2EmptyString(dataReader[indexArray[(int)AbsenceReportResultsReaderEnum.EmployeeName]]); }
        }
        public string DepartmentName
        {
            get { return DataHelper.Null2EmptyString(dataReader[indexArray[(int)AbsenceReportResultsReaderEnum.DepartmentName]]); }
        }
        /// <summary>
        /// Read as long here, while the same idea is an int in the attendance reader. The text form
        /// comes from a separate column through DepartmentNoAlpha.
        /// </summary>
        public long DepartmentNo
        {
            get { return DataHelper.Null2LongMin(dataReader[indexArray[(int)AbsenceReportResultsReaderEnum.DepartmentNo]]); } 
        }
        public string DepartmentNoAlpha
        {
            get { return DataHelper.Null2EmptyString(dataReader[indexArray[(int)AbsenceReportResultsReaderEnum.DepartmentNoAlpha]]); }
        }
        public string AbsenceCodeName
        {
            get { return DataHelper.Null2EmptyString(dataReader[indexArray[(int)AbsenceReportResultsReaderEnum.AbsenceCodeName]]); }
        }
        public int AbsenceCodeNo
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)AbsenceReportResultsReaderEnum.AbsenceCodeNo]]); }
        }
        public DateTime FromDate
        {
            get { return DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int)AbsenceReportResultsReaderEnum.FromDate]]); }
        }
        public DateTime ToDate
        {
            get { return DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int)AbsenceReportResultsReaderEnum.ToDate]]); }
        }
        /// <summary>
        /// Returned as a double with no scaling or bounds applied here, so its range is whatever
        /// the result set supplies.
        /// </summary>
        public double AbsencePercentage
        {
            get { return DataHelper.Null2doubleMin(dataReader[indexArray[(int)AbsenceReportResultsReaderEnum.AbsencePercentage]]); }
        }
        /// <summary>
        /// The Original properties are declared before the plain ones but use their own members: 12
        /// for hours, 14 for days and 16 for days total. The plain values are 11, 13 and 15.
        /// </summary>
        public double AbsenceHoursOriginal
        {
            get { return DataHelper.Null2doubleMin(dataReader[indexArray[(int)AbsenceReportResultsReaderEnum.AbsenceHoursOriginal]]); }
        }
        public double AbsenceDaysOriginal
        {
            get { return DataHelper.Null2doubleMin(dataReader[indexArray[(int)AbsenceReportResultsReaderEnum.AbsenceDaysOriginal]]); }
        }
        /// <summary>
        /// Day totals are read as int through Null2IntMin, while AbsenceDays and
        /// AbsenceDaysOriginal are doubles. Callers mixing a total with a day count are mixing int
        /// and double.
        /// </summary>
        public int AbsenceDaysTotalOriginal
        {
            // this.dataReader and dataReader name the same inherited field. The prefix used in
            // some getters changes nothing.
            get { return DataHelper.Null2IntMin(this.dataReader[indexArray[(int)AbsenceReportResultsReaderEnum.AbsenceDaysTotalOriginal]]); }
        }
        public double AbsenceHours
        {
            get { return DataHelper.Null2doubleMin(dataReader[indexArray[(int)AbsenceReportResultsReaderEnum.AbsenceHours]]); }
        }
        public double AbsenceDays
        {
            get { return DataHelper.Null2doubleMin(dataReader[indexArray[(int)AbsenceReportResultsReaderEnum.AbsenceDays]]); }
        }
        public int AbsenceDaysTotal
        {
            get { return DataHelper.Null2IntMin(this.dataReader[indexArray[(int)AbsenceReportResultsReaderEnum.AbsenceDaysTotal]]); }
        }
        /// <summary>
        /// The All forms use members 17 to 21, columns separate from FromDate, ToDate and the plain
        /// totals. Reading FromDateAll never touches the FromDate column.
        /// </summary>
        public DateTime FromDateAll
        {
            get { return DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int)AbsenceReportResultsReaderEnum.FromDateAll]]); }
        }
        public DateTime ToDateAll
        {
            get { return DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int)AbsenceReportResultsReaderEnum.ToDateAll]]); }
        }
        public double AbsenceHoursAll
        {
            get { return DataHelper.Null2doubleMin(dataReader[indexArray[(int)AbsenceReportResultsReaderEnum.AbsenceHoursAll]]); }
        }
        public double AbsenceDaysAll
        {
            get { return DataHelper.Null2doubleMin(dataReader[indexArray[(int)AbsenceReportResultsReaderEnum.AbsenceDaysAll]]); }
        }
        public int AbsenceDaysTotalAll
        {
            get { return DataHelper.Null2IntMin(this.dataReader[indexArray[(int)AbsenceReportResultsReaderEnum.AbsenceDaysTotalAll]]); }
        }
        /// <summary>
        /// The last member, 22, read as long. Keep it last or update the enum if columns are
        /// appended.
        /// </summary>
        public long ExternalEmployeeId
        {
            get
            {
                return DataHelper.Null2LongMin(this.dataReader[indexArray[(int)AbsenceReportResultsReaderEnum.ExternalEmployeeId]]);
            }
        }

        /// <summary>
        /// The enum type passed here is the only column description given to the base. indexArray
        /// is not set in this class, so the getters rely on this call.
        /// </summary>
        public AbsenceReportResultsReader(System.Data.IDataReader reader) : base(reader, typeof(AbsenceReportResultsReaderEnum))
        {
        }
    }

    /// <summary>
    /// Each row carries the employee and department identity, CalculatedDate and IsFutureSum, and
    /// then overtime and work-hour totals for today, the current week, 4, 26 and 52 weeks, and
    /// 8-week averages. Matching bool violation flags, rest-violation hours, SetupId and handling
    /// details follow.
    /// </summary>
    public class AmlReportResultsCargoReader : DataReaderWrapper
    {
        /// <summary>
        /// There are 39 members, mixing PascalCase and snake_case names. Properties rename the
        /// snake_case ones, for example IsFutureSum reads is_future_sum (member 9), so searching
        /// for a property name will not find its member. Slot numbers follow this order, from
        /// EmployeeId at 0 to position_end_date at 38.
        /// </summary>
        enum AmlReportResultsCargoReaderEnum
        {
          EmployeeId,
          PositionId,
          ExternalEmployeeId,
          CalculatedDate,
          FirstName,
          LastName,
          DepartmentId,
          DepartmentIdAlpha,
          DepartmentName,
          is_future_sum,
          overtime_today,
          overtime_current_week,
          overtime_cur_week_stipulated,
          overtime_4_weeks,
          overtime_26_weeks,
          overtime_52_weeks,
          violation_overtime_1wk,
          violation_overtime_4wk,
          violation_overtime_26wk,
          violation_overtime_52wk,
          workhours_today,
          workhours_current_week,
          workhours_8wk_avg_actual,
          workhours_8wk_avg_stipulated,
          violation_workhours_today,
          violation_workhours_week,
          violation_wrkh_week_stipulated,
          violation_rest_day,
          violation_rest_day_hours,
          violation_rest_week,
          violation_rest_week_hours,
          violation_workhours_8wk_avg,
          violation_26wk_avg,
          violation_52wk_avg,
          setup_id,
          user_comment,
          handled_by_user_id,
          handled_date_time,
          position_end_date
        }

        /// <summary>
        /// Declared before the properties, unlike the absence reader, but it does the same thing:
        /// it forwards the reader and the enum type.
        /// </summary>
        public AmlReportResultsCargoReader(System.Data.IDataReader reader) : base(reader, typeof(AmlReportResultsCargoReaderEnum))
        {
        }
        public int EmployeeId
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)AmlReportResultsCargoReaderEnum.EmployeeId]]); }
        }

        public long PositionId
        {
            get { return DataHelper.Null2LongMin(dataReader[indexArray[(int)AmlReportResultsCargoReaderEnum.PositionId]]); }
        }

        public long ExternalEmployeeId
        {
            get { return DataHelper.Null2LongMin(dataReader[indexArray[(int)AmlReportResultsCargoReaderEnum.ExternalEmployeeId]]); }
        }

        public DateTime CalculatedDate
        {
            get { return DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int)AmlReportResultsCargoReaderEnum.CalculatedDate]]); }
        }

        public string FirstName
        {
            get { return DataHelper.Null2EmptyString(dataReader[indexArray[(int)AmlReportResultsCargoReaderEnum.FirstName]]); }
        }

        public string LastName
        {
            get { return DataHelper.Null2EmptyString(dataReader[indexArray[(int)AmlReportResultsCargoReaderEnum.LastName]]); }
        }

        /// <summary>
        /// Read as int, while PositionId and ExternalEmployeeId are long. DepartmentIdAlpha holds
        /// the text form from its own column.
        /// </summary>
        public int DepartmentId
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)AmlReportResultsCargoReaderEnum.DepartmentId]]); }
        }

        public string DepartmentIdAlpha
        {
            get { return DataHelper.Null2EmptyString(dataReader[indexArray[(int)AmlReportResultsCargoReaderEnum.DepartmentIdAlpha]]); }
        }

        public string DepartmentName
        {
            get { return DataHelper.Null2EmptyString(dataReader[indexArray[(int)AmlReportResultsCargoReaderEnum.DepartmentName]]); }
        }

        /// <summary>
        /// Flag columns go through Int2bool. This property and every Violation flag return a plain
        /// bool, which has no third state for a missing value.
        /// </summary>
        public bool IsFutureSum
        {
            get { return DataHelper.Int2bool(dataReader[indexArray[(int)AmlReportResultsCargoReaderEnum.is_future_sum]]); }
        }

        public double OvertimeToday
        {
            get { return DataHelper.Null2doubleMin(dataReader[indexArray[(int)AmlReportResultsCargoReaderEnum.overtime_today]]); }
        }

        public double OvertimeCurrentWeek
        {
            get { return DataHelper.Null2doubleMin(dataReader[indexArray[(int)AmlReportResultsCargoReaderEnum.overtime_current_week]]); }
        }

        /// <summary>
        /// Reads overtime_cur_week_stipulated (member 12), whose abbreviation differs from the
        /// property name.
        /// </summary>
        public double OvertimeCurrentWeekStipulated
        {
            get { return DataHelper.Null2doubleMin(dataReader[indexArray[(int)AmlReportResultsCargoReaderEnum.overtime_cur_week_stipulated]]); }
        }

        public double Overtime4Weeks
        {
            get { return DataHelper.Null2doubleMin(dataReader[indexArray[(int)AmlReportResultsCargoReaderEnum.overtime_4_weeks]]); }
        }

        public double Overtime26Weeks
        {
            get { return DataHelper.Null2doubleMin(dataReader[indexArray[(int)AmlReportResultsCargoReaderEnum.overtime_26_weeks]]); }
        }

        public double Overtime52Weeks
        {
            get { return DataHelper.Null2doubleMin(dataReader[indexArray[(int)AmlReportResultsCargoReaderEnum.overtime_52_weeks]]); }
        }

        /// <summary>
        /// Reads violation_overtime_1wk (member 16). The 4, 26 and 52 week flags follow the same
        /// pattern with members 17 to 19, each flag separate from the matching overtime total.
        /// </summary>
        public bool ViolationOvertime1Week
        {
            get { return DataHelper.Int2bool(dataReader[indexArray[(int)AmlReportResultsCargoReaderEnum.violation_overtime_1wk]]); }
        }

        public bool ViolationOvertime4Week
        {
            get { return DataHelper.Int2bool(dataReader[indexArray[(int)AmlReportResultsCargoReaderEnum.violation_overtime_4wk]]); }
        }
        public bool ViolationOvertime26Week
        {
            get { return DataHelper.Int2bool(dataReader[indexArray[(int)AmlReportResultsCargoReaderEnum.violation_overtime_26wk]]); }
        }
        public bool ViolationOvertime52Week
        {
            get { return DataHelper.Int2bool(dataReader[indexArray[(int)AmlReportResultsCargoReaderEnum.violation_overtime_52wk]]); }
        }

        public double WorkhoursToday
        {
            get { return DataHelper.Null2doubleMin(dataReader[indexArray[(int)AmlReportResultsCargoReaderEnum.workhours_today]]); }
        }

        public double WorkhoursCurrentWeek
        {
            get { return DataHelper.Null2doubleMin(dataReader[indexArray[(int)AmlReportResultsCargoReaderEnum.workhours_current_week]]); }
        }

        /// <summary>
        /// The property drops "avg" from its name but reads workhours_8wk_avg_actual (member 22).
        /// Workhours8WeekStipulated reads member 23.
        /// </summary>
        public double Workhours8WeekActual
        {
            get { return DataHelper.Null2doubleMin(dataReader[indexArray[(int)AmlReportResultsCargoReaderEnum.workhours_8wk_avg_actual]]); }
        }

        public double Workhours8WeekStipulated
        {
            get { return DataHelper.Null2doubleMin(dataReader[indexArray[(int)AmlReportResultsCargoReaderEnum.workhours_8wk_avg_stipulated]]); }
        }

        public bool ViolationWorkhoursToday
        {
            get { return DataHelper.Int2bool(dataReader[indexArray[(int)AmlReportResultsCargoReaderEnum.violation_workhours_today]]); }
        }

        public bool ViolationWorkhoursWeek
        {
            get { return DataHelper.Int2bool(dataReader[indexArray[(int)AmlReportResultsCargoReaderEnum.violation_workhours_week]]); }
        }

        /// <summary>
        /// Reads violation_wrkh_week_stipulated (member 26). It is a flag separate from
        /// ViolationWorkhoursWeek (member 25), so the two can differ on the same row.
        /// </summary>
        public bool ViolationWorkhoursWeekStipulated
        {
            get { return DataHelper.Int2bool(dataReader[indexArray[(int)AmlReportResultsCargoReaderEnum.violation_wrkh_week_stipulated]]); }
        }

        public bool ViolationRestDay
        {
            get { return DataHelper.Int2bool(dataReader[indexArray[(int)AmlReportResultsCargoReaderEnum.violation_rest_day]]); }
        }
        /// <summary>
        /// Each rest check has a bool flag and a separate double hours column: members 27 and 28
        /// for the day, 29 and 30 for the week. The getters do not link a flag to its hours value.
        /// </summary>
        public double ViolationRestDayHours
        {
            get { return DataHelper.Null2doubleMin(dataReader[indexArray[(int)AmlReportResultsCargoReaderEnum.violation_rest_day_hours]]); }
        }

        public bool ViolationRestWeek
        {
            get { return DataHelper.Int2bool(dataReader[indexArray[(int)AmlReportResultsCargoReaderEnum.violation_rest_week]]); }
        }

        public double ViolationRestWeekHours
        {
            get { return DataHelper.Null2doubleMin(dataReader[indexArray[(int)AmlReportResultsCargoReaderEnum.violation_rest_week_hours]]); }
        }

        /// <summary>
        /// Reads violation_workhours_8wk_avg (member 31), separate from the 8-week totals at
        /// members 22 and 23.
        /// </summary>
        public bool ViolationWorkhours8WeekAverage
        {
            get { return DataHelper.Int2bool(dataReader[indexArray[(int)AmlReportResultsCargoReaderEnum.violation_workhours_8wk_avg]]); }
        }


        /// <summary>
        /// Uses members 32 and 33 (26 and 52 weeks). These flags are separate from the
        /// overtime-period flags at members 18 and 19.
        /// </summary>
        public bool Violation26WeeksAverage
        {
            get { return DataHelper.Int2bool(dataReader[indexArray[(int)AmlReportResultsCargoReaderEnum.violation_26wk_avg]]); }
        }

        public bool Violation52WeeksAverage
        {
            get { return DataHelper.Int2bool(dataReader[indexArray[(int)AmlReportResultsCargoReaderEnum.violation_52wk_avg]]); }
        }

        /// <summary>
        /// Read as int from setup_id (member 34).
        /// </summary>
        public int SetupId
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)AmlReportResultsCargoReaderEnum.setup_id]]); }
        }

        public string UserComment
        {
            get { return DataHelper.Null2EmptyString(dataReader[indexArray[(int)AmlReportResultsCargoReaderEnum.user_comment]]); }
        }
        /// <summary>
        /// Returned as a string even though its name ends in Id, because it goes through
        /// Null2EmptyString.
        /// </summary>
        public string HandledByUserId
        {
            get { return DataHelper.Null2EmptyString(dataReader[indexArray[(int)AmlReportResultsCargoReaderEnum.handled_by_user_id]]); }
        }

        public DateTime HandledDateTime
        {
            get { return DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int)AmlReportResultsCargoReaderEnum.handled_date_time]]); }
        }

        /// <summary>
        /// The only nullable property in either reader of this file. Null2NullableDateTime returns
        /// DateTime?, while HandledDateTime and the other dates are plain DateTime, so callers must
        /// handle the case with no value.
        /// </summary>
        public DateTime? PositionEndDate
        {
            get { return DataHelper.Null2NullableDateTime(this.dataReader[indexArray[(int)AmlReportResultsCargoReaderEnum.position_end_date]]); }
        }
    }
}
