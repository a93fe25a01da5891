/*
 * View data for one shift: its name, start and end times, and a list of substitution candidates
 * that stays null until set.
 */
using System;
using System.Collections.Generic;

namespace Calmeria.Cargo.ShiftPlan
{
    /// <summary>
    /// A shift with its available substitutions
    /// </summary>
    [Serializable()]
    public class ShiftViewModel
    {
        public String Name { get; set; }

        public DateTime FromTime { get; set; }

        public DateTime ToTime { get; set; }

        public List<ShiftSubstitutionModel> AvailableSubstitutions { get; set; }


    }
}
