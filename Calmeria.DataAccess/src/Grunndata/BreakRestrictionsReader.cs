/*
 * Exposes one row of break-restriction data from an IDataReader as typed properties: a rule number
 * and name, four DateTime values and several integer codes. The constructor hands the reader and
 * the column enum to DataReaderWrapper. Each getter looks up its column slot in indexArray by the
 * enum member's integer value and passes the raw field to a DataHelper conversion. Nothing is
 * cached, so every read reflects the row the reader is on at that moment, and a getter is only
 * meaningful once Read has positioned the reader on a row.
 */
namespace Calmeria.DataAccess.Grunndata
 {
	using System;
	using System.Data;
	using log4net;
	using SupportLibrary.Data;

	///<summary>
	/// Summary description for BreakRestrictionsReader.
	///</summary>
	internal class BreakRestrictionsReader: DataReaderWrapper
	{
		/// <summary>
		/// Members take the values 0 to 10 in declaration order, and that value is the slot each
		/// getter reads from indexArray, so adding, removing or reordering members changes which
		/// column a property returns.
		/// </summary>
		enum BreakRestrictionsReaderEnum
		{
			pause_regel_nr,
			pause_regel_navn,
			pause_lengde,
			minimum_pause,
			maksimum_pause,
			minimum_for_pause,
			pause_fravkode,
			trekk_kategori_ulovlig,
			trekk_maks,
			behold_pausefleks_ved_ot,
			fast_pause
		}

		public BreakRestrictionsReader (IDataReader reader)
			: base (reader, typeof(BreakRestrictionsReaderEnum))
		{
		}

		public int PauseRegelNr
		{
			// For an int-backed enum GetHashCode yields the underlying value, so pause_regel_nr
			// gives 0 and this reads indexArray[0].
			get { return DataHelper.Null2IntMin(dataReader[indexArray [BreakRestrictionsReaderEnum.pause_regel_nr.GetHashCode()]]); }
		}

		public string PauseRegelNavn
		{
			get { return DataHelper.Null2EmptyString(dataReader[indexArray [BreakRestrictionsReaderEnum.pause_regel_navn.GetHashCode()]]); }
		}

		public DateTime PauseLengde
		{
			get { return DataHelper.Null2EmptyDateTime(dataReader[indexArray [BreakRestrictionsReaderEnum.pause_lengde.GetHashCode()]]); }
		}

		public DateTime MinimumPause
		{
			get { return DataHelper.Null2EmptyDateTime(dataReader[indexArray [BreakRestrictionsReaderEnum.minimum_pause.GetHashCode()]]); }
		}

		public DateTime MaksimumPause
		{
			get { return DataHelper.Null2EmptyDateTime(dataReader[indexArray [BreakRestrictionsReaderEnum.maksimum_pause.GetHashCode()]]); }
		}

		public DateTime MinimumForPause
		{
			get { return DataHelper.Null2EmptyDateTime(dataReader[indexArray [BreakRestrictionsReaderEnum.minimum_for_pause.GetHashCode()]]); }
		}

		public int PauseFravkode
		{
			get { return DataHelper.Null2IntMin(dataReader[indexArray [BreakRestrictionsReaderEnum.pause_fravkode.GetHashCode()]]); }
		}

		public int TrekkKategoriUlovlig
		{
			get { return DataHelper.Null2IntMin(dataReader[indexArray [BreakRestrictionsReaderEnum.trekk_kategori_ulovlig.GetHashCode()]]); }
		}

		public int TrekkMaks
		{
			get { return DataHelper.Null2IntMin(dataReader[indexArray [BreakRestrictionsReaderEnum.trekk_maks.GetHashCode()]]); }
		}

		public int BeholdPauseFleksVedOt
		{
			get { return DataHelper.Null2IntMin(dataReader[indexArray [BreakRestrictionsReaderEnum.behold_pausefleks_ved_ot.GetHashCode()]]); }
		}

		public int FastPause
		{
			get { return DataHelper.Null2IntMin(dataReader[indexArray [BreakRestrictionsReaderEnum.fast_pause.GetHashCode()]]); }
		}
	}
}
