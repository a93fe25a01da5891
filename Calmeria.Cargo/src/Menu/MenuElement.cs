/*
 * A node in the built menu tree. Its children live in SubMenu, which starts as an empty MenuCargo,
 * so IsLeaf is true until children are added. ControllerName falls back to Id's enum name when
 * Controller is null.
 */
using System;
using System.Collections.Generic;
using SupportLibrary.Extensions;

namespace Calmeria.Cargo.Menu
{
	[Serializable]
	public class MenuElement : MenuElementBase
	{
		public WebHovedMenyEnum? ParentId { get; set; }
		public string ActionName => "Index";
		public string ControllerName => Enum.GetName(typeof(WebHovedMenyEnum), Controller ?? Id);
		public bool HasLink => !string.IsNullOrWhiteSpace(Link);
		public bool IsLeaf => SubMenu.Menu.IsNullOrEmpty();
		public bool IsFavourite { get; set; }
		public bool CanSetFavourite { get; set; }
		public bool IsActive { get; set; }
		public int? Order { get; set; }
		public bool IsParentItem => !IsLeaf;
		public MenuCargo SubMenu { get; set; } = new MenuCargo(new List<MenuElement>());
	}
}
