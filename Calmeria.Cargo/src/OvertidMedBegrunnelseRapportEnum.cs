/*
 * Three report fields numbered 0 to 2 in declaration order.
 */
namespace Calmeria.Cargo
{
    public enum OvertidMedBegrunnelseRapportEnum
    {
        ansatt_nr = 0,
        dato = 1,
        stempling_begrunnelse = 2,
    }
}
