namespace Calmeria.Cargo.DataCollection.BCommHelperResponses.ReadStreams
{
    using System.Xml.Serialization;

    /// <summary>
    /// Root of the helper's answer to ReadStreams: one Stream element per stream of the client.
    /// </summary>
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public partial class HelperAnswer
    {
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Stream", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public HelperAnswerStream[] Stream;
    }

    /// <remarks/>
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class HelperAnswerStream
    {
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string StreamName;
    }
}
