/*
 * Plain holder of the three per-child-count values that AbsenceCheckCargo also carries, there with
 * change tracking.
 */
using System;

namespace Calmeria.Cargo.AbsenceCheck
{
    [Serializable]
    public class AbsenceSickChildRulesCargo
    {
        public int CalculatedOneChild { get; set; }
        public int CalculatedTwoChildren { get; set; }
        public int CalculatedMoreThanTwoChildren { get; set; }

        public AbsenceSickChildRulesCargo()
        {
        }
    }
}
