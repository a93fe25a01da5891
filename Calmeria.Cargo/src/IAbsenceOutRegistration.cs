/*
 * Redeclares AbsenceCode from IAbsenceRegistration, hiding it; one public property can implement
 * both.
 */
using Calmeria.Cargo.Felles;

namespace Calmeria.Cargo
{
    public interface IAbsenceOutRegistration : IAbsenceRegistration
    {
        int AbsenceCode { get; set; }
    }
}
