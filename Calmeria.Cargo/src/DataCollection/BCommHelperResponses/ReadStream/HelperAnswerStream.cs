namespace Calmeria.Cargo.DataCollection.BCommHelperResponses.ReadStream
{
    using System.Xml.Serialization;

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class HelperAnswerStream
    {
        /// <remarks/>
        [System.Xml.Serialization.XmlElementAttribute("Section", Form=System.Xml.Schema.XmlSchemaForm.Unqualified)]
        public HelperAnswerStreamSection[] Section;

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string StreamName;
    }

    /// <remarks/>
    [System.CodeDom.Compiler.GeneratedCodeAttribute("xsd", "2.0.50727.3038")]
    [System.SerializableAttribute()]
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Xml.Serialization.XmlTypeAttribute(AnonymousType=true)]
    public partial class HelperAnswerStreamSection
    {
        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string SectionName;

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string ApplicationInterfaceCount;

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Description;

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string DebugFileEnabled;

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string MaxDebugDays;

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string DebugLevel;

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string DebugConsoleOutputEnabled;

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string BookingFileEnabled;

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string MaxNonBookingDays;

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string MaxBookingDays;

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string MirrorFileEnabled;

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string MultipleApplicationInterfacesEnabled;

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string DefaultApplicationInterface;

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string ApplicationInterfaceEnabled;

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string ApplicationInterfaceIPAddress;

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string ApplicationInterfaceDNSName;

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string ApplicationInterfacePort;

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string ApplicationInterfaceTimeout;

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string ApplicationInterfaceConnectInterval;

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string ApplicationInterfaceMaxConnectRepeat;

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string AvisoInterfaceIPAddress;

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string AvisoInterfaceDNSName;

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string AvisoInterfacePort;

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Blacklist;

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string SwitchOperatingModeOnShutdownEnabled;

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string OperatingModeOnShutdown;

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string EncryptionEnabled;

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string EncryptionKeyChangeInterval;

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string DataAcknowledgementEnabled;

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string AutostartEnabled;

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string DebugFileDay0;

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string UseDNSNamesEnabled;

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string HostIPAddress;

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string UDPPort;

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

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string AdapterIPAddress;

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string AdapterDNSName;

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string NATEnabled;

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string NATIPAddress;

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string AdapterType;

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string DIDfrom;

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string DIDto;

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string SerialInterfaceType;

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string BPS;

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Parity;

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Databits;

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string Stopbits;

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string ResponseTimeout;

        /// <remarks/>
        [System.Xml.Serialization.XmlAttributeAttribute()]
        public string StatusblockEnabled;
    }
}
