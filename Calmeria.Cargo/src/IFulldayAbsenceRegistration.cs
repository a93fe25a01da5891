/*
 * Redeclares the inherited AbsenceCode, hiding it; one public property can implement both.
 */
namespace Calmeria.Cargo
{
    public interface IFulldayAbsenceRegistration : IAbsenceRegistration
    {
        int AbsenceCode { get; set; }
    }
}
