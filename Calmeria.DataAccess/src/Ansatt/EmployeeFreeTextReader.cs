/*
 * Typed read access to a three-column row. The private enum gives the slots for fritekst_id,
 * ansatt_nr and ansatt_fritekst_tekst, and the constructor hands it to DataReaderWrapper.
 */
using System.Data;

namespace Calmeria.DataAccess.Ansatt
{
    public class EmployeeFreeTextReader : SupportLibrary.Data.DataReaderWrapper
    {
        #region Enums
        private enum EmployeeFreeTextReaderEnum
        {
            fritekst_id = 0,
            ansatt_nr,
            ansatt_fritekst_tekst
        }
        #endregion

        public EmployeeFreeTextReader(IDataReader reader) : base(reader, typeof(EmployeeFreeTextReaderEnum))
        {
        }
        /// <summary>
        /// Reads fritekst_id as a string through Null2EmptyString, not as a number.
        /// </summary>
        public string FreeTextId
        {
            get { return SupportLibrary.Data.DataHelper.Null2EmptyString(((IDataRecord)dataReader)[indexArray[(int)EmployeeFreeTextReaderEnum.fritekst_id]]); }
        }
        /// <summary>
        /// Reads ansatt_nr as an int through Null2IntMin.
        /// </summary>
        public int EmployeeId
        {
            get { return SupportLibrary.Data.DataHelper.Null2IntMin(((IDataRecord)dataReader)[indexArray[(int)EmployeeFreeTextReaderEnum.ansatt_nr]]); }
        }
        /// <summary>
        /// Reads ansatt_fritekst_tekst through Null2EmptyString.
        /// </summary>
        public string EmployeeFreeText
        {
            get { return SupportLibrary.Data.DataHelper.Null2EmptyString(((IDataRecord)dataReader)[indexArray[(int)EmployeeFreeTextReaderEnum.ansatt_fritekst_tekst]]); }
        }
    }
}
