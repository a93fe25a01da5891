/*
 * Lightweight setup entry that adds an in-use flag to the shared setup fields, plus a static set
 * of fixed validation message texts for dashboard setup operations.
 */
using System;

namespace Calmeria.Cargo.DashboardWidgets
{
    [Serializable]
    public class DashboardSetupSelectable : DashboardSetupBase
    {
        /// <summary>
        /// Plain flag filled in from the constructor or setter; nothing in this class computes it.
        /// </summary>
        public bool IsInUse { get; set; }

        public DashboardSetupSelectable() : base() { }

        public DashboardSetupSelectable(string limitedToUser, int setupId, string name, bool isDefault, bool isInUse) : base(limitedToUser, setupId, name, isDefault)
        {
            IsInUse = isInUse;
        }
    }

    /// <summary>
    /// Each property returns the same literal text on every read, so callers can compare these
    /// strings for equality or use them as error codes.
    /// </summary>
    public static class DashboardValidationCodes
    {
        public static string SetupInUse => "Setup is in use";
        public static string NoSetupExists => "No setup exists";
        public static string InvalidName => "Invalid name";
        public static string InvalidSetupId => "Invalid setup id";
        public static string SetupNameInUse => "Setup name must not be the same as a globally used setup or a setup used by user";
        
        public static string InvalidUserId => "Invalid user id";
        public static string UserNotManager => "The user is not a manager";

        public static string CantEditOtherPeoplesSetups => "Cant edit other peoples private setups";

        public static string NoAccessToCreateOrChangeExistingSetups => "No menu access right to add or change setups";


        public static string CantSetLimitedSetupAsDefault => "Cant set a limited setup as the default";

        public static string SetupAlreadyActiveForUser => "The dashboard setup is already selected for the user";
    }
}
