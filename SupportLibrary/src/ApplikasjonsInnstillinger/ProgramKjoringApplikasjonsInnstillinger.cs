using System;
using System.Xml;
using SupportLibrary.Configuration;
using SupportLibrary.Logging;
using SupportLibrary.Tools;

namespace SupportLibrary.ApplikasjonsInnstillinger
{
    /// <summary>
    /// Programvariabler for scheduleRunner.
    /// </summary>
    public class ProgramKjoringApplikasjonsInnstillinger : Singleton, IConfigurable
    {
        #region Fields

        /// <summary>
        /// The logger is created for BeregningApplikasjonsInnstillinger, so these entries appear
        /// under that type's logger name.
        /// </summary>
        private readonly static ITraceLog _log = LogHelper.GetTraceLogger(typeof(BeregningApplikasjonsInnstillinger));

        #region config

        private const string ServerNavnAttr = "servernavn";
        private static string _servernavn = "";

        private const string ScheduleCheckIntervalSecondsAttr = "schedulecheckintervalseconds";
        private static string _schedulecheckintervalseconds = "60";
        #endregion

        #endregion

        #region Properties
        public int ScheduleCheckIntervalSeconds
        {
            // Seconds between schedule checks; defaults to 60. A value that is not a number throws
            // when read.
            get { return int.Parse(_schedulecheckintervalseconds); }
        }

        /// <summary>
        /// Servernavn. Må matche feltet Tabell_Arbeidssted.Dns slik at ScheduleRunner kan plukke opp hvilke schedules
        /// som skal startes. Hvis et servernavn er oppgitt i Programkjoring.Servernavn i configfilen så vil dette ha
        /// forrang, ellers vil Dns-name fra operativsystemet bli brukt. Se: <see cref="DNS.CurrentHostName"/>
        /// </summary>
        public String ServerNavn
        {
            // Empty unless configured. The fallback to the host name described above must happen
            // in the caller.
            get { return _servernavn; }
        }
        #endregion

        #region Override
        protected override void initialize()
        {
        }
        #endregion

        #region Public methods
        /// <summary>
        /// Hårete måte å implementere en singleton-klasse
        /// </summary>
        public static ProgramKjoringApplikasjonsInnstillinger GetInstance()
        {
            return (ProgramKjoringApplikasjonsInnstillinger)Singleton.internalGetInstance(typeof(ProgramKjoringApplikasjonsInnstillinger));
        }

        /// <summary>
        /// Les configuration
        /// </summary>
        public void LoadConfiguration(XmlNode configurationNode)
        {
            _log.Debug("Reading Programkjøring Configuration");

            XmlAttribute attribute = configurationNode.Attributes[ServerNavnAttr];
            if ((attribute != null) && (attribute.Value != String.Empty))
            {
                _servernavn = attribute.Value;
            }
            attribute = configurationNode.Attributes[ScheduleCheckIntervalSecondsAttr];
            if ((attribute != null) && (attribute.Value != String.Empty))
            {
                _schedulecheckintervalseconds = attribute.Value.ToLower();
            }

            _log.Debug("Configuration read.");

            if (_log.IsInfoEnabled)
            {
                _log.Info("Programkjøring configuration read:");
                _log.Info("servernavn = " + _servernavn);
                _log.Info("schedulecheckintervalseconds = " + _schedulecheckintervalseconds);
            }
        }
        #endregion
    }
}
