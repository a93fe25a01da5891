/*
 * Plain record of a scheme's id, names, work hours and its SchemeWorkingHoursZoneCargo list; every
 * constructor leaves that list non-null.
 */
using System.Collections.Generic;

namespace Calmeria.Cargo
{
    public class SchemeWithWorkingHoursCargo
    {

        public SchemeWithWorkingHoursCargo()
        {
        }

        /// <summary>
        /// Chains to the full constructor with null zones, which the ?? there turns into an empty
        /// list.
        /// </summary>
        public SchemeWithWorkingHoursCargo(int id, string name, string shortName, double workHours) : this(id, name, shortName, workHours, null)
        {
        }

        public SchemeWithWorkingHoursCargo(int schemeId, string schemeName, string shortName, double workHours, List<SchemeWorkingHoursZoneCargo> workingHoursZones)
        {
            this.SchemeId = schemeId;
            this.SchemeName = schemeName;
            this.ShortName = shortName;
            this.WorkHours = workHours;
            // Runs after the property initializer, so a non-null argument replaces the initial
            // list and is stored by reference, not copied.
            this.WorkingHoursZones = workingHoursZones ?? new List<SchemeWorkingHoursZoneCargo>();
        }

        public int SchemeId { get; set; }
        public string SchemeName { get; set; }
        public string ShortName { get; set; }
        public double WorkHours { get; set; }
        public List<SchemeWorkingHoursZoneCargo> WorkingHoursZones { get; set; } = new List<SchemeWorkingHoursZoneCargo>();
    }
}
