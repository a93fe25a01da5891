/*
 * Five transfer states, explicit values 0 to 4; Overfort is the default.
 */
namespace Calmeria.Cargo
{
    public enum TransferStatusEnum
    {
        Overfort = 0,
        DagerStrykes = 1,
        Ekstradager = 2,
        Uberegnet = 3,
        ReadyForTransfer = 4
    }

}
