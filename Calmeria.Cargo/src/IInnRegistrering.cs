/*
 * A registration that also holds a schema number and a calendar number.
 */
using Calmeria.Cargo.Felles;

namespace Calmeria.Cargo
{
    public interface IInnRegistrering : IRegistrering
    {
        int SkjemaNr { get; set; }
        int KalenderNr { get; set; }
    }
}
