namespace Calmeria.Cargo.DataCollection.BCommHelperResponses.ReadTerminal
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
        public string Description;

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string AlternativeID;

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string GID;

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string DID;

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string OperatingMode;

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Type;

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string ProgramNumber;

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string SerialNumber;

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string SubterminalSupportEnabled;

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string SubterminalsRange;

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string LogonStatus;

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string MasterRecordIDLength;

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string BaseTerminal;

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string TimezoneIndex;

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string TimezoneID;

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string TemporarilyDisabled;

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string NetworkAdapter;

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string FTPEnabled;

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string BiometricsEnabled;

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string BiometricsIPAddress;

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string BiometricsUDPPort;

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string BiometricsGroup;

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string BiometricsCBMEnabled;

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string ParameterFile;

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string DisplayInfoCount;

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string PINLength;

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string PlausibilityCheckEnabled;

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string LegicWriteEnabled;

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string CharacterSet;

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string TerminalModeEnabled;

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string FTPPath;

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string FTPUser;

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string FTPPassword;
    }
}
