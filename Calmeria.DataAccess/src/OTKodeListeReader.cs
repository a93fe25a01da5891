using System;
using System.Data;
using SupportLibrary.Data;

namespace Calmeria.DataAccess
{
	/// <summary>
	/// Reader for "GetOTKodeListe"
	/// </summary>
	public class OTKodeListeReader : DataReaderWrapper
	{
		/// <summary>
		/// Each member names a result column, and its ordinal is the index into indexArray that the
		/// properties below use.
		/// </summary>
		private enum OTKodeListeReaderEnum
		{
			overtidskode_nr,
			overtidskode_navn
		}

		/// <summary>
		/// OTKodeListeReader constructor
		/// </summary>
		/// <param name="reader">
		/// The reader
		/// </param>
		public OTKodeListeReader(IDataReader reader) : base(reader, typeof(OTKodeListeReaderEnum))
		{ }

		/// <summary>
		/// OTKodeID
		/// </summary>
		public int OTKodeID
		{
			// A NULL code number comes back as int.MinValue rather than zero.
			get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)OTKodeListeReaderEnum.overtidskode_nr]]); }
		}

		/// <summary>
		/// OTKodeNavn
		/// </summary>
		public String OTKodeNavn
		{
			// A NULL name comes back as an empty string.
			get { return DataHelper.Null2EmptyString(dataReader[indexArray[(int)OTKodeListeReaderEnum.overtidskode_navn]]); }

		}
	}
}
