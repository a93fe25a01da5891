namespace Calmeria.Cargo.DataCollection.BCommHelperResponses.ReadTerminals
{
    using System.Xml.Serialization;

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class HelperAnswerTerminal
    {
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string AlternativeID;

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string GID;

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string DID;
    }
}
