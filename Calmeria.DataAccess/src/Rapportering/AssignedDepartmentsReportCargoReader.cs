#if !APPSCONST_COREDLL
#endif
using System.Data;
using SupportLibrary.Data;

namespace Calmeria.DataAccess.Rapportering
{
    public class AssignedDepartmentsReportCargoReader : DataReaderWrapper
    {
        private enum AssignedDepartmentsReportCargoReaderEnum
        {
            UserId,
            UserName ,
            ExternalEmployeeId,
            AssignmentMethod,
            DepartmentId,
            DepartmentIdAlpha,
            DepartmentName,
        }
        public AssignedDepartmentsReportCargoReader(IDataReader reader) : base(reader, typeof(AssignedDepartmentsReportCargoReaderEnum))
        {
        }

        public string UserId
        {
            get { return DataHelper.Null2EmptyString(dataReader[indexArray[(int)AssignedDepartmentsReportCargoReaderEnum.UserId]]); }
        }
        public string UserName
        {
            get { return DataHelper.Null2EmptyString(dataReader[indexArray[(int)AssignedDepartmentsReportCargoReaderEnum.UserName]]); }
        }
        public long ExternalEmployeeId
        {
            get { return DataHelper.Null2LongMin(dataReader[indexArray[(int)AssignedDepartmentsReportCargoReaderEnum.ExternalEmployeeId]]); }
        }
        public int AssignmentMethod
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)AssignedDepartmentsReportCargoReaderEnum.AssignmentMethod]]); }
        }
        public int DepartmentId
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)AssignedDepartmentsReportCargoReaderEnum.DepartmentId]]); }
        }
        public string DepartmentIdAlpha
        {
            get { return DataHelper.Null2EmptyString(dataReader[indexArray[(int)AssignedDepartmentsReportCargoReaderEnum.DepartmentIdAlpha]]); }
        }
        public string DepartmentName
        {
            get { return DataHelper.Null2EmptyString(dataReader[indexArray[(int)AssignedDepartmentsReportCargoReaderEnum.DepartmentName]]); }
        }
    }
}
