/*
 * Exposes the current row of an IDataReader as six typed properties. Each getter casts its enum
 * member to an int, uses that number as a slot in the base class's indexArray to find the column,
 * and passes the raw value through a DataHelper conversion instead of casting it.
 */
using SupportLibrary.Data;
using System;
using System.Data;

namespace Calmeria.DataAccess
{
	public class AbsenceCheckpointReader : DataReaderWrapper
	{
		public AbsenceCheckpointReader( IDataReader reader )
			: base( reader, typeof( AbsenceCheckpointReaderEnum ) )
		{ }
		
		public int AbsenceCodeId
		{
			get
			{
				return DataHelper.Null2IntMin( dataReader[indexArray[(int)AbsenceCheckpointReaderEnum.fravaerskode_nr]] );
			}
		}

		public long PositionId
		{
			get
			{
				return DataHelper.Null2LongMin( dataReader[indexArray[( int )AbsenceCheckpointReaderEnum.ansatt_nr]] ); 
			}
		}

		public DateTime AbsenceFromDate
		{
			get
			{
				return DataHelper.Null2EmptyDateTime ( dataReader[indexArray[(int)AbsenceCheckpointReaderEnum.fravaer_fra_dato]] );
			}
		}

		public int CheckpointId
		{
			get
			{
				return DataHelper.Null2IntMin( dataReader[indexArray[( int )AbsenceCheckpointReaderEnum.SjekkpunktId]] ); 
			}
		}

		public DateTime OccurredDate
		{
			get
			{
				return DataHelper.Null2EmptyDateTime ( dataReader[indexArray[(int)AbsenceCheckpointReaderEnum.IntruffetDato]] );
			}
		}
			
		public int Handled
		{
			get
			{
				return DataHelper.Null2IntMin( dataReader[indexArray[( int )AbsenceCheckpointReaderEnum.Behandlet]] ); 
			}
		}	
		
		/// <summary>
		/// Each property reads the slot at its member's ordinal. Reordering or inserting members
		/// therefore changes the slot that every later getter reads.
		/// </summary>
		private enum AbsenceCheckpointReaderEnum
		{
			fravaerskode_nr,
			ansatt_nr,
			fravaer_fra_dato,
			SjekkpunktId,			
			IntruffetDato,
			Behandlet
		}		
	}
}
