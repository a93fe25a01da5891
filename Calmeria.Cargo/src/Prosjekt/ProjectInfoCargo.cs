/*
 * Serializable settings for one job: a default flag and an optional display order.
 */
using System;

namespace Calmeria.Cargo.Prosjekt
{
    [Serializable]
    public class ProjectInfoCargo
    {
        public long JobId { get; set; }

        public bool IsDefault { get; set; }

        public int? DisplayOrder { get; set; }
    }
}
