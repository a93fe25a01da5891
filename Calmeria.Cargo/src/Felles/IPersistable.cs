/*
 * Change-tracking contract that reports whether an object is modified and whether it is new.
 */
namespace Calmeria.Cargo.Felles
{
    public interface IPersistable
    {
        bool IsChanged { get; }
        bool IsNew { get; }
    }
}
