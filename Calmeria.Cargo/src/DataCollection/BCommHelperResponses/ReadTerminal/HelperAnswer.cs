namespace Calmeria.Cargo.DataCollection.BCommHelperResponses.ReadTerminal
{
    using System.Xml.Serialization;

    /// <summary>
    /// Root of the helper's answer to ReadTerminal: the terminal found at the address (none when
    /// nothing is logged on there).
    /// </summary>
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public partial class HelperAnswer
    {
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Terminal", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public HelperAnswerTerminal[] Terminal;
    }
}
