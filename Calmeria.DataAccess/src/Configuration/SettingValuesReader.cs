/*
 * Gives typed access to rows of a setting_values query: each property reads its column through
 * indexArray at the enum ordinal and converts the value with a DataHelper null-mapping helper.
 */
using System.Data;
using SupportLibrary.Data;

namespace Calmeria.DataAccess.Configuration
{
    public class SettingValuesReader : DataReaderWrapper
    {
        /// <summary>
        /// Member order matches the SELECT list of GetManyMultipleValueSettingsValues.
        /// </summary>
        private enum ConfigurationReaderEnum { wintid_user_name, setting_name, setting_value }

        public SettingValuesReader(IDataReader reader) : base(reader, typeof(ConfigurationReaderEnum)) { }

        public long UserName { get { return DataHelper.Null2LongMin(dataReader[indexArray[(int)ConfigurationReaderEnum.wintid_user_name]]); } }
        public string ValueName { get { return DataHelper.Null2EmptyString(dataReader[indexArray[(int)ConfigurationReaderEnum.setting_name]]); } }
        public string Value { get { return DataHelper.Null2EmptyString(dataReader[indexArray[(int)ConfigurationReaderEnum.setting_value]]); } }

    }
}
