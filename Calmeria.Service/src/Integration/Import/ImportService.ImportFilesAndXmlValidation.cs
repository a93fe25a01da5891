/*
 * Runs a folder-based import for one import type, from choosing the file pattern and schema
 * through validating each file, parsing it and moving it afterwards. DoImport picks a search
 * pattern and XSD by type, stores the pattern in the shared _searchPattern field and either hands
 * off to DoModernImport or loads lookup lists and calls CallParseXml. CallParseXml matches files
 * case-insensitively, validates each non-Indata file against the XSD and dispatches it to the
 * matching parser. ValidateXml and ValidationCallBack share the _isValidXml flag, so the flag must
 * be reset before each file is validated. Processed files are then renamed into a backup folder or
 * moved into a FailedImports folder with a timestamp.
 */
using SupportLibrary.Logging;
using Calmeria.Cargo;
using Calmeria.Cargo.Felles;
using Calmeria.Cargo.Integration;
using Calmeria.DataAccess.Felles;
using Calmeria.Resources;
using Calmeria.Service.Grunndata;
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using System.Xml.XPath;
using System.IO;
using System.Text.RegularExpressions;
using System.Transactions;
using SupportLibrary.Exceptions;
using SupportLibrary.Configuration;

namespace Calmeria.Service.Integration.Import
{
    public partial class ImportService : IntegrationBase
    {
        private void DoImport(int importType, string pickupFolder, string backupFolder, string searchPattern, bool importFileBackupAndClean, string userDoingImport)
        {
            var schemaFileName = string.Empty;
            Log.TraceEntry(importType, pickupFolder, backupFolder, searchPattern, userDoingImport);

            try
            {
                // The XSD paths below are built from this directory, so the run stops here when it
                // is not configured.
                if (Settings.WinTidDataDir == null) throw new WinTidApplicationException(WinTid.WinTidDataDirNotSet);

                // A caller-supplied pattern always wins over the default. Indata files are plain
                // text with no schema, and an unknown type leaves both _searchPattern and the
                // schema name as they were.
                switch (importType)
                {
                    case (int)ImportTypeCargoTypeEnum.Employee:
                        _searchPattern = searchPattern ?? "*employeeimport*.xml";
                        schemaFileName = Path.Combine(Settings.WinTidDataDir, "EmployeeSchema.xsd");
                        break;
                    case (int)ImportTypeCargoTypeEnum.Balance:
                        _searchPattern = searchPattern ?? "*balanceimport*.xml";
                        schemaFileName = Path.Combine(Settings.WinTidDataDir, "BalanceSchema.xsd");
                        break;
                    case (int)ImportTypeCargoTypeEnum.Pfield:
                        _searchPattern = searchPattern ?? "*pfieldimport*.xml";
                        schemaFileName = Path.Combine(Settings.WinTidDataDir, "PFieldSchema.xsd");
                        break;
                    case (int)ImportTypeCargoTypeEnum.Job:
                        _searchPattern = searchPattern ?? "*jobimport*.*";
                        schemaFileName = Path.Combine(Settings.WinTidDataDir, "JobSchema.xsd");
                        break;
                    case (int)ImportTypeCargoTypeEnum.OrganizationUnit:
                        _searchPattern = searchPattern ?? "*organizationunitimport*.xml";
                        schemaFileName = Path.Combine(Settings.WinTidDataDir, "OrganizationUnitSchema.xsd");
                        break;
                    case (int)ImportTypeCargoTypeEnum.Indata:
                        schemaFileName = string.Empty;
                        _searchPattern = searchPattern ?? "*ImportInndata*.txt";
                        break;
                    default:
                        break;
                }

         
                // Only the exact system value "1" turns either flag on. A null, empty or any other
                // value leaves it false.
                var moderniseImportTypeString = _grunndataService.HentWTSystemVerdi(wtSystemNokkelEnum.use_old_jobimport);
                var useModernizedNonEmployeeImport = !string.IsNullOrEmpty(moderniseImportTypeString) && moderniseImportTypeString == "1";

                var moderniseEmployeeImportTypeString = _grunndataService.HentWTSystemVerdi(wtSystemNokkelEnum.use_old_employeeimport);
                var useModernizedEmployeeImport = !string.IsNullOrEmpty(moderniseEmployeeImportTypeString) && moderniseEmployeeImportTypeString == "1";

                // A Job import with the first flag off, or an Employee import with the second flag
                // off, goes to DoModernImport instead. The lists and the XML parsing path below
                // are then skipped.
                if ((importType == (int)ImportTypeCargoTypeEnum.Job && !useModernizedNonEmployeeImport) ||
                    (importType == (int)ImportTypeCargoTypeEnum.Employee && !useModernizedEmployeeImport))
                {
                    DoModernImport(importType, pickupFolder, backupFolder, _searchPattern, importFileBackupAndClean);
                    return;
                }

                // Loads the lookup data the per-type parsers depend on, so it must run before
                // CallParseXml.
                GetLists();

                CallParseXml(pickupFolder, backupFolder, importType, schemaFileName, importFileBackupAndClean, userDoingImport);
            }
            catch (Exception x)
            {
                Logingformat("", " Error occured while Import ", TraceLogManager.LoggingLevelsEnum.ERROR, false, false);
                Log.TraceCatch(x);
                throw;
            }
            Log.TraceExit();
        }

        private bool CallParseXml(string pickupFolder, string backupFolder, int importType, string schemaFileName, bool importFileBackupAndClean, string userDoingImport)
        {
            Log.TraceEntry(pickupFolder, backupFolder, importType, schemaFileName, userDoingImport);

           try
            {
                // 1. Process each file one at the time
                var filesToProcess = GetFilesByPatternCaseInsensitive(pickupFolder, _searchPattern);
                // Processes files oldest first by creation time, so a later export cannot be
                // applied before an earlier one.
                Array.Sort(filesToProcess, (a, b) => a.CreationTime.CompareTo(b.CreationTime));

                // To collect file import results
                var failedFiles = new List<string>();

                // Per file import
                foreach (var xmlFile in filesToProcess)
                {
                    // ValidationCallBack only ever sets this flag to false, so it must be reset
                    // here or one bad file would fail every file after it.
                    _isValidXml = true;
                    var errorMessages = new List<string>();

                    // 2. Validate the content(fields and data) of an xml file
                    if (importType != (int)ImportTypeCargoTypeEnum.Indata)
                    {
                        // An exception thrown here or by a parser leaves the loop through the
                        // outer catch. Later files are then not processed, and the current file is
                        // not moved.
                        ValidateXml(xmlFile.FullName, schemaFileName);
                        var message = "File Name : " + xmlFile.FullName + " and its validity status :" + _isValidXml + " at  " + DateTime.Now;
                        Logingformat("XML Validation", message, TraceLogManager.LoggingLevelsEnum.DEBUG, false, true);
                    }

                    if (!_isValidXml)
                    {
                        errorMessages.Add(WinTid.XMLSchemaValidationFailed);
                    }

                    // A file that failed validation is never parsed; it keeps the schema error as
                    // its only message.
                    var isImportOk = _isValidXml;

                    if (isImportOk)
                    {
                        switch (importType)
                        {
                            case (int)ImportTypeCargoTypeEnum.Employee:
                                Logingformat(ImportTypeCargoTypeEnum.Employee.ToString(), xmlFile.FullName, true, false);
                                isImportOk = ParseEmployeeXml(xmlFile, userDoingImport);
                                Logingformat("", xmlFile.FullName, false, true);
                                break;
                            case (int)ImportTypeCargoTypeEnum.Balance:
                                Logingformat(ImportTypeCargoTypeEnum.Balance.ToString(), xmlFile.FullName, true, false);
                                isImportOk = ParseBalanceXml(xmlFile, userDoingImport);
                                Logingformat("", xmlFile.FullName, false, true);
                                break;
                            case (int)ImportTypeCargoTypeEnum.Pfield:
                                Logingformat(ImportTypeCargoTypeEnum.Pfield.ToString(), xmlFile.FullName, true, false);
                                isImportOk = ParsePFieldXml(xmlFile);
                                Logingformat("", xmlFile.FullName, false, true);
                                break;
                            case (int)ImportTypeCargoTypeEnum.Job:
                                Logingformat(ImportTypeCargoTypeEnum.Job.ToString(), xmlFile.FullName, true, false);
                                isImportOk = ParseJobXml(xmlFile);
                                Logingformat("", xmlFile.FullName, false, true);
                                break;
                            case (int)ImportTypeCargoTypeEnum.OrganizationUnit:
                                Logingformat(ImportTypeCargoTypeEnum.OrganizationUnit.ToString(), xmlFile.FullName, true, false);
                                isImportOk = ParseOrganizationUnitXml(xmlFile);
                                Logingformat("", xmlFile.FullName, false, true);
                                break;
                            case (int)ImportTypeCargoTypeEnum.Indata:
                                Logingformat(ImportTypeCargoTypeEnum.Indata.ToString(), xmlFile.FullName, true, false);
                                isImportOk = ParseIndata(xmlFile, userDoingImport);
                                Logingformat("", xmlFile.FullName, false, true);
                                break;
                        }

                        if (!isImportOk)
                        {
                            errorMessages.Add(WinTid.XMLParseAndSaveFailed);
                        }
                    }

                    if (!isImportOk)
                    {
                        // Builds one line per failed file, e.g. "<ImportFailedFor> a.xml: <schema
                        // message>", joining several messages with " | ".
                        failedFiles.Add(WinTid.ImportFailedFor + " " + xmlFile.Name + ": " + string.Join(" | ", errorMessages));
                    }
               
                    // 4. Once the file has been handled - move it to an archive (or mark it as hanled to avoid processing the file the next time the service is called)
                    if (importFileBackupAndClean)
                    {
                        ImportFileCleanUp(pickupFolder, backupFolder, isImportOk, xmlFile);
                    }
                }

                // After all files are processed:
                var success = !failedFiles.Any();

                // Failures are reported only after every file has been handled and moved. This
                // method therefore either throws or returns true.
                if (!success)
                {
                    throw new WinTidApplicationException(
                        WinTid.ImportFailures + ": " + string.Join(Environment.NewLine, failedFiles)
                    );
                }

                Log.TraceExit(success);
                return success;
            }
            catch (Exception x)
            {
                Logingformat("", " Error occured while Import ", TraceLogManager.LoggingLevelsEnum.ERROR, false, false);
                Log.TraceCatch(x);
                throw;
            }
        }

        // Case-insensitive matching
        private static FileInfo[] GetFilesByPatternCaseInsensitive(string folderPath, string searchPattern)
        {
            if (string.IsNullOrEmpty(folderPath))
            {
                return new FileInfo[] { };
            }

            var dirInfo = new DirectoryInfo(folderPath);
            if (!dirInfo.Exists)
            {
                return new FileInfo[] { };
            }

            if (string.IsNullOrEmpty(searchPattern))
            {
                return dirInfo.GetFiles();
            }

            // Convert wildcard string to regex
            string regexPattern = "^" + Regex.Escape(searchPattern)
                .Replace(@"\*", ".*")
                .Replace(@"\?", ".") + "$";

            // IgnoreCase is what makes the match case-insensitive, unlike DirectoryInfo.GetFiles
            // with a pattern.
            var wildcardRegex = new Regex(regexPattern, RegexOptions.IgnoreCase);

            return dirInfo.GetFiles().Where(file => wildcardRegex.IsMatch(file.Name)).ToArray();
        }

        private void ImportFileCleanUp(string pickupFolder, string backupFolder, bool isImportOk, FileInfo importFile)
        {
            if (isImportOk)
            {
                // If the backup folder is missing, the file is renamed in place in the pickup
                // folder. The ".old" suffix keeps it from matching patterns that end in ".xml" or
                // ".txt" next time.
                if (!Directory.Exists(backupFolder))
                {
                    backupFolder = pickupFolder;
                    }
                var fileName = Path.Combine(backupFolder, importFile.Name + ".old");
                // MoveTo cannot overwrite an existing file, so an earlier ".old" copy is deleted
                // first. Its attributes are reset so a read-only copy can still be deleted.
                if (File.Exists(fileName))
                {
                    File.SetAttributes(fileName, FileAttributes.Normal);
                    File.Delete(fileName);
                }
                importFile.MoveTo(fileName);
            }
            else
            {
                HandleErrorFiles(importFile);
            }
        }

        private void HandleErrorFiles(FileInfo xmlFile)
        {
            // Failed files go to a FailedImports subfolder of the file's own folder.
            // CreateDirectory does nothing when the folder already exists.
            var badFileDirectory = Path.Combine(xmlFile.DirectoryName??string.Empty, "FailedImports");
            Directory.CreateDirectory(badFileDirectory);
            var fileSuffix = GenerateErrorFileExtension();
            File.SetAttributes(xmlFile.FullName, FileAttributes.Normal);
            var extension = Path.GetExtension(xmlFile.FullName);
            // Inserts the timestamp before the extension and appends ".err". For example,
            // "jobimport.xml" becomes "jobimport<stamp>.xml.err", so a retry does not pick it up.
            var fileName = xmlFile.Name.Substring(0, xmlFile.Name.Length - extension.Length) + fileSuffix + extension;
            xmlFile.MoveTo(Path.Combine(badFileDirectory, fileName + ".err"));
        }

        /// <summary>
        /// Builds the stamp as day, two-digit month, four-digit year, hour and two-digit minute.
        /// Day and hour are not padded, so the result is 10 to 12 digits long.
        /// </summary>
        public string GenerateErrorFileExtension()
        {
            Log.TraceEntry();
                var year = DateTime.Now.Year.ToString(CultureInfo.InvariantCulture);
            var month = DateTime.Now.Month.ToString(CultureInfo.InvariantCulture);
            if (month.Length == 1)
            {
                month = month.Insert(0,"0");
            }

            var day = DateTime.Now.Day.ToString(CultureInfo.InvariantCulture);
            var hour = DateTime.Now.Hour.ToString(CultureInfo.InvariantCulture);
            var minute = DateTime.Now.Minute.ToString(CultureInfo.InvariantCulture);
            if (minute.Length == 1)
            {
                minute = minute.Insert(0,"0");
            }

            return day + month + year + hour + minute;
        }

        private void ValidateXml(string xmlFile, string xsd)
        {
            Log.TraceEntry(xmlFile, xsd);
            XmlReader xmlValidatingReader = null;
            try
            {
                var schemas = new XmlSchemaSet();
                var settings = new XmlReaderSettings();

                var fileInfo = new FileInfo(xsd);
                // A missing XSD is only logged here. The schemas.Add call below still runs with
                // the same path.
                if (!fileInfo.Exists)
                {
                    Logingformat("", "Error occured while loading .xsd file doesn't exist ", TraceLogManager.LoggingLevelsEnum.ERROR, false, false);
                }
                schemas.Add("", xsd);

                settings.ValidationType = ValidationType.Schema;
                settings.Schemas = schemas;
                // With a handler attached, schema errors are reported to ValidationCallBack
                // instead of being thrown. Reading therefore continues and every error is logged.
                settings.ValidationEventHandler += ValidationCallBack;

                xmlValidatingReader = XmlReader.Create(xmlFile, settings);

                // Validation happens only as the reader advances, so the loop reads the document
                // to its end just to trigger it.
                while (xmlValidatingReader.Read()) { }
            }
            catch (Exception x)
            {
                Logingformat("", " Error occured while Xml Validation " + x.Message, TraceLogManager.LoggingLevelsEnum.ERROR, false, false);
                // Marks the file invalid before rethrowing. Exceptions such as malformed XML or an
                // unloadable schema therefore also count as failed validation.
                _isValidXml = false;
                Log.TraceCatch(x);
                throw;
            }
            finally
            {
                xmlValidatingReader?.Close();
            }
            Log.TraceExit();
        }

        /// <summary>
        /// Called once for each schema error or warning while ValidateXml reads. Any call,
        /// including one for a warning, marks the current file invalid.
        /// </summary>
        private void ValidationCallBack(object sender, ValidationEventArgs e)
        {
            Log.TraceEntry("Error in XML File ", e.Message, DateTime.Now);
            var error = "Error in XML File " + e.Message + " at " + DateTime.Now;
            Logingformat("XML Validation", error, TraceLogManager.LoggingLevelsEnum.DEBUG, false, false);
            Log.Info(e.Message);
            _isValidXml = false;
        }

        private void DeleteOldFilesinBackupFolder(string backupFolder, string searchPattern, int daysOlder)
        {
            Log.TraceEntry(backupFolder, daysOlder);
            var backupFileDir = new DirectoryInfo(backupFolder);
            // GetFiles runs outside the try, so a missing backup folder throws to the caller
            // instead of being logged.
            FileInfo[] filesToBeDeleted = backupFileDir.GetFiles(searchPattern);
            try
            {
                foreach (var file in filesToBeDeleted)
                {
                    var createdDateTimeOfFile = file.CreationTime;
                    // TimeSpan.Days counts whole days only. A file 6 days and 23 hours old gives
                    // 6, so with daysOlder of 7 it is kept.
                    var daysOfCurrent = DateTime.Now.Subtract(createdDateTimeOfFile).Days;
                    if (daysOfCurrent >= daysOlder)
                    {
                        File.SetAttributes(file.FullName, FileAttributes.Normal);
                        // Refresh rereads the attributes from disk. The file is deleted only when
                        // they are now exactly Normal, so a file whose attributes could not be
                        // reset is left alone.
                        file.Refresh();
                        if (file.Attributes == FileAttributes.Normal)
                        {
                            File.Delete(file.FullName);
                        }
                    }
                }
            }

            catch (Exception exception)
            {
                // Logged and swallowed, so one undeletable file stops the rest of this pass
                // without failing the caller.
                Logingformat("", " Error occured while Import ", TraceLogManager.LoggingLevelsEnum.ERROR, false, false);
                Log.TraceCatch(exception);
            }
            Log.TraceExit();
        }

        private void ValidateEmployeeImportHeaderXml(XmlDocument xmldata, string fileName, dynamic import)
        {
            // Only the first Header element is read, and its child nodes are matched by name.
            // Unknown child names are ignored.
            XmlNodeList headerList = xmldata.GetElementsByTagName("Header");
            if (headerList.Count > 0)
            {
                foreach (XmlNode headerNode in headerList[0])
                {
                    switch (headerNode.Name)
                    {
                        case "Date":
                            import.Date = ConvertStringToCultureInfoDateTime(headerNode.InnerText);
                            break;
                        case "Sender":
                            import.Sender = headerNode.InnerText;
                            break;
                        case "Type":
                            import.IsValid = ValidateHeaderType(headerNode.InnerText, "Employee Import", fileName);
                            break;
                        case "DepartmentType":
                            // Accepts "AN" or "N" in any letter case and stores the value
                            // upper-cased. Any other value, including empty, marks the import
                            // invalid.
                            if (headerNode.InnerText.ToUpper() == "AN" || headerNode.InnerText.ToUpper() == "N")
                            {
                                import.DepartmentType = headerNode.InnerText.ToUpper();
                            }
                            else
                            {
                                Logingformat("", "The file - " + fileName + " contains invalid Department Type - " + headerNode.InnerText + " specification.",
                                TraceLogManager.LoggingLevelsEnum.ERROR, false, false);
                                import.IsValid = false;
                            }
                            break;
                    }
                }
            }
        }
    }
}
