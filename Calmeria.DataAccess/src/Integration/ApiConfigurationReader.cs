/*
 * Wraps an IDataReader so the current row's API setup columns can be read as typed properties. The
 * private enum names the columns and is handed to the DataReaderWrapper base; each property reads
 * indexArray at its member's position.
 */
using SupportLibrary.Data;
using System;
using System.Data;

namespace Calmeria.DataAccess.Integration
{
    public class ApiConfigurationReader : DataReaderWrapper
    {
        /// <summary>
        /// Properties index indexArray by a member's ordinal, so reordering or inserting members
        /// shifts the slot each later property reads.
        /// </summary>
        private enum ApiConfigurationReaderEnum
        {
            setup_id,
            url,
            user_id,
            password,
            auth_type,
            api_key,
            max_nr_of_rows_to_send,
        }

        public ApiConfigurationReader(IDataReader reader)
            : base(reader, typeof(ApiConfigurationReaderEnum))
        { }

        public Int32 SetUpId { get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)ApiConfigurationReaderEnum.setup_id]]); } }
        public String Url { get { return DataHelper.Null2NullString(dataReader[indexArray[(int)ApiConfigurationReaderEnum.url]]); } }
        public String UserId { get { return DataHelper.Null2NullString(dataReader[indexArray[(int)ApiConfigurationReaderEnum.user_id]]); } }
        public String Password { get { return DataHelper.Null2NullString(dataReader[indexArray[(int)ApiConfigurationReaderEnum.password]]); } }
        /// <summary>
        /// The integer goes through Null2IntMin and is then cast straight to ApiAuthType, so a
        /// number with no matching member still yields an enum value.
        /// </summary>
        public Cargo.Integration.ApiAuthType AuthType { get { return (Cargo.Integration.ApiAuthType)DataHelper.Null2IntMin(dataReader[indexArray[(int)ApiConfigurationReaderEnum.auth_type]]); } }
        public String ApiKey { get { return DataHelper.Null2NullString(dataReader[indexArray[(int)ApiConfigurationReaderEnum.api_key]]); } }
        public Int32 MaxNrOfRowsToSendInSingleQuery { get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)ApiConfigurationReaderEnum.max_nr_of_rows_to_send]]); } }
    }
}
