/*
 * Three cost-centre choices with explicit values 0 to 2, so reordering keeps their numbers.
 */
namespace Calmeria.Cargo.Ansatt
{
    public enum AnsattDefaultCostCenterStatusEnum
    {
        KostnadstedIngenBeregningAvKostnadssted = 0,
        KostnadstedFastKostnadSted = 1,
        KostnadstedForrigeKostnadssted = 2
    }
}
