/*
 * Wraps a data reader over calculation time type rows and exposes the current row's four columns
 * as typed properties, each converted by a DataHelper call.
 */
using System.Data;
using SupportLibrary.Data;

namespace Calmeria.DataAccess.Beregning
{
	public class CalculationTimeTypesReader : DataReaderWrapper
	{
		private enum CalculationTimeTypesReaderEnum
		{
			ber_tids_typer_nr,
			ber_tids_typer_navn,
			paakrevet_kategori,
			default_kategori,
		}

		public CalculationTimeTypesReader(IDataReader reader) : base(reader, typeof(CalculationTimeTypesReaderEnum))
		{
		}

		/// <summary>
		/// GetHashCode on an int-backed enum returns its numeric value, so this indexes indexArray
		/// by the member's ordinal, as a cast to int would.
		/// </summary>
		public int BerTidsTyperNr => DataHelper.Null2IntMin(dataReader[indexArray[CalculationTimeTypesReaderEnum.ber_tids_typer_nr.GetHashCode()]]);

		public string BerTidsTyperNavn => DataHelper.Null2EmptyString(dataReader[indexArray[CalculationTimeTypesReaderEnum.ber_tids_typer_navn.GetHashCode()]]);

		public bool PaakrevetKategori => DataHelper.Int2bool(dataReader[indexArray[CalculationTimeTypesReaderEnum.paakrevet_kategori.GetHashCode()]]);

		public int DefaultKategori => DataHelper.Null2IntMin(dataReader[indexArray[CalculationTimeTypesReaderEnum.default_kategori.GetHashCode()]]);
	}
}
