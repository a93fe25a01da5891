/*
 * Builds the absence report as an XML document: a Rapport root holding a Tabell of
 * Row/Columns/verdi cells, plus header, generated-date and period texts. GenerereFravaerXml reads
 * absence records from a prebuilt source document and matches each one to a selected employee. It
 * writes one table row per record, below a bold header row of ten localized column titles.
 * Department names come from the class field _departmentList, which is filled here before it is
 * used. External employee numbers come from a position-to-employee map fetched once up front. Any
 * exception is logged and rethrown unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Threading;
using System.Net.Mail;
using System.Data;
using System.Globalization;
using System.Xml;

using SupportLibrary.Data;
using SupportLibrary.Exceptions;
using SupportLibrary.Logging;
using SupportLibrary.Helpers;

using Calmeria.Cargo;
using Calmeria.Cargo.Felles;
using Calmeria.Cargo.Sikkerhet;

namespace Calmeria.Service
{
    public partial class RapporteringService : AbstractService
    {
        /// <summary>
        /// Expects grunndoc to hold fravaerrapport/fravaer elements whose ansattnr is a position
        /// id. Expects cargo to carry the employee selection, language code, period, sort choice
        /// and, in Liste, an IdOgStrengListe of absence code texts. Returns a new document and only
        /// reads grunndoc.
        /// </summary>
        private static XmlDocumentSerializable GenerereFravaerXml( XmlDocumentSerializable grunndoc, RapportUtvalgsCargo cargo, ITransactionHelper transaction )
        {
            Log.TraceEntry( grunndoc, cargo, transaction );

            var enhetService = new Calmeria.Service.EnhetService();
            var grunndataService = new Calmeria.Service.Grunndata.GrunndataService();

            XmlDocumentSerializable xmldok = new XmlDocumentSerializable();
            System.Globalization.CultureInfo culture = new System.Globalization.CultureInfo( cargo.SpraakKode );
            // Setting the thread's UI culture makes the Resources strings read below come out in
            // the report's language. The setting stays on the thread after this method returns.
            System.Threading.Thread.CurrentThread.CurrentUICulture = culture;

            // Both keep these defaults unless the system value below enables Alfa codes; avdlst is
            // read only when skalViseAlfa is true.
            bool skalViseAlfa = false;
            RelationCargoList<AvdelingCargo> avdlst = null;

            // Any non-empty value other than "0" switches the department column to Alfa codes, so
            // null, "" and "0" all keep the numeric department id. The department list is fetched
            // only in the Alfa case.
            string visAlfa = grunndataService.HentWTSystemVerdi( wtSystemNokkelEnum.avdeling_nr_alfa, transaction );
            if ( !string.IsNullOrEmpty( visAlfa ) && visAlfa != "0" )
            {
                skalViseAlfa = true;
                avdlst = enhetService.ListDepartment( transaction );
            }

            xmldok.LoadXml( "<Rapport></Rapport>" );

            try
            {
                EmployeeAssignmentCargoDictionaryList liste = cargo.AnsattListe;
                // Stored in the class field so that the department sort and the per-row name
                // lookup use the same list; it must be set before either of them.
                _departmentList = enhetService.ListEnhet( EnhetsTypeEnum.Avdeling, transaction );

                //Henter eksternt ansattnr
                var employeeService = new Calmeria.Service.Ansatt.EmployeeService();
                // Fetched in one call for all selected positions, before any row is written. The
                // row loop indexes this map by PositionId, so a position missing from the result
                // makes the Dictionary indexer throw KeyNotFoundException.
                Dictionary<long, long> ansattPosDict = employeeService.MapEmployeePositionIdToExternalEmployeeId( cargo.AnsattListe.Select( e => e.Value.PositionId ).ToList(), transaction );

                //Har kun tegnforklaring som streng. Trenger ikke int
                IdOgStrengListe tegnListe = (IdOgStrengListe)cargo.Liste;

                XmlElement xe;
                XmlNode xTbl, nRow, verdi;
                XmlAttribute attribute;

                // liste is the same object as cargo.AnsattListe, which the row loop walks, so
                // these sort calls act on the collection that sets the row order. A sort type not
                // listed here leaves the incoming order as it is.
                switch ( cargo.SorteringType )
                {
                    case SorteringTypeEnum.Ansatt:
                        liste.SortByLastNameFirstName();
                        break;
                    case SorteringTypeEnum.Avdeling:
                        liste.SortByDepartmentNameThenLastNameFirstName( _departmentList );
                        break;
                    case SorteringTypeEnum.ExternalEmployeeId:
                        liste.SortByExternalEmployeeIdPositionId();
                        break;
                    default:
                        // by design do nothing
                        break;
                }

                //Tilleggsinformasjon - header, generert dato og evt periodeperiode
                xe = xmldok.CreateElement( "header" );
                xe.InnerText = Resources.WinTid.Rapporter_Fravaerrapport;
                // Each block is inserted before the current first child, so the final order is the
                // reverse of creation. After header the root holds [header], then [generert,
                // header], then [periode, generert, header], and finally Tabell goes first.
                xmldok.DocumentElement.InsertBefore( xe, xmldok.DocumentElement.FirstChild );

                xe = xmldok.CreateElement( "generert" );
                xe.InnerText = Resources.WinTid.Rapporter_Generert + " " + DataHelper.ConvertToShortDateString( TimeProvider.CurrentTime.Today() );
                xmldok.DocumentElement.InsertBefore( xe, xmldok.DocumentElement.FirstChild );

                xe = xmldok.CreateElement( "periode" );
                xe.InnerText = Resources.WinTid.WinTid_Generell_Periode + " " + DataHelper.ConvertToShortDateString( cargo.FraDato ) + "-" + DataHelper.ConvertToShortDateString( cargo.TilDato );
                xmldok.DocumentElement.InsertBefore( xe, xmldok.DocumentElement.FirstChild );

                xTbl = xmldok.CreateNode( XmlNodeType.Element, "Tabell", "" );
                xmldok.DocumentElement.InsertBefore( xTbl, xmldok.DocumentElement.FirstChild );

                // The first row holds the column titles and is flagged bold. Its ten Columns set
                // the order that every data row below must follow.
                nRow = xmldok.CreateNode( XmlNodeType.Element, "Row", "" );
                attribute = xmldok.CreateAttribute( "bold" );
                attribute.Value = "1";
                nRow.Attributes.Append( attribute );
                xTbl.AppendChild( nRow );

                verdi = xmldok.CreateNode( XmlNodeType.Element, "Columns", "" );
                xe = xmldok.CreateElement( "verdi" );
                xe.InnerText = Resources.WinTid.AvdelingFormAvdelingNr;
                verdi.AppendChild( xe );
                nRow.AppendChild( verdi );

                verdi = xmldok.CreateNode( XmlNodeType.Element, "Columns", "" );
                xe = xmldok.CreateElement( "verdi" );
                xe.InnerText = Resources.WinTid.WinTid_Generell_Avdeling;
                verdi.AppendChild( xe );
                nRow.AppendChild( verdi );

                verdi = xmldok.CreateNode( XmlNodeType.Element, "Columns", "" );
                xe = xmldok.CreateElement( "verdi" );
                xe.InnerText = Resources.WinTid.WinTid_Generell_Ansattnr;
                verdi.AppendChild( xe );
                nRow.AppendChild( verdi );

                verdi = xmldok.CreateNode( XmlNodeType.Element, "Columns", "" );
                xe = xmldok.CreateElement( "verdi" );
                xe.InnerText = Resources.WinTid.WinTid_Generell_Ansatt;
                verdi.AppendChild( xe );
                nRow.AppendChild( verdi );

                verdi = xmldok.CreateNode( XmlNodeType.Element, "Columns", "" );
                xe = xmldok.CreateElement( "verdi" );
                xe.InnerText = Resources.WinTid.MinTid_RedigerDag_lblFravaersNavn;
                verdi.AppendChild( xe );
                nRow.AppendChild( verdi );

                verdi = xmldok.CreateNode( XmlNodeType.Element, "Columns", "" );
                xe = xmldok.CreateElement( "verdi" );
                xe.InnerText = Resources.WinTid.MinTid_Fravaersplan_tblcellfomDato;
                verdi.AppendChild( xe );
                nRow.AppendChild( verdi );

                verdi = xmldok.CreateNode( XmlNodeType.Element, "Columns", "" );
                xe = xmldok.CreateElement( "verdi" );
                xe.InnerText = Resources.WinTid.MinTid_Fravaersplan_tblcelltomDato;
                verdi.AppendChild( xe );
                nRow.AppendChild( verdi );

                verdi = xmldok.CreateNode( XmlNodeType.Element, "Columns", "" );
                xe = xmldok.CreateElement( "verdi" );
                xe.InnerText = Resources.WinTid.WinTid_Generell_Dager;
                verdi.AppendChild( xe );
                nRow.AppendChild( verdi );

                verdi = xmldok.CreateNode( XmlNodeType.Element, "Columns", "" );
                xe = xmldok.CreateElement( "verdi" );
                xe.InnerText = Resources.WinTid.WinTid_Generell_Timer;
                verdi.AppendChild( xe );
                nRow.AppendChild( verdi );

                verdi = xmldok.CreateNode( XmlNodeType.Element, "Columns", "" );
                xe = xmldok.CreateElement( "verdi" );
                // Only the percentage column carries numeric="1", in the header row and in every
                // data row alike.
                attribute = xmldok.CreateAttribute( "numeric" );
                attribute.Value = "1";
                verdi.Attributes.Append( attribute );
                xe.InnerText = Resources.WinTid.WinTid_Leder_Prosent;
                verdi.AppendChild( xe );
                nRow.AppendChild( verdi );

                verdi = xmldok.CreateNode( XmlNodeType.Element, "Columns", "" );
                xe = xmldok.CreateElement( "verdi" );
                xe.InnerText = Resources.WinTid.WinTid_Generell_Aarsak;
                verdi.AppendChild( xe );
                nRow.AppendChild( verdi );

                foreach ( EmployeeAssignmentCargo ansatt in cargo.AnsattListe.Values )
                {
                    // The XPath filter matches the record's ansattnr against the position id, not
                    // the external number shown in the row. An employee with no matching records
                    // yields no rows, and one with three records yields three rows.
                    foreach ( XmlNode fravaer in grunndoc.SelectNodes( "fravaerrapport/fravaer[ansattnr='" + ansatt.PositionId + "']" ) )
                    {
                        // Each record gets a fresh Row appended to the table, after the header row
                        // and the rows of any earlier records.
                        nRow = xmldok.CreateNode( XmlNodeType.Element, "Row", "" );
                        xTbl.AppendChild( nRow );

                        // Looked up by department id in the list loaded into the class field
                        // above.
                        string avdeling = _departmentList[ ansatt.Department ];
                        string ansattNavn = ansatt.LastName + ", " + ansatt.FirstName;

                        verdi = xmldok.CreateNode( XmlNodeType.Element, "Columns", "" );
                        xe = xmldok.CreateElement( "verdi" );

                        // hente frem aktuell avdeling (evt. alfa eller numerisk)
                        if ( skalViseAlfa )
                        {
                            // Finds where the employee's department sits in avdlst, so that its
                            // Alfa code can replace the numeric id.
                            int idx = FinnAvdelingCargoFraListe( avdlst, ansatt.Department );
                            xe.InnerText = avdlst[idx].Alfa;
                        }
                        else
                        {
                            // Formatted with the invariant culture so the number does not depend
                            // on the thread's current culture.
                            xe.InnerText = ansatt.Department.ToString( CultureInfo.InvariantCulture );
                        }

                        verdi.AppendChild( xe );
                        nRow.AppendChild( verdi );

                        verdi = xmldok.CreateNode( XmlNodeType.Element, "Columns", "" );
                        xe = xmldok.CreateElement( "verdi" );
                        xe.InnerText = avdeling;
                        verdi.AppendChild( xe );
                        nRow.AppendChild( verdi );

                        verdi = xmldok.CreateNode( XmlNodeType.Element, "Columns", "" );
                        xe = xmldok.CreateElement( "verdi" );
                        // The employee number shown is the external id from the map, not the
                        // PositionId used to select the records.
                        xe.InnerText = ansattPosDict[ ansatt.PositionId ].ToString( CultureInfo.InvariantCulture );
                        verdi.AppendChild( xe );
                        nRow.AppendChild( verdi );

                        verdi = xmldok.CreateNode( XmlNodeType.Element, "Columns", "" );
                        xe = xmldok.CreateElement( "verdi" );
                        xe.InnerText = ansattNavn;
                        verdi.AppendChild( xe );
                        nRow.AppendChild( verdi );

                        verdi = xmldok.CreateNode( XmlNodeType.Element, "Columns", "" );
                        xe = xmldok.CreateElement( "verdi" );
                        // fravaerskodenr must parse as an integer, otherwise int.Parse throws
                        // FormatException. The parsed value indexes the code text list taken from
                        // cargo.Liste.
                        xe.InnerText = tegnListe[ int.Parse( fravaer[ "fravaerskodenr" ].InnerText ) ];
                        verdi.AppendChild( xe );
                        nRow.AppendChild( verdi );

                        verdi = xmldok.CreateNode( XmlNodeType.Element, "Columns", "" );
                        xe = xmldok.CreateElement( "verdi" );
                        // fravaerfradato is read without a null check, so every record is expected
                        // to contain it. The fields after it are optional.
                        xe.InnerText = fravaer[ "fravaerfradato" ].InnerText;
                        verdi.AppendChild( xe );
                        nRow.AppendChild( verdi );

                        verdi = xmldok.CreateNode( XmlNodeType.Element, "Columns", "" );
                        xe = xmldok.CreateElement( "verdi" );
                        // A missing optional element still gets an empty verdi cell. This keeps
                        // every data row at ten columns, aligned with the header.
                        if ( fravaer[ "fravaertildato" ] != null )
                        {
                            xe.InnerText = fravaer[ "fravaertildato" ].InnerText;
                        }
                        verdi.AppendChild( xe );
                        nRow.AppendChild( verdi );

                        // sum fravær
                        verdi = xmldok.CreateNode( XmlNodeType.Element, "Columns", "" );
                        xe = xmldok.CreateElement( "verdi" );
                        if ( fravaer[ "antallfravdager" ] != null )
                        {
                            xe.InnerText = fravaer[ "antallfravdager" ].InnerText;
                        }
                        verdi.AppendChild( xe );
                        nRow.AppendChild( verdi );

                        // sum fraværstid
                        verdi = xmldok.CreateNode( XmlNodeType.Element, "Columns", "" );
                        xe = xmldok.CreateElement( "verdi" );
                        if ( fravaer[ "sumfravtid" ] != null )
                        {
                            xe.InnerText = fravaer[ "sumfravtid" ].InnerText;
                        }
                        verdi.AppendChild( xe );
                        nRow.AppendChild( verdi );

                        verdi = xmldok.CreateNode( XmlNodeType.Element, "Columns", "" );
                        xe = xmldok.CreateElement( "verdi" );
                        attribute = xmldok.CreateAttribute( "numeric" );
                        attribute.Value = "1";
                        verdi.Attributes.Append( attribute );
                        // The numeric flag is set even when the percentage element is absent, so
                        // the column is marked consistently on every row.
                        if ( fravaer[ "absencepercentage" ] != null )
                        {
                            xe.InnerText = fravaer[ "absencepercentage" ].InnerText;
                        }
                        verdi.AppendChild( xe );
                        nRow.AppendChild( verdi );

                        verdi = xmldok.CreateNode( XmlNodeType.Element, "Columns", "" );
                        xe = xmldok.CreateElement( "verdi" );
                        if ( fravaer[ "reasontext" ] != null )
                        {
                            xe.InnerText = fravaer[ "reasontext" ].InnerText;
                        }
                        verdi.AppendChild( xe );
                        nRow.AppendChild( verdi );
                    }
                }

            }
            catch ( Exception e )
            {
                Log.TraceCatch( e );
                // throw; rethrows the same exception with its original stack trace after it is
                // logged. TraceExit below is reached only when the build succeeds.
                throw;
            }
            Log.TraceExit( xmldok );
            return xmldok;
        }
    }
}
