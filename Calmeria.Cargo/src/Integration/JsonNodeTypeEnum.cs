namespace Calmeria.Cargo.Integration
{
    /// <summary>
    /// Node type for elements in an Json file. Represents the "type" of node.
    /// GroupType is at the same logical level as FieldType but does not occur witin
    /// RootType. This mirrors the structure of the link text in Node Setup.
    /// The enumerator "order" is equal to the NodeTypeNr in Datalink and the numbers
    /// should follow the order of the radio buttons on screen
    /// </summary>
    public enum JsonNodeTypeEnum
    {
        /// <summary>
        /// Implicit values 0 to 2 follow this order and should match the on-screen radio buttons.
        /// </summary>
        Object,
        Array,
        Value
    }
}
