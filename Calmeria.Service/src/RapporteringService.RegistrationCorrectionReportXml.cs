/*
 * Builds a localized registration-correction report as an XML document: a Rapport root holding
 * header, generated-date and period texts plus a Tabell whose first bold row carries eleven column
 * titles and whose later rows each describe one correction record. Employees from the selection
 * cargo are sorted by the chosen order, then matched one by one against correction records in the
 * source node by position id. Department names and master-data lists are loaded into class-level
 * fields first, and the row loop reads them within the same call. Missing optional elements give
 * empty cells, while parse failures and missing required elements are logged and rethrown.
 */
using Calmeria.Cargo;
using Calmeria.Cargo.Felles;
using Calmeria.Cargo.Grunndata;
using Calmeria.Cargo.Sikkerhet;
using Calmeria.DataAccess.Rapportering;
using Calmeria.Resources;
using Calmeria.Service.Ansatt;
using Calmeria.Service.Grunndata;
using SupportLibrary.Data;
using SupportLibrary.Helpers;
using SupportLibrary.Logging;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Xml;

namespace Calmeria.Service
{
    public partial class RapporteringService : AbstractService
    {
        /// <summary>
        /// grunnNode must hold registreringkorreksjonrapport/registreringkorreksjon records. cargo
        /// supplies the language, sort order, period dates and employee list. transaction is passed
        /// to every master-data and description lookup. The result is a new document, and no
        /// partial document is returned when an exception escapes.
        /// </summary>
        static XmlDocumentSerializable GenerereRegistreringKorreksjonXml
            (XmlNode grunnNode, RapportUtvalgsCargo cargo, ITransactionHelper transaction)
        {
            // Only grunnNode is checked here; cargo is read on the following lines, outside the
            // try block, so failures there skip the trace catch at the end.
            if (grunnNode == null) { throw new ArgumentNullException("grunnNode"); }
            Log.TraceEntry(new object[] { grunnNode, cargo });

            EnhetService enhetService = new EnhetService();

            XmlDocumentSerializable dokSerialiserbar = new XmlDocumentSerializable();
            // An unknown language code makes the CultureInfo constructor throw. The UI culture set
            // on the next line is not restored, so it stays on the current thread after the method
            // returns.
            CultureInfo ci = new CultureInfo(cargo.SpraakKode);
            Thread.CurrentThread.CurrentUICulture = ci;
            // Every element added later hangs off this Rapport root.
            dokSerialiserbar.LoadXml("<Rapport></Rapport>");

            try
            {
                // Stored in a class-level field rather than a local. It serves both the department
                // sort and the department-name cell of each row, keyed by department number.
                _departmentList = enhetService.ListEnhet(EnhetsTypeEnum.Avdeling, transaction);

                EmployeeAssignmentCargoDictionaryList ansatte = cargo.AnsattListe;

                Calmeria.Service.Ansatt.EmployeeService employeeService = new Calmeria.Service.Ansatt.EmployeeService();
                // Maps each position id in the employee list to its external employee id. The row
                // loop indexes this dictionary directly, so a position missing from it throws
                // KeyNotFoundException and aborts the whole report through the outer catch.
                Dictionary<long, long> positionIdTilAnsattidLookup = employeeService.MapEmployeePositionIdToExternalEmployeeId(cargo.AnsattListe.Select(e => e.Value.PositionId).ToList());

                // Sorts the employee list in place, and this order becomes the row order because
                // rows are generated employee by employee. A sort type not listed here leaves the
                // incoming order unchanged.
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

                // All seven lists are refreshed into class-level fields on every call. Within this
                // method only the registration-type list is read directly, when the old and new
                // value cells are built.
                _fravaerkodelisteGrunndata = FravaerskodelisteGrunndata(transaction);
                _registreringsTypeListeGrunndata = RegistreringsTypeListeGrunndata(transaction);
                _jobbListeGrunndata = JobblisteGrunndata(transaction);
                _kategoriListeGrunndata = KategoriListeGrunndata(transaction);
                _kstedListeGrunndata = KostnadsstedlisteGrunndata(transaction);
                _otKodelisteGrunndata = OvertidkodelisteGrunndata(transaction);
                _variabeltTilleggListeGrunndata = VariabeltTillegglisteGrunndata(transaction);

                XmlElement xmlElement = dokSerialiserbar.CreateElement("header");
                xmlElement.InnerText = WinTid.Rapporter_Registreringskorreksjonsrapport;
                // Each header element goes in front of the current first child, so the root ends
                // up in reverse order of insertion. header gives [header]; generert gives
                // [generert, header]; periode gives [periode, generert, header]; Tabell then gives
                // [Tabell, periode, generert, header].
                dokSerialiserbar.DocumentElement.InsertBefore(xmlElement, dokSerialiserbar.DocumentElement.FirstChild);

                xmlElement = dokSerialiserbar.CreateElement("generert");
                // Today's date comes from TimeProvider and is formatted as a short date after the
                // localized label.
                xmlElement.InnerText = WinTid.Rapporter_Generert + " " + DataHelper.ConvertToShortDateString(TimeProvider.CurrentTime.Today());
                dokSerialiserbar.DocumentElement.InsertBefore(xmlElement, dokSerialiserbar.DocumentElement.FirstChild);

                xmlElement = dokSerialiserbar.CreateElement("periode");
                // Joins the localized period label with FraDato and TilDato, separated by a
                // hyphen.
                xmlElement.InnerText = WinTid.WinTid_Generell_Periode + " " +
                            DataHelper.ConvertToShortDateString(cargo.FraDato) + "-" +
                            DataHelper.ConvertToShortDateString(cargo.TilDato);
                dokSerialiserbar.DocumentElement.InsertBefore(xmlElement, dokSerialiserbar.DocumentElement.FirstChild);

                //table
                XmlNode xmlTable = dokSerialiserbar.CreateNode(XmlNodeType.Element, "Tabell", "");
                // Tabell becomes the first child of the root, and the title row and all data rows
                // are appended to it.
                dokSerialiserbar.DocumentElement.InsertBefore(xmlTable, dokSerialiserbar.DocumentElement.FirstChild);

                //row
                XmlNode xmlRow = dokSerialiserbar.CreateNode(XmlNodeType.Element, "Row", "");
                // Only the title row gets bold="1"; data rows created in the loop carry no
                // attributes.
                XmlAttribute boldAttribute = dokSerialiserbar.CreateAttribute("bold");
                boldAttribute.Value = "1";
                xmlRow.Attributes.Append(boldAttribute);
                xmlTable.AppendChild(xmlRow);

                //columns
                XmlNode xmlNode = dokSerialiserbar.CreateNode(XmlNodeType.Element, "Columns", "");
                // Each title is a Columns element wrapping one verdi. The eleven titles must stay
                // in the same order as the eleven cells appended for each data row, because cells
                // carry no column key.
                xmlElement = dokSerialiserbar.CreateElement("verdi");
                xmlElement.InnerText = WinTid.AvdelingFormAvdelingNr;
                xmlNode.AppendChild(xmlElement);
                xmlRow.AppendChild(xmlNode);

                xmlNode = dokSerialiserbar.CreateNode(XmlNodeType.Element, "Columns", "");
                xmlElement = dokSerialiserbar.CreateElement("verdi");
                xmlElement.InnerText = WinTid.WinTid_Generell_Avdeling;
                xmlNode.AppendChild(xmlElement);
                xmlRow.AppendChild(xmlNode);

                xmlNode = dokSerialiserbar.CreateNode(XmlNodeType.Element, "Columns", "");
                xmlElement = dokSerialiserbar.CreateElement("verdi");
                xmlElement.InnerText = WinTid.WinTid_Generell_Ansattnr;
                xmlNode.AppendChild(xmlElement);
                xmlRow.AppendChild(xmlNode);

                xmlNode = dokSerialiserbar.CreateNode(XmlNodeType.Element, "Columns", "");
                xmlElement = dokSerialiserbar.CreateElement("verdi");
                xmlElement.InnerText = WinTid.WinTid_Generell_Ansatt;
                xmlNode.AppendChild(xmlElement);
                xmlRow.AppendChild(xmlNode);

                xmlNode = dokSerialiserbar.CreateNode(XmlNodeType.Element, "Columns", "");
                xmlElement = dokSerialiserbar.CreateElement("verdi");
                xmlElement.InnerText = WinTid.WinTid_Generell_Dato;
                xmlNode.AppendChild(xmlElement);
                xmlRow.AppendChild(xmlNode);

                xmlNode = dokSerialiserbar.CreateNode(XmlNodeType.Element, "Columns", "");
                xmlElement = dokSerialiserbar.CreateElement("verdi");
                xmlElement.InnerText = WinTid.WinTid_Vedlikehold_Brukerid;
                xmlNode.AppendChild(xmlElement);
                xmlRow.AppendChild(xmlNode);

                xmlNode = dokSerialiserbar.CreateNode(XmlNodeType.Element, "Columns", "");
                xmlElement = dokSerialiserbar.CreateElement("verdi");
                xmlElement.InnerText = WinTid.Rapporter_Korreksjonstype;
                xmlNode.AppendChild(xmlElement);
                xmlRow.AppendChild(xmlNode);

                xmlNode = dokSerialiserbar.CreateNode(XmlNodeType.Element, "Columns", "");
                xmlElement = dokSerialiserbar.CreateElement("verdi");
                xmlElement.InnerText = WinTid.Rapporter_Gammelverdi;
                xmlNode.AppendChild(xmlElement);
                xmlRow.AppendChild(xmlNode);

                xmlNode = dokSerialiserbar.CreateNode(XmlNodeType.Element, "Columns", "");
                xmlElement = dokSerialiserbar.CreateElement("verdi");
                xmlElement.InnerText = WinTid.Rapporter_NyVerdi;
                xmlNode.AppendChild(xmlElement);
                xmlRow.AppendChild(xmlNode);

                xmlNode = dokSerialiserbar.CreateNode(XmlNodeType.Element, "Columns", "");
                xmlElement = dokSerialiserbar.CreateElement("verdi");
                xmlElement.InnerText = WinTid.WinTid_Generell_Aarsakstekst;
                xmlNode.AppendChild(xmlElement);
                xmlRow.AppendChild(xmlNode);

                xmlNode = dokSerialiserbar.CreateNode(XmlNodeType.Element, "Columns", "");
                xmlElement = dokSerialiserbar.CreateElement("verdi");
                xmlElement.InnerText = WinTid.WinTid_Generell_Korrigert;
                xmlNode.AppendChild(xmlElement);
                xmlRow.AppendChild(xmlNode);

                //rows
                foreach (EmployeeAssignmentCargo ansattCargo in ansatte.Values)
                {
                    // The XPath is relative to grunnNode and keeps records whose korr_ansatt_nr
                    // text equals the position id, so position id 1234 gives the predicate
                    // korr_ansatt_nr='1234'. Records for positions outside the employee list
                    // produce no row, and an employee with no records adds nothing.
                    foreach (XmlNode xmlKorreksjon in grunnNode.SelectNodes("registreringkorreksjonrapport/registreringkorreksjon[korr_ansatt_nr='" + ansattCargo.PositionId + "']"))
                    {
                        xmlRow = dokSerialiserbar.CreateNode(XmlNodeType.Element, "Row", "");
                        xmlTable.AppendChild(xmlRow);

                       // The name stays empty when the department number is missing from the
                       // department list.
                       string avdelingNavn = "";
                        if (_departmentList.ContainsKey(ansattCargo.Department))
                        {
                            avdelingNavn = _departmentList[ansattCargo.Department];
                        }

                        string ansattNavn = ansattCargo.LastName + ", " + ansattCargo.FirstName;

                        //columns


                        //column - Avdeling (nr)
                        xmlNode = dokSerialiserbar.CreateNode(XmlNodeType.Element, "Columns", "");
                        xmlElement = dokSerialiserbar.CreateElement("verdi");
                        // InvariantCulture keeps the department number free of culture-specific
                        // formatting.
                        xmlElement.InnerText = ansattCargo.Department.ToString(CultureInfo.InvariantCulture);
                        xmlNode.AppendChild(xmlElement);
                        xmlRow.AppendChild(xmlNode);

                        //column - Avdeling (navn)
                        xmlNode = dokSerialiserbar.CreateNode(XmlNodeType.Element, "Columns", "");
                        xmlElement = dokSerialiserbar.CreateElement("verdi");
                        xmlElement.InnerText = avdelingNavn??string.Empty;
                        xmlNode.AppendChild(xmlElement);
                        xmlRow.AppendChild(xmlNode);

                        //column - Ansatt (nr)
                        xmlNode = dokSerialiserbar.CreateNode(XmlNodeType.Element, "Columns", "");
                        xmlElement = dokSerialiserbar.CreateElement("verdi");
                        // This cell shows the external employee id from the lookup, not the
                        // position id used for matching.
                        xmlElement.InnerText = positionIdTilAnsattidLookup[ansattCargo.PositionId].ToString();
                        xmlNode.AppendChild(xmlElement);
                        xmlRow.AppendChild(xmlNode);

                        //column - Ansatt (navn)
                        xmlNode = dokSerialiserbar.CreateNode(XmlNodeType.Element, "Columns", "");
                        xmlElement = dokSerialiserbar.CreateElement("verdi");
                        xmlElement.InnerText = ansattNavn??string.Empty;
                        xmlNode.AppendChild(xmlElement);
                        xmlRow.AppendChild(xmlNode);

                        //column - Dato
                        xmlNode = dokSerialiserbar.CreateNode(XmlNodeType.Element, "Columns", "");
                        xmlElement = dokSerialiserbar.CreateElement("verdi");
                        // korr_dato and bruker_id have no local catch. If either element is
                        // absent, the indexer yields null, and the NullReferenceException aborts
                        // the whole report through the outer catch.
                        xmlElement.InnerText = xmlKorreksjon["korr_dato"].InnerText;
                        xmlNode.AppendChild(xmlElement);
                        xmlRow.AppendChild(xmlNode);

                        //column - Brukerkonto
                        xmlNode = dokSerialiserbar.CreateNode(XmlNodeType.Element, "Columns", "");
                        xmlElement = dokSerialiserbar.CreateElement("verdi");
                        xmlElement.InnerText = xmlKorreksjon["bruker_id"].InnerText;
                        xmlNode.AppendChild(xmlElement);
                        xmlRow.AppendChild(xmlNode);

                        //column - korreksjonstype
                        xmlNode = dokSerialiserbar.CreateNode(XmlNodeType.Element, "Columns", "");
                        xmlElement = dokSerialiserbar.CreateElement("verdi");
                        // korr_type must parse as an int, and non-numeric text throws
                        // FormatException to the outer catch. A value not covered by the switch
                        // leaves this cell empty.
                        int korr_type = int.Parse(xmlKorreksjon["korr_type"].InnerText);
                        switch (korr_type)
                        {
                            case (int)KorrigeringsTypeEnum.IngenKorreksjon: xmlElement.InnerText = WinTid.Korrigeringstype_IngenKorreksjon; break;
                            case (int)KorrigeringsTypeEnum.NyRegistrering: xmlElement.InnerText = WinTid.Korrigeringstype_NyRegistrering; break;
                            case (int)KorrigeringsTypeEnum.EndretRegistrering: xmlElement.InnerText = WinTid.Korrigeringstype_EndretRegistrering; break;
                            case (int)KorrigeringsTypeEnum.SlettetRegistrering: xmlElement.InnerText = WinTid.Korrigeringstype_Slett; break;
                            case (int)KorrigeringsTypeEnum.EndretMonstringSkjema: xmlElement.InnerText = WinTid.Korrigeringstype_EndretMSkjema; break;
                            case (int)KorrigeringsTypeEnum.EndretProdSkjema: xmlElement.InnerText = WinTid.Korrigeringstype_EndretPskjema; break;
                        }
                        xmlNode.AppendChild(xmlElement);
                        xmlRow.AppendChild(xmlNode);

                        //column - gamleverdi
                        xmlNode = dokSerialiserbar.CreateNode(XmlNodeType.Element, "Columns", "");
                        // The old-value cell is built from gm_ prefixed elements. A
                        // NullReferenceException from any missing element inside this try is
                        // swallowed, and the cell keeps whatever riktigverdi held at that point.
                        xmlElement = dokSerialiserbar.CreateElement("verdi");
                        string riktigverdi = string.Empty;
                        try
                        {
                            switch (korr_type)
                            {
                                case (int)KorrigeringsTypeEnum.EndretMonstringSkjema: // m-skjema, 
                                    // Form corrections show only a label and the shift number, so
                                    // a missing gm_stemp_skift_nr leaves the cell empty.
                                    riktigverdi = "M-skjema " + xmlKorreksjon["gm_stemp_skift_nr"].InnerXml; break;
                                case (int)KorrigeringsTypeEnum.EndretProdSkjema: // p-skjema 
                                    riktigverdi = "P-skjema " + xmlKorreksjon["gm_stemp_skift_nr"].InnerXml; break;
                                default: // standard registrring  - andre alle
                                    // The type key is upper-cased before the lookup, so "x" and
                                    // "X" reach the same entry. The looked-up text is stored at
                                    // once, which means a later missing element leaves just this
                                    // text in the cell.
                                    string riktigRegTypeKey = xmlKorreksjon["gm_stempling_type"].InnerXml.ToUpper();
                                    riktigverdi = _registreringsTypeListeGrunndata[riktigRegTypeKey];
                                    // This RegistreringCargo exists only as input to
                                    // HentRegTypeBeskrivelse. Properties whose elements are absent
                                    // keep their defaults.
                                    RegistreringCargo registreringCargo = new RegistreringCargo();
                                    registreringCargo.RegistrationType = xmlKorreksjon["gm_stempling_type"].InnerXml;
                                    // gm_stemp_kode is required: if it is absent, the catch after
                                    // the switch leaves only the type text, and non-numeric text
                                    // throws FormatException out of the method. Each inner catch
                                    // below handles only a missing element, never unparsable text.
                                    registreringCargo.StempKode = int.Parse(xmlKorreksjon["gm_stemp_kode"].InnerXml);
                                    try
                                    {
                                        // The absence code is optional and stays unset when
                                        // gm_stemp_fravaerskode is absent.
                                        registreringCargo.RegistrationAbsenceCode = int.Parse(xmlKorreksjon["gm_stemp_fravaerskode"].InnerXml);
                                    }
                                    catch (NullReferenceException)
                                    { }
                                    // This parse has no catch of its own, unlike the matching ny_
                                    // read below. A missing gm_stemp_ot_kode jumps to the catch
                                    // after the switch, so the cell shows only the
                                    // registration-type text, without time or description.
                                    registreringCargo.RegistrationOvertimeCode = int.Parse(xmlKorreksjon["gm_stemp_ot_kode"].InnerXml);
                                    // gm_stemp_jobb_nr "42" gives cost center id -42 here, and job
                                    // id 42 in the next block from the same element.
                                    try
                                    {
                                        // -1, fordi kosrA krever dette, mens Progress krever positive ID'er
                                        registreringCargo.RegistrationCostCenterId = long.Parse(xmlKorreksjon["gm_stemp_jobb_nr"].InnerXml) * -1;
                                    }
                                    catch (NullReferenceException) { }
                                    try
                                    {
                                        registreringCargo.RegistrationJobId = long.Parse(xmlKorreksjon["gm_stemp_jobb_nr"].InnerXml);
                                    }
                                    catch (NullReferenceException) { }
                                    try
                                    {
                                        // The dot is swapped for a comma, then the text is parsed
                                        // with the thread's current culture, which differs from
                                        // the UI culture set above. "1.5" becomes "1,5" and reads
                                        // as 1.5 only where that culture uses a comma decimal
                                        // separator. A missing element sets the quantity to 0
                                        // explicitly.
                                        registreringCargo.RegistrationExtraQuantity = double.Parse(xmlKorreksjon["gm_vt_antall"].InnerXml.Replace('.', ','));
                                    }
                                    catch (NullReferenceException) { registreringCargo.RegistrationExtraQuantity = 0; }
                                    try
                                    {
                                        // Kept as raw element text with no parsing, and left unset
                                        // when gm_var_tillegg is absent.
                                        registreringCargo.StempDelNr = xmlKorreksjon["gm_var_tillegg"].InnerXml;
                                    }
                                    catch (NullReferenceException) { }
                                    // Joins time, type text and description with single spaces:
                                    // gm_tid "T", type text "A" and description "B" give "T A B".
                                    // If gm_tid is absent, the type text assigned earlier stays in
                                    // the cell.
                                    riktigverdi = xmlKorreksjon["gm_tid"].InnerXml + " " + riktigverdi + " " + HentRegTypeBeskrivelse(registreringCargo, transaction);
                                    break;
                            }
                        }
                        catch (NullReferenceException) { }

                        // A null value is written as an empty cell.
                        xmlElement.InnerText = riktigverdi??string.Empty;
                        xmlNode.AppendChild(xmlElement);
                        xmlRow.AppendChild(xmlNode);

                        //column - nyverdi
                        xmlNode = dokSerialiserbar.CreateNode(XmlNodeType.Element, "Columns", "");
                        // The new-value cell repeats the old-value logic using ny_ prefixed
                        // elements, and missing elements are swallowed the same way.
                        xmlElement = dokSerialiserbar.CreateElement("verdi");
                        string feilverdi = string.Empty;
                        try
                        {
                            switch (korr_type)
                            {
                                case (int)KorrigeringsTypeEnum.EndretMonstringSkjema: // m-skjema, 
                                    feilverdi = "M-skjema " + xmlKorreksjon["ny_stemp_skift_nr"].InnerXml; break;
                                case (int)KorrigeringsTypeEnum.EndretProdSkjema: // p-skjema 
                                    feilverdi = "P-skjema " + xmlKorreksjon["ny_stemp_skift_nr"].InnerXml; break;
                                default: // standard registrring  - andre alle
                                    string feilRegTypeKey = xmlKorreksjon["ny_stempling_type"].InnerXml.ToUpper();
                                    // The same upper-cased type key is looked up, and its text
                                    // stays in the cell if a later required read fails.
                                    feilverdi = _registreringsTypeListeGrunndata[feilRegTypeKey];
                                    RegistreringCargo registreringCargo = new RegistreringCargo();
                                    registreringCargo.RegistrationType = xmlKorreksjon["ny_stempling_type"].InnerXml;
                                    // ny_stemp_kode is required just like its gm_ counterpart.
                                    registreringCargo.StempKode = int.Parse(xmlKorreksjon["ny_stemp_kode"].InnerXml);
                                    try
                                    {
                                        registreringCargo.RegistrationAbsenceCode = int.Parse(xmlKorreksjon["ny_stemp_fravaerskode"].InnerXml);
                                    }
                                    catch (NullReferenceException) { }
                                    try
                                    {
                                        // Here the overtime code has its own catch, so a missing
                                        // ny_stemp_ot_kode leaves it unset and the full text is
                                        // still built.
                                        registreringCargo.RegistrationOvertimeCode = int.Parse(xmlKorreksjon["ny_stemp_ot_kode"].InnerXml);
                                    }
                                    catch (NullReferenceException) { }
                                    // ny_stemp_jobb_nr fills both the negated cost center id and,
                                    // in the next block, the positive job id.
                                    try
                                    {
                                        // -1, fordi kosrA krever dette, mens Progress krever positive ID'er
                                        registreringCargo.RegistrationCostCenterId = long.Parse(xmlKorreksjon["ny_stemp_jobb_nr"].InnerXml) * -1;
                                    }
                                    catch (NullReferenceException) { }
                                    try
                                    {
                                        registreringCargo.RegistrationJobId = long.Parse(xmlKorreksjon["ny_stemp_jobb_nr"].InnerXml);
                                    }
                                    catch (NullReferenceException) { }
                                    try
                                    {
                                        // Uses the same dot-to-comma swap and parse under the
                                        // current culture, with 0 when ny_vt_antall is absent.
                                        registreringCargo.RegistrationExtraQuantity = double.Parse(xmlKorreksjon["ny_vt_antall"].InnerXml.Replace('.', ','));
                                    }
                                    catch (NullReferenceException) { registreringCargo.RegistrationExtraQuantity = 0; }
                                    try
                                    {
                                        registreringCargo.StempDelNr = xmlKorreksjon["ny_var_tillegg"].InnerXml;
                                    }
                                    catch (NullReferenceException) { }
                                    // Joins ny_tid, type text and description with single spaces.
                                    feilverdi = xmlKorreksjon["ny_tid"].InnerXml + " " + feilverdi + " " + HentRegTypeBeskrivelse(registreringCargo, transaction) ;
                                    break;
                            }
                        }
                        catch (NullReferenceException) { }
                        // A null value becomes an empty cell, as in the old-value column.
                        xmlElement.InnerText = feilverdi??string.Empty;
                        xmlNode.AppendChild(xmlElement);
                        xmlRow.AppendChild(xmlNode);

                        //column - aarsak
                        xmlNode = dokSerialiserbar.CreateNode(XmlNodeType.Element, "Columns", "");
                        xmlElement = dokSerialiserbar.CreateElement("verdi");
                        try
                        {
                            // The reason is optional, so a missing aarsak element gives an empty
                            // cell instead of aborting the report.
                            xmlElement.InnerText = xmlKorreksjon["aarsak"].InnerText;
                        }
                        catch (NullReferenceException)
                        {
                            xmlElement.InnerText = string.Empty;
                        }
                        xmlNode.AppendChild(xmlElement);
                        xmlRow.AppendChild(xmlNode);

                        //column - korrigert
                        xmlNode = dokSerialiserbar.CreateNode(XmlNodeType.Element, "Columns", "");
                        xmlElement = dokSerialiserbar.CreateElement("verdi");
                        try
                        {
                            // The correction timestamp is optional in the same way, and a missing
                            // korr_opprettet gives an empty cell.
                            xmlElement.InnerText = xmlKorreksjon["korr_opprettet"].InnerText;
                        }
                        catch (NullReferenceException)
                        {
                            xmlElement.InnerText = string.Empty;
                        }
                        xmlNode.AppendChild(xmlElement);
                        xmlRow.AppendChild(xmlNode);
                    }
                }
            }
            catch (Exception e)
            {
                // Every escaping exception is logged and rethrown with its original stack trace,
                // including KeyNotFoundException from the id lookup and FormatException from the
                // int parses. The thread UI culture and the class-level lists stay as set.
                Log.TraceCatch(e);
                throw;
            }

            // Runs only on success, after every employee's rows have been appended to Tabell.
            Log.TraceExit(dokSerialiserbar);
            return dokSerialiserbar;

        }
    }
}
