/*
 * Exposes an IDataReader row as one string, Navn, and four integers converted with
 * DataHelper.Null2IntMin, using fixed indexArray positions 0 to 4 that follow FunksjonReaderEnum.
 */
namespace Calmeria.DataAccess.Grunndata
{
	using log4net;
	using SupportLibrary.Data;

	using System.Data;

	///<summary>
	///	Summary description for FunksjonReader.
	///</summary>
	public class FunksjonReader : DataReaderWrapper
	{
		enum FunksjonReaderEnum
		{
			funksjon_nr,
			navn,
			kunles,
			applikasjon_nr,
			funksjon_type
		}
			
		public FunksjonReader(IDataReader reader)
			: base(reader, typeof(FunksjonReaderEnum))
		{}
			
		public int FunksjonNr
		{
			get{ return DataHelper.Null2IntMin(dataReader[indexArray[0]]); }
		}
		
		public string Navn
		{
			get{ return DataHelper.Null2EmptyString(dataReader[indexArray[1]]); }
		}
		
		/// <summary>
		/// Kunles is read with Null2IntMin like the numeric columns, and no bool conversion is
		/// applied here.
		/// </summary>
		public int Kunles
		{
			get{ return DataHelper.Null2IntMin(dataReader[indexArray[2]]); }
		}
		
		public int ApplikasjonNr
		{
			get{ return DataHelper.Null2IntMin(dataReader[indexArray[3]]); }
		}
			
		/// <summary>
		/// funksjon_type is the fifth enum member, hence slot 4.
		/// </summary>
		public int FunksjonType
		{
			get{ return DataHelper.Null2IntMin(dataReader[indexArray[4]]); }
		}
	}
}
