#if !APPSCONST_COREDLL
#endif
using System.Data;
using SupportLibrary.Data;

namespace Calmeria.DataAccess.Rapportering
{
    public class DepartmentsWithAssignedUsersReportCargoReader : DataReaderWrapper
    {
        private enum DepartmentsWithAssignedUsersReportCargoReaderEnum
        {
            DepartmentId,
            DepartmentIdAlpha,
            DepartmentName,
            UserId,
            UserName
        }
        public DepartmentsWithAssignedUsersReportCargoReader(IDataReader reader) : base(reader, typeof(DepartmentsWithAssignedUsersReportCargoReaderEnum))
        {
        }

        public int DepartmentId
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)DepartmentsWithAssignedUsersReportCargoReaderEnum.DepartmentId]]); }
        }
        public string DepartmentIdAlpha
        {
            get { return DataHelper.Null2EmptyString(dataReader[indexArray[(int)DepartmentsWithAssignedUsersReportCargoReaderEnum.DepartmentIdAlpha]]); }
        }
        public string DepartmentName
        {
            get { return DataHelper.Null2EmptyString(dataReader[indexArray[(int)DepartmentsWithAssignedUsersReportCargoReaderEnum.DepartmentName]]); }
        }
        public string UserId
        {
            get { return DataHelper.Null2EmptyString(dataReader[indexArray[(int)DepartmentsWithAssignedUsersReportCargoReaderEnum.UserId]]); }
        }
        public string UserName
        {
            get { return DataHelper.Null2EmptyString(dataReader[indexArray[(int)DepartmentsWithAssignedUsersReportCargoReaderEnum.UserName]]); }
        }
    }
}
