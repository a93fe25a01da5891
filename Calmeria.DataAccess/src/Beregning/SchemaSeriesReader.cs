/*
 * Reads schema series rows from a data reader: a series id, a FromNr to ToNr number range and a
 * description, each taken from indexArray at its enum ordinal.
 */
using System.Data;
using SupportLibrary.Data;

namespace Calmeria.DataAccess.Beregning
{
	public class SchemaSeriesReader : DataReaderWrapper
	{
		private enum SchemaSeriesReaderEnum
		{
			SchemaSeriesID,
			FromNr,
			ToNr,
			Description,
		}

		public SchemaSeriesReader(IDataReader reader) : base(reader, typeof(SchemaSeriesReaderEnum))
		{
		}

		public long SchemaSeriesID => DataHelper.Null2LongMin(dataReader[indexArray[SchemaSeriesReaderEnum.SchemaSeriesID.GetHashCode()]]);

		/// <summary>
		/// FromNr and ToNr bound the scheme numbers a series covers in the listing query's BETWEEN
		/// test.
		/// </summary>
		public int FromNr => DataHelper.Null2IntMin(dataReader[indexArray[SchemaSeriesReaderEnum.FromNr.GetHashCode()]]);

		public int ToNr => DataHelper.Null2IntMin(dataReader[indexArray[SchemaSeriesReaderEnum.ToNr.GetHashCode()]]);

		public string Description => DataHelper.Null2EmptyString(dataReader[indexArray[SchemaSeriesReaderEnum.Description.GetHashCode()]]);
	}
}
