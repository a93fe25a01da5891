/*
 * Reads one movable-holiday row: the int hell_bev_forskivning, a name, an int holiday type and a
 * block name. Each getter indexes dataReader at indexArray[ordinal] of the private enum. The class
 * is internal, so only code in the same assembly can construct it, unlike the public readers
 * alongside it.
 */
using SupportLibrary.Data;
using System.Data;
namespace Calmeria.DataAccess
{
internal class MoveableHolidayReader : DataReaderWrapper
	{
		public MoveableHolidayReader(IDataReader reader) : base(reader, typeof(MoveableHolidayReaderEnum))
		{
		}

		public int HellBevForskivning
		{
			get
			{
				return DataHelper.Null2IntMin(dataReader[indexArray[(int)MoveableHolidayReaderEnum.hell_bev_forskivning]]);
			}
		}

		public string HellBevNavn
		{
			get
			{
				return DataHelper.Null2EmptyString(dataReader[indexArray[(int)MoveableHolidayReaderEnum.hell_bev_navn]]);
			}
		}

		public int HellTyperType
		{
			get
			{
				return DataHelper.Null2IntMin(dataReader[indexArray[(int)MoveableHolidayReaderEnum.hell_typer_type]]);
			}
		}

		public string HellBevBlokkNavn
		{
			get
			{
				return DataHelper.Null2EmptyString(dataReader[indexArray[(int)MoveableHolidayReaderEnum.hell_bev_blokk_navn]]);
			}
		}
		/// <summary>
		/// Ordinals 0 to 3 in declaration order; HellBevBlokkNavn reads slot 3.
		/// </summary>
		private enum MoveableHolidayReaderEnum
		{
			hell_bev_forskivning,
			hell_bev_navn,
			hell_typer_type,
			hell_bev_blokk_navn
		}
	}
}
