/*
 * Reads one period row as two ints, start and end DateTimes, a name, and two bools converted with
 * DataHelper.Int2bool. Each getter casts a private enum member to its ordinal, takes that slot of
 * indexArray and indexes dataReader with it. No value is held in the class between reads.
 */
using SupportLibrary.Data;
using System.Data;
using System;
namespace Calmeria.DataAccess
{
	public class PeriodeReader : DataReaderWrapper
	{
		public PeriodeReader(IDataReader reader) : base(reader, typeof(PeriodeReaderEnum))
		{
		}

		/// <summary>
		/// Column periode_nr
		/// </summary>
		public int PeriodeNr
		{
			get
			{
				return DataHelper.Null2IntMin(dataReader[indexArray[(int)PeriodeReaderEnum.periode_nr]]);
			}
		}

		/// <summary>
		/// Column periode_type_nr
		/// </summary>
		public int PeriodeType
		{
			get
			{
				return DataHelper.Null2IntMin(dataReader[indexArray[(int)PeriodeReaderEnum.periode_type_nr]]);
			}
		}

		/// <summary>
		/// Column periode_start_dato
		/// </summary>
		public DateTime FraDato
		{
			// periode_start_dato is ordinal 3 although it is the third property, so this reads
			// dataReader[indexArray[3]].
			get
			{
				return DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int)PeriodeReaderEnum.periode_start_dato]]);
			}
		}

		/// <summary>
		/// Column periode_slutt_dato
		/// </summary>
		public DateTime TilDato
		{
			get
			{
				return DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int)PeriodeReaderEnum.periode_slutt_dato]]);
			}
		}

		/// <summary>
		/// Column periode_navn
		/// </summary>
		public string Navn
		{
			get
			{
                return DataHelper.Null2EmptyString(dataReader[indexArray[(int)PeriodeReaderEnum.periode_navn]]);
			}
		}

		/// <summary>
		/// Column Periode_overfort
		/// </summary>
		public bool Overfort
		{
			// Overfort reads ordinal 6 and Godkjent below reads ordinal 5, the reverse of their
			// property order.
			get
			{
                return DataHelper.Int2bool(dataReader[indexArray[(int)PeriodeReaderEnum.periode_overfort]]);
			}
		}

		/// <summary>
		/// Column Periode_godkjent
		/// </summary>
		public bool Godkjent
		{
			get
			{
                return DataHelper.Int2bool(dataReader[indexArray[(int)PeriodeReaderEnum.periode_godkjent]]);
			}
		}

		/// <summary>
		/// Ordinals: periode_nr 0, periode_type_nr 1, periode_navn 2, periode_start_dato 3,
		/// periode_slutt_dato 4, periode_godkjent 5, periode_overfort 6.
		/// </summary>
		private enum PeriodeReaderEnum
		{
			periode_nr,
			periode_type_nr,
			periode_navn,
			periode_start_dato,
			periode_slutt_dato,
			periode_godkjent,
			periode_overfort
		}
	}
}
