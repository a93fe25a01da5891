/*
 * Reserve list states, where NotInReserve is 0, so AllDay is 1 and PartDay is 2.
 */
namespace Calmeria.Cargo.ShiftPlan
{
    /// <summary>
    /// Reserveliste-variasjoner
    /// </summary>
    public enum ReserveState
    {
        NotInReserve = 0,
        AllDay,
        PartDay
    }
}
