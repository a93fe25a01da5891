/*
 * Carries one feature flag's key, on/off state, last update time and description; ToString writes
 * the update time as year-month-day with 24-hour time.
 */
using System;

namespace Calmeria.Cargo.Config;

[Serializable]
public class FeatureFlagCargo
{
    public string FlagKey { get; set; }
    public bool IsEnabled { get; set; }
    public DateTime UpdatedAt { get; set; }
    public string Description { get; set; }

    #region ToString override
    public override string ToString()
    {
        return $"FeatureFlag: {this.FlagKey} = {this.IsEnabled} (updated: {this.UpdatedAt:yyyy-MM-dd HH:mm:ss})";
    }
    #endregion
}
