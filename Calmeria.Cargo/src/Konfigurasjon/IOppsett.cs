/*
 * Setup contract with an id, a name, a type and a settable user id.
 */
namespace Calmeria.Cargo.Konfigurasjon
{
    public interface IOppsett
    {
        int OppsettId { get; }
        string Navn { get; }
        string BrukerId { get; set; }
        string OppsettType { get; }
    }
}
