/*
 * Describes a menu entry while the menu tree is being defined, holding its children as further
 * build items. ToMenuElement turns a single entry into a MenuElement and does not copy Children,
 * so the new element's SubMenu stays empty.
 */
using System;
using System.Collections.Generic;

namespace Calmeria.Cargo.Menu
{
    [Serializable]
    public class MenuBuildItem : MenuElementBase
    {
        public MenuBuildItem(WebHovedMenyEnum id, string name, 
                             MenuNodeType nodeType = MenuNodeType.FirstLevelChild, 
                             List<MenuBuildItem> children = null,
                             WebHovedMenyEnum? controller = null,
                             RouteValue routeValues = null,
                             TilgangsRettigheter? requiredPrivilege = null,
                             string link = null,
                             string target = null)
        {
            Id = id;
            Name = name;
            NodeType = nodeType;
            Children = children;
            Controller = controller;
            // At most one route value comes in. It is wrapped in a new list, and null gives an
            // empty list rather than null, so RouteValues is never null after this constructor.
            RouteValues = routeValues != null ? new List<RouteValue>{routeValues} : new List<RouteValue>();
            AdditionalPermission = requiredPrivilege;
            Link = link;
            Target = target;

        }

        public List<MenuBuildItem> Children { get; set; }

        public MenuElement ToMenuElement()
        {
            // The new element shares the same RouteValues list object rather than a copy.
            return new MenuElement
            {
                Id = Id,
                Name = Name,
                NodeType = NodeType,
                Controller = Controller,
                RouteValues = RouteValues,
                AdditionalPermission = AdditionalPermission,
                Link = Link,
                Target = Target
            };
        }
    }
}
