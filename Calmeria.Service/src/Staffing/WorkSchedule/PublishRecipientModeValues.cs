/*
 * String constants for the two publish recipient modes, visible only inside this assembly.
 */
namespace Calmeria.Service.Staffing.WorkSchedule
{
    internal static class PublishRecipientModeValues
    {
        public const string Selection = "Selection";
        public const string EveryoneMatching = "EveryoneMatching";
    }
}
