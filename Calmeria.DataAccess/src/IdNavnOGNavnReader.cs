/*
 * Reads the current IDataReader row as two strings, Id and Navn. Each getter finds its column
 * through indexArray at its enum member's ordinal and converts the raw value with DataHelper
 * rather than casting it.
 */
using SupportLibrary.Data;
using System.Data;

namespace Calmeria.DataAccess
{
	/// <summary>
	/// Summary description for IdNavnOgNavnReader.
	/// </summary>
	public class IdNavnOgNavnReader : DataReaderWrapper
	{
		private enum IdNavnOgNavnReaderEnum
		{
			Id,
			Navn
		}
		
		public IdNavnOgNavnReader( IDataReader reader )
			: base( reader, typeof( IdNavnOgNavnReaderEnum ) )
		{ }
		
		public string Id
		{
			get
			{
				return DataHelper.Null2EmptyString( dataReader[indexArray[(int)IdNavnOgNavnReaderEnum.Id]] );
			}
		}
		public string Navn
		{
			get
			{
                return DataHelper.Null2EmptyString(dataReader[indexArray[(int)IdNavnOgNavnReaderEnum.Navn]]); 
			}
		}

		
	
	}
}
