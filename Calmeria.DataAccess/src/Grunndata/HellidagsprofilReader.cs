/*
 * Wraps an IDataReader and exposes hell_profil_nr as an int and hell_profil_navn as a string, read
 * from the current row each time a property is accessed.
 */
using System.Data;
using SupportLibrary.Data;

namespace Calmeria.DataAccess.Grunndata
{
	public class HellidagsprofilReader : DataReaderWrapper
	{

		public HellidagsprofilReader(IDataReader reader) : base(reader, typeof(HellidagsprofilReaderEnum))
		{
		}
		
		public int HellProfilNr
		{
			get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)HellidagsprofilReaderEnum.hell_profil_nr]]); }
		}

		public string HellProfilNavn
		{
			get { return DataHelper.Null2EmptyString(dataReader[indexArray[(int)HellidagsprofilReaderEnum.hell_profil_navn]]); }
		}

		/// <summary>
		/// Each member's number is the indexArray slot its property reads; the enum type is handed
		/// to the base constructor.
		/// </summary>
		private enum HellidagsprofilReaderEnum
		{
			hell_profil_nr = 0,
			hell_profil_navn = 1
		}
	}
}
