/*
 * Reads one system setting row as key, value and filter strings plus an int sort order. Each
 * getter indexes dataReader at indexArray[ordinal] of the private enum handed to
 * DataReaderWrapper.
 */
using SupportLibrary.Data;
using System.Data;
namespace Calmeria.DataAccess
{
	public class WtSystemReader : DataReaderWrapper
	{
		public WtSystemReader(IDataReader reader) : base(reader, typeof(WtSystemReaderEnum))
		{
		}

		public string Key
		{
			get
			{
				return DataHelper.Null2EmptyString(dataReader[indexArray[(int)WtSystemReaderEnum.wt_system_nokkel]]);
			}
		}

		public string Value
		{
			get
			{
				return DataHelper.Null2EmptyString(dataReader[indexArray[(int)WtSystemReaderEnum.wt_system_verdi]]);
			}
		}

		public string Filter
		{
			get
			{
				return DataHelper.Null2EmptyString(dataReader[indexArray[(int)WtSystemReaderEnum.wt_system_filter]]);
			}
		}

		public int Sort
		{
			get
			{
				return DataHelper.Null2IntMin(dataReader[indexArray[(int)WtSystemReaderEnum.wt_system_sortering]]);
			}
		}
 
 
		/// <summary>
		/// Key, Value, Filter and Sort read wt_system_nokkel, wt_system_verdi, wt_system_filter and
		/// wt_system_sortering at ordinals 0 to 3.
		/// </summary>
		private enum WtSystemReaderEnum
		{
			wt_system_nokkel,
			wt_system_verdi,
			wt_system_filter,
			wt_system_sortering
		}
	}
}
