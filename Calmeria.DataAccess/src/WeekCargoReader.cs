/*
 * Reads one week row as an int number and a string name. The getters index dataReader at
 * indexArray[0] for uke_nr and indexArray[1] for uke_navn.
 */
using SupportLibrary.Data;
using System.Data;
namespace Calmeria.DataAccess
{
	public class WeekCargoReader : DataReaderWrapper
	{
		public WeekCargoReader(IDataReader reader) : base(reader, typeof(WeekCargoReaderEnum))
		{
		}

		/// <summary>
		/// Column uke_nr
		/// </summary>
		public int UkeNr
		{
			get
			{
				return DataHelper.Null2IntMin(dataReader[indexArray[(int)WeekCargoReaderEnum.uke_nr]]);
			}
		}

		/// <summary>
		/// Column uke_navn
		/// </summary>
		public string UkeNavn
		{
			get
			{
				return DataHelper.Null2EmptyString(dataReader[indexArray[(int)WeekCargoReaderEnum.uke_navn]]);
			}
		}
		private enum WeekCargoReaderEnum
		{
			uke_nr,
			uke_navn
		}
	}
}
