/*
 * Plain data describing how holidays are handled for one location. A HolidaySetup owns default and
 * override rows, and each row points back through HolidaySetupId and names a holiday type. An
 * override maps FromShiftTypeId to ToShiftTypeId. A default carries a behavior and an optional
 * AlwaysShiftTypeId.
 */
using System.Collections.Generic;

namespace Calmeria.Cargo.Staffing.HolidaySetup
{
    public class HolidaySetup
    {
        public int Id { get; set; }

        public int LocationId { get; set; }

        public List<HolidaySetupDefault> Defaults { get; set; } = new List<HolidaySetupDefault>();

        public List<HolidaySetupOverride> Overrides { get; set; } = new List<HolidaySetupOverride>();
    }

    public class HolidaySetupDefault
    {
        public int Id { get; set; }

        public int HolidaySetupId { get; set; }

        public int HolidayTypeId { get; set; }

        public HolidaySetupDefaultBehavior Behavior { get; set; }

        public int? AlwaysShiftTypeId { get; set; }
    }

    public class HolidaySetupOverride
    {
        public int Id { get; set; }

        public int HolidaySetupId { get; set; }

        public int HolidayTypeId { get; set; }

        public int FromShiftTypeId { get; set; }

        public int ToShiftTypeId { get; set; }
    }
}
