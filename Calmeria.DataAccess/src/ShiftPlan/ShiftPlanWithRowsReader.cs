/*
 * Reads rows that each pair a shift plan's own fields with one day entry of that plan. Each
 * property casts a member of a private enum to int and uses it as an index into `indexArray`,
 * which the base constructor is given the enum type to work with. It then converts the raw column
 * value with a `DataHelper` method. Values come from the row the wrapped reader currently points
 * at, so read them after advancing it.
 */
using SupportLibrary.Data;
using System.Data;

namespace Calmeria.DataAccess.ShiftPlan
{
    public class ShiftPlanWithRowsReader : DataReaderWrapper
    {
        public ShiftPlanWithRowsReader(IDataReader reader)
            : base(reader, typeof(ShiftPlanWithRowsEnum))
        { }

        public int ShiftplanNr => DataHelper.Null2IntMin(dataReader[indexArray[(int)ShiftPlanWithRowsEnum.shiftplan_nr]]);
        public string Name => DataHelper.Null2EmptyString(dataReader[indexArray[(int)ShiftPlanWithRowsEnum.name]]);
        public int NumberOfWeeks => DataHelper.Null2IntMin(dataReader[indexArray[(int)ShiftPlanWithRowsEnum.number_of_weeks]]);
        public bool IsPublicHolidayAllowed => DataHelper.Int2bool(dataReader[indexArray[(int)ShiftPlanWithRowsEnum.is_public_holiday_allowed]]);
        public int PublicHolidayId => DataHelper.Null2IntMin(dataReader[indexArray[(int)ShiftPlanWithRowsEnum.public_holiday_id]]);
        public int PublicHolidayShiftId => DataHelper.Null2IntMin(dataReader[indexArray[(int)ShiftPlanWithRowsEnum.public_holiday_shift_id]]);
        /// <summary>
        /// Unlike the other integer columns, a null here surfaces as a null `int?` instead of going
        /// through `Null2IntMin`.
        /// </summary>
        public int? AmlSetupId => DataHelper.Object2NullableInt(dataReader[indexArray[(int)ShiftPlanWithRowsEnum.aml_setup_id]]); 
        public int DayNr => DataHelper.Null2IntMin(dataReader[indexArray[(int)ShiftPlanWithRowsEnum.day_nr]]);
        public int WeekNr => DataHelper.Null2IntMin(dataReader[indexArray[(int)ShiftPlanWithRowsEnum.week_nr]]);
        public int SchemaNr => DataHelper.Null2IntMin(dataReader[indexArray[(int)ShiftPlanWithRowsEnum.skjema_nr]]);
        public int ProductionSchemaNr => DataHelper.Null2IntMin(dataReader[indexArray[(int)ShiftPlanWithRowsEnum.skjema_nr_prod]]);

        public bool Finished => DataHelper.Int2bool(dataReader[indexArray[(int)ShiftPlanWithRowsEnum.finished]]);

        /// <summary>
        /// The properties index `indexArray` by these members' ordinals, so the order of the
        /// members decides which slot each property reads.
        /// </summary>
        private enum ShiftPlanWithRowsEnum
        {
            shiftplan_nr, name, number_of_weeks, is_public_holiday_allowed, public_holiday_id,
            public_holiday_shift_id, aml_setup_id, day_nr, week_nr, skjema_nr, skjema_nr_prod, finished
        }
    }
}
