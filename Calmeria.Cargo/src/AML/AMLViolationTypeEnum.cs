/*
 * Lists twelve violation kinds numbered implicitly from 0, so declaration order alone fixes each
 * value.
 */
namespace Calmeria.Cargo.AML
{
    public enum AMLViolationTypeEnum
    {
        WeeksAverage26,

        WeeksAverage52,
        Overtime1Week,

        Overtime26Weeks,

        Overtime4Weeks,

        Overtime52Weeks,
        RestDay,

        RestWeek,

        WorkhoursToday,

        WorkhoursWeek,

        WorkhoursWeekStipulated,

        /// <summary>
        /// Value 11, the last; members added after it leave earlier values unchanged.
        /// </summary>
        Workhours8WeeksAverage

    }
}
