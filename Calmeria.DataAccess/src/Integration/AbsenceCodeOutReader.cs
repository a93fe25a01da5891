/*
 * Reads one system's outbound code-mapping rows, which have a from_wintid column and a to_external
 * column, as typed values looked up through indexArray by enum ordinal.
 */
using System.Data;
using SupportLibrary.Data;

namespace Calmeria.DataAccess.Integration
{
    public class AbsenceCodeOutReader : DataReaderWrapper
    {
        private enum AbsenceCodeOutReaderEnum
        {
            system_id,
            from_wintid_absencecode,
            to_external_absencecode,

        }

        public AbsenceCodeOutReader(IDataReader reader)
             : base(reader, typeof(AbsenceCodeOutReaderEnum))
        {
        }

        public int SystemId
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)AbsenceCodeOutReaderEnum.system_id]]); }
        }

        /// <summary>
        /// The property names mirror AbsenceCodeInReader, but here ExternalAbsencecode reads the
        /// to_ column and WintidAbsencecode reads the from_ column.
        /// </summary>
        public string ExternalAbsencecode
        {
            get { return DataHelper.Null2EmptyString(dataReader[indexArray[(int)AbsenceCodeOutReaderEnum.to_external_absencecode]]); }
        }

        public int WintidAbsencecode
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)AbsenceCodeOutReaderEnum.from_wintid_absencecode]]); }
        }
    }
}
