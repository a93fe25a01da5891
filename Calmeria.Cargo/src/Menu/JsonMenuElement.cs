/*
 * Serializable shape of one menu node for JSON output. When built by MenuCargo.ToJsonMenu, SubMenu
 * nests child nodes of the same type and is null for leaves, and Link is set only on leaves and
 * only when a link function is given.
 */
using System;
using System.Collections.Generic;

namespace Calmeria.Cargo.Menu
{
	[Serializable]
	public class JsonMenuElement
    {
	    public WebHovedMenyEnum Id { get; set; }
	    public WebHovedMenyEnum? ParentId {get; set; } 
	    public MenuNodeType NodeType { get; set; }
	    public WebHovedMenyEnum? Controller { get; set; }
        public List<RouteValue> RouteValues { get; set; }
	    
		public string Name { get; set; }
		public string Target { get; set; }
		public List<JsonMenuElement> SubMenu { get; set; }
		public string Link { get; set; }
		public bool IsParentNode { get; set; }
		public bool IsActive { get; set; }
		public bool IsFavourite { get; set; }
		public bool CanSetFavourite { get; set; }
		public bool Selected { get; set; }
		public int? Order { get; set; }
	}
}
