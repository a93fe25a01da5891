using System;
using SupportLibrary.Data;
using SupportLibrary.Logging;
using Calmeria.Cargo;

namespace Calmeria.Service.Config
{
    /// <summary>
    /// Helper class for determining which activity allocation page variant should be used.
    /// Provides logic to detect page types and feature flag-based page selection.
    /// </summary>
    [Log]
    public abstract class ActivityAllocationPageFeature
    {
        /// <summary>
        /// One instance is shared by all lookups instead of being created on each call.
        /// </summary>
        private static readonly FeatureFlagService _featureFlagService = new FeatureFlagService();
        /// <summary>
        /// Static state shared by every caller and thread for the life of the process. When it is
        /// non-null, the feature flag service is not queried at all. Tests must reset it to null,
        /// or later tests inherit the forced value.
        /// </summary>
        private static bool? _vueEnabledOverrideForTesting;

        /// <summary>
        /// Gets whether the Vue implementation of the activity allocation page is enabled via feature flag.
        /// </summary>
        /// <returns>True if Vue page is enabled, false if the old page should be used</returns>
        public static bool IsVueEnabled() => IsVueEnabled(null);

        /// <summary>
        /// Gets whether the Vue implementation of the activity allocation page is enabled via feature flag.
        /// </summary>
        /// <param name="transaction">Optional transaction helper for database operations</param>
        /// <returns>True if Vue page is enabled, false if the old page should be used</returns>
        internal static bool IsVueEnabled(ITransactionHelper transaction) =>
            DataHelper.TransactionWrapper(transaction, t => _vueEnabledOverrideForTesting ?? _featureFlagService.IsEnabled("ActivityAllocation.EnableVue", t));

        /// <summary>
        /// Test-only override for Vue feature flag behavior.
        /// Pass <c>null</c> to clear override and rely on the feature flag.
        /// </summary>
        public static void SetVueEnabledOverrideForTesting(bool? isEnabled) =>
            _vueEnabledOverrideForTesting = isEnabled;

        /// <summary>
        /// Determines whether the requested page is one of the legacy activity-allocation time registration pages.
        /// </summary>
        /// <param name="controllerName">The requested MVC controller name.</param>
        /// <returns>True when controller matches any legacy activity allocation time page.</returns>
        public static bool IsOldActivityAllocationPage(string controllerName) =>
            controllerName == "TimeRegistreringController";

        /// <summary>
        /// Determines whether an MVC action should be handled by the current controller, taking legacy controller mapping into account.
        /// </summary>
        /// <param name="controllerName">The controller being processed.</param>
        /// <param name="pageControllerName">The controller bound to the page action.</param>
        /// <param name="pageMenuId">The page menu id associated with the action.</param>
        /// <returns>True when the action belongs to the current controller (or legacy activity allocation page).</returns>
        public static bool IsPageForController(string controllerName, string pageControllerName, WebHovedMenyEnum pageMenuId)
        {
            // The legacy time registration controller ignores pageControllerName and claims only
            // the Aktivitetsfordeling menu action, so that action maps to it even though its
            // controller name differs. This name check is exact and case-sensitive, unlike the
            // comparison below.
            if (IsOldActivityAllocationPage(controllerName))
                return pageMenuId == WebHovedMenyEnum.ActivityAllocation;

            // Ordinal, case-insensitive match, so "timecontroller" equals "TimeController". Two
            // null names count as equal and return true, while null against a non-null name
            // returns false.
            return string.Equals(controllerName, pageControllerName, StringComparison.OrdinalIgnoreCase);
        }
    }
}
