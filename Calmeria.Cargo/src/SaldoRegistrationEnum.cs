/*
 * Eight explicitly numbered slots 0 to 7, with the four saldo values at 3 to 6.
 */
namespace Calmeria.Cargo
{
    public enum SaldoRegistrationEnum
    {
        Count = 0,
        DisabledShip = 1,
        JobName = 2,
        SaldoValue1 = 3,
        SaldoValue2 = 4,
        SaldoValue3 = 5,
        SaldoValue4 = 6,
        ErrorMessage = 7
    }
}
