/*
 * Computes quarterly absence statistics per gender from employees' absence periods and daily
 * results, and renders them as an XML report table. HentRapport first builds _reportCargo through
 * RapportAssembler, then calls CalculateSsbReport and GenerateSsbReportXml. Both of those read
 * _reportCargo, so it must be set before they run. For each distinct employee, the code resolves
 * the self-declaration rule (the employee's own, or the company's when the employee uses
 * Standard). It then fetches the employee's absence periods, clips each to the report interval and
 * sums the daily results into days and hours. When the report's absence type is
 * InkluderendeArbeidsliv, every table cell is paired with a second cell holding the subset that
 * falls in the one-to-three-day range.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Xml;
using Calmeria.Cargo.Sikkerhet;
using Calmeria.Service.AbsenceCheck;
using Calmeria.Service.Ansatt;
using Calmeria.Service.Grunndata;
using SupportLibrary.Data;
using SupportLibrary.Logging;
using SupportLibrary.SupportLib;
using Calmeria.Cargo;
using Calmeria.Cargo.Ansatt;
using Calmeria.Cargo.Felles;
using Calmeria.DataAccess;
using Calmeria.Resources;

namespace Calmeria.Service.Rapportering {
    /// <summary>
    /// Builds the quarterly sick-leave table by gender. When the absence type is
    /// InkluderendeArbeidsliv, every figure also gets a second value covering only absences of
    /// one to three days.
    /// </summary>
    [Serializable]
    [GuidelineBreach(GuidelineBreachEnum.TransactionNotPassed, "Report - not sure if we need transactions")]
    public class AbsenceStatisticsSSBReport : RapportBase {
        private static readonly ITraceLog Log = LogHelper.GetTraceLogger(typeof (AbsenceStatisticsSSBReport));

        /// <summary>
        /// Created once in the constructor and used in CalculateSsbReport to look up the company
        /// rule for employees whose own rule is Standard.
        /// </summary>
        private readonly FirmaService _firmaService;
        private readonly GrunndataService _grunndataService;
        /// <summary>
        /// Holds the number of entries in the report's employee list, counted before the duplicates
        /// by employee id are removed, so an employee with several assignments adds more than one.
        /// </summary>
        private int _noEmployees;
        private readonly ResultatService _resultService;
        /// <summary>
        /// Null until HentRapport assigns it; every column helper and both calculation methods read
        /// the report language, interval, absence type and category codes from it.
        /// </summary>
        private AbsenceStatisticsSSBReportCargo _reportCargo;

        /// <summary>
        /// Doubles are printed with one decimal, so 12.46 prints as "12.5". The separator follows
        /// the thread's CurrentCulture, because only the UI culture is switched in
        /// GenerateSsbReportXml, while integers are printed with the invariant culture.
        /// </summary>
        private const string DoubleFormat = "0.0";
        /// <summary>
        /// Daily results below this value add no hours at all; 3.75 is half of FullTimeWorkHours,
        /// so a result of 3.7 is skipped and 3.75 counts.
        /// </summary>
        private const double MinValueForResult = 3.75;
        /// <summary>
        /// Added once per qualifying day for employees in a 100 % position, and used at the end as
        /// the divisor that turns summed hours into full-time days.
        /// </summary>
        private const double FullTimeWorkHours = 7.5;
        /// <summary>
        /// Together with the minimum below, this forms the inclusive range 1 to 3 used for every
        /// "13" subset.
        /// </summary>
        private const int MaxDurationSelfDeclaredIncident = 3;
        private const int MinDurationSelfDeclaredIncident = 1;

        /// <summary>
        /// Only sets the report type and creates the services; _reportCargo stays null until
        /// HentRapport runs.
        /// </summary>
        public AbsenceStatisticsSSBReport() {
            Log.TraceEntry();
            _rapportType = RapportTypeEnum.AbsenceStatisticsSSBReport;
            _firmaService = new FirmaService();
            _grunndataService = new GrunndataService();
            _resultService = new ResultatService();
            Log.TraceExit();
        }

        public int NoEmployees {
            get { return _noEmployees; }
            set { _noEmployees = value; }
        }

        /// <summary>
        /// The order of steps matters: the cargo must exist before the calculation, and the
        /// calculation result feeds the XML. The result is always a list holding exactly one
        /// document.
        /// </summary>
        public override List<XmlDocumentSerializable> HentRapport(ITransactionHelper transaction) {
            Log.TraceEntry();
            this._reportCargo = RapportAssembler.CreateAbsenceCodesSSBReportCargo(this);

            SSBReportCargo resultCargo = this.CalculateSsbReport(transaction);

            var resultDoc = this.GenerateSsbReportXml(resultCargo);

            Log.TraceExit(resultDoc);
            return new List<XmlDocumentSerializable> { resultDoc };
        }

        /// <summary>
        /// Switches the current thread's UI culture to the report language so the WinTid resource
        /// captions come out localized; the switch is not undone when the method returns.
        /// CultureInfo throws if Spraakkode is not a known culture name.
        /// </summary>
        private XmlDocumentSerializable GenerateSsbReportXml(SSBReportCargo resultCargo) {
            Log.TraceEntry(resultCargo);

            var doc = new XmlDocumentSerializable();
            var culture = new CultureInfo(_reportCargo.Spraakkode);
            Thread.CurrentThread.CurrentUICulture = culture;

            //Lag rapportstruktur
            doc.LoadXml("<Rapport></Rapport>");

            //Tittel
            XmlElement rapportTittel = doc.CreateElement("header");
            rapportTittel.InnerText = WinTid.SSBReportHeader;
            // Each header element is inserted before the current first child, so the final order
            // is the reverse of creation: Tabell, aar, kvartal, periode, generert, header.
            if (doc.DocumentElement != null) {
                doc.DocumentElement.InsertBefore(rapportTittel, doc.DocumentElement.FirstChild);
            }

            //Genereringsdato
            rapportTittel = doc.CreateElement("generert");
            rapportTittel.InnerText = WinTid.Rapporter_Generert + " " +
                                      DataHelper.ConvertToShortDateString(DateTime.Today);
            if (doc.DocumentElement != null) {
                doc.DocumentElement.InsertBefore(rapportTittel, doc.DocumentElement.FirstChild);
            }

            //Periode
            rapportTittel = doc.CreateElement("periode");
            rapportTittel.InnerText = WinTid.WinTid_Generell_Periode + " " +
                                      DataHelper.ConvertToShortDateString(_reportCargo.DateTimeInterval.Start) +
                                      "-" +
                                      DataHelper.ConvertToShortDateString(_reportCargo.DateTimeInterval.End);
            if (doc.DocumentElement != null) {
                doc.DocumentElement.InsertBefore(rapportTittel, doc.DocumentElement.FirstChild);
            }

            //Quarter
            rapportTittel = doc.CreateElement("kvartal");
            rapportTittel.InnerText = WinTid.SSBReportQuarter + " " + _reportCargo.Quarter;
            if (doc.DocumentElement != null) {
                doc.DocumentElement.InsertBefore(rapportTittel, doc.DocumentElement.FirstChild);
            }

            //Year
            rapportTittel = doc.CreateElement("aar");
            rapportTittel.InnerText = WinTid.Aar + ": " + _reportCargo.Year;
            if (doc.DocumentElement != null) {
                doc.DocumentElement.InsertBefore(rapportTittel, doc.DocumentElement.FirstChild);
            }

            XmlNode tableNode = doc.CreateNode(XmlNodeType.Element, "Tabell", "");
            if (doc.DocumentElement != null) {
                doc.DocumentElement.InsertBefore(tableNode, doc.DocumentElement.FirstChild);
            }

            // Header rows

            XmlNode rowNode = doc.CreateNode(XmlNodeType.Element, "Row", "");
            // Only this first header row gets bold="1"; the optional second header row and the
            // data rows carry no row attribute.
            XmlAttribute attr;
            attr = doc.CreateAttribute("bold");
            attr.Value = "1";

            if (rowNode.Attributes != null) {
                rowNode.Attributes.Append(attr);
            }

            tableNode.AppendChild(rowNode);

            // The empty first cell sits above the column of row labels, so the captions line up
            // with the value cells.
            XmlNode headerNode = LagKolonne(doc, string.Empty, false);
            rowNode.AppendChild(headerNode);

            // Column order is women, men, other, not specified, total, and every data row below
            // follows the same order. In InkluderendeArbeidsliv mode, each caption is followed by
            // a blank cell so it spans the two sub-columns.
            CreateColumnHeader(doc, rowNode, WinTid.SSBReportWomen);
            CreateColumnHeader(doc, rowNode, WinTid.SSBReportMen);
            CreateColumnHeader(doc, rowNode, WinTid.Other);
            CreateColumnHeader(doc, rowNode, WinTid.NotSpecified);
            CreateColumnHeader(doc, rowNode, WinTid.MinTid_AkkumulerteResultater_Totalt);

            // The second header row appears only in InkluderendeArbeidsliv mode. It starts with an
            // empty label cell, followed by Total and one-to-three-day sub-captions added by
            // CreateColumnTotalHeader.
            if (_reportCargo.AbsenceType == EgenmeldingsTypeEnum.InkluderendeArbeidsliv) {
                rowNode = doc.CreateNode(XmlNodeType.Element, "Row", "");
                tableNode.AppendChild(rowNode);
                headerNode = LagKolonne(doc, string.Empty, false);
                rowNode.AppendChild(headerNode);

                CreateColumnTotalHeader(doc, rowNode);
                CreateColumnTotalHeader(doc, rowNode);
                CreateColumnTotalHeader(doc, rowNode);
                CreateColumnTotalHeader(doc, rowNode);
            }

            // The employee row counts each matching employee once per gender. The paired value
            // counts employees who had at least one period whose summed days fell in the 1 to 3
            // range.
            rowNode = doc.CreateNode(XmlNodeType.Element, "Row", "");
            tableNode.AppendChild(rowNode);

            headerNode = LagKolonne(doc, WinTid.SSBReportNoEmployeesAbsent, false);
            rowNode.AppendChild(headerNode);

            CreateColumnInt(doc, rowNode, resultCargo.NumEmployeesWomen, resultCargo.NumEmployeesWomen13);
            CreateColumnInt(doc, rowNode, resultCargo.NumEmployeesMen, resultCargo.NumEmployeesMen13);
            CreateColumnInt(doc, rowNode, resultCargo.NumEmployeesOther, resultCargo.NumEmployeesOther13);
            CreateColumnInt(doc, rowNode, resultCargo.NumEmployeesNotSpecified, resultCargo.NumEmployeesNotSpecified13);
            CreateColumnInt(doc, rowNode, resultCargo.NumEmployeesTotal, resultCargo.NumEmployeesTotal13);

            // Occurrences count absence periods, not days: an employee with three periods adds
            // three.
            rowNode = doc.CreateNode(XmlNodeType.Element, "Row", "");
            tableNode.AppendChild(rowNode);
            headerNode = LagKolonne(doc, WinTid.SSBReportNoOccurrences, false);
            rowNode.AppendChild(headerNode);

            CreateColumnInt(doc, rowNode, resultCargo.NumOccurrencesWomen, resultCargo.NumOccurrencesWomen13);
            CreateColumnInt(doc, rowNode, resultCargo.NumOccurrencesMen, resultCargo.NumOccurrencesMen13);
            CreateColumnInt(doc, rowNode, resultCargo.NumOccurrencesOther, resultCargo.NumOccurrencesOther13);
            CreateColumnInt(doc, rowNode, resultCargo.NumOccurrencesNotSpecified,
                resultCargo.NumOccurrencesNotSpecified13);
            CreateColumnInt(doc, rowNode, resultCargo.NumOccurrencesTotal, resultCargo.NumOccurrencesTotal13);

            rowNode = doc.CreateNode(XmlNodeType.Element, "Row", "");
            tableNode.AppendChild(rowNode);
            // Days are the sums, in day units, of the daily results found for each clipped period,
            // printed with one decimal.
            headerNode = LagKolonne(doc, WinTid.SSBReportNoDays, false);
            rowNode.AppendChild(headerNode);

            CreateColumnDouble(doc, rowNode, resultCargo.NumAbsenceDaysWomen, resultCargo.NumAbsenceDaysWomen13);
            CreateColumnDouble(doc, rowNode, resultCargo.NumAbsenceDaysMen, resultCargo.NumAbsenceDaysMen13);
            CreateColumnDouble(doc, rowNode, resultCargo.NumAbsenceDaysOther, resultCargo.NumAbsenceDaysOther13);
            CreateColumnDouble(doc, rowNode, resultCargo.NumAbsenceDaysNotSpecified,
                resultCargo.NumAbsenceDaysNotSpecified13);
            CreateColumnDouble(doc, rowNode, resultCargo.NumAbsenceDaysTotal, resultCargo.NumAbsenceDaysTotal13);


            rowNode = doc.CreateNode(XmlNodeType.Element, "Row", "");
            tableNode.AppendChild(rowNode);
            // CalculateSsbReport puts hours already divided by FullTimeWorkHours into the cargo's
            // final group of values, so this row shows full-time-equivalent days rather than raw
            // hours.
            headerNode = LagKolonne(doc, WinTid.SSBReportNoDaysCalc, false);
            rowNode.AppendChild(headerNode);

            CreateColumnDouble(doc, rowNode, resultCargo.NumHoursWomen, resultCargo.NumHoursWomen13);
            CreateColumnDouble(doc, rowNode, resultCargo.NumHoursMen, resultCargo.NumHoursMen13);
            CreateColumnDouble(doc, rowNode, resultCargo.NumHoursOther, resultCargo.NumHoursOther13);
            CreateColumnDouble(doc, rowNode, resultCargo.NumHoursNotSpecified, resultCargo.NumHoursNotSpecified13);
            CreateColumnDouble(doc, rowNode, resultCargo.NumHoursTotal, resultCargo.NumHoursTotal13);

            Log.TraceExit(doc);
            return doc;
        }

        /// <summary>
        /// The caption cell is bold. In InkluderendeArbeidsliv mode, a non-bold empty cell is added
        /// after it so the header width matches the two value cells per group in the data rows.
        /// </summary>
        private void CreateColumnHeader(XmlDocumentSerializable doc, XmlNode resultNode, string caption) {
            XmlNode kolonne;
            kolonne = LagKolonne(doc, caption, true);
            resultNode.AppendChild(kolonne);
            if (_reportCargo.AbsenceType == EgenmeldingsTypeEnum.InkluderendeArbeidsliv) {
                kolonne = LagKolonne(doc, string.Empty, false);
                resultNode.AppendChild(kolonne);
            }
        }

        /// <summary>
        /// When the absence type is not InkluderendeArbeidsliv, absence13 is ignored and only one
        /// cell is added, keeping the row as wide as the header.
        /// </summary>
        private void CreateColumnInt(XmlDocumentSerializable doc, XmlNode resultNode, int total, int absence13) {
            XmlNode kolonne;
            kolonne = LagKolonne(doc, total.ToString(CultureInfo.InvariantCulture), true);
            resultNode.AppendChild(kolonne);
            if (_reportCargo.AbsenceType == EgenmeldingsTypeEnum.InkluderendeArbeidsliv) {
                kolonne = LagKolonne(doc, absence13.ToString(CultureInfo.InvariantCulture), true);
                resultNode.AppendChild(kolonne);
            }
        }

        /// <summary>
        /// Both values use DoubleFormat, so they are rounded to one decimal in the thread's current
        /// culture; the second cell appears only in InkluderendeArbeidsliv mode.
        /// </summary>
        private void CreateColumnDouble(XmlDocumentSerializable doc, XmlNode resultNode, double total, double absence13) {
            XmlNode kolonne;
            kolonne = LagKolonne(doc, total.ToString(DoubleFormat), true);
            resultNode.AppendChild(kolonne);
            if (_reportCargo.AbsenceType == EgenmeldingsTypeEnum.InkluderendeArbeidsliv) {
                kolonne = LagKolonne(doc, absence13.ToString(DoubleFormat), true);
                resultNode.AppendChild(kolonne);
            }
        }

        /// <summary>
        /// Adds a pair of bold sub-captions, one over the total value and one over the
        /// one-to-three-day value of a column group.
        /// </summary>
        private void CreateColumnTotalHeader(XmlDocumentSerializable doc, XmlNode resultNode) {
            XmlNode kolonne;
            kolonne = LagKolonne(doc, WinTid.SSBReportTotal, true);
            resultNode.AppendChild(kolonne);
            kolonne = LagKolonne(doc, WinTid.SSBReportAbsence13, true);
            resultNode.AppendChild(kolonne);
        }

        /// <summary>
        /// Inclusive at both ends: 0.5 and 3.5 give false, while 1.0, 2.5 and 3.0 give true. The
        /// check is used both on summed result days and on a period's calendar length.
        /// </summary>
        private bool DaysAreWithinRangeOfSelfDeclaredSick(double numberOfAbsenceDays) {
            return (numberOfAbsenceDays >= MinDurationSelfDeclaredIncident) &&
                   (numberOfAbsenceDays <= MaxDurationSelfDeclaredIncident);
        }

        /// <summary>
        /// Sums per-gender counts, days and hours over all distinct employees into local counters,
        /// then derives totals and full-time days and packs everything into one SSBReportCargo. The
        /// report interval, category codes and absence type all come from _reportCargo, which must
        /// already be set.
        /// </summary>
        private SSBReportCargo CalculateSsbReport(ITransactionHelper transaction) {
            Log.TraceEntry(transaction);

            var employeeService = new EmployeeService();

            var numEmployeesWomen = 0;
            int numEmployeesWomen13 = 0;
            var numEmployeesMen = 0;
            int numEmployeesMen13 = 0;
            var numEmployeesOther = 0;
            int numEmployeesOther13 = 0;
            var numEmployeesNotSpecified = 0;
            int numEmployeesNotSpecified13 = 0;
            int numEmployeesTotal;
            int numEmployeesTotal13;
            var numOccurrencesWomen = 0;
            int numOccurrencesWomen13 = 0;
            var numOccurrencesMen = 0;
            int numOccurrencesMen13 = 0;
            var numOccurrencesOther = 0;
            int numOccurrencesOther13 = 0;
            var numOccurrencesNotSpecified = 0;
            int numOccurrencesNotSpecified13 = 0;
            int numOccurrencesTotal;
            int numOccurrencesTotal13;
            double numAbsenceDaysWomen = 0;
            double numAbsenceDaysWomen13 = 0;
            double numAbsenceDaysMen = 0;
            double numAbsenceDaysMen13 = 0;
            double numAbsenceDaysOther = 0;
            double numAbsenceDaysOther13 = 0;
            double numAbsenceDaysNotSpecified = 0;
            double numAbsenceDaysNotSpecified13 = 0;
            double numAbsenceDaysTotal;
            double numAbsenceDaysTotal13;
            double hoursFemale = 0;
            double numHoursWomen13 = 0;
            double hoursMen = 0;
            double numHoursMen13 = 0;
            double hoursOther = 0;
            double numHoursOther13 = 0;
            double hoursNotSpecified = 0;
            double numHoursNotSpecified13 = 0;
            double numHoursTotal;
            double numHoursTotal13;

            var dao = new RapporteringSqlDB();

            // Set from the full list before de-duplication, so it can exceed the number of
            // employees processed by the loop below.
            this.NoEmployees = this._reportCargo.EmployeeList.Count;

            // DistinctBy keeps the first entry for each EmployeeId. That entry's Company is the
            // one used for the company rule lookup, and the employee's data is then read across
            // all of its positions.
            foreach (KeyValuePair<long, EmployeeAssignmentCargo> employeeAssignment in
                _reportCargo.EmployeeList.DistinctBy(c => c.Value.EmployeeId)) {

                // These flags are reset per employee. They make the one-to-three-day employee
                // count rise at most once per employee, even when several of that employee's
                // periods qualify.
                bool createTotalOccurrenceMen = false;
                bool createTotalOccurrenceWomen = false;
                bool createTotalOccurrenceOther = false;
                bool createTotalOccurrenceNotSpecified = false;

                var empAssignment = employeeAssignment.Value;
                var emp = employeeService.GetEmployee(empAssignment.EmployeeId, false);

                // For each employee we should check whether he is within absence rule or not.
                // If OK, include as absence employee, with gender etc.
                // Loop through all absence periods and return all daily results within the
                // absence limit.
                // Loop through the daily results to calculate hours and absence days.
                EgenmeldingsTypeEnum selfDeclaredRule;
                // Standard means the employee defers to the company setting, so the company's
                // EgenRegel is fetched for each such employee. Any other value is taken from the
                // employee directly.
                if ((EgenmeldingsTypeEnum)emp.SelfDeclaredRule == EgenmeldingsTypeEnum.Standard) {
                    selfDeclaredRule =
                        (EgenmeldingsTypeEnum)
                            this._firmaService.HentFirma(
                                employeeAssignment.Value.Company).EgenRegel;
                }
                else {
                    selfDeclaredRule = (EgenmeldingsTypeEnum)emp.SelfDeclaredRule;
                }

                // Any gender value other than Male, Female or Other falls into the default
                // branches, and these are reported in the not-specified column.
                GenderEnum gender = emp.Gender;
                // Absence rows for all of the employee's positions are turned into intervals and
                // passed, together with the report interval, to the helper that returns the
                // periods used for every count below.
                IEnumerable<DateTimeInterval> employeeAbsencePeriods = AbsenceCheckHelper.ListAbsencePeriodsWithinLimits(
                    dao.AbsenceForSSBReport(this._reportCargo, emp.AllPositionIds, transaction)
                        .Select(x => new DateTimeInterval(x.FravaerFraDato, x.FravaerTilDato, false)),
                        this._reportCargo.DateTimeInterval);

                // Like the employee counts, days and hours below, occurrences only include
                // employees whose rule matches the report's absence type.
                var occurrences = selfDeclaredRule == this._reportCargo.AbsenceType ? employeeAbsencePeriods.Count() : 0;
                // Periods are added to the occurrence counters for every employee, but the count
                // is zero unless the employee's resolved rule equals the report's absence type.
                switch (gender) {
                    case GenderEnum.Male:
                        numOccurrencesMen += occurrences;
                        break;
                    case GenderEnum.Female:
                        numOccurrencesWomen += occurrences;
                        break;
                    case GenderEnum.Other:
                        numOccurrencesOther += occurrences;
                        break;
                    default:
                        numOccurrencesNotSpecified += occurrences;
                        break;
                }

                // An employee counts as absent once they have any period and their rule matches.
                // This holds even if none of their periods later yields daily results, so the
                // employee count can include people with zero days.
                if (employeeAbsencePeriods.Count() > 0 && selfDeclaredRule == this._reportCargo.AbsenceType) {
                    switch (gender) {
                        case GenderEnum.Male:
                            numEmployeesMen++;
                            break;
                        case GenderEnum.Female:
                            numEmployeesWomen++;
                            break;
                        case GenderEnum.Other:
                            numEmployeesOther++;
                            break;
                        default:
                            numEmployeesNotSpecified++;
                            break;
                    }

                    foreach (DateTimeInterval employeeAbsencePeriod in employeeAbsencePeriods) {
                        // A new interval is built and clipped to the report interval before
                        // querying daily results. For example, a period from 28 March to 3 April
                        // in a report starting 1 April is queried from 1 to 3 April. The unclipped
                        // employeeAbsencePeriod is still used for the duration checks in the hours
                        // loop.
                        var resultPeriod = new DateTimeInterval(employeeAbsencePeriod.Start,
                            employeeAbsencePeriod.End, false);

                        if (resultPeriod.Start < this._reportCargo.DateTimeInterval.Start) {
                            resultPeriod.Start = this._reportCargo.DateTimeInterval.Start;
                        }
                        if (resultPeriod.End > this._reportCargo.DateTimeInterval.End) {
                            resultPeriod.End = this._reportCargo.DateTimeInterval.End;
                        }

                        RelationCargoList<DagligResultatTabellCargo> dailyResults =
                            dao.ResultsForCategories(this._reportCargo.CategoryCodes,
                                resultPeriod, emp.AllPositionIds, transaction);

                        // Periods with no daily results in the selected categories add nothing to
                        // days, hours or the one-to-three-day subsets.
                        if (dailyResults.Count > 0) {
                            // The period's results across all positions are summed in day units.
                            // That sum decides whether the period belongs to the one-to-three-day
                            // subset for occurrences and days; for example, 2.0 qualifies and 4.0
                            // does not.
                            double accumulatedResultsAcrossPositionsForEmployee = AbsenceCheckHelper.GetAccumulatedResultsAcrossPositionsForEmployee(dailyResults, VisningsModusEnum.Days);

                            switch (gender) {
                                case GenderEnum.Male:
                                    if (DaysAreWithinRangeOfSelfDeclaredSick(accumulatedResultsAcrossPositionsForEmployee)) {
                                        if (!createTotalOccurrenceMen) {
                                            numEmployeesMen13++;
                                            createTotalOccurrenceMen = true;
                                        }

                                        numOccurrencesMen13++;
                                        numAbsenceDaysMen13 += accumulatedResultsAcrossPositionsForEmployee;
                                    }

                                    // Every period's summed days are added to the gender total,
                                    // whether or not they fell in the 1 to 3 range.
                                    numAbsenceDaysMen += accumulatedResultsAcrossPositionsForEmployee;
                                    break;
                                case GenderEnum.Female:
                                    if (DaysAreWithinRangeOfSelfDeclaredSick(accumulatedResultsAcrossPositionsForEmployee)) {
                                        if (!createTotalOccurrenceWomen) {
                                            numEmployeesWomen13++;
                                            createTotalOccurrenceWomen = true;
                                        }

                                        numOccurrencesWomen13++;
                                        numAbsenceDaysWomen13 += accumulatedResultsAcrossPositionsForEmployee;
                                    }

                                    numAbsenceDaysWomen += accumulatedResultsAcrossPositionsForEmployee;
                                    break;
                                case GenderEnum.Other:
                                    if (DaysAreWithinRangeOfSelfDeclaredSick(accumulatedResultsAcrossPositionsForEmployee)) {
                                        if (!createTotalOccurrenceOther) {
                                            numEmployeesOther13++;
                                            createTotalOccurrenceOther = true;
                                        }

                                        numOccurrencesOther13++;
                                        numAbsenceDaysOther13 += accumulatedResultsAcrossPositionsForEmployee;
                                    }

                                    numAbsenceDaysOther += accumulatedResultsAcrossPositionsForEmployee;
                                    break;
                                default:
                                    if (DaysAreWithinRangeOfSelfDeclaredSick(accumulatedResultsAcrossPositionsForEmployee)) {
                                        if (!createTotalOccurrenceNotSpecified) {
                                            numEmployeesNotSpecified13++;
                                            createTotalOccurrenceNotSpecified = true;
                                        }

                                        numOccurrencesNotSpecified13++;
                                        numAbsenceDaysNotSpecified13 += accumulatedResultsAcrossPositionsForEmployee;
                                    }

                                    numAbsenceDaysNotSpecified += accumulatedResultsAcrossPositionsForEmployee;
                                    break;
                            }

                            // Loop through the daily results and calculate the hours
                            foreach (DagligResultatTabellCargo dailyResult in dailyResults) {
                                YearCalendarCargo yearCalendar = this._grunndataService.GetYearCalendar(dailyResult.Dato);
                                // Each daily result is examined separately. A day is converted to
                                // hours only if its corrected result reaches MinValueForResult;
                                // smaller days add nothing to either hour counter.
                                if (dailyResult.KorrigertResultat >= MinValueForResult) {
                                    // Employee is registered as fulltime, we should add 7.5 (regular hours per day 100 % position)
                                    if (Math.Abs(emp.GetPositionByPositionId(dailyResult.AnsattNr).WorkingPercentage - 100) <
                                        0.00001) {
                                        switch (gender) {
                                            case GenderEnum.Male:
                                                // Here the subset test uses the unclipped period's
                                                // calendar length, including both ends, rather than
                                                // the summed days used above. A Monday-to-Wednesday
                                                // period gives 3 and qualifies, while a five-day
                                                // period does not, even if only two of its days lie
                                                // in the report interval.
                                                if (DaysAreWithinRangeOfSelfDeclaredSick(employeeAbsencePeriod
                                                    .DurationDaysIncludingStartAndEnd)) {
                                                    numHoursMen13 += FullTimeWorkHours;
                                                }

                                                hoursMen += FullTimeWorkHours;
                                                break;
                                            case GenderEnum.Female:
                                                if (DaysAreWithinRangeOfSelfDeclaredSick(employeeAbsencePeriod
                                                    .DurationDaysIncludingStartAndEnd)) {
                                                    numHoursWomen13 += FullTimeWorkHours;
                                                }

                                                hoursFemale += FullTimeWorkHours;
                                                break;
                                            case GenderEnum.Other:
                                                if (DaysAreWithinRangeOfSelfDeclaredSick(employeeAbsencePeriod
                                                    .DurationDaysIncludingStartAndEnd)) {
                                                    numHoursOther13 += FullTimeWorkHours;
                                                }

                                                hoursOther += FullTimeWorkHours;
                                                break;
                                            default:
                                                if (DaysAreWithinRangeOfSelfDeclaredSick(employeeAbsencePeriod
                                                    .DurationDaysIncludingStartAndEnd)) {
                                                    numHoursNotSpecified13 += FullTimeWorkHours;
                                                }

                                                hoursNotSpecified += FullTimeWorkHours;
                                                break;
                                        }
                                    }
                                        // Employee does not have 100 % position
                                    else {
                                        // In a part-time position, the corrected result itself is
                                        // added as hours; for example, an 80 % position with a
                                        // result of 6.0 adds 6.0.
                                        switch (gender) {
                                            case GenderEnum.Male:
                                                if (DaysAreWithinRangeOfSelfDeclaredSick(employeeAbsencePeriod
                                                    .DurationDaysIncludingStartAndEnd)) {
                                                    numHoursMen13 += dailyResult.KorrigertResultat;
                                                }

                                                hoursMen += dailyResult.KorrigertResultat;
                                                break;
                                            case GenderEnum.Female:
                                                if (DaysAreWithinRangeOfSelfDeclaredSick(employeeAbsencePeriod
                                                    .DurationDaysIncludingStartAndEnd)) {
                                                    numHoursWomen13 += dailyResult.KorrigertResultat;
                                                }

                                                hoursFemale += dailyResult.KorrigertResultat;
                                                break;
                                            case GenderEnum.Other:
                                                if (DaysAreWithinRangeOfSelfDeclaredSick(employeeAbsencePeriod
                                                    .DurationDaysIncludingStartAndEnd)) {
                                                    numHoursOther13 += dailyResult.KorrigertResultat;
                                                }

                                                hoursOther += dailyResult.KorrigertResultat;
                                                break;
                                            default:
                                                if (DaysAreWithinRangeOfSelfDeclaredSick(employeeAbsencePeriod
                                                    .DurationDaysIncludingStartAndEnd)) {
                                                    numHoursNotSpecified13 += dailyResult.KorrigertResultat;
                                                }

                                                hoursNotSpecified += dailyResult.KorrigertResultat;
                                                break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // Summed hours are converted to full-time days by dividing by 7.5, so 45 hours becomes
            // 6.0 days. These values, not the raw hours, are what the cargo and the report
            // receive.
            double numFullTimeDaysMen = hoursMen/FullTimeWorkHours;
            double numFullTimeDaysWomen = hoursFemale/FullTimeWorkHours;
            double numFullTimeDaysOther = hoursOther/FullTimeWorkHours;
            double numFullTimeDaysNotSpecified = hoursNotSpecified/FullTimeWorkHours;
            double numFullTimeDaysMen13 = numHoursMen13/FullTimeWorkHours;
            double numFullTimeDaysWomen13 = numHoursWomen13/FullTimeWorkHours;
            double numFullTimeDaysOther13 = numHoursOther13/FullTimeWorkHours;
            double numFullTimeDaysNotSpecified13 = numHoursNotSpecified13/FullTimeWorkHours;
            // Each total is the sum of its four gender counters, so the total column always equals
            // the sum of the columns before it.
            numEmployeesTotal = numEmployeesMen + numEmployeesWomen + numEmployeesOther + numEmployeesNotSpecified;
            numOccurrencesTotal = numOccurrencesMen + numOccurrencesWomen + numOccurrencesOther + numOccurrencesNotSpecified;
            numAbsenceDaysTotal = numAbsenceDaysMen + numAbsenceDaysWomen + numAbsenceDaysOther +
                                  numAbsenceDaysNotSpecified;
            numHoursTotal = numFullTimeDaysMen + numFullTimeDaysWomen + numFullTimeDaysOther +
                            numFullTimeDaysNotSpecified;
            numEmployeesTotal13 = numEmployeesMen13 + numEmployeesWomen13 +
                                  numEmployeesOther13 + numEmployeesNotSpecified13;
            numOccurrencesTotal13 = numOccurrencesMen13 + numOccurrencesWomen13 +
                                    numOccurrencesOther13 + numOccurrencesNotSpecified13;
            numAbsenceDaysTotal13 = numAbsenceDaysMen13 + numAbsenceDaysWomen13 +
                                    numAbsenceDaysOther13 + numAbsenceDaysNotSpecified13;
            numHoursTotal13 = numFullTimeDaysMen13 + numFullTimeDaysWomen13 + numFullTimeDaysOther13 +
                              numFullTimeDaysNotSpecified13;

            // Arguments are positional, with men listed before women in each group, unlike the
            // women-first column order in the XML. Reordering any value here would silently move
            // figures into the wrong cells.
            var rapportObj = new SSBReportCargo(numEmployeesMen, numEmployeesMen13, numEmployeesWomen,
                numEmployeesWomen13, numEmployeesOther, numEmployeesOther13,
                numEmployeesNotSpecified, numEmployeesNotSpecified13, numEmployeesTotal, numEmployeesTotal13,
                numOccurrencesMen, numOccurrencesMen13, numOccurrencesWomen, numOccurrencesWomen13,
                numOccurrencesOther, numOccurrencesOther13, numOccurrencesNotSpecified, numOccurrencesNotSpecified13,
                numOccurrencesTotal, numOccurrencesTotal13,
                numAbsenceDaysMen, numAbsenceDaysMen13, numAbsenceDaysWomen, numAbsenceDaysWomen13,
                numAbsenceDaysOther, numAbsenceDaysOther13, numAbsenceDaysNotSpecified, numAbsenceDaysNotSpecified13,
                numAbsenceDaysTotal, numAbsenceDaysTotal13,
                numFullTimeDaysMen, numFullTimeDaysMen13, numFullTimeDaysWomen, numFullTimeDaysWomen13,
                numFullTimeDaysOther, numFullTimeDaysOther13, numFullTimeDaysNotSpecified, numFullTimeDaysNotSpecified13,
                numHoursTotal, numHoursTotal13
                );

            Log.TraceExit(rapportObj);
            return rapportObj;
        }
    }
}
