/*
 * Exposes the applikasjon_nr and navn columns of the current row of a wrapped IDataReader as typed
 * properties, converted through DataHelper.
 */
using System.Data;
using SupportLibrary.Data;
namespace Calmeria.DataAccess.Grunndata
{
	public class ApplikasjonReader : DataReaderWrapper
	{
		/// <summary>
		/// Each member's ordinal indexes indexArray, which gives the position in dataReader to
		/// read, so a property can only read a column listed here.
		/// </summary>
		enum ApplikasjonReaderEnum
		{
			applikasjon_nr,
			navn
		};
		public ApplikasjonReader(IDataReader reader) : base(reader, typeof(ApplikasjonReaderEnum))
		{
		}
		public int ApplikasjonNr
		{
			get
			{
				return DataHelper.Null2IntMin(dataReader[indexArray[(int)ApplikasjonReaderEnum.applikasjon_nr]]);
			}
		}
        public string Navn
        {
            get
            {
                return DataHelper.Null2EmptyString(dataReader[indexArray[(int)ApplikasjonReaderEnum.navn]]);
            }
        }
    }
}
