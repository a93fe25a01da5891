/*
 * Untyped autocomplete entry with strings to match, a display name and an arbitrary tag.
 */
namespace Calmeria.Cargo.Felles
{
    public interface IAutoCompleteEntry
    {
        string[] MatchStrings { get; }
        string DisplayName { get; }
        object Tag { get; }
    }
}
