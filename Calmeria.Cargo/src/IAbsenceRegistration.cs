/*
 * A registration that also carries an absence code and reason text.
 */
using Calmeria.Cargo.Felles;

namespace Calmeria.Cargo
{
    public interface IAbsenceRegistration : IRegistrering
    {
        int AbsenceCode { get; set; }
        string AbsenceReason { get; set; }
    }
}
