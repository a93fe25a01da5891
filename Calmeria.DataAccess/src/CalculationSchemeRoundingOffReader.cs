/*
 * Wraps an IDataReader so that each row's time span, rounded time, time type and day numbers can
 * be read as typed properties. The base receives the reader together with the nested enum type.
 * Each getter resolves its column through indexArray using the enum member's integer value, then
 * converts the raw value with DataHelper.
 */
using System;
using System.Data;
using SupportLibrary.Data;

namespace Calmeria.DataAccess
{
	public class CalculationSchemeRoundingOffReader : DataReaderWrapper
	{

		public CalculationSchemeRoundingOffReader(IDataReader reader)
			: base(reader, typeof(CalculationSchemeRoundingOffReaderEnum))
		{
		}

		public int SchemeId
		{
			get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)CalculationSchemeRoundingOffReaderEnum.skjema_nr]]); }
		}

		/// <summary>
		/// FromTime, ToTime and TimeRoundedOff all use Null2EmptyDateTime, so they handle missing
		/// values the same way.
		/// </summary>
		public DateTime FromTime
		{
			get { return DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int)CalculationSchemeRoundingOffReaderEnum.fra_tid]]); }
		}

		public DateTime ToTime
		{
			get { return DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int)CalculationSchemeRoundingOffReaderEnum.til_tid]]); }
		}

		public DateTime TimeRoundedOff
		{
			get { return DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int)CalculationSchemeRoundingOffReaderEnum.avrundet_tid]]); }
		}

		public string TimeType
		{
			get { return DataHelper.Null2EmptyString(dataReader[indexArray[(int)CalculationSchemeRoundingOffReaderEnum.type_tid]]); }
		}

		public int BsaDayNumber
		{
			get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)CalculationSchemeRoundingOffReaderEnum.bsa_dag_nr]]); }
		}

		public int FromTimeDayNumber
		{
			get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)CalculationSchemeRoundingOffReaderEnum.fratid_dagnr]]); }
		}

		public int ToTimeDayNumber
		{
			get { return DataHelper.Null2IntMin(dataReader[indexArray[(int)CalculationSchemeRoundingOffReaderEnum.tiltid_dagnr]]); }
		}



		/// <summary>
		/// Several members are declared per line, but the values still run from 0 to 7 without
		/// gaps. For example, ToTime casts til_tid to 2 and reads dataReader[indexArray[2]].
		/// </summary>
		enum CalculationSchemeRoundingOffReaderEnum
		{
			skjema_nr = 0,
			fra_tid = 1, til_tid = 2, avrundet_tid = 3,
			type_tid = 4, bsa_dag_nr = 5, fratid_dagnr = 6, tiltid_dagnr = 7
		}
	}
}
