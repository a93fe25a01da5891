/*
 * Holds seven settings as static strings with built-in defaults: minimum and maximum process
 * counts, a process file name, a working directory, two millisecond timeouts and a per-process RAM
 * limit in MB. LoadConfiguration reads matching attributes from one XML node and hands each
 * present, non-empty value to a private setter that overwrites the shared field. It then logs the
 * stored values when info logging is on. Properties read the same static fields and parse the
 * numeric ones on every access, so every instance returned by GetInstance sees whatever the last
 * load stored.
 */
using System;
using System.Xml;
using SupportLibrary.Configuration;
using SupportLibrary.Logging;
using SupportLibrary.Tools;

namespace SupportLibrary.ApplikasjonsInnstillinger
{
    /// <summary>
    /// Programvariabler for innles.
    /// </summary>
    public class BeregningApplikasjonsInnstillinger : Singleton, IConfigurable
    {
        #region Fields

        /// <summary>
        /// Created once per type, during type initialisation, and shared by all instances.
        /// </summary>
        private readonly static ITraceLog _log = LogHelper.GetTraceLogger(typeof(BeregningApplikasjonsInnstillinger));

        #region config

        private const string MinimumAntallBeregningsProsesserAttr = "minimumantallberegningsprosesser";
        /// <summary>
        /// Numeric settings are kept as the raw configured text. A malformed value is only detected
        /// when its property is read, not when it is loaded.
        /// </summary>
        private static string _minimumantallberegningsprosesser = "1";

        private const string MaksimumAntallBeregningsProsesserAttr = "maksimumantallberegningsprosesser";
        private static string _maksimumantallberegningsprosesser = "1";

        private const string BeregningsProsessFilnavnAttr = "beregningsprosessfilnavn";
        /// <summary>
        /// Relative default name; it is kept exactly as configured, with no path resolution here.
        /// </summary>
        private static string _beregningsprosessfilnavn = @"beregner.exe";

        private const string BeregningsProsessWorkingDirAttr = "beregningsprosessworkingdir";
        /// <summary>
        /// Empty by default. The configuration can only replace it with a non-empty value, because
        /// empty attributes are skipped.
        /// </summary>
        private static string _beregningsprosessworkingdir = @"";

        private const string VentePaaProsessTimeoutMsAttr = "ventepaaprosesstimeoutms";
        /// <summary>
        /// 15000 ms, that is 15 seconds, unless it is overridden.
        /// </summary>
        private static string _ventepaaprosesstimeoutms = "15000";

        private const string VentePaaBeregningSvarTimeoutMsAttr = "ventepaaberegningsvartimeoutms";
        private static string _ventepaaberegningsvartimeoutms = "15000";

        private const string MaksimumRamPerProsessMBAttr = "maksimumramperprosessmb";
        /// <summary>
        /// Interpreted in megabytes, so the default 100 means 100 MB per process.
        /// </summary>
        private static string _maksimumramperprosessmb = "100";

        #endregion

        #endregion

        #region Properties

        public Int32 MinimumAntallBeregningsProsesser
        {
            // Parsed on every read. For example, a configured "abc" is accepted by
            // LoadConfiguration but throws FormatException here, and "3000000000" throws
            // OverflowException. The value is parsed independently of the maximum.
            get { return Int32.Parse(_minimumantallberegningsprosesser); }
        }

        public Int32 MaksimumAntallBeregningsProsesser
        {
            get { return Int32.Parse(_maksimumantallberegningsprosesser); }
        }

        public String BeregningsProsessFilnavn
        {
            get { return _beregningsprosessfilnavn; }
        }

        public String BeregningsProsessWorkingDir
        {
            get { return _beregningsprosessworkingdir; }
        }

        public Int32 VentePaaProsessTimeoutMs
        {
            // Same parse-on-read rule as the other numeric properties. Callers receive
            // milliseconds as an Int32.
            get { return Int32.Parse(_ventepaaprosesstimeoutms); }
        }

        public Int32 VentePaaBeregningSvarTimeoutMs
        {
            get { return Int32.Parse(_ventepaaberegningsvartimeoutms); }
        }
        public Int32 MaksimumRamPerProsessMB
        {
            get { return Int32.Parse(_maksimumramperprosessmb); }
        }


        #endregion

        #region Override
        /// <summary>
        /// Empty override. All state lives in the static fields and their initialisers, so there is
        /// nothing to set up per instance.
        /// </summary>
        protected override void initialize()
        {
        }
        #endregion

        #region Public methods
        /// <summary>
        /// Hårete måte å implementere en singleton-klasse
        /// </summary>
        public static BeregningApplikasjonsInnstillinger GetInstance()
        {
            // The base helper is keyed by the concrete type, and the cast relies on it returning
            // an object of that type.
            return (BeregningApplikasjonsInnstillinger)Singleton.internalGetInstance(typeof(BeregningApplikasjonsInnstillinger));
        }

        /// <summary>
        /// Les configuration
        /// </summary>
        public void LoadConfiguration(XmlNode configurationNode)
        {
            _log.Debug("Reading Innles Configuration");

            // Each block follows one pattern: a missing or empty attribute leaves the field as it
            // is. A second call therefore keeps earlier values for attributes it does not mention.
            // Attribute names are matched case-sensitively, as XML requires.
            XmlAttribute attribute = configurationNode.Attributes[MinimumAntallBeregningsProsesserAttr];
            if ((attribute != null) && (attribute.Value != String.Empty))
            {
                SetMinimumProcessesCount(attribute.Value);
            }
            attribute = configurationNode.Attributes[MaksimumAntallBeregningsProsesserAttr];
            if ((attribute != null) && (attribute.Value != String.Empty))
            {
                // Lowercased before it is stored, which leaves a purely numeric value such as "4"
                // unchanged.
                SetMaximumProcessesCount(attribute.Value.ToLower());
            }
            attribute = configurationNode.Attributes[BeregningsProsessFilnavnAttr];
            if ((attribute != null) && (attribute.Value != String.Empty))
            {
                SetFileName(attribute.Value);
            }
            attribute = configurationNode.Attributes[BeregningsProsessWorkingDirAttr];
            if ((attribute != null) && (attribute.Value != String.Empty))
            {
                SetDirectory(attribute.Value);
            }
            attribute = configurationNode.Attributes[VentePaaProsessTimeoutMsAttr];
            if ((attribute != null) && (attribute.Value != String.Empty))
            {
                SetTimeOutForBecomingAvailableInMs(attribute.Value);
            }
            attribute = configurationNode.Attributes[VentePaaBeregningSvarTimeoutMsAttr];
            if ((attribute != null) && (attribute.Value != String.Empty))
            {
                SetTimeOutForResponseInMs(attribute.Value);
            }
            attribute = configurationNode.Attributes[MaksimumRamPerProsessMBAttr];
            if ((attribute != null) && (attribute.Value != String.Empty))
            {
                SetMaximumRamInMbForProcess(attribute.Value);
            }

            _log.Debug("Configuration read.");

            // Logs the stored strings rather than the parsed properties, so an unparsable number
            // shows up here without throwing.
            if (_log.IsInfoEnabled)
            {
                _log.Info("Beregning configuration read:");
                _log.Info("MinimumAntallBeregningsProsesser = " + _minimumantallberegningsprosesser);
                _log.Info("MaksimumAntallBeregningsProsesser = " + _maksimumantallberegningsprosesser);
                _log.Info("BeregningsProsessFilnavn = " + _beregningsprosessfilnavn);
                _log.Info("BeregningsProsessWorkingDir = " + _beregningsprosessworkingdir);
                _log.Info("VentePaaProsessTimeoutMs = " + _ventepaaprosesstimeoutms);
                _log.Info("VentePaaBeregningSvarTimeoutMs = " + _ventepaaberegningsvartimeoutms);
                _log.Info("MaksimumRamPerProsessMB = " + _maksimumramperprosessmb);
            }
        }
        #endregion

        #region Private Methods

        /// <summary>
        /// The static setters store the value without validating it. Checks happen only later, when
        /// the properties parse the values.
        /// </summary>
        private static void SetMinimumProcessesCount(String value)
        {
            _minimumantallberegningsprosesser = value;
        }

        private static void SetMaximumProcessesCount(String value)
        {
            _maksimumantallberegningsprosesser = value;
        }

        private static void SetFileName(String value)
        {
            _beregningsprosessfilnavn = value;
        }

        private static void SetDirectory(String value)
        {
            _beregningsprosessworkingdir = value;
        }

        private static void SetTimeOutForBecomingAvailableInMs(String value)
        {
            _ventepaaprosesstimeoutms = value;
        }

        private static void SetTimeOutForResponseInMs(String value)
        {
            _ventepaaberegningsvartimeoutms = value;
        }

        private static void SetMaximumRamInMbForProcess(String value)
        {
            _maksimumramperprosessmb = value;
        }

        #endregion
    }
}
