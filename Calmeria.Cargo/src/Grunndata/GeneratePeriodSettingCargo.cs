/*
 * Plain settings holder with six auto-properties and no change tracking. The default constructor
 * leaves each at its type's default, and the full constructor assigns them through the property
 * setters in parameter order.
 */
using System;

namespace Calmeria.Cargo.Grunndata
{
    [Serializable]
    public class GeneratePeriodSettingCargo
    {
        public GeneratePeriodSettingCargo()
        {
        }

        public GeneratePeriodSettingCargo(int periodeType, int startPeriod, NamingPeriodMonth namingPeriodMonth,
                                          NamingPeriodDays namingPeriodDays, DateTime fromDate, DateTime toDate)
        {
            PeriodeType = periodeType;
            StartPeriod = startPeriod;
            NamingPeriodMonth = namingPeriodMonth;
            NamingPeriodDays = namingPeriodDays;
            FromDate = fromDate;
            ToDate = toDate;
        }

        public int PeriodeType { get; set; }
        public int StartPeriod { get; set; }
        public NamingPeriodMonth NamingPeriodMonth { get; set; }
        public NamingPeriodDays NamingPeriodDays { get; set; }
        /// <summary>
        /// FromDate and ToDate are stored as given; nothing here compares them with each other.
        /// </summary>
        public DateTime FromDate { get; set; }
        public DateTime ToDate { get; set; }
    }
}
