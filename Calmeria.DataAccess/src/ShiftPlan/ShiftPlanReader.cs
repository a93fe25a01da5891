/*
 * Maps the current shift-plan row of a data reader to typed properties. Each column is converted
 * through DataHelper on every access, and its position comes from indexArray indexed by
 * ShiftPlanReaderEnum.
 */
namespace Calmeria.DataAccess.ShiftPlan
{
    using SupportLibrary.Data;
    using static SupportLibrary.Data.DataHelper;
    using System.Data;

    public class ShiftPlanReader : DataReaderWrapper
    {
        public ShiftPlanReader(IDataReader reader) : base(reader, typeof(ShiftPlanReaderEnum))
        {
        }

        public int ShiftplanNr => Null2IntMin(dataReader[indexArray[(int) ShiftPlanReaderEnum.shiftplan_nr]]);

        public string Name => Null2EmptyString(dataReader[indexArray[(int) ShiftPlanReaderEnum.name]]);

        public int NumberOfWeeks => Null2IntMin(dataReader[indexArray[(int) ShiftPlanReaderEnum.number_of_weeks]]);

        /// <summary>
        /// The flag columns is_public_holiday_allowed and finished are read through Int2bool
        /// instead of as raw integers.
        /// </summary>
        public bool IsPublicHolidayAllowed => Int2bool(dataReader[indexArray[(int) ShiftPlanReaderEnum.is_public_holiday_allowed]]);

        public int PublicHolidayId => Null2IntMin(dataReader[indexArray[(int) ShiftPlanReaderEnum.public_holiday_id]]);

        public int PublicHolidayShiftId => Null2IntMin(dataReader[indexArray[(int) ShiftPlanReaderEnum.public_holiday_shift_id]]);
        
        /// <summary>
        /// This is the only property here typed as a nullable int, read through Object2NullableInt.
        /// The other numeric columns go through Null2IntMin into plain ints.
        /// </summary>
        public int? AmlSetupId => Object2NullableInt(dataReader[indexArray[(int)ShiftPlanReaderEnum.aml_setup_id]]);

        public bool Finished => Int2bool(dataReader[indexArray[(int) ShiftPlanReaderEnum.finished]]);

        private enum ShiftPlanReaderEnum
        {
            shiftplan_nr = 0,
            name = 1,
            number_of_weeks = 2,
            is_public_holiday_allowed = 3,
            public_holiday_id = 4,
            public_holiday_shift_id = 5,
            aml_setup_id = 6,
            finished = 7
        }
    }
}
