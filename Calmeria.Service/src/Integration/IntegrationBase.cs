/*
 * Shared helpers for the integration services: culture-aware date parsing, a case-insensitive
 * header check for import files, and three Logingformat overloads that write user-facing lines to
 * the logger named UILog. The culture comes from the WebApplikasjonsInnstillinger Spraak setting
 * and is fixed when the instance is created. Log, _cultureInfo and _employeeService are internal
 * so code in the same assembly can use them. Each Logingformat call writes its lines at once, so
 * the order of header, messages, summary and footer in the UI log is the order of the calls.
 */
using System;
using System.Globalization;
using SupportLibrary.ApplikasjonsInnstillinger;
using SupportLibrary.Data;
using Calmeria.Cargo.Ansatt;
using Calmeria.Cargo.Felles;
using Calmeria.Cargo.Integration;
using Calmeria.Service.Ansatt;
using SupportLibrary.Logging;
using SupportLibrary.SupportLib;

namespace Calmeria.Service.Integration
{
    public class IntegrationBase : AbstractService
    {
        internal readonly ITraceLog Log = LogHelper.GetTraceLogger(typeof(IntegrationBase));
        /// <summary>
        /// Logger for user-facing messages; the first Logingformat overload fetches it again by
        /// name on each call, while the other two use the instance stored here.
        /// </summary>
        private ITraceLog _logUi = LogHelper.GetTraceLogger("UILog");
        /// <summary>
        /// Built once per instance, so a change of the Spraak setting is seen only by instances
        /// created afterwards.
        /// </summary>
        internal readonly CultureInfo _cultureInfo = new CultureInfo(WebApplikasjonsInnstillinger.GetInstance().Spraak);
        internal readonly EmployeeService _employeeService = new EmployeeService();

        /// <summary>
        /// Returns the parsed date with true, or false with First taken from the parameterless
        /// Pair; a null or unparsable string lands in the catch instead of throwing to the caller.
        /// </summary>
        internal Pair<DateTime, bool> ConvertStringToCultureInfoDateFormat(string dato)
        {
            Pair<DateTime, bool> retVal = new Pair<DateTime, bool>();
            try
            {
                retVal = new Pair<DateTime, bool>(DateTime.Parse(dato, _cultureInfo.DateTimeFormat), true);
            }
            catch (Exception ex)
            {
                // Second carries the outcome, so callers must check it before using First.
                retVal = new Pair<DateTime, bool>(retVal.First, false);
                Logingformat("", " Error occured while parsing date.", TraceLogManager.LoggingLevelsEnum.ERROR, false, false);
                Log.TraceCatch(ex);
                Log.Error(ex.Message);
            }
            return retVal;
        }

        /// <summary>
        /// Compare and validates the header node values
        /// </summary>
        /// <param name="innerText">Xml node value</param>
        /// <param name="compareWith">Valid import type</param>
        /// <param name="fileName">Name of the file to be imported</param>
        /// <returns></returns>
        protected bool ValidateHeaderType(string innerText, string compareWith, string fileName)
        {
            // Ordinal comparison ignoring case: "salary" matches "SALARY", but extra whitespace
            // makes them differ and logs an error naming the file and both values.
            if (string.Compare(innerText, compareWith, StringComparison.OrdinalIgnoreCase) != 0)
            {
                Logingformat("", "The file - " + fileName + " contains error in import type. Replace '" + innerText + "' with '" + compareWith + "' in file.", TraceLogManager.LoggingLevelsEnum.ERROR, false, false);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Writes an optional header, one tagged message line and an optional footer to the UI log;
        /// namestr appears only in the header and footer.
        /// </summary>
        public void Logingformat(string namestr, string userMessage, TraceLogManager.LoggingLevelsEnum messageType = TraceLogManager.LoggingLevelsEnum.ERROR, bool showheader = false, bool showfooter = false)
        {
            _logUi = LogHelper.GetTraceLogger("UILog");
            string startFooterColumn;
            if (showheader == true)
            {
                string dtnw = DateTime.Now.ToString("dd.MM.yyyy HH.mm");
                startFooterColumn = "***" + namestr + " messages start***" + Environment.NewLine + "\tDate: " + dtnw + Environment.NewLine;
                _logUi.Info(startFooterColumn);
            }
            // An empty message writes nothing between header and footer; a null message is not
            // equal to string.Empty and is written as "Error:<>" at the default ERROR level.
            if (userMessage != string.Empty)
            {
                // ERROR, INFO and WARN lines end with a newline, FATAL and TRACEEVENT lines do
                // not, and any other level writes nothing. For example an INFO call with "Saved"
                // writes "INFO:<Saved>" through Info.
                switch (messageType)
                {
                    case TraceLogManager.LoggingLevelsEnum.ERROR:
                        startFooterColumn = "Error:<" + userMessage + ">" + Environment.NewLine;
                        _logUi.Error(startFooterColumn);
                        break;
                    case TraceLogManager.LoggingLevelsEnum.INFO:
                       startFooterColumn = "INFO:<" + userMessage + ">" + Environment.NewLine;
                       _logUi.Info(startFooterColumn);
                       break;
                    case TraceLogManager.LoggingLevelsEnum.WARN:
                        startFooterColumn = "WARN:<" + userMessage + ">" + Environment.NewLine;
                        _logUi.Warn(startFooterColumn);
                        break;
                    case TraceLogManager.LoggingLevelsEnum.FATAL:
                        startFooterColumn = "FATAL:<" + userMessage + ">";
                        _logUi.Fatal(startFooterColumn);
                        break;
                    case TraceLogManager.LoggingLevelsEnum.TRACEEVENT:
                        startFooterColumn = "TRACEEVENT:<" + userMessage + ">";
                        _logUi.TraceEvent(startFooterColumn);
                        break;
                    default:
                        break;
                }
            }
            if (showfooter == true)
            {
                startFooterColumn = "***" + namestr + " messages end***" + Environment.NewLine;
                _logUi.Info(startFooterColumn);
            }
        }
        /// <summary>
        /// Import header and footer only: the header names the import type and file with a start
        /// time in dd.MM.yyyy HH.mm, and the footer adds an end time. With both flags false nothing
        /// is written.
        /// </summary>
        public void Logingformat(string importtype, string filename, bool showheader, bool showfooter)
        {
            string startFooterColumn;
            string starttime;
            string statement;
            if (showheader == true)
            {
                statement = "Commence reading in data";
                starttime = DateTime.Now.ToString("dd.MM.yyyy HH.mm");
                startFooterColumn = "*** Import type = < " + importtype + " import  > ***" + Environment.NewLine + "*** <Filename " + filename + " > *** " + Environment.NewLine + "***" + statement + "***" + Environment.NewLine + "Start :" + starttime + Environment.NewLine;
                _logUi.Info(startFooterColumn);
            }
            if (showfooter == true)
            {
                statement = "End reading in data";
                starttime = DateTime.Now.ToString("dd.MM.yyyy HH.mm");
                startFooterColumn = "End : " + starttime + Environment.NewLine + "***" + statement + "***";
                _logUi.Info(startFooterColumn);
            }
        }
        /// <summary>
        /// Writes four Info lines, a "Summary:" title and the three counts as given; nothing here
        /// ties success and failed to total.
        /// </summary>
        public void Logingformat(int total, int success, int failed)
        {
            _logUi.Info("Summary: ");
            _logUi.Info("Number of transactions: " + total.ToString());
            _logUi.Info("Number of transactions that succeeded: " + success.ToString());
            _logUi.Info("Number of transactions that failed: " + failed.ToString());
        }
    }
}
