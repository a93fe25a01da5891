/*
 * Builds a localized XML report table of allowance registrations from the rows in an input XML
 * node. A system setting decides whether the first column shows a department's alfa code or its
 * number. The method fills the partial class's shared fields for departments, jobs, cost centers
 * and variable allowances, and sorts the employee list as requested. It then writes the title,
 * date and period nodes and a bold header row, followed by one 14-column data row per registration
 * found for each employee. Each value is read by trying the lowercase element name first and then
 * an uppercase name. Any exception is logged and rethrown, so no partly built document is
 * returned.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Xml;
using SupportLibrary.Data;
using SupportLibrary.Helpers;
using SupportLibrary.Logging;
using Calmeria.Cargo;
using Calmeria.Cargo.Felles;
using Calmeria.Cargo.Rapportering;
using Calmeria.Cargo.Registrering;
using Calmeria.Cargo.Sikkerhet;
using Calmeria.Resources;
using Calmeria.Service.Ansatt;
using Calmeria.Service.Grunndata;

namespace Calmeria.Service
{
    public partial class RapporteringService : AbstractService
    {
        /// <summary>
        /// grunndoc must hold TilleggRegistreringerRapport/TilleggRegistreringer elements whose
        /// ansatt_nr (or ANSATT_NR) child equals an employee's PositionId. cargo supplies the
        /// employees, the sort type, the language code and the period, and transaction is handed on
        /// to the lookup calls.
        /// </summary>
        private static XmlDocumentSerializable GenerereTilleggRegistreringerXml(XmlNode grunndoc, RapportUtvalgsCargo cargo, ITransactionHelper transaction)
        {
            Log.TraceEntry(new { grunndoc, cargo });

            var enhetService = new EnhetService();
            var db = new GrunndataService();
            var regService = new RegistreringService();
            //Find all departments and corresponding department names
            RelationCargoList<AvdelingCargo> avdelingCargoliste = null;
            var enhetNr = false;
            // enhetNr becomes true only when this setting exists and its value is exactly "1".
            // Only in that case is avdelingCargoliste loaded, and the first data column then shows
            // the department's Alfa. A missing setting or any other value leaves the list null,
            // and the plain department number is printed instead.
            var sqlToUse = db.GetWtSystemValue(wtSystemNokkelEnum.avdeling_nr_alfa);
            if (sqlToUse != null)
            {
                if (sqlToUse.Value == "1")
                {
                    enhetNr = true;
                    avdelingCargoliste = enhetService.ListDepartment();
                }
            }

            // Country codes are loaded once, before any rows are built, and are searched by Id for
            // the last column of every data row.
            var countryCodes = regService.GetCountryCodes();

            var xmlDoc = new XmlDocumentSerializable();
            
            // The culture comes from cargo.SpraakKode and is created before the try block, so a
            // name .NET does not recognise throws without passing through TraceCatch. Setting
            // CurrentUICulture makes the WinTid resource texts below come out in that language,
            // and the thread keeps this culture after the method returns.
            var ci = new CultureInfo(cargo.SpraakKode);
            Thread.CurrentThread.CurrentUICulture = ci;
            // Each top-level node below is inserted before the root's current first child, so the
            // final order is the reverse of creation: Tabell, periode, generert, header.
            xmlDoc.LoadXml("<Rapport></Rapport>");

            try
            {
                // _departmentList maps a department number to its name. It is filled before the
                // sort switch because sorting by department reads it, and the data rows read it
                // for the department name column.
                _departmentList = enhetService.ListEnhet(EnhetsTypeEnum.Avdeling, transaction);

                // ansatte is the same object as cargo.AnsattListe, and the row loop later iterates
                // cargo.AnsattListe.Values.
                var ansatte = cargo.AnsattListe;
                var employeeService = new EmployeeService();

                // All position ids are sent in a single call, and the resulting map supplies the
                // employee number column for every data row.
                var employeePositionIdToEmployeeIdMap = employeeService.MapEmployeePositionIdToExternalEmployeeId(cargo.AnsattListe.Select(e => e.Value.PositionId).ToList());

                // Any sort type not listed here leaves the employee list in the order it arrived.
                switch (cargo.SorteringType)
                {
                    case SorteringTypeEnum.Ansatt:
                        ansatte.SortByLastNameFirstName();
                        break;

                    case SorteringTypeEnum.Avdeling:
                        ansatte.SortByDepartmentNameThenLastNameFirstName(_departmentList);
                        break;

                    case SorteringTypeEnum.ExternalEmployeeId:
                        ansatte.SortByExternalEmployeeIdPositionId();
                        break;
                }

                // These three lookup tables are stored in fields, while the row loop fetches names
                // through fresh calls to the same methods.
                _variabeltTilleggListeGrunndata = VariabeltTillegglisteGrunndata(transaction);
                _jobbListeGrunndata = JobblisteGrunndata(transaction);
                _kstedListeGrunndata = KostnadsstedlisteGrunndata(transaction);
                
                var nodeToAdd = xmlDoc.CreateElement("header");
                nodeToAdd.InnerText = WinTid.Rapporter_Tilleggsregistreringer;
                xmlDoc.DocumentElement.InsertBefore(nodeToAdd, xmlDoc.DocumentElement.FirstChild);
                nodeToAdd = xmlDoc.CreateElement("generert");
                nodeToAdd.InnerText = WinTid.Rapporter_Generert + " " + DataHelper.ConvertToShortDateString(TimeProvider.CurrentTime.Today());
                xmlDoc.DocumentElement.InsertBefore(nodeToAdd, xmlDoc.DocumentElement.FirstChild);
                nodeToAdd = xmlDoc.CreateElement("periode");
                nodeToAdd.InnerText = WinTid.WinTid_Generell_Periode + " " + DataHelper.ConvertToShortDateString(cargo.FraDato) + "-" + DataHelper.ConvertToShortDateString(cargo.TilDato);
                xmlDoc.DocumentElement.InsertBefore(nodeToAdd, xmlDoc.DocumentElement.FirstChild);

                // Tabell holds the header row and then the data rows. Every cell is a Columns
                // element that wraps a single verdi element holding its text.
                var tabell = xmlDoc.CreateNode(XmlNodeType.Element, "Tabell", "");
                xmlDoc.DocumentElement.InsertBefore(tabell, xmlDoc.DocumentElement.FirstChild);
                var rad = xmlDoc.CreateNode(XmlNodeType.Element, "Row", "");
                // Only the header row carries bold="1"; data rows are created without attributes.
                var attrib = xmlDoc.CreateAttribute("bold");
                attrib.Value = "1";
                rad.Attributes.Append(attrib);
                tabell.AppendChild(rad);

                // Header cells are appended in the same order as the data cells built in the loop,
                // 14 in all. Adding, removing or reordering a column must be done in both places,
                // or the values will sit under the wrong headings.
                var kolonne = xmlDoc.CreateNode(XmlNodeType.Element, "Columns", "");
                nodeToAdd = xmlDoc.CreateElement("verdi");
                nodeToAdd.InnerText = WinTid.AvdelingFormAvdelingNr;
                kolonne.AppendChild(nodeToAdd);
                rad.AppendChild(kolonne);

                kolonne = xmlDoc.CreateNode(XmlNodeType.Element, "Columns", "");
                nodeToAdd = xmlDoc.CreateElement("verdi");
                nodeToAdd.InnerText = WinTid.WinTid_Generell_Avdeling;
                kolonne.AppendChild(nodeToAdd);
                rad.AppendChild(kolonne);

                kolonne = xmlDoc.CreateNode(XmlNodeType.Element, "Columns", "");
                nodeToAdd = xmlDoc.CreateElement("verdi");
                nodeToAdd.InnerText = WinTid.WinTid_Generell_Ansattnr;
                kolonne.AppendChild(nodeToAdd);
                rad.AppendChild(kolonne);

                kolonne = xmlDoc.CreateNode(XmlNodeType.Element, "Columns", "");
                nodeToAdd = xmlDoc.CreateElement("verdi");
                nodeToAdd.InnerText = WinTid.WinTid_Generell_Ansatt;
                kolonne.AppendChild(nodeToAdd);
                rad.AppendChild(kolonne);

                kolonne = xmlDoc.CreateNode(XmlNodeType.Element, "Columns", "");
                nodeToAdd = xmlDoc.CreateElement("verdi");
                nodeToAdd.InnerText = WinTid.WinTid_Generell_Dato;
                kolonne.AppendChild(nodeToAdd);
                rad.AppendChild(kolonne);

                kolonne = xmlDoc.CreateNode(XmlNodeType.Element, "Columns", "");
                nodeToAdd = xmlDoc.CreateElement("verdi");
                nodeToAdd.InnerText = WinTid.WinTid_Generell_Type;
                kolonne.AppendChild(nodeToAdd);
                rad.AppendChild(kolonne);

                kolonne = xmlDoc.CreateNode(XmlNodeType.Element, "Columns", "");
                nodeToAdd = xmlDoc.CreateElement("verdi");
                nodeToAdd.InnerText = WinTid.WinTid_Generell_Tillegg;
                kolonne.AppendChild(nodeToAdd);
                rad.AppendChild(kolonne);

                kolonne = xmlDoc.CreateNode(XmlNodeType.Element, "Columns", "");
                nodeToAdd = xmlDoc.CreateElement("verdi");
                nodeToAdd.InnerText = WinTid.WinTid_Vedlikehold_FraDato;
                kolonne.AppendChild(nodeToAdd);
                rad.AppendChild(kolonne);

                // The same "Kl" text is used as the heading for both the from-time and the to-time
                // columns.
                kolonne = xmlDoc.CreateNode(XmlNodeType.Element, "Columns", "");
                nodeToAdd = xmlDoc.CreateElement("verdi");
                nodeToAdd.InnerText = WinTid.WinTid_Generell_Kl;
                kolonne.AppendChild(nodeToAdd);
                rad.AppendChild(kolonne);

                kolonne = xmlDoc.CreateNode(XmlNodeType.Element, "Columns", "");
                nodeToAdd = xmlDoc.CreateElement("verdi");
                nodeToAdd.InnerText = WinTid.Rapporter_TilDato;
                kolonne.AppendChild(nodeToAdd);
                rad.AppendChild(kolonne);

                kolonne = xmlDoc.CreateNode(XmlNodeType.Element, "Columns", "");
                nodeToAdd = xmlDoc.CreateElement("verdi");
                nodeToAdd.InnerText = WinTid.WinTid_Generell_Kl;
                kolonne.AppendChild(nodeToAdd);
                rad.AppendChild(kolonne);

                kolonne = xmlDoc.CreateNode(XmlNodeType.Element, "Columns", "");
                nodeToAdd = xmlDoc.CreateElement("verdi");
                // numeric="1" is set on the Columns element, not on verdi, for the count column.
                // The matching data cell gets the same attribute.
                attrib = xmlDoc.CreateAttribute("numeric");
                attrib.Value = "1";
                kolonne.Attributes.Append(attrib);
                nodeToAdd.InnerText = WinTid.WinTid_Generell_Antall;
                kolonne.AppendChild(nodeToAdd);
                rad.AppendChild(kolonne);

                kolonne = xmlDoc.CreateNode(XmlNodeType.Element, "Columns", "");
                nodeToAdd = xmlDoc.CreateElement("verdi");
                nodeToAdd.InnerText = WinTid.WinTid_Generell_Generelt;
                kolonne.AppendChild(nodeToAdd);
                rad.AppendChild(kolonne);

                var countryCodeColumn = xmlDoc.CreateNode(XmlNodeType.Element, "Columns", "");
                nodeToAdd = xmlDoc.CreateElement("verdi");
                nodeToAdd.InnerText = WinTid.CountryCode;
                countryCodeColumn.AppendChild(nodeToAdd);
                rad.AppendChild(countryCodeColumn);

                foreach (var employeeCargo in cargo.AnsattListe.Values)
                {
                    // The XPath predicate compares the ansatt_nr child's text with the PositionId
                    // as a string, relative to grunndoc. The uppercase ANSATT_NR is tried only
                    // when the lowercase form matches nothing, so all of one employee's rows are
                    // taken from a single casing. An employee with no matches adds no rows.
                    var listToUse = grunndoc.SelectNodes("TilleggRegistreringerRapport/TilleggRegistreringer" + "[ansatt_nr='" + employeeCargo.PositionId + "']");
                    if (listToUse.Count == 0)
                    {
                        listToUse = grunndoc.SelectNodes("TilleggRegistreringerRapport/TilleggRegistreringer" + "[ANSATT_NR='" + employeeCargo.PositionId + "']");
                    }

                    foreach (XmlNode node in listToUse)
                    {
                        rad = xmlDoc.CreateNode(XmlNodeType.Element, "Row", "");
                        tabell.AppendChild(rad);

                        kolonne = xmlDoc.CreateNode(XmlNodeType.Element, "Columns", "");
                        nodeToAdd = xmlDoc.CreateElement("verdi");
                        // With enhetNr set, the employee's Department is matched against
                        // AvdelingNr in the list loaded earlier. Otherwise the number is written
                        // with the invariant culture.
                        if (enhetNr)
                        {
                            var regAvd = avdelingCargoliste.Find(a => a.AvdelingNr == employeeCargo.Department);
                            nodeToAdd.InnerText = regAvd.Alfa;
                        }
                        else
                        {
                            nodeToAdd.InnerText = employeeCargo.Department.ToString(CultureInfo.InvariantCulture);
                        }
                        kolonne.AppendChild(nodeToAdd);
                        rad.AppendChild(kolonne);

                        // The department name is looked up by the employee's department number in
                        // the table loaded at the start of the try block.
                        var avdeling = _departmentList[employeeCargo.Department];
                        kolonne = xmlDoc.CreateNode(XmlNodeType.Element, "Columns", "");
                        nodeToAdd = xmlDoc.CreateElement("verdi");
                        nodeToAdd.InnerText = avdeling;
                        kolonne.AppendChild(nodeToAdd);
                        rad.AppendChild(kolonne);

                        kolonne = xmlDoc.CreateNode(XmlNodeType.Element, "Columns", "");
                        nodeToAdd = xmlDoc.CreateElement("verdi");
                        // The employee number shown is the external id mapped from PositionId, not
                        // the PositionId itself.
                        nodeToAdd.InnerText = employeePositionIdToEmployeeIdMap[employeeCargo.PositionId].ToString(CultureInfo.InvariantCulture);
                        kolonne.AppendChild(nodeToAdd);
                        rad.AppendChild(kolonne);

                        // The name is written as "LastName, FirstName", for example "Hansen,
                        // Kari".
                        var ansatt = employeeCargo.LastName + ", " + employeeCargo.FirstName;
                        kolonne = xmlDoc.CreateNode(XmlNodeType.Element, "Columns", "");
                        nodeToAdd = xmlDoc.CreateElement("verdi");
                        nodeToAdd.InnerText = ansatt;
                        kolonne.AppendChild(nodeToAdd);
                        rad.AppendChild(kolonne);

                        kolonne = xmlDoc.CreateNode(XmlNodeType.Element, "Columns", "");
                        nodeToAdd = xmlDoc.CreateElement("verdi");

                        try
                        {
                            // XmlNode's string indexer returns null when no child element has that
                            // name, so .InnerText throws NullReferenceException. The catch is how
                            // the code falls back to the uppercase name. The date is required: if
                            // neither name exists, the second lookup throws out to the outer
                            // handler.
                            nodeToAdd.InnerText = node["dato"].InnerText;
                        }
                        catch (NullReferenceException)
                        {
                            nodeToAdd.InnerText = node["DATO"].InnerText;
                        }

                        kolonne.AppendChild(nodeToAdd);
                        rad.AppendChild(kolonne);

                        kolonne = xmlDoc.CreateNode(XmlNodeType.Element, "Columns", "");
                        nodeToAdd = xmlDoc.CreateElement("verdi");
                        
                        // typeInfo stays 0 only until jobb_nr or JOBB_NR is parsed. Text that is
                        // not a whole number throws FormatException, which is not caught here.
                        var typeInfo = 0L;

                        
                        try
                        {
                            typeInfo = long.Parse(node["jobb_nr"].InnerText);
                        }
                        catch (NullReferenceException)
                        {
                            typeInfo = long.Parse(node["JOBB_NR"].InnerText);
                        }
                       

                        // The sign selects the source. A negative value is a cost center keyed by
                        // its absolute value, so -12 looks up cost center 12. A positive value
                        // such as 12 looks up job 12. Zero shows the fixed Monstring resource
                        // text.
                        if (typeInfo < 0)
                        {
                            nodeToAdd.InnerText = KostnadsstedlisteGrunndata(transaction)[-typeInfo];
                        }
                        else if (typeInfo > 0)
                        {
                            nodeToAdd.InnerText = JobblisteGrunndata(transaction)[typeInfo];
                        }
                        else
                        {
                            nodeToAdd.InnerText = WinTid.WinTid_Generell_Monstring;
                        }
                        kolonne.AppendChild(nodeToAdd);
                        rad.AppendChild(kolonne);

                        kolonne = xmlDoc.CreateNode(XmlNodeType.Element, "Columns", "");
                        nodeToAdd = xmlDoc.CreateElement("verdi");

                        try
                        {
                            // The del_nr text is used directly as the key into the variable
                            // allowance table to get the allowance name.
                            nodeToAdd.InnerText = VariabeltTillegglisteGrunndata(transaction)[node["del_nr"].InnerText];
                        }
                        catch (NullReferenceException)
                        {
                            nodeToAdd.InnerText = VariabeltTillegglisteGrunndata(transaction)[node["DEL_NR"].InnerText];
                        }

                        
                        kolonne.AppendChild(nodeToAdd);
                        rad.AppendChild(kolonne);

                        kolonne = xmlDoc.CreateNode(XmlNodeType.Element, "Columns", "");
                        nodeToAdd = xmlDoc.CreateElement("verdi");
                        // The from-date, from-time, to-date and to-time cells are optional. Each
                        // tries a lowercase or mixed-case name, then the uppercase name, and is
                        // left empty when neither exists.
                        try
                        {
                            nodeToAdd.InnerText = node["FraDato"].InnerText;
                        }
                        catch (NullReferenceException)
                        {
                            try
                            {
                                nodeToAdd.InnerText = node["FRADATO"].InnerText;
                            }
                            catch (NullReferenceException)
                            {
                                nodeToAdd.InnerText = string.Empty;
                            }
                        }

                        kolonne.AppendChild(nodeToAdd);
                        rad.AppendChild(kolonne);

                        kolonne = xmlDoc.CreateNode(XmlNodeType.Element, "Columns", "");
                        nodeToAdd = xmlDoc.CreateElement("verdi");
                        try
                        {
                            nodeToAdd.InnerText = node["frakl"].InnerText;
                        }
                        catch (NullReferenceException)
                        {
                            try
                            {
                                nodeToAdd.InnerText = node["FRAKL"].InnerText;
                            }
                            catch (NullReferenceException)
                            {
                                nodeToAdd.InnerText = string.Empty;
                            }
                        }
                        kolonne.AppendChild(nodeToAdd);
                        rad.AppendChild(kolonne);

                        kolonne = xmlDoc.CreateNode(XmlNodeType.Element, "Columns", "");
                        nodeToAdd = xmlDoc.CreateElement("verdi");
                        try
                        {
                            nodeToAdd.InnerText = node["TilDato"].InnerText;
                        }
                        catch (NullReferenceException)
                        {
                            try
                            {
                                nodeToAdd.InnerText = node["TILDATO"].InnerText;
                            }
                            catch (NullReferenceException)
                            {
                                nodeToAdd.InnerText = string.Empty;
                            }
                        }


                        kolonne.AppendChild(nodeToAdd);
                        rad.AppendChild(kolonne);

                        kolonne = xmlDoc.CreateNode(XmlNodeType.Element, "Columns", "");
                        nodeToAdd = xmlDoc.CreateElement("verdi");
                        try
                        {
                            nodeToAdd.InnerText = node["tilkl"].InnerText;
                        }
                        catch (NullReferenceException)
                        {
                            try
                            {
                                nodeToAdd.InnerText = node["TILKL"].InnerText;
                            }
                            catch (NullReferenceException)
                            {
                                nodeToAdd.InnerText = string.Empty;
                            }
                        }


                        kolonne.AppendChild(nodeToAdd);
                        rad.AppendChild(kolonne);

                        kolonne = xmlDoc.CreateNode(XmlNodeType.Element, "Columns", "");
                        nodeToAdd = xmlDoc.CreateElement("verdi");
                        // This count cell gets the same numeric="1" attribute as its header
                        // column.
                        attrib = xmlDoc.CreateAttribute("numeric");
                        attrib.Value = "1";
                        kolonne.Attributes.Append(attrib);

                        try
                        {
                            // Unlike the date and time cells, the count has no empty fallback: if
                            // both names are missing, the exception reaches the outer handler.
                            nodeToAdd.InnerText = node["deler_uttak_antall"].InnerText;
                        }
                        catch (NullReferenceException)
                        {
                            nodeToAdd.InnerText = node["DELER_UTTAK_ANTALL"].InnerText;
                        }

                        // double.TryParse leaves dblXMLValue at 0 when the text does not parse, so
                        // unparseable text is blanked just like a zero. For example, "0" and
                        // "0.00005" become empty because their magnitude is below 0.0001, while
                        // "2" stays.
                        var dblXMLValue = 0.0;
                        double.TryParse(nodeToAdd.InnerText, out dblXMLValue);

                        if (Math.Abs(dblXMLValue) < 0.0001)
                            //We only set the text value to an empty string if the Xml value(Calmeria.dbo.DELELISTE.DELER_UTTAK_ANTALL) is 0
                            nodeToAdd.InnerText = string.Empty;

                        kolonne.AppendChild(nodeToAdd);
                        rad.AppendChild(kolonne);

                        kolonne = xmlDoc.CreateNode(XmlNodeType.Element, "Columns", "");
                        nodeToAdd = xmlDoc.CreateElement("verdi");
                        // The general cell follows the same pattern as the date cells: mixed-case
                        // name, then uppercase, then an empty string.
                        try
                        {
                            nodeToAdd.InnerText = node["Generelt"].InnerText;
                        }
                        catch (NullReferenceException)
                        {
                            try
                            {
                                nodeToAdd.InnerText = node["GENERELT"].InnerText;
                            }
                            catch (NullReferenceException)
                            {
                                nodeToAdd.InnerText = string.Empty;
                            }
                        }
                        kolonne.AppendChild(nodeToAdd);
                        rad.AppendChild(kolonne);

                        kolonne = xmlDoc.CreateNode(XmlNodeType.Element, "Columns", "");
                        nodeToAdd = xmlDoc.CreateElement("verdi");
                        // Only the lowercase country_code_id is read, and a missing element gives
                        // an empty cell. When the id is present, the cell shows "Code - Name". An
                        // id that does not parse as an int, or that has no matching entry for
                        // First, throws an exception that only the outer handler catches.
                        try
                        {
                            var countryCodeId = node["country_code_id"].InnerText;
                            var countryCode = countryCodes.First(x => x.Id == int.Parse(countryCodeId));
                            nodeToAdd.InnerText = $"{countryCode.Code} - {countryCode.Name}";
                        }
                        catch (NullReferenceException)
                        {
                            nodeToAdd.InnerText = string.Empty;
                        }
                        kolonne.AppendChild(nodeToAdd);
                        rad.AppendChild(kolonne);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any failure while the table is being built is traced and then rethrown with its
                // original stack, so the caller never receives a partly built document.
                Log.TraceCatch(ex);
                throw;
            }
            // The finished document is traced before it is returned, which happens only when every
            // employee's rows were built without an exception.
            Log.TraceExit(xmlDoc);
            return xmlDoc;
        }
    }
}
