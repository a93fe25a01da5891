/*
 * Holds, per project id, whether an activity is required; both values come from the constructor
 * and remain settable.
 */
using System;

namespace Calmeria.Cargo.ExternalProjectsIntegration
{
    [Serializable]
    public class ProjectPropertiesCargo
    {
        public ProjectPropertiesCargo(
            string projectId,
            bool activityRequired)
        {
            ProjectId = projectId;
            this.ActivityRequired = activityRequired;
        }

        public string ProjectId { get; set; }

        public bool ActivityRequired { get; set; }
    }
}
