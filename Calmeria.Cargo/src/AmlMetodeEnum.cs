/*
 * Three small enums, each starting at 0, so that its first member (AmlVanlig, Normal, None) is its
 * default.
 */
namespace Calmeria.Cargo
{
    public enum AmlMetodeEnum
    {
        AmlVanlig = 0,
        AmlSkift = 1,
        AmlSkiftMedPott = 2
    }

    public enum AmlShiftTypeEnum
    {
        Normal = 0,
        AmlShift = 1
    }

    public enum AmlTypeEnum
    {
        None = 0,
        WrittenContract = 1,
        LaborUnionCollectiveAgreement = 2,
        LaborInspectionApproval = 3,
    }
}
