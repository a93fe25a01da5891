/*
 * Gives a typed view of an IDataReader row: a position id, an item id and a from/to date range.
 * The private enum is handed to the base constructor, and its ordinals pick the indexArray slot
 * each getter reads.
 */
using SupportLibrary.Data;
using System;
using System.Data;

namespace Calmeria.DataAccess
{
	public class AbsenceHandlingItemReader : DataReaderWrapper
	{
		/// <summary>
		/// Member order fixes the ordinals 0 to 3 that the getters below use as indexArray slots.
		/// </summary>
		private enum AbsenceHandlingItemReaderEnum
		{
			ansatt_nr,
			BehandlingspunktId,
			FraDato,
			TilDato
		}

		public AbsenceHandlingItemReader( IDataReader reader )
			: base( reader, typeof( AbsenceHandlingItemReaderEnum ) )
		{}
		
		public long PositionId
		{
			get
			{
				return DataHelper.Null2LongMin( dataReader[indexArray[(int)AbsenceHandlingItemReaderEnum.ansatt_nr]] );
			}
		}
			
			
		public int AbsenceHandlingItemId
		{
			get
			{
				return DataHelper.Null2IntMin( dataReader[indexArray[(int)AbsenceHandlingItemReaderEnum.BehandlingspunktId]] );
				
			}
		}
			
		public DateTime FromDate
		{
			get
			{
				return DataHelper.Null2EmptyDateTime( dataReader[indexArray[(int)AbsenceHandlingItemReaderEnum.FraDato]] );
				
			}
		}
			
		public DateTime ToDate
		{
			get
			{
				return DataHelper.Null2EmptyDateTime( dataReader[indexArray[(int)AbsenceHandlingItemReaderEnum.TilDato]] );
				
			}
		}
			
		
	}
}
