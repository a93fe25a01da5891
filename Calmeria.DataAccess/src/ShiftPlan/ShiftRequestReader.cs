/*
 * Two readers over shift-request rows share one pattern. A private enum is passed to the base
 * constructor, and its member ordinals index `indexArray`. Each property converts its column on
 * every access. The public reader exposes creation time and an SMS flag. The internal one adds
 * department, substitution and creator columns and returns position and substitution as nullable
 * longs.
 */
using System;
using System.Data;
using SupportLibrary.Data;

namespace Calmeria.DataAccess.ShiftPlan
{
    public class ShiftRequestReader : DataReaderWrapper
    {
        public ShiftRequestReader(IDataReader reader) : base(reader, typeof(ReaderEnum))
        { }


        public long ShiftId => DataHelper.Null2LongMin(dataReader[indexArray[(int)ReaderEnum.shift_id]]);
        public long PositionId => DataHelper.Null2LongMin(dataReader[indexArray[(int)ReaderEnum.position_id]]);
        public DateTime Created => DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int)ReaderEnum.created_date]]);
        public string Status => DataHelper.Null2EmptyString(dataReader[indexArray[(int)ReaderEnum.status]]);
        /// <summary>
        /// Only a stored value of exactly 1 gives true, so 0 or 2 both give false. A database null
        /// makes `Convert.ToByte` throw `InvalidCastException` instead of falling back to a
        /// default.
        /// </summary>
        public bool SmsSent => Convert.ToByte(dataReader[indexArray[(int)ReaderEnum.sms_sent]]) == 1;
        public int Mskjema => DataHelper.Null2IntMin(dataReader[indexArray[(int)ReaderEnum.mskjema]]);
        public int Pskjema => DataHelper.Null2IntMin(dataReader[indexArray[(int)ReaderEnum.pskjema]]);

        private enum ReaderEnum
        {
            shift_id, position_id, created_date, status, sms_sent, mskjema, pskjema
        }
    }

    internal class ShiftRequestStatusReader : DataReaderWrapper
    {
        private enum ReaderEnum
        {
            shift_id, position_id, status, date, mskjema, pskjema, department_id,
            substitution_for, created_by
        }

        public ShiftRequestStatusReader(IDataReader reader) : base(reader, typeof(ReaderEnum))
        { }

		public long ShiftId => DataHelper.Null2LongMin(dataReader[indexArray[(int)ReaderEnum.shift_id]]);
		/// <summary>
		/// The literal index 1 stands for `position_id`, the second member of `ReaderEnum`, so that
		/// member must stay second. A null column yields null instead of passing through
		/// `Null2LongMin` as `ShiftId` does.
		/// </summary>
		public long? PositionId { get { if (dataReader[indexArray[1]] != DBNull.Value) return Convert.ToInt64(dataReader[indexArray[1]]); return null; } }
		public string Status => DataHelper.Null2EmptyString(dataReader[indexArray[(int)ReaderEnum.status]]);
        public DateTime Date => DataHelper.Null2EmptyDateTime(dataReader[indexArray[(int)ReaderEnum.date]]);
        public int Mskjema => DataHelper.Null2IntMin(dataReader[indexArray[(int)ReaderEnum.mskjema]]);
        public int Pskjema => DataHelper.Null2IntMin(dataReader[indexArray[(int)ReaderEnum.pskjema]]);
        public int DepartmentId => DataHelper.Null2IntMin(dataReader[indexArray[(int)ReaderEnum.department_id]]);
        public long? SubstitutionFor { get { if (dataReader[indexArray[(int)ReaderEnum.substitution_for]] != DBNull.Value) return Convert.ToInt64(dataReader[indexArray[(int)ReaderEnum.substitution_for]]); return null; } }
		public string CreatedBy => DataHelper.Null2EmptyString(dataReader[indexArray[(int)ReaderEnum.created_by]]);
	}
}
