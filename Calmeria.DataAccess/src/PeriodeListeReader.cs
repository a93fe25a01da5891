using System;
using System.Data;
using SupportLibrary.Data;

namespace Calmeria.DataAccess
{
	/// <summary>
	/// Databasereader for perioderegistreringskoder.
	/// </summary>
	public class PeriodeListeReader : DataReaderWrapper
	{
		/// <summary>
		/// Each member names a result column, and its ordinal selects that column's position in
		/// indexArray.
		/// </summary>
		private enum PeriodeListeReaderEnum
		{
			periode_nr,
			periode_navn
		}

		/// <summary>
		/// PeriodeListeReader constructor
		/// </summary>
		/// <param name="reader">
		/// The reader
		/// </param>
		public PeriodeListeReader(IDataReader reader) : base(reader, typeof(PeriodeListeReaderEnum))
		{ }

		/// <summary>
		/// Id til perioderegistreringskoden.
		/// </summary>
		public int PeriodeID
		{
			// A NULL period number comes back as int.MinValue, so check for that marker rather
			// than zero.
			get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)PeriodeListeReaderEnum.periode_nr]]); }
		}

		/// <summary>
		/// Navn til perioderegistreringskoden.
		/// </summary>
		public String PeriodeNavn
		{
			// A NULL period name comes back as an empty string.
			get { return DataHelper.Null2EmptyString(dataReader[indexArray[(int)PeriodeListeReaderEnum.periode_navn]]); }

		}
	}
}
