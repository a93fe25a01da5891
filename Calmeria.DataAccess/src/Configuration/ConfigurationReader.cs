/*
 * Gives typed access to the current row of a settings query, as used by the read methods of
 * ConfigurationSqlDB. Each property finds its column through indexArray at the enum member's
 * ordinal and converts it with DataHelper.Null2EmptyString, so all six properties are strings.
 */
using System.Data;
using SupportLibrary.Data;

namespace Calmeria.DataAccess.Configuration
{
    public class ConfigurationReader : DataReaderWrapper
    {
        /// <summary>
        /// Member order gives the ordinals used as indexArray indexes; wintid_user_name backs the
        /// UserName property.
        /// </summary>
        private enum ConfigurationReaderEnum { domain_name, group_name, wintid_user_name, setting_name, setting_value, data_type }

        public ConfigurationReader(IDataReader reader) : base(reader, typeof(ConfigurationReaderEnum)) { }

        public string DomainName { get { return DataHelper.Null2EmptyString(dataReader[indexArray[(int)ConfigurationReaderEnum.domain_name]]); } }
        public string GroupName { get { return DataHelper.Null2EmptyString(dataReader[indexArray[(int)ConfigurationReaderEnum.group_name]]); } }
        public string UserName { get { return DataHelper.Null2EmptyString(dataReader[indexArray[(int)ConfigurationReaderEnum.wintid_user_name]]); } }
        public string SettingName { get { return DataHelper.Null2EmptyString(dataReader[indexArray[(int)ConfigurationReaderEnum.setting_name]]); } }
        public string SettingValue { get { return DataHelper.Null2EmptyString(dataReader[indexArray[(int)ConfigurationReaderEnum.setting_value]]); } }
        public string DataType { get { return DataHelper.Null2EmptyString(dataReader[indexArray[(int)ConfigurationReaderEnum.data_type]]); } }

    }
}
