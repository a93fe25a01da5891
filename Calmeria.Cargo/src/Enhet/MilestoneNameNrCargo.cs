/*
 * Pairs a milestone widget type with its name; both are set by the constructor and stay mutable.
 */
using System;

namespace Calmeria.Cargo.Enhet
{
    [Serializable]
    public class MilestoneNameNrCargo
    {
        public MilestoneNameNrCargo(MilestoneWidgetType milestoneType, string name)
        {
            this.MilestoneWidgetType = milestoneType;
            Name = name;
        }
        public MilestoneWidgetType MilestoneWidgetType { get; set; }
        public string Name { get; set; }
    }
}
