/*
 * Exposes hell_profil_skift_nr, hell_typer_type, fra_skjema_nr and til_skjema_nr from the wrapped
 * reader's current row as ints, each converted by Null2IntMin after being looked up through the
 * indexArray slot named by its enum member.
 */
using System.Data;
using SupportLibrary.Data;

namespace Calmeria.DataAccess.Grunndata
{
	public class KalHellidagsprofilSkiftReader : DataReaderWrapper
	{

		public KalHellidagsprofilSkiftReader(IDataReader reader) : base(reader, typeof(KalHellidagsprofilSkiftReaderEnum))
		{
		}
		
		public int HellProfilSkiftNr
		{
			get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)KalHellidagsprofilSkiftReaderEnum.hell_profil_skift_nr]]); }
		}

		public int HellTyperType
		{
			get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)KalHellidagsprofilSkiftReaderEnum.hell_typer_type]]); }
		}

		public int FraSkjemaNr
		{
			get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)KalHellidagsprofilSkiftReaderEnum.fra_skjema_nr]]); }
		}

		public int TilSkjemaNr
		{
			get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)KalHellidagsprofilSkiftReaderEnum.til_skjema_nr]]); }
		}

		/// <summary>
		/// Numbers 0 to 3 are the indexArray slots used by the four properties; this enum's type is
		/// what the base constructor receives.
		/// </summary>
		private enum KalHellidagsprofilSkiftReaderEnum
		{
			hell_profil_skift_nr = 0,
			hell_typer_type = 1,
			fra_skjema_nr = 2,
			til_skjema_nr = 3
		}
	}
}
