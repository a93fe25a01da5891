/*
 * Serializable absence result for one department. ToString prints the name, id, percentage and the
 * data interval's start and end as short dates.
 */
using System;
using SupportLibrary.SupportLib;

namespace Calmeria.Cargo.Rapportering.AbsenceStatistics
{
    [Serializable]
    public class AbsenceStatisticsDepartmentResult
    {
        public int DepartmentId { get; set; }
        public string DepartmentName { get; set; }
        public double AbsencePercentage { get; set; }
        public DateTimeInterval DataInterval { get; set; }

        public override string ToString()
        {
            // The percentage is printed unscaled, so 12.5 shows as "12.5%". The dates follow the
            // current culture through ToShortDateString.
            return $"{DepartmentName} ({DepartmentId}) - {AbsencePercentage}% | {DataInterval.Start.ToShortDateString()} - {DataInterval.End.ToShortDateString()}";
        }
    }
}
