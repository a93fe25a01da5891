/*
 * Turns a flat XML of per-day result records into a localized report document whose "Tabell" holds
 * one row per employee and day, plus a bold totals row after each employee who has any matching
 * category value. The column set is fixed at five identity columns followed by one numeric column
 * per distinct category number found in the source XML, in first-appearance order. Per-category
 * sums are kept in a fresh array for each employee and written out as that employee's totals row.
 * Resource strings are looked up after the thread UI culture has been set from the request's
 * language code.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Xml;
using Calmeria.Cargo;
using Calmeria.Cargo.Felles;
using Calmeria.Cargo.Grunndata;
using Calmeria.Cargo.Sikkerhet;
using Calmeria.DataAccess.Grunndata;
using Calmeria.Resources;
using Calmeria.Service.Ansatt;
using Calmeria.Service.Grunndata;
using log4net;
using SupportLibrary.Data;
using SupportLibrary.Helpers;
using SupportLibrary.Logging;
using SupportLibrary.SupportLib;

namespace Calmeria.Service
{
    public partial class RapporteringService : AbstractService
    {
        /// <summary>
        /// Expects grunndoc to hold resultatprdatorapport/resultatprdato records with ansatt, dato,
        /// kategori_nr, resultat_timer and resultat_dager children; the employee list, period and
        /// sort order come from cargo. The source document is changed along the way, because each
        /// employee's record nodes are moved out of it.
        /// </summary>
        private XmlDocumentSerializable GenerereResultatPrDatoXmlFromListe(XmlDocument grunndoc, RapportUtvalgsCargo cargo, ITransactionHelper transaction)
        {
            Log.TraceEntry(grunndoc, cargo);
            EnhetService enhetService = new EnhetService();
            var doc = new XmlDocumentSerializable();
            // Built from cargo.SpraakKode, so an unknown language code makes the CultureInfo
            // constructor throw before any work is done.
            var cultureInfoToUse = new CultureInfo(cargo.SpraakKode);
            bool vFirma = false;
            RelationCargoList<AvdelingCargo> avdelingListe = null;
            var grunndataService = new GrunndataService();
            // When this system value is "1", the department-number column shows each department's
            // Alfa code from avdelingListe instead of the numeric department number.
            var inkluderCalmeriaFirmaVerdi = grunndataService.GetWtSystemValue(wtSystemNokkelEnum.avdeling_nr_alfa, transaction);
            if (inkluderCalmeriaFirmaVerdi != null && inkluderCalmeriaFirmaVerdi.Value == "1")
            {
                vFirma = true;
                avdelingListe = enhetService.ListDepartment(transaction);
            }
            // Set before any WinTid lookup, so every header, label and total caption comes out in
            // the requested language; the culture stays on the thread after the method returns.
            System.Threading.Thread.CurrentThread.CurrentUICulture = cultureInfoToUse;
            // Starts as an empty Rapport root; every top-level element below is then inserted as
            // the first child.
            doc.LoadXml("<Rapport></Rapport>");
            try
            {
                // Stored in a field that the department sort and the department-name column both
                // read, so it must be filled before sorting.
                _departmentList = enhetService.ListEnhet(EnhetsTypeEnum.Avdeling, transaction);

                EmployeeAssignmentCargoDictionaryList ansattListe = cargo.AnsattListe;
                EmployeeService employeeService = new EmployeeService();
                // Maps each PositionId in the request to an external employee number; the data
                // rows later look up this map by the ansatt value of each record.
                var ansattListeExtReference =
                    employeeService.MapEmployeePositionIdToExternalEmployeeId(cargo.AnsattListe.Select(e => e.Value.PositionId).ToList());

                // Any other sort type leaves the employee list in its existing order.
                switch (cargo.SorteringType)
                {
                    case SorteringTypeEnum.Ansatt:
                        ansattListe.SortByLastNameFirstName();
                        break;
                    case SorteringTypeEnum.Avdeling:
                        ansattListe.SortByDepartmentNameThenLastNameFirstName(_departmentList);
                        break;
                    case SorteringTypeEnum.ExternalEmployeeId:
                        ansattListe.SortByExternalEmployeeIdPositionId();
                        break;
                }

                var head = doc.CreateElement("header");
                // The same layout serves two report types; only this title text differs.
                if (cargo.RapportType == RapportTypeEnum.TilleggRegistreringerRapport)
                {
                    head.InnerText = WinTid.Rapporter_Tilleggsregistreringer;
                }
                else
                {
                    head.InnerText = WinTid.WinTid_Rapporter_ResultaterPrDag;
                }
                // Because each of these four elements is inserted before the current first child,
                // the final order is reversed: Tabell, periode, generert, header.
                doc.DocumentElement.InsertBefore(head, doc.DocumentElement.FirstChild);

                head = doc.CreateElement("generert");
                head.InnerText = WinTid.Rapporter_Generert + " " +
                    DataHelper.ConvertToShortDateString(TimeProvider.CurrentTime.Today());
                doc.DocumentElement.InsertBefore(head, doc.DocumentElement.FirstChild);

                head = doc.CreateElement("periode");
                head.InnerText = WinTid.WinTid_Generell_Periode + " " +
                                    DataHelper.ConvertToShortDateString(cargo.FraDato) +
                                    "-" +
                                    DataHelper.ConvertToShortDateString(cargo.TilDato);
                doc.DocumentElement.InsertBefore(head, doc.DocumentElement.FirstChild);

                // All data and total rows go into this single table element, in the order they are
                // appended.
                XmlNode tabell = doc.CreateNode(XmlNodeType.Element, "Tabell", "");
                doc.DocumentElement.InsertBefore(tabell, doc.DocumentElement.FirstChild);
                // Hode
                XmlNode row = doc.CreateNode(XmlNodeType.Element, "Row", "");
                // The header row is flagged bold, and the same flag marks each employee's totals
                // row.
                XmlAttribute attrBold = doc.CreateAttribute("bold");
                attrBold.Value = "1";
                row.Attributes.Append(attrBold);
                tabell.AppendChild(row);

                // These five header cells fix the column order that every data row and totals row
                // must follow: department number, department name, employee number, employee name,
                // date.
                XmlNode col = doc.CreateNode(XmlNodeType.Element, "Columns", "");
                head = doc.CreateElement("verdi");
                head.InnerText = WinTid.AvdelingFormAvdelingNr;
                col.AppendChild(head);
                row.AppendChild(col);

                col = doc.CreateNode(XmlNodeType.Element, "Columns", "");
                head = doc.CreateElement("verdi");
                head.InnerText = WinTid.WinTid_Generell_Avdeling;
                col.AppendChild(head);
                row.AppendChild(col);

                col = doc.CreateNode(XmlNodeType.Element, "Columns", "");
                head = doc.CreateElement("verdi");
                head.InnerText = WinTid.WinTid_Generell_Ansattnr;
                col.AppendChild(head);
                row.AppendChild(col);

                col = doc.CreateNode(XmlNodeType.Element, "Columns", "");
                head = doc.CreateElement("verdi");
                head.InnerText = WinTid.WinTid_Generell_Ansatt;
                col.AppendChild(head);
                row.AppendChild(col);

                col = doc.CreateNode(XmlNodeType.Element, "Columns", "");
                head = doc.CreateElement("verdi");
                head.InnerText = WinTid.WinTid_Generell_Dato;
                col.AppendChild(head);
                row.AppendChild(col);

                // The category master data is cached in a field and indexed by category number to
                // resolve each column's name and its hours/days type.
                _kategoriListeGrunndata = KategoriListeGrunndata(transaction);

                // Every record contributes its kategori_nr, so one category normally shows up many
                // times; duplicates are filtered below.
                XmlNodeList kategoriNrNodeList = grunndoc.SelectNodes("resultatprdatorapport/resultatprdato/kategori_nr");
                KategoriListe kategoriListe = new KategoriListe();
                IdOgStrengListe kategoriNrKategoriNavnListe = new IdOgStrengListe();
                // Column positions start at 1; after the loop this counter is one past the last
                // category, for example 4 when three distinct categories are found.
                int valgtKategoriNr = 1;
                foreach (XmlNode item in kategoriNrNodeList)
                {
                    // A kategori_nr that is not an integer makes int.Parse throw here. The first
                    // occurrence of each number adds a column, for example the values 3, 5, 3, 2
                    // give columns for 3, 5 and 2 at positions 1, 2 and 3.
                    if (kategoriNrKategoriNavnListe.ContainsKey(int.Parse(item.InnerText)) == false)
                    {
                        col = doc.CreateNode(XmlNodeType.Element, "Columns", "");
                        head = doc.CreateElement("verdi");
                        attrBold = doc.CreateAttribute("numeric");
                        attrBold.Value = "1";
                        col.Attributes.Append(attrBold);
                        KategoriCargo grunndataRecord = _kategoriListeGrunndata[int.Parse(item.InnerText)];
                        head.InnerText = grunndataRecord.KategoriNavn;
                        col.AppendChild(head);
                        row.AppendChild(col);

                        kategoriListe.Add(valgtKategoriNr, grunndataRecord);
                        kategoriNrKategoriNavnListe.Add(grunndataRecord.KategoriNr, grunndataRecord.KategoriNavn);
                        valgtKategoriNr++;
                    }
                }
                // One accumulator slot per category column, at index position minus one; it is
                // reallocated for each employee below.
                double[] akumulertResultatPrValgtKategori = new double[kategoriListe.Count];

                {
                    int antallAnsattlisteCargos = ansattListe.Count;
                    foreach (EmployeeAssignmentCargo acargo in ansattListe.Values)
                    {
                        // The XPath compares the ansatt text with the invariant-culture
                        // PositionId, so the source values must be written in the same plain digit
                        // form.
                        XmlNodeList ansattListeNodeList = grunndoc.SelectNodes("resultatprdatorapport/resultatprdato[ansatt='" + acargo.PositionId.ToString(CultureInfo.InvariantCulture) + "']");
                        XmlDocumentFragment ansattListeXmlDocumentFragment = grunndoc.CreateDocumentFragment();
                        {
                            foreach (XmlNode node in ansattListeNodeList)
                            {
                                // AppendChild moves a node that already has a parent, so these
                                // records leave grunndoc and only this fragment holds them; later
                                // employees search a smaller document.
                                ansattListeXmlDocumentFragment.AppendChild(node);
                            }
                            // Walks every calendar day from FraDato to TilDato inclusive; if
                            // FraDato is later than TilDato, this employee gets no rows and no
                            // totals.
                            DateTime dateToCheck = cargo.FraDato;

                            bool inneholderAnsattData = false;
                            // Reset so the totals row reflects only this employee's days.
                            akumulertResultatPrValgtKategori = new double[kategoriListe.Count];
                            while (dateToCheck <= cargo.TilDato)
                            {
                                // Day matching is by text, so the dato values must use the same
                                // short-date format that ConvertToShortDateString produces for the
                                // current culture.
                                XmlNodeList personDag = ansattListeXmlDocumentFragment.SelectNodes("resultatprdato[dato='" +
                                                                                                  DataHelper.ConvertToShortDateString(dateToCheck) +
                                                                                                  "']");
                                // Days with no records produce no row at all, so the table skips
                                // gaps instead of showing empty days.
                                if (personDag.Count > 0)
                                {
                                    XmlNode dataNode = doc.CreateNode(XmlNodeType.Element, "Row", "");
                                    tabell.AppendChild(dataNode);
                                    var seksjonNavn = _departmentList[acargo.Department];

                                    col = doc.CreateNode(XmlNodeType.Element, "Columns", "");
                                    head = doc.CreateElement("verdi");
                                    // If the system value enabled Alfa codes, the department is
                                    // looked up in the full department list by its number.
                                    if (vFirma)
                                    {
                                        AvdelingCargo findAvdeling = avdelingListe.Find(a => a.AvdelingNr == acargo.Department);
                                        head.InnerText = findAvdeling.Alfa;
                                    }
                                    else
                                    {
                                        head.InnerText = acargo.Department.ToString(CultureInfo.InvariantCulture);
                                    }
                                    col.AppendChild(head);
                                    dataNode.AppendChild(col);

                                    seksjonNavn = _departmentList[acargo.Department];

                                    col = doc.CreateNode(XmlNodeType.Element, "Columns", "");
                                    head = doc.CreateElement("verdi");
                                    head.InnerText = seksjonNavn;
                                    col.AppendChild(head);
                                    dataNode.AppendChild(col);

                                    col = doc.CreateNode(XmlNodeType.Element, "Columns", "");
                                    head = doc.CreateElement("verdi");
                                    // The employee-number column shows the external number mapped
                                    // from the record's ansatt value, which is parsed as Int64 for
                                    // the lookup.
                                    head.InnerText = ansattListeExtReference[Convert.ToInt64(personDag[0]["ansatt"].InnerText)].ToString(CultureInfo.InvariantCulture);
                                    col.AppendChild(head);
                                    dataNode.AppendChild(col);
                                    // Rendered as "LastName, FirstName".
                                    var ansattNavn = acargo.LastName + ", " + acargo.FirstName;

                                    col = doc.CreateNode(XmlNodeType.Element, "Columns", "");
                                    head = doc.CreateElement("verdi");
                                    head.InnerText = ansattNavn;
                                    col.AppendChild(head);
                                    dataNode.AppendChild(col);

                                    col = doc.CreateNode(XmlNodeType.Element, "Columns", "");
                                    head = doc.CreateElement("verdi");
                                    // The date cell copies the record's own dato text rather than
                                    // reformatting dateToCheck.
                                    head.InnerText = personDag[0]["dato"].InnerText;
                                    col.AppendChild(head);
                                    dataNode.AppendChild(col);

                                    // Tracks k in step, so the accumulator index for column k is k
                                    // minus one.
                                    int akumulertValgtKategoriValue = 1;
                                    for (int k = 1; k < valgtKategoriNr; k++)
                                    {
                                        KategoriCargo valgtKategoriGrunndata = kategoriListe[k];
                                        col = doc.CreateNode(XmlNodeType.Element, "Columns", "");
                                        head = doc.CreateElement("verdi");
                                        attrBold = doc.CreateAttribute("numeric");
                                        attrBold.Value = "1";
                                        col.Attributes.Append(attrBold);
                                        // A cell is appended for every category column even when
                                        // no record matches, so the columns stay aligned with the
                                        // header and the cell stays empty.
                                        double ExtTimeResultValue = 0.00;
                                        foreach (XmlNode node in personDag)
                                        {
                                            // Category numbers are compared as invariant-culture
                                            // text against the record's kategori_nr.
                                            if (node["kategori_nr"].InnerText == valgtKategoriGrunndata.KategoriNr.ToString(CultureInfo.InvariantCulture))
                                            {
                                                // KategoriDager 0 marks an hours category: the cell
                                                // shows resultat_timer as written, and the value
                                                // summed is that time string converted with ":" as
                                                // the separator.
                                                if (valgtKategoriGrunndata.KategoriDager == 0)
                                                {
                                                    head.InnerText = node["resultat_timer"].InnerText;
                                                    ExtTimeResultValue = DataHelper.KonverterTidString2Double100Deler(node["resultat_timer"].InnerText, ":");
                                                }
                                                else
                                                {
                                                    // Any other KategoriDager value treats the category
                                                    // as days, taking resultat_dager as a plain number.
                                                    head.InnerText = node["resultat_dager"].InnerText;
                                                    ExtTimeResultValue = DataHelper.KonverterString2Double(node["resultat_dager"].InnerText);
                                                }
                                                // When several records on one day share a category,
                                                // all of them add to the total, but the cell text
                                                // shows only the last one.
                                                akumulertResultatPrValgtKategori[(akumulertValgtKategoriValue) - 1] = akumulertResultatPrValgtKategori[(akumulertValgtKategoriValue) - 1] + ExtTimeResultValue;
                                                inneholderAnsattData = true;
                                            }
                                        }
                                        // After the loop, the column position moves on by one
                                        // whether or not a value was found.
                                        col.AppendChild(head);
                                        dataNode.AppendChild(col);
                                        akumulertValgtKategoriValue = akumulertValgtKategoriValue + 1;
                                    }                                    
                                }
                                dateToCheck = dateToCheck.AddDays(1);
                            }
                            // A totals row is written only if at least one record matched a
                            // selected category; an employee whose records all fall outside the
                            // columns gets day rows but no totals row.
                            if (inneholderAnsattData)
                            {
                                row = doc.CreateNode(XmlNodeType.Element, "Row", "");
                                attrBold = doc.CreateAttribute("bold");
                                attrBold.Value = "1";
                                row.Attributes.Append(attrBold);
                                // Inserting after the current last child places the totals
                                // directly under this employee's day rows.
                                tabell.InsertAfter(row, tabell.LastChild);

                                // Tom
                                col = doc.CreateNode(XmlNodeType.Element, "Columns", "");
                                head = doc.CreateElement("verdi");
                                col.AppendChild(head);
                                row.AppendChild(col);

                                col = doc.CreateNode(XmlNodeType.Element, "Columns", "");
                                head = doc.CreateElement("verdi");
                                col.AppendChild(head);
                                row.AppendChild(col);

                                col = doc.CreateNode(XmlNodeType.Element, "Columns", "");
                                head = doc.CreateElement("verdi");
                                col.AppendChild(head);
                                row.AppendChild(col);

                                col = doc.CreateNode(XmlNodeType.Element, "Columns", "");
                                head = doc.CreateElement("verdi");
                                col.AppendChild(head);
                                row.AppendChild(col);

                                col = doc.CreateNode(XmlNodeType.Element, "Columns", "");
                                head = doc.CreateElement("verdi");
                                head.InnerText = WinTid.MinTid_AkkumulerteResultater_Totalt;
                                col.AppendChild(head);
                                row.AppendChild(col);

                                // Goes over the same positions 1..Count as the header, reading the
                                // accumulator at i minus one.
                                for (int i = 1, j = (kategoriListe.Count); i <= j; i++)
                                {
                                    KategoriCargo kategoriCargo = kategoriListe[i];
                                    col = doc.CreateNode(XmlNodeType.Element, "Columns", "");
                                    head = doc.CreateElement("verdi");
                                    attrBold = doc.CreateAttribute("numeric");
                                    attrBold.Value = "1";
                                    col.Attributes.Append(attrBold);
                                    // Hours totals are converted back from the summed decimal
                                    // value into a time string; day totals are shown with two
                                    // decimals.
                                    if (kategoriCargo.KategoriDager == 0)
                                    {
                                        head.InnerText = DataHelper.Konverter100Til60deler(akumulertResultatPrValgtKategori[i - 1]);
                                    }
                                    else
                                    {
                                        // The sum is turned into a string with the current
                                        // culture, parsed back by StringParser.KonverterTilTall,
                                        // and then formatted with the pattern "0.00".
                                        head.InnerText = string.Format("{0:0.00}", StringParser.KonverterTilTall(akumulertResultatPrValgtKategori[i - 1].ToString()));
                                    }
                                    col.AppendChild(head);
                                    row.AppendChild(col);
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // The exception is logged and rethrown with the throw statement alone, so callers
                // see the original stack trace.
                Log.TraceCatch(ex);
                throw;
            }
            Log.TraceExit(doc);
            // The returned document contains only Rapport and its generated children; grunndoc is
            // left without the record nodes that were moved into the per-employee fragments.
            return doc;
        }
    }
}
