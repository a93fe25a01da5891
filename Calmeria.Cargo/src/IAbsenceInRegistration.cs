namespace Calmeria.Cargo
{
    /// <summary>
    /// An absence-in registration; code and reason come from IAbsenceRegistration.
    /// </summary>
    public interface IAbsenceInRegistration : IAbsenceRegistration
    {
    }
}
