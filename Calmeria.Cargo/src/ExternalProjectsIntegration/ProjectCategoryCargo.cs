/*
 * Describes a project category by id, name and enabled flag, and converts implicitly from
 * PfeltCargo by copying its Nr, Navn and Aktivt values.
 */
using System;
using Calmeria.Cargo.Jobb;

namespace Calmeria.Cargo.ExternalProjectsIntegration
{
    [Serializable]
    public class ProjectCategoryCargo
    {
        public string Id { get; set; }

        public string Name { get; set; }

        public bool Enabled { get; set; }

        public static implicit operator ProjectCategoryCargo(PfeltCargo pfieldCargo)
        {
            return new ProjectCategoryCargo
            {
                Id = pfieldCargo.Nr,
                Name = pfieldCargo.Navn,
                Enabled = pfieldCargo.Aktivt
            };
        }
    }
}
