using System;
#if !APPSCONST_COREDLL
#endif
using System.Data;
using SupportLibrary.Data;

namespace Calmeria.DataAccess.Rapportering
{
    public class CoreTimeRegistrationsReportResultsCargoReader : DataReaderWrapper
    {
        private enum CoreTimeRegistrationsReportResultsCargoReaderEnum
        {
            EmployeeId,
            PositionId,
            ExternalEmployeeId,
            FirstName,
            LastName,
            DepartmentId,
            DepartmentIdAlpha,
            DepartmentName,
            RegistrationDate,
            RegistrationType
        }
        public CoreTimeRegistrationsReportResultsCargoReader(IDataReader reader ) : base(reader, typeof(CoreTimeRegistrationsReportResultsCargoReaderEnum))
        {
        }

        public int EmployeeId
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)CoreTimeRegistrationsReportResultsCargoReaderEnum.EmployeeId]]); }
        }
        public long PositionId
        {
            get { return DataHelper.Null2LongMin(dataReader[indexArray[(int)CoreTimeRegistrationsReportResultsCargoReaderEnum.PositionId]]); }
        }
        public long ExternalEmployeeId
        {
            get { return DataHelper.Null2LongMin(dataReader[indexArray[(int)CoreTimeRegistrationsReportResultsCargoReaderEnum.ExternalEmployeeId]]); }
        }
        public string FirstName
        {
            get { return DataHelper.Null2EmptyString(dataReader[indexArray[(int)CoreTimeRegistrationsReportResultsCargoReaderEnum.FirstName]]); }
        }
        public string LastName
        {
            get { return DataHelper.Null2EmptyString(dataReader[indexArray[(int)CoreTimeRegistrationsReportResultsCargoReaderEnum.LastName]]); }
        }
        public int DeartmentId
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)CoreTimeRegistrationsReportResultsCargoReaderEnum.DepartmentId]]); }
        }
        public string DepartmentIdAlpha
        {
            get { return DataHelper.Null2EmptyString(dataReader[indexArray[(int)CoreTimeRegistrationsReportResultsCargoReaderEnum.DepartmentIdAlpha]]); }
        }
        public string DepartmentName
        {
            get { return DataHelper.Null2EmptyString(dataReader[indexArray[(int)CoreTimeRegistrationsReportResultsCargoReaderEnum.DepartmentName]]); }
        }
        public DateTime RegistrationDate
        {
            get { return DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int)CoreTimeRegistrationsReportResultsCargoReaderEnum.RegistrationDate]]); }
        }
        public string RegistrationType
        {
            get { return DataHelper.Null2EmptyString(dataReader[indexArray[(int)CoreTimeRegistrationsReportResultsCargoReaderEnum.RegistrationType]]); }
        }


    }
}
