namespace Calmeria.Cargo
{
    /// <summary>
    /// Values start at 1. default(TypeOfTransferToMark) is 0, which matches no member.
    /// </summary>
    public enum TypeOfTransferToMark
    {
        Absence         = 1,
        Production      = 2,
        Mustering       = 3,
        Approved = 4,
        BalanceTransfer = 5,
        Salary = 6,
        Wage = 7,
    }
}
