/*
 * Reads an OT rule's number and name from the current row of an IDataReader, finding each column
 * by its enum member's ordinal in indexArray through DataReaderWrapper.
 */
using System.Data;
using SupportLibrary.Data;

namespace Calmeria.DataAccess.Grunndata
{
    public class OtRuleReader : DataReaderWrapper
    {
        public OtRuleReader(IDataReader reader)
            : base(reader, typeof(OtRuleReaderEnum))
        {

        }

        public int OtRegelNr
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)OtRuleReaderEnum.ot_regel_nr]]); }
        }
        public string OtRegelNavn
        {
            get { return DataHelper.Null2EmptyString(dataReader[indexArray[(int)OtRuleReaderEnum.ot_regel_navn]]); }
        }


        #region Private enums
        enum OtRuleReaderEnum
        {
            ot_regel_nr,
            ot_regel_navn
        }
        #endregion

    }
}
