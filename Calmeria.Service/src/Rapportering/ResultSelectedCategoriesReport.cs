/*
 * Builds a report of per-day results for chosen categories, grouped by employee and optionally by
 * department, as an XML table. HentRapport loads departments and results, groups them into one
 * entry per employee per day, sorts the entries, then calls MarkSummaryGroups to flag the last
 * entry of each employee and department run. GenerateSelectedCategoriesReportXml then walks the
 * sorted list once, adding up per-category totals and writing detail, summary and footer rows. The
 * XML step depends on the fields _reportHeaders and _reportResultList that HentRapport fills, so
 * HentRapport must run first.
 */
namespace Calmeria.Service.Rapportering
{
    using Resources;
    using Sikkerhet;
    using Cargo.Rapportering;
    using Cargo.Grunndata;
    using Cargo.Sikkerhet;
    using DataAccess;
    using SupportLibrary.Logging;
    using SupportLibrary.Data;
    using Calmeria.Cargo;
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using System.Threading;
    using System.Xml;
    using Calmeria;
    using SupportLibrary.SupportLib;
    using Cargo.Felles;

    /// <summary>
    /// Result report for selected categories
    /// </summary>
    [Serializable]
    public class ResultSelectedCategoriesReport : RapportBase
    {
        /// <summary>
        /// Trace log.
        /// </summary>
		private static readonly ITraceLog Log = LogHelper.GetTraceLogger(typeof (ResultSelectedCategoriesReport));

        /// <summary>
        /// SQL database.
        /// </summary>
        private readonly RapporteringSqlDB _sqlDb = new RapporteringSqlDB(); 
        /// <summary>
        /// One entry per employee per result date, filled and sorted in HentRapport, flagged by
        /// MarkSummaryGroups, then read in order to write the XML rows.
        /// </summary>
        private List<SelectedCategoriesReportResultsCargo> _reportResultList;
        /// <summary>
        /// Category columns of the table, in output order; a column's index here is also its key in
        /// the running-total dictionaries of the XML step.
        /// </summary>
        private List<KeyValuePair<int, KategoriCargo>> _reportHeaders;

        /// <summary>
        /// Employees
        /// </summary>
        public EmployeeAssignmentCargoDictionaryList EmployeeList { get; set; }

        /// <summary>
        /// The selected categories for the report.
        /// </summary>
        public KategoriListe SelectedCategoriesList { get; set; }
        
        /// <summary>
        /// Display details interval to the report.
        /// </summary>
        public bool ShowDetails { get; set; }

        /// <summary>
        /// Generate the report.
        /// </summary>
        public override List<XmlDocumentSerializable> HentRapport(SupportLibrary.Data.ITransactionHelper transaction)
        {
            // Fills both report fields, then produces a list holding exactly one XML document; any
            // exception is logged and rethrown with nothing returned.
            Log.TraceEntry();

            XmlDocumentSerializable xmlSerialisert = null;
            SettSpraakkode();

            var rapporter = new List<XmlDocumentSerializable>();
            _reportResultList = new List<SelectedCategoriesReportResultsCargo>();

            try
            {
                var depService = new EnhetService();
                // Employees whose department number is not in this list are left out of the report
                // entirely.
                RelationCargoList<AvdelingCargo> deparmentList = depService.ListDepartment(transaction);

                var resultsList = _sqlDb.GetResultsForPositionsAndDates(EmployeeList, SelectedCategoriesList, DateTimeInterval, transaction);

                // Only selected categories that have at least one result become columns, ordered
                // by short name, so a category with no data in the period gets no column.
                _reportHeaders = (from s in SelectedCategoriesList
                    where resultsList.Any(c => c.KategoriNr == s.Value.KategoriNr)
                    orderby s.Value.KategoriKortNavn
                                  select s).Distinct().ToList();
 
                foreach (var employee in EmployeeList)
                {
                    // Matches the employee's department number against the department list; the
                    // first match supplies number, alpha number and name for every row.
                    var department = deparmentList.FirstOrDefault(avd => avd.AvdelingNr == employee.Value.Department);
                    if (department != null)
                    {
                        // One item per distinct date for this position, ordered by date; each
                        // becomes its own report entry.
                        var days = (from r in resultsList
                                    where r.AnsattNr == employee.Value.PositionId
                                    select r).DistinctBy(x => x.Dato).OrderBy(d => d.Dato).ToList();

                        foreach (var day in days)
                        {
                            // Collect results
                            var results = from h in resultsList
                                where h.AnsattNr == employee.Value.PositionId && h.Dato == day.Dato
                                          select h;

                            // All results of this position on this date go into one entry, so a
                            // row can show several categories side by side.
                            var resultReport = new SelectedCategoriesReportResultsCargo()
                            {
                                EmployeeId = employee.Value.EmployeeId,
                                ExternalEmployeeId = employee.Value.ExternalEmployeeId,
                                PositionId = employee.Value.PositionId,
                                FirstName = employee.Value.FirstName,
                                LastName = employee.Value.LastName,
                                DepartmentId = department.AvdelingNr,
                                DepartmentNoAlpha = department.Alfa,
                                DepartmentName = department.Navn,
                                ResultDate = day.Dato,
                                Results = results.ToList()
                            };
                            _reportResultList.Add(resultReport);
                        }
                    }
                }

                // Order report result
                if (Sortering == SorteringTypeEnum.Ansatt)
                {
                    // OrderBy is stable, and entries were added one employee at a time, so two
                    // positions with the same name keep their days together; MarkSummaryGroups
                    // relies on this to find each employee's last row.
                    _reportResultList = _reportResultList.OrderBy(x => x.EmployeeName).ToList();
                }
                else if (Sortering == SorteringTypeEnum.ExternalEmployeeId)
                {
                    // Sorting by position second keeps each position's days contiguous when
                    // external ids are equal.
                    _reportResultList = _reportResultList.OrderBy(x => x.ExternalEmployeeId).ThenBy(x => x.PositionId).ToList();
                }
                else
                {
                    // Department sort; this is the only order in which the XML step writes
                    // department summary rows.
                    _reportResultList = _reportResultList.OrderBy(x => x.DepartmentName).ThenBy(x => x.EmployeeName).ToList();
                }

                // Mark summary groups
                MarkSummaryGroups();

                // Must run after MarkSummaryGroups, because the summary flags decide where total
                // rows are written.
                xmlSerialisert = GenerateSelectedCategoriesReportXml();
                rapporter.Add(xmlSerialisert);
            }
            catch (Exception ex)
            {
                Log.TraceCatch(ex);
                throw;
            }
            finally
            {
                Log.TraceExit(rapporter);
            }
            return rapporter;
        }

        /// <summary>
        /// Writes the report as XML: title elements, a Tabell element with a bold header row,
        /// optional per-day rows, employee and department total rows, and a grand-total footer.
        /// Three dictionaries keyed by column index carry running sums: one for the current
        /// employee, one for the current department and one for the whole period. Nothing is
        /// written for days in summary-only mode; the sums still grow and are emitted at the
        /// summary rows.
        /// </summary>
        [GuidelineBreach(GuidelineBreachEnum.TransactionNotPassed, "Transaction only needed for setting retrieval. Maybe the setting retrieval should be outside of this method")]
        private XmlDocumentSerializable GenerateSelectedCategoriesReportXml()
        {
            Log.TraceEntry();

            var xmlSerialisert = new XmlDocumentSerializable();

            var grunndataService = new Calmeria.Service.Grunndata.GrunndataService();

            // The system value read here, parsed as an integer and turned into a bool further
            // down, chooses whether the department column shows the alpha number or the numeric
            // department id.
            var show_base_categories_in_reports = grunndataService.HentWTSystemVerdi(wtSystemNokkelEnum.avdeling_nr_alfa);

            // Per-column running sum for the current employee, emitted and cleared at each
            // employee summary row.
            var resultCategoryTotalBalances = new Dictionary<int, double>();
            // Per-column sum over the whole report, never cleared, written in the footer.
            var periodTotalResults = new Dictionary<int,double>();
            // Per-column sum for the current department, emitted and cleared only at department
            // summary rows.
            var resultSummaryTotalResults = new Dictionary<int, double>();
            // Seeds every column index with zero, so the later updates and reads by index always
            // find a key.
            for (var i = 0; i < _reportHeaders.Count; i++)
            {
                resultCategoryTotalBalances.Add(i, 0);
                periodTotalResults.Add(i, 0);
                resultSummaryTotalResults.Add(i, 0);
            }

            bool showExternalEmployeeId = false;
            int tempID;
            // If the value does not parse as an integer, the flag stays false and numeric
            // department ids are shown.
            if (int.TryParse(show_base_categories_in_reports, out tempID))
            {
                showExternalEmployeeId = DataHelper.Int2bool(tempID);
            }
            var culture = new CultureInfo(Spraakkode);
            // Sets the thread UI culture from Spraakkode, which culture-aware resource lookups
            // such as the WinTid texts below use.
            Thread.CurrentThread.CurrentUICulture = culture;
            xmlSerialisert.LoadXml("<Rapport></Rapport>");
            // Number of empty filler cells placed after the label cell in department and footer
            // rows, so totals line up under the category columns: four text columns plus the date
            // column with details, or three without the date.
            var dayRow = VisDetaljer ? 4 : 3;
            try
            {
                // Add header
                var innerNode = xmlSerialisert.CreateElement("header");
                innerNode.InnerText = WinTid.ResultReportSelectedCategories;
                // Each title element is inserted before the current first child, so the final
                // order is reversed: Tabell, periode, generert, header.
                xmlSerialisert.DocumentElement.InsertBefore(innerNode, xmlSerialisert.DocumentElement.FirstChild);

                // Add generated date
                innerNode = xmlSerialisert.CreateElement("generert");
                innerNode.InnerText = WinTid.Rapporter_Generert + " " + DataHelper.ConvertToShortDateString(DateTime.Today);
                xmlSerialisert.DocumentElement.InsertBefore(innerNode, xmlSerialisert.DocumentElement.FirstChild);

                // Add period
                innerNode = xmlSerialisert.CreateElement("periode");
                innerNode.InnerText = WinTid.WinTid_Generell_Periode + " " + DataHelper.ConvertToShortDateString(DateTimeInterval.Start) + "-" + DataHelper.ConvertToShortDateString(DateTimeInterval.End);
                xmlSerialisert.DocumentElement.InsertBefore(innerNode, xmlSerialisert.DocumentElement.FirstChild);

                var t = xmlSerialisert.CreateNode(XmlNodeType.Element, "Tabell", "");
                xmlSerialisert.DocumentElement.InsertBefore(t, xmlSerialisert.DocumentElement.FirstChild);

                var row = xmlSerialisert.CreateNode(XmlNodeType.Element, "Row", "");
                XmlAttribute useBold = xmlSerialisert.CreateAttribute("bold");
                useBold.Value = "1";
                row.Attributes.Append(useBold);
                t.AppendChild(row);

                // Columns Avdeling Nr.
                var departmentNrColumn = xmlSerialisert.CreateNode(XmlNodeType.Element, "Columns", "");
                innerNode = xmlSerialisert.CreateElement("verdi");
                innerNode.InnerText = WinTid.AvdelingFormAvdelingNr;
                departmentNrColumn.AppendChild(innerNode);
                row.AppendChild(departmentNrColumn);

                // Columns group name
                var departmentNameColumn = xmlSerialisert.CreateNode(XmlNodeType.Element, "Columns", "");
                innerNode = xmlSerialisert.CreateElement("verdi");
                innerNode.InnerText = WinTid.WinTid_Generell_Avdeling;
                departmentNameColumn.AppendChild(innerNode);
                row.AppendChild(departmentNameColumn);

                // Employee ID
                var employeeIdColumn = xmlSerialisert.CreateNode(XmlNodeType.Element, "Columns", "");
                innerNode = xmlSerialisert.CreateElement("verdi");
                innerNode.InnerText = WinTid.WinTid_Generell_Ansattnr;
                employeeIdColumn.AppendChild(innerNode);
                row.AppendChild(employeeIdColumn);

                // Employee Name
                var employeeNameColumn = xmlSerialisert.CreateNode(XmlNodeType.Element, "Columns", "");
                innerNode = xmlSerialisert.CreateElement("verdi");
                innerNode.InnerText = WinTid.WinTid_Generell_Ansatt;
                employeeNameColumn.AppendChild(innerNode);
                row.AppendChild(employeeNameColumn);

                // The date column exists only in detail mode; the rows below must add or skip a
                // cell to match.
                if (ShowDetails)
                {
                    // Timesheet date
                    var cDato = xmlSerialisert.CreateNode(XmlNodeType.Element, "Columns", "");
                    innerNode = xmlSerialisert.CreateElement("verdi");
                    innerNode.InnerText = WinTid.WinTid_Generell_Dato;
                    cDato.AppendChild(innerNode);
                    row.AppendChild(cDato);
                }

                foreach (var kategory in _reportHeaders)
                {
                    var cArbeidstid = xmlSerialisert.CreateNode(XmlNodeType.Element, "Columns", "");
                    innerNode = xmlSerialisert.CreateElement("verdi");
                    innerNode.InnerText = kategory.Value.KategoriKortNavn;
                    cArbeidstid.AppendChild(innerNode);
                    row.AppendChild(cArbeidstid);
                }
             
                // Entries are processed in sorted order. Category values are added to the sums on
                // every entry, and a summary row is written after the entry that ends a run.
                foreach (var dayResult in _reportResultList)
                {
                    // In detail mode each entry gets its own row with department, employee and
                    // date cells; otherwise no row is created and only the sums are updated.
                    if (ShowDetails)
                    {
                        row = xmlSerialisert.CreateNode(XmlNodeType.Element, "Row", "");
                        t.AppendChild(row);

                        var c = LagKolonne(xmlSerialisert, showExternalEmployeeId ? dayResult.DepartmentNoAlpha : dayResult.DepartmentId.ToString(), false);
                        row.AppendChild(c);

                        c = LagKolonne(xmlSerialisert, dayResult.DepartmentName, false);
                        row.AppendChild(c);

                        c = LagKolonne(xmlSerialisert, dayResult.ExternalEmployeeId.ToString(), false);
                        row.AppendChild(c);

                        c = LagKolonne(xmlSerialisert, dayResult.EmployeeName, false);
                        row.AppendChild(c);

                        c = LagKolonne(xmlSerialisert, dayResult.ResultDate.ConvertToShortDateString(), false);
                        row.AppendChild(c);
                    }                 

                    // Loop over selected categories
                    for (int i = 0; i < _reportHeaders.Count; i++)
                    {
                        var category = _reportHeaders[i];
                        // Takes the first result of this category for the day, or null when the
                        // employee has none.
                        var dayCategoryResult = dayResult.Results.Find(n => n.KategoriNr == category.Value.KategoriNr);
                        if (dayCategoryResult == null)
                        {
                            // An empty cell keeps later category values in their own columns on
                            // detail rows; in summary-only mode there is no row to fill.
                            if (ShowDetails)
                            {
                                var c = LagKolonne(xmlSerialisert, string.Empty, false);
                                row.AppendChild(c);
                            }
                        }
                        else
                        {
                            // Categories counted in days use the day-based corrected result,
                            // others the plain corrected result; the same value goes to all three
                            // running sums.
                            if (category.Value.KategoriDager == 1)
                            {
                                if (ShowDetails)
                                {
                                    // Two decimals with the current culture's separator, for
                                    // example 7.5 becomes "7.50".
                                    var s = string.Format("{0:0.00}", dayCategoryResult.KorrigertResultatDager);
                                    var c = LagKolonne(xmlSerialisert, s, true);
                                    row.AppendChild(c);
                                }
                                resultCategoryTotalBalances[i] = resultCategoryTotalBalances[i] + dayCategoryResult.KorrigertResultatDager;
                                periodTotalResults[i] = periodTotalResults[i] + dayCategoryResult.KorrigertResultatDager;
                                resultSummaryTotalResults[i] = resultSummaryTotalResults[i] + dayCategoryResult.KorrigertResultatDager;
                            }
                            else
                            {
                                if (ShowDetails)
                                {
                                    var s = string.Format("{0:0.00}", dayCategoryResult.KorrigertResultat);
                                    var c = LagKolonne(xmlSerialisert, s, true);
                                    row.AppendChild(c);
                                }
                                resultCategoryTotalBalances[i] = resultCategoryTotalBalances[i] + dayCategoryResult.KorrigertResultat;
                                periodTotalResults[i] = periodTotalResults[i] + dayCategoryResult.KorrigertResultat;
                                resultSummaryTotalResults[i] = resultSummaryTotalResults[i] + dayCategoryResult.KorrigertResultat;
                            }
                        }
                    }

                    // Set on the last entry of each position's run, so the employee sum here
                    // covers exactly that employee's days.
                    if (dayResult.IsEmployeeSummary)
                    {
                        if (ShowDetails)
                        {
                            row = xmlSerialisert.CreateNode(XmlNodeType.Element, "Row", "");
                            useBold = xmlSerialisert.CreateAttribute("bold");
                            useBold.Value = "1";
                            row.Attributes.Append(useBold);
                            t.AppendChild(row);

                            // In detail mode, one label cell holding the total text, external id
                            // and name, plus four empty cells, covers the four text columns and
                            // the date column.
                            var employeeSummaryDescription = string.Format("{0} {1} {2}", WinTid.AbsenceReportEmployeeTotal, dayResult.ExternalEmployeeId, dayResult.EmployeeName);
                            var c = LagKolonne(xmlSerialisert, employeeSummaryDescription, false);
                            row.AppendChild(c);

                            for (var j = 1; j <= 4; j++)
                            {
                                c = LagKolonne(xmlSerialisert, string.Empty, false);
                                row.AppendChild(c);
                            }
                        }
                        else
                        {
                            // In summary-only mode this row is the employee's only line, so it
                            // carries the same four identity cells as a detail row, without the
                            // date.
                            row = xmlSerialisert.CreateNode(XmlNodeType.Element, "Row", "");
                            t.AppendChild(row);

                            var c = LagKolonne(xmlSerialisert, showExternalEmployeeId ? dayResult.DepartmentNoAlpha : dayResult.DepartmentId.ToString() , false);
                            row.AppendChild(c);

                            c = LagKolonne(xmlSerialisert, dayResult.DepartmentName, false);
                            row.AppendChild(c);

                            c = LagKolonne(xmlSerialisert, dayResult.ExternalEmployeeId.ToString(), false);
                            row.AppendChild(c);

                            c = LagKolonne(xmlSerialisert, dayResult.EmployeeName, false);
                            row.AppendChild(c);
                        }

                        // Writes the employee sums for every category column, including zeros for
                        // categories the employee had no results in.
                        foreach (var total in resultCategoryTotalBalances)
                        {
                            var s = string.Format("{0:0.00}", total.Value);
                            var balanceItemCell = LagKolonne(xmlSerialisert, s, true);
                            row.AppendChild(balanceItemCell);
                        }

                        // Clearing after output starts the next employee's sums from zero; without
                        // it, totals would carry over between employees.
                        for (var j = 0; j < resultCategoryTotalBalances.Count; j++)
                        {
                            resultCategoryTotalBalances[j] = 0;
                        }
                    }

                    // Department rows appear only when sorting by department, because only then
                    // are a department's entries contiguous. In other sort orders the department
                    // sum is never written or cleared.
                    if (dayResult.IsDepartmentSummary && Sortering == SorteringTypeEnum.Avdeling)
                    {
                        row = xmlSerialisert.CreateNode(XmlNodeType.Element, "Row", "");
                        useBold = xmlSerialisert.CreateAttribute("bold");
                        useBold.Value = "1";
                        row.Attributes.Append(useBold);
                        t.AppendChild(row);

                        // Label cell followed by dayRow empty cells, so the totals start at the
                        // first category column.
                        var employeeSummaryDescription = WinTid.AbsenceReportEmployeeTotal + " " + WinTid.WinTid_Generell_Avdeling +" " + dayResult.DepartmentName;
                        var resultCell = LagKolonne(xmlSerialisert, employeeSummaryDescription, false);
                        row.AppendChild(resultCell);

                        for (var j = 1; j <= dayRow; j++)
                        {
                            resultCell = LagKolonne(xmlSerialisert, string.Empty, false);
                            row.AppendChild(resultCell);
                        }

                        foreach (var total in resultSummaryTotalResults)
                        {
                            var s = string.Format("{0:0.00}", total.Value);
                            var balanceItemCell = LagKolonne(xmlSerialisert, s, true);
                            row.AppendChild(balanceItemCell);
                        }

                        // Both dictionaries have one key per header, so this count also covers the
                        // department sums cleared here.
                        for (var j = 0; j < resultCategoryTotalBalances.Count; j++)
                        {
                            resultSummaryTotalResults[j] = 0;
                        }
                    }
                }

                // Footer
                row = xmlSerialisert.CreateNode(XmlNodeType.Element, "Row", "");
                // Grand-total row over all entries, written once after the loop.
                useBold = xmlSerialisert.CreateAttribute("bold");
                useBold.Value = "1";
                row.Attributes.Append(useBold);
                t.AppendChild(row);

                var c2Footer = LagKolonne(xmlSerialisert, WinTid.Mobil_TimeRegistrering_Total, false);
                row.AppendChild(c2Footer);

                for (var j = 1; j <= dayRow; j++)
                {
                    c2Footer = LagKolonne(xmlSerialisert, string.Empty, false);
                    row.AppendChild(c2Footer);
                }

                // With no entries, every footer total is zero, and with no columns, the footer has
                // only the label and filler cells.
                foreach (var total in periodTotalResults)
                {
                    var s = string.Format("{0:0.00}", total.Value);
                    var balanceItemCell = LagKolonne(xmlSerialisert, s, true);
                    row.AppendChild(balanceItemCell);
                }
            }
            catch (Exception ex)
            {
                Log.TraceCatch(ex);
                throw;
            }
            Log.TraceExit(xmlSerialisert);
            return xmlSerialisert;
        }

        /// <summary>
        /// Marks the entry that ends each run of equal PositionId as an employee summary and the
        /// entry that ends each run of equal DepartmentId as a department summary, by comparing
        /// each entry with the next. Example: positions A, A, B in one department flags entry 1 for
        /// the employee only, and entry 2, the last, for both. An empty list flags nothing.
        /// </summary>
        private void MarkSummaryGroups()
        {
            // A single entry is the last one, so it ends both runs; the loop below would flag it
            // the same way.
            if (_reportResultList.Count == 1)
            {
                _reportResultList[0].IsEmployeeSummary = true;
                _reportResultList[0].IsDepartmentSummary = true;
                return;
            }

            for (var i = 0; i < _reportResultList.Count; i++)
            {
                // The last entry has no next entry to compare with and always closes both the
                // final employee run and the final department run.
                if (i == _reportResultList.Count - 1)
                {
                    _reportResultList[i].IsEmployeeSummary = true;
                    _reportResultList[i].IsDepartmentSummary = true;
                }
                else
                {
                    if (_reportResultList[i].PositionId != _reportResultList[i + 1].PositionId)
                    {
                        _reportResultList[i].IsEmployeeSummary = true;
                    }
                    if (_reportResultList[i].DepartmentId != _reportResultList[i + 1].DepartmentId)
                    {
                        _reportResultList[i].IsDepartmentSummary = true;
                    }
                }
            }
        }
    }
}
