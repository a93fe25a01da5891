/*
 * Wraps an IDataReader over a category-sum result set and exposes four integer columns of the
 * current row through Null2IntMin. The private enum's member order, 0 to 3, selects the indexArray
 * slot each property reads.
 */
using System.Data;

using SupportLibrary.Data;

namespace Calmeria.DataAccess.Grunndata
{

    public class SumKategoriReader : DataReaderWrapper
    {
        private enum SumKategoriReaderEnum
        {
            hoved_nr,
            kategori_nr,
            trekk,
            brukt_tid
        }

        public SumKategoriReader(IDataReader reader) : base(reader, typeof(SumKategoriReaderEnum)) { }

        public int HovedNr { get { return DataHelper.Null2IntMin(dataReader[indexArray[SumKategoriReaderEnum.hoved_nr.GetHashCode()]]); } }
        public int KategoriNr { get { return DataHelper.Null2IntMin(dataReader[indexArray[SumKategoriReaderEnum.kategori_nr.GetHashCode()]]); } }
        public int Trekk { get { return DataHelper.Null2IntMin(dataReader[indexArray[SumKategoriReaderEnum.trekk.GetHashCode()]]); } }
        public int BruktTid { get { return DataHelper.Null2IntMin(dataReader[indexArray[SumKategoriReaderEnum.brukt_tid.GetHashCode()]]); } }
    }
}
