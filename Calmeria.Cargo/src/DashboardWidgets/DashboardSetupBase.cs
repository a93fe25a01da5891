/*
 * Base for dashboard setup types, holding the setup id, name, default flag and optional owning
 * user.
 */
using System;

namespace Calmeria.Cargo.DashboardWidgets
{
    [Serializable]
    public abstract class DashboardSetupBase
    {
        /// <summary>
        /// -1 means no id has been assigned yet; DashboardSetup.IsNew tests for exactly this value.
        /// </summary>
        public int SetupId { get; set; } = -1;

        protected DashboardSetupBase()
        {
        }

        protected DashboardSetupBase(string limitedToUser, int setupId, string setupName, bool isDefault)
        {
            LimitedToUser = limitedToUser;
            SetupId = setupId;
            SetupName = setupName;
            IsDefault = isDefault;
        }

        public string LimitedToUser { get; set; }

        public string SetupName { get; set; }

        public bool IsDefault { get; set; }
    }
}
