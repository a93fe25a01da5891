/*
 * Reads rows that map a from_external code to a to_wintid code for one system. Each getter picks
 * its indexArray slot by its enum member's position.
 */
using System.Data;
using SupportLibrary.Data;

namespace Calmeria.DataAccess.Integration
{
    public class AbsenceCodeInReader : DataReaderWrapper
    {
        /// <summary>
        /// Passed by type to the base constructor. Each getter uses a member's ordinal as its index
        /// into indexArray; for example, is_planned_absence is 3.
        /// </summary>
        private enum AbsenceCodeInReaderEnum
        {
            system_id,
            from_external_absencecode,
            to_wintid_absencecode,
            is_planned_absence,
        }

        public AbsenceCodeInReader(IDataReader reader)
             : base(reader, typeof(AbsenceCodeInReaderEnum))
        {
        }

        public int SystemId
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)AbsenceCodeInReaderEnum.system_id]]); }
        }

        public string ExternalAbsencecode
        {
            get { return DataHelper.Null2EmptyString(dataReader[indexArray[(int)AbsenceCodeInReaderEnum.from_external_absencecode]]); }
        }

        public int WintidAbsencecode
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)AbsenceCodeInReaderEnum.to_wintid_absencecode]]); }
        }

        public bool IsPlannedAbsence
        {
            get { return DataHelper.Int2bool(dataReader[indexArray[(int)AbsenceCodeInReaderEnum.is_planned_absence]]); }
        }
    }
}
