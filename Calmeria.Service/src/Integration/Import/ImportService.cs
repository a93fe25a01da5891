using log4net;
using Newtonsoft.Json;
using SupportLibrary.Data;
using SupportLibrary.Exceptions;
using SupportLibrary.Logging;
using Calmeria.Cargo;
using Calmeria.Cargo.Ansatt;
using Calmeria.Cargo.Felles;
using Calmeria.Cargo.Grunndata;
using Calmeria.Cargo.Integration;
using Calmeria.Cargo.Integration.Import.ImportCargo;
using Calmeria.Cargo.Jobb;
using Calmeria.Cargo.Resultat;
using Calmeria.DataAccess.Resultat;
using Calmeria.Service.Ansatt;
using Calmeria.Service.Grunndata;
using Calmeria.Service.Integration.Import.Employee;
using Calmeria.Service.Integration.Import.Job;
using Calmeria.Service.Jobb;
using Calmeria.Service.Resultat;
using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.Versioning;
using System.Xml;
using Calmeria.Service.Person;
using Calmeria.Service.Enhet;
using Calmeria.Cargo.Integration.Import;
using System.Xml.Xsl;
using System.Xml.XPath;
using Calmeria.Service.Kalender;

namespace Calmeria.Service.Integration.Import
{
    /// <summary>
    /// The import service contains common methods for importing data into 
    /// the WinTid database from external systems. WinTid implements the following 
    /// import types in this service:
    /// 1. Import of daily balance
    /// 2. Import of employee data
    /// 3. Import of job data
    /// 4. Import of project results.
    /// The imports read XML and CSV files.
    /// </summary>
    [GuidelineBreach(GuidelineBreachEnum.TransactionNotPassed, "TODO - code review. Does a bit of storing data. Potential transaction issue.")]
    public partial class ImportService : IntegrationBase
    {
        private IdOgStrengListe _firmList;
        private IdOgStrengListe _departmentList;
        private GeneriskIdOgVerdiListe<int, string> _wageGroupList;
        private GeneriskIdOgVerdiListe<int, string> _calendarList;
        private GeneriskIdOgVerdiListe<int, string> _overTimelist;
        private GeneriskIdOgVerdiListe<int, string> _wageTypeTableList;
        private GeneriskIdOgVerdiListe<int, string> _stillingsKategoriList;
        private PfeltListe _pfieldList1;
        private PfeltListe _pfieldList2;
        private PfeltListe _pfieldList3;
        private PfeltListe _pfieldList4;
        private PfeltListe _pfieldList5;
        private GeneriskIdOgVerdiListe<int, string> _applicationSetup;
        private GeneriskIdOgVerdiListe<int, string> _projectSetup;
        private RelationCargoList<AvdelingCargo> _departmentListWithAlfa;
        private LongIdOgStrengListe _jobliste;
        private IdOgStrengListe _overTimeCodeList;
        private IdOgStrengListe _absenceCodeList;
        private KategoriListe _kategoriListeGrunndata;

        ///<summary>
        /// This retrieves required lists for lookup from the WinTid domain.
        ///</summary>
        [GuidelineBreach(GuidelineBreachEnum.TransactionNotPassed, "This method only retrieves lists, and early on in DoImport. Probably OK")]
        private void GetLists()
        {
            Log.TraceEntry();
            var enhetService = new EnhetService();
            var grunndataService = new Calmeria.Service.Grunndata.GrunndataService();
            var kalenderService = new KalenderService();
            var ansattService = new AnsattService();
            var oppsettService = new OppsettService();
            var jobbService = new JobbService();
            try
            {
                // Lister: Firma, Avdeling, Lonnsgrupper, Kalendere, Overtidskoder, Lonnartstabeller
                _firmList = enhetService.ListEnhet(EnhetsTypeEnum.Firma);
                _departmentList = enhetService.ListEnhet(EnhetsTypeEnum.Avdeling);
                _wageGroupList = grunndataService.ListLonnsgruppe();
                _calendarList = kalenderService.ListCalender();
                _overTimelist = grunndataService.ListOvertidskode();
                _wageTypeTableList = ansattService.ListLonnartTabell();

                // Listene Pfeltx 1-5
                _pfieldList1 = jobbService.ListPfelt(PfeltTypeEnum.pfelt1);
                _pfieldList2 = jobbService.ListPfelt(PfeltTypeEnum.pfelt2);
                _pfieldList3 = jobbService.ListPfelt(PfeltTypeEnum.pfelt3);
                _pfieldList4 = jobbService.ListPfelt(PfeltTypeEnum.pfelt4);
                _pfieldList5 = jobbService.ListPfelt(PfeltTypeEnum.pfelt5);

                // Oppsettsliste, og Lister med koder
                _applicationSetup = oppsettService.ListApplicationSetup();
                _projectSetup = oppsettService.ListProjectSetup();
                _departmentListWithAlfa = enhetService.ListDepartment(); // Avdelingslisten tilpasset import
                _jobliste = jobbService.ListJobber(JobbStatusEnum.Alle, false);
                _kategoriListeGrunndata = grunndataService.ListKategorier(KategoriTypeEnum.Alle);
                _overTimeCodeList = grunndataService.ListKoder(KodeTypeEnum.Overtidskode); // Overtime code list
                _absenceCodeList = grunndataService.ListKoder(KodeTypeEnum.Fravaerskode);
                _stillingsKategoriList = enhetService.ListStillingKategori();
            }
            catch (Exception exception)
            {
                // Failures are only logged. Every list after the one that failed keeps its earlier
                // value, which may be null.
                Logingformat("", " Error occured while Import ",TraceLogManager.LoggingLevelsEnum.ERROR,false,false); // Internal Only
                Log.TraceCatch(exception);
            }
            Log.TraceExit();
        }

        /// <summary>
        /// Imports project results into a specified employee's daily result. 
        /// This is a specific domain restricted result import method as 
        /// allowed by WinTID.
        /// </summary>
        /// <remarks>A project result is normally defined as the result generated by an employee while working on a job
        /// that has a payment model that gives jobs/projects/or departments the possibility to keep a percentage of
        /// the hours of the job or department that an employee is assigned to.
        /// FYI: payment model is the "wagetype table" of the job.
        /// </remarks>
        /// <param name="employeeId">Employee number.</param>
        /// <param name="date">Date of the daily result.</param>
        /// <param name="jobId">Job number or project number.</param>
        /// <param name="categoryId">Wagecode or category id.</param>
        /// <param name="result">The hours that must to be saved on this daily result.</param>
        public void ImportProjectResult(long employeeId, DateTime date, long jobId, int categoryId, decimal result)
        {
            ImportProjectResult(employeeId, date, jobId, categoryId, result, null);
        }

        /// <summary>
        /// Imports project results into a specified employee's daily result. 
        /// This is a specific domain restricted result import method as 
        /// allowed by WinTID.
        /// </summary>
        /// <remarks>A project result is normally defined as the result generated by an employee while working on a job
        /// that has a payment model that gives jobs/projects/or departments the possibility to keep a percentage of
        /// the hours of the job or department that an employee is assigned to.
        /// FYI: payment model is the "wagetype table" of the job.
        /// </remarks>
        /// <param name="employeeId">Employee number.</param>
        /// <param name="date">Date of the daily result.</param>
        /// <param name="jobId">Job number or project number.</param>
        /// <param name="categoryId">Wagecode or category id.</param>
        /// <param name="result">The hours that must to be saved on this daily result.</param>
        /// <param name="transaction">Injected transaction.</param>
        internal void ImportProjectResult(long employeeId, DateTime date, long jobId, int categoryId, decimal result, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { employeeId, date, jobId, categoryId, result, transaction });

            ValidateParams(employeeId, date, categoryId, result);

            // This uses the injected transaction when one is given. Otherwise it opens a new one,
            // which this method then owns.
            ITransactionHelper t = DataHelper.GetTransactionObject(transaction);

            bool isNew = false;

            try
            {
                // The job is checked first, so an invalid job throws before the daily result is
                // read or written, and an own transaction is still aborted and finalized.
                ValidateJob(jobId, t);

                var dagligResultatListe = new DagligResultatTabellListe();
                DagligResultatTabellCargo dagligResultatCargo = new ResultatKorreksjonSqlDb().HentDagligResultat(employeeId, date, jobId, categoryId, t);
                if (dagligResultatCargo == null)
                {
                    // No existing row for this employee, date, job and category means a new row is
                    // saved instead of an update.
                    isNew = true;
                    dagligResultatCargo = new DagligResultatTabellCargo();
                }
                else
                {
                    // An existing row that is approved or transferred is rejected before any of
                    // its fields are overwritten.
                    ValidateDagligResultatTabellCargo(dagligResultatCargo);
                }

                AnsattDatoCargo ansDatoCargo = new RegistreringService().HentAnsattDato(employeeId, date, t);
                if (ansDatoCargo != null)
                {
                    // A day that is already distributed or approved cannot take new results,
                    // whether the result row is new or existing.
                    if (ansDatoCargo.FordeltFerdig)
                    {
                        LogErrorAndThrow($"The day '{date}' for employee '{employeeId}' is already submitted.");
                    }
                    else if (ansDatoCargo.Godkjent > 0)
                    {
                        LogErrorAndThrow($"The day '{date}' for employee '{employeeId}' is already approved.");
                    }
                }

                dagligResultatCargo.IsNew = isNew;
                dagligResultatCargo.Dato = date;
                dagligResultatCargo.DagligResultatResultat = (double)result;
                // Minutes are derived from the decimal hours by going through a sixtieths string
                // with a comma separator.
                dagligResultatCargo.DagligResultatResultatMin =
                    DataHelper.KonverterTidString2IntMinutter(
                        DataHelper.Konverter100Til60delerMedKomma((double)result), ",");
                dagligResultatCargo.KorrigertResultat = (double)result;
                dagligResultatCargo.AnsattNr = employeeId;
                dagligResultatCargo.JobbNr = jobId;
                dagligResultatCargo.KategoriNr = categoryId;
                dagligResultatCargo.FakturaTekst = string.Empty;
                dagligResultatCargo.DagligResultatGodkjent = 0;
                // GetHashCode on an enum returns its underlying integer value, which is the stored
                // code.
                dagligResultatCargo.DagligResultatKommerFra = ResultatRegistreringKommerFraEnum.ResultatFraProsjektFordelingEllerTillegg.GetHashCode();

                // A single row is saved through the list API with key 0.
                dagligResultatListe.Add(0, dagligResultatCargo);

                new ResultatKorreksjonsService().LagreDagligResultater(dagligResultatListe, t);
            }
            catch (Exception ex)
            {
                // Keep the log trace.
                Log.TraceCatch(ex);

                // The transaction is aborted only when this method created it. An injected
                // transaction belongs to the caller, who decides whether to abort or commit it.
                if (transaction == null)
                {
                    t.Abort();
                }

                throw;
            }
            finally
            {
                // The transaction is finalized only when this method created it. This also runs
                // after an abort, so an own transaction is always closed.
                if (transaction == null)
                {
                    t.FinalizeTransaction();
                }
            }

            Log.TraceExit();
        }

        private static void ValidateParams(long employeeId, DateTime date, int categoryId, decimal result)
        {
            if (employeeId <= 0)
            {
                throw new ValidationException("employeeId must be greater than zero");
            }

            // Today and future dates are rejected. Only days that are already over can receive a
            // project result.
            if (date >= DateTime.Today)
            {
                throw new ValidationException("date should be less than today's date");
            }

            if (categoryId <= 0)
            {
                throw new ValidationException("categoryId must be greater than zero");
            }

            if (result <= 0)
            {
                throw new ValidationException("result must be greater than zero");
            }
        }

        private void ValidateJob(long jobId, ITransactionHelper t)
        {
            var job = new JobbService().HentJobb(jobId, t);

            var jobStatus = job.Status;

            // Expired, stopped, totally finished and finished jobs cannot receive results. Any
            // other status (planned, working) is accepted.
            if (jobStatus == JobbStatusEnum.Utgaatt.GetHashCode()
              || jobStatus == JobbStatusEnum.Stoppet.GetHashCode()
              || jobStatus == JobbStatusEnum.TotaltFerdige.GetHashCode()
              || jobStatus == JobbStatusEnum.Ferdig.GetHashCode())
            {
                LogErrorAndThrow("The job number - '" + jobId.ToString(CultureInfo.InvariantCulture) + "' has invalid Job status - '" + jobStatus.ToString(CultureInfo.InvariantCulture) + "'.");
            }
        }

        private void LogErrorAndThrow(string error)
        {
            Logingformat(string.Empty, error, TraceLogManager.LoggingLevelsEnum.ERROR, false, false); // Internal Only
            // Every validation failure is written to the internal log before ValidationException
            // reaches the caller.
            throw new ValidationException(error);
        }

        private void ValidateDagligResultatTabellCargo(DagligResultatTabellCargo dagligResultatTabellCargo)
        {
            if (dagligResultatTabellCargo.DagligResultatGodkjent > 0)
            {
                LogErrorAndThrow($"The day '{dagligResultatTabellCargo.Dato}' for employee '{dagligResultatTabellCargo.AnsattNr}' is already approved.");
            }

            if (dagligResultatTabellCargo.DagligResultatOverfort == 1)
            {
                LogErrorAndThrow($"The day '{dagligResultatTabellCargo.Dato}' for employee '{dagligResultatTabellCargo.AnsattNr}' is already transferred.");
            }
        }

        private void DoModernImport(int importType, string pickupFolder, string backupFolder, string searchPattern, bool importFileBackupAndClean)
        {
            FileInfo[] impFileInfo = GetFilesByPatternCaseInsensitive(pickupFolder, searchPattern);

            // Files are imported oldest first by creation time, so a later file in the pickup
            // folder is applied after an earlier one and can override its values.
            Array.Sort(impFileInfo, (a, b) => a.CreationTime.CompareTo(b.CreationTime));

            var allImportErrors = new List<string>();

            //LOOP---START:-Reading each file one by one
            foreach (FileInfo impfile in impFileInfo)
            {
                Logingformat("Importing file", "Filename:" + impfile.Name,TraceLogManager.LoggingLevelsEnum.DEBUG,false,false); //Internal Only

                try
                {
                    switch (importType)
                    {
                        case 1: //Employee
                            DoEmployeeImportModern(pickupFolder, backupFolder, importFileBackupAndClean, impfile);
                            break;
                        case 5: //Job
                            DoJobImportModern(pickupFolder, backupFolder, importFileBackupAndClean, impfile, allImportErrors);
                            break;
                        default:
                            // Only employee (1) and job (5) imports are handled here. Any other
                            // type throws for each file, and that file is moved as failed.
                            throw new WinTidApplicationException($"The new import system does not yet support import of type {importType}");
                    }
                }
                catch (Exception e)
                {
                    Log.TraceCatch("Import failed.", e);
                    string error = "File import had errors with " + impfile.Name + " - nothing imported and file in failed imports directory";
                    Logingformat("File import had errors - " + e.Message, error, TraceLogManager.LoggingLevelsEnum.ERROR, false, false); // Internal Only
                    if (importFileBackupAndClean)
                    {
                        // A file that throws is moved with success set to false, so a
                        // half-processed file does not stay in the pickup folder and get imported
                        // again on the next run.
                        ImportFileCleanUp(pickupFolder, backupFolder, false, impfile);
                    }
                }
            }
            // This check runs only after every file has been tried, so one bad file does not stop
            // the files after it. Only the job import adds to this list. Employee import errors
            // only decide which folder the file is moved to.
            if (allImportErrors.Any())
            {
                // This was the old behaviour - if any of the import files had any errors - throw an exception at the end of the import
                throw new WinTidApplicationException(Calmeria.Resources.WinTid.ImportFailures + ": " + string.Join(Environment.NewLine, allImportErrors));
            }
        }

        private void DoEmployeeImportModern(string pickupFolder, string backupFolder, bool importFileBackupAndClean, FileInfo importFile)
        {
            Logingformat("", "Import type: Employee import.", TraceLogManager.LoggingLevelsEnum.DEBUG, false, false);  //Internal Only
            bool HasErrors;
            var employeeService = new EmployeeService();

            var employeeImport = new EmployeeImport(employeeService, new PersonService(), new EnhetService(), new FirmaService(),
                new WageTypeService(), new StillingsKategoriService(),
                employeeService.ListEmployees(),
                new EmployeeImportFilter(EmployeeImportFilter.Default.EmployeeCriteria, EmployeeImportFilter.Default.PositionCriteria, true),
                EmployeeImportHelper.GetSupportData(null),
                PositionShrinkOptions.Keep);

            // The parser is disposed before the file is moved, so its handle on the file is
            // released first.
            using (IParser parser = GetFileImportParser(importFile, employeeImport.GetDatarootNodeName()))
            {
                var importManager = new ImportManager<EmployeeImportEntry>(parser, employeeImport);

                importManager.DoImport();

                HasErrors = importManager.HasErrors;
            }

            if (importFileBackupAndClean)
            {
                // Without errors the file is moved with success status. With any record error it
                // is moved as failed.
                ImportFileCleanUp(pickupFolder, backupFolder, !HasErrors, importFile);
            }
        }

        /// <summary>
        /// Reads the employee records of one XML file of the older import run through the employee
        /// import, as DoEmployeeImportModern does, and tells whether every record was imported.
        /// Moving the file is left to the caller.
        /// </summary>
        private bool ParseEmployeeXml(FileInfo file, string userDoingImport)
        {
            Log.TraceEntry(file, userDoingImport);
            var employeeService = new EmployeeService();

            var employeeImport = new EmployeeImport(employeeService, new PersonService(), new EnhetService(), new FirmaService(),
                new WageTypeService(), new StillingsKategoriService(),
                employeeService.ListEmployees(),
                new EmployeeImportFilter(EmployeeImportFilter.Default.EmployeeCriteria, EmployeeImportFilter.Default.PositionCriteria, true),
                EmployeeImportHelper.GetSupportData(null),
                PositionShrinkOptions.Keep);

            using (IParser parser = GetFileImportParser(file, employeeImport.GetDatarootNodeName()))
            {
                var importManager = new ImportManager<EmployeeImportEntry>(parser, employeeImport);
                importManager.DoImport();
                Log.TraceExit(!importManager.HasErrors);
                return !importManager.HasErrors;
            }
        }

        private void DoJobImportModern(string pickupFolder, string backupFolder, bool importFileBackupAndClean, FileInfo importFile, List<string> allImportErrors)
        {
            Logingformat("", "Import type: Job import.", TraceLogManager.LoggingLevelsEnum.DEBUG, false, false); //Internal Only
            bool HasErrors;

            JobbService jobService = new JobbService();

            // This passes every job with argument 0 as the existing jobs the import compares
            // against.
            var jobImport = new JobImport(jobService, jobService.ListAllJobs(0).Select(x => x), JobImportHelper.GetSupportData(),
                "");

            using (IParser parser = GetFileImportParser(importFile, jobImport.GetDatarootNodeName()))
            {
                var importManager = new ImportManager<JobImportEntry>(parser, jobImport);

                importManager.DoImport();

                if (!importManager.HasErrors)
                {
                    Logingformat("", $"Import completed without errors. {importManager.Total} records imported.", TraceLogManager.LoggingLevelsEnum.INFO, false, false);  //Internal Only
                }
                else
                {
                    // Each error shows the inner exception message when there is one, and then the
                    // raw input values of the record if they are available.
                    string errorMessages = string.Join(Environment.NewLine, importManager.Exceptions.Select(x => "Message: " + (x.InnerException != null ? x.InnerException.Message : x.Message)
                    + (x.InputImportEntry != null ? ", Data: [" + string.Join(", ", ((IDictionary<string, object>)x.InputImportEntry).Values) + "]" : string.Empty)));
                    allImportErrors.Add("Import failed for " + importFile.Name + ": " + errorMessages);

                    // The success count is the total minus the errors, because records with errors
                    // are skipped while the others are still imported.
                    Logingformat("File import had errors", $"{importManager.Total - importManager.ErrorCount} records successfully imported. {importManager.ErrorCount} " +
                    $"records skipped due to errors. Total number of records: {importManager.Total} " +
                    $" Errorlog contains error details. " + "Up to the 10 first error Messages:" + Environment.NewLine + errorMessages, TraceLogManager.LoggingLevelsEnum.ERROR, false, false);
                    // Internal Only
                }

                HasErrors = importManager.HasErrors;

            }

            if (importFileBackupAndClean)
            {
                ImportFileCleanUp(pickupFolder, backupFolder, !HasErrors, importFile);
            }
        }

        private IParser GetFileImportParser(FileInfo importFile, string xmlDataRootName)
        {
            IParser parser;
            // Upper-casing makes the extension match case-insensitive, so ".xml" and ".Xml" both
            // choose the XML parser.
            switch (importFile.Extension.ToUpper())
            {
                case ".XML":
                    parser = new XmlFileParser(importFile.FullName, xmlDataRootName);
                    break;
                case ".CSV":
                    // The CSV parser gets no root name. The data root node name only applies to
                    // XML files.
                    parser = new CsvFileParser(importFile.FullName, null);
                    break;
                default:
                    // Any extension other than XML or CSV throws. The caller catches this and
                    // moves the file with failure status.
                    throw new WinTidApplicationException($"Unsupported file type: " + importFile.Extension + ", " + importFile.FullName);
            }

            return parser;
        }

        /// <summary>
        /// Import method - Imports a single file, taking the pickup folder from the file path, and sends ImportType
        /// </summary>
        public void ImportFile(int importType, string backupFolder, string importFilePath, bool importFileBackupAndClean, string userDoingImport)
        {
            Log.TraceEntry(new object[] { importType, backupFolder, importFilePath, userDoingImport });

            string fileName = Path.GetFileName(importFilePath);
            // Path.GetDirectoryName returns null for a root path. An empty string is used instead.
            string pickupFolder = Path.GetDirectoryName(importFilePath) ?? string.Empty;
            // A trailing separator is added unless one is already there, whichever separator style
            // it is.
            if (!string.IsNullOrEmpty(pickupFolder) && !pickupFolder.EndsWith(Path.DirectorySeparatorChar.ToString()) && !pickupFolder.EndsWith(Path.AltDirectorySeparatorChar.ToString()))
            {
                pickupFolder = pickupFolder + Path.DirectorySeparatorChar;
            }

            Logingformat("", "Import Started",TraceLogManager.LoggingLevelsEnum.INFO,false,false);  //Internal Only

            //Now call main import
            DoImport(importType, pickupFolder, backupFolder, fileName, importFileBackupAndClean, userDoingImport);

            Logingformat("", "Import Ended",TraceLogManager.LoggingLevelsEnum.INFO,false,false);  //Internal Only

            Log.TraceExit();
        }

        /// <summary>
        /// Imports the files of the pickup folder given by the import type configuration,
        /// and deletes old files in the backup folder when the configuration allows it.
        /// </summary>
        /// <param name="importTypeConfiguration">Configuration of the import type.</param>
        public void DoImport(ImportTypeConfigurationCargo importTypeConfiguration)
        {
            Log.TraceEntry(new object[] { importTypeConfiguration });

            //DaysOld: Number of days from creation time, which will be used as criteria for
            //comparision while deleting old files from backupfolder.

            try
            {
                // A null search pattern and the fixed user "wtweb" are passed. Files are always
                // backed up and cleaned in this path.
                DoImport(importTypeConfiguration.ImportTypeID, importTypeConfiguration.PickupFolder, importTypeConfiguration.BackupFolder, null, true, "wtweb");

                if (importTypeConfiguration.CanDeleteOldFiles)
                {
                    // Old backups are deleted only after the import itself returns without
                    // throwing.
                    DeleteOldFilesinBackupFolder(importTypeConfiguration.BackupFolder, _searchPattern, importTypeConfiguration.DaysOld);
                }
            }
            catch (Exception ex)
            {
                Logingformat("", " Error occured while Import ",TraceLogManager.LoggingLevelsEnum.ERROR,false,false);  // Internal Only
                Log.TraceCatch(ex);
            }

            Log.TraceExit();
        }

        /// <param name="recordNumber">Id of which record the method run on </param>
        /// <param name="positionId">Position no.</param>
        /// <param name="previousDate">Prior date as datetime data type.</param>
        /// <param name="categoryNr">categoryNr no.</param>
        /// <returns></returns>
        private double GetPriorDayBalance(int recordNumber, long positionId, DateTime previousDate, int categoryNr)
        {
            Log.TraceEntry(new object[] { recordNumber, positionId, previousDate, categoryNr });
            Double priorDayBalance = 0;
            var registrationService = new RegistreringService();
            ResultatKorreksjonsService resultatKorreksjonsService = new ResultatKorreksjonsService();
            bool checkPreviousDate = true;

            try
            {
                //Check if the previous date balance is calculated or not.
                AnsattDatoCargo positionDateCargo = registrationService.HentAnsattDato(positionId, previousDate);

                if (positionDateCargo != null)
                {
                    // A BerKode of 0 is logged below as "not calculated". In that case the prior
                    // balance stays 0.
                    if (positionDateCargo.BerKode == 0)
                    {
                        checkPreviousDate = false;
                    }
                }
                else
                {
                    // When no record exists for the previous day, the prior balance also falls
                    // back to 0.
                    checkPreviousDate = false;
                }


                if (checkPreviousDate)
                {
                    DagligResultatTabellListe dagligResultatCargoList;
                    dagligResultatCargoList = resultatKorreksjonsService.ListDagligResultater(positionId, previousDate);

                    int positionsCount = dagligResultatCargoList.Count;

                    //Look at all the categories for the employee on this day. 
                    bool categoryFound = true;
                    // The list is indexed from 1. The loop stops at the first entry with the
                    // matching category, so if there are duplicates, the earliest one wins.
                    for (int i = 1; categoryFound && i <= positionsCount; i++)
                    {
                        DagligResultatTabellCargo dagligResultatCargo = dagligResultatCargoList[i];

                        if (dagligResultatCargo.KategoriNr == categoryNr)
                        {
                            priorDayBalance = dagligResultatCargo.DagligResultatKorreksjon;
                            categoryFound = false;
                        }
                    }

                }
                else
                {
                    Logingformat("", $"The previous day with date - {previousDate} is not calculated.",TraceLogManager.LoggingLevelsEnum.INFO,false,false);    // Internal Only
                    // With no calculated prior day, the whole file value becomes the correction,
                    // because 0 is subtracted from it.
                    priorDayBalance = 0;
                }

            }
            catch (Exception ex)
            {
                // Errors are logged and rethrown, so an unread balance is not taken as 0.
                Logingformat("", " Error occured while Balance Import ",TraceLogManager.LoggingLevelsEnum.ERROR,false,false); // Internal Only
                Log.TraceCatch(ex);
                throw;
            }
            Log.TraceExit(priorDayBalance);
            return priorDayBalance;
        }

        /// <param name="recordNumber">Id of which record the method run on </param>
        /// <param name="positionId">Position no.</param>
        /// <param name="balanceImportDate">Balance import date as datetime data type.</param>
        /// <param name="categoryNr">categoryNr no.</param>
        /// <param name="priorDayBalance">Prior date Balance.</param>
        /// <param name="balanceFromXml">Balance value from the import file.</param>
        /// <param name="correctionType">Type of correction balance or adjustment.</param>
        /// <returns></returns>
        private bool UpdateImportedBalance(int recordNumber,
                                           long positionId,
                                           DateTime balanceImportDate,
                                           int categoryNr,
                                           double priorDayBalance, double balanceFromXml,
                                           KorreksjonTypeEnum correctionType)
        {
            Log.TraceEntry(new object[] { positionId, balanceImportDate, categoryNr, priorDayBalance });
            ResultatKorreksjonsService resultatKorreksjonsService = new ResultatKorreksjonsService();
            bool rc = false;


            try
            {
                ResultatKorreksjonListe resultatKorreksjonsListe = resultatKorreksjonsService.ListResultCorrections(positionId, balanceImportDate);

                ResultatkorreksjonCargo resultatKorreksjonCargo = resultatKorreksjonsListe.Values.FirstOrDefault(correction => correction.KategoriNr == categoryNr);

                //If its new result correction.
                if (resultatKorreksjonCargo == null)
                {
                    ResultatkorreksjonCargo resultatkorreksjonNyCargo = new ResultatkorreksjonCargo(positionId,
                                                                                                    balanceImportDate,
                                                                                                    0,
                                                                                                    categoryNr,
                                                                                                    balanceFromXml - priorDayBalance,
                                                                                                    "From Balance Import",
                                                                                                    (int)correctionType,
                                                                                                    "innles", DataHelper.DateTime2dbDateTimeFormat(DateTime.Now));

                    // The new entry gets key Count + 1, which keeps the keys numbered from 1 with
                    // no gaps, as the lists read in GetPriorDayBalance are.
                    resultatKorreksjonsListe.Add(resultatKorreksjonsListe.Count + 1, resultatkorreksjonNyCargo);

                    resultatKorreksjonsService.SaveResultCorrection(resultatKorreksjonsListe, positionId, balanceImportDate);
                }
                //If adjustment just update the result correction.
                else if (correctionType == KorreksjonTypeEnum.SettResultaterTilVerdi && resultatKorreksjonCargo.Korreksjonsverdi != balanceFromXml)
                {
                    resultatKorreksjonCargo.Korreksjonsverdi = balanceFromXml;

                    resultatKorreksjonsService.SaveResultCorrection(resultatKorreksjonsListe, positionId, balanceImportDate);
                }
                //If the result correction already exists dont update and record the record as error row.
                else
                {
                    Logingformat("", $"The result correction already exists for the employee {positionId} for the date {balanceImportDate} and for the category ID {categoryNr}. Hence the record number {recordNumber} is rejected for import.",TraceLogManager.LoggingLevelsEnum.INFO,false,false);    // Internal Only
                    // rc set to true marks the record as rejected. The method returns !rc, so a
                    // true result means the correction was saved.
                    rc = true;
                }

            }
            catch (Exception ex)
            {
                // Exceptions are logged and turned into a rejected record instead of being
                // rethrown, so the import can go on with the next record.
                rc = true;
                Logingformat("", " Error occured while Balance Import ",TraceLogManager.LoggingLevelsEnum.ERROR,false,false);  // Internal Only
                Log.TraceCatch(ex);
            }
            Log.TraceExit(!rc);
            return !rc;

        }

        /// <param name="recordNumber">Id of which record the method run on </param>
        /// <param name="positionId">Position no.</param>
        /// <param name="balanceImportDate">Balance import date as datetime data type.</param>
        /// <param name="categoryNr">categoryNr no.</param>
        /// <param name="priorDayBalance">Prior date Balance.</param>
        /// <param name="balanceFromXml">Balance value from the import file.</param>
        /// <param name="correctionType">Type of correction balance or adjustment.</param>
        /// <returns></returns>
        private bool UpdateImportedBalancePositionInResultCorrection(int recordNumber,
                                           long positionId,
                                           DateTime balanceImportDate,
                                           int categoryNr,
                                           double priorDayBalance, double balanceFromXml,
                                           KorreksjonTypeEnum correctionType)
        {
            Log.TraceEntry(new object[] { positionId, balanceImportDate, categoryNr, priorDayBalance });
            ResultatKorreksjonsService resultatKorreksjonsService = new ResultatKorreksjonsService();
            bool rc = false;


            try
            {
                List<ResultatkorreksjonCargo> resultatKorreksjonsListe = resultatKorreksjonsService.ListInResultOnPositions(positionId);

                ResultatkorreksjonCargo resultatKorreksjonCargo = resultatKorreksjonsListe.FirstOrDefault(correction => correction.KategoriNr == categoryNr);

                //If its new result correction.
                if (resultatKorreksjonCargo == null)
                {
                    ResultatkorreksjonCargo resultatkorreksjonNyCargo = new ResultatkorreksjonCargo(positionId,
                                                                                                    balanceImportDate,
                                                                                                    0,
                                                                                                    categoryNr,
                                                                                                    balanceFromXml - priorDayBalance,
                                                                                                    "From Balance Import",
                                                                                                    (int)correctionType,
                                                                                                    "innles", DataHelper.DateTime2dbDateTimeFormat(DateTime.Now));

                    // The new correction is appended to the full list for the position, and the
                    // whole list is passed on for the update.
                    resultatKorreksjonsListe.Add(resultatkorreksjonNyCargo);

                    ResultatKorreksjonListe myListe = ResultatKorreksjonListe.FromEntries(resultatKorreksjonsListe);
                    resultatKorreksjonsService.UpdatePositionInResultCorrection(myListe);
                }
                //If adjustment just update the result correction.
                else if (correctionType == KorreksjonTypeEnum.SettResultaterTilVerdi && resultatKorreksjonCargo.Korreksjonsverdi != balanceFromXml)
                {
                    resultatKorreksjonCargo.Korreksjonsverdi = balanceFromXml;

                    ResultatKorreksjonListe myListe = ResultatKorreksjonListe.FromEntries(resultatKorreksjonsListe);
                    resultatKorreksjonsService.UpdatePositionInResultCorrection(myListe);
                }
                //If the result correction already exists dont update and record the record as error row.
                else
                {
                    Logingformat("", $"The result correction already exists for the employee {positionId} for the date {balanceImportDate} and for the category ID {categoryNr}. Hence the record number {recordNumber} is rejected for import.",TraceLogManager.LoggingLevelsEnum.INFO,false,false);    // Internal Only
                    rc = true;
                }

            }
            catch (Exception ex)
            {
                rc = true;
                Logingformat("", " Error occured while Balance Import ",TraceLogManager.LoggingLevelsEnum.ERROR,false,false); // Internal Only
                Log.TraceCatch(ex);
            }
            Log.TraceExit(rc);
            return !rc;

        }

        private bool ValidatePfieldImportHeaderXml(XmlDocument xmldata, string fileName)
        {
            XmlNodeList xmlHeader = xmldata.GetElementsByTagName("Header");
            // When there is no Header element or no Type child, this initial value is returned
            // unchanged. Only the first Header is read, and if it has several Type nodes, the last
            // one decides.
            bool error = true;

            if (xmlHeader.Count > 0)
            {
                foreach (XmlNode node in xmlHeader[0])
                {
                    if (node.Name == "Type")
                    {
                        error = ValidateHeaderType(node.InnerText, "Pfelt Import", fileName);
                    }
                }
            }

            return error;
        }

    }
}
