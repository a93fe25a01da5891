namespace Calmeria.Cargo
{
    /// <summary>
    /// Codes of BrukerCargo.Vedlikehold (0 to 2).
    /// </summary>
    public enum BrukerVedlikehold
    {
        /// <summary>
        /// Code 1: the user maintains all employees and receives every position (the users the
        /// automatic position assignment selects by vedlikehold = 1), so department changes do not
        /// add or remove the user's position assignments.
        /// </summary>
        Mpos = 1
    }
}
