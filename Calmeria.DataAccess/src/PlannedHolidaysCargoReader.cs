/*
 * Reads one planned-holiday row as a DateTime and two strings, the holiday-type name and the
 * holiday name. Each getter indexes dataReader at indexArray[ordinal] of a private enum member.
 */
using SupportLibrary.Data;
using System.Data;
using System;
namespace Calmeria.DataAccess
{
	public class PlannedHolidaysCargoReader : DataReaderWrapper
	{
		public PlannedHolidaysCargoReader(IDataReader reader) : base(reader, typeof(PlannedHolidaysCargoReaderEnum))
		{
		}

		public DateTime HellDato
		{
			get
			{
				return DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int)PlannedHolidaysCargoReaderEnum.hell_dato]]);
			}
		}

		public string HellTyperNavn
		{
			get
			{
				return DataHelper.Null2EmptyString(dataReader[indexArray[(int)PlannedHolidaysCargoReaderEnum.hell_typer_navn]]);
			}
		}

		public string HellNavn
		{
			get
			{
				return DataHelper.Null2EmptyString(dataReader[indexArray[(int)PlannedHolidaysCargoReaderEnum.hell_navn]]);
			}
		}

		/// <summary>
		/// hell_dato is 0, hell_typer_navn is 1 and hell_navn is 2, matching the property order.
		/// </summary>
		private enum PlannedHolidaysCargoReaderEnum
		{
			hell_dato,
			hell_typer_navn,
			hell_navn
		}
	}
}
