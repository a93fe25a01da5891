/*
 * Builds the inndata report from raw terminal registration lines and returns it as one XML
 * document. HentRapport widens the requested period by a day and loads the lines with the
 * configured card number length. It keeps only lines whose type letter is B, C, F or K, flags the
 * first and last entry of each calendar day, and splits each line into card number, terminal
 * address and registration type text. GenerateIndataReportXML then reads the shared _irrList and
 * writes a bold column header row. For each day it writes a date row, one row per registration and
 * a count row.
 */
using System;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;

using Calmeria.Cargo;
using Calmeria.DataAccess;
using Calmeria.Resources;
using Calmeria.Service.Grunndata;
using SupportLibrary.Data;
using SupportLibrary.Logging;
using ITransactionHelper = SupportLibrary.Data.ITransactionHelper;
using System.Text;
using System.Globalization;
using System.Threading;
using SupportLibrary.SupportLib;
using System.Linq;
using Calmeria.Cargo.Felles;

namespace Calmeria.Service
{
    /// <summary>
    /// Report whose rows come from _irrList, which HentRapport fills and GenerateIndataReportXML
    /// reads, so the two must run in that order on the same instance.
    /// </summary>
    public class IndataReport : RapportBase
    {
        /// <summary>
        /// Fixed position where the card number ends in a registration line; the card number
        /// occupies the last lengde_kort_nr characters before it.
        /// </summary>
        private const int INNDATA_LINJE_LENGTH = 30;
        /// <summary>
        /// Status codes stored on each registration and turned into display text by
        /// ConvertStatusText; negative values are error states.
        /// </summary>
        private const int UBEHANDLET = 0;
        private const int OK = 1;
        private const int TYPE_UKJENT = -4;
        private const int KAN_IKKE_DELES_OPP = -5;
        private const int FEIL_DATO_TID = -6;
        private const int UKJENT_KORTNR = -7;
        private const int IKKE_GODKJENT = -8;
        private const int KAN_IKKE_LAGRE_ANSATT_DATO = -9;
        private const int KAN_IKKE_LAGRE_STEMPLINGER = -10;

        /// <summary>
        /// Filtered registrations in the order ListIndataReport returned them, with day header and
        /// summary flags set by MarkWeekSummary.
        /// </summary>
        private readonly List<IndataReportResultsCargo> _irrList = new List<IndataReportResultsCargo>();

        private static readonly ITraceLog Log = LogHelper.GetTraceLogger(typeof(IndataReport));

        /// <summary>
        /// Loads, filters and annotates registrations, then builds the report; any failure while
        /// loading or parsing is logged and rethrown unchanged.
        /// </summary>
        public override List<XmlDocumentSerializable> HentRapport(ITransactionHelper transaction)
        {
            Log.TraceEntry();
            var nobber = new GrunndataService();
            var rprSql = new RapporteringSqlDB();
            var dataTableIndex = 0;
            SettSpraakkode();
            var irCargo = RapportAssembler.CreateIndataReportCargo(this);
            // The cargo's end is moved one day later before querying, for example an end of 10.03
            // becomes 11.03, while the report's own DateTimeInterval is left as it was.
            TimeSpan timeSpan = TimeSpan.FromDays(1);
            var dt = irCargo.DateTimeInterval.End.Add(timeSpan);
            irCargo.DateTimeInterval = new DateTimeInterval(irCargo.DateTimeInterval.Start, dt, false);
            try
            {
                // The card number length is a system setting stored as text; a non-numeric value
                // makes int.Parse throw, which lands in the catch below.
                var kortnummerAntall = int.Parse(nobber.HentWTSystemVerdi(wtSystemNokkelEnum.lengde_kort_nr, transaction));
                var rutineData = rprSql.ListIndataReport(irCargo, kortnummerAntall, transaction);
                foreach (var irb in rutineData)
                {
                    // The fourth character is the registration type letter; a line shorter than
                    // four characters throws here.
                    var type = irb.Linje.Substring(3, 1);
                    if (type.Equals("B") || type.Equals("C") || type.Equals("F") || type.Equals("K"))
                    {
                        _irrList.Add(irb);
                    }
                }
                // Must run before the loop below, which reads IsDateSummary to close each day's
                // count.
                MarkWeekSummary();
                for (int i = 0; i < _irrList.Count; i++)
                {
                    var irrc = _irrList[i];
                    // With a card length of 5 this takes characters 25 to 29, the five just before
                    // position 30.
                    var temp = irrc.Linje.Substring(INNDATA_LINJE_LENGTH - kortnummerAntall, kortnummerAntall);
                    irrc.KortNummerText = temp;
                    dataTableIndex++;
                    irrc.TerminalAdresse = irrc.Linje.Substring(0, 2);
                    // The type letter and the character after it form the two-letter code, such as
                    // "B1", that ConvertRegistrationTypes maps.
                    temp = irrc.Linje.Substring(3, 2);
                    irrc.StempType = ConvertRegistrationTypes(temp);
                    irrc.StatusText = ConvertStatusText(irrc.Status);

                    // The counter includes every entry of the day, also those without an employee
                    // number that get no data row, and is reset after the day's last entry. Three
                    // entries on one day give CountPerDay 3.
                    if (irrc.IsDateSummary)
                    {
                        irrc.CountPerDay = dataTableIndex;
                        dataTableIndex = 0;
                    }
                }

            }
            catch (Exception ex)
            {
                Log.TraceCatch(ex);
                throw;
            }

            var report = GenerateIndataReportXML(irCargo);
            Log.TraceExit(report);
            return new List<XmlDocumentSerializable> { report };
        }

        /// <summary>
        /// Writes the report XML from _irrList; headings and labels come from WinTid, read after
        /// the thread UI culture is set to the cargo's language code.
        /// </summary>
        private XmlDocumentSerializable GenerateIndataReportXML(RapportCargoBase irCargo)
        {
            Log.TraceEntry(irCargo);
            var report = new XmlDocumentSerializable();
            var informationProvider = new CultureInfo(irCargo.Spraakkode);
            // Set before any WinTid text is read so headings and labels follow the report
            // language; the thread keeps this culture afterwards.
            Thread.CurrentThread.CurrentUICulture = informationProvider;
            var timestamp = new StringBuilder();
            var reportName = WinTid.InDataReport;

            XmlAttribute xAttr;
            // Each element below is inserted before the current first child, so the final order is
            // reversed: Tabell, periode, generert, header.
            report.LoadXml("<Rapport></Rapport>");

            var xTitle = report.CreateElement("header");
            xTitle.InnerText = reportName;
            report.DocumentElement.InsertBefore(xTitle, report.DocumentElement.FirstChild);

            xTitle = report.CreateElement("generert");
            xTitle.InnerText = WinTid.Rapporter_Generert + " " + DataHelper.ConvertToShortDateString(DateTime.Today);
            report.DocumentElement.InsertBefore(xTitle, report.DocumentElement.FirstChild);

            xTitle = report.CreateElement("periode");
            // Shows the report's own period, not the cargo interval widened by a day in
            // HentRapport.
            xTitle.InnerText = WinTid.WinTid_Generell_Periode + " " + DataHelper.ConvertToShortDateString(DateTimeInterval.Start) + "-" + DataHelper.ConvertToShortDateString(DateTimeInterval.End);
            report.DocumentElement.InsertBefore(xTitle, report.DocumentElement.FirstChild);

            var temp = report.CreateNode(XmlNodeType.Element, "Tabell", "");
            report.DocumentElement.InsertBefore(temp, report.DocumentElement.FirstChild);

            // Bold header row with nine columns, in the same order as the cells of each data row
            // below.
            var rad = report.CreateNode(XmlNodeType.Element, "Row", "");
            xAttr = report.CreateAttribute("bold");
            xAttr.Value = "1";
            rad.Attributes.Append(xAttr);
            temp.AppendChild(rad);

            var kolonne = CreateColumn(report, WinTid.IndataReportHeaderRegDateTime, false);
            rad.AppendChild(kolonne);

            kolonne = CreateColumn(report, WinTid.WinTid_Generell_Ansattnr, false);
            rad.AppendChild(kolonne);

            kolonne = CreateColumn(report, WinTid.WinTid_Generell_Navn, false);
            rad.AppendChild(kolonne);

            kolonne = CreateColumn(report, WinTid.IndataReportHeaderRegType, false);
            rad.AppendChild(kolonne);

            kolonne = CreateColumn(report, WinTid.WinTid_Generell_Status, false);
            rad.AppendChild(kolonne);

            kolonne = CreateColumn(report, WinTid.PersonaliaKortnummer, false);
            rad.AppendChild(kolonne);

            kolonne = CreateColumn(report, WinTid.IndataReportHeaderTermAddress, false);
            rad.AppendChild(kolonne);

            kolonne = CreateColumn(report, WinTid.IndataReportHeaderCollectedDateTime, false);
            rad.AppendChild(kolonne);

            kolonne = CreateColumn(report, WinTid.IndataReportHeaderRegistration, false);
            rad.AppendChild(kolonne);

            // One entry can produce up to three rows: a bold date row if it starts a day, a data
            // row if it has an employee, and a bold count row if it ends the day.
            for (int i = 0; i < _irrList.Count; i++)
            {
                var irrc = _irrList[i];
                if (irrc.IsDateHeader)
                {
                    rad = report.CreateNode(XmlNodeType.Element, "Row", "");
                    xAttr = report.CreateAttribute("bold");
                    xAttr.Value = "1";
                    rad.Attributes.Append(xAttr);
                    temp.AppendChild(rad);

                    kolonne = CreateColumn(report, DataHelper.ConvertToShortDateString(irrc.StempDatotid), false);
                    rad.AppendChild(kolonne);
                }

                // Entries with no positive employee number produce no data row but are still
                // counted in the day's total.
                if (irrc.EmployeeNo > 0)
                {
                    rad = report.CreateNode(XmlNodeType.Element, "Row", "");
                    temp.AppendChild(rad);

                    var registrationTime = DataHelper.ConvertToShortTimeString(irrc.StempDatotid);
                    kolonne = CreateColumn(report, registrationTime, false);
                    rad.AppendChild(kolonne);

                    kolonne = CreateColumn(report, irrc.EmployeeNo.ToString(), false);
                    rad.AppendChild(kolonne);

                    kolonne = CreateColumn(report, irrc.EmployeeName, false);
                    rad.AppendChild(kolonne);
                    kolonne = CreateColumn(report, irrc.StempType, false);
                    rad.AppendChild(kolonne);

                    kolonne = CreateColumn(report, irrc.StatusText, false);
                    rad.AppendChild(kolonne);

                    kolonne = CreateColumn(report, irrc.KortNummerText, false);
                    rad.AppendChild(kolonne);

                    kolonne = CreateColumn(report, irrc.TerminalAdresse, false);
                    rad.AppendChild(kolonne);

                    // The collected time column joins date and time of Dato; the builder is
                    // emptied after the row so the next row starts fresh.
                    timestamp.Append(DataHelper.ConvertToShortDateString(irrc.Dato));
                    timestamp.Append(" ");
                    timestamp.Append(DataHelper.ConvertToShortTimeString(irrc.Dato));
                    kolonne = CreateColumn(report, timestamp.ToString(), false);
                    rad.AppendChild(kolonne);

                    kolonne = CreateColumn(report, irrc.Linje, false);
                    rad.AppendChild(kolonne);
                    timestamp.Remove(0, timestamp.Length);
                }

                if (irrc.IsDateSummary)
                {
                    rad = report.CreateNode(XmlNodeType.Element, "Row", "");
                    xAttr = report.CreateAttribute("bold");
                    xAttr.Value = "1";
                    rad.Attributes.Append(xAttr);
                    temp.AppendChild(rad);

                    kolonne = CreateColumn(report, WinTid.IndataReportDateSummaryText, false);
                    rad.AppendChild(kolonne);

                    kolonne = CreateColumn(report, DataHelper.ConvertToShortDateString(irrc.StempDatotid) + ":", false);
                    rad.AppendChild(kolonne);

                    kolonne = CreateColumn(report, irrc.CountPerDay.ToString(), false);
                    rad.AppendChild(kolonne);
                }
            }
            Log.TraceExit(report);
            return report;
        }

        /// <summary>
        /// Wraps text in a Columns element with a verdi child; when rightJustified is true the
        /// Columns element gets numeric="1". Every call in this report passes false.
        /// </summary>
        private static XmlNode CreateColumn(XmlDocument doc, string text, bool rightJustified)
        {
            Log.TraceEntry(doc, text, rightJustified);
            var kolonne = doc.CreateElement("Columns");

            var verdi = doc.CreateElement("verdi");
            if (rightJustified)
            {
                XmlAttribute xAttr = doc.CreateAttribute("numeric");
                xAttr.Value = "1";
                kolonne.Attributes.Append(xAttr);
            }
            verdi.InnerText = text;

            kolonne.AppendChild(verdi);
            Log.TraceExit(kolonne);
            return kolonne;
        }

        /// <summary>
        /// Marks day boundaries by comparing each entry's calendar day with the one before it. For
        /// days D1, D1, D2 entry 0 becomes a header, entry 1 a summary, and entry 2 both. A day is
        /// only one group when its entries are next to each other in the list. An empty list is
        /// left untouched.
        /// </summary>
        private void MarkWeekSummary()
        {
            // A single entry is both the first and the last of its day.
            if (_irrList.Count == 1)
            {
                _irrList[0].IsDateHeader = true;
                _irrList[0].IsDateSummary = true;
            }
            else if (_irrList.Count > 1)
            {
                _irrList[0].IsDateHeader = true;
                for (var i = 1; i < _irrList.Count; i++)
                {
                    var currentDateYear = _irrList[i].StempDatotid.Year;
                    var currentDateMonth = _irrList[i].StempDatotid.Month;
                    var currentDateDay = _irrList[i].StempDatotid.Day;
                    // Only year, month and day are kept, so two times on the same date compare
                    // equal.
                    var currentDate = new DateTime(currentDateYear, currentDateMonth, currentDateDay);

                    var lastDateYear = _irrList[i - 1].StempDatotid.Year;
                    var lastDateMonth = _irrList[i - 1].StempDatotid.Month;
                    var lastDateDay = _irrList[i - 1].StempDatotid.Day;
                    var lastDate = new DateTime(lastDateYear, lastDateMonth, lastDateDay);

                    if (currentDate != lastDate)
                    {
                        _irrList[i].IsDateHeader = true;
                        _irrList[i - 1].IsDateSummary = true;
                    }
                }
                // The last entry always closes its day, since no later entry exists to mark it.
                _irrList[_irrList.Count - 1].IsDateSummary = true;
            }
        }

        /// <summary>
        /// Maps a status code to its localized text; any code not listed gives an empty string.
        /// </summary>
        private string ConvertStatusText(int status)
        {
            string text;
            switch (status)
            {
                case UBEHANDLET:
                    {
                        text = WinTid.RegStatusNotProcessed;
                        break;
                    }
                case OK:
                    {
                        text = WinTid.WinTid_Generell_Ok;
                        break;
                    }
                case TYPE_UKJENT:
                    {
                        text = WinTid.RegStatusUnknown;
                        break;
                    }
                case KAN_IKKE_DELES_OPP:
                    {
                        text = WinTid.RegStatusUnableToSplit;
                        break;
                    }
                case FEIL_DATO_TID:
                    {
                        text = WinTid.RegStatusDateTimeErrorMissing;
                        break;
                    }
                case UKJENT_KORTNR:
                    {
                        text = WinTid.RegStatusUnknownCardNo;
                        break;
                    }
                case IKKE_GODKJENT:
                    {
                        text = WinTid.RegStatusNotApproved;
                        break;
                    }
                case KAN_IKKE_LAGRE_ANSATT_DATO:
                    {
                        text = WinTid.RegStatusUpdateAnsattDatoFailed;
                        break;
                    }
                case KAN_IKKE_LAGRE_STEMPLINGER:
                    {
                        text = WinTid.RegStatusUpdateStemplingerFailed;
                        break;
                    }
                default:
                    {
                        text = string.Empty;
                        break;
                    }
            }

            return text;
        }

        /// <summary>
        /// Maps a two-letter registration code to localized text; codes not listed, including any
        /// starting with C, give an empty string.
        /// </summary>
        private string ConvertRegistrationTypes(string regType)
        {
            string text;
            switch (regType)
            {
                case "B1":
                    {
                        text = WinTid.WinTid_Generell_Inn;
                        break;
                    }
                case "B2":
                    {
                        text = WinTid.WinTid_Generell_Ut;
                        break;
                    }
                case "B3":
                    {
                        text = WinTid.RegtypeFullDayAbsence;
                        break;
                    }
                case "B4":
                    {
                        text = WinTid.MinTid_Registrering_btnFravaerInn;
                        break;
                    }
                case "B5":
                    {
                        text = WinTid.MinTid_Registrering_btnFravaerUt;
                        break;
                    }
                case "B6":
                    {
                        text = WinTid.Overtid;
                        break;
                    }
                case "B0":
                    {
                        // The balance code is shown as the balance label followed by a question
                        // mark.
                        text = WinTid.Saldo + "?";
                        break;
                    }
                case "FE":
                    {
                        text = WinTid.MinTid_Registrering_btnByttJobb;
                        break;
                    }
                case "FA":
                    {
                        text = WinTid.RegtypeStartJob;
                        break;
                    }
                case "KS":
                    {
                        text = WinTid.MinTid_Registrering_btnByttKSted;
                        break;
                    }
                default:
                    {
                        text = string.Empty;
                        break;
                    }
            }
            return text;
        }
    }
}
