namespace Calmeria.Cargo.DataCollection.BCommHelperResponses.ReadStream
{
    using System.Xml.Serialization;

    /// <summary>
    /// Root of the helper's answer to ReadStream: the stream with its sections (written from
    /// BCommHelperClient.GetTerminalsInStream, which reads Stream[0].Section).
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
}
