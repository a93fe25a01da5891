/*
 * Reads registration-status report rows from an IDataReader, each describing a position, an
 * employee, a department and one registration with its timestamp, date, type and absence code. The
 * reader and the private enum's type go to DataReaderWrapper. Each getter turns its enum member
 * into an int, looks up indexArray with it, reads the current row at that entry, and converts the
 * value with a DataHelper method matched to the property's type.
 */
using SupportLibrary.Data;
using System;
using System.Data;
namespace Calmeria.DataAccess.Rapportering
{
    public class RegistrationStatusReportResultsCargoReader : DataReaderWrapper
    {
        public long PositionId
        {
            get { return DataHelper.Null2LongMin(dataReader[indexArray[(int)RegistrationStatusReportResultsCargoReaderEnum.PositionId]]); }
        }
        public long ExternalEmployeeId
        {
            get { return DataHelper.Null2LongMin(dataReader[indexArray[(int)RegistrationStatusReportResultsCargoReaderEnum.ExternalEmployeeId]]); }
        }
        public string FirstName
        {
            get { return DataHelper.Null2EmptyString(dataReader[indexArray[(int)RegistrationStatusReportResultsCargoReaderEnum.FirstName]]); }
        }
        public string LastName
        {
            get { return DataHelper.Null2EmptyString(dataReader[indexArray[(int)RegistrationStatusReportResultsCargoReaderEnum.LastName]]); }
        }
        public int DepartmentId
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)RegistrationStatusReportResultsCargoReaderEnum.DepartmentId]]); }
        }
        public string DepartmentIdAlpha
        {
            get { return DataHelper.Null2EmptyString(dataReader[indexArray[(int)RegistrationStatusReportResultsCargoReaderEnum.DepartmentIdAlpha]]); }
        }
        public string DepartmentName
        {
            get { return DataHelper.Null2EmptyString(dataReader[indexArray[(int)RegistrationStatusReportResultsCargoReaderEnum.DepartmentName]]); }
        }
        /// <summary>
        /// RegistrationTimeStamp and RegistrationDate both read through Null2EmptyDateTime, from
        /// members 7 and 8.
        /// </summary>
        public DateTime RegistrationTimeStamp
        {
            get { return DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int)RegistrationStatusReportResultsCargoReaderEnum.RegistrationTimeStamp]]); }
        }
        public string RegistrationType
        {
            get { return DataHelper.Null2EmptyString(dataReader[indexArray[(int)RegistrationStatusReportResultsCargoReaderEnum.RegistrationType]]); }
        }
        /// <summary>
        /// Reads member 10 as an int through Null2IntMin, while AbsenceCodeName reads member 11 as
        /// a string.
        /// </summary>
        public int RegistrationAbsenceCode
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)RegistrationStatusReportResultsCargoReaderEnum.RegistrationAbsenceCode]]); }
        }
        public string AbsenceCodeName
        {
            get { return DataHelper.Null2EmptyString(dataReader[indexArray[(int)RegistrationStatusReportResultsCargoReaderEnum.AbsenceCodeName]]); }
        }

        /// <summary>
        /// Declared last among the properties, but its member RegistrationDate is number 8, ahead
        /// of RegistrationType (9).
        /// </summary>
        public DateTime RegistrationDate
        {
            get { return DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int)RegistrationStatusReportResultsCargoReaderEnum.RegistrationDate]]); }
        }
        #region Constructors
        public RegistrationStatusReportResultsCargoReader(IDataReader reader)
            : base(reader, typeof(RegistrationStatusReportResultsCargoReaderEnum))
        {
        }
        #endregion
        /// <summary>
        /// Declaration order sets the numbers: PositionId is 0 and AbsenceCodeName is 11. Changing
        /// the order changes which indexArray entry each getter reads.
        /// </summary>
        private enum RegistrationStatusReportResultsCargoReaderEnum
        {
            PositionId,
            ExternalEmployeeId,
            FirstName,
            LastName,
            DepartmentId,
            DepartmentIdAlpha,
            DepartmentName,
            RegistrationTimeStamp,
            RegistrationDate,
            RegistrationType,
            RegistrationAbsenceCode,
            AbsenceCodeName
        }
    }
}
