/*
 * Reads calculation time rows from a data reader and turns the current row's clock time, time
 * type, scheme, day, category, name and rounding values into typed properties. Each property finds
 * its column through indexArray at the enum member's ordinal, which GetHashCode yields for an
 * int-backed enum. It then converts the raw value with a DataHelper call.
 */
using System;
using System.Data;
using SupportLibrary.Data;

namespace Calmeria.DataAccess.Beregning
{
	internal class CalculationTimesReader : DataReaderWrapper
	{
		private enum CalculationTimesEnum
		{
			ber_tider_fra_klokke,
			ber_tids_typer_nr,
			skjema_nr,
			ber_tider_dag_nr,
			kategori_nr,
			ber_tider_navn,
			ber_tider_avrund_for,
			ber_tider_avrund_etter,
		}

		public CalculationTimesReader(IDataReader reader) : base(reader, typeof(CalculationTimesEnum))
		{
		}

		public DateTime CalculationTimeFromTime => DataHelper.Null2EmptyDateTime(dataReader[indexArray[CalculationTimesEnum.ber_tider_fra_klokke.GetHashCode()]]);

		public int TimeTypeNr => DataHelper.Null2IntMin(dataReader[indexArray[CalculationTimesEnum.ber_tids_typer_nr.GetHashCode()]]);

		public int SchemaNr => DataHelper.Null2IntMin(dataReader[indexArray[CalculationTimesEnum.skjema_nr.GetHashCode()]]);

		public int CalculationTimeDayNumber => DataHelper.Null2IntMin(dataReader[indexArray[CalculationTimesEnum.ber_tider_dag_nr.GetHashCode()]]);

		public int CategoryNr => DataHelper.Null2IntMin(dataReader[indexArray[CalculationTimesEnum.kategori_nr.GetHashCode()]]);

		public string CalculationTimesName => DataHelper.Null2EmptyString(dataReader[indexArray[CalculationTimesEnum.ber_tider_navn.GetHashCode()]]);

		/// <summary>
		/// Both rounding values are read as DateTime through the same helper as the start clock
		/// time.
		/// </summary>
		public DateTime CalculationRoundingBefore => DataHelper.Null2EmptyDateTime(dataReader[indexArray[CalculationTimesEnum.ber_tider_avrund_for.GetHashCode()]]);

		public DateTime CalculationRoundingAfter => DataHelper.Null2EmptyDateTime(dataReader[indexArray[CalculationTimesEnum.ber_tider_avrund_etter.GetHashCode()]]);
	}
}
