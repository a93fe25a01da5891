/*
 * Exposes the current row of an IDataReader as typed read-only properties built on
 * DataReaderWrapper. The constructor passes the reader and the nested enum type to the base. Each
 * getter casts an enum member to int, uses it as an index into the inherited indexArray, and uses
 * the value found there as the column position in dataReader. The raw value then goes through the
 * DataHelper routine that matches the property's type. Nothing is cached, so every get reads the
 * reader's current row again, and the values only reflect row data once the caller has advanced
 * the reader with Read.
 */
using System;
using System.Data;
using SupportLibrary.Data;

namespace Calmeria.DataAccess
{
	public class BeregningsskjemaReader : DataReaderWrapper
	{
		public BeregningsskjemaReader(IDataReader reader)
			: base(reader, typeof(BeregningsskjemaReaderEnum))
		{
		}



		/// <summary>
		/// These four getters, plus NumberOfHours further down, share Null2EmptyDateTime, so all
		/// time-valued columns get the same handling of missing values.
		/// </summary>
		public DateTime SkjemaArbLengde
		{
			get { return DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int)BeregningsskjemaReaderEnum.skjema_arb_lengde]]); }
		}

		public DateTime DognUtvidelse
		{
			get { return DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int)BeregningsskjemaReaderEnum.dogn_utvidelse]]); }
		}

		public DateTime NydagEtter
		{
			get { return DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int)BeregningsskjemaReaderEnum.nydag_etter]]); }
		}

		public DateTime HelligdagVerdi
		{
			get { return DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int)BeregningsskjemaReaderEnum.helligdag_verdi]]); }
		}



		/// <summary>
		/// Every int column in this reader goes through Null2IntMin.
		/// </summary>
		public int SkjemaNr
		{
			get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)BeregningsskjemaReaderEnum.skjema_nr]]); }
		}

		public int BerAvrNr
		{
			get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)BeregningsskjemaReaderEnum.ber_avr_nr]]); }
		}

		public int BerFrvNr
		{
			get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)BeregningsskjemaReaderEnum.ber_frv_nr]]); }
		}

		public int BerFleksNr
		{
			get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)BeregningsskjemaReaderEnum.ber_fleks_nr]]); }
		}

		public int MinMaksNr
		{
			get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)BeregningsskjemaReaderEnum.min_maks_nr]]); }
		}

		public int DognUtvidelseMinus
		{
			get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)BeregningsskjemaReaderEnum.dogn_utvidelse_minus]]); }
		}

		public int PauseNr
		{
			get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)BeregningsskjemaReaderEnum.pause_nr]]); }
		}

		/// <summary>
		/// These flags come from integer columns and are turned into bool by DataHelper.Int2bool
		/// rather than read as booleans directly.
		/// </summary>
		public bool SkalByttes
		{
			get { return DataHelper.Int2bool(dataReader[indexArray[(int)BeregningsskjemaReaderEnum.skal_byttes]]); }
		}

		public bool BrukOtOppsett
		{
			get { return DataHelper.Int2bool(dataReader[indexArray[(int)BeregningsskjemaReaderEnum.bruk_ot_oppsett]]); }
		}

		public string SkjemaNavn
		{
			get { return DataHelper.Null2EmptyString(dataReader[indexArray[(int)BeregningsskjemaReaderEnum.skjema_navn]]); }
		}

		public string KortSkjemaNavn
		{
			get { return DataHelper.Null2EmptyString(dataReader[indexArray[(int)BeregningsskjemaReaderEnum.kort_snavn]]); }
		}
		/// <summary>
		/// Reads the fast_ferie slot (16) through the same Int2bool conversion as SkalByttes and
		/// BrukOtOppsett.
		/// </summary>
		public bool UseFixedValueForVacation
		{
			get
			{ return DataHelper.Int2bool(dataReader[indexArray[(int)BeregningsskjemaReaderEnum.fast_ferie]]); }
		}
		/// <summary>
		/// Despite the name, this returns a DateTime taken from ferie_verdi_timer, converted with
		/// Null2EmptyDateTime like the other time columns, not a numeric count.
		/// </summary>
		public DateTime NumberOfHours
		{
			get { return DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int)BeregningsskjemaReaderEnum.ferie_verdi_timer]]); }
		}
		/// <summary>
		/// This is the only double in this reader, and it uses Null2doubleZero rather than a
		/// Min-style helper.
		/// </summary>
		public double NumberOfDays
		{
			get { return DataHelper.Null2doubleZero(dataReader[indexArray[(int)BeregningsskjemaReaderEnum.ferie_verdi_dager]]); }
		}

		public string SchemaTypeCode
		{
			get { return DataHelper.Null2EmptyString(dataReader[indexArray[(int)BeregningsskjemaReaderEnum.schema_type_code]]); }
		}

		/// <summary>
		/// The integer values run from 0 to 19 without gaps and are the indexes looked up in
		/// indexArray. For example, SkjemaNavn casts skjema_navn to 1 and reads
		/// dataReader[indexArray[1]]. Renumbering a member therefore changes which slot every
		/// getter using it reads. The enum type itself is also what the constructor hands to the
		/// base class.
		/// </summary>
		enum BeregningsskjemaReaderEnum
		{
			skjema_nr = 0,
			skjema_navn = 1,
			ber_avr_nr = 2,
			ber_frv_nr = 3,
			ber_fleks_nr = 4,
			skjema_arb_lengde = 5,
			dogn_utvidelse = 6,
			nydag_etter = 7,
			min_maks_nr = 8,
			dogn_utvidelse_minus = 9,
			skal_byttes = 10,
			helligdag_verdi = 11,
			bruk_ot_oppsett = 12,
			kort_snavn = 13,
			pause_nr = 14,
			auto_generert = 15,
			fast_ferie= 16,
			ferie_verdi_timer = 17,
			ferie_verdi_dager = 18,
			schema_type_code=19,
		}
	}
}
