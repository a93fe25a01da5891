/*
 * Holds the web and service settings as static text, each starting from a default in its field
 * initializer. LoadConfiguration replaces a value only when its attribute is present and
 * non-empty, so settings left out of the configuration keep their defaults. The properties read
 * those statics, and the boolean and number properties parse the stored text on each get. Because
 * the state is static, a load through any instance changes what every instance and every
 * GetInstance caller sees.
 */
using System;
using System.Xml;
using SupportLibrary.Configuration;
using SupportLibrary.Logging;
using SupportLibrary.Tools;

namespace SupportLibrary.ApplikasjonsInnstillinger
{
    /// <summary>
    /// Programvariabler for web og tjenester: språk, dato- og tidsformat, filbaner og servere.
    /// </summary>
    public class WebApplikasjonsInnstillinger : Singleton, IConfigurable
    {
        #region Fields

        /// <summary>
        /// Shared by all instances; used only for the debug line written when loading starts.
        /// </summary>
        private readonly static ITraceLog _log = LogHelper.GetTraceLogger(typeof(WebApplikasjonsInnstillinger));

        #region config

        /// <summary>
        /// Each setting is a pair: the attribute name looked up in the configuration node and the
        /// static field holding its current value.
        /// </summary>
        private const string SpraakAttr = "spraak";
        private static string _spraak = "nb-NO";

        private const string DomainAttr = "domain";
        private static string _domain = "";

        private const string DatoFormatAttr = "datoformat";
        private static string _datoformat = "dd.MM.yyyy";

        private const string TidFormatAttr = "tidformat";
        private static string _tidformat = "HH:mm";

        private const string TidFormatMedSekunderAttr = "tidformatmedsekunder";
        private static string _tidformatmedsekunder = "HH:mm:ss";

        private const string FilbaneInndataLoggAttr = "filbaneinndatalogg";
        private static string _filbaneinndatalogg = "";

        private const string FilbaneRapporterAttr = "filbanerapporter";
        private static string _filbanerapporter = "";

        private const string MinTidUrlAttr = "mintidurl";
        private static string _mintidurl = "";

        private const string WinTidServerAttr = "wintidserver";
        private static string _wintidserver = "";

        private const string SmartClientServerAttr = "smartclientserver";
        private static string _smartclientserver = "";

        private const string FravaersjekkNORAttr = "fravaersjekknor";
        /// <summary>
        /// The boolean settings are kept as text, so a load accepts any value. For example
        /// fravaersjekknor="yes" is stored, and FravaersjekkNOR then throws FormatException.
        /// </summary>
        private static string _fravaersjekknor = "false";

        private const string RunNewAbsenceCalculationAttr = "runnewabsencecalculation";
        private static string _runnewabsencecalculation = "false";

        private const string LocalApplicationServerAttr = "localapplicationserver";
        private static string _localapplicationserver = "false";

        private const string EncryptionAttr = "encryption";
        private static string _encryption = "false";

        private const string ParalleliseringAttr = "parallelisering";
        /// <summary>
        /// Kept as text and parsed by Parallelisering on get: "abc" throws FormatException there
        /// and "99999999999" throws OverflowException. Zero and negative numbers parse and are
        /// returned as they are.
        /// </summary>
        private static string _parallelisering = "1";

        #endregion

        #endregion

        #region Properties

        /// <summary>
        /// Booleans and numbers are parsed on every get, so a value that cannot be parsed throws
        /// here, not while loading.
        /// </summary>
        public String Spraak
        {
            get { return _spraak; }
        }

        public String Domain
        {
            get { return _domain; }
        }

        public String DatoFormat
        {
            get { return _datoformat; }
        }

        public String TidFormat
        {
            get { return _tidformat; }
        }

        public String TidFormatMedSekunder
        {
            get { return _tidformatmedsekunder; }
        }

        public String FilbaneInndataLogg
        {
            get { return _filbaneinndatalogg; }
        }

        public String FilbaneRapporter
        {
            get { return _filbanerapporter; }
        }

        public String MinTidUrl
        {
            get { return _mintidurl; }
        }

        public String WinTidServer
        {
            get { return _wintidserver; }
        }

        public String SmartClientServer
        {
            get { return _smartclientserver; }
        }

        public Boolean FravaersjekkNOR
        {
            // Boolean.Parse ignores case and surrounding white space, so " True " gives true, but
            // "1" and "yes" throw.
            get { return Boolean.Parse(_fravaersjekknor); }
        }

        public Boolean RunNewAbsenceCalculation
        {
            get { return Boolean.Parse(_runnewabsencecalculation); }
        }

        public Boolean LocalApplicationServer
        {
            get { return Boolean.Parse(_localapplicationserver); }
        }

        public Boolean Encryption
        {
            get { return Boolean.Parse(_encryption); }
        }

        public Int32 Parallelisering
        {
            // Int32.Parse reads the text with the current culture's number format.
            get { return Int32.Parse(_parallelisering); }
        }

        #endregion

        #region Override
        /// <summary>
        /// Nothing is set up here. Values come only from the field initializers and from
        /// LoadConfiguration.
        /// </summary>
        protected override void initialize()
        {
        }
        #endregion

        #region Public methods
        public static WebApplikasjonsInnstillinger GetInstance()
        {
            // The cast assumes internalGetInstance returns an object of the type it was asked for.
            // Any other object would make it throw InvalidCastException.
            return (WebApplikasjonsInnstillinger)Singleton.internalGetInstance(typeof(WebApplikasjonsInnstillinger));
        }

        /// <summary>
        /// Les configuration. An attribute that is missing or empty keeps the value it had.
        /// </summary>
        public void LoadConfiguration(XmlNode configurationNode)
        {
            // Logged before any attribute is read, so the line appears even when reading the node
            // then throws.
            _log.Debug("Reading Web Configuration");

            XmlAttribute attribute;
            // Every block below follows this pattern. Attribute names are matched
            // case-sensitively, so spraak="" keeps "nb-NO", and an attribute named Spraak is not
            // found and ignored.
            attribute = configurationNode.Attributes[SpraakAttr];
            if ((attribute != null) && (attribute.Value != String.Empty))
            {
                // The value is stored as written, with no trimming or check. A date or time format
                // that is not valid is only noticed by the code that later formats with it.
                _spraak = attribute.Value;
            }
            attribute = configurationNode.Attributes[DomainAttr];
            if ((attribute != null) && (attribute.Value != String.Empty))
            {
                _domain = attribute.Value;
            }
            attribute = configurationNode.Attributes[DatoFormatAttr];
            if ((attribute != null) && (attribute.Value != String.Empty))
            {
                _datoformat = attribute.Value;
            }
            attribute = configurationNode.Attributes[TidFormatAttr];
            if ((attribute != null) && (attribute.Value != String.Empty))
            {
                _tidformat = attribute.Value;
            }
            attribute = configurationNode.Attributes[TidFormatMedSekunderAttr];
            if ((attribute != null) && (attribute.Value != String.Empty))
            {
                _tidformatmedsekunder = attribute.Value;
            }
            attribute = configurationNode.Attributes[FilbaneInndataLoggAttr];
            if ((attribute != null) && (attribute.Value != String.Empty))
            {
                _filbaneinndatalogg = attribute.Value;
            }
            attribute = configurationNode.Attributes[FilbaneRapporterAttr];
            if ((attribute != null) && (attribute.Value != String.Empty))
            {
                _filbanerapporter = attribute.Value;
            }
            attribute = configurationNode.Attributes[MinTidUrlAttr];
            if ((attribute != null) && (attribute.Value != String.Empty))
            {
                _mintidurl = attribute.Value;
            }
            attribute = configurationNode.Attributes[WinTidServerAttr];
            if ((attribute != null) && (attribute.Value != String.Empty))
            {
                _wintidserver = attribute.Value;
            }
            attribute = configurationNode.Attributes[SmartClientServerAttr];
            if ((attribute != null) && (attribute.Value != String.Empty))
            {
                _smartclientserver = attribute.Value;
            }
            attribute = configurationNode.Attributes[FravaersjekkNORAttr];
            if ((attribute != null) && (attribute.Value != String.Empty))
            {
                // Stored without parsing. A value Boolean.Parse rejects surfaces only when the
                // property is read.
                _fravaersjekknor = attribute.Value;
            }
            attribute = configurationNode.Attributes[RunNewAbsenceCalculationAttr];
            if ((attribute != null) && (attribute.Value != String.Empty))
            {
                _runnewabsencecalculation = attribute.Value;
            }
            attribute = configurationNode.Attributes[LocalApplicationServerAttr];
            if ((attribute != null) && (attribute.Value != String.Empty))
            {
                _localapplicationserver = attribute.Value;
            }
            attribute = configurationNode.Attributes[EncryptionAttr];
            if ((attribute != null) && (attribute.Value != String.Empty))
            {
                _encryption = attribute.Value;
            }
            // Last setting read. Values already stored above stay changed if a later step throws.
            attribute = configurationNode.Attributes[ParalleliseringAttr];
            if ((attribute != null) && (attribute.Value != String.Empty))
            {
                _parallelisering = attribute.Value;
            }
        }
        #endregion
    }
}
