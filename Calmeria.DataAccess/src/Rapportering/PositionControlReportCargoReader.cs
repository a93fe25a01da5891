/*
 * Reads position-control report rows from an IDataReader: a position and its external ids,
 * employee names, schedule and cycle figures, the position's percentage and weekly hours, and
 * department data. The constructor gives DataReaderWrapper the private enum's type. Each getter
 * casts an enum member to int, uses it to select an indexArray entry, indexes the current row with
 * that entry, and passes the value through DataHelper. The properties are declared in a different
 * order from the enum, so the enum alone fixes the position each one reads.
 */
using SupportLibrary.Data;
using System.Data;
namespace Calmeria.DataAccess.Rapportering
{
    public class PositionControlReportCargoReader : DataReaderWrapper
    {
        /// <summary>
        /// PositionId is member 1 (ExternalEmployeeId is 0), so this reads indexArray[1].
        /// </summary>
        public long PositionId
        {
            get { return DataHelper.Null2LongMin(dataReader[indexArray[(int)PositionControlReportCargoReaderEnum.PositionId]]); }
        }
        public string ExternalPositionId
        {
            get { return DataHelper.Null2EmptyString(dataReader[indexArray[(int)PositionControlReportCargoReaderEnum.ExternalPositionId]]); }
        }
        public long ExternalEmployeeId
        {
            get { return DataHelper.Null2LongMin(dataReader[indexArray[(int)PositionControlReportCargoReaderEnum.ExternalEmployeeId]]); }
        }
        public int ScheduleId
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)PositionControlReportCargoReaderEnum.ScheduleId]]); }
        }
        /// <summary>
        /// Reads the CycleWorkingPercentage member, number 6. The enum has no member named
        /// CyclePositionInPercent.
        /// </summary>
        public double CyclePositionInPercent
        {
            get { return DataHelper.Null2doubleMin(dataReader[indexArray[(int)PositionControlReportCargoReaderEnum.CycleWorkingPercentage]]); }
        }
        /// <summary>
        /// CycleAverageHours is member 8 and CycleFullTimeWeekHours is member 7. These numbers are
        /// the reverse of the order in which the two properties are declared.
        /// </summary>
        public double CycleAverageHours
        {
            get { return DataHelper.Null2doubleMin(dataReader[indexArray[(int)PositionControlReportCargoReaderEnum.CycleAverageHours]]); }
        }
        public double CycleFullTimeWeekHours
        {
            get { return DataHelper.Null2doubleMin(dataReader[indexArray[(int)PositionControlReportCargoReaderEnum.CycleFullTimeWeekHours]]); }
        }
        public double CycleTolerance
        {
            get { return DataHelper.Null2doubleMin(dataReader[indexArray[(int)PositionControlReportCargoReaderEnum.CycleTolerance]]); }
        }
        public string FirstName
        {
            get { return DataHelper.Null2EmptyString(dataReader[indexArray[(int)PositionControlReportCargoReaderEnum.FirstName]]); }
        }
        public string LastName
        {
            get { return DataHelper.Null2EmptyString(dataReader[indexArray[(int)PositionControlReportCargoReaderEnum.LastName]]); }
        }
        /// <summary>
        /// PositionWorkingPercentage is member 11 and PositionFullTimeWeekHours is member 10.
        /// </summary>
        public double PositionWorkingPercentage
        {
            get { return DataHelper.Null2doubleMin(dataReader[indexArray[(int)PositionControlReportCargoReaderEnum.PositionWorkingPercentage]]); }
        }
        public double PositionFullTimeWeekHours
        {
            get { return DataHelper.Null2doubleMin(dataReader[indexArray[(int)PositionControlReportCargoReaderEnum.PositionFullTimeWeekHours]]); }
        }
        public int DepartmentId
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)PositionControlReportCargoReaderEnum.DepartmentId]]); }
        }
        public string DepartmentIdAlpha
        {
            get { return DataHelper.Null2EmptyString(dataReader[indexArray[(int)PositionControlReportCargoReaderEnum.DepartmentIdAlpha]]); }
        }
        public string DepartmentName
        {
            get { return DataHelper.Null2EmptyString(dataReader[indexArray[(int)PositionControlReportCargoReaderEnum.DepartmentName]]); }
        }
        public string ScheduleName
        {
            get { return DataHelper.Null2EmptyString(dataReader[indexArray[(int)PositionControlReportCargoReaderEnum.ScheduleName]]); }
        }
        #region Constructors

        public PositionControlReportCargoReader(IDataReader reader)
            : base(reader, typeof(PositionControlReportCargoReaderEnum))
        {
        }
        #endregion
        /// <summary>
        /// The 16 members are numbered 0 to 15 in declaration order, from ExternalEmployeeId at 0
        /// to ScheduleName at 15. Inserting or moving one shifts every later position.
        /// </summary>
        private enum PositionControlReportCargoReaderEnum
        {
            ExternalEmployeeId,
            PositionId,
            FirstName,
            LastName,
            ExternalPositionId,
            ScheduleId,
            CycleWorkingPercentage,
            CycleFullTimeWeekHours,
            CycleAverageHours,
            CycleTolerance,
            PositionFullTimeWeekHours,
            PositionWorkingPercentage,
            DepartmentId,
            DepartmentIdAlpha,
            DepartmentName,
            ScheduleName
        }
    }
}
