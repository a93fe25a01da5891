/*
 * Exposes the six columns of a row, from kal_hell_tid through sjekk_bytte, as typed values taken
 * from whatever row the wrapped IDataReader currently sits on. Each property finds its column
 * through the indexArray slot numbered by its enum member, and converts it with a DataHelper
 * method, rather than a cast, before returning it.
 */
using System;
using System.Data;
using SupportLibrary.Data;

namespace Calmeria.DataAccess.Grunndata
{
	public class KalHellidagsprofilReader : DataReaderWrapper
	{

		public KalHellidagsprofilReader(IDataReader reader) : base(reader, typeof(KalHellidagsprofilReaderEnum))
		{
		}
		
		public DateTime KalHellTid
		{
			get { return DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int)KalHellidagsprofilReaderEnum.kal_hell_tid]]); }
		}

		public int HellProfilNr
		{
			get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)KalHellidagsprofilReaderEnum.hell_profil_nr]]); }
		}

		public int HellTyperType
		{
			get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)KalHellidagsprofilReaderEnum.hell_typer_type]]); }
		}

		public int SkjemaNr
		{
			get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)KalHellidagsprofilReaderEnum.skjema_nr]]); }
		}

		public int SkjemaNrProd
		{
			get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)KalHellidagsprofilReaderEnum.skjema_nr_prod]]); }
		}

		/// <summary>
		/// Unlike the other int columns here, sjekk_bytte goes through Null2intZero rather than
		/// Null2IntMin.
		/// </summary>
		public int SjekkBytte
		{
			get { return DataHelper.Null2intZero(dataReader[indexArray[(int)KalHellidagsprofilReaderEnum.sjekk_bytte]]); }
		}

		/// <summary>
		/// Members numbered 0 to 5 give the indexArray slots read by the six properties; the enum
		/// type is passed to the base constructor.
		/// </summary>
		private enum KalHellidagsprofilReaderEnum
		{
			kal_hell_tid = 0,
			hell_profil_nr = 1,
			hell_typer_type = 2,
			skjema_nr = 3,
			skjema_nr_prod = 4,
			sjekk_bytte = 5
		}
	}
}
