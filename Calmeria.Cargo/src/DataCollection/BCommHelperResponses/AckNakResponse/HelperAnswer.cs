namespace Calmeria.Cargo.DataCollection.BCommHelperResponses.AckNakResponse
{
    using System.Xml.Serialization;

    /// <summary>
    /// Root of the helper's answer to a command that is only acknowledged (StartStream,
    /// StopStream): Status is "ACK" or "NAK".
    /// </summary>
    [System.SerializableAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    [System.Xml.Serialization.XmlRootAttribute(Namespace="", IsNullable=false)]
    public partial class HelperAnswer
    {
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Status;
    }
}
