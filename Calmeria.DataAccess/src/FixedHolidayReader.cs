/*
 * Gives typed access to one row of fixed-holiday data: a month number, a day number, a name, and
 * one int for each weekday from Monday to Sunday. The constructor hands the reader and the private
 * enum type to DataReaderWrapper. Each getter casts an enum member to its ordinal and uses it to
 * pick a slot of the inherited indexArray. That slot indexes the inherited dataReader, and the raw
 * value goes through the DataHelper method that matches the property's type. The class keeps no
 * fields of its own, so every property read goes back to dataReader.
 */
using SupportLibrary.Data;
using System.Data;
namespace Calmeria.DataAccess
{
	public class FixedHolidayReader : DataReaderWrapper
	{
		public FixedHolidayReader(IDataReader reader) : base(reader, typeof(FixedHolidayReaderEnum))
		{
		}

		public int HellFasteMndNr
		{
			get
			{
				return DataHelper.Null2IntMin(dataReader[indexArray[(int)FixedHolidayReaderEnum.hell_faste_mnd_nr]]);
			}
		}

		public int HellFasteDagNummer
		{
			get
			{
				return DataHelper.Null2IntMin(dataReader[indexArray[(int)FixedHolidayReaderEnum.hell_faste_dag_nummer]]);
			}
		}

		public string HellFasteNavn
		{
			get
			{
				return DataHelper.Null2EmptyString(dataReader[indexArray[(int)FixedHolidayReaderEnum.hell_faste_navn]]);
			}
		}

		public int HellTyperMandag
		{
			get
			{
				return DataHelper.Null2IntMin(dataReader[indexArray[(int)FixedHolidayReaderEnum.hell_typer_mandag]]);
			}
		}

		public int HellTyperTirsdag
		{
			get
			{
				return DataHelper.Null2IntMin(dataReader[indexArray[(int)FixedHolidayReaderEnum.hell_typer_tirsdag]]);
			}
		}

		public int HellTyperOnsdag
		{
			get
			{
				return DataHelper.Null2IntMin(dataReader[indexArray[(int)FixedHolidayReaderEnum.hell_typer_onsdag]]);
			}
		}

		public int HellTyperTorsdag
		{
			get
			{
				return DataHelper.Null2IntMin(dataReader[indexArray[(int)FixedHolidayReaderEnum.hell_typer_torsdag]]);
			}
		}

		public int HellTyperFredag
		{
			get
			{
				return DataHelper.Null2IntMin(dataReader[indexArray[(int)FixedHolidayReaderEnum.hell_typer_fredag]]);
			}
		}

		public int HellTyperLordag
		{
			get
			{
				return DataHelper.Null2IntMin(dataReader[indexArray[(int)FixedHolidayReaderEnum.hell_typer_lordag]]);
			}
		}

		public int HellTyperSondag
		{
			get
			{
				return DataHelper.Null2IntMin(dataReader[indexArray[(int)FixedHolidayReaderEnum.hell_typer_sondag]]);
			}
		}

		/// <summary>
		/// Ordinals follow declaration order, so hell_faste_mnd_nr is 0 and hell_typer_sondag is 9;
		/// HellTyperSondag therefore reads dataReader[indexArray[9]].
		/// </summary>
		private enum FixedHolidayReaderEnum
		{
			hell_faste_mnd_nr,
			hell_faste_dag_nummer,
			hell_faste_navn,
			hell_typer_mandag,
			hell_typer_tirsdag,
			hell_typer_onsdag,
			hell_typer_torsdag,
			hell_typer_fredag,
			hell_typer_lordag,
			hell_typer_sondag
		}
	}
}
