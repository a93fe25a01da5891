/*
 * Exposes system_id, system_name and system_description of the current row of a wrapped
 * IDataReader as typed properties, converting database nulls with Null2IntMin and
 * Null2EmptyString. The ordinal of each enum member, from GetHashCode, selects that column's slot
 * in indexArray.
 */
using SupportLibrary.Data;
using System.Data;

namespace Calmeria.DataAccess.Integration
{
    public class ExternalSystemReader : DataReaderWrapper
    {
        public ExternalSystemReader(IDataReader reader) : base(reader, typeof(ExternalSystemReaderEnum)) { }

        private enum ExternalSystemReaderEnum
        {
            system_id,
            system_name,
            system_description
        }
        #region Getters and setters
        public int SystemId => DataHelper.Null2IntMin(dataReader[indexArray[ExternalSystemReaderEnum.system_id.GetHashCode()]]);
        public string SystemName => DataHelper.Null2EmptyString(dataReader[indexArray[ExternalSystemReaderEnum.system_name.GetHashCode()]]);
        public string SystemDescription => DataHelper.Null2EmptyString(dataReader[indexArray[ExternalSystemReaderEnum.system_description.GetHashCode()]]);
        #endregion
    }
}
