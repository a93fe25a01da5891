/*
 * Builds the approval report as one XML document. HentRapport reads a system setting, queries
 * approval rows using criteria taken from this report's settings, and stores them in
 * _resultsListe. GenerereResultatXmlFromListe then turns that list into a Rapport root holding
 * heading elements and a Tabell of Row/Columns/verdi cells, so it must run after the list is
 * filled on the same instance. VisDetaljer adds one line per row, and Sortering by department adds
 * bold subtotal rows through LagSummeringsRadForAvdeling. GetManagerName and
 * MapGodkjentStatusToText turn row fields into cell text.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Threading;
using System.Xml;
using Calmeria.Cargo;
using Calmeria.DataAccess;
using Calmeria.Service.Grunndata;
using SupportLibrary.Data;
using SupportLibrary.Logging;
using Resources = Calmeria.Resources;
using SupportLibrary.Exceptions;

namespace Calmeria.Service
{
    /// <summary>
    /// Report subclass whose state lives in instance fields between the query and the XML build, so
    /// one instance serves one report run at a time.
    /// </summary>
    class GodkjenningRapport : RapportBase
    {

        /// <summary>
        /// One logger shared by all instances, used for the entry, exit and catch traces.
        /// </summary>
        private static readonly ITraceLog Log = LogHelper.GetTraceLogger(typeof(GodkjenningRapport));
        /// <summary>
        /// Chooses whether department cells show DepartmentNoAlfa or the numeric DepartmentNo, in
        /// both detail and subtotal rows.
        /// </summary>
        private bool _avdelingNrAlfa;
        
        /// <summary>
        /// Filled by HentRapport and read by GenerereResultatXmlFromListe; it is null until the
        /// query has run.
        /// </summary>
        private List<GodkjenningRapportResultsCargo> _resultsListe;



        /// <summary>
        /// Marks the instance as an approval report through the _rapportType field.
        /// </summary>
        public GodkjenningRapport()
            : base()
        {
            Log.TraceEntry();
            _rapportType = RapportTypeEnum.GodkjenningsRapport;
            Log.TraceExit();
        }

        /// <summary>
        /// Returns a list that always holds exactly one document, or throws
        /// CouldNotFetchDataException.
        /// </summary>
        [Log]
        #pragma warning disable 628
        public override List<XmlDocumentSerializable> HentRapport(ITransactionHelper transaction)
        #pragma warning restore 628
        {
            List<XmlDocumentSerializable> reports = new List<XmlDocumentSerializable>();
            RapporteringSqlDB dbRapport = new RapporteringSqlDB();

            XmlDocumentSerializable resultDoc = new XmlDocumentSerializable();
            GrunndataService grunndata = new GrunndataService();
            // The setting is read from the store on every call, before the criteria are built.
            var avdelingNrAlfa = grunndata.HentWTSystemVerdi(wtSystemNokkelEnum.avdeling_nr_alfa, transaction);
            // Only a value that parses to a number above zero switches to alphanumeric department
            // numbers; an empty value leaves the field unchanged.
            if (!String.IsNullOrEmpty(avdelingNrAlfa))
            {
                if (int.Parse(avdelingNrAlfa)>0)
                {
                    _avdelingNrAlfa = true;
                }
            }

            #region Hent rapport
            // Runs before the criteria and the XML are built; GenerereResultatXmlFromListe later
            // builds a CultureInfo from Spraakkode.
            SettSpraakkode();
            GodkjenningRapportCargo godkjenningCriteria = RapportAssembler.LagGodkjenningsRapportCargo(this);
            try
            {
                // The rows must be stored in the field before the XML step, which reads them from
                // there rather than taking a parameter.
                _resultsListe = dbRapport.GodkjenningsRapport(godkjenningCriteria, transaction);
                // Generer resultat i GodkjenningRapport-format
                resultDoc = GenerereResultatXmlFromListe();
            }
            catch (Exception exception)
            {
                // Failures from the query and from building the XML are both wrapped here, with
                // the original exception kept as the inner exception.
                throw new CouldNotFetchDataException("Error while getting approval report.", exception);
            }
            #endregion
            reports.Add(resultDoc);


            return reports;
        }



        /// <summary>
        /// Builds the document in one pass over _resultsListe. Rows are counted as approved or not
        /// approved, and the counts feed each subtotal row before being reset at a department
        /// break.
        /// </summary>
        private XmlDocumentSerializable GenerereResultatXmlFromListe()
        {
            Log.TraceEntry();

            XmlDocumentSerializable resultDoc = new XmlDocumentSerializable();
            // Holds the department number of the row after the current one. The MinValue start is
            // overwritten before it is first compared.
            int currentDepartmentNo = Int32.MinValue;
            int approvedCounter = 0;
            int notApprovedCounter = 0;
            // Setting the thread's UI culture makes the Resources.WinTid lookups below return text
            // in that language. The setting stays on the thread after the method returns.
            CultureInfo myCultureInfo = new CultureInfo(Spraakkode);
            Thread.CurrentThread.CurrentUICulture = myCultureInfo;

            // Every element below is inserted into this root, so the root must exist before
            // anything else is added.
            resultDoc.LoadXml("<Rapport></Rapport>");

            try
            {
                StringBuilder stringBuilder = new StringBuilder(Resources.WinTid.GodkjenningRapport);

                XmlElement headerNode = resultDoc.CreateElement("header");
                headerNode.InnerText = stringBuilder.ToString();
                // Each heading is inserted before the current first child, so the final order is
                // the reverse of insertion. Header goes in first, then generert before it, then
                // periode, then Tabell, which leaves Tabell, periode, generert, header.
                resultDoc.DocumentElement.InsertBefore(headerNode, resultDoc.DocumentElement.FirstChild);

                headerNode = resultDoc.CreateElement("generert");
                headerNode.InnerText = Resources.WinTid.Rapporter_Generert + " " + DataHelper.ConvertToShortDateString(DateTime.Today);
                resultDoc.DocumentElement.InsertBefore(headerNode, resultDoc.DocumentElement.FirstChild);

                headerNode = resultDoc.CreateElement("periode");
                headerNode.InnerText = Resources.WinTid.WinTid_Generell_Periode + " " + DataHelper.ConvertToShortDateString(DateTimeInterval.Start) + "-" + DataHelper.ConvertToShortDateString(DateTimeInterval.End);
                resultDoc.DocumentElement.InsertBefore(headerNode, resultDoc.DocumentElement.FirstChild);


                // Headere
                XmlNode tableNode = resultDoc.CreateNode(XmlNodeType.Element, "Tabell", "");
                // Inserted before the three headings, so the table becomes the first child of the
                // root.
                resultDoc.DocumentElement.InsertBefore(tableNode, resultDoc.DocumentElement.FirstChild);


                XmlNode rowNode = resultDoc.CreateNode(XmlNodeType.Element, "Row", "");
                // The bold="1" attribute marks the column heading row; subtotal rows carry the
                // same marker.
                XmlAttribute rowNodeBoldAttribute = resultDoc.CreateAttribute("bold");
                rowNodeBoldAttribute.Value = "1";
                rowNode.Attributes.Append(rowNodeBoldAttribute);

                tableNode.AppendChild(rowNode);

                XmlNode columnNode = resultDoc.CreateNode(XmlNodeType.Element, "Columns", "");
                XmlElement verdiNode = resultDoc.CreateElement("verdi");

                verdiNode.InnerText = Resources.WinTid.AvdelingFormAvdelingNr;
                
                columnNode.AppendChild(verdiNode);

                rowNode.AppendChild(columnNode);

                columnNode = resultDoc.CreateNode(XmlNodeType.Element, "Columns", "");
                verdiNode = resultDoc.CreateElement("verdi");

                verdiNode.InnerText = Resources.WinTid.WinTid_Generell_Avdeling;
                
                columnNode.AppendChild(verdiNode);

                rowNode.AppendChild(columnNode);


                // In detail mode the heading names the seven columns that each detail row fills.
                // Otherwise it names department number, department and manager, which are the
                // first cells of a subtotal row, and pads the rest with CreateNEmptyColumns.
                if (VisDetaljer)
                {
                    columnNode = resultDoc.CreateNode(XmlNodeType.Element, "Columns", "");
                    verdiNode = resultDoc.CreateElement("verdi");

                    verdiNode.InnerText = Resources.WinTid.WinTid_Generell_Ansattnr;
                    
                    columnNode.AppendChild(verdiNode);

                    rowNode.AppendChild(columnNode);

                    columnNode = resultDoc.CreateNode(XmlNodeType.Element, "Columns", "");
                    verdiNode = resultDoc.CreateElement("verdi");

                    verdiNode.InnerText = Resources.WinTid.WinTid_Generell_Ansatt;
                    
                    columnNode.AppendChild(verdiNode);

                    rowNode.AppendChild(columnNode);

                    columnNode = resultDoc.CreateNode(XmlNodeType.Element, "Columns", "");
                    verdiNode = resultDoc.CreateElement("verdi");

                    verdiNode.InnerText = Resources.WinTid.Manager;
                    
                    columnNode.AppendChild(verdiNode);

                    rowNode.AppendChild(columnNode);


                    columnNode = resultDoc.CreateNode(XmlNodeType.Element, "Columns", "");
                    verdiNode = resultDoc.CreateElement("verdi");

                    verdiNode.InnerText = Resources.WinTid.WinTid_Generell_Godkjent + "/" + Resources.WinTid.WinTid_Godkjenning_Overfort;
                    
                    columnNode.AppendChild(verdiNode);

                    rowNode.AppendChild(columnNode);

                    columnNode = resultDoc.CreateNode(XmlNodeType.Element, "Columns", "");
                    verdiNode = resultDoc.CreateElement("verdi");

                    verdiNode.InnerText = Resources.WinTid.WinTid_Generell_Antall;
                    
                    columnNode.AppendChild(verdiNode);

                    rowNode.AppendChild(columnNode);
                }
                else
                {
                    columnNode = resultDoc.CreateNode(XmlNodeType.Element, "Columns", "");
                    verdiNode = resultDoc.CreateElement("verdi");

                    verdiNode.InnerText = Resources.WinTid.Manager;
                    columnNode.AppendChild(verdiNode);

                    rowNode.AppendChild(columnNode);

                    CreateNEmptyColumns(resultDoc, rowNode, 5);
                }


                int counter = _resultsListe.Count;
                for (int i = 0; i < counter; i++)
                {
                    GodkjenningRapportResultsCargo cargo = _resultsListe[i];

                    // Only a status of 0 counts as not approved; every other value, including
                    // codes MapGodkjentStatusToText does not know, counts as approved.
                    if (cargo.Approved == 0)
                        notApprovedCounter++;
                    else
                        approvedCounter++;


                    // Ansatte pr avdeling
                    if (VisDetaljer)
                    {
                        rowNode = resultDoc.CreateNode(XmlNodeType.Element, "Row", "");
                        tableNode.AppendChild(rowNode);

                        columnNode = resultDoc.CreateNode(XmlNodeType.Element, "Columns", "");
                        verdiNode = resultDoc.CreateElement("verdi");
                        // Uses the same number choice as the subtotal rows, so detail and subtotal
                        // cells show the same form.
                        if (_avdelingNrAlfa)
                            verdiNode.InnerText = cargo.DepartmentNoAlfa;
                        else
                            verdiNode.InnerText = cargo.DepartmentNo.ToString(CultureInfo.InvariantCulture);
                        columnNode.AppendChild(verdiNode);
                        rowNode.AppendChild(columnNode);

                        columnNode = resultDoc.CreateNode(XmlNodeType.Element, "Columns", "");
                        verdiNode = resultDoc.CreateElement("verdi");
                        verdiNode.InnerText = cargo.DepartmentName;
                        columnNode.AppendChild(verdiNode);
                        rowNode.AppendChild(columnNode);

                        columnNode = resultDoc.CreateNode(XmlNodeType.Element, "Columns", "");
                        verdiNode = resultDoc.CreateElement("verdi");
                        verdiNode.InnerText = cargo.EmployeeNo.ToString(CultureInfo.InvariantCulture);
                        columnNode.AppendChild(verdiNode);
                        rowNode.AppendChild(columnNode);

                        columnNode = resultDoc.CreateNode(XmlNodeType.Element, "Columns", "");
                        verdiNode = resultDoc.CreateElement("verdi");
                        verdiNode.InnerText = cargo.EmployeeName;
                        columnNode.AppendChild(verdiNode);
                        rowNode.AppendChild(columnNode);
                        

                        columnNode = resultDoc.CreateNode(XmlNodeType.Element, "Columns", "");
                        verdiNode = resultDoc.CreateElement("verdi");
                        // Shows the position manager if there is one, otherwise the department
                        // manager.
                        verdiNode.InnerText = GetManagerName(cargo);
                        columnNode.AppendChild(verdiNode);
                        rowNode.AppendChild(columnNode);

                        columnNode = resultDoc.CreateNode(XmlNodeType.Element, "Columns", "");
                        verdiNode = resultDoc.CreateElement("verdi");

                        var approvedName = MapGodkjentStatusToText(cargo.Approved);
                       
                        verdiNode.InnerText = approvedName;
                        columnNode.AppendChild(verdiNode);
                        rowNode.AppendChild(columnNode);

                        columnNode = resultDoc.CreateNode(XmlNodeType.Element, "Columns", "");
                        verdiNode = resultDoc.CreateElement("verdi");
                        // Written with the invariant culture, so the digits do not depend on the
                        // UI culture set above.
                        verdiNode.InnerText = cargo.Number.ToString(CultureInfo.InvariantCulture);
                        columnNode.AppendChild(verdiNode);
                        rowNode.AppendChild(columnNode);
                    }

                    // Department breaks are found by looking ahead to the next row's DepartmentNo,
                    // so this only works if the rows come ordered by department. For departments
                    // 10, 10, 20: at i=1 the next row is 20, so department 10 gets its subtotal
                    // and the counters reset. At i=2 there is no next row and currentDepartmentNo
                    // is set to 20, so no row is written here and the closing subtotal below covers
                    // department 20.
                    if (Sortering == SorteringTypeEnum.Avdeling) // Sortert pr avdeling
                    {
                        // The last row has no next row, so it is compared with itself and never
                        // triggers a break here.
                        if (i < _resultsListe.Count - 1)
                            currentDepartmentNo = _resultsListe[i + 1].DepartmentNo;
                        else
                            currentDepartmentNo = cargo.DepartmentNo;

                        if (currentDepartmentNo != cargo.DepartmentNo)
                        {
                            // The row passed in is the last row of the department that is ending,
                            // and it supplies the department fields when VisDetaljer is off.
                            LagSummeringsRadForAvdeling(resultDoc, tableNode, approvedCounter, notApprovedCounter, cargo);
                            approvedCounter = 0;
                            notApprovedCounter = 0;
                        }
                    }
                }
               

                // With an empty list there is no last row to pass, so the table holds only its
                // column heading row.
                if (_resultsListe.Count > 0)
                {
                    // With neither detail mode nor department sorting, no row follows the heading
                    // row. With detail mode but no department sorting, the counters are never
                    // reset, so this single row holds the totals for the whole list.
                    if (VisDetaljer || Sortering == SorteringTypeEnum.Avdeling)
                    {
                        LagSummeringsRadForAvdeling(resultDoc, tableNode, approvedCounter, notApprovedCounter, _resultsListe[_resultsListe.Count - 1]);
                    }
                }
            }
            catch (Exception exception)
            {
                Log.TraceCatch(exception);
                // The bare throw keeps the original stack trace, and HentRapport then wraps the
                // exception.
                throw;
            }

            Log.TraceExit(resultDoc);
            return resultDoc;
        }

        /// <summary>
        /// The position manager wins over the department manager, and the choice is made by which
        /// Id is present. With neither Id, the result is the empty string. If an Id is set but its
        /// name is null, the null is returned as is.
        /// </summary>
        private string GetManagerName(GodkjenningRapportResultsCargo resultsCargo)
        {
            var managerName = string.Empty;

            if (resultsCargo.PositionManagerId.HasValue)
            {
                managerName = resultsCargo.PositionManagerName;
            }
            else if(resultsCargo.DepartmentManagerId.HasValue)
            {
                managerName = resultsCargo.DepartmentManagerName;
            }

            return managerName;
        }

        /// <summary>
        /// Writes one bold subtotal row at the end of tNode. Its cells are an empty cell, the
        /// approved label and count, then the not-approved label and count. When VisDetaljer is
        /// off, the row starts with the department number, name and manager, because no detail rows
        /// show the department. In detail mode it ends with padding instead.
        /// </summary>
        private void LagSummeringsRadForAvdeling(XmlDocumentSerializable doc, XmlNode tNode, int antallGodkjent, int antallIkkeGodkjent, GodkjenningRapportResultsCargo cargo)
        {

            XmlNode rowNode = doc.CreateNode(XmlNodeType.Element, "Row", "");
            XmlAttribute rowNodeBoldAttribute = doc.CreateAttribute("bold");
            rowNodeBoldAttribute.Value = "1";
            rowNode.Attributes.Append(rowNodeBoldAttribute);
            tNode.AppendChild(rowNode);

            XmlNode columnNode;
            XmlElement verdiNode;

            if (!VisDetaljer)
            {
                columnNode = doc.CreateNode(XmlNodeType.Element, "Columns", "");
                verdiNode = doc.CreateElement("verdi");
                if (_avdelingNrAlfa)
                    verdiNode.InnerText = cargo.DepartmentNoAlfa;
                else
                    verdiNode.InnerText = cargo.DepartmentNo.ToString(CultureInfo.InvariantCulture);
                columnNode.AppendChild(verdiNode);
                rowNode.AppendChild(columnNode);

                columnNode = doc.CreateNode(XmlNodeType.Element, "Columns", "");
                verdiNode = doc.CreateElement("verdi");
                verdiNode.InnerText = cargo.DepartmentName;
                columnNode.AppendChild(verdiNode);
                rowNode.AppendChild(columnNode);

                columnNode = doc.CreateNode(XmlNodeType.Element, "Columns", "");
                verdiNode = doc.CreateElement("verdi");
                // Only the department manager is shown here, unlike detail rows, which prefer the
                // position manager through GetManagerName.
                verdiNode.InnerText = cargo.DepartmentManagerId != null ?cargo.DepartmentManagerName : string.Empty;
                columnNode.AppendChild(verdiNode);
                rowNode.AppendChild(columnNode);
            }

            columnNode = doc.CreateNode(XmlNodeType.Element, "Columns", "");
            verdiNode = doc.CreateElement("verdi");
            columnNode.AppendChild(verdiNode);
            rowNode.AppendChild(columnNode);

            columnNode = doc.CreateNode(XmlNodeType.Element, "Columns", "");
            verdiNode = doc.CreateElement("verdi");

            verdiNode.InnerText = Resources.WinTid.AntallGodkjente;
            columnNode.AppendChild(verdiNode);
            rowNode.AppendChild(columnNode);

            columnNode = doc.CreateNode(XmlNodeType.Element, "Columns", "");
            verdiNode = doc.CreateElement("verdi");

            // Counts use the invariant culture so they do not change with the UI culture set
            // earlier.
            verdiNode.InnerText = antallGodkjent.ToString(CultureInfo.InvariantCulture);
            columnNode.AppendChild(verdiNode);
            rowNode.AppendChild(columnNode);



            columnNode = doc.CreateNode(XmlNodeType.Element, "Columns", "");
            verdiNode = doc.CreateElement("verdi");

            verdiNode.InnerText = Resources.WinTid.AntallIkkeGodkjente;
            columnNode.AppendChild(verdiNode);
            rowNode.AppendChild(columnNode);

            columnNode = doc.CreateNode(XmlNodeType.Element, "Columns", "");
            verdiNode = doc.CreateElement("verdi");

            verdiNode.InnerText = antallIkkeGodkjent.ToString(CultureInfo.InvariantCulture);
            columnNode.AppendChild(verdiNode);
            rowNode.AppendChild(columnNode);

            if (VisDetaljer)
            {
                // The padding follows the counts, while in summary mode the department cells come
                // before them.
                CreateNEmptyColumns(doc, rowNode, 4);
            }

        }


        /// <summary>
        /// Maps the codes 0 to 7 to resource text; any other code gives an empty cell, although the
        /// approved counter still counts such a row as approved.
        /// </summary>
        private string MapGodkjentStatusToText(int status)
        {
            var godkjentText = String.Empty;
            // The texts are read through Resources.WinTid, so they follow the UI culture set in
            // GenerereResultatXmlFromListe.
            switch (status)
            {
                case 0:
                    godkjentText = Resources.WinTid.RegStatusNotApproved;
                    break;
                case 1:
                    godkjentText = Resources.WinTid.WinTid_Generell_Ansatt;
                    break;
                case 2:
                    godkjentText = Resources.WinTid.AnsattPlussLeder ;
                    break;
                case 3:
                    godkjentText = Resources.WinTid.AnsattPlussLederPlussOverfoert ;
                    break;
                case 4:
                    godkjentText = Resources.WinTid.WinTid_Generell_Leder;
                    break;
                case 5:
                    godkjentText = Resources.WinTid.LederPlussOverfoert ;
                    break;
                case 6:
                    godkjentText = Resources.WinTid.WinTid_Godkjenning_Overfort;
                    break;
                case 7:
                    godkjentText = Resources.WinTid.AnsattPlussOverfoert ;
                    break;
            }
            return godkjentText;
        }
    }
}
