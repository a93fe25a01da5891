/*
 * Wraps a data reader so each row's setup id, column number and category number come out as ints
 * read through Null2IntMin.
 */
using System.Data;
using SupportLibrary.Data;

namespace Calmeria.DataAccess.Konfigurasjon
{
    public class SetupCategorySelectionCargoReader : DataReaderWrapper
    {
        private enum SetupCategorySelectionCargoReaderEnum
        {
            OppsettId = 0,
            KolonneNr = 1,
            KategoriNr = 2
        }

        public SetupCategorySelectionCargoReader(IDataReader reader)
            : base(reader, typeof(SetupCategorySelectionCargoReaderEnum))
        {
        }

        public int SetupId
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[0]]); }
        }

        /// <summary>
        /// The enum order, not the property order, fixes the slot. CategoryId reads indexArray[2]
        /// for KategoriNr, and ColumnNo reads indexArray[1] for KolonneNr.
        /// </summary>
        public int CategoryId
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[2]]); }
        }

        public int ColumnNo
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[1]]); }
        }
    }
}
