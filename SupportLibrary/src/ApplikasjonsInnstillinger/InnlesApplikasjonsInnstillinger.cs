/*
 * Holds the settings for a BCOMM helper and server: embedded flags, paths, Java command-line
 * templates, IP addresses, ports and the Java executable path. It also holds an application
 * listener port, a client name, a terminal timeout in seconds, two DEBUG switches and RabbitMQ
 * connection values. All values are static strings with defaults, so every instance returned by
 * GetInstance shares them. LoadConfiguration overwrites a field only when its XML attribute is
 * present and non-empty, then logs the results and DEBUG warnings when info logging is enabled.
 * Properties convert the stored text on every read: booleans by comparing it with "true", integers
 * with Int32.Parse, and the UUID list by splitting on semicolons.
 */
using System;
using System.Xml;
using System.Linq;
using SupportLibrary.Configuration;
using SupportLibrary.Logging;
using SupportLibrary.Tools;

namespace SupportLibrary.ApplikasjonsInnstillinger
{
    /// <summary>
    /// Programvariabler for innles.
    /// </summary>
    public class InnlesApplikasjonsInnstillinger : Singleton, IConfigurable
    {
        #region Fields

        /// <summary>
        /// Created once during type initialisation and shared by all instances.
        /// </summary>
        private readonly static ITraceLog _log = LogHelper.GetTraceLogger(typeof(InnlesApplikasjonsInnstillinger));

        #region config

        private const string BCommHelperEmbeddedAttr = "bcommhelperembedded";
        /// <summary>
        /// Boolean settings are stored as text. The matching property treats only "true", in any
        /// letter case, as true.
        /// </summary>
        private static string _bcommhelperembedded = "true";

        private const string BCommHelperIpAttr = "bcommhelperip";
        private static string _bcommhelperipaddress = "127.0.0.1";

        private const string BCommHelperPortAttr = "bcommhelperport";
        /// <summary>
        /// Port numbers stay as text until their properties parse them, so a bad value only throws
        /// when it is read.
        /// </summary>
        private static string _bcommhelperport = "3001";

        private const string BCommServerEmbeddedAttr = "bcommserverembedded";
        private static string _bcommserverembedded = "true";

        private const string ApplicationInterfacePortAttr = "applicationinterfacelistenerport";
        private static string _applicationinterfacelistenerport = "3005";

        private const string StartStreamsOnStartupAttr = "startstreamsonstartup";
        private static string _startstreamsonstartup = "true";

        private const string ClientAttr = "client";
        /// <summary>
        /// Stored and returned as configured, with no letter-case change.
        /// </summary>
        private static string _client = "wintid";

        private const string BCommHelperPathAttr = "bcommhelperpath";
        private static string _bcommhelperpath = @"BCOMM\";

        private const string BCommHelperCommandLineAttr = "bcommhelpercommandline";
        /// <summary>
        /// Template with four positional placeholders {0} to {3} that are not filled in here. A
        /// configured value replaces the whole template, placeholders included.
        /// </summary>
        private static string _bcommhelpercommandline = "-Xrs -Djava.security.policy==bcommjava.policy -cp \"lib/*;bcommhelper.jar\" benzing.bcomm.helper.BCOMMHelper -x -ai {0} -ap {1} -i {2} -p {3}";

        private const string BCommServerPathAttr = "bcommserverpath";
        private static string _bcommserverpath = @"BCOMM\";

        private const string BCommServerCommandLineAttr = "bcommservercommandline";
        /// <summary>
        /// The server template has two placeholders, {0} and {1}. Like the helper template, it is
        /// replaced as a whole by configuration.
        /// </summary>
        private static string _bcommservercommandline = "-Xrs -Djava.library.path=. -Djava.security.policy==bcommjava.policy -cp \"lib/*;bcommio.jar;bcommserver.jar\" benzing.bcomm.server.BCOMMServer -i {0} -p {1}";

        private const string BCommserverIpAttr = "bcommserverip";
        private static string _bcommserveripaddress = "127.0.0.1";

        private const string BCommserverPortAttr = "bcommserverport";
        private static string _bcommserverport = "1099";

        private const string JavaExePathAttr = "javaexepath";
        /// <summary>
        /// Empty by default. Because empty attributes are skipped, configuration can set this but
        /// never clear it back to empty.
        /// </summary>
        private static string _javaexepath = "";

        private const string TerminalResponseTimeoutAttr = "terminalresponsetimeout";
        /// <summary>
        /// Number of seconds, as the TerminalResponseTimeout property documents, parsed on read.
        /// </summary>
        private static string _terminalresponsetimeout = "12";

        /// <summary>
        /// Denne settingen gjør at innles pretender at den sjekker inn medarbeidere delta-fri-vaktturnus
        /// mens de egentlig sjekker inn til en delta-kode Ø for medarbeideren.
        /// Spesielt, denne, 'sjekk inn', er en ONLINE sjekk-inn.
        /// 
        /// På denne måten kan vi teste om eventuelle Robot-Folks brukes til å kalkulere 
        /// saldopåvirkende koder eller til å oppdatersaldoer.
        ///
        /// </summary>
        private const string DEBUGProcessOfflineRegistrationAsOnlineAttr = @"DEBUGprocessofflineregistrationasonline";
        /// <summary>
        /// The attribute name above must be spelled exactly, including the uppercase DEBUG prefix,
        /// because XML attribute lookup is case-sensitive.
        /// </summary>
        private static string _DEBUGprocessofflineregistrationasonline = "false";


        /// <summary>
        /// Settingen 'debugberegningpinginterval' gjør at innles vil sørge for å
        /// regelmessig be om at medarbeider -1 skal kalkuleres, hvis innles har lov til å snakke med
        /// en eller flere beregningsprosesser og hvis det finnes minst en tilgjengelig
        /// beregningsprosess.
        /// 
        /// På denne måten kan vi, når vi kjøre loadtester mot innles, eksplisitt be om kalkulering
        /// selv om klientene ikke gjør det.
        /// 
        /// Hvis 'debugberegningpinginterval' er satt til 0 (som også er standardverdien), gjør
        /// innles ingenting som blir påvirket av denne settingen.
        /// </summary>
        private const string DEBUGBeregningPingIntervalAttr = "DEBUGberegningpinginterval";
        /// <summary>
        /// "0" turns the feature off. The property parses the value on each read, and
        /// LoadConfiguration reads it again when it logs the warning below.
        /// </summary>
        private static string _DEBUGberegningpinginterval = "0";

        private const string RabbitMqUrlAttr = "rabbitmqurl";
        /// <summary>
        /// Instance property over a static field, so every instance returns the same URL.
        /// </summary>
        public string RabbitMqUrl => _rabbitmqurl;
        private static string _rabbitmqurl = "";

        private const string RabbitMqServerUuidAttr = "rabbitmqserveruuid";
        /// <summary>
        /// May hold several UUIDs separated by semicolons. For example, "a;;b" with two valid GUIDs
        /// yields two entries, because empty entries are dropped.
        /// </summary>
        private static string _rabbitmqserveruuid = "";

        private const string RabbitMqVirtualHostAttr = "rabbitmqvirtualhost";
        private static string _rabbitmqvirtualhost = "";
        #endregion

        #endregion

        #region Properties
        /// <summary>
        /// Empty unless configured. Nothing here checks it when deciding whether RabbitMQ is used.
        /// </summary>
        public string RabbitMqVirtualHost => _rabbitmqvirtualhost;

        /// <summary>
        /// First (and usually only) rabbitmq server in the env.config file.
        /// </summary>
        public Guid RabbitMqServerUuid => RabbitMqServerUuids.FirstOrDefault();

        /// <summary>
        /// All rabbitmq servers in the env.config file.
        /// </summary>
        public Guid[] RabbitMqServerUuids => !string.IsNullOrEmpty(_rabbitmqserveruuid) ? _rabbitmqserveruuid.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries).Select(Guid.Parse).ToArray() : Array.Empty<Guid>();
        /// <summary>
        /// Depends on the URL alone: any non-empty rabbitmqurl makes this true, whatever the
        /// virtual host and UUID settings hold.
        /// </summary>
        public bool UseRabbitMq
        {
            get { return !String.IsNullOrEmpty(_rabbitmqurl); }
        }

        public String BCommHelperPath { get { return _bcommhelperpath; } }

        public String BCommHelperCommandLine { get { return _bcommhelpercommandline; } }

        public String BCommServerCommandLine { get { return _bcommservercommandline; } }
        public bool BCommHelperEmbedded
        {
            get
            {
                // Case-insensitive match. "TRUE" gives true, while "yes", "1" or "true " with a
                // trailing space give false.
                if (_bcommhelperembedded.ToLower() == "true")
                    return true;
                return false;
            }
        }

        public String BCommHelperIp
        {
            get { return _bcommhelperipaddress; }
        }

        public Int32 BCommHelperPort
        {
            // Parsed on each read. For example, "3001" gives 3001 and "30a1" throws
            // FormatException.
            get { return Int32.Parse(_bcommhelperport); }
        }

        public bool BCommServerEmbedded
        {
            get
            {
                // Same rule as BCommHelperEmbedded: only "true", in any letter case, returns true.
                return (_bcommserverembedded.ToLower() == "true");
            }
        }

        /// <summary>
        /// Parsed on every read, like the other ports.
        /// </summary>
        public Int32 ApplicationInterfaceListenerPort
        {
            get { return Int32.Parse(_applicationinterfacelistenerport); }
        }

        public bool StartStreamsOnStartup
        {
            get
            {
                return (_startstreamsonstartup.ToLower() == "true");
            }
        }

        public String Client
        {
            get { return _client; }
        }

        public String BCommServerPath { get { return _bcommserverpath; } }

        public String BcommServerIpAddress
        {
            get { return _bcommserveripaddress; }
        }

        /// <summary>
        /// Default "1099" parses to 1099. An out-of-range or non-numeric configured value throws
        /// here rather than at load.
        /// </summary>
        public Int32 BCommServerPort
        {
            get { return Int32.Parse(_bcommserverport); }
        }

        /// <summary>
        /// Returned as stored, and empty unless configured.
        /// </summary>
        public String JavaExePath
        {
            get { return _javaexepath; }
        }

        /// <summary>
        /// Given in seconds.
        /// </summary>
        public Int32 TerminalResponseTimeout
        {
            // Integer seconds. The default 12 means 12 seconds, and fractional text such as "1.5"
            // throws FormatException.
            get { return Int32.Parse(_terminalresponsetimeout); }
        }

        public bool DEBUGProcessOfflineRegistrationAsOnline
        {
            get
            {
                // Compared in lowercase against "true", so anything else, including a missing
                // attribute, leaves the flag off.
                return (_DEBUGprocessofflineregistrationasonline.ToLower() == "true");
            }
        }

        /// <summary>
        /// Hvis denne verdien brukes, så settes 'konstanten' DEBUGberegningpinginterval til hvor mange sekunder
        /// som skal gå mellom hver gang vi ber om at medarbeider -1 skal kalkuleres. Verdien 0 betyr at dette
        /// funksjonen ikke skal benyttes.
        /// </summary>
        public Int32 DEBUGBeregningPingInterval
        {
            // Seconds between requests. Only values above zero trigger the warning in
            // LoadConfiguration, so 0 and negative values are logged silently there.
            get { return Int32.Parse(_DEBUGberegningpinginterval); }
        }
        #endregion

        #region Override
        /// <summary>
        /// Empty override. The configuration is held entirely in the static fields.
        /// </summary>
        protected override void initialize()
        {
        }
        #endregion

        #region Public methods
        /// <summary>
        /// Hårete måte å implementere en singleton-klasse
        /// </summary>
        public static InnlesApplikasjonsInnstillinger GetInstance()
        {
            // The base helper is keyed by this concrete type, and the cast depends on it returning
            // an instance of it.
            return (InnlesApplikasjonsInnstillinger)Singleton.internalGetInstance(typeof(InnlesApplikasjonsInnstillinger));
        }

        /// <summary>
        /// Les configuration
        /// </summary>
        public void LoadConfiguration(XmlNode configurationNode)
        {
            _log.Debug("Reading Innles Configuration");

            // Each block below follows one pattern: a missing or empty attribute leaves the
            // current value, whether default or from an earlier load. A repeated call only
            // overwrites the attributes it contains.
            XmlAttribute attribute = configurationNode.Attributes[BCommHelperEmbeddedAttr];
            if ((attribute != null) && (attribute.Value != String.Empty))
            {
                _bcommhelperembedded = attribute.Value;
            }
            attribute = configurationNode.Attributes[BCommHelperIpAttr];
            if ((attribute != null) && (attribute.Value != String.Empty))
            {
                // The helper IP is lowercased before it is stored. The server IP further down is
                // stored as given.
                _bcommhelperipaddress = attribute.Value.ToLower();
            }
            attribute = configurationNode.Attributes[BCommHelperPortAttr];
            if ((attribute != null) && (attribute.Value != String.Empty))
            {
                _bcommhelperport = attribute.Value;
            }
            // The blocks do not depend on each other, so their order does not match the field
            // declarations and has no effect on the result.
            attribute = configurationNode.Attributes[BCommServerCommandLineAttr];
            if ((attribute != null) && (attribute.Value != String.Empty))
            {
                _bcommservercommandline = attribute.Value;
            }
            attribute = configurationNode.Attributes[BCommHelperCommandLineAttr];
            if ((attribute != null) && (attribute.Value != String.Empty))
            {
                _bcommhelpercommandline = attribute.Value;
            }
            attribute = configurationNode.Attributes[BCommServerEmbeddedAttr];
            if ((attribute != null) && (attribute.Value != String.Empty))
            {
                _bcommserverembedded = attribute.Value;
            }
            attribute = configurationNode.Attributes[ApplicationInterfacePortAttr];
            if ((attribute != null) && (attribute.Value != String.Empty))
            {
                _applicationinterfacelistenerport = attribute.Value;
            }
            attribute = configurationNode.Attributes[StartStreamsOnStartupAttr];
            if ((attribute != null) && (attribute.Value != String.Empty))
            {
                _startstreamsonstartup = attribute.Value;
            }
            attribute = configurationNode.Attributes[ClientAttr];
            if ((attribute != null) && (attribute.Value != String.Empty))
            {
                _client = attribute.Value;
            }
            attribute = configurationNode.Attributes[BCommHelperPathAttr];
            if ((attribute != null) && (attribute.Value != String.Empty))
            {
                _bcommhelperpath = attribute.Value;
            }
            attribute = configurationNode.Attributes[BCommServerPathAttr];
            if ((attribute != null) && (attribute.Value != String.Empty))
            {
                _bcommserverpath = attribute.Value;
            }
            attribute = configurationNode.Attributes[BCommserverIpAttr];
            if ((attribute != null) && (attribute.Value != String.Empty))
            {
                // Stored without letter-case change, unlike the helper IP.
                _bcommserveripaddress = attribute.Value;
            }
            attribute = configurationNode.Attributes[BCommserverPortAttr];
            if ((attribute != null) && (attribute.Value != String.Empty))
            {
                _bcommserverport = attribute.Value;
            }
            attribute = configurationNode.Attributes[DEBUGProcessOfflineRegistrationAsOnlineAttr];
            if ((attribute != null) && (attribute.Value != String.Empty))
            {
                _DEBUGprocessofflineregistrationasonline = attribute.Value;
            }
            attribute = configurationNode.Attributes[DEBUGBeregningPingIntervalAttr];
            if ((attribute != null) && (attribute.Value != String.Empty))
            {
                _DEBUGberegningpinginterval = attribute.Value;
            }
            attribute = configurationNode.Attributes[TerminalResponseTimeoutAttr];
            if ((attribute != null) && (attribute.Value != String.Empty))
            {
                _terminalresponsetimeout = attribute.Value;
            }
            attribute = configurationNode.Attributes[JavaExePathAttr];
            if ((attribute != null) && (attribute.Value != String.Empty))
            {
                _javaexepath = attribute.Value;
            }

            // Stored as raw text. The GUIDs are only parsed when RabbitMqServerUuids is read, so
            // an invalid entry throws there and not here.
            attribute = configurationNode.Attributes[RabbitMqServerUuidAttr];
            if ((attribute != null) && (attribute.Value != String.Empty))
            {
                _rabbitmqserveruuid = attribute.Value;
            }
            attribute = configurationNode.Attributes[RabbitMqVirtualHostAttr];
            if ((attribute != null) && (attribute.Value != String.Empty))
            {
                _rabbitmqvirtualhost = attribute.Value;
            }
            // Setting this attribute is what switches UseRabbitMq to true.
            attribute = configurationNode.Attributes[RabbitMqUrlAttr];
            if ((attribute != null) && (attribute.Value != String.Empty))
            {
                _rabbitmqurl = attribute.Value;
            }

            _log.Debug("Configuration read.");

            // Everything below, including the two DEBUG warnings, runs only when info logging is
            // enabled. With only warning logging enabled, those warnings are not written.
            if (_log.IsInfoEnabled)
            {
                _log.Info("Innles configuration read:");
                _log.Info("BComm Helper Embedded = " + _bcommhelperembedded);
                _log.Info("BComm Helper Path = " + _bcommhelperpath);
                _log.Info("BComm Helper IP = " + _bcommhelperipaddress);
                _log.Info("BComm Helper Port = " + _bcommhelperport);
                _log.Info("BComm Server Embedded = " + _bcommserverembedded);
                _log.Info("BComm Server Path = " + _bcommserverpath);
                _log.Info("BComm Server IP = " + _bcommserveripaddress);
                _log.Info("BComm Server Port = " + _bcommserverport);
                _log.Info("Application Interface listener port = " + _applicationinterfacelistenerport);
                _log.Info("Start streams on startup = " + _startstreamsonstartup);
                _log.Info("Client = " + _client);
                _log.Info(@"Terminal response timeout (in seconds) = " + _terminalresponsetimeout);
                _log.Info("BComm Server Commandline = " + _bcommservercommandline);
                _log.Info("BComm Helper Commandline = " + _bcommhelpercommandline);
                _log.Info("Java exe path = " + _javaexepath);
                // UseRabbitMq checks only the URL, so exactly one of the two messages is logged.
                if(UseRabbitMq)
                    _log.Info(@"Configured for RabbitMQ  - will ignore the other BCOMM server/helper settings and connect to BCOMM via RabbitMQ.");
                if (!UseRabbitMq)
                    _log.Info(@"Not configured for RabbitMQ - needs rabbitmqurl, rabbitmqvirtualhost and rabbitmqvirtualhost configuration options set. Will ignore the rabbitMQ settings.");
                // Logs the raw UUID string, so an unparsable entry is visible here without
                // throwing.
                _log.Info("Rabbit MQ B-COMM server UUID = " + _rabbitmqserveruuid);
                _log.Info("Rabbit MQ Virtual Host = " + _rabbitmqvirtualhost);
                _log.Info("Rabbit MQ Url = " + _rabbitmqurl);
                
                // Goes through the property, so the case-insensitive "true" comparison applies.
                if (DEBUGProcessOfflineRegistrationAsOnline)
                    _log.Warn("DEBUG flag set - Offline registrations will be processed as if they were online.");

                // Parses the setting here. A non-numeric value makes LoadConfiguration throw at
                // this point, after the other fields have already been stored, but only when info
                // logging is enabled.
                if (DEBUGBeregningPingInterval > 0)
                    _log.Warn("DEBUG flag set - Will try to calculate employee -1 every " + DEBUGBeregningPingInterval + " seconds. (if calculation is done externally, that is)");
            }
        }
        #endregion
    }
}
