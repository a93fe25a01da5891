/*
 * Three cost center modes numbered 0 to 2; BrukerIkkeKostnadssted is the default.
 */
namespace Calmeria.Cargo
{
    public enum KostnadsstedTypeEnum
    {
        BrukerIkkeKostnadssted = 0,
        FastKostnadsted = 1,
        ForrigeKostnadsted = 2,
    }
}
