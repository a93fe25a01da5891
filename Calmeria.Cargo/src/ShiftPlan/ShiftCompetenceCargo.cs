using System;
using ProtoBuf;

namespace Calmeria.Cargo.ShiftPlan
{
    /// <summary>
    /// A wrapper around the ID of a shift and a competence
    /// </summary>
    [Serializable()]
    public class ShiftCompetenceCargo : ShiftCompetenceModel
    {
        /// <summary>
        /// Constructor used by LoadAll method
        /// </summary>
        /// <param name="shiftId">The id of the shift the competence is attached to</param>
        /// <param name="groupId">The groupId of the group the shift is tied to</param>
        /// <param name="subGroupId">The subGroupId of the group the shift is tied to, only relevant when part of the department has a competence requirement</param>
        public ShiftCompetenceCargo(long shiftId, int groupId, int subGroupId)
        {
            // SubGroupId is always taken as given; nothing here checks it against GroupId.
            ShiftId = shiftId;
            GroupId = groupId;
            SubGroupId = subGroupId;
        }

        /// <summary>
        /// Parameterless constructor for serializers and object initialisers; ShiftId is then 0
        /// until it is set.
        /// </summary>
        public ShiftCompetenceCargo() {}

        public long ShiftId { get; set; }

    }
}
