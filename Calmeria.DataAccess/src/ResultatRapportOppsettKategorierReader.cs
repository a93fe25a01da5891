/*
 * Reads the setup id, column number and category number from the current row of a wrapped
 * IDataReader. Each getter indexes indexArray by an enum member's integer value and passes the
 * field from dataReader through DataHelper.Null2IntMin.
 */
using SupportLibrary.Data;

namespace Calmeria.DataAccess
{
    public class ResultatRapportOppsettKategorierReader : DataReaderWrapper
    {
        public ResultatRapportOppsettKategorierReader(System.Data.IDataReader reader)
            : base(reader, typeof(ResultatRapportOppsettKategorierReaderEnum))
        {
        }

        /// <summary>
        /// The declared order OppsettId, KolonneNr, KategoriNr gives slots 0, 1 and 2. The
        /// properties below are listed in a different order, which does not matter because each
        /// getter names its own member.
        /// </summary>
        private enum ResultatRapportOppsettKategorierReaderEnum
        {
            OppsettId,
            KolonneNr,
            KategoriNr
        }

        public int OppsettId
        {
            get { return DataHelper.Null2IntMin(dataReader[this.indexArray[(int)ResultatRapportOppsettKategorierReaderEnum.OppsettId]]); }
        }

        public int KategoriNr
        {
            get { return DataHelper.Null2IntMin(dataReader[this.indexArray[(int)ResultatRapportOppsettKategorierReaderEnum.KategoriNr]]); }
        }

        public int KolonneNr
        {
            get { return DataHelper.Null2IntMin(dataReader[this.indexArray[(int)ResultatRapportOppsettKategorierReaderEnum.KolonneNr]]); }
        }
    }
}
