/*
 * Exposes the two columns of a holiday-type row, an int type and a string name. It passes its
 * private enum to DataReaderWrapper and indexes dataReader through indexArray at ordinal 0 for
 * hell_typer_type and 1 for hell_typer_navn.
 */
using SupportLibrary.Data;
using System.Data;
namespace Calmeria.DataAccess
{
	public class HellidagsTypeReader : DataReaderWrapper
	{
		public HellidagsTypeReader(IDataReader reader) : base(reader, typeof(HellidagsTypeReaderEnum))
		{
		}

		public int HellTyperType
		{
			get
			{
				return DataHelper.Null2IntMin(dataReader[indexArray[(int)HellidagsTypeReaderEnum.hell_typer_type]]);
			}
		}

		public string HellTyperNavn
		{
			get
			{
				return DataHelper.Null2EmptyString(dataReader[indexArray[(int)HellidagsTypeReaderEnum.hell_typer_navn]]);
			}
		}

		private enum HellidagsTypeReaderEnum
		{
			hell_typer_type,
			hell_typer_navn
		}
	}
}
