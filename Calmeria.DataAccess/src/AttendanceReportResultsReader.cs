/*
 * Gives typed, read-only access to the columns of an attendance report result set. The enum has
 * one member per column, and the constructor passes its type to DataReaderWrapper. Each property
 * casts its member to an int and uses that as a slot in the inherited indexArray. It then reads
 * the wrapped dataReader at the position found there and passes the raw value through a DataHelper
 * converter. Nothing is cached, so every property access reads the row the wrapped reader is on at
 * that moment.
 */
using System;
using System.Data;
using SupportLibrary.Data;

namespace Calmeria.DataAccess
{
    /// <summary>
    /// Declared internal, unlike the other readers shown, so it can only be created inside this
    /// assembly.
    /// </summary>
    internal class AttendanceReportResultsReader : DataReaderWrapper
    {
        /// <summary>
        /// Member position is what matters here: a member's position is the indexArray slot its
        /// property reads. LonnsNummer uses slot 0 and SchemaHours uses slot 17, so inserting,
        /// removing or reordering members shifts the slot of every member after the change.
        /// </summary>
        enum AttendanceReportResultsReaderEnum
        {
            LonnsNummer,
            PositionId,
            EmployeeName,
            ExternalEmployeeId,
            DepartmentNo,
            PersonNo,
            AnsattFerieTatt,
            AnsattFerieRettTil,
            AnsattFerieDagerTimer,
            AnsattFerieRettTilIfjor,
            FerieOverfortAar,
            DepartmentName,
            CalendarDate,
            CalendarDateName,
            WeekNo,
            OvertimeCode,
            AnsattDatoMskjema,
            SchemaHours
        }

        public string LonnsNummer
        {
            get { return DataHelper.Null2EmptyString(dataReader[indexArray[(int)AttendanceReportResultsReaderEnum.LonnsNummer]]); }
        }
        public long PositionId
        {
            get { return DataHelper.Null2LongMin(dataReader[indexArray[(int)AttendanceReportResultsReaderEnum.PositionId]]); }
        }
        public string EmployeeName
        {
            get { return DataHelper.Null2EmptyString(dataReader[indexArray[(int)AttendanceReportResultsReaderEnum.EmployeeName]]); }
        }
        public long ExternalEmployeeId
        {
            get { return DataHelper.Null2LongMin(dataReader[indexArray[(int)AttendanceReportResultsReaderEnum.ExternalEmployeeId]]); }
        }
        public int DepartmentNo
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)AttendanceReportResultsReaderEnum.DepartmentNo]]); }
        }
        public long PersonNo
        {
            get { return DataHelper.Null2LongMin(dataReader[indexArray[(int)AttendanceReportResultsReaderEnum.PersonNo]]); }
        }
        /// <summary>
        /// Declared between PersonNo and the holiday properties but read through its own enum
        /// member, which is member 16, second to last. The order of properties has no effect on
        /// which column is read.
        /// </summary>
        public int AnsattDatoMskjema
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)AttendanceReportResultsReaderEnum.AnsattDatoMskjema]]); }
        }
        public double AnsattFerieTatt
        {
            get {return DataHelper.Null2doubleMin(dataReader[indexArray[(int)AttendanceReportResultsReaderEnum.AnsattFerieTatt]]); }
        }
        public double AnsattFerieRettTil
        {
            get { return DataHelper.Null2doubleMin(dataReader[indexArray[(int)AttendanceReportResultsReaderEnum.AnsattFerieRettTil]]); }
        }
        public int AnsattFerieDagerTimer
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)AttendanceReportResultsReaderEnum.AnsattFerieDagerTimer]]); }
        }
        public double AnsattFerieRettTilIfjor
        {
            get { return DataHelper.Null2doubleMin(dataReader[indexArray[(int)AttendanceReportResultsReaderEnum.AnsattFerieRettTilIfjor]]); }
        }
        /// <summary>
        /// The property name is spelled differently from the FerieOverfortAar member it reads. A
        /// rename on either side must keep this getter pointing at that member.
        /// </summary>
        public int FerieOverfoertAar
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)AttendanceReportResultsReaderEnum.FerieOverfortAar]]); }
        }
        public string DepartmentName
        {
            get { return DataHelper.Null2EmptyString(dataReader[indexArray[(int)AttendanceReportResultsReaderEnum.DepartmentName]]); }
        }
        /// <summary>
        /// Converted with Null2EmptyDateTime into a non-nullable DateTime, so callers always
        /// receive a value type, never null.
        /// </summary>
        public DateTime CalendarDate
        {
            get { return DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int)AttendanceReportResultsReaderEnum.CalendarDate]]); }
        }
        public string CalendarDateName
        {
            get { return DataHelper.Null2EmptyString(dataReader[indexArray[(int)AttendanceReportResultsReaderEnum.CalendarDateName]]); }
        }
        public int WeekNo
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)AttendanceReportResultsReaderEnum.WeekNo]]); }
        }
        public int OvertimeCode
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)AttendanceReportResultsReaderEnum.OvertimeCode]]); }
        }
        /// <summary>
        /// Typed DateTime although the name refers to hours. Callers get the converted date-time
        /// value of the column, not a numeric hour count.
        /// </summary>
        public DateTime SchemaHours
        {
            get {return DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int)AttendanceReportResultsReaderEnum.SchemaHours]]); }
        }

        /// <summary>
        /// Sets no column positions itself. indexArray is inherited, and the enum type passed here
        /// is the only column description this class gives its base, so every getter depends on
        /// this call.
        /// </summary>
        public AttendanceReportResultsReader(System.Data.IDataReader reader) : base(reader, typeof(AttendanceReportResultsReaderEnum))
        {
        }
    }
}
