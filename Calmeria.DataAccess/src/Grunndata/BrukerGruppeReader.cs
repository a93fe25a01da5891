/*
 * Wraps an IDataReader row as BrukergruppeNr, Navn, a nullable AccessLevel and a Kanslettes flag,
 * converting each field through DataHelper.
 */
namespace Calmeria.DataAccess.Grunndata
{
	using log4net;
	using SupportLibrary.Data;

	using System.Data;

	///<summary>
	///	Summary description for BrukerGruppeReader.
	///</summary>
	public class BrukerGruppeReader: DataReaderWrapper
	{
		enum BrukerGruppeReaderEnum
		{
			brukergruppe_nr,
			navn,
			access_level,
			kanslettes
		}
			
		public BrukerGruppeReader(IDataReader reader)
			: base(reader, typeof(BrukerGruppeReaderEnum))
		{}
			
		public int BrukergruppeNr
		{
			// Slots 0 to 3 are hard-coded and must follow the order of BrukerGruppeReaderEnum, so
			// moving a member breaks these getters.
			get { return DataHelper.Null2IntMin(dataReader[indexArray[0]]); }
		}
			
		public string Navn
		{
			get { return DataHelper.Null2EmptyString(dataReader[indexArray[1]]); }
		}

		public int? AccessLevel
		{
			// Unlike the other getters this returns int?, so callers must handle a missing value.
			get{ return DataHelper.Null2NullableInt(dataReader[indexArray[2]]); }
		}
			
		public bool Kanslettes
		{
			get{ return DataHelper.Int2bool(dataReader[indexArray[3]]); }
		}
	}
}
