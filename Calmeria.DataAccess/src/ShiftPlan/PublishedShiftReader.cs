/*
 * Exposes one published-shift row from a data reader as typed properties. Each property finds its
 * column on access by passing its ReaderEnum value through indexArray. Some properties use
 * Convert.To* directly and others use the DataHelper conversions. SubstitutionFor and PositionId
 * check for DBNull first and return null.
 */
namespace Calmeria.DataAccess.ShiftPlan
{
    using System;
    using System.Data;
    using SupportLibrary.Data;
    using static SupportLibrary.Data.DataHelper;

    internal class PublishedShiftReader : DataReaderWrapper
    {
        public PublishedShiftReader(IDataReader reader) : base(reader, typeof(ReaderEnum))
        { }


        /// <summary>
        /// Convert.ToInt64 throws InvalidCastException on DBNull, so this property fails on a
        /// database null. The same holds for shift_date, shift_type, mskjema, department_id,
        /// fromTime, toTime and sms_sent, which are also read with Convert.
        /// </summary>
        public long ShiftId => Convert.ToInt64(dataReader[indexArray[(int)ReaderEnum.shift_id]]);
        public DateTime Date => Convert.ToDateTime(dataReader[indexArray[(int)ReaderEnum.shift_date]]);
        public int ShiftType => Convert.ToInt32(dataReader[indexArray[(int)ReaderEnum.shift_type]]);
        public int Mskjema => Convert.ToInt32(dataReader[indexArray[(int)ReaderEnum.mskjema]]);
        public int OriginalMskjema => Null2IntMin(dataReader[indexArray[(int)ReaderEnum.original_mskjema]]);
        public int Pskjema => Null2IntMin(dataReader[indexArray[(int)ReaderEnum.pskjema]]);
        public int DepartmentId => Convert.ToInt32(dataReader[indexArray[(int)ReaderEnum.department_id]]);

        /// <summary>
        /// The column is compared with DBNull.Value before it is converted, so a database null
        /// gives a null long? instead of an exception. PositionId follows the same pattern.
        /// </summary>
        public long? SubstitutionFor => dataReader[indexArray[(int)ReaderEnum.substitution_for]] == DBNull.Value
            ? null
            : Convert.ToInt64(dataReader[indexArray[(int)ReaderEnum.substitution_for]]);

        public DateTime FromTime => Convert.ToDateTime(dataReader[indexArray[(int)ReaderEnum.fromTime]]);
        public DateTime ToTime => Convert.ToDateTime(dataReader[indexArray[(int)ReaderEnum.toTime]]);

        public long? PositionId => dataReader[indexArray[(int)ReaderEnum.position_id]] == DBNull.Value
            ? null
            : Convert.ToInt64(dataReader[indexArray[(int)ReaderEnum.position_id]]);

        public DateTime Created => Null2EmptyDateTime(dataReader[indexArray[(int)ReaderEnum.created_date]]);
        public string Status => Null2EmptyString(dataReader[indexArray[(int)ReaderEnum.status]]);
        public string CreatedBy => Null2EmptyString(dataReader[indexArray[(int)ReaderEnum.created_by]]);
        /// <summary>
        /// Only a stored 1 gives true, so both 0 and 2 read as false. A value that does not fit in
        /// a byte, such as 256, makes Convert.ToByte throw OverflowException.
        /// </summary>
        public bool SmsSent => Convert.ToByte(dataReader[indexArray[(int)ReaderEnum.sms_sent]]) == 1;
        public int ShiftRequestMskjema => Null2IntMin(dataReader[indexArray[(int)ReaderEnum.shift_request_mskjema]]);
        public int ShiftRequestPskjema => Null2IntMin(dataReader[indexArray[(int)ReaderEnum.shift_request_pskjema]]);
        public int? SkillSetId => NullableFieldToValueWithConversion<int>(dataReader[indexArray[(int)ReaderEnum.skill_set_id]]);
        public int? SkillId => NullableFieldToValueWithConversion<int>(dataReader[indexArray[(int)ReaderEnum.skill_id]]);
        public int? AvdelingNr => NullableFieldToValueWithConversion<int>(dataReader[indexArray[(int)ReaderEnum.avdeling_nr]]);


        /// <summary>
        /// These numbers, not the order of the properties, decide which indexArray entry each
        /// property reads. For example, shift_type is 19 although its property sits near the top.
        /// The values run from 0 to 19 without gaps.
        /// </summary>
        private enum ReaderEnum
        {
            shift_id = 0,
            shift_date = 1,
            mskjema = 2,
            original_mskjema = 3,
            pskjema = 4,
            department_id = 5,
            substitution_for = 6,
            fromTime = 7,
            toTime = 8,
            position_id = 9,
            created_date = 10,
            created_by = 11,
            status = 12,
            sms_sent = 13,
            shift_request_mskjema = 14,
            shift_request_pskjema = 15,
            skill_set_id = 16,
            skill_id = 17,
            avdeling_nr = 18,
            shift_type = 19
        }
    }
}
