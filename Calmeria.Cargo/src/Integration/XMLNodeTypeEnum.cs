namespace Calmeria.Cargo.Integration
{
    /// <summary>
    /// Node type for elements in an XML file. Repesents the "type" of node.
    /// GroupType is at the same logical level as FieldType but does not occur witin
    /// RootType. This mirrors the structure of the link text in Node Setup.
    /// The enumerator "order" is equal to the NodeTypeNr in Datalink and the numbers
    /// should follow the order of the radio buttons on screen.
    /// </summary>
    public enum XMLNodeTypeEnum
    {
        /// <summary>
        /// Implicit values follow this order and equal the NodeTypeNr used in the node setup.
        /// </summary>
        RootType,
        GroupType,
        FieldType,
        DOCTYPE
    }
}
