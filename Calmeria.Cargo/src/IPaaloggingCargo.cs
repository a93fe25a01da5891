/*
 * Read-only input for Logon: a type string and two untyped object values.
 */
namespace Calmeria.Cargo
{
    public interface IPaaloggingCargo
    {
        string Type { get; }
        object Identitet { get; }
        object Bevis { get; }
    }
}
