/*
 * A single logon call turning IPaaloggingCargo input into BrukerInformasjon.
 */
using Calmeria.Cargo.Sikkerhet;

namespace Calmeria.Cargo
{
    public interface ISikkerhetServiceOld
    {
        BrukerInformasjon Logon(IPaaloggingCargo paaloggingInformasjon);
    }
}
