/*
 * Wraps an IDataReader so a row's PositionId, SchemeDate and SchemeWorkhourLength can be read as
 * typed values. Each property finds its slot in indexArray by the ordinal of the private enum,
 * whose type goes to the DataReaderWrapper base together with the reader.
 */
using System;

using System.Data;
using SupportLibrary.Data;

namespace Calmeria.DataAccess.Fravaer
{
    public class SchemeTimeOnDatesForPositionReader : DataReaderWrapper
    {
        public SchemeTimeOnDatesForPositionReader(IDataReader reader)
			: base(reader, typeof(SchemeTimeOnDatesForPositionReaderEnum))
		{
        }

        public long PositionId
		{
			get
			{
				return DataHelper.Null2LongMin(dataReader[indexArray[(int)SchemeTimeOnDatesForPositionReaderEnum.PositionId]]);
			}
		}
		
		public DateTime SchemeDate
		{
			get
			{
				return DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int)SchemeTimeOnDatesForPositionReaderEnum.SchemeDate]]);
			}
		}
		
		/// <summary>
		/// Read as a DateTime, the same way as SchemeDate, and not as a number or a TimeSpan.
		/// </summary>
		public DateTime SchemeWorkhourLength
		{
			get
			{
				return DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int)SchemeTimeOnDatesForPositionReaderEnum.SchemeWorkhourLength]]);
			}
		}

		private enum SchemeTimeOnDatesForPositionReaderEnum
		{
			PositionId,
			SchemeDate,
			SchemeWorkhourLength
		}
    }
}
