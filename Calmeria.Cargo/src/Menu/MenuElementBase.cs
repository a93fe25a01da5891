/*
 * Holds the fields shared by menu build items and built menu elements: identity, display name,
 * link, target, node kind, controller, extra permission and route values. ToString gives only the
 * Id's enum name.
 */
using System;
using System.Collections.Generic;

namespace Calmeria.Cargo.Menu
{
    [Serializable]
    public class MenuElementBase
    {
        public WebHovedMenyEnum Id { get; set; }
        public string Link { get; set; }
        public string Target { get; set; }
        public MenuNodeType NodeType { get; set; }
        public WebHovedMenyEnum? Controller { get; set; }
        public TilgangsRettigheter? AdditionalPermission { get; set; }
        public string Name { get; set; }
        public List<RouteValue> RouteValues { get; set; }

        public override string ToString()
        {
            return Id.ToString();
        }
    }
}
