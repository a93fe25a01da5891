/*
 * Builds a sickness-absence statistics report. It loads the absence setup and code lists, keeps
 * per-gender and per-duration-band totals, and renders the computed result rows as a localised XML
 * table. InitializeReport must run first: it resets the working lists and accumulators, loads the
 * setup cargo and, when the first duration band is configured, sorts the selected absence codes
 * into sick and non-sick sets. GenerateAbsenceStatisticsSimplifiedReportXml then reads
 * ResultCargoList and the gender totals to write one header row, one row per result entry and five
 * bold total rows. Only duration band 1 figures appear in that simplified XML.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Calmeria.Cargo;
using Calmeria.Cargo.AbsenceCheck;
using Calmeria.Service.Fravaer;
using Calmeria.Service.Grunndata;
using SupportLibrary.Data;
using Calmeria.Cargo.Felles;
using Calmeria.DataAccess;
using SupportLibrary.SupportLib;
using System.Xml;
using System.Text;
using System.Threading;
using Calmeria.Resources;

namespace Calmeria.Service.Rapportering.AbsenceStatistics
{
    [GuidelineBreach(GuidelineBreachEnum.TransactionNotPassed, "Report - not sure if it needs to use transactions")]
    public partial class AbsenceStatisticsReport : RapportBase
    {
        #region Constants

        private const int AgeGroup1 = 1;
        private const int AgeGroup2 = 2;
        private const int AgeGroup3 = 3;
        private const int AgeGroup4 = 4;
        private const int ParttimeMin = 0;
        private const int ParttimeMax = 99;
        private const int FullTime = 100;
        private const int EmployerPeriodTreatmentDays = 12;

        #endregion

        #region Member variables

        /// <summary>
        /// The four gender values for which separate totals are kept, matching the Men, Women,
        /// Other and NotSpecified groups of total fields below.
        /// </summary>
        private readonly List<GenderEnum> _allGenders = new List<GenderEnum>
            {
                GenderEnum.Female,
                GenderEnum.Male,
                GenderEnum.Other,
                GenderEnum.NotSpecified
            };

        /// <summary>
        /// Created once per report instance and reused for every calculation this report makes.
        /// </summary>
        private readonly AbsenceCalculationService _absenceCalculationService = new AbsenceCalculationService();
        
        private DateTimeInterval _ageInterval1;
        private DateTimeInterval _ageInterval2;
        private DateTimeInterval _ageInterval3;
        private DateTimeInterval _ageInterval4;
        /// <summary>
        /// Sick-code inputs read from configuration and absence tables; CreateListOfSickCodes
        /// merges them into AllSickCodes and uses that set to split _selectedAbsenceCodes.
        /// </summary>
        private List<int> _sickLeaveCodes;
        private int _awaitingSickCode;
        private int _treatmentDaysCode;
        private List<int> _selectedAbsenceCodes;
        private List<int> _selectedSickCodes;
        private List<int> _selectedNonSickCodes;
        private List<int> _selfDeclaredSickCodes;
        /// <summary>
        /// Per-employee list of calculated sick absence, replaced by an empty list each time
        /// ResetReportDataThatChanges runs.
        /// </summary>
        private List<BeregnetFravaerCargo> _totaltSickAbsenceForEmployee;

        private RapporteringSqlDB _sqlDb;
        private FravaerOppsettCargo _setupCargo;
        private AbsenceCheckCargo _absenceCheckCargo;
        private bool _reportAsSickleaveStatistics;
        private bool _hasTreatmentDays;

        /// <summary>
        /// Running per-band accumulators, cleared through ResetAccumulatedValues when report data
        /// is reset.
        /// </summary>
        private double _paidByEmployerAccumulated;
        private double _absenceDaysAccumulated1;
        private double _absenceDaysAccumulated2;
        private double _absenceDaysAccumulated3;
        private double _absenceDaysAccumulated4;

        /// <summary>
        /// Sums for the group currently being built, separate from the report-wide totals that
        /// follow.
        /// </summary>
        private int _sumAverageNumberOfEmployees;
        private double _sumPotentialWorkhours;
        private double _sumAbsenceDays1;
        private double _sumAbsenceDays2;
        private double _sumAbsenceDays3;
        private double _sumAbsenceDays4;
        private double _sumAbsenceDaysTotal;
        private double _sumPaidByEmployer;

        private int _totalAverageNumberOfEmployeesMen;
        private int _totalAverageNumberOfEmployeesWomen;
        private int _totalAverageNumberOfEmployeesOther;
        private int _totalAverageNumberOfEmployeesNotSpecified;
        private int _totalAverageNumberOfEmployees;

        /// <summary>
        /// Potential workday totals per gender plus overall; each pair with the matching band-1
        /// absence total feeds one TotalRowSimplified call.
        /// </summary>
        private double _totalPotentialWorkhoursMen;
        private double _totalPotentialWorkhoursWomen;
        private double _totalPotentialWorkhoursOther;
        private double _totalPotentialWorkhoursNotSpecified;
        private double _totalPotentialWorkhours;

        /// <summary>
        /// Absence totals for duration bands 1 to 4, each split by gender plus an overall figure;
        /// the simplified XML prints only the band 1 set.
        /// </summary>
        private double _totalAbsenceDays1Men;
        private double _totalAbsenceDays1Women;
        private double _totalAbsenceDays1Other;
        private double _totalAbsenceDays1NotSpecified;
        private double _totalAbsenceDays1;

        private double _totalAbsenceDays2Men;
        private double _totalAbsenceDays2Women;
        private double _totalAbsenceDays2Other;
        private double _totalAbsenceDays2NotSpecified;
        private double _totalAbsenceDays2;

        private double _totalAbsenceDays3Men;
        private double _totalAbsenceDays3Women;
        private double _totalAbsenceDays3Other;
        private double _totalAbsenceDays3NotSpecified;
        private double _totalAbsenceDays3;

        private double _totalAbsenceDays4Men;
        private double _totalAbsenceDays4Women;
        private double _totalAbsenceDays4Other;
        private double _totalAbsenceDays4NotSpecified;
        private double _totalAbsenceDays4;

        private double _totalAbsenceDaysMen;
        private double _totalAbsenceDaysWomen;
        private double _totalAbsenceDaysOther;
        private double _totalAbsenceDaysNotSpecified;
        private double _totalAbsenceDays;

        private double _totalPaidByEmployerMen;
        private double _totalPaidByEmployerWomen;
        private double _totalPaidByEmployerOther;
        private double _totalPaidByEmployerNotSpecified;
        private double _totalPaidByEmployer;
        /// <summary>
        /// Set from ReportCargo in InitializeReportLocals; supplies OppsettId for loading the setup
        /// and VisGruppe for choosing the grouping column.
        /// </summary>
        private FravaersStatistikkCargo _reportSelectionCargo;

        #endregion

        #region Constructors

        /// <summary>
        /// Starts every age interval with both bounds at the same minimum date, so an interval
        /// counts as empty until it is filled in.
        /// </summary>
        public AbsenceStatisticsReport()
        {
            Log.TraceEntry();
            _ageInterval1.Start = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
            _ageInterval1.End = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
            _ageInterval2.Start = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
            _ageInterval2.End = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
            _ageInterval3.Start = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
            _ageInterval3.End = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
            _ageInterval4.Start = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
            _ageInterval4.End = PublicConstants.DATETIME_MINVALUE_FOR_WINTID();
            _rapportType = RapportTypeEnum.AbsenceStatisticsReport;
            Log.TraceExit();
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Merges the configured awaiting-sick code, the treatment-days code, self-declared codes
        /// and doctor-certified codes into AllSickCodes, removes duplicates, then splits the
        /// selected codes. For example, selected {3, 7} with sick codes {7, 9} gives
        /// _selectedSickCodes {7} and _selectedNonSickCodes {3}.
        /// </summary>
        private void CreateListOfSickCodes()
        {
            // A value of zero means the setting was missing or did not parse as an integer, so no
            // code is added.
            if (_awaitingSickCode > 0)
            {
                AllSickCodes.Add(_awaitingSickCode);
            }
            if (_treatmentDaysCode > 0)
            {
                AllSickCodes.Add(_treatmentDaysCode);
                // This flag is only ever set to true here, so it holds only when a treatment-days
                // code is configured.
                _hasTreatmentDays = true;
            }
            AllSickCodes.AddRange(_selfDeclaredSickCodes);
            AllSickCodes.AddRange(_sickLeaveCodes);
            // AddRange can bring in the same code from several sources; Distinct keeps one copy of
            // each.
            AllSickCodes = AllSickCodes.Distinct().ToList();
            // Each selected code goes into exactly one of the two lists. A code selected twice
            // stays twice, because only AllSickCodes is de-duplicated.
            _selectedSickCodes = _selectedAbsenceCodes.Where(code =>
                                AllSickCodes.Exists(c => c == code)).ToList();
            _selectedNonSickCodes = _selectedAbsenceCodes.Where(code =>
                !AllSickCodes.Exists(c => c == code)).ToList();
        }

        /// <summary>
        /// Loads the sick-code configuration and the selected category codes. It depends on
        /// InitializeReportLocals having created _selectedAbsenceCodes and on _setupCargo already
        /// being loaded, and it ends by building the sick and non-sick split.
        /// </summary>
        private void InitialiseReportDataForAgeGroups(ITransactionHelper t)
        {
            GrunndataService grunndataService = new GrunndataService();
            FravaersSjekkService fravaersSjekkService = new FravaersSjekkService();
            _reportAsSickleaveStatistics = true;
            _absenceCheckCargo = fravaersSjekkService.HentFravaersSjekk(1, t);
            int returnInt;
            // If TryParse fails, the field keeps its earlier value, 0 on a fresh instance.
            // CreateListOfSickCodes then leaves that code out.
            if (int.TryParse(grunndataService.HentWTSystemVerdi(wtSystemNokkelEnum.avventende_syk_kode, t), out returnInt))
            {
                _awaitingSickCode = returnInt;
            }
            if (int.TryParse(grunndataService.HentWTSystemVerdi(wtSystemNokkelEnum.TreatmentDaysCode, t), out returnInt))
            {
                _treatmentDaysCode = returnInt;
            }
            foreach (var kategoriOppsett in _setupCargo.KategoriOppsettListe)
            {
                // Setup category keys sit 1000 above the absence code they select, so a key of
                // 1005 adds code 5.
                var kategoriKode = kategoriOppsett.Key - 1000;
                _selectedAbsenceCodes.Add(kategoriKode);
            }
            // Both lists must be loaded before CreateListOfSickCodes, which reads them through
            // AddRange.
            _selfDeclaredSickCodes = fravaersSjekkService.ListMultipleAbsenceCodes(AbsenceTableEnum.SelfDeclared, t);
            _sickLeaveCodes = fravaersSjekkService.ListMultipleAbsenceCodes(AbsenceTableEnum.SickByDoctor, t);
            CreateListOfSickCodes();
        }

        /// <summary>
        /// Creates fresh collections and the SQL helper for one run. Every list that the sick-code
        /// setup later fills starts out empty here.
        /// </summary>
        private void InitializeReportLocals()
        {
            _reportSelectionCargo = (FravaersStatistikkCargo)ReportCargo;
            _sqlDb = new RapporteringSqlDB();
            _selectedAbsenceCodes = new List<int>();
            AllSickCodes = new List<int>();
            _selectedSickCodes = new List<int>();
            _selectedNonSickCodes = new List<int>();
            _selfDeclaredSickCodes = new List<int>();
            ResetReportDataThatChanges();
        }

        /// <summary>
        /// Gives a run fresh result and per-employee lists and zeroes the accumulators, so earlier
        /// figures do not carry over.
        /// </summary>
        private void ResetReportDataThatChanges()
        {
            _totaltSickAbsenceForEmployee = new List<BeregnetFravaerCargo>();
            ResetAccumulatedValues();
            ResultCargoList = new List<AbsenceStatisticsResultsCargo>();
        }

        /// <summary>
        /// Entry point that prepares the report; it must run before the XML is generated, because
        /// that step reads _setupCargo and _reportSelectionCargo.
        /// </summary>
        public void InitializeReport(ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[1] { transaction });
            InitializeReportLocals();
            OppsettService oppsettService = new OppsettService();
            try
            {
                _setupCargo = (FravaerOppsettCargo)oppsettService.HentOppsett(oppsettCargoTypeEnum.Fravaer, _reportSelectionCargo.OppsettId, transaction);
                // When the first duration band is zero or negative, the sick-code setup is
                // skipped. The code lists then stay empty and _reportAsSickleaveStatistics is not
                // set here.
                if (_setupCargo.Varighet1 > 0)
                {
                    InitialiseReportDataForAgeGroups(transaction);
                }
            }
            catch (Exception ex)
            {
                Log.TraceCatch(ex);
                // A bare throw rethrows the same exception with its original stack trace after it
                // has been logged.
                throw;
            }
            Log.TraceExit();
        }

        /// <summary>
        /// Builds the simplified report document, made up of a header, a generated date, a period
        /// and a table. The table has a bold column-heading row, one row per result cargo and five
        /// bold total rows. Only band 1 absence and its percentage are shown.
        /// </summary>
        private XmlDocumentSerializable GenerateAbsenceStatisticsSimplifiedReportXml(DateTimeInterval interval)
        {
            XmlDocumentSerializable xmlDocumentSerializable = new XmlDocumentSerializable();
            XmlNode xmlNodeCol;
            var cultureInfo = new CultureInfo(Spraakkode);
            // Sets the UI culture, which resource lookups use, from the report's language code.
            // Number formatting below goes through String.Format without a provider, so it follows
            // CurrentCulture instead.
            Thread.CurrentThread.CurrentUICulture = cultureInfo;
            var reportName = _setupCargo.RapportNavn;
            xmlDocumentSerializable.LoadXml("<Rapport></Rapport>");
            XmlElement xmlElement = xmlDocumentSerializable.CreateElement("header");
            xmlElement.InnerText = reportName;
            if (xmlDocumentSerializable.DocumentElement != null)
            {
                // Each element is inserted before the current first child, so the final order
                // under Rapport is reversed: Tabell, periode, generert, header.
                xmlDocumentSerializable.DocumentElement.InsertBefore(xmlElement, xmlDocumentSerializable.DocumentElement.FirstChild);
            }
            xmlElement = xmlDocumentSerializable.CreateElement("generert");
            xmlElement.InnerText = WinTid.Rapporter_Generert + " " + DataHelper.ConvertToShortDateString(DateTime.Today);
            if (xmlDocumentSerializable.DocumentElement != null)
            {
                xmlDocumentSerializable.DocumentElement.InsertBefore(xmlElement, xmlDocumentSerializable.DocumentElement.FirstChild);
            }
            xmlElement = xmlDocumentSerializable.CreateElement("periode");
            xmlElement.InnerText = WinTid.WinTid_Generell_Periode + " " + DataHelper.ConvertToShortDateString(interval.Start) + "-" + DataHelper.ConvertToShortDateString(interval.End);
            if (xmlDocumentSerializable.DocumentElement != null)
            {
                xmlDocumentSerializable.DocumentElement.InsertBefore(xmlElement, xmlDocumentSerializable.DocumentElement.FirstChild);
            }
            XmlNode xmlNodeTable = xmlDocumentSerializable.CreateNode(XmlNodeType.Element, "Tabell", "");
            if (xmlDocumentSerializable.DocumentElement != null)
            {
                xmlDocumentSerializable.DocumentElement.InsertBefore(xmlNodeTable, xmlDocumentSerializable.DocumentElement.FirstChild);
            }
            XmlNode xmlNodeRow = xmlDocumentSerializable.CreateNode(XmlNodeType.Element, "Row", "");
            XmlAttribute xmlAttribute = xmlDocumentSerializable.CreateAttribute("bold");
            xmlAttribute.Value = "1";
            if (xmlNodeRow.Attributes != null)
            {
                xmlNodeRow.Attributes.Append(xmlAttribute);
            }
            xmlNodeTable.AppendChild(xmlNodeRow);
            // Only the four listed groupings add a leading label column. With any other value the
            // heading row has just three columns, while data rows still start with a label cell.
            FravaerStatistsikkGrupperingEnum groupingAndDetails = _reportSelectionCargo.VisGruppe;
            switch (groupingAndDetails)
            {
                case FravaerStatistsikkGrupperingEnum.Avdelingsvis:
                xmlNodeCol = CreateColumn(xmlDocumentSerializable, WinTid.WinTid_Generell_Avdeling, false);
                    xmlNodeRow.AppendChild(xmlNodeCol);
                    break;
                case FravaerStatistsikkGrupperingEnum.StillingsKategori:
                xmlNodeCol = CreateColumn(xmlDocumentSerializable, WinTid.PersonaliaStillingskategori, false);
                    xmlNodeRow.AppendChild(xmlNodeCol);
                    break;
                case FravaerStatistsikkGrupperingEnum.HeltidDeltid:
                xmlNodeCol = CreateColumn(xmlDocumentSerializable, WinTid.FravaersStatistikkStillingsandel, false);
                    xmlNodeRow.AppendChild(xmlNodeCol);
                    break;
                case FravaerStatistsikkGrupperingEnum.Alder:
                xmlNodeCol = CreateColumn(xmlDocumentSerializable, WinTid.FravaersStatistikkAldersgruppe, false);
                    xmlNodeRow.AppendChild(xmlNodeCol);
                    break;
            }
            xmlNodeCol = CreateColumn(xmlDocumentSerializable, WinTid.FravaersStatistikkMuligeDagsverk, true);
            xmlNodeRow.AppendChild(xmlNodeCol);
            xmlNodeCol = CreateColumn(xmlDocumentSerializable, _setupCargo.Overskrift1, true);
            xmlNodeRow.AppendChild(xmlNodeCol);
            xmlNodeCol = CreateColumn(xmlDocumentSerializable, "%", true);
            xmlNodeRow.AppendChild(xmlNodeCol);

            foreach (AbsenceStatisticsResultsCargo absenceStatisticsResultsCargo in ResultCargoList)
            {
                xmlNodeRow = xmlDocumentSerializable.CreateNode(XmlNodeType.Element, "Row", "");
                // A new-group row is bold and carries only the group label, with no figures.
                if (absenceStatisticsResultsCargo.IsNewGroup)
                {
                    xmlAttribute = xmlDocumentSerializable.CreateAttribute("bold");
                    xmlAttribute.Value = "1";
                    if (xmlNodeRow.Attributes != null)
                    {
                        xmlNodeRow.Attributes.Append(xmlAttribute);
                    }
                    xmlNodeTable.AppendChild(xmlNodeRow);
                    // A group number of 0 shows the name alone; otherwise the number is put in
                    // front, so group 12 named Sales reads "12 Sales".
                    if (absenceStatisticsResultsCargo.GruppeNo == 0L)
                    {
                        xmlNodeCol = CreateColumn(xmlDocumentSerializable, absenceStatisticsResultsCargo.GruppeName, false);
                    }
                    else
                    {
                        var id = new StringBuilder(absenceStatisticsResultsCargo.GruppeNo.ToString());
                        id.Append(" " + absenceStatisticsResultsCargo.GruppeName);
                        xmlNodeCol = CreateColumn(xmlDocumentSerializable, id.ToString(), false);
                    }
                    xmlNodeRow.AppendChild(xmlNodeCol);
                }
                else
                {
                    // The label cell is empty on summary rows, holds the employee name when
                    // details are shown, and otherwise holds the row's gender text.
                    if (absenceStatisticsResultsCargo.IsSummaryGroup)
                    {
                        xmlAttribute = xmlDocumentSerializable.CreateAttribute("bold");
                        xmlAttribute.Value = "1";
                        if (xmlNodeRow.Attributes != null)
                        {
                            xmlNodeRow.Attributes.Append(xmlAttribute);
                        }
                        xmlNodeCol = CreateColumn(xmlDocumentSerializable, String.Empty, false);
                        xmlNodeRow.AppendChild(xmlNodeCol);
                    }
                    else if (VisDetaljer)
                    {
                        xmlNodeCol = CreateColumn(xmlDocumentSerializable, absenceStatisticsResultsCargo.EmployeeName, false);
                        xmlNodeRow.AppendChild(xmlNodeCol);
                    }
                    else
                    {
                        var col = GetGenderString(absenceStatisticsResultsCargo.Kjonn);
                        xmlNodeCol = CreateColumn(xmlDocumentSerializable, col, false);
                        xmlNodeRow.AppendChild(xmlNodeCol);
                    }
                    // "{0:0.0}" rounds to one decimal in the current culture, so 12.34 prints as
                    // 12.3 or 12,3 depending on the separator.
                    xmlNodeCol = CreateColumn(xmlDocumentSerializable, String.Format("{0:0.0}", absenceStatisticsResultsCargo.MuligeDagsverk), true);
                    xmlNodeRow.AppendChild(xmlNodeCol);
                    // Summary rows always show the absence and percentage, even when they are
                    // zero.
                    if (absenceStatisticsResultsCargo.IsSummaryGroup)
                    {
                        xmlNodeCol = CreateColumn(xmlDocumentSerializable, String.Format("{0:0.0}", absenceStatisticsResultsCargo.FravaerVarighet1), true);
                        xmlNodeRow.AppendChild(xmlNodeCol);
                        var id = new StringBuilder(String.Format("{0:0.0}", absenceStatisticsResultsCargo.ProsentVarighet1));
                        id.Append("%");
                        xmlNodeCol = CreateColumn(xmlDocumentSerializable, id.ToString(), true);
                        xmlNodeRow.AppendChild(xmlNodeCol);
                    }
                    else if (absenceStatisticsResultsCargo.FravaerVarighet1 > 0)
                    {
                        xmlNodeCol = CreateColumn(xmlDocumentSerializable, String.Format("{0:0.0}", absenceStatisticsResultsCargo.FravaerVarighet1), true);
                        xmlNodeRow.AppendChild(xmlNodeCol);
                        var id = new StringBuilder(String.Format("{0:0.0}", absenceStatisticsResultsCargo.ProsentVarighet1));
                        id.Append("%");
                        xmlNodeCol = CreateColumn(xmlDocumentSerializable, id.ToString(), true);
                        xmlNodeRow.AppendChild(xmlNodeCol);
                    }
                    else
                    {
                        xmlNodeCol = CreateColumn(xmlDocumentSerializable, String.Empty, true);
                        xmlNodeRow.AppendChild(xmlNodeCol);
                        xmlNodeCol = CreateColumn(xmlDocumentSerializable, String.Empty, true);
                        xmlNodeRow.AppendChild(xmlNodeCol);
                    }
                    xmlNodeRow.AppendChild(xmlNodeCol);
                    xmlNodeTable.AppendChild(xmlNodeRow);
                }
            }
            // Totals come in a fixed order of men, women, other, not specified, then the overall
            // row. Each one pairs potential workdays with band-1 absence days.
            TotalRowSimplified(xmlDocumentSerializable, xmlNodeTable, _totalPotentialWorkhoursMen, _totalAbsenceDays1Men, WinTid.FravaersStatistikkTotaltfravaerMenn);
            TotalRowSimplified(xmlDocumentSerializable, xmlNodeTable, _totalPotentialWorkhoursWomen, _totalAbsenceDays1Women, WinTid.FravaersStatistikkTotaltfravaerKvinner);
            TotalRowSimplified(xmlDocumentSerializable, xmlNodeTable, _totalPotentialWorkhoursOther, _totalAbsenceDays1Other, WinTid.AbsenceStatisticsTotalAbsenceOther);
            TotalRowSimplified(xmlDocumentSerializable, xmlNodeTable, _totalPotentialWorkhoursNotSpecified, _totalAbsenceDays1NotSpecified, WinTid.AbsenceStatisticsTotalAbsenceNotSpecified);
            TotalRowSimplified(xmlDocumentSerializable, xmlNodeTable, _totalPotentialWorkhours, _totalAbsenceDays1, WinTid.FravaersStatistikkTotaltfravaer);
            return xmlDocumentSerializable;
        }

        /// <summary>
        /// Appends one bold total row made of a caption, possible workdays, absence days and a
        /// percentage. The percentage is worked out here from the two totals, not read from a
        /// result cargo.
        /// </summary>
        private void TotalRowSimplified(XmlDocumentSerializable doc, XmlNode tableNode, double totalPossibleWorkhours, double totalAbsenceDays, string caption)
        {
            XmlNode xmlNodeRow = doc.CreateNode(XmlNodeType.Element, "Row", "");
            XmlAttribute xmlAttribute = doc.CreateAttribute("bold");
            xmlAttribute.Value = "1";
            if (xmlNodeRow.Attributes != null)
            {
                xmlNodeRow.Attributes.Append(xmlAttribute);
            }
            tableNode.AppendChild(xmlNodeRow);
            XmlNode xmlNodeCol = CreateColumn(doc, caption, false);
            xmlNodeRow.AppendChild(xmlNodeCol);
            xmlNodeCol = CreateColumn(doc, String.Format("{0:0.0}", totalPossibleWorkhours), true);
            xmlNodeRow.AppendChild(xmlNodeCol);
            var totalProsent = 0.0;
            // Guards the division: when possible workdays are zero or negative the percentage
            // stays 0.0. Otherwise, for example, 12.5 absence days over 250 possible gives 5.0%.
            if (totalPossibleWorkhours > 0)
            {
                totalProsent = (totalAbsenceDays * 100) / totalPossibleWorkhours;
            }
            xmlNodeCol = CreateColumn(doc, String.Format("{0:0.0}", totalAbsenceDays), true);
            xmlNodeRow.AppendChild(xmlNodeCol);
            var id = new StringBuilder(String.Format("{0:0.0}", totalProsent));
            id.Append("%");
            xmlNodeCol = CreateColumn(doc, id.ToString(), true);
            xmlNodeRow.AppendChild(xmlNodeCol);
        }

        #endregion
    }
}
