/*
 * Reads code-list rows as an id and a name. The constructor hands the reader and the private enum
 * type to DataReaderWrapper, and each getter looks up indexArray by enum ordinal before reading
 * dataReader on the current record.
 */
#region Using
using System;

using System.Data;

using SupportLibrary.Data;
#endregion

namespace Calmeria.DataAccess
{
    public class FravaerskodeListeReader : DataReaderWrapper
    {
        #region Constructor
        public FravaerskodeListeReader(IDataReader reader)
			: base(reader, typeof(FravaersKodeListeReaderEnum))
        { }
        #endregion
        #region Public methods/properties
        /// <summary>
        /// The property names differ from the enum members: FravaersKodeID reads fravaerskode_nr
        /// (ordinal 0), and FravaersKodeNavn reads fravaerskode_navn (1).
        /// </summary>
        public int FravaersKodeID
        {
            get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)FravaersKodeListeReaderEnum.fravaerskode_nr]]); }
        }
        public String FravaersKodeNavn
        {
            get { return DataHelper.Null2EmptyString(dataReader[indexArray[(int)FravaersKodeListeReaderEnum.fravaerskode_navn]]); }
        }
        #endregion
		#region Enums
		private enum FravaersKodeListeReaderEnum
		{
			fravaerskode_nr,
			fravaerskode_navn
		}
		#endregion
	}
}
