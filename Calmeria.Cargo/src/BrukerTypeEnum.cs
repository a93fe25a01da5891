/*
 * Two user types numbered 1 and 2; zero names no member.
 */
namespace Calmeria.Cargo
{
    public enum BrukerTypeEnum
    {
        Bruker = 1,  // BrukerId
        Ansatt = 2,  // PositionId
    }
}
