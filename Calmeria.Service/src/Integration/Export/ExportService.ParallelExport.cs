/*
 * Builds export output for setup types F, P, L and C and for the Swedish schedule rows, and runs
 * the per-employee export on several worker threads. DoExportAbsenceProjectSalaryParallel
 * validates the setup, stores the export settings in instance fields and calls ProcessEmployees.
 * ProcessEmployees fills a shared queue of employee numbers and starts worker threads running
 * DoWork. Each worker dequeues employees, fetches their rows through RetrieveExportData, marks
 * them approved or transferred inside a per-employee transaction, and writes the rows through its
 * own UtleggWriter tagged with the shared export id. The last worker to finish signals _completed,
 * after which the output is consolidated and optionally backed up to the database.
 */
using log4net;
using Newtonsoft.Json;
using SupportLibrary.ApplikasjonsInnstillinger;
using SupportLibrary.Configuration;
using SupportLibrary.Data;
using SupportLibrary.Extensions;
using SupportLibrary.Logging;
using SupportLibrary.SupportLib;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Xml;
using Calmeria.Cargo;
using Calmeria.Cargo.Ansatt;
using Calmeria.Cargo.Felles;
using Calmeria.Cargo.Integration;
using Calmeria.Cargo.Integration.Export;
using Calmeria.Cargo.Sikkerhet;
using Calmeria.Service.Approval;
using Calmeria.Service.Ansatt;
using Calmeria.Cargo.AuditLog;

namespace Calmeria.Service.Integration.Export
{
    /// <summary>  
    /// Summary description for ExportService.   
    /// </summary>  
    public partial class ExportService : IntegrationBase
    {
        #region Private methods

        /// <summary>
        /// Turns a day-by-day schedule list into week rows per employee. For each new employee
        /// number, the first schedule entry whose PositionId equals that number sets the start
        /// date. The row runs to the end of that week, or to the end date ComputeRowEndDate
        /// returns. Hours of consecutive matching entries are concatenated into the row's Workhours
        /// until the date passes the period end, when the row is stored and a new one begins. An
        /// employee's entries must be contiguous in the list, because an entry for another
        /// PositionId ends the scan.
        /// </summary>
        private List<SweedishSchemaExportCargo> GenerateSwedishSchemaRecords(ExportSetupCargo esc, ManualExportCargo mec, List<SchematimeExportCargo> schematimeExportList, List<SweedishSchemaEmployeeDataCargo> employeeData)
        {
            Log.TraceEntry(esc, mec, schematimeExportList, employeeData);

            var sweedishSchemaExportList = new List<SweedishSchemaExportCargo>();

            try
            { 
                // Position of the employee's first schedule entry; -1 means the schedule loop
                // below is skipped for this employee.
                int schematimeIndex = 0; 
                // long.MinValue serves as "no employee yet", so the first row of employeeData
                // always starts a new employee.
                long tempCausalId = long.MinValue;

                var currentDate = DateTime.Today; 
                var periodEndDate = DateTime.Today;
                bool firstWeekFlag = true;
                var schematimeRow = new SweedishSchemaExportCargo();
                bool bTodateEncountered = false;
                bool rowInserted = false;
                // With either list empty no rows are built and an empty list is returned.
                if (schematimeExportList.Count > 0 && employeeData.Count > 0)
                {
                    foreach (var row in employeeData)
                    {
                        // employeeData may hold several rows for one employee; only a change of
                        // AnsattNr starts a new employee, so this block runs once per run of equal
                        // numbers.
                        if (tempCausalId != row.AnsattNr)
                        {
                            // The previous employee's pending row is added only when rowInserted
                            // is set, meaning at least one of that employee's entries matched. A
                            // row left unadded by the end-of-range break further down is saved
                            // here as well.
                            if (!firstWeekFlag || rowInserted)
                            {
                                if (rowInserted)
                                {
                                    sweedishSchemaExportList.Add(schematimeRow);
                                    rowInserted = false;
                                }
                            }

                            bTodateEncountered = false;
                            tempCausalId = row.AnsattNr;
                            // Starts from the export's from-date, which is replaced by the date of
                            // the employee's first schedule entry when there is one.
                            currentDate = mec.Fromdate;

                            // PositionId is text, so the number is compared in its ToString form:
                            // 1042 matches "1042" but not "01042".
                            schematimeIndex = schematimeExportList.FindIndex(obj => obj.PositionId == tempCausalId.ToString());

                            if (schematimeIndex >= 0)
                                currentDate = DateTime.Parse(schematimeExportList[schematimeIndex].Date, _cultureInfo.DateTimeFormat);

                            var isEmployeeActive = IsEmployeeStillActiveOnDate(currentDate, row);
                            // An employee who is inactive on the start date gets no row. The
                            // schedule loop is skipped for this employee's further rows.
                            if (!isEmployeeActive) { schematimeIndex = -1; continue; }

                            // Moves to the end of the week: if GetDayNumberOfWeek gives 3 for the
                            // start date, the period ends 7 - 3 = 4 days later.
                            periodEndDate = currentDate.AddDays(7 - DatoHelper.GetDayNumberOfWeek(currentDate));

                            // ComputeRowEndDate supplies the final end date and can set
                            // bTodateEncountered through the ref argument; the week-boundary check
                            // reads that flag to stop after this row.
                            periodEndDate = ComputeRowEndDate(currentDate, periodEndDate, mec, row, ref bTodateEncountered);

                            schematimeRow = CreateSweedishSchemaExportCargo(row, currentDate, periodEndDate);
                        }

                        string weekTimeData = string.Empty;

                        // Scanning restarts at the employee's first entry for every repeated row
                        // of the same employee; dates already consumed no longer equal currentDate
                        // and add nothing.
                        if (schematimeIndex >= 0)
                        {
                            for (var index = schematimeIndex; index < schematimeExportList.Count; index++)
                            {
                                var schema = schematimeExportList[index];
                                if (schema.PositionId == tempCausalId.ToString())
                                {
                                    // Any entry for this employee marks the current row for
                                    // output, even one whose date is passed over.
                                    rowInserted = true;
                                    var parsedDate = ConvertStringToCultureInfoDateFormat(schema.Date).First;

                                    // Only the entry for the expected next date is used. An entry
                                    // for another date is skipped without moving currentDate, so
                                    // after a missing day no later hours are collected.
                                    if (currentDate == parsedDate)
                                    {
                                        var wt = ApplyHourFormat(schema.Workhours, HourFormat2);
                                        // Zero hours are written as the fixed required text, and
                                        // other values are converted to hundredths of an hour. Day
                                        // values are appended with no separator, so a week row
                                        // holds its days side by side.
                                        wt = wt == SwedishZeroWorkHoursFormatted ? SwedishZeroWorkHoursFormatRequired : ConvertWorkHoursFormatForSwedishExport(wt);

                                        weekTimeData += wt;
                                        currentDate = currentDate.AddDays(1);

                                        // Past the period end the week is complete. Its hours are
                                        // stored on the row and the next period is worked out from
                                        // the new date.
                                        if (currentDate > periodEndDate)

                                        {
                                            schematimeRow.Workhours = weekTimeData;
                                            weekTimeData = string.Empty;

                                            bool isEmployeeActive = IsEmployeeStillActiveOnDate(currentDate, row);

                                            firstWeekFlag = false;

                                            // The employee's rows stop when the to-date flag is
                                            // set, the next date is after mec.Todate, or the
                                            // employee is no longer active. The finished row is
                                            // not added here. It is added when the next employee
                                            // starts or after the loop, since rowInserted is still
                                            // set.
                                            if (bTodateEncountered || currentDate.CompareTo(mec.Todate) > 0 || !isEmployeeActive)
                                                break;
                                            else
                                            {
                                                // Otherwise the finished week is added now and a
                                                // fresh row is opened for the next period;
                                                // rowInserted stays set, so this new row is added
                                                // later too.
                                                sweedishSchemaExportList.Add(schematimeRow);
                                                periodEndDate = currentDate.AddDays(7 - DatoHelper.GetDayNumberOfWeek(currentDate));
                                                periodEndDate = ComputeRowEndDate(currentDate, periodEndDate, mec, row, ref bTodateEncountered);
                                                schematimeRow = CreateSweedishSchemaExportCargo(row, currentDate, periodEndDate);
                                            }
                                        }
                                    }
                                }
                                else
                                {
                                    // An entry for another PositionId means this employee's
                                    // entries have ended; the hours gathered so far are kept on
                                    // the row.
                                    schematimeRow.Workhours = weekTimeData;
                                    break;
                                }
                            }
                            // A partial week left when the list runs out is stored on the row.
                            if (weekTimeData.Length > 0) schematimeRow.Workhours = weekTimeData;
                        }
                    }

                    // Adds the last employee's pending row, which no later change of employee can
                    // add.
                    if (schematimeRow != null && rowInserted)
                    {
                        sweedishSchemaExportList.Add(schematimeRow);
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and not rethrown, so the caller receives whatever rows were
                // built before the failure.
                Logingformat("", " Error occured while framing the Swedish Schema Export Cargo list.", TraceLogManager.LoggingLevelsEnum.ERROR);
                Log.TraceCatch(ex);
                Log.Error(ex.Message);
            }

            Log.TraceExit(sweedishSchemaExportList);

            return sweedishSchemaExportList;
        }

        private string GetExportUserInputValuebyFieldKey(ManualExportCargo mec, int fieldKey)
        {
            string value = string.Empty;

            // Returns the value of the first entry with the given key, or an empty string when no
            // entry has it.
            foreach (KeyValuePair<int, string> kvp in mec.ExportFieldsUserInput)
            {
                if (kvp.Key == fieldKey)
                {
                    value = kvp.Value;
                    break;
                }
            }

            return value;
        }


        /// <summary>
        /// Converts "hours,minutes" text to hours and hundredths. Hours are padded to two digits,
        /// and minutes are scaled by 100/60 and rounded half away from zero. So "7,30" becomes
        /// "07,50", "8,20" gives "08,33" and "0,05" gives "00,08". The text must contain a comma:
        /// without one IndexOf returns -1 and Substring throws.
        /// </summary>
        private string ConvertWorkHoursFormatForSwedishExport(string originalHours)
        {
            int originalHoursLength = originalHours.Length;
            int index = originalHours.IndexOf(",", 0, originalHoursLength, StringComparison.Ordinal);
            // Convert.ToInt32 drops leading zeros before padding, so "7" and "07" both give "07";
            // hours above 99 keep all their digits.
            string fhour = Convert.ToInt32(originalHours.Substring(0, index)).ToString().PadLeft(2, '0');

            double minutes = Convert.ToDouble(originalHours.Substring(index + 1));
            // Minutes from 0 to 59 give 0 to 98 here, so the part after the comma is at most two
            // digits after padding.
            double fmin = (minutes / 60) * 100;
            fmin = Math.Round(fmin, MidpointRounding.AwayFromZero);

            string fminString = fmin.ToString();
            fminString = fminString.PadLeft(2, '0');

            return fhour + "," + fminString;
        }

        public AnsattCargoListe ListEmployeeInDepartmentOrFirm(EnhetsTypeEnum type, int id)
        {
            // Overload for callers without a transaction; the overload below then obtains and
            // finishes its own.
            return ListEmployeeInDepartmentOrFirm(type, id, null);
        }

        /// <summary>
        /// Loads every employee through AnsattService and keeps those whose AvdelingNr or FirmaNr
        /// equals id, depending on the unit type; any other type gives an empty list. Results are
        /// keyed by AnsattNr. When transaction is null, a transaction object is obtained here,
        /// aborted on error and finalized afterwards. A transaction supplied by the caller is left
        /// for the caller to finish.
        /// </summary>
        internal AnsattCargoListe ListEmployeeInDepartmentOrFirm(EnhetsTypeEnum type, int id, ITransactionHelper transaction)
        {
            Log.TraceEntry(type, id, transaction);
            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);
            AnsattCargoListe ansattList = new AnsattCargoListe();
            AnsattService service = new AnsattService();
            try
            {
                AnsattCargoListe allEmployees = service.ListAnsatt();

                if (type == EnhetsTypeEnum.Avdeling)
                {
                    foreach (var ansattCargo in allEmployees.Values)
                    {
                        if (ansattCargo.AvdelingNr == id)
                        {
                            ansattList.Add(ansattCargo.AnsattNr, ansattCargo);
                        }
                    }
                }
                else if (type == EnhetsTypeEnum.Firma)
                {
                    foreach (var ansattCargo in allEmployees.Values)
                    {
                        if (ansattCargo.FirmaNr == id)
                        {
                            ansattList.Add(ansattCargo.AnsattNr, ansattCargo);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Log.TraceCatch(ex);
                if (transaction == null) t.Abort();
                throw;
            }
            finally
            {
                if (transaction == null) t.FinalizeTransaction();
            }

            Log.TraceExit(ansattList);
            return ansattList;
        }

        public XmlDocument PrepareXmlDocument(ExportSetupCargo esc)
        {
            // Builds the XML skeleton: a declaration and a root element named by the node
            // FindNodeInList returns for -1. The child elements come from AddTreeViewChildNodes,
            // starting at the root's FieldOrderID.
            var xmlDoc = new XmlDocument();

            //Create the element and the version
            var topNode = xmlDoc.CreateNode(XmlNodeType.XmlDeclaration, "", "");
            xmlDoc.AppendChild(topNode);

            var root = FindNodeInList(-1, true);
            int nextChildId = root.FieldOrderID;

            var xmlElement = xmlDoc.CreateElement(root.XmlFieldName);
            xmlDoc.AppendChild(xmlElement);

           
            AddTreeViewChildNodes(esc, xmlDoc, nextChildId);

            return xmlDoc;
        }

        public void CreateXmlExportFile(XmlWriter writer, ManualExportCargo mec, ExportSetupCargo esc, object objListe)
        {
            // Create the tree structure
            var root = ExportSetupXMLFormatCargo.CreateHierarchy(_selectedIdList);

            writer.WriteStartDocument();
            writer.WriteStartElement(root.XmlFieldName);

            WriteXmlDataToFile(mec, esc, writer, objListe, root);

            writer.WriteEndElement();
            writer.WriteEndDocument();
        }

        /// <summary>
        /// Frames one record as text by export type. exportData must be VariousExportCargo for P, L
        /// and C and AbsenceExportCargo for F, or the cast throws InvalidCastException. Any other
        /// type throws NotSupportedException.
        /// </summary>
        public string CreateDataRecord(object exportData, ManualExportCargo mec, ExportSetupCargo esc, ExportTypeEnum exportType,
            RelationCargoList<ExportSetupFormatCargo> exportList, int rowNumber)
        {
            string fileData;
            switch (exportType)
            {
                case ExportTypeEnum.P:
                    fileData = FrameProductionDataToTransfer(mec, (VariousExportCargo)exportData, exportList,
                        esc.PunctuationMark, esc.IsFixedFormat, rowNumber);
                    break;
                case ExportTypeEnum.F:
                    fileData = FrameAbsenceDataToTransfer(mec, (AbsenceExportCargo)exportData, exportList,
                        esc.PunctuationMark, esc.IsFixedFormat, rowNumber);
                    break;
                case ExportTypeEnum.L:
                    fileData = FrameMusteringDataToTransfer(mec, (VariousExportCargo)exportData,
                        exportList, esc.PunctuationMark, esc.IsFixedFormat, rowNumber);
                    break;
                case ExportTypeEnum.C:
                    fileData = FrameCostCenterDataToTransfer(mec, (VariousExportCargo)exportData,
                        exportList, esc.PunctuationMark, esc.IsFixedFormat, rowNumber);
                    break;
                default:
                    throw new NotSupportedException(
                        "CreateDataRecord only supports ExportType L, C, P and F but was given " + esc.SetupType);
            }

            // For separated formats the final character of the framed text is removed, so "a;b;"
            // becomes "a;b"; an empty record is left untouched.
            if (esc.IsSeparatedFormat && fileData.Length > 0)
            {
                fileData = fileData.Remove(fileData.Length - 1, 1);
            }
            return fileData;
        }

        /// <summary>
        /// Fetches one employee's rows for the export type and materializes them with ToList, so
        /// PopulateFritekst and the caller both enumerate the same loaded list.
        /// </summary>
        private IEnumerable RetrieveExportData(ManualExportCargo mec, ExportSetupCargo esc, ExportTypeEnum exportType, long ansattNr, ITransactionHelper t)
        {
            IEnumerable data;
            switch (exportType)
            {
                case ExportTypeEnum.F:
                    data = RetrieveAbsenceExportList(ansattNr, mec, esc, t).ToList();
                    break;
                case ExportTypeEnum.L:
                case ExportTypeEnum.C:
                case ExportTypeEnum.P:
                    if(esc.WageType== (int)ExportSetupOverTimeExport.ExportAll)//While exporting All type data, passing custom timecode type as wagetype to get the wagetype based overtimetype value.  
                    {
                        // This assignment changes the setup object itself, so WageType stays 1 for
                        // every later call with the same cargo, including calls from other workers
                        // sharing _exportSetupCargo.
                        esc.WageType = 1; 
                    }
                        
                    data = RetrieveVariousExportList(ansattNr, mec, esc, t).ToList();
                    
                    break;
                default:
                    throw new NotSupportedException(
                        "DoExportAbsenceProject only supports type F, P and L but was passed " + esc.SetupType);
            }

            PopulateFritekst(data);

            return data;
        }

        public void PopulateFritekst(IEnumerable exportData)
        {
            var employeeService = new AnsattService();

            string positionIdString = string.Empty;

            // Fritekstliste
            var fritekstItemList = new RelationValueList<long, string, string>();
            // The foreach casts each element to IExportCargo, so a sequence holding other types
            // throws InvalidCastException.
            foreach (IExportCargo cargo in exportData)
            {
                if (cargo.PositionIdString != positionIdString)
                {
                    positionIdString = cargo.PositionIdString;
                }

                foreach (var fritekst in fritekstItemList)
                {
                    cargo.FritekstListe.Add(fritekst.Second, fritekst.Third);
                }
            }
        }

        /// <summary>
        /// Writes the rows as a JSON array with one object per cargo, numbering rows from 1. A new
        /// JsonFormatTree is built from SetupJsonFormat for each row. Every object line ends in a
        /// comma, and RemoveTrailingComma strips the one after the last object. With no data the
        /// result is only the opening and closing brackets on separate lines.
        /// </summary>
        public string GetExportDataAsJson(IEnumerable<IExportCargo> data, ExportSetupCargo exportSetupCargo, ManualExportCargo mec = null)
        {
            var builder = new StringBuilder();

            builder.AppendLine("[");
            var positionCounter = 1;
            bool hasData = false;
            foreach (var cargo in data)
            {
                hasData = true;
                builder.AppendLine("\t{" + Environment.NewLine + CreateJsonDataRow(positionCounter, cargo, exportSetupCargo, new JsonFormatTree(exportSetupCargo.SetupJsonFormat), mec) + "\t},");
                positionCounter++;
            }
            if(hasData)
            {
                RemoveTrailingComma(builder);
            }
            builder.AppendLine("]");

            return builder.ToString();
        }

        /// <summary>
        /// Create formated row on the JSON format described by the
        /// ExportSetupCargo as a string.
        /// </summary>
        /// <param name="cargo">A datarow from a export function. Contains the data to be exported.</param>
        /// <param name="exportSetupCargo">A export setup cargo describing the export</param>
        /// <param name="formatTree">A description of the format. </param>
        /// <returns>A line on the JSON format described by export setup and the format tree. </returns>
        public string CreateJsonDataRow(int rowIndex, IExportCargo cargo, ExportSetupCargo exportSetupCargo, JsonFormatTree formatTree, ManualExportCargo mec = null)
        {
            var dataRowBuilder = new StringBuilder();
            bool hasData = false;
            foreach (JsonFormatNode child in formatTree)
            {
                hasData = true;
                AppendFieldToStringBuilder(cargo, child, dataRowBuilder, exportSetupCargo, rowIndex, mec);
            }
            // The comma removal runs only if a node was appended, so an empty format tree yields
            // an empty string.
            if (hasData)
            {
                RemoveTrailingComma(dataRowBuilder);
            }
            return dataRowBuilder.ToString();
        }

        /// <summary>
        /// Gets one employee's absence rows through AbsenceExportService. When no transaction is
        /// passed, one is obtained and finalized here. Errors are logged and rethrown to the
        /// caller.
        /// </summary>
        private IEnumerable<AbsenceExportCargo> RetrieveAbsenceExportList(long ansattNr, ManualExportCargo mec, ExportSetupCargo esc, ITransactionHelper transaction)
        {
            Log.TraceEntry(mec, esc, transaction);
            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);
            List<AbsenceExportCargo> returnList;
            try
            {
                AbsenceExportService service = new AbsenceExportService();
                returnList = service.ListAbsenceExportList(ansattNr, esc, mec, t);
            }
            catch (Exception ex)
            {
                Logingformat("", " Error occured while retrieving data for absence Export ", TraceLogManager.LoggingLevelsEnum.ERROR);
                Log.TraceCatch(ex);
                throw;
            }
            finally
            {
                if (transaction == null) t.FinalizeTransaction();
            }

            Log.TraceExit(returnList);
            return returnList;
        }

        private IEnumerable<VariousExportCargo> RetrieveVariousExportList(long ansattNr, ManualExportCargo mec, ExportSetupCargo esc, ITransactionHelper transaction)
        {
            Log.TraceEntry(mec, esc, transaction);
            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);
            List<VariousExportCargo> returnList;
            try
            {
                VariousExportService service = new VariousExportService();

                // PerDay gives one row set per day; every other SumLevel value uses the per-period
                // listing.
                if (esc.SumLevel == ((int)ExportSetupSumLevel.PerDay))
                    returnList = service.ListVariousExportListPerDay(ansattNr, mec, esc, t);
                else
                    returnList = service.ListVariousExportListPerPeriod(ansattNr, mec, esc, t);

            }
            catch (Exception ex)
            {
                Logingformat("", " Error occured while retrieving data for various Export ", TraceLogManager.LoggingLevelsEnum.ERROR);
                Log.TraceCatch(ex);
                throw;
            }
            finally
            {
                if (transaction == null) t.FinalizeTransaction();
            }

            Log.TraceExit(returnList);
            return returnList;
        }

        /// <summary>
        /// Opens the export file according to the setup's file action. Overwrite creates or
        /// truncates the file. Append opens or creates it and moves to the end. Abort creates the
        /// file only when none exists; for an existing file it logs and returns null, so callers
        /// must check for null. The caller owns the returned stream and must dispose it.
        /// </summary>
        public Stream PrepareExportFile(string filePath, ExportSetupCargo esc)
        {
            FileStream stream = null;
            switch (esc.ExportFileAction)
            {
                case (int)ExportFileActionEnum.Overwrite:
                    stream = new FileStream(filePath, FileMode.Create, FileAccess.ReadWrite);
                    break;
                case (int)ExportFileActionEnum.Append:
                    stream = new FileStream(filePath, FileMode.OpenOrCreate, FileAccess.ReadWrite);
                    stream.Seek(stream.Length, SeekOrigin.Begin);
                    break;
                case (int)ExportFileActionEnum.Abort:
                    if (!File.Exists(filePath))
                    {
                        stream = new FileStream(filePath, FileMode.CreateNew, FileAccess.ReadWrite);
                    }
                    else
                    {
                        Log.Info("The file '" + filePath + "' already exists. Since the ExportFileActionEnum is set to Abort, no file is created.");
                    }
                    break;
                default:
                    throw new ArgumentException("PrepareExportFile only supports ExportActionEnum types Append, Owerwrite and Abort, but was sent " + esc.ExportFileAction);
            }
            return stream;
        }

        /// <summary>
        /// Encodes the text with the named encoding and writes the bytes at the stream's current
        /// position, flushing on every call. GetBytes adds no byte order mark, and an unknown
        /// encoding name makes Encoding.GetEncoding throw.
        /// </summary>
        public void WriteToExportfile(Stream stream, string data, string encodingName)
        {
            var result = Encoding.GetEncoding(encodingName).GetBytes(data);
            stream.Write(result, 0, result.Length);
            stream.Flush();
        }

        /// <summary>
        /// Runs the whole parallel export and returns only after every worker has finished and the
        /// output has been consolidated. The value Consolidate returns is reported as the number of
        /// transactions exported. A failure to save the database backup is logged and rethrown,
        /// even though the export itself has completed.
        /// </summary>
        private void DoExportAbsenceProjectSalaryParallel(ManualExportCargo mec, ExportSetupCargo esc, BrukerInformasjon brukerInfo)
        {
            Log.TraceEntry(mec, esc, brukerInfo);

            // Validation comes before any field is set, so an unsupported type or format leaves
            // the instance untouched.
            ValidateExportTypeAndFormatForParallelExportAndThrow(esc);
            double result;
            var watch = new Stopwatch();

            try
            {
                // These fields are read by the worker threads and by the consolidation step, so
                // they must all be set before ProcessEmployees starts the threads.
                _exportDateTime = DateTime.Now;
                watch.Start();
                _brukerInformasjon = brukerInfo;
                // The Guid keeps this run's export id distinct from other runs; Consolidate and
                // Cleanup later receive the same id.
                _exportId = "WintidExport-" + Guid.NewGuid() + "-" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".tmp";
                _manualExportCargo = mec;
                _exportSetupCargo = esc;
                // Enum.Parse cannot fail here, because validation has already limited SetupType to
                // F, P, C or L.
                _exportType = (ExportTypeEnum)Enum.Parse(typeof(ExportTypeEnum), esc.SetupType);
                // Workers add to this counter with Interlocked, so it is reset for each run.
                _exportRowCount = 0;
                var exportSetupService = new ExportSetupService();
                _selectedIdList = exportSetupService.GetExportSetupXmlFormat(esc.SetupId);
                Logingformat("", $"Export started at {_exportDateTime}", TraceLogManager.LoggingLevelsEnum.INFO, true);
                
                ProcessEmployees(mec, esc);

                PerflogParallel.Debug($"All employees exported to temporary files and marked as approved/transferred. It took {watch.ElapsedMilliseconds}ms.");
                UtleggConsolidator utleggConsolidator = new UtleggConsolidator();
                result = utleggConsolidator.Consolidate(_exportId, this, mec, esc, _exportRowCount);
                utleggConsolidator.Cleanup(_exportId);
            }
            catch (Exception ex)
            {
                Log.TraceCatch("Export failed.", ex);
                Logingformat("", $"Export failed. {_employeesProcessed} employees processed successfully. {_employeesFailed} failed.", TraceLogManager.LoggingLevelsEnum.ERROR);
                throw;
            }
            finally
            {
                PerflogParallel.Debug($"Total time for export: {watch.ElapsedMilliseconds}ms.");
            }

            // API transfers are reported as "API"; otherwise the log names the file path from the
            // manual export.
            var exportDestination = esc.ExportTransferOptionEnum == ExportSetupTransfer.API ? "API" : mec.Filepath;

            Logingformat("", $"Export completed successfully at {DateTime.Now}. {_employeesProcessed} employees processed successfully. "
                + $"{_employeesFailed} failed. {result} transactions exported to {exportDestination}.", TraceLogManager.LoggingLevelsEnum.INFO);


            try
            {
                BackupExportResultsToDb(mec, esc, brukerInfo, _exportRowCount, result);
            }
            catch (Exception ex)
            {
                Logingformat("", $"Failed to save a backup of the export in the database. (Even though the export completed successfully): {ex}", TraceLogManager.LoggingLevelsEnum.ERROR);
                throw;
            }

            Log.TraceExit();
        }

        private static void ValidateExportTypeAndFormatForParallelExportAndThrow(ExportSetupCargo esc)
        {
            // The type is checked before the format, so a setup wrong in both is reported as an
            // unsupported type.
            if (!SupportedParallelExportType(esc))
                throw new NotSupportedException("Unsupported export type for parallel export: " + esc.SetupType);

            if (!SupportedParallelExportFormatType(esc))
                throw new NotSupportedException("Unsupported export format: " + esc.FormatEnum);
        }

        private static bool SupportedParallelExportType(ExportSetupCargo esc)
        {
            // SetupType must equal one of the letters exactly; string == is ordinal and
            // case-sensitive, so "f" is refused.
            return esc.SetupType == ExportTypeEnum.F.ToString()
                   || esc.SetupType == ExportTypeEnum.P.ToString()
                   || esc.SetupType == ExportTypeEnum.C.ToString()
                   || esc.SetupType == ExportTypeEnum.L.ToString();
        }

        private static bool SupportedParallelExportFormatType(ExportSetupCargo esc)
        {
            // The table format (3) is the one DoExport keeps out of the parallel export; it is
            // refused here as well.
            return esc.FormatEnum != ExportSetupFormatEnum.Table;
        }

        private void BackupExportResultsToDb(ManualExportCargo mec, ExportSetupCargo esc, BrukerInformasjon brukerInfo, int numberOfDataRowsProcessed, double result)
        {
            // Counts are only kept when the setup asks for a database backup. BackUpExportFile is
            // not given the counts as arguments, so they are placed in _transCount and
            // _resultCalculated before the call, with no transaction.
            if (esc.BackupFileToDb)
            {
                _transCount  = numberOfDataRowsProcessed;
                _resultCalculated = result;
                BackUpExportFile(mec, esc, brukerInfo, null);
            }
        }

        private void ProcessEmployees(ManualExportCargo mec, ExportSetupCargo esc)
        {
            List<long> employeesToProcess = PrepareEmployeeIdList(mec, esc);

            // The number of worker threads comes from the Parallelisering application setting.
            _numberOfParallelProcesses = WebApplikasjonsInnstillinger.GetInstance().Parallelisering;
            Logingformat("", $"{employeesToProcess.Count} employees to process. Starting {_numberOfParallelProcesses} parallel worker threads.", TraceLogManager.LoggingLevelsEnum.INFO);

            // The loop uses a local copy because workers decrement _numberOfParallelProcesses as
            // they finish; reading the field could start fewer threads if an early worker ended
            // first.
            int nParallelProcesses = _numberOfParallelProcesses;
            // The audit identity is captured on this thread and passed to each worker, which sets
            // it on itself.
            var auditIdentity = AuditLogService.GetIdentity();

            ApprovalService approvalService = new ApprovalService();

            // With ApprovedMark set, the approval service is built for the full employee list,
            // user, date interval and approval level. All workers share this one instance.
            if (esc.ApprovedMark)
            {
                approvalService = new ApprovalService(employeesToProcess, _brukerInformasjon.Bruker.BrukerId, new DateTimeInterval(mec.Fromdate, mec.Todate), (ExportSetupApprovalLevel)esc.ApprovalLevel, null);
            }

            // A new Thread does not take the creating thread's CurrentCulture, so each worker is
            // given this clone with its overridden time separator.
            var clonedCultureInfo = Thread.CurrentThread.CurrentCulture.OverrideTimeSeparator();

            for (var i = 0; i < nParallelProcesses; i++)
            {
                new Thread(() => DoWork(auditIdentity, approvalService)) { CurrentCulture = clonedCultureInfo }.Start();
            }

            // Blocks until the last worker sets _completed.
            _completed.WaitOne();
        }

        private List<long> PrepareEmployeeIdList(ManualExportCargo mec, ExportSetupCargo esc)
        {
            // Employee numbers are sorted ascending before being placed in the shared queue. The
            // same sorted list is returned for the log count and the approval service.
            var employeesToProcess = RetrieveEmployeeIdForSelection(esc, mec, null);
            employeesToProcess.Sort();
            _employeesToProcess = new ThreadSafeReadOnlyQueue<long>(employeesToProcess);
            return employeesToProcess;
        }

        /// <summary>
        /// Function to export employee data using multiple threads
        /// </summary>
        /// <param name="identity">Identity of the auditlog</param>
        /// <param name="approvalService">Approval Service </param>
        private void DoWork(AuditIdentity identity, ApprovalService approvalService)
        {
            Log.TraceEntry();
            try
            {
                AuditLogService.SetCurrentThreadIdentity(identity);
                Log.Debug($"Thread {Thread.CurrentThread.ManagedThreadId} initializing.");
                bool oneRowExported = false;
                bool allRowsExportedForEmployee = false;
                // Each worker has its own writer, tagged with the shared export id, so threads
                // never write through the same writer.
                var writer = new UtleggWriter(_manualExportCargo, _exportSetupCargo, _exportId);
                PerflogParallel.Debug($"{DateTime.Now}:\tStarting employee loop");
                while (true)
                {
                    long employee;
                    // The loop ends when the shared queue is empty; TryDequeue hands each employee
                    // to exactly one worker.
                    if (!_employeesToProcess.TryDequeue(out employee)) break;
                    oneRowExported = false;
                    allRowsExportedForEmployee = false;
                    // _employeesProcessed is read here without synchronization, so with several
                    // threads this progress log may be skipped or repeated.
                    if(_employeesProcessed % 100 == 0) //Log every 100th employee, to notify that the program is running 
                    {
                        Log.Debug($"Processing Employee {employee}. Total number processed is: {_employeesProcessed}. Remaining: { _employeesToProcess.Count}");
                    }
                    // Each employee gets a separate transaction, so a failure rolls back only that
                    // employee's approval and transfer marks.
                    ITransactionHelper t = DataHelper.GetTransactionObject(null);
                    try
                    {
                        var data = RetrieveExportData(_manualExportCargo, _exportSetupCargo, _exportType, employee, t);
                        var employeeList = new List<long> { employee };
                        // Marking happens before any row is written, inside the employee's
                        // transaction.
                        if (_exportSetupCargo.ApprovedMark)
                        {
                            RaiseApprovalLevelToTransferred(_exportSetupCargo, employeeList, _manualExportCargo, _brukerInformasjon.Bruker.BrukerId, approvalService, t);
                        }

                        if (_exportSetupCargo.TransferredMark)
                        {
                            MarkAsTransferred(_exportSetupCargo, employeeList, _manualExportCargo, approvalService, t);
                        }
                        // Rows go to the writer before the transaction is finalized. If the
                        // transaction ends up aborted, those rows may already be in the output, as
                        // the log messages below report.
                        foreach (IExportCargo cargo in data)
                        {
                            oneRowExported = true;
                            writer.WriteDataline(cargo);
                            Interlocked.Increment(ref _exportRowCount);
                        }
                        // Reached only when retrieval, marking and writing all finished without an
                        // exception.
                        allRowsExportedForEmployee = true;
                    }
                    catch (Exception ex)
                    {
                        Log.TraceCatch($"Error exporting employee {employee} during export of type {_exportType}", ex);
                        Logingformat("", $"Error exporting employee {employee}. {Environment.NewLine}{ex}", TraceLogManager.LoggingLevelsEnum.ERROR);
                        t.Abort();
                    }
                    finally
                    {
                        t.FinalizeTransaction();
                        // IsAborted after finalizing decides success or failure, whether it came
                        // from the catch above or from an abort inside the called methods.
                        if (t.IsAborted)
                        {
                            Interlocked.Increment(ref _employeesFailed);
                            // The three messages tell apart all rows written, some rows written,
                            // and none written, for an employee whose marks were not kept.
                            if (allRowsExportedForEmployee)
                            {
                                Logingformat("", $"Error exporting Employee {employee}: All data rows were included in the export file, but the employee is not marked approved/transferred in Wintid.", TraceLogManager.LoggingLevelsEnum.ERROR);
                            }
                            else if (oneRowExported)
                            {
                                Logingformat("", $"Error exporting Employee {employee}: Some data rows for the employee were not included in the export file, and the employee was not marked as "
                                                            + $"approved/transferred in Wintid.", TraceLogManager.LoggingLevelsEnum.ERROR);
                            }
                            else
                            {
                                Logingformat("", $"Error exporting Employee {employee}: The employee was not marked as approved/transferred in Wintid. The employee had no data rows to be exported.", TraceLogManager.LoggingLevelsEnum.ERROR);
                            }
                        }
                        else
                        {
                            Interlocked.Increment(ref _employeesProcessed);
                        }
                    }
                }
                Log.Debug($"Thread {Thread.CurrentThread.ManagedThreadId} Completed. Closing temporary export file.");
                // The writer is closed before this worker signals completion, so its output is
                // complete by the time Consolidate runs.
                writer.Close();

                // The lock makes the decrement and zero test atomic, so exactly one worker, the
                // last to finish, sets _completed.
                lock (_numberOfParallelProcessesLock)
                {
                    _numberOfParallelProcesses -= 1;
                    if (_numberOfParallelProcesses == 0)
                    {
                        Log.Debug("I am the last thread to process employees. Setting complete flag.");
                        _completed.Set();
                    }
                }
                PerflogParallel.Debug($"{DateTime.Now}:\tEmployee loop completed.");
            }
            catch (Exception ex)
            {
                Log.TraceCatch("Worker process failed", ex);
                // Rethrowing leaves the exception unhandled on a worker thread, which the .NET
                // runtime treats as fatal to the process.
                throw;
            }
            finally
            {
                Log.TraceExit();
            }
        }

        #endregion
    }
}
