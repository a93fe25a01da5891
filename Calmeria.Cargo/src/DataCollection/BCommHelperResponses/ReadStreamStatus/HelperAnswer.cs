namespace Calmeria.Cargo.DataCollection.BCommHelperResponses.ReadStreamStatus
{
    using System.Xml.Serialization;

    /// <summary>
    /// Root of the helper's answer to ReadStreamStatus: Status is "ACK" when the stream runs and
    /// "NAK" when it does not.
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
