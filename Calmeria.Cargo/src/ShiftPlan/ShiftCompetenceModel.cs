using System;
using ProtoBuf;

namespace Calmeria.Cargo.ShiftPlan
{
    /// <summary>
    /// A wrapper around competence
    /// </summary>
    [Serializable()]
    public class ShiftCompetenceModel
    {
        /// <summary>
        /// Identifies the competence group; the matching sub group is held in SubGroupId.
        /// </summary>
        public int GroupId { get; set; }

        public int SubGroupId { get; set; }

    }
}
