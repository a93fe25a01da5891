/*
 * Turns a report's XML document into a file in a per-user temporary folder and returns only that
 * file's name. GenerateRapport picks the output by view kind: XML tagged with a browser stylesheet
 * instruction, PDF rendered from saved XML by a web service or the Ibex formatter, Excel through a
 * shared parser, or plain XML. Stylesheets come from the application base directory, and are
 * copied into the report folder first when the two folders appear to sit on different locations.
 * Each PDF run is timed and an audit entry is attempted, and GetLocalReportFilePath rebuilds the
 * full path from a returned name using the same folder rule.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Xml;
using SupportLibrary.Logging;
using Calmeria.Cargo;
using Calmeria.Cargo.Felles;
using Calmeria.Cargo.Korreksjon;
using Calmeria.Cargo.Rapportering;
using Calmeria.DataAccess.Rapportering;
using xslfo;
using xmlpdf.licensing;
using Calmeria.Service.Rapportering.Excel;
using log4net;
using Calmeria.Service.Grunndata;
using Calmeria.Cargo.AuditLog;

namespace Calmeria.Service.Rapportering
{
    /// <summary>
    /// Every member is static, so the class is used without an instance; the template path and
    /// shared services are set once per application domain by the static constructor and field
    /// initializers.
    /// </summary>
    [GuidelineBreach(GuidelineBreachEnum.TransactionNotPassed, "Report - not sure if we need transactions")]
    public class RapportGenerator
    {
        private static readonly SupportLibrary.Logging.ITraceLog Log = LogHelper.GetTraceLogger(typeof(RapportGenerator));

        /// <summary>
        /// Name of the subfolder under the system temp path that holds all generated reports, one
        /// further subfolder per employee or user.
        /// </summary>
        public const string ReportsFolder = "TempWinTidReports";
        /// <summary>
        /// Paired by position with UserOutCryptString to build the encrypt and decrypt maps, so the
        /// out string must be at least as long and neither string may repeat a character, or the
        /// static constructor throws.
        /// </summary>
        private const string UserInCryptString = " @£${[]}zxcvbnm,.-'æølkjhgfdsaqwertyuiopå¨+0987654321ZXCVBNM;_ÆØLKJHGFDSAQWERTYUIOPÅ`=)(&%¤#!§";
        private const string UserOutCryptString = " +0987654321@£${[]}zxcvbnm,.-'æølkjhgfdsaqwertyuiopå¨ÆØLKJHGFDSA=)(&%¤#!§ZXCVBYUIONM;_QWERTPÅ`";
        public static string ReportFilepath
        {
            get
            {
                // Evaluated on every read, giving for example %TEMP%\TempWinTidReports.
                return Path.Combine(Path.GetTempPath(), ReportsFolder);

            }
        }
        /// <summary>
        /// Must stay an absolute path, because GenerateRapport wraps it in a Uri and a relative
        /// string makes that constructor throw.
        /// </summary>
        public static string PathToXsltTemplates;

        public static string GetLocalReportFilePath(long ansattNr, string brukerId, string filename)
        {
            // A positive employee number wins; zero or below falls back to the user id, so
            // ansattNr 42 gives %TEMP%\TempWinTidReports\42\filename. This is the same rule
            // GenerateRapport uses, so the name it returns resolves here.
            String reportPath = Path.Combine(ReportFilepath, ansattNr > 0 ? ansattNr.ToString() : brukerId);

            return Path.Combine(reportPath, filename);
        }

        /// <summary>
        /// Maps each character of UserInCryptString to the character at the same index of
        /// UserOutCryptString; decrypt holds the reverse mapping.
        /// </summary>
        private static readonly Dictionary<char, char> encrypt;

        private static readonly Dictionary<char, char> decrypt;

        static RapportGenerator()
        {
            PathToXsltTemplates = AppDomain.CurrentDomain.BaseDirectory;

            encrypt = new Dictionary<char, char>();
            decrypt = new Dictionary<char, char>();

            // Dictionary.Add throws on a duplicate key, which is what makes a repeated character
            // in either string fail type initialization.
            for (var i = 0; i < UserInCryptString.Length; i++)
            {
                encrypt.Add(UserInCryptString[i], UserOutCryptString[i]);
                decrypt.Add(UserOutCryptString[i], UserInCryptString[i]);
            }
        }

        /// <summary>
        /// One parser instance shared by every Excel call.
        /// </summary>
        private static readonly XMLToExcelParser _excelParser = new XMLToExcelParser();

        private static readonly AuditLogService _auditLogService = new AuditLogService();

        /// <summary>
        /// Writes the report file and returns its bare name; the caller passes that name to
        /// GetLocalReportFilePath to locate it again.
        /// </summary>
        public static string GenerateRapport(XmlDocumentSerializable doc, RapportVisningEnum visning, RapportTypeEnum type, long ansattNr, string brukerId, bool launchNow)
        {
            var dsSchemaFile = AppDomain.CurrentDomain.BaseDirectory;
			var dirPath = Path.Combine(ReportFilepath, ansattNr > 0 ? ansattNr.ToString() : brukerId);
			// A fresh GUID name keeps concurrent reports for the same user from overwriting each
			// other.
			var tempFile = Path.ChangeExtension(Path.Combine(dirPath, Guid.NewGuid().ToString()), ".xml");

			// Create dir if not exist
			if (!Directory.Exists(dirPath))
			{
				Directory.CreateDirectory(dirPath);
			}
            
            String report;

            var templatePath = new Uri(PathToXsltTemplates);
            // True for a path starting with a double backslash, or when the template Uri host is
            // not a DNS name and the drive roots differ; templates and temp both on C:\ give
            // false, so the templates are used where they are.
            bool isUNCPath = PathToXsltTemplates.StartsWith("\\\\") || (templatePath.HostNameType != UriHostNameType.Dns && Path.GetPathRoot(dirPath) != Path.GetPathRoot(PathToXsltTemplates));

            // If reports contain paths to remote file stores, changes to templates could take 2 minutes to 26 hours in our environment. Instead of really risking this new reports will use local templates, and report-templates will only be copied to reportpath in the event of reportstore is not in the same path for some reason.
            if (isUNCPath)
            {
                // Copy reports to local file store (should not be UNC path)
                CopyStyleSheetsToReportPath(dsSchemaFile, dirPath);
                // AbsolutePath yields the URL form with forward slashes and escaped characters,
                // which is why the stylesheet names below are appended with "/".
                report = new Uri(dirPath).AbsolutePath;
            }
            else
            {
                report = new Uri(PathToXsltTemplates).AbsolutePath;
            }

            OppsettService oppsettService = new OppsettService();
            switch (visning)
            {
                case RapportVisningEnum.Html:
                    // Only the HTML view chooses a stylesheet per report type; unlisted types fall
                    // back to Rapport.xslt.
                    switch (type)
                    {
                        case RapportTypeEnum.EmployeeInformationReport:
                            doc = HtmlRapport(doc, report + "/EmployeeInformationReport.xslt");
                            break;
                        case RapportTypeEnum.AttendanceReport:
                            doc = HtmlRapport(doc, report + "/AttendanceReport.xslt");
                            break;
                        default:
                            doc = HtmlRapport(doc, report + "/Rapport.xslt");
                            break;
                    }
                    // Saved with an .xml extension; the stylesheet instruction lets the browser
                    // render it as HTML when opened.
                    doc.Save(tempFile);
                    break;
                case RapportVisningEnum.Pdf:
                    // The processing instruction named after the report type is written before the
                    // XML is saved, so the formatter sees it in the file.
                    doc = PDFRapport(doc, type);
                    doc.Save(tempFile);

                    string pdfFile = Path.ChangeExtension(tempFile, ".pdf");
                    //this makes it so that the AttendanceReport defines its own XSL but still uses default if none exists. Might find a better structure but this will do for now.
                    if (type == RapportTypeEnum.AttendanceReport)
                    {
                        // PDF stylesheets are always read from the base directory, whether or not
                        // templates were copied to the report folder.
                        Convert2Pdf(tempFile, Path.Combine(dsSchemaFile, "AttendanceReport.xsl"), pdfFile, type);
                    }
                    else
                    {
                        Convert2Pdf(tempFile, Path.Combine(dsSchemaFile, "Rapport.xsl"), pdfFile, type);
                    }
                    // The intermediate .xml file stays in the folder; only the PDF name is
                    // returned.
                    tempFile = pdfFile;
                    break;
                case RapportVisningEnum.Excel:
                    // The extension is changed before conversion because the parser writes
                    // straight to this path; no XML file is saved for Excel.
                    tempFile = Path.ChangeExtension(tempFile, ".xlsx");

                    if (type == RapportTypeEnum.AttendanceReport)
                    {
                        _excelParser.ConvertXMLToExcelFromTargets(doc, tempFile, type, AttendanceReport.ReportXmlToExcel);
                    }
                    else
                    {
                        _excelParser.ConvertXMLToExcelDefault(doc, tempFile, type);
                    }

                    break;
                case RapportVisningEnum.ExcelGraphical:
                    // This view always throws, so nothing is written or launched for it.
                    tempFile = Path.ChangeExtension(tempFile, ".xlsx");
                    throw new NotSupportedException($"Report type {type} has been deprecated and removed. Please use alternative reports.");

                case RapportVisningEnum.Xml:
                    // For a view value not handled in this switch, no file is written yet the GUID
                    // name is still returned.
                    doc.Save(tempFile);
                    break;

            }

            if (launchNow)
            {
                switch (visning)
                {
                    case RapportVisningEnum.Excel:
                    case RapportVisningEnum.ExcelGraphical:
                        // The path is quoted so a folder or user name with spaces reaches the
                        // program as one argument.
                        Process.Start("excel.exe", "\"" + tempFile + "\"");
                        break;
                    default:
                        Process.Start("iexplore.exe", "\"" + tempFile + "\"");
                        break;
                }
            }
                                                 
            return Path.GetFileName(tempFile);
        }

        /// <summary>
        /// Copies every file matching *.xsl* (both .xsl and .xslt) from the template folder,
        /// overwriting older copies.
        /// </summary>
        private static void CopyStyleSheetsToReportPath(string internalTemplatePath, string reportPath)
        {
            var dir = new DirectoryInfo(internalTemplatePath);

            foreach (var styleSheet in dir.EnumerateFiles("*.xsl*"))
            {
                string destinationFile = Path.Combine(reportPath, styleSheet.Name);
                // Overwriting a read-only file makes CopyTo throw, so the flag is cleared first.
                RemoveReadOnlyAttributeIfFileExists(destinationFile);
                styleSheet.CopyTo(destinationFile, true);
            }
        }

        private static void RemoveReadOnlyAttributeIfFileExists(string destinationFile)
        {
            if (File.Exists(destinationFile))
            {
                FileAttributes attributes = File.GetAttributes(destinationFile);

                if ((attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
                {
                    // Clears only the read-only bit and keeps every other attribute.
                    attributes = attributes & ~ FileAttributes.ReadOnly;
                    File.SetAttributes(destinationFile, attributes);
                }
            }
        }

        private static XmlDocumentSerializable HtmlRapport(XmlDocumentSerializable doc, string xsltFil)
        {
            // The href is the URL-form path built in GenerateRapport, so it must be a path the
            // browser can open.
            string pathToXSLT = "type='text/xsl' href='" + xsltFil + "'";
            var child = doc.CreateProcessingInstruction("xml-stylesheet", pathToXSLT);
            // Placed before the root element, since a stylesheet instruction after the root is not
            // applied.
            doc.InsertBefore(child, doc.DocumentElement);
            return doc;
        }

        private static XmlDocumentSerializable PDFRapport(XmlDocumentSerializable doc, RapportTypeEnum type)
        {
            string pathToXSLT = "xmlns:xsd='http://www.w3.org/2001/XMLSchema' xmlns:xsi='http://www.w3.org/2001/XMLSchema-instance'";
            // The instruction's target is the enum name, for example AttendanceReport, with the
            // two namespace declarations as its data.
            var child = doc.CreateProcessingInstruction(type.ToString(), pathToXSLT);
            doc.InsertBefore(child, doc.DocumentElement);
            return doc;
        }

        /// <summary>
        /// Same as the overload above, but with a caller-chosen instruction name.
        /// </summary>
        private static XmlDocumentSerializable PDFRapport(XmlDocumentSerializable doc, string rapportNavn)
        {
            string pathToXSLT = "xmlns:xsd='http://www.w3.org/2001/XMLSchema' xmlns:xsi='http://www.w3.org/2001/XMLSchema-instance'";
            var child = doc.CreateProcessingInstruction(rapportNavn, pathToXSLT);
            doc.InsertBefore(child, doc.DocumentElement);
            return doc;
        }

        /// <summary>
        /// Converts XML to PDF using either the new PDF Web Service (streaming, low memory) 
        /// or fallback to legacy Ibex.XSLFormatter if service is unavailable.
        /// Feature flag: USEIBEXPDF grunndata flag (set to "1" to use new service, any other value or missing to use legacy Ibex)
        /// </summary>
        private static void Convert2Pdf(string xmlFil, string xsltFil, string pdfFil, RapportTypeEnum reportType)
        {
            var stopwatch = System.Diagnostics.Stopwatch.StartNew();
            // Tracks which path ran for the audit entry: NativeIbex, PdfWebService or
            // NativeIbexFallback.
            string processingMode = "NativeIbex";
            bool success = false;
            string errorMessage = null;

            try
            {
                // Feature flag: check if we should use new PDF service
                bool useNewPdfService = false;
                try
                {
                    var grunndataService = new GrunndataService();
                    string flagValue = grunndataService.HentWTSystemVerdi(wtSystemNokkelEnum.use_ibex_pdf_service);
                    // Only the exact string "1" enables the service; a missing value, any other
                    // text or a read failure leaves the Ibex path.
                    useNewPdfService = flagValue == "1";
                }
                catch (Exception ex)
                {
                    Log.Warn($"Failed to read use_ibex_pdf_service flag: {ex.Message}. Defaulting to legacy Ibex.");
                    useNewPdfService = false;
                }

                // If flag is set to use new service, try it first
                if (useNewPdfService)
                {
                    try
                    {
                        // Set before the call so a failure inside it is still recorded, then
                        // overwritten with the fallback mode in the catch.
                        processingMode = "PdfWebService";
                        var pdfService = new PdfServiceClient();
                        pdfService.GeneratePdf(xmlFil, xsltFil, pdfFil, reportType);
                        success = true;
                        Log.Debug($"PDF generated via streaming service for {reportType}");
                        // Success! Exit stopwatch management will be handled in finally block
                        return;
                    }
                    catch (Exception ex)
                    {
                        Log.Warn($"PDF service failed for {reportType}: {ex.Message}. Falling back to legacy Ibex.");
                        // Fall through to legacy Ibex processing
                        processingMode = "NativeIbexFallback";
                        // Kept even if Ibex then succeeds, so the audit can show a successful run
                        // with the service's error.
                        errorMessage = ex.Message;
                    }
                }

                // Legacy Ibex.XSLFormatter (original implementation)
                FileStream xmlInput = new FileStream(xmlFil, FileMode.Open, FileAccess.Read);
                FileStream xsltInput = new FileStream(xsltFil, FileMode.Open, FileAccess.Read);
                // Append opens the file or creates it and writes at its end.
                FileStream pdfOuput = new FileStream(pdfFil, FileMode.Append, FileAccess.Write);
                FODocument pdfDocument = new FODocument();

                // The xslfo.FODocument creates relative image refereces, therefor we need to refere toe base document
                pdfDocument.setBaseURI_XML(AppDomain.CurrentDomain.BaseDirectory);

                try
                {
                    // The runtime key is set on the Generator before every generate call.
                    Generator.setRuntimeKey("IBEX_RUNTIME_KEY_PLACEHOLDER");
                    pdfDocument.generate(xmlInput, xsltInput, pdfOuput);
                    success = true;
                    Log.Debug($"PDF generated via legacy Ibex for {reportType}");
                }
                finally
                {
                    // Closed in reverse order of opening, even when generate throws.
                    pdfOuput.Close();
                    xsltInput.Close();
                    xmlInput.Close();
                }
            }
            catch (Exception ex)
            {
                Log.Error($"PDF generation failed for {reportType}: {ex.Message}", ex);
                errorMessage = ex.Message;
                // A bare throw keeps the original stack trace; the outer finally still audits the
                // failure.
                throw;
            }
            finally
            {
                // Runs on success, on the early return after the service, and on failure alike, so
                // every path is timed.
                stopwatch.Stop();
                
                // Log generation to audit
                try
                {
                    // Audit errors are caught here as well as inside the method, so they never
                    // replace the original exception.
                    AddPdfGenerationToAuditLog(reportType, stopwatch.ElapsedMilliseconds, processingMode, success, errorMessage);
                }
                catch (Exception auditEx)
                {
                    Log.Warn($"Failed to audit log PDF generation: {auditEx.Message}");
                }
            }
        }

        /// <summary>
        /// Logs PDF generation event to audit log for control/monitoring.
        /// </summary>
        private static void AddPdfGenerationToAuditLog(RapportTypeEnum reportType, long processingTimeMs, string processingMode, bool success, string errorMessage)
        {
            try
            {
                // Each key holds a list, though only one value with a null first argument is added
                // per key here.
                var auditLogData = new Dictionary<AuditLogDataKey, List<AuditLogCargoData>>();

                // Store processing time for comparison
                auditLogData.Add(AuditLogDataKey.ProcessingTime, new List<AuditLogCargoData>
                {
                    new AuditLogCargoData(null, processingTimeMs.ToString())
                });
                
                // Store processing mode (NativeIbex, PdfWebService, NativeIbexFallback)
                auditLogData.Add(AuditLogDataKey.ProcessingMode, new List<AuditLogCargoData>
                {
                    new AuditLogCargoData(null, processingMode)
                });

                // Create audit entry with report generation event type
                AuditIdentity userIdentity = AuditIdentity.ExternalSystemIdentity("PdfGenerator");
                // Subject and target are both the fixed external identity, so the entry is not
                // tied to the requesting user, and the event time is local time.
                AuditLogCargo auditEntry = AuditLogCargo.CreateNewEntry(
                    subject: userIdentity,
                    target: userIdentity,
                    eventType: AuditEventType.Report,
                    data: auditLogData,
                    eventAppliesTo: DateTime.Now
                );

                // Saved as a one-item list through the service's save handler; any exception is
                // logged as a warning and not passed on.
                _auditLogService.SaveNewLogEntriesInListWithSaveHandler(new List<AuditLogCargo> { auditEntry }, true);
            }
            catch (Exception ex)
            {
                Log.Warn($"Failed to create audit log entry: {ex.Message}");
                // Don't rethrow - audit logging shouldn't break report generation
            }
        }
    }
}
