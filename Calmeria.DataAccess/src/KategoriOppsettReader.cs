/*
 * Reads category-setup rows as three ints, OppsettId, KategoriNr and Sortering, each converted by
 * DataHelper.Null2IntMin from the current record. The private enum's ordinals 0 to 2 select the
 * indexArray slots, and its type is what the constructor hands to DataReaderWrapper.
 */
#region Using

using System.Data;

using SupportLibrary.Data;
#endregion

namespace Calmeria.DataAccess
{
    public class KategoriOppsettReader : DataReaderWrapper
    {
        #region Constructor
        public KategoriOppsettReader(IDataReader reader)
            : base(reader, typeof(KategoriOppsettReaderEnum))
        { }
        #endregion

        #region Public methods/properties
        public int OppsettId
		{
            get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)KategoriOppsettReaderEnum.OppsettId]]); }
		}
        public int KategoriNr
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)KategoriOppsettReaderEnum.KategoriNr]]); }
        }
        /// <summary>
        /// Sortering is returned as read. The reader does not order rows by it, so any sorting is
        /// left to the query or the caller.
        /// </summary>
        public int Sortering
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)KategoriOppsettReaderEnum.Sortering]]); }
        }
        #endregion
        #region Enums
        private enum KategoriOppsettReaderEnum
        {
            OppsettId,
			KategoriNr,
            Sortering
        }
        #endregion
    }
}
