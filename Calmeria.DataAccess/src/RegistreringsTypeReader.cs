/*
 * Reads one registration-type row as two strings: Type from stempling_type at ordinal 0 and Navn
 * from stempling_type_navn at ordinal 1. Both go through indexArray and
 * DataHelper.Null2EmptyString.
 */
using SupportLibrary.Data;
using System.Data;
using System;
namespace Calmeria.DataAccess
{
	public class RegistreringsTypeReader : DataReaderWrapper
	{
		public RegistreringsTypeReader(IDataReader reader) : base(reader, typeof(RegistreringsTypeReaderEnum))
		{
		}

		public string Type
		{
			get
			{
				return DataHelper.Null2EmptyString(dataReader[indexArray[(int)RegistreringsTypeReaderEnum.stempling_type]]);
			}
		}

		public string Navn
		{
			get
			{
				return DataHelper.Null2EmptyString(dataReader[indexArray[(int)RegistreringsTypeReaderEnum.stempling_type_navn]]);
			}
		}

		private enum RegistreringsTypeReaderEnum
		{
			stempling_type,
			stempling_type_navn
		}
	}
}
