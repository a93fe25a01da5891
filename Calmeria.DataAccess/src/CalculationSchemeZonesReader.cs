/*
 * Presents each row of an IDataReader as a zone: a scheme id plus a start and end given as a clock
 * value and a day number. The reader and the nested enum type go to the DataReaderWrapper base.
 * Getters map enum values through indexArray to columns and convert them with DataHelper.
 */
using System;
using System.Data;
using SupportLibrary.Data;

namespace Calmeria.DataAccess
{
	public class CalculationSchemeZonesReader : DataReaderWrapper
	{

		public CalculationSchemeZonesReader(IDataReader reader)
			: base(reader, typeof(CalculationSchemeZonesReaderEnum))
		{
		}

		public int SchemeId
			{
			get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)CalculationSchemeZonesReaderEnum.skjemaNr]]); }
			}

		public int StartDay
		{
			get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)CalculationSchemeZonesReaderEnum.start_dag]]); }
		}

		public int EndDay
		{
			get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)CalculationSchemeZonesReaderEnum.slutt_dag]]); }
		}

		public DateTime AbsenceZoneStart
		{
			get { return DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int)CalculationSchemeZonesReaderEnum.fra_klokke]]); }
		}

		public DateTime AbsenceZoneEnd
		{
			get { return DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int)CalculationSchemeZonesReaderEnum.til_klokke]]); }
		}



		/// <summary>
		/// The slot order interleaves clock and day values: AbsenceZoneStart reads slot 1 and
		/// StartDay reads slot 2, even though the properties are declared in a different order.
		/// </summary>
		enum CalculationSchemeZonesReaderEnum
		{
			skjemaNr = 0,
			fra_klokke = 1,
			start_dag = 2,
			til_klokke = 3,
			slutt_dag = 4
		}
	}
}
