/*
 * Groups the job-selection settings: a choice method, Pfelt-level selection settings, and optional
 * job-addition settings.
 */
using Calmeria.Cargo.Ansatt;
using System.Collections.Generic;

namespace Calmeria.Cargo.Jobb
{
    public class JobSelectionSettings
    {
        public PositionJobChoiceMethodEnum SelectionType { get; set; }
        /// <summary>
        /// PfieldSelectionSettings starts as a new instance, while JobAdditionSettings starts null
        /// until assigned.
        /// </summary>
        public PfieldSelectionSettings PfieldSelectionSettings { get; set; } = new PfieldSelectionSettings();
        public JobAdditionSettings JobAdditionSettings { get; set; }
    }

    public class PfieldSelectionSettings
    {
        public Dictionary<int, string> LevelsWithNames { get; set; }
        /// <summary>
        /// Counts the dictionary entries, and gives 0 when LevelsWithNames is null. IsEnabled is
        /// therefore true as soon as one level is present.
        /// </summary>
        public int NrOfLevelsUsed
        {
            get
            {
                return LevelsWithNames != null ? LevelsWithNames.Count : 0;
            }
        }
        public bool IsEnabled
        {
            get
            {
                return NrOfLevelsUsed > 0;
            }
        }
        public int MandatoryPFieldCount { get; set; }
    }

    public class JobAdditionSettings
    {
        public int? PfieldLevel { get; set; }
        public string PfieldLevelName { get; set; }
        public bool IsEnabled { get; set; }
        public bool IsRequired { get; set; }
        public DisableReason? DisableReason { get; set; }

        /// <summary>
        /// Resets four properties to their off state but leaves DisableReason as it was.
        /// </summary>
        public void DisableAndClear()
        {
            IsEnabled = false;
            PfieldLevel = null;
            PfieldLevelName = null;
            IsRequired = false;
        }
    }
}
