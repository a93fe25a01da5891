/*
 * Builds the XML for an overtime-with-reason report by merging two source documents: one holding
 * per-date results by category for each position, and one holding the reasons recorded for those
 * dates. The generator sorts the requested employee list, writes the header texts and a bold title
 * row whose category columns are the distinct kategori_nr values found in the result document,
 * then walks each employee day by day through the report period. Each day with results becomes a
 * row, with extra rows for any further reasons, followed by total rows written through
 * GenerateOvertimeDescTotalRow. A helper finds the position of a department number within a
 * department list.
 */
using MethodBoundaryAspect.Fody.Attributes;
using System;
using System.Collections.Generic;
using System.Data;
using System.Threading;
using System.Linq;
using System.Xml;
using System.Globalization;
using System.ServiceModel;

using SupportLibrary.Data;
using SupportLibrary.Helpers;
using SupportLibrary.Logging;

using Calmeria.Cargo;
using Calmeria.Cargo.Felles;
using Calmeria.Resources;
using Calmeria.Service;
using Calmeria.Service.Grunndata;
using Calmeria.Service.Ansatt;
using Calmeria.Cargo.Sikkerhet;
using Calmeria.Cargo.Grunndata;

namespace Calmeria.Service {
    public partial class RapporteringService : AbstractService {

        /// <summary>
        /// Returns a document whose root Rapport holds the header texts and a Tabell of
        /// Row/Columns/verdi elements. The result nodes in grunndoc and the reason nodes in
        /// begrunnelsedoc are matched to employees through their PositionId, and the
        /// _departmentList and _kategoriListeGrunndata fields are overwritten on each call.
        /// </summary>
        static XmlDocumentSerializable GenerereOvertidMedBegrunnelseXml(XmlDocument grunndoc, XmlDocument begrunnelsedoc, RapportUtvalgsCargo cargo, ITransactionHelper transaction) {
            Log.TraceEntry(grunndoc, begrunnelsedoc, cargo);
            EnhetService enhetsservice = new EnhetService();

            GrunndataService gservice = new GrunndataService();
            XmlDocumentSerializable xmldoc = new XmlDocumentSerializable();
            // Sets the UI culture of the current thread from the requested language code, so
            // culture-dependent lookups made later on this thread use that language; it is not
            // reset before the method returns.
            CultureInfo ci = new CultureInfo(cargo.SpraakKode);
            Thread.CurrentThread.CurrentUICulture = ci;
            RelationCargoList<AvdelingCargo> avdelingListe = null;
            Boolean filterAvdelingMotBruker = false;
            // The department column shows each department's Alfa code only when this system
            // setting exists and has the value "1"; otherwise it shows the department number and
            // no department list is loaded.
            WtSystemCargo ws = gservice.GetWtSystemValue(wtSystemNokkelEnum.avdeling_nr_alfa);
            if (ws != null) {
                if (ws.Value == "1") {
                    filterAvdelingMotBruker = true;
                    avdelingListe = enhetsservice.ListDepartment();
                }
            }

            xmldoc.LoadXml("<Rapport></Rapport>");
            try {
                // Maps department numbers to names; it is indexed by number both for the
                // department sort and for the name column of each row.
                _departmentList = enhetsservice.ListEnhet(EnhetsTypeEnum.Firma, transaction);
                EmployeeAssignmentCargoDictionaryList ansListe = cargo.AnsattListe;
                EmployeeService employeeService = new EmployeeService();
                // Keyed by PositionId and read for the employee-number column, so every position
                // in AnsattListe must have an entry here.
                Dictionary<long, long> exEmpIdPosId = employeeService.MapEmployeePositionIdToExternalEmployeeId(cargo.AnsattListe.Select((e) => (e.Value.PositionId)).ToList(), transaction);
                // Set only for the sort by employee name; it turns on the per-employee grand total
                // rows that join several positions of one employee.
                Boolean doEmpSort = false;
                switch (cargo.SorteringType) {
                    case SorteringTypeEnum.Ansatt:
                        ansListe.SortByLastNameFirstName();
                        doEmpSort = true;
                        break;
                    case SorteringTypeEnum.Avdeling:
                        ansListe.SortByDepartmentNameThenLastNameFirstName(_departmentList);
                        break;
                    case SorteringTypeEnum.ExternalEmployeeId:
                        ansListe.SortByExternalEmployeeIdPositionId(); break;
                }

                XmlElement el = xmldoc.CreateElement("header");
                el.InnerText = WinTid.WinTid_Generell_OtBegrunnelseRapport;
                // Each header element is inserted before the current first child, so the final
                // order is reversed: inserting header, generert, periode and Tabell in that order
                // leaves Tabell, periode, generert, header.
                xmldoc.DocumentElement.InsertBefore(el, xmldoc.DocumentElement.FirstChild);

                el = xmldoc.CreateElement("generert");
                el.InnerText = WinTid.Rapporter_Generert + " " + SupportLibrary.Data.DataHelper.ConvertToShortDateString(SupportLibrary.Helpers.TimeProvider.CurrentTime.Today());
                xmldoc.DocumentElement.InsertBefore(el, xmldoc.DocumentElement.FirstChild);

                el = xmldoc.CreateElement("periode");
                el.InnerText = WinTid.WinTid_Generell_Periode + " " + SupportLibrary.Data.DataHelper.ConvertToShortDateString(cargo.FraDato) + "-" + SupportLibrary.Data.DataHelper.ConvertToShortDateString(cargo.TilDato);
                xmldoc.DocumentElement.InsertBefore(el, xmldoc.DocumentElement.FirstChild);

                XmlNode tablenode = xmldoc.CreateNode(XmlNodeType.Element, "Tabell", "");
                xmldoc.DocumentElement.InsertBefore(tablenode, xmldoc.DocumentElement.FirstChild);

                // Title row, marked bold. Five fixed columns (department number, department,
                // employee number, employee, date) come first, then one column per category, then
                // the reason column.
                XmlNode overskriftsraddnode = xmldoc.CreateNode(XmlNodeType.Element, "Row", "");
                XmlAttribute ats = xmldoc.CreateAttribute("bold");
                ats.Value = "1";
                overskriftsraddnode.Attributes.Append(ats);
                tablenode.AppendChild(overskriftsraddnode);
                XmlNode colnode = xmldoc.CreateNode(XmlNodeType.Element, "Columns", "");
                el = xmldoc.CreateElement("verdi");
                el.InnerText = WinTid.AvdelingFormAvdelingNr;
                colnode.AppendChild(el);
                overskriftsraddnode.AppendChild(colnode);

                colnode = xmldoc.CreateNode(XmlNodeType.Element, "Columns", "");
                el = xmldoc.CreateElement("verdi");
                el.InnerText = WinTid.WinTid_Generell_Avdeling;
                colnode.AppendChild(el);
                overskriftsraddnode.AppendChild(colnode);

                colnode = xmldoc.CreateNode(XmlNodeType.Element, "Columns", "");
                el = xmldoc.CreateElement("verdi");
                el.InnerText = WinTid.WinTid_Generell_Ansattnr;
                colnode.AppendChild(el);
                overskriftsraddnode.AppendChild(colnode);

                colnode = xmldoc.CreateNode(XmlNodeType.Element, "Columns", "");
                el = xmldoc.CreateElement("verdi");
                el.InnerText = WinTid.WinTid_Generell_Ansatt;
                colnode.AppendChild(el);
                overskriftsraddnode.AppendChild(colnode);

                colnode = xmldoc.CreateNode(XmlNodeType.Element, "Columns", "");
                el = xmldoc.CreateElement("verdi");
                el.InnerText = WinTid.WinTid_Generell_Dato;
                colnode.AppendChild(el);
                overskriftsraddnode.AppendChild(colnode);

                _kategoriListeGrunndata = KategoriListeGrunndata(transaction);
                // Collects kategori_nr from every result node, so one category can appear many
                // times and in any order.
                XmlNodeList kategorilist = grunndoc.SelectNodes("resultatprdatorapport/resultatprdato/kategori_nr");
                KategoriListe kategoriListe = new KategoriListe();
                IdOgStrengListe kategoriListeId = new IdOgStrengListe();

                // After the loop, i is one more than the number of distinct categories.
                // kategoriListe is keyed 1 to i-1 in order of first appearance; for kategori_nr
                // values 5, 7, 5 it holds 1→5 and 2→7 and leaves i at 3.
                Int32 i = 1;
                foreach (XmlNode kategoriNode in kategorilist) {
                    // Skips categories that already have a column. Int32.Parse throws if a
                    // kategori_nr is not an integer.
                    if (!kategoriListeId.ContainsKey(Int32.Parse(kategoriNode.InnerText))) {
                        colnode = xmldoc.CreateNode(XmlNodeType.Element, "Columns", "");
                        el = xmldoc.CreateElement("verdi");
                        KategoriCargo kategoriCargo = _kategoriListeGrunndata[Int32.Parse(kategoriNode.InnerText)];
                        el.InnerText = kategoriCargo.KategoriNavn;
                        colnode.AppendChild(el);
                        overskriftsraddnode.AppendChild(colnode);
                        kategoriListe.Add(i, kategoriCargo);
                        kategoriListeId.Add(kategoriCargo.KategoriNr, kategoriCargo.KategoriNavn);
                        i++;
                    }
                }

                colnode = xmldoc.CreateNode(XmlNodeType.Element, "Columns", "");
                el = xmldoc.CreateElement("verdi");
                el.InnerText = WinTid.WinTid_Generell_OtBegrunnelse;
                colnode.AppendChild(el);
                overskriftsraddnode.AppendChild(colnode);

                // Each array has one slot per category column; slot k-1 belongs to
                // kategoriListe[k]. sumRow totals one position and is recreated for each one,
                // while doSumRow runs across the consecutive positions of one employee.
                Double[] sumRow = new Double[kategoriListe.Count];
                Double[] doSumRow = new Double[kategoriListe.Count];
                Int32 totalCount = 0;
                Int32 totalCountCargoList = ansListe.Count;
                List<EmployeeAssignmentCargo> orderedAnsLis = ansListe.Values.ToList<EmployeeAssignmentCargo>();
                foreach (EmployeeAssignmentCargo acargo in orderedAnsLis) {
                    XmlNodeList datalist = grunndoc.SelectNodes("resultatprdatorapport/resultatprdato[ansatt='" + acargo.PositionId + "']");
                    // Reasons are matched on ansatt_nr against the same PositionId as the results.
                    XmlNodeList doCommentlist = begrunnelsedoc.SelectNodes("otmedbegrunnelserapport/otmedbegrunnelse[ansatt_nr='" + acargo.PositionId + "']");
                    XmlDocumentFragment emplist = grunndoc.CreateDocumentFragment();
                    XmlDocumentFragment empCommentlist = begrunnelsedoc.CreateDocumentFragment();
                    string empname = acargo.LastName + ", " + acargo.FirstName;

                    // AppendChild moves each matched node out of its source document into the
                    // fragment, so the per-date searches below only look through this position's
                    // nodes.
                    foreach (XmlNode node in datalist) {
                        emplist.AppendChild(node);
                    }
                    foreach (XmlNode node in doCommentlist) {
                        empCommentlist.AppendChild(node);
                    }

                    Boolean hasResult = false;
                    sumRow = new Double[kategoriListe.Count];
                    // Visits every day from FraDato through TilDato inclusive; days with no result
                    // node for this position produce no row.
                    for (DateTime selectedDate = cargo.FraDato;
                                  selectedDate <= cargo.TilDato;
                                  selectedDate = selectedDate.AddDays(1)) {
                        // Dates are matched as text, so dato in the source documents must be
                        // written in the same short-date format that ConvertToShortDateString
                        // produces here.
                        XmlNodeList empnodelist = emplist.SelectNodes("resultatprdato[dato='" + SupportLibrary.Data.DataHelper.ConvertToShortDateString(selectedDate) + "']");
                        XmlNodeList empComList = empCommentlist.SelectNodes("otmedbegrunnelse[dato='" + SupportLibrary.Data.DataHelper.ConvertToShortDateString(selectedDate) + "']");

                        if (empnodelist.Count > 0) {
                            XmlNode rownode = xmldoc.CreateNode(XmlNodeType.Element, "Row", "");
                            tablenode.AppendChild(rownode);

                            colnode = xmldoc.CreateNode(XmlNodeType.Element, "Columns", "");
                            el = xmldoc.CreateElement("verdi");

                            // The department is looked up by AvdelingNr in the list loaded for the
                            // Alfa setting.
                            if (filterAvdelingMotBruker) {
                                AvdelingCargo an = avdelingListe.Find(a => a.AvdelingNr == acargo.Department);
                                el.InnerText = an.Alfa;
                            }

                            else {
                                el.InnerText = acargo.Department.ToString(CultureInfo.InvariantCulture);
                            }

                            colnode.AppendChild(el);
                            rownode.AppendChild(colnode);
                            string department = _departmentList[acargo.Department];

                            colnode = xmldoc.CreateNode(XmlNodeType.Element, "Columns", "");
                            el = xmldoc.CreateElement("verdi");
                            el.InnerText = department;
                            colnode.AppendChild(el);
                            rownode.AppendChild(colnode);

                            colnode = xmldoc.CreateNode(XmlNodeType.Element, "Columns", "");
                            el = xmldoc.CreateElement("verdi");
                            el.InnerText = exEmpIdPosId[acargo.PositionId].ToString(CultureInfo.InvariantCulture);
                            colnode.AppendChild(el);
                            rownode.AppendChild(colnode);

                            colnode = xmldoc.CreateNode(XmlNodeType.Element, "Columns", "");
                            el = xmldoc.CreateElement("verdi");
                            el.InnerText = empname;
                            colnode.AppendChild(el);
                            rownode.AppendChild(colnode);

                            colnode = xmldoc.CreateNode(XmlNodeType.Element, "Columns", "");
                            el = xmldoc.CreateElement("verdi");
                            // All nodes in empnodelist share this date, so the first node supplies
                            // the date text.
                            el.InnerText = empnodelist[0]["dato"].InnerText;
                            colnode.AppendChild(el);
                            rownode.AppendChild(colnode);
                            // sumrowidx moves in step with kid, so sumrowidx-1 is the array slot
                            // for the category in this column.
                            Int32 sumrowidx = 1;
                            // Writes one cell per category in title-row order. A cell stays empty
                            // when the day has no node for that category, so every row keeps the
                            // columns aligned.
                            for (Int32 kid = 1; kid < i; kid++) {
                                KategoriCargo kc = kategoriListe[kid];
                                colnode = xmldoc.CreateNode(XmlNodeType.Element, "Columns", "");
                                el = xmldoc.CreateElement("verdi");
                                // If several nodes on one day carry the same category, the cell
                                // shows the last one's text, but every value is added to the sums.
                                foreach (XmlNode node in empnodelist) {
                                    if (node["kategori_nr"].InnerText == kc.KategoriNr.ToString(CultureInfo.InvariantCulture)) {
                                        double val = 0;
                                        // Categories with KategoriDager 0 are hour-based and read
                                        // resultat_timer, converted to a number by splitting on
                                        // ":"; the others are day-based and read resultat_dager.
                                        if (kc.KategoriDager == 0) {
                                            el.InnerText = DataHelper.ConvertTimeToReportResult(cargo.VisDetaljer, node["resultat_timer"].InnerText);
                                            val = DataHelper.KonverterTidString2Double100Deler(node["resultat_timer"].InnerText, ":");
                                        }
                                        else {
                                            el.InnerText = node["resultat_dager"].InnerText;
                                            val = DataHelper.KonverterString2Double(node["resultat_dager"].InnerText);
                                        }
                                        sumRow[sumrowidx - 1] = sumRow[sumrowidx - 1] + val;
                                        doSumRow[sumrowidx - 1] = doSumRow[sumrowidx - 1] + val;
                                        // Set only when a category value was found, so a total row
                                        // is written only for positions that had at least one
                                        // value.
                                        hasResult = true;
                                    }
                                }
                                colnode.AppendChild(el);
                                rownode.AppendChild(colnode);
                                sumrowidx++;
                            }
                            // The first reason fills the reason cell of the day's row. Each
                            // further reason starts a new row of blank cells with only the reason
                            // filled in.
                            if (empComList.Count > 0) {
                                Boolean first = true;
                                foreach (XmlNode comnode in empComList) {
                                    if (first) {
                                        first = false;
                                    }
                                    else {
                                        rownode = xmldoc.CreateNode(XmlNodeType.Element, "Row", "");
                                        tablenode.AppendChild(rownode);
                                        // Writes i+4 blank cells, which is the five fixed columns
                                        // plus one per category. With two categories, i is 3 and j
                                        // runs 1 to 7, giving 7 blanks, so the reason lands in
                                        // cell 8, under the reason title.
                                        for (Int32 j = 1; j < i + 5; j++) {
                                            colnode = xmldoc.CreateNode(XmlNodeType.Element, "Columns", "");
                                            el = xmldoc.CreateElement("verdi");
                                            colnode.AppendChild(el);
                                            rownode.AppendChild(colnode);
                                        }
                                    }
                                    colnode = xmldoc.CreateNode(XmlNodeType.Element, "Columns", "");
                                    el = xmldoc.CreateElement("verdi");
                                    // A reason node without a stempling_begrunnelse child gives
                                    // null here; the resulting exception is caught and the cell is
                                    // left empty.
                                    try {
                                        el.InnerText = comnode["stempling_begrunnelse"].InnerText;
                                    }
                                    catch (NullReferenceException) {
                                        el.InnerText = String.Empty;
                                    }
                                    colnode.AppendChild(el);
                                    rownode.AppendChild(colnode);
                                }
                            }
                            else {
                                // An empty reason cell keeps the row as wide as the title row.
                                colnode = xmldoc.CreateNode(XmlNodeType.Element, "Columns", "");
                                el = xmldoc.CreateElement("verdi");
                                colnode.AppendChild(el);
                                rownode.AppendChild(colnode);
                            }

                        }
                    }
                    // Totals row for this position alone, built from sumRow.
                    if (hasResult) {
                        GenerateOvertimeDescTotalRow(tablenode, xmldoc, kategoriListe, WinTid.MinTid_AkkumulerteResultater_Totalt,
                                                     cargo.VisDetaljer, sumRow);
                    }
                    if (doEmpSort) {
                        Int32 empId = acargo.EmployeeId;
                        // nextEmpId is -1 after the last entry, which ends the current run.
                        // Grouping only joins positions of one EmployeeId that sit next to each
                        // other in the sorted list.
                        Int32 tmpIndex = orderedAnsLis.IndexOf(acargo);
                        Int32 nextEmpId = tmpIndex + 1 == totalCountCargoList ? -1 : orderedAnsLis[tmpIndex + 1].EmployeeId;
                        if (hasResult) {
                            // totalCount counts how many positions in the current run had results.
                            totalCount++;
                        }
                        // The grand total is written only when at least two positions of the same
                        // employee had results and the run ends here. For example, positions A and
                        // B of employee 42 that both have results: after A, totalCount is 1 and
                        // the next entry is still 42, so nothing is written; after B, totalCount
                        // is 2 and the run ends, so the row is written.
                        if (totalCount > 1 && empId != nextEmpId) {
                            GenerateOvertimeDescTotalRow(tablenode, xmldoc, kategoriListe, WinTid.MinTid_AkkumulerteResultater_Totalt + " " + empname,
                                                         cargo.VisDetaljer, doSumRow);
                        }
                        // At the end of a run the counter and doSumRow are cleared for the next
                        // employee.
                        if (empId != nextEmpId) {
                            totalCount = 0;
                            doSumRow = new Double[kategoriListe.Count];
                        }
                    }
                }
            }
            catch (Exception ex) {
                // Logs the exception and rethrows it with its original stack, so no partial report
                // is returned.
                Log.TraceCatch(ex);
                throw;
            }
            Log.TraceExit(xmldoc);
            return xmldoc;
        }

        /// <summary>
        /// Returns the zero-based index of the last entry whose AvdelingNr equals avdelingNr,
        /// scanning the whole list. With numbers 10, 20, 20 and a search for 20 it returns 2. When
        /// nothing matches it returns 0, which is the same result as a match on the first entry.
        /// </summary>
        static Int32 FinnAvdelingCargoFraListe(RelationCargoList<AvdelingCargo> avdelingListe, Int32 avdelingNr) {
            Int32 retVal = 0;
            Int32 tmpCount = 0;
            foreach (AvdelingCargo avdelingCargo in avdelingListe)
            {
                if (avdelingCargo.AvdelingNr == avdelingNr)
                {
                    retVal = tmpCount;
                }
                tmpCount++;
            }
            return retVal;
        }
    }
}
