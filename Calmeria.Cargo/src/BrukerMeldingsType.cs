/*
 * Two message types; Feilmelding is 0, so Brukermelding follows as 1.
 */
namespace Calmeria.Cargo
{
    public enum BrukerMeldingsType
    {
        Feilmelding = 0,
        Brukermelding,
    }
}
