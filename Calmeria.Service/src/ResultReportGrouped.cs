/*
 * Builds a grouped result report as one XML document. HentRapport loads the departments, the
 * report setup and the category list into fields, then creates one row per employee in the
 * selected departments, with one summed value per setup group taken from HentSumKategorier and the
 * database. The rows are then sorted, and when department totals are wanted MarkSummaryGroups
 * flags the last row of each department. GenerereResultatXmlFromListe turns _resultList into a
 * table with a bold header row, optional detail rows, department total rows and a grand total. The
 * other methods read fields that HentRapport fills, so HentRapport must run first.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Threading;
using Calmeria.Cargo;
using Calmeria.Cargo.Felles;
using Calmeria.Cargo.Grunndata;
using Calmeria.Cargo.Konfigurasjon;
using Calmeria.DataAccess;
using Calmeria.Resources;
using Calmeria.Service.Grunndata;
using SupportLibrary.Data;
using SupportLibrary.Logging;
using SupportLibrary.SupportLib;
using System.Xml;

// ReSharper disable once CheckNamespace
namespace Calmeria.Service
{
    /// <summary>
    /// Holds the state of one report run in its fields, shared between the steps of HentRapport.
    /// </summary>
    [Serializable, GuidelineBreach(GuidelineBreachEnum.TransactionNotPassed, "Report - not sure if it needs transactions")]
    internal class ResultReportGrouped : RapportBase
    {
        private static readonly ITraceLog _log = LogHelper.GetTraceLogger(typeof(ResultReportGrouped));

        /// <summary>
        /// Indexed by the key of a selected category so HentSumKategorier can read that category's
        /// KategoriDager.
        /// </summary>
        private KategoriListe _kategoriListe;
        /// <summary>
        /// Searched once per employee by department number to fill the department name and
        /// alphanumeric number.
        /// </summary>
        private RelationCargoList<AvdelingCargo> _avdelingerListe;
        /// <summary>
        /// The setup's SelectedValuesList fixes the value columns: its count and order set the
        /// length and order of each row's ResultColumn, of the header cells and of every sum loop.
        /// </summary>
        private ResultatRapportOppsettCargo _oppsettCargo;
        /// <summary>
        /// True when the system value avdeling_nr_alfa is non-empty and not "0"; the department
        /// column then shows the alphanumeric number instead of the numeric one.
        /// </summary>
        private bool _avdelingNrAlfa;

        /// <summary>
        /// One entry per reported employee; HentRapport replaces it with a sorted copy before
        /// MarkSummaryGroups and the XML generation read it.
        /// </summary>
        private List<ResultReportsGroupResultsCargo> _resultList;

        #region Constructors

        /// <summary>
        /// Only sets the report type; all data is loaded later by HentRapport.
        /// </summary>
        public ResultReportGrouped()
        {
            _log.TraceEntry();
            _rapportType = RapportTypeEnum.ResultReportGroups;
            _log.TraceExit();
        }

        #endregion
        /// <summary>
        /// Maps the stored method code to an enum: 2 (days) gives Antall, 3 (hours) gives Saldo, and
        /// any other value (0, 1, unknown) falls back to Resultat.
        /// </summary>
        private BeregningsMetodeEnum KonverterBerMetode(int berMetode)
        {
            var kalkKode = BeregningsMetodeEnum.Resultat;

            if (berMetode == 2)
            {
                kalkKode = BeregningsMetodeEnum.Antall;
            }
            if (berMetode == 3)
            {
                kalkKode = BeregningsMetodeEnum.Saldo;
            }
            return kalkKode;
        }

        // Markere radene der radkolonnen skal vises med count
        private void MarkSummaryGroups()
        {
            // A single row is its own department's last row. In a longer list a row is marked when
            // it is the last row or the next row has another AvdelingNr, so departments 10, 10, 20
            // mark rows 1 and 2 (0-based). That gives one mark per department only because the
            // list is sorted by department before this is called. An empty list marks nothing.
            if (_resultList.Count == 1)
            {
                _resultList[0].CountTotalAvdeling = true;
            }
            else
            {
                for (var i = 0; i < _resultList.Count; i++)
                {
                    if (i == _resultList.Count - 1)
                    {
                        _resultList[i].CountTotalAvdeling = true;
                    }
                    else
                    {
                        if (_resultList[i].AvdelingNr != _resultList[i + 1].AvdelingNr)
                        {
                            _resultList[i].CountTotalAvdeling = true;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the database sum for one setup group and one employee over DateTimeInterval. The
        /// method code is mapped first, so 3 becomes Saldo. Only the first selected category is
        /// looked up, to get its KategoriDager, and the whole selection goes to the query. An empty
        /// selection skips the loop and returns 0.0.
        /// </summary>
        private double HentSumKategorier(long ansattNr, int berMetodeInt, SetupCategorySelectionCargoList rrokListe, ITransactionHelper t)
        {
            var verdi = 0.0;
            var berMetode = KonverterBerMetode(berMetodeInt);

            var rdb = new RapporteringSqlDB();

            // bare en i holder som skulle være i alle
            foreach (var rrokCargoysKey in rrokListe)
            {
                var kategoriCargo = _kategoriListe[rrokCargoysKey.Key];
                verdi = rdb.GetSumCategoriesForResultReport(rrokListe, ansattNr, DateTimeInterval, kategoriCargo.KategoriDager, berMetode, t);
                break;
            }
            return verdi;
        }

        #region IRapport Members
        /// <summary>
        /// Loads the shared state, builds and sorts _resultList and returns a list holding the
        /// single generated document. The transaction reaches the system value lookup and the
        /// category sums; the department, setup and category lookups are called without it.
        /// </summary>
        public override List<XmlDocumentSerializable> HentRapport(ITransactionHelper transaction)
        {
            _log.TraceEntry();
 
            var avdSrv = new EnhetService();
            _avdelingerListe = avdSrv.ListDepartment();

            var grSrv = new GrunndataService();

            var strAvdelingNrAlfa = grSrv.HentWTSystemVerdi(wtSystemNokkelEnum.avdeling_nr_alfa, transaction);
            if (!string.IsNullOrEmpty(strAvdelingNrAlfa) && strAvdelingNrAlfa != "0")
            {
                _avdelingNrAlfa = true;
            }

            var oppSrv = new OppsettService();
            var rptCargo = RapportAssembler.CreateResultReportGroupedCargo(this);
            // The setup is chosen by the OppsettId of the assembled report cargo and cast to the
            // result report setup type.
            _oppsettCargo = (ResultatRapportOppsettCargo)oppSrv.HentOppsett(oppsettCargoTypeEnum.ResultatRapport, rptCargo.OppsettId);

            _kategoriListe = grSrv.ListKategorier(KategoriTypeEnum.Alle);

            // Capacity is the employee count; fewer rows are added when a department filter drops
            // employees.
            _resultList = new List<ResultReportsGroupResultsCargo>(rptCargo.EmployeeList.Count);

            foreach (var atCargo in rptCargo.EmployeeList.Values)
            {
                // Bygger opp kolonnene som skal vises..
                var rrgrCargo = new ResultReportsGroupResultsCargo
                {
                    AnsattNr = atCargo.PositionId,
                    AnsattNavn = atCargo.LastName + ", " + atCargo.FirstName,
                    AvdelingNr = atCargo.Department,
                    ExternalEmployeeId = atCargo.ExternalEmployeeId,
                    ResultColumn = new List<double>()
                };

                // A null or empty department selection keeps every employee; otherwise only
                // employees whose department is in the selection get a row.
                if (rptCargo.SelectedDepartments == null ||
                    rptCargo.SelectedDepartments.Count <= 0 ||
                    rptCargo.SelectedDepartments.Exists(x => x == atCargo.Department))
                {
                    // The found entry is used without a check, so each kept employee's department
                    // has to be in _avdelingerListe.
                    var avdCargo = _avdelingerListe.Find(a => a.AvdelingNr == atCargo.Department);
                    rrgrCargo.AvdelingNavn = avdCargo.Navn;
                    rrgrCargo.AvdelingNrAlfa = avdCargo.Alfa;

                    // One value per setup group in SelectedValuesList order, so index i of
                    // ResultColumn refers to group i in the header and sum loops.
                    foreach (var gruppe in _oppsettCargo.SelectedValuesList)
                    {
                        var verdi = HentSumKategorier(atCargo.PositionId, gruppe.CalculationMethod, gruppe.SelectedCategories, transaction);
                        rrgrCargo.ResultColumn.Add(verdi);
                    }
                    _resultList.Add(rrgrCargo);
                }
            }

            // Dersom summering er valgt skal vi summere opp iforhold til _visDetail. Ellers velges vanlig sortering.
            if (Sortering == SorteringTypeEnum.Ansatt && VisDetaljer)
            {
                // Employee-name order applies only when details are shown. Rows of one department
                // need not be adjacent in this order, and MarkSummaryGroups is not called for this
                // case.
                _resultList = _resultList.OrderBy(x => x.AnsattNavn).ToList();
            }
            else if (Sortering == SorteringTypeEnum.ExternalEmployeeId && VisDetaljer)
            {
                // AnsattNr breaks ties between equal external ids.
                _resultList = _resultList.OrderBy(x => x.ExternalEmployeeId).ThenBy(x => x.AnsattNr).ToList();
            }
            else
            {
                // Department name, then employee name. Both conditions that call MarkSummaryGroups
                // below lead to this branch, so that method always sees this order.
                _resultList = _resultList.OrderBy(x => x.AvdelingNavn).ThenBy(x => x.AnsattNavn).ToList();
            }

            if (Sortering == SorteringTypeEnum.Avdeling || !VisDetaljer)
            {
                // This is the only place that enables department total rows; when it is skipped,
                // the table gets detail rows and the grand total only.
                MarkSummaryGroups();
            }

            var resultNeste = GenerereResultatXmlFromListe();

            _log.TraceExit(resultNeste);

            return new List<XmlDocumentSerializable> { resultNeste };
        }

        /// <summary>
        /// Builds the report XML from _oppsettCargo and _resultList. Each top-level element is
        /// inserted before the current first child, so the final order under Rapport is Tabell,
        /// periode, generert, header: the reverse of the order they are created in. Any exception
        /// is logged and rethrown.
        /// </summary>
        private XmlDocumentSerializable GenerereResultatXmlFromListe()
        {
            _log.TraceEntry();

            var resultXmlStreng = new XmlDocumentSerializable();
            string verdi;

            // set language
            var theCI = new CultureInfo(Spraakkode);
            // Sets the calling thread's UI culture to the report language, and it stays set after
            // the method returns. The string.Format calls below use the current culture, which
            // this method does not change.
            Thread.CurrentThread.CurrentUICulture = theCI;

            resultXmlStreng.LoadXml("<Rapport></Rapport>");

            try
            {
                // Lage headers
                var xnKolonne1 = resultXmlStreng.CreateElement("header");
                xnKolonne1.InnerText = _oppsettCargo.RapportNavn;
                resultXmlStreng.DocumentElement.InsertBefore(xnKolonne1, resultXmlStreng.DocumentElement.FirstChild);

                xnKolonne1 = resultXmlStreng.CreateElement("generert");
                xnKolonne1.InnerText = WinTid.Rapporter_Generert + " " + DataHelper.ConvertToShortDateString(DateTime.Today);
                resultXmlStreng.DocumentElement.InsertBefore(xnKolonne1, resultXmlStreng.DocumentElement.FirstChild);

                xnKolonne1 = resultXmlStreng.CreateElement("periode");
                xnKolonne1.InnerText = WinTid.WinTid_Generell_Periode + " " + DataHelper.ConvertToShortDateString(DateTimeInterval.Start) +
                    "-" + DataHelper.ConvertToShortDateString(DateTimeInterval.End);
                resultXmlStreng.DocumentElement.InsertBefore(xnKolonne1, resultXmlStreng.DocumentElement.FirstChild);

                // create tables and rows
                var xnTable = resultXmlStreng.CreateNode(XmlNodeType.Element, "Tabell", "");
                resultXmlStreng.DocumentElement.InsertBefore(xnTable, resultXmlStreng.DocumentElement.FirstChild);

                // The first row is the bold header: department number and department, then
                // employee number and employee when details are shown, then one cell per setup
                // group.
                var xnRow = resultXmlStreng.CreateNode(XmlNodeType.Element, "Row", "");
                var xnAttrib = resultXmlStreng.CreateAttribute("bold");
                xnAttrib.Value = "1";
                xnRow.Attributes.Append(xnAttrib);
                xnTable.AppendChild(xnRow);

                var xnColumns = resultXmlStreng.CreateNode(XmlNodeType.Element, "Columns", "");

                xnKolonne1 = resultXmlStreng.CreateElement("verdi");
                xnKolonne1.InnerText = WinTid.AvdelingFormAvdelingNr;
                xnColumns.AppendChild(xnKolonne1);

                xnRow.AppendChild(xnColumns);

                xnColumns = resultXmlStreng.CreateNode(XmlNodeType.Element, "Columns", "");
                xnKolonne1 = resultXmlStreng.CreateElement("verdi");
                xnKolonne1.InnerText = WinTid.WinTid_Generell_Avdeling;
                xnColumns.AppendChild(xnKolonne1);
                xnRow.AppendChild(xnColumns);

                if (VisDetaljer)
                {
                    xnColumns = resultXmlStreng.CreateNode(XmlNodeType.Element, "Columns", "");
                    xnKolonne1 = resultXmlStreng.CreateElement("verdi");
                    xnKolonne1.InnerText = WinTid.WinTid_Generell_Ansattnr;
                    xnColumns.AppendChild(xnKolonne1);
                    xnRow.AppendChild(xnColumns);

                    xnColumns = resultXmlStreng.CreateNode(XmlNodeType.Element, "Columns", "");
                    xnKolonne1 = resultXmlStreng.CreateElement("verdi");
                    xnKolonne1.InnerText = WinTid.WinTid_Generell_Ansatt;
                    xnColumns.AppendChild(xnKolonne1);
                    xnRow.AppendChild(xnColumns);
                }

                XmlNode xnDocColumn;

                // create column headers
                foreach (var gruppe in _oppsettCargo.SelectedValuesList)
                {
                    xnDocColumn = LagKolonne(resultXmlStreng, gruppe.ColumnHeader, false);
                    xnRow.AppendChild(xnDocColumn);
                }

                // Lage tabell
                foreach (var rrgrCargo in _resultList)
                {
                    // Detail rows are written only with VisDetaljer. The department total rows
                    // below do not depend on it and follow the flagged row of each department.
                    if (VisDetaljer)
                    {
                        xnRow = resultXmlStreng.CreateNode(XmlNodeType.Element, "Row", "");
                        xnTable.AppendChild(xnRow);

                        // Avdeling columnm
                        if (_avdelingNrAlfa)
                        {
                            // Shows the alphanumeric number or the invariant-culture numeric
                            // number, depending on _avdelingNrAlfa; the total row below uses the
                            // same rule.
                            xnDocColumn = LagKolonne(resultXmlStreng, rrgrCargo.AvdelingNrAlfa, false);
                        }
                        else
                        {
                            xnDocColumn = LagKolonne(resultXmlStreng, rrgrCargo.AvdelingNr.ToString(CultureInfo.InvariantCulture), false);
                        }
                        xnRow.AppendChild(xnDocColumn);
                        xnDocColumn = LagKolonne(resultXmlStreng, rrgrCargo.AvdelingNavn, false);
                        xnRow.AppendChild(xnDocColumn);

                        if (VisDetaljer)
                        {
                            // The employee number column is filled with ExternalEmployeeId, not
                            // AnsattNr.
                            xnDocColumn = LagKolonne(resultXmlStreng, rrgrCargo.ExternalEmployeeId.ToString(CultureInfo.InvariantCulture), false);
                            xnRow.AppendChild(xnDocColumn);

                            xnDocColumn = LagKolonne(resultXmlStreng, rrgrCargo.AnsattNavn, false);
                            xnRow.AppendChild(xnDocColumn);
                        }
                        foreach (var spesialgruppe in rrgrCargo.ResultColumn)
                        {
                            // Each value gets two decimals, so 7.5 becomes "7.50", with the
                            // decimal separator of the current culture.
                            verdi = string.Format("{0:0.00}", spesialgruppe);
                            xnDocColumn = LagKolonne(resultXmlStreng, verdi, false);
                            xnRow.AppendChild(xnDocColumn);
                        }
                    }
                    // MarkSummaryGroups sets this on the last row of each department, so the total
                    // row follows that department's detail rows.
                    if (rrgrCargo.CountTotalAvdeling)
                    {
                        // Avdelingssum og slutt-sum
                        xnRow = resultXmlStreng.CreateNode(XmlNodeType.Element, "Row", "");
                        xnAttrib = resultXmlStreng.CreateAttribute("bold");
                        xnAttrib.Value = "1";
                        xnRow.Attributes.Append(xnAttrib);

                        xnTable.AppendChild(xnRow);

                        // Avdeling columnm
                        if (_avdelingNrAlfa)
                        {
                            xnDocColumn = LagKolonne(resultXmlStreng, rrgrCargo.AvdelingNrAlfa, false);
                        }
                        else
                        {
                            xnDocColumn = LagKolonne(resultXmlStreng, rrgrCargo.AvdelingNr.ToString(CultureInfo.InvariantCulture), false);
                        }
                        xnRow.AppendChild(xnDocColumn);

                        verdi = WinTid.MinTid_AkkumulerteResultater_Totalt + " " + rrgrCargo.AvdelingNavn;
                        xnDocColumn = LagKolonne(resultXmlStreng, verdi, false);
                        xnRow.AppendChild(xnDocColumn);

                        // Two blank cells keep the sums under the group columns when the employee
                        // columns are present.
                        if (VisDetaljer)
                        {
                            xnDocColumn = LagKolonne(resultXmlStreng, string.Empty, false);
                            xnRow.AppendChild(xnDocColumn);

                            xnDocColumn = LagKolonne(resultXmlStreng, string.Empty, false);
                            xnRow.AppendChild(xnDocColumn);
                        }

                        // Takes every row in the whole list with the same department number, not
                        // only the adjacent run. For example, values 1.25 and 2.5 in column 0 give
                        // "3.75".
                        var avdeling = _resultList
                            .Where(f => f.AvdelingNr == rrgrCargo.AvdelingNr)
                            .ToList();

                        for (var i = 0; i < _oppsettCargo.SelectedValuesList.Count; i++)
                        {
                            // Every row's ResultColumn has one entry per setup group, so index i
                            // is in range for each row.
                            var sum = avdeling.Sum(avd => avd.ResultColumn[i]);
                            verdi = string.Format("{0:0.00}", sum);
                            xnDocColumn = LagKolonne(resultXmlStreng, verdi, false);
                            xnRow.AppendChild(xnDocColumn);
                        }
                    }
                }

                // Lager totalsummen.
                xnRow = resultXmlStreng.CreateNode(XmlNodeType.Element, "Row", "");
                // The grand total row is always written; for an empty list each sum is zero.
                xnAttrib = resultXmlStreng.CreateAttribute("bold");
                xnAttrib.Value = "1";
                xnRow.Attributes.Append(xnAttrib);
                xnTable.AppendChild(xnRow);

                // The department cell stays blank because this total covers all departments.
                xnDocColumn = LagKolonne(resultXmlStreng, string.Empty, false);
                xnRow.AppendChild(xnDocColumn);

                var sluttsum = WinTid.MinTid_AkkumulerteResultater_Totalt;
                xnDocColumn = LagKolonne(resultXmlStreng, sluttsum, false);
                xnRow.AppendChild(xnDocColumn);
                if (VisDetaljer)
                {
                    xnDocColumn = LagKolonne(resultXmlStreng, string.Empty, false);
                    xnRow.AppendChild(xnDocColumn);

                    xnDocColumn = LagKolonne(resultXmlStreng, string.Empty, false);
                    xnRow.AppendChild(xnDocColumn);
                }

                for (var i = 0; i < _oppsettCargo.SelectedValuesList.Count; i++)
                {
                    // Sums every row in _resultList, so it equals the sum of the department
                    // totals.
                    var sum = _resultList.Sum(avd => avd.ResultColumn[i]);
                    verdi = string.Format("{0:0.00}", sum);
                    xnDocColumn = LagKolonne(resultXmlStreng, verdi, false);
                    xnRow.AppendChild(xnDocColumn);
                }
            }
            catch (Exception ex)
            {
                _log.TraceCatch(ex);
                throw;
            }

            _log.TraceExit(resultXmlStreng);
            return resultXmlStreng;
        }

        #endregion 
    }
}
