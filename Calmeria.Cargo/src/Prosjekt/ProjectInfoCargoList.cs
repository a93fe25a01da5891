/*
 * Dictionary of ProjectInfoCargo by long key; the protected constructor hands serialization data
 * to the base so the type can be deserialized.
 */
using System;
using System.Runtime.Serialization;

namespace Calmeria.Cargo.Prosjekt
{
    [Serializable()]
    public class ProjectInfoCargoList : AbstractIdAndValueDictionary<long, ProjectInfoCargo>
    {
        protected ProjectInfoCargoList(SerializationInfo info, StreamingContext context) : base(info, context)
        {
        }

        public ProjectInfoCargoList()
        {
        }
    }
}
