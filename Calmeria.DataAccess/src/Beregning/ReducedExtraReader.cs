/*
 * Exposes the current row's id, scheme number, extra name and reduction category as typed
 * properties. Each property indexes indexArray by its enum member's ordinal, taken through
 * GetHashCode.
 */
using System.Data;
using SupportLibrary.Data;

namespace Calmeria.DataAccess.Beregning
{
	public class ReducedExtraReader : DataReaderWrapper
	{
		private enum ReducedExtraReaderEnum
		{
			reduser_tillegg_id,
			skjema_nr,
			ber_till_navn,
			reduksjonskategori,
		}

		public ReducedExtraReader(IDataReader reader) : base(reader, typeof(ReducedExtraReaderEnum))
		{
		}

		/// <summary>
		/// The id is read as a long and the other numbers as int.
		/// </summary>
		public long ReduserTilleggId => DataHelper.Null2LongMin(dataReader[indexArray[ReducedExtraReaderEnum.reduser_tillegg_id.GetHashCode()]]);

		public int SkjemaNr => DataHelper.Null2IntMin(dataReader[indexArray[ReducedExtraReaderEnum.skjema_nr.GetHashCode()]]);

		public string BerTillNavn => DataHelper.Null2EmptyString(dataReader[indexArray[ReducedExtraReaderEnum.ber_till_navn.GetHashCode()]]);

		public int Reduksjonskategori => DataHelper.Null2IntMin(dataReader[indexArray[ReducedExtraReaderEnum.reduksjonskategori.GetHashCode()]]);
	}
}
