/*
 * Bundles two public lookup maps: int keys to long-keyed position entries, and long keys to
 * distinct int sets.
 */
using System.Collections.Generic;
using Calmeria.Cargo.Ansatt;

namespace Calmeria.Cargo.Services
{
    public class EmployeeDeadlineNotifsHelper
    {
        public Dictionary<int, Dictionary<long, PositionsCorrelationIdAndEmploymentDates>> EmployeeMap;

        public Dictionary<long, HashSet<int>> PositionDeadlineSetupsMap;
    }
}
