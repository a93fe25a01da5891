/*
 * Splits a semicolon-separated filter into lowercase, trimmed parts and tests positions against
 * them. A position matches when any part appears in its name, external employee id, description or
 * department name-with-id.
 */
using System.Collections.Generic;
using System.Linq;
using Calmeria.Cargo.Enhet;
using Calmeria.Resources;

namespace Calmeria.Cargo.Staffing.WorkSchedule
{
    public class WorkScheduleTextFilter
    {
        private readonly List<string> _filterParts;

        /// <summary>
        /// Leaves the part list unset, and HasFilters and matching rely on the string constructor
        /// having filled it.
        /// </summary>
        public WorkScheduleTextFilter()
        {
        }

        public WorkScheduleTextFilter(string textFilter)
        {
            // For example, "Ann; ;12" yields "ann" and "12", because blank segments are dropped.
            // Null text gives an empty list.
            _filterParts = textFilter?
                .Split(';')
                .Where(x => !string.IsNullOrWhiteSpace(x))
                .Select(x => x.ToLowerInvariant().Trim())
                .ToList() ?? new List<string>();
        }

        public bool HasFilters => _filterParts.Count > 0;

        public bool DoesPositionMatchFilter (WorkSchedulePosition position, Dictionary<int, DepartmentNameNrCargo> departmentMap)
        {
            foreach(var part in _filterParts)
            {
                if(position.FullName.ToLowerInvariant().Contains(part))
                {
                    return true;
                }

                // The id is compared through ToString, so a part matches its digits.
                if(position.ExternalEmployeeId.ToString().Contains(part))
                {
                    return true;
                }

                if(position.Description?.ToLowerInvariant().Contains(part) ?? false )
                {
                    return true;
                }

                if(position.DepartmentId.HasValue)
                {
                    // A department id that is missing from the map is skipped instead of throwing.
                    if(departmentMap.TryGetValue(position.DepartmentId.Value, out var departmentCargo) && departmentCargo.NameWithId.ToLowerInvariant().Contains(part))
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        public bool DoesUnassignedRowMatchFilter (int index)
        {
            // Every unassigned row matches, whatever the index.
            return true;
        }
    }
}
