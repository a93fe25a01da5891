/*
 * Registration flags numbered 0 to 10 without gaps. They are plain values, not bit flags, so 3 is
 * its own value and not 1 combined with 2; 3 and 4, and 5 and 6, form in and out pairs.
 */
namespace Calmeria.Cargo
{
    public enum RegistreringsFlaggEnum
    {
        Default = 0,  //Stemple registrering
        InnlagtInnPgaFeilSekvens = 1,
        InnlagtUtPgaGlemtUtRegistrering = 2,
        InnlagtInnPgaPlanlagtFravaerStart = 3,
        InnlagtUtPgaPlanlagtFravaerSlutt = 4,
        InnlagtInnPgaFravaerStart = 5,
        InnlagtUtPgaFravaerSlutt = 6, 
        InnlagtOvertidsRegistrering = 7, 
        JustertRegistreringPgaOTkode8 = 8, 
        JustertRegistreringPgaDøgnOvergang = 9,
        InnlagtAutomatiskInn = 10, 
    }
}
