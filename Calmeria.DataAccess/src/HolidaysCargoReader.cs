/*
 * Reads one holiday row as a DateTime, an int type and a string name. Each getter indexes
 * dataReader at indexArray[ordinal] of a private enum member and converts the value with the
 * matching DataHelper method.
 */
using SupportLibrary.Data;
using System.Data;
using System;
namespace Calmeria.DataAccess
{
	public class HolidaysCargoReader : DataReaderWrapper
	{
		public HolidaysCargoReader(IDataReader reader) : base(reader, typeof(HolidaysCargoReaderEnum))
		{
		}

		public DateTime HellDato
		{
			get
			{
				return DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int)HolidaysCargoReaderEnum.hell_dato]]);
			}
		}

		public int HellTyperType
		{
			get
			{
				return DataHelper.Null2IntMin(dataReader[indexArray[(int)HolidaysCargoReaderEnum.hell_typer_type]]);
			}
		}

		public string HellNavn
		{
			get
			{
				return DataHelper.Null2EmptyString(dataReader[indexArray[(int)HolidaysCargoReaderEnum.hell_navn]]);
			}
		}

		/// <summary>
		/// Declaration order fixes the ordinals: hell_dato is 0, hell_typer_type is 1 and hell_navn
		/// is 2.
		/// </summary>
		private enum HolidaysCargoReaderEnum
		{
			hell_dato,
			hell_typer_type,
			hell_navn
		}
	}
}
