/*
 * Pairs a date with the scheme id and production scheme id that apply on that date; the
 * constructor sets all three.
 */
using System;

namespace Calmeria.Cargo.Staffing.WorkSchedule.Overview
{
    public class OverviewSchemeChange
    {
        public OverviewSchemeChange(DateTime date, int schemeId, int productionScheme)
        {
            Date = date;
            SchemeId = schemeId;
            ProductionSchemeId = productionScheme;
        }

        public DateTime Date { get; set; }

        public int SchemeId { get; set; }

        public int ProductionSchemeId { get; set; }
    }
}
