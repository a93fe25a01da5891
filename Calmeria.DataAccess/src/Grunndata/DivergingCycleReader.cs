/*
 * Reads rows carrying a lonnsgruppe number, a start date and a name from an IDataReader, exposing
 * them as LonnsgruppeNr, Date and Description. As in BreakRestrictionsReader, slots are found by
 * the enum member's integer value rather than by a literal index.
 */
namespace Calmeria.DataAccess.Grunndata
 {
	using System;
	using System.Data;
	using log4net;
	using SupportLibrary.Data;

	///<summary>
	/// Summary description for DivergingCycleReader.
	///</summary>
	public class DivergingCycleReader: DataReaderWrapper
	{
		enum DivergingCycleReaderEnum
		{
			lonnsgruppe_nr,
			avv_periode_start_dato,
			avv_periode_navn,
		}

		public DivergingCycleReader (IDataReader reader)
			: base (reader, typeof(DivergingCycleReaderEnum))
		{
		}

		public int LonnsgruppeNr
		{
			get { return DataHelper.Null2IntMin(dataReader[indexArray [DivergingCycleReaderEnum.lonnsgruppe_nr.GetHashCode()]]); }
		}

		/// <summary>
		/// Date comes from avv_periode_start_dato, the second enum member, so it reads
		/// indexArray[1].
		/// </summary>
		public DateTime Date
		{
			get { return DataHelper.Null2EmptyDateTime(dataReader[indexArray [DivergingCycleReaderEnum.avv_periode_start_dato.GetHashCode()]]); }
		}

		public string Description
		{
			get { return DataHelper.Null2EmptyString(dataReader[indexArray [DivergingCycleReaderEnum.avv_periode_navn.GetHashCode()]]); }
		}
	}
}
