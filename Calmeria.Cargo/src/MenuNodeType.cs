/*
 * Serializable menu node kinds 0 to 4; SecondLevelParent, at 2, precedes SecondLevelChild at 3.
 */
using System;

namespace Calmeria.Cargo
{
    [Serializable()]
    public enum MenuNodeType
    {
        FirstLevelChild = 0,
        FirstLevelParent = 1,
        SecondLevelParent = 2,
        SecondLevelChild = 3,
        ThirdLevelChild = 4
    }
}
