namespace Calmeria.Cargo.ShiftPlan
{
    /// <summary>
    /// Statushåndtering av hvis det finnes et tilhørende ShiftRequest for posisjonen.
    /// </summary>
    public enum ShiftRequestStatusForPosition
    {
        /// <summary>
        /// Vikaren har avslått stillingen
        /// </summary>
        Available = 0,
        /// <summary>
        /// Stillingen svarer vikaren ennå ikke på
        /// </summary>
        Pending = 1,
        /// <summary>
        /// Vikaren har bekreftet stillingen
        /// </summary>
        Unavailable = 2,
    }
}
