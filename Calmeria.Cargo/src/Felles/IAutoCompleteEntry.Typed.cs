/*
 * Covariant autocomplete entry that adds a typed Item to the match strings, display name and tag.
 */
namespace Calmeria.Cargo.Felles
{
    public interface IAutoCompleteEntry<out T>
    {
        string[] MatchStrings { get; }
        string DisplayName { get; }
        object Tag { get; }
        T Item { get; }
    }
}
