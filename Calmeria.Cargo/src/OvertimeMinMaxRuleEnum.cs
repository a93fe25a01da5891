/*
 * Only two negative markers, -2 and -1; zero and positive values have no member.
 */
namespace Calmeria.Cargo
{
    public enum OvertimeMinMaxRuleEnum
    {
        NotInUse = -2,
        UseSchemaRule = -1
    }
}
