namespace Calmeria.Cargo.Staffing.WorkSchedule.Overview
{
    public class PublishedShiftSkill
    {
        /// <summary>
        /// To be used only by the WinTid; use other ctor instead
        /// </summary>
        public PublishedShiftSkill()
        {
        }

        /// <summary>
        /// Links a skill id to a published shift id. The parameterless constructor leaves both at
        /// zero.
        /// </summary>
        public PublishedShiftSkill(int skillId, long publishedShiftId)
        {
            SkillId = skillId;
            PublishedShiftId = publishedShiftId;
        }

        public int SkillId { get; set; }

        public long PublishedShiftId { get; set; }
    }
}
