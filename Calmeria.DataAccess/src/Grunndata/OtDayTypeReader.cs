/*
 * Wraps an IDataReader so that an OT day type row can be read as four typed values: a long id, two
 * ints and a name. Each value is fetched from the current row by looking up its enum member's
 * ordinal in indexArray.
 */
using System.Data;
using SupportLibrary.Data;

namespace Calmeria.DataAccess.Grunndata
{
    public class OtDayTypeReader : DataReaderWrapper
    {
        public OtDayTypeReader(IDataReader reader)
            : base(reader, typeof(OtDayTypeReaderEnum))
        {

        }

        /// <summary>
        /// The id is read as long with Null2LongMin, a wider type than the int rule number and hell
        /// type below.
        /// </summary>
        public long OtDagtypeId
        {
            get { return DataHelper.Null2LongMin(dataReader[indexArray[(int)OtDayTypeReaderEnum.ot_dagtype_id]]); }
        }
        public int OtRegelNr
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)OtDayTypeReaderEnum.ot_regel_nr]]); }
        }
        public int HellType
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)OtDayTypeReaderEnum.hell_type]]); }
        }
        public string OtDagtypeNavn
        {
            get { return DataHelper.Null2EmptyString(dataReader[indexArray[(int)OtDayTypeReaderEnum.ot_dagtype_navn]]); }
        }

        #region Private enums
        enum OtDayTypeReaderEnum
        {
            ot_dagtype_id,
            ot_regel_nr,
            hell_type,
            ot_dagtype_navn
        }
        #endregion
    }
}
