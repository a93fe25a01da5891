/*
 * Builds export output for an export setup. DoExport fills in the target path and sends setup
 * types F, P, C and L to DoExportAbsenceProjectSalaryParallel unless they use format 3. For every
 * other case it runs retrieval, file writing, approval marking and optional backup inside one
 * transaction that it finalizes itself. WriteDataToFile renders the retrieved list as fixed-length
 * (format 0), separated (format 1) or XML (format 2) output, framing header and footer lines
 * through FrameHeader; format 3 writes no file and stores project allocation records per position
 * and day instead. DoJobStatusExporting prepares the cargo objects and feeds them into the same
 * DoExport flow, while RetrievePreviewData reuses only its retrieval step. Instance fields carry
 * state between these calls, notably the sequence-number flag shared by the header and footer
 * calls and the XML layout list used while the XML tree is built.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml;
using SupportLibrary.ApplikasjonsInnstillinger;
using SupportLibrary.Data;
using SupportLibrary.Exceptions;
using SupportLibrary.Logging;
using Calmeria.Cargo;
using Calmeria.Cargo.Approval;
using Calmeria.Cargo.Felles;
using Calmeria.Cargo.Integration;
using Calmeria.Cargo.Integration.Export;
using Calmeria.Cargo.Sikkerhet;
using Calmeria.Resources;
using Calmeria.Service.Approval;
using Calmeria.Service.Assignments;
using Calmeria.Service.Grunndata;
using Calmeria.Service.Jobb;

namespace Calmeria.Service.Integration.Export
{
    [GuidelineBreach(GuidelineBreachEnum.TransactionNotPassed, "TODO - code review. Does a bit of storing data. Potential transaction issue.")]
    public partial class ExportService : IntegrationBase
    {
        #region Export_Related_Methods

        /// <summary>
        /// Row counter for the fixed-length and separated formats: reset to zero at the start of
        /// each write, raised once per framed row and read only for the log message after the file
        /// is written.
        /// </summary>
        private int _transCount;
        /// <summary>
        /// XML layout rows of the current setup, loaded in WriteDataToFile before any XML node is
        /// built; FindNodeInList and AddTreeViewChildNodes both read it, so it must be set first.
        /// </summary>
        private RelationCargoList<ExportSetupXMLFormatCargo> _selectedIdList;
        /// <summary>
        /// Set once FrameHeader has raised and saved the stored counter for this export, so the
        /// footer call does not raise it a second time; WriteDataToFile clears it after the footer
        /// is framed.
        /// </summary>
        public bool IsLopenummerIncreased;
        private const string HourFormat1 = "####";
        private const string HourFormat2 = "##,##";
        private const string HourFormat3 = "##,####";
        private const string HourFormat4 = "##.##";
        private const string PercentFormat1 = "##%";
        private const string PercentFormat2 = "###%";
        private const string PercentFormatb = "####%B";
        private const string PercentFormatInteger = "Integer";
        private const int MinLength = 2;
        private const int MaxLength = 4;
        private const string SwedishTransactiontypeValue = "43";
        private const string SwedishZeroWorkHoursFormatted = "00,00";
        private const string SwedishZeroWorkHoursFormatRequired = "*****";
        /// <summary>
        /// FieldID values of header and footer columns matched by the switch in FrameHeader; values
        /// 2, 4 and 5 are all rendered from the same recordCount argument.
        /// </summary>
        private const int HeaderFieldStaticValue = 0;
        private const int HeaderFieldDate = 1;
        private const int HeaderFieldRecordCount = 2;
        private const int HeaderFieldUserInput = 3;
        private const int HeaderFieldRecordCountExcludingFooter = 4;
        private const int HeaderFieldTotalTransactionRecords = 5;
        private ThreadSafeReadOnlyQueue<long> _employeesToProcess;
        private int _employeesProcessed;
        private int _employeesFailed;

        private BrukerInformasjon _brukerInformasjon;
        private ExportTypeEnum _exportType;
        private string _exportId;
        private ManualExportCargo _manualExportCargo;
        private ExportSetupCargo _exportSetupCargo;

        private int _numberOfParallelProcesses;
        private int _exportRowCount;


        #region Integration

        /// <summary>
        /// Runs one export for the given setup. mec and esc are changed in place (file path, file
        /// cargo, wage type), so the caller sees the filled-in values afterwards.
        /// </summary>
        public void DoExport(ManualExportCargo mec, ExportSetupCargo esc, BrukerInformasjon brukerInfo)

        {
            Log.TraceEntry(new object[] { mec, esc, brukerInfo });

            // A JSON setup that transfers to the API needs no target file, so path and file info are only
            // filled in for every other setup.
            if (!(esc.IsJsonFormat && esc.ExportTransferOptionEnum == ExportSetupTransfer.API))
            {
                // A path already given by the caller wins; only an empty one is built from the
                // setup's folder and file name.
                if (string.IsNullOrEmpty(mec.Filepath))
                {
                    mec.Filepath = Path.Combine(esc.FilePath, esc.FileName);
                }

                if (mec.File == null)
                {
                    // The file cargo is split back out of Filepath, so a caller-supplied full path
                    // also decides its directory and name; SetDateTime is applied only when the
                    // cargo is created here.
                    mec.File = new FilePathCargo(esc.SetupId, Path.GetDirectoryName(mec.Filepath),Path.GetFileName(mec.Filepath));
                    mec.File.SetDateTime();
                }

            }

            // A wage type of 4 is kept only for setup type F; for any other type it is rewritten
            // to 1 before retrieval, so a P setup with WageType 4 exports as WageType 1.
            if (esc.WageType == 4)
            {
                if (esc.SetupType != ExportTypeEnum.F.ToString())
                {
                    esc.WageType = 1;
                }
            }

            // For types F, P, C and L every format except 3 goes to the parallel path and returns
            // at once, so the transaction, marking and backup steps below do not run here for
            // them.
            if (esc.SetupType == ExportTypeEnum.F.ToString() || esc.SetupType == ExportTypeEnum.P.ToString()||
                 esc.SetupType == ExportTypeEnum.C.ToString() || esc.SetupType == ExportTypeEnum.L.ToString())
            {
                if (esc.Format != 3)
                {
                    DoExportAbsenceProjectSalaryParallel(mec, esc, brukerInfo);
                    return;
                }
            }

            // GetTransactionObject(null) yields a transaction this method owns; every following
            // step receives it, and the finally block finalizes it whether or not an exception
            // escapes.
            SupportLibrary.Data.ITransactionHelper transaction =
                SupportLibrary.Data.DataHelper.GetTransactionObject(null);
            try
            {
                this.Logingformat("", "Export", TraceLogManager.LoggingLevelsEnum.INFO, true, false);

                // RetrieveExportData fills this list through ref with the position ids whose
                // approvals it handled; the approval and transfer steps below work on exactly
                // these ids.
                List<long> approvalHandledPositionIds = new List<long>();
                Object liste = RetrieveExportData(mec, esc, ref approvalHandledPositionIds, transaction);

                // Format 3 produces no file; its rows are stored as project allocation data
                // further down instead.
                if (esc.Format != 3)
                {
                    WriteDataToFile(mec, esc, liste, transaction);
                }

                ApprovalService approvalService = new ApprovalService();
                // Raising approval and marking as transferred are separate switches on the setup;
                // when both are on, the approval level is raised first and the transfer mark
                // follows.
                if (esc.ApprovedMark)
                {
                    RaiseApprovalLevelToTransferred(esc, approvalHandledPositionIds, mec, brukerInfo.Bruker.BrukerId, approvalService, transaction);
                }
                if (esc.TransferredMark)
                {
                    MarkAsTransferred(esc, approvalHandledPositionIds, mec, approvalService, transaction);
                }
                if (esc.Format == 3)
                {
                    // Format 3 assumes the retrieved object is a List<VariousExportCargo>. Rows
                    // with JobbNr equal to Int64.MinValue are left out, and the rest are grouped
                    // by position and date. Example: rows (12, day D, job 7), (12, day D, job 9)
                    // and (15, day D, job 7) give two groups, so two export infos and three
                    // allocation records are saved.
                    var JobbExportKeeplst = ((List<VariousExportCargo>)liste).Where(x => x.JobbNr != Int64.MinValue  ).GroupBy(x => new { EmployeeID = x.PositionIdString, x.Date })
                                        .ToList();
                    if (JobbExportKeeplst.Count > 0)
                    {
                        ExportInfoService einfoservice = new ExportInfoService();
                        ProjectAllocationDayExportService pdayexportservice = new ProjectAllocationDayExportService();
                        ProjectAllocationExportService projectalloservice = new ProjectAllocationExportService();
                        JobbService jobservice = new JobbService();
                        RegistreringService registreringservice = new RegistreringService();
                       // One timestamp is shared by every export info saved in this run, while
                       // each group gets its own new Guid.
                       DateTime expdatetime = DateTime.Now;
                        foreach (var JobbKey in JobbExportKeeplst)
                        {
                            long posid = Convert.ToInt64(JobbKey.Key.EmployeeID);
                            DateTime keydate = JobbKey.Key.Date;
                            Guid guid = Guid.NewGuid();
                            long expinfoid = einfoservice.SaveExportInfo(0, expdatetime, 0, guid, transaction);
                            // The day record takes its status from the Godkjent value
                            // HentAnsattDato returns for that position and date, and it is saved
                            // under the group's export info id.
                            AnsattDatoCargo ansdato =   registreringservice.HentAnsattDato(posid, keydate.Date, transaction);
                            ProjectAllocationDayExportCargo mAllocationDayCargo = new ProjectAllocationDayExportCargo() { PositionId = posid, ExpInfoId = expinfoid, DayStatus = ansdato.Godkjent, ProjectAllocationDate = keydate.Date };
                            pdayexportservice.SaveProjectAllocationDayExportData(mAllocationDayCargo, transaction);
                            foreach (var jobKey in JobbKey)
                            {
                                // Each row of the group becomes one allocation record under the
                                // same export info id; the job name comes from HentJobb and the
                                // hours from the row's Result.
                                long jobbnr = Convert.ToInt64(jobKey.JobbNr);
                                JobbCargo jobbCargo = jobservice.HentJobb(jobbnr, transaction);
                                ProjectAllocationExportCargo mAllocationhoursCargo = new ProjectAllocationExportCargo() { PositionId = posid, Date = keydate.Date, JobId = jobbnr, JobName = jobbCargo.Navn, TimeCategory = Convert.ToInt32(jobKey.JobCategoryId), Pfield1Id = jobKey.PField1, Pfield2Id = jobKey.PField2, Pfield3Id = jobKey.PField3, Pfield4Id = jobKey.PField4, Pfield5Id = jobKey.PField5, AllocatedHours = Convert.ToDouble(jobKey.Result), ExpInfoId = expinfoid,Description = jobKey.InvoiceText };
                                projectalloservice.SaveAllocatedHoursExportData(mAllocationhoursCargo, transaction);
                            }

                        }

                    }
                }
                // Backup needs a written file, so it is skipped for format 3 even when
                // BackupFileToDb is set.
                if (esc.BackupFileToDb && esc.Format != 3)
                {
                    BackUpExportFile(mec, esc, brukerInfo, transaction);
                }
                this.Logingformat("", "Export", TraceLogManager.LoggingLevelsEnum.INFO, false, true);
            }
            catch (Exception ex)
            {
                // The error is logged and rethrown unchanged; the transaction is still finalized
                // in the finally block.
                this.Logingformat("", " Error occured while Export(Transfer) ", TraceLogManager.LoggingLevelsEnum.ERROR, false,
                    false);
                Log.TraceCatch(ex);
                throw;
            }
            finally
            {

                transaction.FinalizeTransaction();
            }


            Log.TraceExit();
        }
        /// <summary>
        /// Runs only the retrieval step, with no transaction, and returns the raw list for display.
        /// Nothing is written, marked or backed up, and the handled position ids are discarded.
        /// </summary>
        public object RetrievePreviewData(ManualExportCargo mec, ExportSetupCargo esc)
        {
            Log.TraceEntry(new object[] { mec, esc });
            object data;
            try
            {
                List<long> approvalHandledPositionIds = new List<long>();
                data = RetrieveExportData(mec, esc, ref approvalHandledPositionIds, null);
            }
            catch (Exception ex)
            {
                this.Logingformat("", "Error occured while Export(Preview)", TraceLogManager.LoggingLevelsEnum.ERROR, false,
                    false);
                Log.TraceCatch(ex);
                throw;
            }
            Log.TraceExit(data);
            return data;
        }

        /// <summary>
        /// Export of job status. Export setup for job status from SystemSettings is used.
        /// </summary>
        /// <param name="day">Day to export.</param>
        /// <param name="brukerInfo">User info.</param>
        /// <param name="assignedEmployee">Assigned employee.</param>
        /// <param name="jobNrs">JobNrs</param>
        public void DoJobStatusExporting(DateTime day, BrukerInformasjon brukerInfo, string assignedEmployee, List<long> jobNrs)
        {
            Log.TraceEntry(new object[] { day, brukerInfo, assignedEmployee, jobNrs });

            var exportSetupService = new ExportSetupService();
            var grunndataService = new GrunndataService();

            // The setup id is read as text from the job_status_export_setup system value; a
            // missing value stops the export with DataNotFoundException before any setup is
            // loaded.
            var jobStatusExportSetupIdString = grunndataService.HentWTSystemVerdi(wtSystemNokkelEnum.job_status_export_setup);
            if (jobStatusExportSetupIdString == null)
            {
                var ex = new DataNotFoundException("Export setup for job status is missing.");
                Log.TraceThrow(ex);
                throw ex;
            }

            // Convert.ToInt32 throws FormatException if the stored value is not numeric; an id
            // with no matching setup raises the same DataNotFoundException as a missing key.
            var esc = exportSetupService.GetExportSetup(Convert.ToInt32(jobStatusExportSetupIdString));
            if (esc == null)
            {
                var ex = new DataNotFoundException("Export setup for job status is missing.");
                Log.TraceThrow(ex);
                throw ex;
            }

            // The file cargo is built from the setup's folder and name and time-stamped here, and
            // its ToString becomes mec.Filepath, so DoExport keeps that path instead of rebuilding
            // it.
            var file = new FilePathCargo(esc.SetupId, esc.FilePath, esc.FileName);
            file.SetDateTime();

            // From and to date are the same day, so the export covers one day only;
            // SelectionIdsList is null when jobNrs is null.
            var mec = new ManualExportCargo
            {
                ExportSetupID = esc.SetupId,
                ExportSetUpDesc = esc.SetupName,
                Fromdate = day,
                Todate = day,
                Filepath = file.ToString(),
                SelectionIdsList = jobNrs?.Select(nr => nr.ToString()).ToList()
            };

            try
            {
                var assignmentsService = new AssignmentsService();
                // Assignments are limited to the single given employee, and the setup's Pfield
                // filter and sorting are loaded before DoExport reads them.
                esc.AssignedEmployees = assignmentsService.GetPositionAssignmentDictionaryFromEmployeeIds(new[] { assignedEmployee });
                esc.PfieldFilter = exportSetupService.GetExportSetupPfieldFilter(esc.SetupId);
                esc.SetupSorting = exportSetupService.GetExportSetupSorting(esc.SetupId);

                DoExport(mec, esc, brukerInfo);
            }
            catch (Exception ex)
            {
                Log.TraceCatch("Job status exporting failed.", ex);
                throw;
            }

            Log.TraceExit();
        }

        /// <summary>
        /// Concatenates the header columns (isFooter false) or footer columns (isFooter true) of
        /// the setup into one line, with no separator between fields, so the layout comes only from
        /// each column's length, adjustment and fill character. Returns an empty string when the
        /// setup has no columns on that side, and callers then skip the line.
        /// </summary>
        public string FrameHeader(ManualExportCargo mec, ExportSetupCargo esc, int recordCount, bool isFooter,
          ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { mec, esc, transaction });
            // A null transaction makes this method open its own one, which the finally block
            // finalizes; a transaction passed in is left to its owner.
            ITransactionHelper trans = DataHelper.GetTransactionObject(transaction);
            string stringbuilder = string.Empty;
            try
            {
                var exportSetupService = new ExportSetupService();
                var grunnData = new GrunndataService();
                // The sequence counter is only touched when an AutomaticSequenceNumber field
                // appears in either the header/footer columns or the row columns.
                var isFieldUsed = esc.SetupHeaderFormat.Any(x => x.FieldID == Convert.ToInt32(ExportHeaderSetupFormatEnum.AutomaticSequenceNumber)) ||
                           esc.SetupFormat.Any(x => x.FieldID == Convert.ToInt32(ExportHeaderSetupFormatEnum.AutomaticSequenceNumber));

                // The stored counter is raised at most once per export, because the header and
                // footer calls both reach this point and the flag blocks the second. Example: a
                // stored 41 is saved back as 42, and both header and footer print 42. A blank
                // stored value leaves the flag false, so the footer call reads it again.
                if ((!IsLopenummerIncreased) & isFieldUsed)
                {
                    _lopenummer = grunnData.HentWTSystemVerdi(wtSystemNokkelEnum.lopenummer);
                    if (!String.IsNullOrWhiteSpace(_lopenummer))
                    {
                        _lopenummer = (Convert.ToInt32(_lopenummer) + 1).ToString();
                        grunnData.SaveWtSystemValue(new WtSystemCargo(wtSystemNokkelEnum.lopenummer, _lopenummer));
                        IsLopenummerIncreased = true;
                    }
                }



                //Adding Header formats columns
                foreach (var headerColumn in exportSetupService.GetExportHeaderSetupFormat(esc.SetupId, trans).Where(x => x.IsFooter == isFooter))
                {
                    switch (headerColumn.FieldID)
                    {
                        // For a static column the FieldFormat text itself is the value written,
                        // laid out by ApplyFieldFormat with the column's length, adjustment and
                        // fill.
                        case HeaderFieldStaticValue:
                            var staticValue = ApplyFieldFormat(headerColumn.FieldFormat, headerColumn.FieldLength,
                                headerColumn.Adjustment, headerColumn.FillCharacter, null, null, null, null);
                            stringbuilder += staticValue;
                            break;
                        case HeaderFieldDate:
                            {
                                // An empty date format falls back to the application's DatoFormat,
                                // and that default is written onto the column object as well.
                                if (string.IsNullOrEmpty(headerColumn.FieldFormat))
                                {
                                    headerColumn.FieldFormat = WebApplikasjonsInnstillinger.GetInstance().DatoFormat;
                                }
                                // The current time is rendered as text and passed in together with
                                // the column's format for ApplyFieldFormat to lay out.
                                var dateValue = ApplyFieldFormat(DateTime.Now.ToString(), headerColumn.FieldLength,
                                    headerColumn.Adjustment, headerColumn.FillCharacter, headerColumn.FieldFormat, null,
                                    null, null);
                                stringbuilder += dateValue;
                            }
                            break;
                        case HeaderFieldRecordCount:
                            {
                                // All three count columns print the recordCount passed in;
                                // WriteDataToFile passes the list count for both the header and
                                // the footer.
                                string valString = ApplyFieldFormat(recordCount.ToString(), headerColumn.FieldLength, headerColumn.Adjustment,
                                    headerColumn.FillCharacter, null, null, null, null);
                                stringbuilder += valString;
                                break;
                            }
                        case HeaderFieldUserInput:
                        {
                            // A setup with a user-input column needs mec.UserInput, so a null
                            // collection aborts the header with the localized message.
                            if (mec.UserInput == null)
                                throw new Exception(WinTid.SetupRequiresUserInputButMissing);

                            foreach (var userin in mec.UserInput)
                            {
                                // Input values are keyed by the column's FieldOrder and the first
                                // match is used; if no key matches, the column adds nothing and
                                // the line becomes shorter.
                                if (userin.Key == headerColumn.FieldOrder)
                                {
                                    var value = ApplyFieldFormat(userin.Value, headerColumn.FieldLength,
                                        headerColumn.Adjustment, headerColumn.FillCharacter, null, null, null, null);
                                    stringbuilder += value;
                                    break;
                                }
                            }
                        }
                            break;
                        case HeaderFieldRecordCountExcludingFooter:
                            {
                                string recordString = ApplyFieldFormat(recordCount.ToString(), headerColumn.FieldLength, headerColumn.Adjustment,
                                    headerColumn.FillCharacter, null, null, null, null);
                                stringbuilder += recordString;
                                break;
                            }
                        case HeaderFieldTotalTransactionRecords:
                            {
                                string recordCountString = ApplyFieldFormat(recordCount.ToString(), headerColumn.FieldLength, headerColumn.Adjustment,
                                    headerColumn.FillCharacter, null, null, null, null);
                                stringbuilder += recordCountString;
                                break;
                            }
                        // The label is a constant cast, so this enum value must differ from 0 to 5
                        // for the switch to compile; it prints _lopenummer as set above, or its
                        // prior value when no raise happened.
                        case (int)ExportHeaderSetupFormatEnum.AutomaticSequenceNumber:
                            {
                                var lopennumber = ApplyFieldFormat(_lopenummer, headerColumn.FieldLength,
                               headerColumn.Adjustment, headerColumn.FillCharacter, null, null, null, null);
                                stringbuilder += lopennumber;
                                break;
                            }
                    }
                }
            }
            catch (Exception ex)
            {
                this.Logingformat("", " Error occured while framing header- Export(Transfer) ", TraceLogManager.LoggingLevelsEnum.ERROR,
                    false, false);
                Log.TraceCatch(ex);
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    trans.FinalizeTransaction();
                }
            }


            Log.TraceExit(stringbuilder);
            return stringbuilder;
        }

        /// <summary>
        /// Supplies the record count for header and footer fields. Only P, C, L, F and A are
        /// counted, so S, H and any other type give 0, and an object of another list type makes the
        /// cast throw InvalidCastException.
        /// </summary>
        private int GetExportListCount(ExportSetupCargo esc, object objliste)
        {
            int count = 0;
            if (esc.SetupType == ExportTypeEnum.P.ToString() || esc.SetupType == ExportTypeEnum.C.ToString()  || esc.SetupType == ExportTypeEnum.L.ToString())
                count = ((List<VariousExportCargo>)objliste).Count;
            else if (esc.SetupType == ExportTypeEnum.F.ToString())
            {
                count = ((List<AbsenceExportCargo>)objliste).Count;
            }
            else if (esc.SetupType == ExportTypeEnum.A.ToString())
            {
                count = ((List<SchematimeExportCargo>)objliste).Count;
            }
            return count;
        }

        /// <summary>
        /// Writes the retrieved list to mec.File. For formats 0 and 1 it writes the header line,
        /// one framed line per row, the footer line and the static footer block, and hands the text
        /// to AddToFile; format 2 builds and saves an XML document; other formats write nothing.
        /// </summary>
        private void WriteDataToFile(ManualExportCargo mec, ExportSetupCargo esc, Object objliste, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { mec, esc, objliste, transaction });
            // Opens its own transaction only when none is passed; that one is finalized in the
            // finally block.
            ITransactionHelper trans = DataHelper.GetTransactionObject(transaction);
            try
            {
                // mec.File must already be set; DoExport fills it for every setup except JSON
                // transfers to the API.
                string filepath = mec.File.ToString();
                var exportSetupService = new ExportSetupService();
                if (esc.Format == 0 || esc.Format == 1)
                {
                    // Format 0 writes fixed-length fields and format 1 separated fields; the
                    // separator is the setup's PunctuationMark.
                    bool useFixedLength = (esc.Format == 0);

                    string fieldSeperator = esc.PunctuationMark;
                    //this will get the all records that is being exported and output in notifier
                    _transCount = 0;

                    //Each export type should have it's own ExportSetupFormat section as the dropdown list is
                    //exclusively based on the different export types.
                    RelationCargoList<ExportSetupFormatCargo> columnInfo;
                    // Setup type S keeps the column list already on the setup, while every other
                    // type reloads it from the service through the transaction.
                    columnInfo = esc.SetupType == ExportTypeEnum.S.ToString() ? esc.SetupFormat : exportSetupService.GetExportSetupFormat(esc.SetupId, trans);



                    var stringbuilder = new StringBuilder();
                    _exportDateTime = DateTime.Now; // export time to be shown to use after job. Save must have same time.

                    int countList = GetExportListCount(esc, objliste);
                    //Adding Header
                    string header = FrameHeader(mec, esc, countList, false, trans);
                    // An empty header, meaning no header columns, adds no line at all.
                    if (!string.IsNullOrEmpty(header))
                    {
                        stringbuilder.Append(header);
                        stringbuilder.Append(Environment.NewLine);
                    }



                    if (esc.SetupType == ExportTypeEnum.P.ToString())
                    {
                        string frame = string.Empty;
                        var liste = (List<VariousExportCargo>)objliste;
                        int counter = 1;
                        foreach (var item in liste)
                        {
                            frame = FrameProductionDataToTransfer(mec, item, columnInfo, fieldSeperator, useFixedLength, counter);
                            stringbuilder.Append(frame);
                            // In separated format each framed row ends with a separator, and
                            // removing the builder's last character drops it. Example: columns a
                            // and b with separator ';' frame as "a;b;" and are written as "a;b".
                            // The running counter is passed to the framer as the row number,
                            // starting at 1.
                            if (esc.Format == 1 && stringbuilder.Length > 0)
                            {
                                stringbuilder.Remove(stringbuilder.Length - 1, 1);
                            }
                            stringbuilder.Append(Environment.NewLine);
                            _transCount++;
                            counter++;
                        }
                    }
                    else if (esc.SetupType == ExportTypeEnum.C.ToString())
                    {
                        
                        var liste = (List<VariousExportCargo>)objliste;
                        int counter = 1;
                        foreach (var item in liste)
                        {
                            // Same row loop as P, with each row framed as cost-center data.
                            string frame = FrameCostCenterDataToTransfer(mec, item, columnInfo, fieldSeperator, useFixedLength, counter);
                            stringbuilder.Append(frame);
                            if (esc.Format == 1 && stringbuilder.Length > 0)
                            {
                                stringbuilder.Remove(stringbuilder.Length - 1, 1);
                            }
                            stringbuilder.Append(Environment.NewLine);
                            _transCount++;
                            counter++;
                        }
                    }
                    else if (esc.SetupType == ExportTypeEnum.F.ToString())
                    {
                        var liste = (List<AbsenceExportCargo>)objliste;
                        int counter = 1;
                        foreach (var item in liste)
                        {
                            // Same row loop, with each row framed as absence data from
                            // AbsenceExportCargo.
                            var frame = FrameAbsenceDataToTransfer(mec, item, columnInfo, fieldSeperator, useFixedLength, counter);
                            stringbuilder.Append(frame);
                            if (esc.Format == 1 && stringbuilder.Length > 0)
                            {
                                stringbuilder.Remove(stringbuilder.Length - 1, 1);
                            }
                            stringbuilder.Append(Environment.NewLine);
                            _transCount++;
                            counter++;
                        }

                    }
                    else if (esc.SetupType == ExportTypeEnum.L.ToString())
                    {
                        var liste = (List<VariousExportCargo>)objliste;
                        int counter = 1;
                        foreach (var item in liste)
                        {
                            // Same row loop, with each row framed as mustering data.
                            var frame = FrameMusteringDataToTransfer(mec, item, columnInfo, fieldSeperator, useFixedLength, counter);
                            stringbuilder.Append(frame);
                            if (esc.Format == 1 && stringbuilder.Length > 0)
                            {
                                stringbuilder.Remove(stringbuilder.Length - 1, 1);
                            }
                            stringbuilder.Append(Environment.NewLine);
                            _transCount++;
                            counter++;
                        }

                    }
                    else if (esc.SetupType == ExportTypeEnum.A.ToString())
                    {
                        var liste = (List<SchematimeExportCargo>)objliste;
                        int counter = 1;
                        foreach (var item in liste)
                        {

                            // column is the 1-based position of each column in the row, counted
                            // over all columns, and user-input values are looked up by that
                            // position. Example: a user-input column in third place reads the key
                            // 3.
                            int column = 1;
                            foreach (var col in columnInfo)
                            {
                                if (col.FieldID == Convert.ToInt32(SchemaTimeExportFieldEnum.UserInput))
                                {
                                    //Fetching the 'User input' field from records for workhour Export
                                    string val = GetExportUserInputValuebyFieldKey(mec, column);
                                    // A user-input value is laid out only in fixed-length format;
                                    // in separated format it is written as given.
                                    if (useFixedLength)
                                    {
                                        //apply field format for user input column if ConvertedToFixedLength was checked
                                        val = ApplyFieldFormat(val, col.FixedLength, col.Adjustment,
                                        col.FillCharacter, null, null, null, null);
                                    }
                                    stringbuilder.Append(val);
                                    stringbuilder.Append(fieldSeperator);
                                    column++;
                                }
                                else
                                {
                                    // Every other column is formatted from the schema-time row by
                                    // its FieldID, with the fixed-length flag and row number
                                    // passed through.
                                    string value = GetFormattedValueFromSchemaExportByFieldId(col, item, useFixedLength, counter);
                                    stringbuilder.Append(value);
                                    stringbuilder.Append(fieldSeperator);
                                    column++;
                                }

                            }
                            if (esc.Format == 1 && stringbuilder.Length > 0)
                            {
                                stringbuilder.Remove(stringbuilder.Length - 1, 1);
                            }
                            stringbuilder.Append(Environment.NewLine);
                            _transCount++;
                            counter++;

                        }

                    }
                    else if (esc.SetupType == ExportTypeEnum.S.ToString())
                    {

                        // Swedish schema rows are framed without mec or the fixed-length flag, so
                        // this framer alone decides each row's layout.
                        var liste = (List<SweedishSchemaExportCargo>)objliste;
                        int counter = 1;
                        foreach (var item in liste)
                        {
                            var frame = FrameSweedishSchemaExportDataToTransfer(item, columnInfo, fieldSeperator, counter);
                            stringbuilder.Append(frame);
                            if (esc.Format == 1 && stringbuilder.Length > 0)
                            {
                                stringbuilder.Remove(stringbuilder.Length - 1, 1);
                            }
                            stringbuilder.Append(Environment.NewLine);
                            _transCount++;
                            counter++;
                        }

                    }
                    else if (esc.SetupType == ExportTypeEnum.H.ToString())
                    {
                        var sweedishSchemaExportService = new SweedishSchemaExportService();
                        var liste = (HogiaPersonSchemaCargo)objliste;
                        // The builder is replaced by the one CreateHogiaPersonSchema returns, so
                        // no rows are framed one by one and _transCount stays 0 for this type.
                        stringbuilder = sweedishSchemaExportService.CreateHogiaPersonSchema(liste); 
                    }

                    // The time is taken again after the rows, so the logged time reflects when the
                    // rows were finished.
                    _exportDateTime = DateTime.Now;
                    //Adding Footer
                    countList = GetExportListCount(esc, objliste);
                    string footer = FrameHeader(mec, esc, countList, true, trans);
                    // The flag is cleared only after the footer is framed, so the next export
                    // raises the stored counter again.
                    IsLopenummerIncreased = false;
                    if (!string.IsNullOrEmpty(footer))
                    {
                        stringbuilder.Append(footer);
                        stringbuilder.Append(Environment.NewLine);

                    }

                    //Adding Footer Block Data
                    if (!string.IsNullOrEmpty(esc.Footer))
                    {
                        stringbuilder.Append(esc.Footer);
                        stringbuilder.Append(Environment.NewLine);

                    }
                    // The whole text is handed to AddToFile in one piece, so nothing reaches the
                    // path until every row has been framed.
                    AddToFile(stringbuilder, filepath, esc);

                    var logMessage = Convert.ToString("Export File created with " + _transCount.ToString() + " records at " + _exportDateTime.ToString());
                    Logingformat("", logMessage, TraceLogManager.LoggingLevelsEnum.INFO, false, false);

                }
                else if (esc.Format == 2)
                {
                    // The XML layout is loaded into the field before FindNodeInList or
                    // AddTreeViewChildNodes run, because both of them read it.
                    _selectedIdList = exportSetupService.GetExportSetupXmlFormat(esc.SetupId, trans);
                    var xmlDocument = new XmlDocument();

                    // The root is the first layout row with node type 0; its FieldOrderID becomes
                    // the parent id for the first level of children.
                    var xmlRootNode = FindNodeInList(-1, true);
                    var firstLevelId = xmlRootNode.FieldOrderID;
                    var grunnData = new GrunndataService();
                    // The XML counter is the stored value plus one. A null stored value converts
                    // to 0 and gives "1", and a non-numeric value throws FormatException.
                    _lopenummer = (Convert.ToInt32(grunnData.HentWTSystemVerdi(wtSystemNokkelEnum.lopenummer)) + 1).ToString();
                    //Add starting xmlNodetype witht the following - <? xml version="1.0" encoding="UTF-8"? >
                    XmlNode xmlDeclarationNode = xmlDocument.CreateNode(XmlNodeType.XmlDeclaration, "", "");
                    xmlDocument.AppendChild(xmlDeclarationNode);
                    //Add Root node
                    var xmlElement = xmlDocument.CreateElement(xmlRootNode.XmlFieldName);
                    xmlDocument.AppendChild(xmlElement);
                    // The static element skeleton is built first, and WriteDataToXmlRecords then
                    // adds the record data to it.
                    AddTreeViewChildNodes(esc, xmlDocument, firstLevelId);
                    WriteDataToXmlRecords(mec, esc, objliste, xmlDocument, transaction);
                    _exportDateTime = DateTime.Now;
                    // XmlDocument.Save creates the file at the path or overwrites an existing one.
                    xmlDocument.Save(filepath);
                }

            }
            catch (Exception ex)
            {
                this.Logingformat("", " Error occured while creating file Export(Transfer) ", TraceLogManager.LoggingLevelsEnum.ERROR, false, false);
                Log.TraceCatch(ex);
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    trans.FinalizeTransaction();
                }
            }
            Log.TraceExit();
        }

        /// <summary>
        /// Returns the first layout row whose FieldOrderID equals id. If nothing matches, it
        /// returns a new empty cargo instead of null, so callers must handle a node with unset
        /// fields.
        /// </summary>
        private ExportSetupXMLFormatCargo FindNodeInList(int id, bool isRoot = false)
        {
            var node = new ExportSetupXMLFormatCargo();
            foreach (var exportSetupXmlFormatCargo in _selectedIdList)
            {
                if (exportSetupXmlFormatCargo.FieldOrderID == id)
                {
                    node = exportSetupXmlFormatCargo;
                    break;
                }
                // With isRoot and id -1 the first row of node type 0 is taken, but a row appearing
                // earlier whose FieldOrderID is -1 is matched first.
                if (isRoot && (id == -1) && (exportSetupXmlFormatCargo.XmlNodeTypeID == 0))
                {
                    node = exportSetupXmlFormatCargo;
                    break;
                }
            }
            return node;
        }

        /// <summary>
        /// Adds the children of parentId to the document depth-first. Type 1 rows become container
        /// elements and are recursed into, and type 2 rows become leaf elements. Example: root R
        /// with order 1, container A with parent 1 and order 2, and a fixed-value leaf B with value
        /// X and parent 2 give &lt;R&gt;&lt;A&gt;&lt;B&gt;X&lt;/B&gt;&lt;/A&gt;&lt;/R&gt;.
        /// </summary>
        private void AddTreeViewChildNodes(ExportSetupCargo esc, XmlDocument xmlDoc, int parentId)
        {
            // Children are attached by the parent's tag name, not by a node reference.
            string nodeName = FindNodeInList(parentId, false).XmlFieldName;
            //Iterate the treeview nodes
            foreach (var exportSetupXmlFormatCargo in _selectedIdList)
            {
                if (parentId == exportSetupXmlFormatCargo.ParentFieldOrderID && exportSetupXmlFormatCargo.XmlNodeTypeID == 1)
                {
                    // GetElementsByTagName returns matches in document order, so when two elements
                    // share a name the children always go under the first one.
                    XmlNodeList elemList = xmlDoc.GetElementsByTagName(nodeName);
                    XmlNode element = xmlDoc.CreateNode("element", exportSetupXmlFormatCargo.XmlFieldName, "");
                    elemList[0].AppendChild(element);
                    AddTreeViewChildNodes(esc, xmlDoc, exportSetupXmlFormatCargo.FieldOrderID);
                }
                else if (parentId == exportSetupXmlFormatCargo.ParentFieldOrderID && exportSetupXmlFormatCargo.XmlNodeTypeID == 2)
                {
                    XmlNodeList elemList = xmlDoc.GetElementsByTagName(nodeName);
                    XmlNode element = xmlDoc.CreateNode("element", exportSetupXmlFormatCargo.XmlFieldName, "");
                    XmlText textNode;
                    // A fixed-value leaf gets its text only when FieldValue is non-empty;
                    // otherwise it stays an empty element.
                    if (!string.IsNullOrEmpty(exportSetupXmlFormatCargo.FieldValue) && (exportSetupXmlFormatCargo.FieldID == Convert.ToInt32(ExportHeaderSetupFormatEnum.FixedValue)))
                    {
                        textNode = xmlDoc.CreateTextNode(exportSetupXmlFormatCargo.FieldValue);
                        element.AppendChild(textNode);
                    }
                    // A date leaf gets the current time formatted by ApplyRowFieldFormat; an empty
                    // format falls back to DatoFormat, which is also written onto the layout row.
                    if (exportSetupXmlFormatCargo.FieldID == Convert.ToInt32(ExportHeaderSetupFormatEnum.Date))
                    {
                        if (string.IsNullOrEmpty(exportSetupXmlFormatCargo.Format))
                        {
                            exportSetupXmlFormatCargo.Format = WebApplikasjonsInnstillinger.GetInstance().DatoFormat;
                        }
                        var dateValue = ApplyRowFieldFormat(DateTime.Now.ToString(), exportSetupXmlFormatCargo.Format, null, null);
                        textNode = xmlDoc.CreateTextNode(dateValue);
                        element.AppendChild(textNode);
                    }
                    // The leaf is appended even when neither case applied, so layout fields of
                    // other types appear as empty elements in the skeleton.
                    elemList[0].AppendChild(element);
                }
            }
        }

        #endregion

        #endregion
    }
}
