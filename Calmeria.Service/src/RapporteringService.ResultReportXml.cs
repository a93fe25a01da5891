/*
 * Builds a localized result report as an XML document, and turns registration type codes into
 * display descriptions using cached master-data lists. The report builder walks the sorted
 * employee assignments and writes one table row per employee that has results. Along the way it
 * adds up per-category totals for the current department and for the whole report, and writes
 * department subtotal rows when the report is sorted by department. Master data is loaded through
 * one dispatcher that maps a list kind to a service call. Static fields on the class keep the
 * loaded category, registration-type and department lists, so they hold whatever the most recent
 * call loaded and are shared by every caller.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Xml;
using Newtonsoft.Json;
using SupportLibrary.Data;
using SupportLibrary.Helpers;
using SupportLibrary.Logging;
using Calmeria.Cargo;
using Calmeria.Cargo.Config;
using Calmeria.Cargo.Felles;
using Calmeria.Cargo.Grunndata;
using Calmeria.Cargo.Konfigurasjon;
using Calmeria.Cargo.Resultat;
using Calmeria.Cargo.Sikkerhet;
using Calmeria.Resources;
using Calmeria.Service.Ansatt;
using Calmeria.Service.Grunndata;
using Calmeria.Service.Jobb;
using Calmeria.Service.Sikkerhet;

namespace Calmeria.Service
{
    public partial class RapporteringService : AbstractService
    {
        #region Public Methods

        /// <summary>
        /// Returns a document whose root Rapport holds a Tabell element plus period, generation and
        /// title texts. The table has one bold heading row and one row per employee present in both
        /// the assignment list and the result list with at least one result. Bold subtotal rows
        /// follow each department when sorting by department, and a final bold grand-total row
        /// closes the table. Every row starts with four fixed cells followed by one numeric cell
        /// per entry in kliste, so all rows line up under the category headings.
        /// </summary>
        private static XmlDocumentSerializable GenerereResultatXmlFromListe(ResultaterTilGodkjenningListe liste,
                                                                            RapportUtvalgsCargo cargo,
                                                                            KategoriOppsettListe kliste, ITransactionHelper transaction)
        {
            Log.TraceEntry(liste, cargo, kliste);


            // Initiate
            var xmldoc = new XmlDocumentSerializable();
            var gs = new GrunndataService();
            // Grand totals per category for the whole report, indexed j - 1 because kliste is read
            // with keys 1 to Count; it is never reset and feeds the final total row.
            var kategoriListe = new double[kliste.Count];      // TOTAL variable
            // Subtotals for the department currently being written. They are replaced with a fresh
            // zeroed array each time a department subtotal row is emitted, so every department
            // starts from zero.
            var kategoriListe2 = new double[kliste.Count];      // TEMP variable
            var sortByDepartment = false;
            var departmentsAsName = false;
            // int.MinValue marks that no employee row has been written yet, which keeps the first
            // department seen from closing an earlier department that does not exist.
            var avdelingId = int.MinValue;
            var es = new EnhetService();
            RelationCargoList<AvdelingCargo> dlist = null;
            var cultureInfo = new CultureInfo(cargo.SpraakKode);
            // Setting the UI culture makes the resource strings used for headings appear in the
            // language given by cargo.SpraakKode. Number parsing and formatting below use
            // CurrentCulture, which this line does not change.
            Thread.CurrentThread.CurrentUICulture = cultureInfo;
            // This system value decides the content of the first column. Any non-empty value other
            // than "0" switches to the department's alphanumeric code, for which the department
            // list is loaded once here; otherwise the numeric department id is printed.
            string avdelingNavnISortering = gs.HentWTSystemVerdi(wtSystemNokkelEnum.avdeling_nr_alfa, transaction);
            if (string.IsNullOrEmpty(avdelingNavnISortering) == false && avdelingNavnISortering != "0")
            {
                departmentsAsName = true;
                dlist = es.ListDepartment(transaction);
            }

            xmldoc.LoadXml("<Rapport></Rapport>");

            try
            {
                // Get company list (organisation)
                _departmentList = es.ListEnhet(EnhetsTypeEnum.Avdeling, transaction);


                // Create attribute list (if SortByDepartmentNameThenLastNameFirstName, check "Treealternative" to know what department a user belongs)
                EmployeeAssignmentCargoDictionaryList attributeList = cargo.AnsattListe;

                // External employee id (id from customers employee database)
                var employeeService = new EmployeeService();
                // Built once for every assigned position, so the row loop can read each employee's
                // external number by position id without another service call.
                var employeePositionIdExternalEmployeeIsDictionary = employeeService.MapEmployeePositionIdToExternalEmployeeId(attributeList.Select(e => e.Value.PositionId).ToList(), transaction); //extra is employee id from external system for instance PAGA, Kon2000, etc.

                #region Sorting and return format
                // Sorting rearranges attributeList in place before any row is written; any other
                // SorteringType keeps the existing order. Only the department sort turns on
                // subtotal rows, and those subtotals depend on that sort keeping each department's
                // employees next to each other.
                switch (cargo.SorteringType)
                {
                    case SorteringTypeEnum.Ansatt:
                        attributeList.SortByLastNameFirstName();
                        break;
                    case SorteringTypeEnum.Avdeling:
                        attributeList.SortByDepartmentNameThenLastNameFirstName(_departmentList);
                        sortByDepartment = true;
                        break;
                    case SorteringTypeEnum.ExternalEmployeeId:
                        attributeList.SortByExternalEmployeeIdPositionId();
                        break;
                }
                #endregion

                // Header
                XmlNode subHeader = xmldoc.CreateElement("header");
                subHeader.InnerText = WinTid.Rapporter_Resultatrapport;
                // Each of these elements is inserted before the current first child, so they end
                // up in reverse order of creation: Tabell, periode, generert, header.
                xmldoc.DocumentElement.InsertBefore(subHeader, xmldoc.DocumentElement.FirstChild);

                // Generated
                subHeader = xmldoc.CreateElement("generert");
                // The generation text uses today's date from TimeProvider, not the report period.
                subHeader.InnerText = WinTid.Rapporter_Generert + " " + TimeProvider.CurrentTime.Today().ConvertToShortDateString();
                xmldoc.DocumentElement.InsertBefore(subHeader, xmldoc.DocumentElement.FirstChild);

                // Period
                subHeader = xmldoc.CreateElement("periode");
                subHeader.InnerText = WinTid.WinTid_Generell_Periode + " " + cargo.FraDato.ConvertToShortDateString() + "-" +
                                   cargo.TilDato.ConvertToShortDateString();
                xmldoc.DocumentElement.InsertBefore(subHeader, xmldoc.DocumentElement.FirstChild);

                //Define Table
                var table = xmldoc.CreateNode(XmlNodeType.Element, "Tabell", "");
                xmldoc.DocumentElement.InsertBefore(table, xmldoc.DocumentElement.FirstChild);

                //header
                var headRow = xmldoc.CreateNode(XmlNodeType.Element, "Row", ""); // append for later
                // A bold attribute of "1" marks heading and total rows, while the numeric
                // attribute set further down marks category cells.
                XmlAttribute att = xmldoc.CreateAttribute("bold");
                att.Value = "1";
                headRow.Attributes.Append(att);
                table.AppendChild(headRow);

                // Department number
                var childNodefirst = xmldoc.CreateNode(XmlNodeType.Element, "Columns", "");
                subHeader = xmldoc.CreateElement("verdi");
                subHeader.InnerText = WinTid.AvdelingFormAvdelingNr;
                childNodefirst.AppendChild(subHeader);
                headRow.AppendChild(childNodefirst);

                // Department
                childNodefirst = xmldoc.CreateNode(XmlNodeType.Element, "Columns", "");
                subHeader = xmldoc.CreateElement("verdi");
                subHeader.InnerText = WinTid.WinTid_Generell_Avdeling;
                childNodefirst.AppendChild(subHeader);
                headRow.AppendChild(childNodefirst);
                // External Employee Id
                childNodefirst = xmldoc.CreateNode(XmlNodeType.Element, "Columns", "");
                subHeader = xmldoc.CreateElement("verdi");
                subHeader.InnerText = WinTid.WinTid_Generell_Ansattnr;
                childNodefirst.AppendChild(subHeader);
                headRow.AppendChild(childNodefirst);

                // Employee
                childNodefirst = xmldoc.CreateNode(XmlNodeType.Element, "Columns", "");
                subHeader = xmldoc.CreateElement("verdi");
                subHeader.InnerText = WinTid.WinTid_Generell_Ansatt;
                childNodefirst.AppendChild(subHeader);
                headRow.AppendChild(childNodefirst);

                // Loads or reuses the cached category master data, keyed by category number, which
                // gives each category its display name and its KategoriDager value.
                _kategoriListeGrunndata = KategoriListeGrunndata(transaction);


                // List all the columns 
                for (var j = 1; j <= kliste.Count; j++)
                {
                    // Every category loop runs j from 1 to Count over kliste, so cell positions in
                    // data and total rows match these heading columns.
                    KategoriOppsettCargo ko = kliste[j];


                    childNodefirst = xmldoc.CreateNode(XmlNodeType.Element, "Columns", "");
                    subHeader = xmldoc.CreateElement("verdi");

                    att = xmldoc.CreateAttribute("numeric");
                    att.Value = "1";
                    childNodefirst.Attributes.Append(att);

                    KategoriCargo kc = _kategoriListeGrunndata[ko.KategoriNr];
                    subHeader.InnerText = kc.KategoriNavn;
                    childNodefirst.AppendChild(subHeader);
                    headRow.AppendChild(childNodefirst);
                }

                // Content

                // Gå igjennom brukerlista <= siden innloggede ikke nødvendigivis har rettigheter til alle 
                // Get all employees (every column)
                foreach (EmployeeAssignmentCargo posCargo in attributeList.Values)
                {
                    // Gå igjennom ansatt liste <= for å kunne presentere en liste med alle de ansattes resultater
                    if (liste.ContainsKey(posCargo.PositionId))
                    {
                        ResultaterTilGodkjenningCargo ansattRow = liste[posCargo.PositionId];
                        // Hvis ansatte ikke har noe resultat så kan man ikke detalj godkjenne
                        if(ansattRow.Resultatliste.Count > 0)
                        {
                            if (sortByDepartment)
                            {
                                // A change of department after at least one written row closes the
                                // previous department, writing its subtotal row before the first
                                // row of the new one. For example, rows for departments 10, 10 and
                                // 20 give two rows for 10, a subtotal for 10, then the row for 20.
                                if (avdelingId != posCargo.Department && avdelingId != int.MinValue)
                                {
                                    // List totals for the department
                                    headRow = xmldoc.CreateNode(XmlNodeType.Element, "Row", ""); // append for later
                                    att = xmldoc.CreateAttribute("bold");
                                    att.Value = "1";
                                    headRow.Attributes.Append(att);
                                    table.AppendChild(headRow);

                                    // Department number
                                    childNodefirst = xmldoc.CreateNode(XmlNodeType.Element, "Columns", "");
                                    subHeader = xmldoc.CreateElement("verdi");
                                    childNodefirst.AppendChild(subHeader);
                                    headRow.AppendChild(childNodefirst);

                                    // Department
                                    childNodefirst = xmldoc.CreateNode(XmlNodeType.Element, "Columns", "");
                                    subHeader = xmldoc.CreateElement("verdi");
                                    childNodefirst.AppendChild(subHeader);
                                    headRow.AppendChild(childNodefirst);

                                    // Employee
                                    childNodefirst = xmldoc.CreateNode(XmlNodeType.Element, "Columns", "");
                                    subHeader = xmldoc.CreateElement("verdi");
                                    childNodefirst.AppendChild(subHeader);
                                    headRow.AppendChild(childNodefirst);

                                    // Sum
                                    childNodefirst = xmldoc.CreateNode(XmlNodeType.Element, "Columns", "");
                                    subHeader = xmldoc.CreateElement("verdi");
                                    // avdelingId still holds the department being closed here, so
                                    // the label names the previous department, not the one whose
                                    // row comes next.
                                    subHeader.InnerText = WinTid.MinTid_AkkumulerteResultater_Totalt + " " + _departmentList[avdelingId];
                                    subHeader.InnerText = WinTid.MinTid_AkkumulerteResultater_Totalt + " " + _departmentList[avdelingId];
                                    childNodefirst.AppendChild(subHeader);
                                    headRow.AppendChild(childNodefirst);

                                    // List all the columns changes
                                    var l = kliste.Count;
                                    for (var j = 1; j <= l; j++)
                                    {
                                        childNodefirst = xmldoc.CreateNode(XmlNodeType.Element, "Columns", "");
                                        subHeader = xmldoc.CreateElement("verdi");

                                        att = xmldoc.CreateAttribute("numeric");
                                        att.Value = "1";
                                        childNodefirst.Attributes.Append(att);

                                        KategoriOppsettCargo ko = kliste[j];
                                        KategoriCargo kc = _kategoriListeGrunndata[ko.KategoriNr];
                                        // KategoriDager 0 marks time-based categories whose sums
                                        // are kept as decimal hours and converted back to hours
                                        // and minutes for display. Other categories hold day
                                        // counts and are printed as plain numbers.
                                        if (kc.KategoriDager == 0)
                                        {
                                            subHeader.InnerText = DataHelper.Konverter100Til60deler(kategoriListe2[j - 1]);
                                        }
                                        else
                                        {
                                            subHeader.InnerText = kategoriListe2[j - 1].ToString(CultureInfo.CurrentCulture);
                                        }
                                        childNodefirst.AppendChild(subHeader);
                                        headRow.AppendChild(childNodefirst);
                                    }

                                    // A fresh array restarts the subtotals for the new department;
                                    // the grand totals in kategoriListe are left untouched.
                                    kategoriListe2 = new double[kliste.Count];
                                }
                                // Updated only after the check above, so that comparison always
                                // sees the department of the previously written row.
                                avdelingId = posCargo.Department;
                            }
                            headRow = xmldoc.CreateNode(XmlNodeType.Element, "Row", ""); // append for later
                            table.AppendChild(headRow);

                            // Department number
                            childNodefirst = xmldoc.CreateNode(XmlNodeType.Element, "Columns", "");
                            subHeader = xmldoc.CreateElement("verdi");
                            if (departmentsAsName)
                            {
                                // Finds the position of the employee's department in dlist so its
                                // alphanumeric code can be written instead of the numeric id.
                                int index = FinnAvdelingCargoFraListe(dlist, posCargo.Department);
                                subHeader.InnerText = dlist[index].Alfa;
                            }
                            else
                            {
                                subHeader.InnerText = posCargo.Department.ToString(CultureInfo.InvariantCulture);
                            }
                            childNodefirst.AppendChild(subHeader);
                            headRow.AppendChild(childNodefirst);

                            // Department
                            childNodefirst = xmldoc.CreateNode(XmlNodeType.Element, "Columns", "");
                            subHeader = xmldoc.CreateElement("verdi");
                            subHeader.InnerText = _departmentList[posCargo.Department];
                            childNodefirst.AppendChild(subHeader);
                            headRow.AppendChild(childNodefirst);

                            // Employee id from external system (like PAGA, Kon2000)
                            childNodefirst = xmldoc.CreateNode(XmlNodeType.Element, "Columns", "");
                            subHeader = xmldoc.CreateElement("verdi");
                            // The external employee number is written with invariant culture, so
                            // it never picks up culture-specific digit grouping.
                            subHeader.InnerText = employeePositionIdExternalEmployeeIsDictionary[posCargo.PositionId].ToString(CultureInfo.InvariantCulture);
                            childNodefirst.AppendChild(subHeader);
                            headRow.AppendChild(childNodefirst);

                            // Employee
                            childNodefirst = xmldoc.CreateNode(XmlNodeType.Element, "Columns", "");
                            subHeader = xmldoc.CreateElement("verdi");
                            subHeader.InnerText = posCargo.LastName + ", " + posCargo.FirstName;
                            childNodefirst.AppendChild(subHeader);
                            headRow.AppendChild(childNodefirst);

                            // Lag lista for sammenslåing av resultater 
                            if (ansattRow.AnsattNr == posCargo.PositionId)
                            {
                                // List all the column changes
                                for (var j = 1; j <= kliste.Count; j++)
                                {
                                    childNodefirst = xmldoc.CreateNode(XmlNodeType.Element, "Columns", "");
                                    subHeader = xmldoc.CreateElement("verdi");

                                    att = xmldoc.CreateAttribute("numeric");
                                    att.Value = "1";
                                    childNodefirst.Attributes.Append(att);

                                    KategoriOppsettCargo ko = kliste[j];
                                    KategoriCargo kc = _kategoriListeGrunndata[ko.KategoriNr];

                                    // Default text for a category in which the employee has no
                                    // result, in the same form a real value would take.
                                    if (kc.KategoriDager == 0)
                                    {
                                        subHeader.InnerText = "00:00";
                                    }
                                    else
                                    {
                                        subHeader.InnerText = "0";
                                    }

                                    // Every result entry is scanned for this category. When more
                                    // than one entry matches, the cell shows the last one, while
                                    // all of them are added to both totals.
                                    foreach (KeyValuePair<int, AkkumulertUtKategoriCargo> k in ansattRow.Resultatliste)
                                    {
                                        AkkumulertUtKategoriCargo ckr = k.Value;
                                        if (ckr.KategoriNr == kc.KategoriNr)
                                        {
                                            if (kc.KategoriDager == 0)
                                            {
                                                subHeader.InnerText = ckr.ResultatTimer;
                                                // Time strings are converted to decimal hours before
                                                // adding, because "hh:mm" text cannot be summed
                                                // directly. For example, if 01:30 and 00:45 convert
                                                // to 1.5 and 0.75, the totals hold 2.25, which the
                                                // total rows turn back into a time string.
                                                double tmp = DataHelper.KonverterTidString2Double100Deler(ckr.ResultatTimer, ":");
                                                kategoriListe[j - 1] = kategoriListe[j - 1] + tmp;
                                                kategoriListe2[j - 1] = kategoriListe2[j - 1] + tmp;
                                            }
                                            else
                                            {
                                                subHeader.InnerText = ckr.ResultatDager;
                                                // double.Parse uses CurrentCulture, so day values
                                                // must be written with that culture's decimal
                                                // separator or parsing fails or misreads them.
                                                kategoriListe[j - 1] = kategoriListe[j - 1] + double.Parse(ckr.ResultatDager);
                                                kategoriListe2[j - 1] = kategoriListe2[j - 1] + double.Parse(ckr.ResultatDager);
                                            }
                                        }
                                    }
                                    childNodefirst.AppendChild(subHeader);
                                    headRow.AppendChild(childNodefirst);
                                }
                            }
                        }
                    }
                }

                // List totals for the last department
                if (sortByDepartment)
                {
                    // The last department never meets a department change inside the loop, so its
                    // subtotal row is written here, labelled with the department still held in
                    // avdelingId.
                    headRow = xmldoc.CreateNode(XmlNodeType.Element, "Row", ""); // append for later
                    att = xmldoc.CreateAttribute("bold");
                    att.Value = "1";
                    headRow.Attributes.Append(att);
                    table.AppendChild(headRow);

                    // Department number
                    childNodefirst = xmldoc.CreateNode(XmlNodeType.Element, "Columns", "");
                    subHeader = xmldoc.CreateElement("verdi");
                    childNodefirst.AppendChild(subHeader);
                    headRow.AppendChild(childNodefirst);

                    // Department
                    childNodefirst = xmldoc.CreateNode(XmlNodeType.Element, "Columns", "");
                    subHeader = xmldoc.CreateElement("verdi");
                    childNodefirst.AppendChild(subHeader);
                    headRow.AppendChild(childNodefirst);

                    // Employee
                    childNodefirst = xmldoc.CreateNode(XmlNodeType.Element, "Columns", "");
                    subHeader = xmldoc.CreateElement("verdi");
                    childNodefirst.AppendChild(subHeader);
                    headRow.AppendChild(childNodefirst);

                    // Sum
                    childNodefirst = xmldoc.CreateNode(XmlNodeType.Element, "Columns", "");
                    subHeader = xmldoc.CreateElement("verdi");
                    subHeader.InnerText = WinTid.MinTid_AkkumulerteResultater_Totalt + " " + _departmentList[avdelingId];
                    childNodefirst.AppendChild(subHeader);
                    headRow.AppendChild(childNodefirst);

                    // List all the columns changes
                    var noOfCategories = kliste.Count;
                    for (var j = 1; j <= noOfCategories; j++)
                    {
                        childNodefirst = xmldoc.CreateNode(XmlNodeType.Element, "Columns", "");
                        subHeader = xmldoc.CreateElement("verdi");

                        att = xmldoc.CreateAttribute("numeric");
                        att.Value = "1";
                        childNodefirst.Attributes.Append(att);

                        KategoriOppsettCargo ko = kliste[j];
                        KategoriCargo kc = _kategoriListeGrunndata[ko.KategoriNr];
                        if (kc.KategoriDager == 0)
                        {
                            subHeader.InnerText = DataHelper.Konverter100Til60deler(kategoriListe2[j - 1]);
                        }
                        else
                        {
                            subHeader.InnerText = kategoriListe2[j - 1].ToString(CultureInfo.CurrentCulture);
                        }
                        childNodefirst.AppendChild(subHeader);
                        headRow.AppendChild(childNodefirst);

                        kategoriListe2.Initialize();
                    }
                }

                // List all the column Totals
                headRow = xmldoc.CreateNode(XmlNodeType.Element, "Row", ""); // append for later
                att = xmldoc.CreateAttribute("bold");
                att.Value = "1";
                headRow.Attributes.Append(att);
                // Inserting after the table's last child places the grand-total row at the very
                // end, after any department subtotal row.
                table.InsertAfter(headRow, table.LastChild);

                // Department number
                childNodefirst = xmldoc.CreateNode(XmlNodeType.Element, "Columns", "");
                subHeader = xmldoc.CreateElement("verdi");
                childNodefirst.AppendChild(subHeader);
                headRow.AppendChild(childNodefirst);

                // Department
                childNodefirst = xmldoc.CreateNode(XmlNodeType.Element, "Columns", "");
                subHeader = xmldoc.CreateElement("verdi");
                childNodefirst.AppendChild(subHeader);
                headRow.AppendChild(childNodefirst);

                // Employee
                childNodefirst = xmldoc.CreateNode(XmlNodeType.Element, "Columns", "");
                subHeader = xmldoc.CreateElement("verdi");
                childNodefirst.AppendChild(subHeader);
                headRow.AppendChild(childNodefirst);

                // Sum
                childNodefirst = xmldoc.CreateNode(XmlNodeType.Element, "Columns", "");
                subHeader = xmldoc.CreateElement("verdi");
                subHeader.InnerText = WinTid.MinTid_AkkumulerteResultater_Totalt;
                childNodefirst.AppendChild(subHeader);
                headRow.AppendChild(childNodefirst);

                // List all the columns changes
                var noOfKategoriCol = kliste.Count;
                for (var j = 1; j <= noOfKategoriCol; j++)
                {
                    childNodefirst = xmldoc.CreateNode(XmlNodeType.Element, "Columns", "");
                    subHeader = xmldoc.CreateElement("verdi");

                    att = xmldoc.CreateAttribute("numeric");
                    att.Value = "1";
                    childNodefirst.Attributes.Append(att);

                    KategoriOppsettCargo ko = kliste[j];
                    KategoriCargo kc = _kategoriListeGrunndata[ko.KategoriNr];
                    if (kc.KategoriDager == 0)
                    {
                        // The grand total uses kategoriListe, which summed every written employee
                        // across all departments, not just the last one.
                        subHeader.InnerText = DataHelper.Konverter100Til60deler(kategoriListe[j - 1]);
                    }
                    else
                    {
                        subHeader.InnerText = kategoriListe[j - 1].ToString(CultureInfo.CurrentCulture);
                    }
                    childNodefirst.AppendChild(subHeader);
                    headRow.AppendChild(childNodefirst);
                }

            }
            catch (Exception ex)
            {
                // The exception is logged and then rethrown with its original stack trace, so the
                // caller gets the failure and no document.
                Log.TraceCatch(ex);
                throw;
            }

            Log.TraceExit(xmldoc);

            return xmldoc;
        }

        /// <summary>
        /// Maps a master-data list kind to the service call that loads it and returns the result as
        /// object, so each caller must cast to the concrete list type. Kinds not handled by the
        /// switch return null.
        /// </summary>
        private static object HentGrunndataListe(GrunndataListeEnum typeListe, ITransactionHelper transaction)
        {
            Log.TraceEntry(typeListe);

            object returnValue = null;

            var js = new JobbService();
            var gs = new GrunndataService();
            var kostnadsstedService = new KostnadsstedService();
            var bs = new BrukerService();

            try
            {
                switch (typeListe)
                {
                    case GrunndataListeEnum.Overtidskodeliste:
                        returnValue = gs.ListKoder(KodeTypeEnum.Overtidskode, transaction);
                        break;

                    case GrunndataListeEnum.Fravaerkodeliste:
                        returnValue = gs.ListKoder(KodeTypeEnum.Fravaerskode, transaction);
                        break;

                    case GrunndataListeEnum.Jobbliste:
                        returnValue = js.ListJobber(JobbStatusEnum.Alle, transaction, false);
                        break;

                    case GrunndataListeEnum.Kostnadsstedliste:
                        returnValue = kostnadsstedService.ListKostnadssted(transaction);
                        break;

                    case GrunndataListeEnum.Registreringstypeliste:
                        // Registration types are loaded without the transaction, unlike the other
                        // list kinds.
                        returnValue = gs.ListRegistrationTypes();
                        break;
                    case GrunndataListeEnum.VariabeltTilleggliste:
                        returnValue = gs.ListVariableTillegg(transaction);
                        break;

                    case GrunndataListeEnum.KategoriListe:
                        returnValue = gs.ListKategorier(KategoriTypeEnum.Alle, transaction);
                        break;
                    case GrunndataListeEnum.BrukerListe:
                        returnValue = bs.ListBrukere(transaction);
                        break;
                    case GrunndataListeEnum.KategoriListeTillegg:
                        returnValue = gs.ListKategorier(KategoriTypeEnum.tillegg, transaction);
                        break;

                }
            }
            catch (Exception ex)
            {
                // Load failures are logged and swallowed, so the method returns null instead of
                // throwing; callers must handle a null list.
                Log.TraceCatch("Klarte ikke hente grunndataliste. Typeliste=" + typeListe.ToString(), ex);
            }

            Log.TraceExit(returnValue);

            return returnValue;
        }

        /// <summary>
        /// Returns a display description for a registration, chosen by its type code compared in
        /// upper case; codes not listed give an empty string. For coded types the code is looked up
        /// in a master-data list, and when it is missing the raw number is returned as invariant
        /// text. For example, an overtime code 12 absent from the list yields "12".
        /// </summary>
        public static string HentRegTypeBeskrivelse(RegistreringCargo cargo, ITransactionHelper transaction)
        {
            Log.TraceEntry(cargo);

            string returnValue = "";

            // RegistrationType must not be null, since ToUpper is called on it directly.
            switch (cargo.RegistrationType.ToUpper())
            {
                case "B6":
                    if (OvertidkodelisteGrunndata(transaction).ContainsKey(cargo.RegistrationOvertimeCode))
                    {
                        returnValue = OvertidkodelisteGrunndata(transaction)[cargo.RegistrationOvertimeCode];
                    }
                    else
                    {
                        returnValue = cargo.RegistrationOvertimeCode.ToString(CultureInfo.InvariantCulture);
                    }

                    break;
                // Both of these type codes share the absence-code lookup.
                case "B4":
                case "B5":
                    if (FravaerskodelisteGrunndata(transaction).ContainsKey(cargo.RegistrationAbsenceCode))
                    {
                        returnValue = FravaerskodelisteGrunndata(transaction)[cargo.RegistrationAbsenceCode];
                    }
                    else
                    {
                        returnValue = cargo.RegistrationAbsenceCode.ToString(CultureInfo.InvariantCulture);
                    }

                    break;
                case "KS":
                    returnValue = KostnadsstedlisteGrunndata(transaction).ContainsKey(cargo.RegistrationCostCenterId)
                                      ? KostnadsstedlisteGrunndata(transaction)[cargo.RegistrationCostCenterId]
                                      : cargo.RegistrationCostCenterId.ToString(CultureInfo.InvariantCulture);
                    break;
                case "CA":
                    if (JobblisteGrunndata(transaction).ContainsKey(cargo.RegistrationJobId))
                    {
                        // Joins StempDelNr, the extra quantity and the job name with " - "; when
                        // the job is unknown, the raw job id takes the name's place.
                        returnValue = cargo.StempDelNr + " - " + cargo.RegistrationExtraQuantity + " - " +
                                      JobblisteGrunndata(transaction)[cargo.RegistrationJobId];
                    }
                    else
                    {
                        returnValue = cargo.StempDelNr + " - " + cargo.RegistrationExtraQuantity + " - " +
                                      cargo.RegistrationJobId;
                    }

                    break;
                case "CB":
                    // This type uses no master-data lookup; it only joins the two registration
                    // values.
                    returnValue = cargo.StempDelNr + " - " + cargo.RegistrationExtraQuantity;
                    break;
                // All of these codes show the job name for RegistrationJobId, falling back to the
                // id itself.
                case "FA":
                case "FB":
                case "FC":
                case "FD":
                case "FE":
                case "FG":
                case "FH":
                    returnValue = JobblisteGrunndata(transaction).ContainsKey(cargo.RegistrationJobId) ? JobblisteGrunndata(transaction)[cargo.RegistrationJobId] : cargo.RegistrationJobId.ToString(CultureInfo.InvariantCulture);
                    break;


            }


            Log.TraceExit(returnValue);

            return returnValue;
        }

        /// <summary>
        /// Lazily caches the category list in a static field, so later calls reuse it across
        /// reports and transactions. If loading failed and returned null, null is stored, so the
        /// next call tries the load again. The cast throws if the loaded object is of another type.
        /// </summary>
        private static KategoriListe KategoriListeGrunndata(ITransactionHelper transaction)
        {
            return _kategoriListeGrunndata ??
                   (_kategoriListeGrunndata = (KategoriListe)HentGrunndataListe(GrunndataListeEnum.KategoriListe, transaction));
        }

        /// <summary>
        /// Same lazy caching as the category list, here for registration types, with the same retry
        /// on a null result.
        /// </summary>
        private static StringIdOgStringListe RegistreringsTypeListeGrunndata(ITransactionHelper transaction)
        {
            return _registreringsTypeListeGrunndata ??
                   (_registreringsTypeListeGrunndata =
                    (StringIdOgStringListe)HentGrunndataListe(GrunndataListeEnum.Registreringstypeliste, transaction));
        }

        #endregion
    }
}
