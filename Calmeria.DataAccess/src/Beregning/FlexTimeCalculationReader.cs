/*
 * Reads flextime calculation rows from a data reader and exposes the current row's number, name,
 * work length, basis, update and type columns as typed properties. Each property indexes
 * indexArray by its enum member's ordinal through GetHashCode, then converts the value with a
 * DataHelper call.
 */
using System;
using System.Data;
using SupportLibrary.Data;

namespace Calmeria.DataAccess.Beregning
{
	internal class FlexTimeCalculationReader : DataReaderWrapper
	{
		private enum FlextimeCalculationEnum
		{
			ber_fleks_nr,
			ber_fleks_navn,
			ber_fleks_bruk_arb_lengde,
			ber_fleks_grunnlag,
			ber_fleks_oppdat,
			ber_fleks_type,
		}

		public FlexTimeCalculationReader(IDataReader reader) : base(reader, typeof(FlextimeCalculationEnum))
		{
		}

		public int CalculationFlextimeNr => DataHelper.Null2IntMin(dataReader[indexArray[FlextimeCalculationEnum.ber_fleks_nr.GetHashCode()]]);

		public string CalculationFlextimeName => DataHelper.Null2EmptyString(dataReader[indexArray[FlextimeCalculationEnum.ber_fleks_navn.GetHashCode()]]);

		/// <summary>
		/// ber_fleks_bruk_arb_lengde is read as an int, while ber_fleks_grunnlag below is read as a
		/// DateTime.
		/// </summary>
		public int CalculationFlextimeWourkHourLength => DataHelper.Null2IntMin(dataReader[indexArray[FlextimeCalculationEnum.ber_fleks_bruk_arb_lengde.GetHashCode()]]);

		public DateTime FlextimeBasedOn => DataHelper.Null2EmptyDateTime(dataReader[indexArray[FlextimeCalculationEnum.ber_fleks_grunnlag.GetHashCode()]]);

		public int FlextimeUpdate => DataHelper.Null2IntMin(dataReader[indexArray[FlextimeCalculationEnum.ber_fleks_oppdat.GetHashCode()]]);

		public int FlexType => DataHelper.Null2IntMin(dataReader[indexArray[FlextimeCalculationEnum.ber_fleks_type.GetHashCode()]]);
	}
}
