/*
 * Reads category rows for a setup, exposing OppsettId, KategoriNr and KategoriType of the current
 * record as ints through DataHelper.Null2IntMin. The private enum, declared after the properties,
 * supplies ordinals 0, 1 and 2 to index the inherited indexArray. Its type is what the constructor
 * hands to DataReaderWrapper.
 */
#region Using

using System.Data;

using SupportLibrary.Data;
#endregion

namespace Calmeria.DataAccess
{
    public class FravaerOppsettKategorierReader : DataReaderWrapper
    {
        #region Constructor
        public FravaerOppsettKategorierReader(IDataReader reader)
            : base(reader, typeof(FravaerOppsettKategorierReaderEnum))
        {}
        #endregion

        #region Public methods/properties
        public int OppsettId
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)FravaerOppsettKategorierReaderEnum.OppsettId]]); }
        }
        public int KategoriNr
		{
            get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)FravaerOppsettKategorierReaderEnum.KategoriNr]]); }
		}
        public int KategoriType
		{
            get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)FravaerOppsettKategorierReaderEnum.KategoriType]]); }
		}
        #endregion

        #region Enums
        /// <summary>
        /// Declaring the enum below its users is legal in C#. Only member order matters, since
        /// KategoriType reads slot 2.
        /// </summary>
        private enum FravaerOppsettKategorierReaderEnum
        {
            OppsettId,
            KategoriNr,
            KategoriType
        }
        #endregion
    }
}
