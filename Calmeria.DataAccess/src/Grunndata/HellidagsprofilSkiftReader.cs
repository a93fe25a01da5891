/*
 * Wraps an IDataReader and exposes hell_profil_skift_nr as an int and hell_profil_skift_navn as a
 * string, read from the reader's current row on each property access.
 */
using System.Data;
using SupportLibrary.Data;

namespace Calmeria.DataAccess.Grunndata
{
	public class HellidagsprofilSkiftReader : DataReaderWrapper
	{

		public HellidagsprofilSkiftReader(IDataReader reader) : base(reader, typeof(HellidagsprofilSkiftReaderEnum))
		{
		}
		
		public int HellProfilSkiftNr
		{
			get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)HellidagsprofilSkiftReaderEnum.hell_profil_skift_nr]]); }
		}

		public string HellProfilSkiftNavn
		{
			get { return DataHelper.Null2EmptyString(dataReader[indexArray[(int)HellidagsprofilSkiftReaderEnum.hell_profil_skift_navn]]); }
		}

		/// <summary>
		/// The numbers 0 and 1 are the indexArray slots the two properties read; this type is
		/// passed to the base constructor.
		/// </summary>
		private enum HellidagsprofilSkiftReaderEnum
		{
			hell_profil_skift_nr = 0,
			hell_profil_skift_navn = 1
		}
	}
}
