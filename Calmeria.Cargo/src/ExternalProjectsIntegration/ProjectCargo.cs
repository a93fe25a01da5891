/*
 * Describes an external project by id and name, with flags for required activity and enabled
 * state.
 */
using System;

namespace Calmeria.Cargo.ExternalProjectsIntegration
{
    [Serializable]
    public class ProjectCargo
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public bool ActivityRequired { get; set; }

        public bool Enabled { get; set; }
    }
}
