/*
 * Reads one month row as an int number and two name strings, mnd_navn and mnd_navn_3. Each getter
 * indexes dataReader at indexArray[ordinal] of the private enum handed to DataReaderWrapper.
 */
using SupportLibrary.Data;
using System.Data;
namespace Calmeria.DataAccess
{
	public class MonthCargoReader : DataReaderWrapper
	{
		public MonthCargoReader(IDataReader reader) : base(reader, typeof(MonthCargoReaderEnum))
		{
		}

		/// <summary>
		/// Column mnd_nr
		/// </summary>
		public int MndNr
		{
			get
			{
				return DataHelper.Null2IntMin(dataReader[indexArray[(int)MonthCargoReaderEnum.mnd_nr]]);
			}
		}

		/// <summary>
		/// Column mnd_navn
		/// </summary>
		public string MndNavn
		{
			get
			{
				return DataHelper.Null2EmptyString(dataReader[indexArray[(int)MonthCargoReaderEnum.mnd_navn]]);
			}
		}

		/// <summary>
		/// Column mnd_navn_3
		/// </summary>
		public string MndNavn3
		{
			get
			{
				return DataHelper.Null2EmptyString(dataReader[indexArray[(int)MonthCargoReaderEnum.mnd_navn_3]]);
			}
		}
		/// <summary>
		/// Ordinals: mnd_nr is 0, mnd_navn is 1 and mnd_navn_3 is 2.
		/// </summary>
		private enum MonthCargoReaderEnum
		{
			mnd_nr,
			mnd_navn,
			mnd_navn_3
		}
	}
}
