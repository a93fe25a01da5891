/*
 * Wraps an IDataReader to give typed access to a position category's number and name, each read
 * from the current row through a DataHelper conversion.
 */
using System.Data;
using SupportLibrary.Data;

namespace Calmeria.DataAccess
{
    public class PositionCategoryReader : DataReaderWrapper
    {
        public PositionCategoryReader(IDataReader reader) : base(reader, typeof(PositionCategoryReaderEnum))
        {
        }

		public int PositionCategoryId
		{
			get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)PositionCategoryReaderEnum.stillingskategori_nr]]); }
		}

        public string Name
        {
            get { return DataHelper.Null2EmptyString(dataReader[indexArray[(int)PositionCategoryReaderEnum.stillingskategori_navn]]); }
        }

        /// <summary>
        /// The member order gives the indexArray positions that both getters use.
        /// </summary>
        private enum PositionCategoryReaderEnum
        {
            stillingskategori_nr,
            stillingskategori_navn
        }
	}
}
