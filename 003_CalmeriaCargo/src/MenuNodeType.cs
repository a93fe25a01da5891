using System;

namespace Calmeria.Cargo
{
    /// <summary>
    /// Child and parent order differs per level, e.g. FirstLevelChild 0 but SecondLevelParent 2.
    /// </summary>
    [Serializable()]
    public enum MenuNodeType
    {
        FirstLevelChild = 0,
        FirstLevelParent = 1,
        SecondLevelParent = 2,
        SecondLevelChild = 3,
        ThirdLevelChild = 4,
        Child = 5,
        ChildNodeWith2Parents = 6,
        ChildNodeWith3Parents = 7,
        ChildNodeWith4Parents = 8,
        Document = 9,
        Endpoint = 10,
        Group = 11,
        MenuLink = 12,
        Page = 13,
        Parent = 14,
        ParentNode = 15,
        SubMenu = 17,
        SubParentNode = 18,
        WIN_WEB_PAGE = 19,
    }
}
