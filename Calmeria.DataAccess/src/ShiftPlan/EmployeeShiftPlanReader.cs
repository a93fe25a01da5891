/*
 * Exposes the current row of an employee shift-plan result as typed properties over the wrapped
 * IDataReader. Each property reads the row again on every access and finds its column by passing
 * the private enum's value through indexArray; that enum type is handed to the base constructor.
 */
namespace Calmeria.DataAccess.ShiftPlan
{
    using SupportLibrary.Data;
    using static SupportLibrary.Data.DataHelper;
    using System;
    using System.Data;

    public class EmployeeShiftPlanReader : DataReaderWrapper
    {
        public EmployeeShiftPlanReader(IDataReader reader) : base(reader, typeof (EmployeeShiftPlanReaderEnum))
        {
        }

        public int EmployeeShiftplanNr => Null2IntMin(dataReader[indexArray[(int) EmployeeShiftPlanReaderEnum.ansatt_shiftplan_nr]]);

        public int ShiftplanNr => Null2IntMin(dataReader[indexArray[(int) EmployeeShiftPlanReaderEnum.shiftplan_nr]]);

        /// <summary>
        /// Unlike the two plan numbers, the employee number is read as a long.
        /// </summary>
        public long EmployeeNr => Null2LongMin(dataReader[indexArray[(int) EmployeeShiftPlanReaderEnum.ansatt_nr]]);

        /// <summary>
        /// StartDate reads the from_date member, so the property name and the enum name differ.
        /// </summary>
        public DateTime StartDate => Null2EmptyDateTime(dataReader[indexArray[(int) EmployeeShiftPlanReaderEnum.from_date]]);

        public DateTime EndDate => Null2EmptyDateTime(dataReader[indexArray[(int) EmployeeShiftPlanReaderEnum.end_date]]);

        public int Week => Null2IntMin(dataReader[indexArray[(int) EmployeeShiftPlanReaderEnum.week_nr]]);

        private enum EmployeeShiftPlanReaderEnum
        {
            ansatt_shiftplan_nr = 0,
            shiftplan_nr = 1,
            ansatt_nr = 2,
            from_date = 3,
            end_date = 4,
            week_nr = 5
        }
    }
}
