/*
 * A registration that carries an overtime code and reason text.
 */
using Calmeria.Cargo.Felles;

namespace Calmeria.Cargo
{
    public interface IOvertimeRegistration : IRegistrering
    {
        int OvertimeCode { get; set; }
        string OvertimeReason { get; set; }
    }
}
