/*
 * Wraps a reader over shift-plan row data. It exposes the current row's plan number, day number
 * and two schema numbers, each converted through Null2IntMin when accessed.
 */
namespace Calmeria.DataAccess.ShiftPlan
{
    using SupportLibrary.Data;
    using static SupportLibrary.Data.DataHelper;
    using System.Data;

    public class ShiftPlanRowsReader : DataReaderWrapper
    {
        public ShiftPlanRowsReader(IDataReader reader) : base(reader, typeof(ShiftPlanRowsReaderEnum))
        {
        }

        public int ShiftplanNr => Null2IntMin(dataReader[indexArray[(int) ShiftPlanRowsReaderEnum.shiftplan_nr]]);

        public int DayNr => Null2IntMin(dataReader[indexArray[(int) ShiftPlanRowsReaderEnum.day_nr]]);

        public int SchemaNr => Null2IntMin(dataReader[indexArray[(int) ShiftPlanRowsReaderEnum.skjema_nr]]);

        /// <summary>
        /// ProductionSchemaNr reads skjema_nr_prod at value 3, while SchemaNr reads skjema_nr at
        /// value 2.
        /// </summary>
        public int ProductionSchemaNr => Null2IntMin(dataReader[indexArray[(int) ShiftPlanRowsReaderEnum.skjema_nr_prod]]);

        private enum ShiftPlanRowsReaderEnum
        {
            shiftplan_nr = 0,
            day_nr = 1,
            skjema_nr = 2,
            skjema_nr_prod = 3
        }
    }
}
