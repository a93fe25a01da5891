/*
 * Reads sick leave check point rows from an IDataReader as typed values: ids, day counts and the
 * alert day as ints, the two texts as strings and the notification flag as a bool. Each property
 * indexes indexArray by the ordinal of its enum member and reads the row the reader is on, so
 * values mean something only after Read has returned true.
 */
using System.Data;
using SupportLibrary.Data;

namespace Calmeria.DataAccess.Fravaer
{
    public class SickLeaveCheckPointsReader : DataReaderWrapper
    {
        public SickLeaveCheckPointsReader(IDataReader reader)
			: base(reader, typeof(SickLeaveCheckPointsReaderEnum))
		{
        }

		public int CheckPointId
		{
			get
			{
				return DataHelper.Null2IntMin(dataReader[indexArray[(int) SickLeaveCheckPointsReaderEnum.sjekkpunktId]]);
			}
		}
		
		public int Days
		{
			get
			{
				return DataHelper.Null2IntMin(dataReader[indexArray[(int) SickLeaveCheckPointsReaderEnum.antall_dager]]);
			}
		}
		
		public string Description
		{
			get
			{
				return DataHelper.Null2EmptyString(dataReader[indexArray[(int) SickLeaveCheckPointsReaderEnum.sjekkpunkt_tekst]]);
			}
		}
		
		public string Informasjonsside
		{
			get
			{
				return DataHelper.Null2EmptyString(dataReader[indexArray[(int) SickLeaveCheckPointsReaderEnum.informasjonsside]]);
			}
		}

		public int AlertDayNumber
		{
			get
			{
                return DataHelper.Null2IntMin(dataReader[indexArray[(int)SickLeaveCheckPointsReaderEnum.alert_day_number]]);
			}
		}

		public bool NotificationsEnabled
		{
			get
			{
				// DataHelper.Int2bool converts the raw field, so the column is not read directly
				// as a boolean.
				return DataHelper.Int2bool(dataReader[indexArray[(int)SickLeaveCheckPointsReaderEnum.notifications_enabled]]);
			}
		}


		/// <summary>
		/// There are six members, one per property, and their ordinals are the indexArray slots the
		/// properties read.
		/// </summary>
		private enum SickLeaveCheckPointsReaderEnum
		{
			sjekkpunktId,
			antall_dager,
			sjekkpunkt_tekst,
			informasjonsside,
			alert_day_number,
			notifications_enabled
		}
    }
}
