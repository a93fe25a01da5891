namespace Calmeria.Cargo
{
    /// <summary>
    /// An out registration (clocking out).
    /// </summary>
    public interface IOutRegistration : IRegistrering
    {
    }
}
