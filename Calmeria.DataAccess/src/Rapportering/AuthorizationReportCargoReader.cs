using System;
#if !APPSCONST_COREDLL
#endif
using System.Data;
using SupportLibrary.Data;

namespace Calmeria.DataAccess.Rapportering
{
    public class AuthorizationReportCargoReader : DataReaderWrapper
    {
        private enum AuthorizationReportCargoReaderEnum
        {
            UserName,
            UserId,
            AuthorizedUserName,
            AuthorizedUserId,
            AuthorizedFromDate
        }
        public AuthorizationReportCargoReader(IDataReader reader) : base(reader, typeof(AuthorizationReportCargoReaderEnum))
        {
        }

        public string UserName
        {
            get { return DataHelper.Null2EmptyString(dataReader[indexArray[(int)AuthorizationReportCargoReaderEnum.UserName]]); }
        }
        public string UserId
        {
            get { return DataHelper.Null2EmptyString(dataReader[indexArray[(int)AuthorizationReportCargoReaderEnum.UserId]]); }
        }
        public string AuthorizedUserName
        {
            get { return DataHelper.Null2EmptyString(dataReader[indexArray[(int)AuthorizationReportCargoReaderEnum.AuthorizedUserName]]); }
        }
        public string AuthorizedUserId
        {
            get { return DataHelper.Null2EmptyString(dataReader[indexArray[(int)AuthorizationReportCargoReaderEnum.AuthorizedUserId]]); }
        }
        public DateTime AuthorizedFromDate
        {
            get { return DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int)AuthorizationReportCargoReaderEnum.AuthorizedFromDate]]); }
        }
    }
}
