/*
 * Holds one level of a menu tree; each MenuElement carries another MenuCargo as its SubMenu. The
 * static helpers recurse through that tree to find the active element, flatten it in pre-order and
 * convert it to JsonMenuElement nodes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SupportLibrary.Extensions;

namespace Calmeria.Cargo.Menu
{
    [Serializable]
	public class MenuCargo
    {
        /// <summary>
        /// Keeps the given list itself, replacing the initializer's empty list.
        /// </summary>
        public MenuCargo(List<MenuElement> list)
        {
            Menu = list;
        }

        public bool HasActiveMenuItem => HasActiveMenuItemInListOrChildren(Menu);

        public List<string> MenuErrors { get; set; }

        public List<MenuElement> Menu { get; set; } = new List<MenuElement>();

        public static bool HasActiveMenuItemInListOrChildren(List<MenuElement> menuItems)
        {
            return ActiveMenuItemInListOrChildren(menuItems) != null;

        }

        /// <summary>
        /// Searches this level first and returns the first active item. Only if none is active does
        /// it descend, in list order, into items with children and return the first active
        /// descendant. For example, [A, B with active child C] with nothing active at the top
        /// returns C, and an empty list returns null.
        /// </summary>
        public static MenuElement ActiveMenuItemInListOrChildren(List<MenuElement> menuItems)
        {
            if (menuItems.Any(x => x.IsActive))
            {
                return menuItems.First(x => x.IsActive);
            }

            foreach (MenuElement m in menuItems.Where(x => !x.SubMenu.Menu.IsNullOrEmpty()).ToList())
            {
                if (m.IsActive)
                {
                    return m;
                }

                MenuElement active = ActiveMenuItemInListOrChildren(m.SubMenu.Menu);
                if (active != null)
                {
                    return active;
                }
            }

            return null;
        }

        /// <summary>
        /// Pre-order, so [A(B, C), D] yields A, B, C, D; null input gives an empty list.
        /// </summary>
        public static List<MenuElement> GetFlattenedMenuList(List<MenuElement> menuItems)
        {
            if (menuItems == null)
                menuItems = new List<MenuElement>();

            var flattenedMenuList = new List<MenuElement>();

            foreach (MenuElement item in menuItems)
            {
                flattenedMenuList.Add(item);

                if (!item.SubMenu.Menu.IsNullOrEmpty())
                {
                    var subFlatMenuItems = GetFlattenedMenuList(item.SubMenu.Menu);
                    flattenedMenuList.AddRange(subFlatMenuItems);
                }
            }
            return flattenedMenuList;
        }

        /// <summary>
        /// GetLink may be null, in which case no links are produced.
        /// </summary>
        public static List<JsonMenuElement> ToJsonMenu(MenuCargo menu, Func<MenuElement, string> GetLink)
        {
            var jsonMenu = new List<JsonMenuElement>();
            menu.Menu.ForEach(item =>
            {
                string link = null;
                // Only leaves get a link.
                if (item.SubMenu.Menu.Count == 0 && GetLink != null)
                {
                    link = GetLink(item);
                }
                List<JsonMenuElement> subItems = null;
                // Leaves keep SubMenu null rather than an empty list.
                if (!item.SubMenu.Menu.IsNullOrEmpty())
                {
                    subItems = ToJsonMenu(item.SubMenu, GetLink);
                }

                // A parent is marked active when any descendant is active, so every node on the
                // path down to the active item is marked.
                var newItem = new JsonMenuElement()
                {
                    Id = item.Id,
                    Name = item.Name,
                    IsActive = item.IsActive || HasActiveMenuItemInListOrChildren(item.SubMenu.Menu),
                    Link = link,
                    SubMenu = subItems,
                    IsFavourite = item.IsFavourite,
                    CanSetFavourite = item.CanSetFavourite,
                    NodeType = item.NodeType,
                    ParentId = item.ParentId,
                    Controller = item.Controller,
                    RouteValues = item.RouteValues,
                    Target = item.Target,
                    Order = item.Order
                };
                jsonMenu.Add(newItem);
            });

            return jsonMenu;
        }
	}
}
