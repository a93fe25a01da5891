/*
 * Six bar types numbered 1 to 6; zero names no member.
 */
namespace Calmeria.Cargo
{
    public enum OverviewBarTypeEnum
    {
        Standard = 1,
        PrimaryShift = 2,
        AdditionalShift = 3,
        RegistrationBar = 4, 
        DescriptionBar = 5,
        MilestoneBar = 6,
    }
}
