/*
 * Loads, saves, deletes and validates export setups, and turns export records into rows of
 * formatted strings for each output format. Public methods call internal overloads that take an
 * optional ITransactionHelper, so SaveExportSetupWithRelations can save the setup row and its
 * filter, header, sorting and format rows in one transaction. The row builders pick the field list
 * that matches the setup's format, handle a few field ids such as row number and sequence
 * themselves, and pass every other field to ExportService. ValidateExportConfiguration runs the
 * name, file name, path and API checks first. It then rebuilds the field list for the setup's
 * export family and runs the row validators, which set mandatory-field flags that
 * BuildMandatoryList resets before each run.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Dynamic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using Microsoft.Practices.EnterpriseLibrary.Validation;
using SupportLibrary;
using SupportLibrary.ApplikasjonsInnstillinger;
using SupportLibrary.Data;
using SupportLibrary.Exceptions;
using SupportLibrary.Logging;
using SupportLibrary.SupportLib;
using Calmeria.Cargo;
using Calmeria.Cargo.Felles;
using Calmeria.Cargo.Integration;
using Calmeria.Cargo.Integration.Export;
using Calmeria.Cargo.Jobb;
using Calmeria.Cargo.Sikkerhet;
using Calmeria.DataAccess.Integration;
using Calmeria.Resources;
using Calmeria.Service.Ansatt;
using Calmeria.Service.Config;
using Calmeria.Service.Grunndata;
using Calmeria.Service.Jobb;

namespace Calmeria.Service.Integration.Export
{
    /// <summary>
    /// This service is stateful: validation and the field-list methods fill instance lists and
    /// flags. One instance should not be used by two operations at the same time.
    /// </summary>
    public class ExportSetupService : AbstractService
    {
        /// <summary>
        /// The logger is static, so every instance writes to the same trace log. The methods below
        /// use it to record entry, exit and any exception caught before it is rethrown.
        /// </summary>
        private static readonly ITraceLog Log = LogHelper.GetTraceLogger(typeof(ExportSetupService));

        /// <summary>
        /// The setup rows and their child rows are read and written through this data-access
        /// object. Each call passes the transaction helper that the calling method got from
        /// DataHelper.
        /// </summary>
        private readonly ExportSetupSqlDb _exportSetupSqlDb = new ExportSetupSqlDb();
        /// <summary>
        /// This service is used in one place only: to empty the selection values of scheduled
        /// exports when an update asks for that. It is given the save's transaction helper, so the
        /// clearing commits or rolls back with the setup update.
        /// </summary>
        private readonly ExportTypeConfigurationService _exportTypeConfigurationService = new ExportTypeConfigurationService();
        /// <summary>
        /// The row builders below call this service for field formatting. This class decides which
        /// field list to walk and handles the row number, fixed value, transaction counter and
        /// automatic sequence ids itself where it chooses to.
        /// </summary>
        private readonly ExportService _exportService = new ExportService();
        /// <summary>
        /// This service reads the system value that holds the export path prefix.
        /// GetExportPathPrefix passes it the transaction from the wrapper.
        /// </summary>
        private readonly GrunndataService _grunndataService = new GrunndataService();

        /// <summary>
        /// This flag is set by ValidateExportConfiguration and decides whether format error
        /// messages list the accepted formats.
        /// </summary>
        private bool useValidFormats;

        /// <summary>
        /// The line separator used inside validation messages. It is replaced on each
        /// ValidateExportConfiguration call.
        /// </summary>
        private string localNewLineCharacter = "<br/>";
        /// <summary>
        /// This key is not a resource string. All five cost center level fields share it in the
        /// mandatory-field dictionary.
        /// </summary>
        private const string CostCenterLevel = "CostCenterLevel";

        /// <summary>
        /// These hold the field ids offered by the last generated list, for each export family.
        /// Each Generate method clears and rebuilds its own list.
        /// </summary>
        private readonly List<int> _variousFields = new List<int>();
        private readonly List<int> _absenceFields = new List<int>();
        private readonly List<int> _schemaFields = new List<int>();

        /// <summary>
        /// These map field id to header text for the last generated list of each family. The
        /// Generate methods remove the ids of the field and node enums they use before adding, so a
        /// regenerated list does not keep the options of an earlier call.
        /// </summary>
        private readonly IdOgStrengListe _schemaFieldList = new IdOgStrengListe();
        private readonly IdOgStrengListe _absenceFieldList = new IdOgStrengListe();
        private readonly IdOgStrengListe _variousFieldList = new IdOgStrengListe();

        /// <summary>
        /// These record which mandatory fields were seen during one validation run.
        /// BuildMandatoryList resets them.
        /// </summary>
        private readonly Dictionary<string, bool> _variousMandatoryFields = new Dictionary<string, bool>();
        /// <summary>
        /// The keys are translated resource texts plus the CostCenterLevel constant. Every value
        /// starts as false and becomes true once a row with matching header text has been seen.
        /// </summary>
        private readonly Dictionary<string, bool> _absenceMandatoryFields = new Dictionary<string, bool>();

        /// <summary>
        /// These hold the accepted formats from IntegrationFormatsConstants. The validators compare
        /// a user's format with the trimmed list entries. Only the text of _substringFormat up to
        /// and including its first "(" is ever compared.
        /// </summary>
        private readonly string _substringFormat = IntegrationFormatsConstants.SubStringFormat;
        private readonly List<string> _dateFormats = IntegrationFormatsConstants.DateFormatList;
        private readonly List<string> _timeFormats = IntegrationFormatsConstants.TimeFormatList;
        /// <summary>
        /// The hour list is used both for result fields and for the work-hour fields, and it is the
        /// list named in the hour error messages.
        /// </summary>
        private readonly List<string> _resultNrFormats = IntegrationFormatsConstants.HourFormatList;
        private readonly List<string> _percentageFormats = IntegrationFormatsConstants.PercentageFormatList;


        /// <summary>
        /// The constructor only traces. All services and lists are created by the field
        /// initializers, so each new instance starts with empty field lists and mandatory flags.
        /// </summary>
        public ExportSetupService()
        {
            Log.TraceEntry();
            Log.TraceExit();
        }

        /// <summary>
        /// Public overloads such as this one pass a null transaction. The internal overload then
        /// opens its own transaction and finalizes it before returning.
        /// </summary>
        public ExportSetupCargo GetExportSetup(int exportSetupId)
        {
            return this.GetExportSetup(exportSetupId, null);
        }

        /// <summary>
        /// This is the pattern for the internal overloads that take an ITransactionHelper: null
        /// means the method owns and closes its own transaction; otherwise it joins the caller's.
        /// </summary>
        internal ExportSetupCargo GetExportSetup(int exportSetupId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { exportSetupId, transaction});

            // GetTransactionObject either wraps the caller's transaction or opens a new one. Abort
            // and FinalizeTransaction run only when transaction is null, so a caller's transaction
            // is left for the caller to commit or abort.
            var transactionHelper = DataHelper.GetTransactionObject(transaction);
            // The result is declared outside the try block, so it can be traced and returned after
            // the finally block has run.
            ExportSetupCargo retStp;

            try
            {
                retStp = _exportSetupSqlDb.GetExportSetup(exportSetupId, transactionHelper);
            }
            catch (Exception e)
            {
                Log.TraceCatch(e);
                if (transaction == null)
                {
                    // When this call owns the transaction, Abort runs in the catch before
                    // FinalizeTransaction runs in finally. A failed read therefore aborts its own
                    // transaction before the transaction is finalized.
                    transactionHelper.Abort();
                }
                // A bare throw keeps the original stack trace, so callers see where in the data
                // layer the failure happened.
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    transactionHelper.FinalizeTransaction();
                }
            }

            Log.TraceExit(retStp);

            return retStp;
        }

        /// <summary>
        /// This loads the setup row together with its filter, header, sorting and format rows, all
        /// in one owned transaction. GetExportSetup returns only the setup row.
        /// </summary>
        public ExportSetupCargo GetExportSetupWithRelations(int setupId)
        {
            return this.GetExportSetupWithRelations(setupId, null);
        }

        internal ExportSetupCargo GetExportSetupWithRelations(int setupId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { setupId, transaction });
            ITransactionHelper transactionHelper = DataHelper.GetTransactionObject(transaction);
            ExportSetupCargo retStp;
            try
            {
                // The setup row is read first, because its FormatEnum decides which child rows are
                // read further down.
                retStp = _exportSetupSqlDb.GetExportSetup(setupId, transactionHelper);
                // The filter, header and sorting rows are read for every format before the switch.
                // A setup of any format therefore comes back with these three collections set from
                // the database.
                retStp.PfieldFilter = _exportSetupSqlDb.GetExportSetupPfieldFilter(setupId, transactionHelper);
                retStp.SetupHeaderFormat = _exportSetupSqlDb.GetExportHeaderSetup(setupId, transactionHelper);
                retStp.SetupSorting = _exportSetupSqlDb.GetExportSetupSorting(setupId, transactionHelper);

                // Only the rows belonging to the setup's format are loaded. The other format lists
                // on the cargo keep whatever the database layer set them to.
                switch (retStp.FormatEnum)
                {
                    case ExportSetupFormatEnum.XML:
                        retStp.SetupXmlFormat = _exportSetupSqlDb.GetExportSetupXmlFormat(setupId, transactionHelper);
                        break;
                    // Delimited and fixed-length setups share one table of field rows, so both
                    // load through GetExportSetupFormat. Only their output handling differs.
                    case ExportSetupFormatEnum.Separated:
                    case ExportSetupFormatEnum.FixedLength:
                        retStp.SetupFormat = _exportSetupSqlDb.GetExportSetupFormat(setupId, transactionHelper);
                        break;
                    // The table format has no stored field rows. An empty list is supplied so
                    // that callers can iterate without a null check.
                    case ExportSetupFormatEnum.Table:
                        retStp.SetupFormat = new RelationCargoList<ExportSetupFormatCargo>();
                        break;
                    case ExportSetupFormatEnum.Json:
                        retStp.SetupJsonFormat = _exportSetupSqlDb.GetExportSetupJsonFormat(setupId, transactionHelper);
                        // Only JSON setups carry an API configuration. For the other formats
                        // ApiConfiguration is not loaded here.
                        retStp.ApiConfiguration = this.GetApiConfigurationForSetup(setupId, transactionHelper);
                        break;
                    default:
                        // An unknown format value is an error here. When this call owns the
                        // transaction, the catch below aborts it and the NotSupportedException
                        // reaches the caller.
                        throw new System.NotSupportedException(string.Format("Setup with id {0} has unknown format type: {1}", setupId, retStp.FormatEnum.ToString()));
                }
            }
            catch (Exception e)
            {
                Log.TraceCatch(e);
                if (transaction == null)
                {
                    transactionHelper.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    transactionHelper.FinalizeTransaction();
                }
            }
            Log.TraceExit(retStp);
            return retStp;
        }

        public PfieldFilter GetExportSetupPfieldFilter(int setupId)
        {
            return this.GetExportSetupPfieldFilter(setupId, null);
        }
        internal PfieldFilter GetExportSetupPfieldFilter(int setupId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { setupId, transaction});
            var transactionHelper = DataHelper.GetTransactionObject(transaction);
            PfieldFilter pfieldFilter = null;

            // This overload has no catch block. On failure, an owned transaction is finalized
            // without Abort being called first.
            try
            {
                pfieldFilter = _exportSetupSqlDb.GetExportSetupPfieldFilter(setupId, transactionHelper);
            }
            finally
            {
                if (transaction == null)
                    transactionHelper.FinalizeTransaction();
            }

            Log.TraceExit(pfieldFilter);

            return pfieldFilter;
        }

        /// <summary>
        /// The public overload selects setups of the given types in its own transaction. The type
        /// filtering itself is done by the data layer.
        /// </summary>
        public ExportSetupListe ListExportSetupOfType(List<ExportTypeEnum> exportTypeList)
        {
            return this.ListExportSetupOfType(exportTypeList, null);
        }

        internal ExportSetupListe ListExportSetupOfType(List<ExportTypeEnum> exportTypeList, ITransactionHelper transaction)
        {
            // The type list is passed on unchanged. This method does not check the list for null
            // or for being empty.
            Log.TraceEntry(new object[] { exportTypeList, transaction });

            var transactionHelper = DataHelper.GetTransactionObject(transaction);
            ExportSetupListe retListe;

            try
            {
                retListe = _exportSetupSqlDb.ListExportSetupOfType(exportTypeList, transactionHelper);
            }
            catch (Exception e)
            {
                Log.TraceCatch(e);
                if (transaction == null)
                {
                    transactionHelper.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    transactionHelper.FinalizeTransaction();
                }
            }

            Log.TraceExit(retListe);

            return retListe;
        }

        /// <summary>
        /// All stored setups are returned through the data layer, in the same owned-or-joined
        /// transaction pattern as the other getters.
        /// </summary>
        public ExportSetupListe ListAllExportSetup()
        {
            return this.ListAllExportSetup(null);
        }

        internal ExportSetupListe ListAllExportSetup(ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { transaction });

            var transactionHelper = DataHelper.GetTransactionObject(transaction);
            ExportSetupListe retListe;
            try
            {
                retListe = _exportSetupSqlDb.ListAllExportSetup(transactionHelper);
            }
            catch (Exception e)
            {
                Log.TraceCatch(e);
                if (transaction == null)
                {
                    transactionHelper.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    transactionHelper.FinalizeTransaction();
                }
            }

            Log.TraceExit(retListe);

            return retListe;
        }

        /// <summary>
        /// This saves only the setup row. The field, header, sorting and API rows are written by
        /// SaveExportSetupWithRelations, which calls the internal overload below inside its own
        /// transaction.
        /// </summary>
        public int SaveExportSetup(ExportSetupCargo exportSetupCargo, bool deleteSchedulerSelection = false)
        {
            return this.SaveExportSetup(exportSetupCargo, deleteSchedulerSelection, null);
        }

        internal int SaveExportSetup(ExportSetupCargo exportSetupCargo, bool deleteSchedulerSelection, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { exportSetupCargo, deleteSchedulerSelection, transaction });

            // Validation runs before the transaction is used, so an invalid setup throws without
            // touching the database.
            ValidateExportSetupAndthrowArgumentExceptionIfValidationFails(exportSetupCargo);

            int retVal;
            var transactionHelper = DataHelper.GetTransactionObject(transaction);

            try
            {
                // The name check passes the setup's own id, so keeping the same name when updating
                // is allowed. A clash with another setup throws ConstraintException and rolls back
                // when this call owns the transaction.
                if (_exportSetupSqlDb.CheckIfSetuptNameIsInUse(exportSetupCargo.SetupId, exportSetupCargo.SetupName, transactionHelper))
                {
                    throw new ConstraintException(string.Format("Export setup with name = {0} already exists. Export Setup with ID = {1} not saved.", exportSetupCargo.SetupName, exportSetupCargo.SetupId));
                }

                // IsNew chooses between an insert and an update. The insert returns the new id,
                // while the update path returns the id already on the cargo, so callers get a
                // usable id back either way.
                if (exportSetupCargo.IsNew)
                {
                    retVal = _exportSetupSqlDb.NewExportSetup(exportSetupCargo, transactionHelper);
                }
                else
                {
                    _exportSetupSqlDb.UpdateExportSetup(exportSetupCargo, transactionHelper);

                    // Scheduler selection values are only emptied on update. A new setup has no
                    // scheduled exports to clear.
                    if (deleteSchedulerSelection)
                    {
                        _exportTypeConfigurationService.EmptySelectionValuesForScheduledExports(exportSetupCargo.SetupId, transactionHelper);
                    }

                    retVal = exportSetupCargo.SetupId;
                }
            }
            catch (Exception e)
            {
                // Here Abort runs before the exception is traced, the reverse of most methods in
                // this class. In both orders the exception is rethrown unchanged.
                if (transaction == null)
                {
                    transactionHelper.Abort();
                }
                Log.TraceCatch(e);
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    transactionHelper.FinalizeTransaction();
                }
            }
            Log.TraceExit(retVal);
            return retVal;
        }

        /// <summary>
        /// Both public overloads give this save its own transaction. The setup row and all of its
        /// child rows are then written inside one unit, so a failure at any step aborts the whole
        /// save.
        /// </summary>
        public int SaveExportSetupWithRelations(ExportSetupCargo exportSetupCargo)
        {
            return this.SaveExportSetupWithRelations(exportSetupCargo, false, null);
        }

        public int SaveExportSetupWithRelations(ExportSetupCargo exportSetupCargo, bool deleteSchedulerSelection)
        {
            return this.SaveExportSetupWithRelations(exportSetupCargo, deleteSchedulerSelection, null);
        }

        internal int SaveExportSetupWithRelations(ExportSetupCargo exportSetupCargo, bool deleteSchedulerSelection, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { exportSetupCargo, deleteSchedulerSelection, transaction });
            ITransactionHelper transactionHelper = DataHelper.GetTransactionObject(transaction);
            int retVal;
            try
            {
                // The inner save joins this transaction, so it neither finalizes nor aborts it.
                // Its validation and name-check exceptions reach the catch below, which aborts
                // here when this call owns the transaction.
                retVal = this.SaveExportSetup(exportSetupCargo, deleteSchedulerSelection, transactionHelper);
                // The id returned by the save is written back, so a new setup gets its generated
                // id before the child rows are saved under it.
                exportSetupCargo.SetupId = retVal;
                // The field filter is replaced only when it has data. A null or empty filter
                // leaves the stored filter rows untouched, unlike the header and sorting, which
                // are always replaced.
                if (exportSetupCargo.PfieldFilter != null && exportSetupCargo.PfieldFilter.HasData())
                {
                    SaveExportSetupPfieldFilter(exportSetupCargo.SetupId, exportSetupCargo.PfieldFilter, transactionHelper);
                }

                // Header and sorting rows are saved for every format, before the format-specific
                // rows.
                this.SaveExportHeaderSetupFormat(exportSetupCargo.SetupHeaderFormat, exportSetupCargo.SetupId, transactionHelper);
                // Both helpers join this transaction. A failure in either one aborts the setup row
                // and filter written above, when this call owns the transaction.
                this.SaveExportSetupSorting(exportSetupCargo.SetupSorting, exportSetupCargo.SetupId, transactionHelper);

                switch (exportSetupCargo.FormatEnum)
                {
                    case ExportSetupFormatEnum.XML:
                        this.SaveExportSetupXmlFormat(exportSetupCargo.SetupXmlFormat, exportSetupCargo.SetupId, transactionHelper);
                        break;
                    case ExportSetupFormatEnum.Json:
                        // retVal is passed here rather than SetupId. They are equal because
                        // SetupId was set from retVal just above.
                        this.SaveApiConfigurationForSetup(exportSetupCargo.ApiConfiguration, retVal, exportSetupCargo.ExportTransferOption, transactionHelper);
                        this.SaveExportSetupJsonFormat(exportSetupCargo.SetupJsonFormat, exportSetupCargo.SetupId, transactionHelper);
                        break;
                    case ExportSetupFormatEnum.Separated:
                    case ExportSetupFormatEnum.FixedLength:
                    // Table setups are saved through the delimited/fixed path. On load they get
                    // an empty list instead of a database read, so any saved table rows are not
                    // read back.
                    case ExportSetupFormatEnum.Table:
                        this.SaveExportSetupFormat(exportSetupCargo.SetupFormat, exportSetupCargo.SetupId, transactionHelper);
                        break;
                    default:
                        // This exception is raised only after the setup row, header and sorting
                        // have been written. When this call owns the transaction, the catch aborts
                        // those writes as well.
                        throw new System.NotSupportedException(string.Format("Setup with id {0} has unknown format type: {1}", exportSetupCargo.SetupId, exportSetupCargo.FormatEnum));
                }
            }
            catch (Exception e)
            {
                Log.TraceCatch(e);
                if (transaction == null)
                {
                    transactionHelper.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    transactionHelper.FinalizeTransaction();
                }
            }

            Log.TraceExit(retVal);

            return retVal;
        }

        /// <summary>
        /// This helper is called only from SaveExportSetupWithRelations, inside that method's
        /// transaction. It therefore has no transaction handling of its own and lets failures reach
        /// the caller's catch.
        /// </summary>
        private void SaveExportSetupPfieldFilter(int exportSetupId, PfieldFilter pfieldFilter, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { exportSetupId, pfieldFilter, transaction });
            // The filter is replaced rather than merged: delete first, then insert.
            _exportSetupSqlDb.DeleteExportSetupPfieldFilter(exportSetupId, transaction);
            _exportSetupSqlDb.InsertExportSetupPfieldFilter(exportSetupId, pfieldFilter, transaction);
        }

        private static void ValidateExportSetupAndthrowArgumentExceptionIfValidationFails(ExportSetupCargo exportSetupCargo)
        {
            // Validation.Validate runs the Enterprise Library validators configured for the
            // cargo's type. The results are enumerated twice: once for the count and once to build
            // the detail lines.
            var validationResults = Validation.Validate(exportSetupCargo);
            var details = new StringBuilder();
            var count = validationResults.Count();

            foreach (var result in validationResults)
            {
                // Each failure becomes one line with its key and message. All the lines end up in
                // the text of the ArgumentException below.
                details.AppendLine(string.Format("Key: {0}, Message: {1}", result.Key, result.Message));
            }

            // The JSON-with-backup check throws ValidationException before the general result is
            // checked, so this rule wins even when other validation errors exist.
            if (exportSetupCargo.FormatEnum == ExportSetupFormatEnum.Json && exportSetupCargo.BackupFileToDb)
            {
                throw new ValidationException("JSON setups dont support file backups");
            }

            // All Enterprise Library validation messages are gathered into one ArgumentException,
            // with the error count taken before the loop.
            if (!validationResults.IsValid)
                throw new ArgumentException(string.Format("Saving export setup with id = {0} failed with {1} validation errors. details:\n{2}", exportSetupCargo.SetupId, count, details));
        }

        /// <summary>
        /// Deletes the setup and all of its child rows. The public overload owns the transaction,
        /// so a refused or failed delete leaves every row in place.
        /// </summary>
        public int DeleteExportSetup(int setupId)
        {
            return this.DeleteExportSetup(setupId, null);
        }

        internal int DeleteExportSetup(int setupId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { setupId, transaction });
            var transactionHelper = DataHelper.GetTransactionObject(transaction);

            int retVal;

            try
            {
                // A new GrunndataService is created here instead of using the _grunndataService
                // field. Both are constructed with no arguments.
                var grunndataService = new GrunndataService();
                // The system value holds the setup id used for the production report. int.Parse
                // throws on a non-numeric stored value, and that exception aborts the delete.
                var productionSetupId = grunndataService.HentWTSystemVerdi(wtSystemNokkelEnum.job_status_export_setup, transactionHelper);

                // A setup referenced by that system value cannot be deleted.
                if (productionSetupId != null && int.Parse(productionSetupId) == setupId)
                {
                    throw new ValidationException("Setup is used in production definition");
                }

                // The child rows are deleted before the setup row itself. The value returned is
                // the result of the final delete only.
                _exportSetupSqlDb.DeleteExportSetupFormat(setupId, transactionHelper);
                _exportSetupSqlDb.DeleteExportSetupXmlFormat(setupId, transactionHelper);
                _exportSetupSqlDb.DeleteExportHeaderSetupFormat(setupId, transactionHelper);
                _exportSetupSqlDb.DeleteExportSetupSorting(setupId, transactionHelper);
                // The API configuration and JSON rows are deleted for every setup, whatever its
                // format. Deleting rows that do not exist is left to the data layer.
                _exportSetupSqlDb.DeleteApiConfigurationForSetup(setupId, transactionHelper);
                _exportSetupSqlDb.DeleteExportSetupJsonFormat(setupId, transactionHelper);
                retVal = _exportSetupSqlDb.DeleteExportSetup(setupId, transactionHelper);
            }
            catch (Exception e)
            {
                if (transaction == null)
                {
                    transactionHelper.Abort();
                }
                Log.TraceCatch(e);
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    transactionHelper.FinalizeTransaction();
                }
            }

            Log.TraceExit(retVal);

            return retVal;
        }

        /// <summary>
        /// This exposes the same name check that the save runs, so a caller can warn about a clash
        /// before attempting to save.
        /// </summary>
        public bool CheckIfSetupNameIsInUse(int setupId, string setupName)
        {
            return this.CheckIfSetupNameIsInUse(setupId, setupName, null);
        }

        internal bool CheckIfSetupNameIsInUse(int setupId, string setupName, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { setupId, setupName, transaction });
            var transactionHelper = DataHelper.GetTransactionObject(transaction);
            bool retVal;

            try
            {
                retVal = _exportSetupSqlDb.CheckIfSetuptNameIsInUse(setupId, setupName, transactionHelper);
            }
            catch (Exception e)
            {
                if (transaction == null)
                {
                    transactionHelper.Abort();
                }
                Log.TraceCatch(e);
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    transactionHelper.FinalizeTransaction();
                }
            }

            Log.TraceExit(retVal);

            return retVal;
        }

        /// <summary>
        /// Reads the file path stored for each setup through the data layer, in its own
        /// transaction.
        /// </summary>
        public List<FilePathCargo> GetExportSetUpFilePaths()
        {
            return this.GetExportSetUpFilePaths(null);
        }

        internal List<FilePathCargo> GetExportSetUpFilePaths(ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { transaction});
            List <FilePathCargo> retVal ;
            var transactionHelper = DataHelper.GetTransactionObject(transaction);

            try
            {
                retVal = _exportSetupSqlDb.GetExportSetUpFilePaths(transactionHelper);
            }
            catch (Exception e)
            {
                Log.TraceCatch("Error while Retrieving export setup file paths", e);
                if (transaction == null)
                {
                    transactionHelper.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    transactionHelper.FinalizeTransaction();
                }
            }

            Log.TraceExit(retVal);
            return retVal;
        }

        public void SaveExportSetupFilePaths(List<Pair<int, string>> filePaths)
        {
            this.SaveExportSetupFilePaths(filePaths, null);
        }

        /// <summary>
        /// Each pair is saved with its own call, in list order, and all calls share one
        /// transaction. When this method owns the transaction, a failure on any pair therefore
        /// aborts the pairs written before it.
        /// </summary>
        internal void SaveExportSetupFilePaths(List<Pair<int, string>> filePaths, ITransactionHelper transaction)
        {
            // Only the transaction is traced here. The paths themselves are not written to the
            // trace log.
            Log.TraceEntry(new object[] { transaction});
            var transactionHelper = DataHelper.GetTransactionObject(transaction);

            try
            {
                // A null list throws inside the try block, so the catch traces it and aborts an
                // owned transaction before rethrowing.
                filePaths.ForEach(filePath =>
                {
                    _exportSetupSqlDb.SaveExportSetupFilePaths(filePath.First, filePath.Second, transactionHelper);
                });
            }
            catch (Exception e)
            {
                Log.TraceCatch("Error while Saving the export setup file paths.", e);
                if (transaction == null)
                {
                    transactionHelper.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    transactionHelper.FinalizeTransaction();
                }
            }

            Log.TraceExit();
        }

        /// <summary>
        /// Lists the departments, firms or wage groups that can be picked as the selection for this
        /// setup. The list can be limited to the items used by the setup's assigned employees.
        /// </summary>
        public IdOgStrengListe GetAvailableList(ExportSetupCargo setup, bool assignedEmployeesOnly)
        {
            return this.GetAvailableList(setup, assignedEmployeesOnly, null);
        }

        internal IdOgStrengListe GetAvailableList(ExportSetupCargo setup, bool assignedEmployeesOnly, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { setup, transaction });

            IdOgStrengListe availableList = new IdOgStrengListe();
            // A new EnhetService is created for each call and given this method's transaction
            // helper. The unit lists therefore come from the same transaction as the rest of the
            // call.
            var enhetService = new EnhetService();
            var transactionHelper = DataHelper.GetTransactionObject(transaction);

            try
            {
                // Selection kinds other than Department, Firm and WageGroup fall through and
                // return an empty list.
                switch (setup.SelectionEnum)
                {
                    // Departments and firms come from the same ListEnhet call and differ only in
                    // the unit type passed. The filtering compares each unit key with a different
                    // employee property.
                    case ExportSetupSelectionEnum.Department:
                        var departments = enhetService.ListEnhet(EnhetsTypeEnum.Avdeling, transactionHelper);
                        if (assignedEmployeesOnly)
                        {
                            // Only units that have at least one assigned employee are kept.
                            // AssignedEmployees must not be null when assignedEmployeesOnly is
                            // true.
                            departments.Where(x =>
                                setup.AssignedEmployees.Any(emp => x.Key == emp.Value.Department
                                )).ToList().ForEach(x => availableList.Add(x.Key, x.Value));
                        }
                        else
                        {
                            // The list from ListEnhet is returned as is, not copied, so changes by
                            // the caller reach that object.
                            availableList = departments;
                        }

                        break;
                    case ExportSetupSelectionEnum.Firm:
                        var firms = enhetService.ListEnhet(EnhetsTypeEnum.Firma, transactionHelper);
                        if (assignedEmployeesOnly)
                        {
                            // Firms are matched against each employee's Company value, in the same
                            // way that departments are matched against Department.
                            firms.Where(x =>
                                setup.AssignedEmployees.Any(emp => x.Key == emp.Value.Company
                                )).ToList().ForEach(x => availableList.Add(x.Key, x.Value));
                        }
                        else
                        {
                            availableList = firms;
                        }

                        break;
                    case ExportSetupSelectionEnum.WageGroup:
                        // The wage groups come as key/value pairs and are copied into an
                        // IdOgStrengListe, because the return type differs from ListLonnsgruppe's.
                        var wageGroups = GrunndataService.ListLonnsgruppe(transactionHelper);
                        if (assignedEmployeesOnly)
                        {
                            // The result keeps the order of ListLonnsgruppe. An employee whose
                            // WageGroupId matches no key adds nothing.
                            foreach (KeyValuePair<int, string> wageGroup in wageGroups)
                            {
                                if (setup.AssignedEmployees.Any(x =>
                                    wageGroup.Key == x.Value.WageGroupId))
                                {
                                    availableList.Add(wageGroup.Key, wageGroup.Value);
                                }
                            }
                        }
                        else
                        {
                            // A new list is built even when there is no filter. The wage groups
                            // returned are therefore never the same object as the service's
                            // result.
                            var wageGroupsIdStringList = new IdOgStrengListe();
                            foreach (KeyValuePair<int, string> wageGroup in wageGroups)
                            {
                                wageGroupsIdStringList.Add(wageGroup.Key, wageGroup.Value);
                            }

                            availableList = wageGroupsIdStringList;
                        }

                        break;
                }
            }
            catch (Exception e)
            {
                Log.TraceCatch("Error while getting available items for choosing selection.", e);
                if (transaction == null)
                {
                    transactionHelper.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    transactionHelper.FinalizeTransaction();
                }
            }

            Log.TraceExit(availableList);

            return availableList;
        }

        /// <summary>
        /// Reads the delimited or fixed-length field rows of one setup. Table setups also store
        /// their rows in this table.
        /// </summary>
        public RelationCargoList<ExportSetupFormatCargo> GetExportSetupFormat(int setupId)
        {
            return this.GetExportSetupFormat(setupId, null);
        }

        internal RelationCargoList<ExportSetupFormatCargo> GetExportSetupFormat(int setupId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { setupId, transaction });
            var transactionHelper = DataHelper.GetTransactionObject(transaction);
            RelationCargoList<ExportSetupFormatCargo> retList;

            try
            {
                retList = _exportSetupSqlDb.GetExportSetupFormat(setupId, transactionHelper);
            }
            catch (Exception e)
            {
                Log.TraceCatch(e);
                if (transaction == null)
                {
                    transactionHelper.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    transactionHelper.FinalizeTransaction();
                }
            }

            Log.TraceExit(retList);

            return retList;
        }

        public void SaveExportSetupFormat(RelationCargoList<ExportSetupFormatCargo> list, int setupId)
        {
            this.SaveExportSetupFormat(list, setupId, null);
        }

        /// <summary>
        /// The save deletes first and then inserts, so the stored rows match the given list exactly
        /// after the call. A null list throws when its Count is read, which aborts an owned
        /// transaction.
        /// </summary>
        internal void SaveExportSetupFormat(RelationCargoList<ExportSetupFormatCargo> list, int setupId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { list, setupId, transaction });
            var transactionHelper = DataHelper.GetTransactionObject(transaction);

            try
            {
                // Both plain-format and XML rows are cleared, so changing a setup from XML to
                // delimited does not leave XML rows behind. JSON rows are not cleared here.
                _exportSetupSqlDb.DeleteExportSetupFormat(setupId, transactionHelper);
                _exportSetupSqlDb.DeleteExportSetupXmlFormat(setupId, transactionHelper);
                // An empty list still goes through the deletes, so saving an empty list removes
                // all field rows for the setup.
                if (list.Count > 0)
                {
                    // FieldOrderID is renumbered 1, 2, 3 and so on in list order. This overwrites
                    // any incoming order ids on the cargo objects themselves, and the new
                    // numbering is what gets stored.
                    int orderId = 1;
                    foreach (ExportSetupFormatCargo rad in list)
                    {
                        // For example, rows arriving with order ids 5, 2 and 9 are stored as 1, 2
                        // and 3, in list order.
                        rad.FieldOrderID = orderId;
                        _exportSetupSqlDb.NewExportSetupFormat(setupId, rad, transactionHelper);
                        orderId++;
                    }
                }
            }
            catch (Exception e)
            {
                Log.TraceCatch(e);
                if (transaction == null)
                {
                    transactionHelper.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    transactionHelper.FinalizeTransaction();
                }
            }

            Log.TraceExit();
        }

        public RelationCargoList<ExportSetupSortingCargo> GetExportSetupSorting(int setupId)
        {
            return this.GetExportSetupSorting(setupId, null);
        }

        internal RelationCargoList<ExportSetupSortingCargo> GetExportSetupSorting(int setupId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { setupId, transaction });
            var transactionHelper = DataHelper.GetTransactionObject(transaction);
            RelationCargoList<ExportSetupSortingCargo> retList;

            try
            {
                retList = _exportSetupSqlDb.GetExportSetupSorting(setupId, transactionHelper);
            }
            catch (Exception e)
            {
                Log.TraceCatch(e);
                if (transaction == null)
                {
                    transactionHelper.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    transactionHelper.FinalizeTransaction();
                }
            }

            Log.TraceExit(retList);

            return retList;
        }

        /// <summary>
        /// Replaces all sorting rows of the setup with the given list, in one owned transaction.
        /// </summary>
        public void SaveExportSetupSorting(RelationCargoList<ExportSetupSortingCargo> list, int setupId)
        {
            this.SaveExportSetupSorting(list, setupId, null);
        }

        internal void SaveExportSetupSorting(RelationCargoList<ExportSetupSortingCargo> list, int setupId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { list, setupId, transaction });
            var transactionHelper = DataHelper.GetTransactionObject(transaction);

            try
            {
                // Deleting first makes this a full replace. An empty list leaves the setup with no
                // sorting rows at all.
                _exportSetupSqlDb.DeleteExportSetupSorting(setupId, transactionHelper);
                // Sorting rows are inserted in list order. A null list would throw here, because
                // Count is read before any null check.
                if (list.Count > 0)
                {
                    foreach (ExportSetupSortingCargo rad in list)
                    {
                        // Sorting rows are inserted as they are, without the renumbering that
                        // field rows get.
                        _exportSetupSqlDb.NewExportSetupSorting(setupId, rad, transactionHelper);
                    }
                }
            }
            catch (Exception e)
            {
                Log.TraceCatch(e);
                if (transaction == null)
                {
                    transactionHelper.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    transactionHelper.FinalizeTransaction();
                }
            }

            Log.TraceExit();
        }

        public RelationCargoList<ExportSetupXMLFormatCargo> GetExportSetupXmlFormat(int setupId)
        {
            return this.GetExportSetupXmlFormat(setupId, null);
        }

        internal RelationCargoList<ExportSetupXMLFormatCargo> GetExportSetupXmlFormat(int setupId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { setupId, transaction });
            var transactionHelper = DataHelper.GetTransactionObject(transaction);
            RelationCargoList<ExportSetupXMLFormatCargo> retList;
            try
            {
                retList = _exportSetupSqlDb.GetExportSetupXmlFormat(setupId, transactionHelper);
            }
            catch (Exception e)
            {
                Log.TraceCatch(e);
                if (transaction == null)
                {
                    transactionHelper.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    transactionHelper.FinalizeTransaction();
                }
            }

            Log.TraceExit(retList);

            return retList;
        }

        public void SaveExportSetupXmlFormat(RelationCargoList<ExportSetupXMLFormatCargo> list, int setupId)
        {
            this.SaveExportSetupXmlFormat(list, setupId, null);
        }

        internal void SaveExportSetupXmlFormat(RelationCargoList<ExportSetupXMLFormatCargo> list, int setupId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { list, setupId, transaction });
            var transactionHelper = DataHelper.GetTransactionObject(transaction);

            try
            {
                // All three row kinds are cleared before the XML rows are written, so a setup
                // keeps rows for only one format after this call.
                _exportSetupSqlDb.DeleteExportSetupFormat(setupId, transactionHelper);
                _exportSetupSqlDb.DeleteExportSetupXmlFormat(setupId, transactionHelper);
                _exportSetupSqlDb.DeleteExportSetupJsonFormat(setupId, transactionHelper);
                // Unlike SaveExportSetupFormat, the XML rows are stored as given. Their
                // FieldOrderID is not renumbered, so parent references through ParentFieldOrderID
                // stay valid.
                if (list.Count > 0)
                {
                    foreach (ExportSetupXMLFormatCargo rad in list)
                    {
                        // Each row is inserted with its own order ids. The XML validator finds a
                        // row's parent by matching ParentFieldOrderID against the FieldOrderID of
                        // other rows, so those ids must stay as given.
                        _exportSetupSqlDb.NewExportSetupXmlFormat(setupId, rad, transactionHelper);
                    }
                }
            }
            catch (Exception e)
            {
                Log.TraceCatch(e);
                if (transaction == null)
                {
                    transactionHelper.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    transactionHelper.FinalizeTransaction();
                }
            }

            Log.TraceExit();
        }

        public RelationCargoList<ExportSetupJsonFormatCargo> GetExportSetupJsonFormat(int setupId)
        {
            return this.GetExportSetupJsonFormat(setupId, null);
        }

        internal RelationCargoList<ExportSetupJsonFormatCargo> GetExportSetupJsonFormat(int setupId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { setupId, transaction });
            var transactionHelper = DataHelper.GetTransactionObject(transaction);
            RelationCargoList<ExportSetupJsonFormatCargo> retList;

            try
            {
                retList = _exportSetupSqlDb.GetExportSetupJsonFormat(setupId, transactionHelper);
            }
            catch (Exception e)
            {
                Log.TraceCatch(e);
                if (transaction == null)
                {
                    transactionHelper.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    transactionHelper.FinalizeTransaction();
                }
            }

            Log.TraceExit(retList);
            return retList;
        }

        public void SaveExportSetupJsonFormat(RelationCargoList<ExportSetupJsonFormatCargo> list, int setupId)
        {
            this.SaveExportSetupJsonFormat(list, setupId, null);
        }

        internal void SaveExportSetupJsonFormat(RelationCargoList<ExportSetupJsonFormatCargo> list, int setupId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { list, setupId, transaction });
            var transactionHelper = DataHelper.GetTransactionObject(transaction);

            try
            {
                // As with XML, all three row kinds are cleared, so only JSON rows remain for the
                // setup.
                _exportSetupSqlDb.DeleteExportSetupFormat(setupId, transactionHelper);
                _exportSetupSqlDb.DeleteExportSetupXmlFormat(setupId, transactionHelper);
                _exportSetupSqlDb.DeleteExportSetupJsonFormat(setupId, transactionHelper);
                if (list.Count > 0)
                {
                    foreach (ExportSetupJsonFormatCargo rad in list)
                    {
                        // JSON rows also keep their order ids as given, because the JSON validator
                        // looks up each row's parent by FieldOrderID in the same way.
                        _exportSetupSqlDb.NewExportSetupJsonFormat(setupId, rad, transactionHelper);
                    }
                }
            }
            catch (Exception e)
            {
                Log.TraceCatch(e);
                if (transaction == null)
                {
                    transactionHelper.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    transactionHelper.FinalizeTransaction();
                }
            }

            Log.TraceExit();
        }

        /// <summary>
        /// Returns the API settings of one setup. GetExportSetupWithRelations calls the internal
        /// overload only for JSON setups.
        /// </summary>
        public ApiConfigurationCargo GetApiConfigurationForSetup(int setupId)
        {
            return this.GetApiConfigurationForSetup(setupId, null);
        }

        internal ApiConfigurationCargo GetApiConfigurationForSetup(int setupId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { setupId, transaction });
            var transactionHelper = DataHelper.GetTransactionObject(transaction);
            ApiConfigurationCargo retVal;

            try
            {
                retVal = _exportSetupSqlDb.GetApiConfigurationForSetup(setupId, transactionHelper);
            }
            catch (Exception e)
            {
                Log.TraceCatch(e);
                if (transaction == null)
                {
                    transactionHelper.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    transactionHelper.FinalizeTransaction();
                }
            }

            Log.TraceExit(retVal);
            return retVal;
        }

        /// <summary>
        /// Loads the API settings of all setups in one call. The dictionary's keys and values are
        /// built by the data layer.
        /// </summary>
        public Dictionary<int, ApiConfigurationCargo> GetAllApiConfigurationsForSetups()
        {
            return this.GetAllApiConfigurationsForSetups(null);
        }

        internal Dictionary<int, ApiConfigurationCargo> GetAllApiConfigurationsForSetups(ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { transaction });
            var transactionHelper = DataHelper.GetTransactionObject(transaction);
            Dictionary<int, ApiConfigurationCargo> retVal;

            try
            {
                retVal = _exportSetupSqlDb.GetAllApiConfigurationsForSetups(transactionHelper);
            }
            catch (Exception e)
            {
                Log.TraceCatch(e);
                if (transaction == null)
                {
                    transactionHelper.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    transactionHelper.FinalizeTransaction();
                }
            }

            Log.TraceExit(retVal);

            return retVal;
        }

        public void SaveApiConfigurationForSetup(ApiConfigurationCargo cargo, int setupId, int transferViaOption)
        {
            this.SaveApiConfigurationForSetup(cargo, setupId, transferViaOption, null);
        }

        /// <summary>
        /// This works as read, delete and then an optional insert, all in one transaction. A failed
        /// insert therefore also undoes the delete when this method owns the transaction.
        /// </summary>
        internal void SaveApiConfigurationForSetup(ApiConfigurationCargo cargo, int setupId, int transferViaOption, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { cargo, setupId, transferViaOption, transaction });
            var transactionHelper = DataHelper.GetTransactionObject(transaction);

            try
            {
                // The existing row is read before it is deleted, so its password is still
                // available for the literal comparison below.
                var exsitingApiConfigurationForSetup = _exportSetupSqlDb.GetApiConfigurationForSetup(setupId, transactionHelper);
                if (exsitingApiConfigurationForSetup != null)
                {
                    // With no earlier row there is nothing to delete. A null cargo together with
                    // option 1 ends up deleting the stored settings and inserting nothing.
                    _exportSetupSqlDb.DeleteApiConfigurationForSetup(setupId, transactionHelper);
                }

                // The value 1 stands for API transfer. For any other option the configuration is
                // only deleted, so switching away from API drops the stored settings.
                if (transferViaOption == 1 && cargo != null) // "API"
                {
                    // When the incoming password equals this exact literal, the password from the
                    // row read above is kept. If there was no earlier row, the password becomes
                    // null.
                    if (cargo.Password == "xyZab4Efzh#.yo")
                    {
                        cargo.Password = exsitingApiConfigurationForSetup?.Password;
                    }

                    // The insert happens after the delete, so each setup has at most one API
                    // configuration row from this method.
                    _exportSetupSqlDb.AddNewApiConfiguration(setupId, cargo, transactionHelper);
                }
            }
            catch (Exception e)
            {
                Log.TraceCatch(e);
                if (transaction == null)
                {
                    transactionHelper.Abort();
                }

                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    transactionHelper.FinalizeTransaction();
                }
            }

            Log.TraceExit();
        }

        public RelationCargoList<ExportSetupHeaderCargo> GetExportHeaderSetupFormat(int setupId)
        {
            return this.GetExportHeaderSetupFormat(setupId, null);
        }

        internal RelationCargoList<ExportSetupHeaderCargo> GetExportHeaderSetupFormat(int setupId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { setupId, transaction });
            ITransactionHelper transactionHelper = DataHelper.GetTransactionObject(transaction);
            RelationCargoList<ExportSetupHeaderCargo> retList;
            try
            {
                retList = _exportSetupSqlDb.GetExportHeaderSetup(setupId, transactionHelper);
            }
            catch (Exception e)
            {
                Log.TraceCatch(e);
                if (transaction == null)
                {
                    transactionHelper.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    transactionHelper.FinalizeTransaction();
                }
            }
            Log.TraceExit(retList);
            return retList;
        }

        /// <summary>
        /// Both obsolete overloads only forward the cargo's SetupId. Nothing else on the cargo is
        /// read.
        /// </summary>
        [Obsolete("Call method passing in setupid instead of the full ExportSetupCargo.")]
        public void SaveExportHeaderSetupFormat(RelationCargoList<ExportSetupHeaderCargo> list, ExportSetupCargo esc)
        {
            this.SaveExportHeaderSetupFormat(list, esc.SetupId, null);
        }

        [Obsolete("Call method passing in setupid instead of the full ExportSetupCargo.")]
        internal void SaveExportHeaderSetupFormat(RelationCargoList<ExportSetupHeaderCargo> list, ExportSetupCargo esc, ITransactionHelper transaction)
        {
            SaveExportHeaderSetupFormat(list, esc.SetupId, transaction);
        }

        /// <summary>
        /// SaveExportSetupWithRelations uses this overload. There is no public overload that takes
        /// a setup id.
        /// </summary>
        internal void SaveExportHeaderSetupFormat(RelationCargoList<ExportSetupHeaderCargo> list, int setupId, ITransactionHelper transaction)
        {
            Log.TraceEntry(new object[] { list, setupId, transaction });
            var transactionHelper = DataHelper.GetTransactionObject(transaction);
            try
            {
                // The header rows are replaced completely. New rows are inserted in list order,
                // without renumbering.
                _exportSetupSqlDb.DeleteExportHeaderSetupFormat(setupId, transactionHelper);
                // A null header list is allowed. It just clears the stored header rows.
                if (list != null)
                {
                    foreach (ExportSetupHeaderCargo rad in list)
                    {
                        _exportSetupSqlDb.NewExportHeaderSetup(setupId, rad, transactionHelper);
                    }
                }
            }
            catch (Exception e)
            {
                Log.TraceCatch(e);
                if (transaction == null)
                {
                    transactionHelper.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    transactionHelper.FinalizeTransaction();
                }
            }
            Log.TraceExit();
        }

        /// <summary>
        /// Builds one output row for a production record. Delimited and fixed-length setups give
        /// one entry per configured field, table setups give ten fixed columns, and XML and JSON
        /// give one entry per non-null formatted value. rowIndex is used for the row number, and
        /// automaticSequenceNumber is the text written for field 112.
        /// </summary>
        public List<string> GetProductionData(int rowIndex, VariousExportCargo cargo, ExportSetupCargo setupCargo, string automaticSequenceNumber)
        {

            List<string> dataRow = new List<string>();
            // Format is compared as an int, so the enum members are cast. Formats not listed
            // produce an empty row.
            switch (setupCargo.Format)
            {
                case (int)ExportSetupFormatEnum.Separated:
                case (int)ExportSetupFormatEnum.FixedLength:
                {
                    foreach (ExportSetupFormatCargo e in setupCargo.SetupFormat)
                    {
                        switch (e.FieldID)
                        {
                            // Field id 10 is the fixed value. Padding is applied only when Format
                            // is 0, which this line treats as fixed width. For delimited output
                            // the raw FieldFormat text is written.
                            case 10: //Fixed value
                                string fixedValue = e.FieldFormat;
                                if (setupCargo.Format == 0) //fixed width 
                                    fixedValue = _exportService.ApplyFieldFormat(e.FieldFormat, e.FixedLength, e.Adjustment, e.FillCharacter);
                                dataRow.Add(fixedValue);
                                continue;
                            // Field id 111 writes the row index without any padding or field
                            // format, even in fixed-width output.
                            case 111: //Rownr
                                dataRow.Add(rowIndex.ToString());
                                continue;
                        }

                        // Field id 112 is the automatic sequence number, padded with the row's
                        // length, adjustment and fill character like other fixed-width fields.
                        if (e.FieldID == 112)
                        {
                            dataRow.Add(_exportService.ApplyFieldFormat(automaticSequenceNumber, e.FixedLength, e.Adjustment,
                                                   e.FillCharacter));
                            continue;
                        }
                        // Every other field id, including one this method does not know, is
                        // formatted by ExportService from the production record.
                        dataRow.Add(_exportService.GetFormattedValueFromProductonExportByFieldId(e, cargo));
                    }
                    break;
                }
                case (int)ExportSetupFormatEnum.Table:
                {
                    // Table rows ignore the stored field list and always produce these ten
                    // columns in a fixed order. The headers in GetExportDataHeadersForPreview
                    // follow the same order.
                    dataRow.Add(_exportService.ApplyFieldFormat(cargo.PositionIdString, int.MinValue, 0, string.Empty));
                    // Only the date column gets the application's date format. All ten columns
                    // pass int.MinValue as length, 0 as adjustment and an empty fill character.
                    dataRow.Add(_exportService.ApplyFieldFormat(cargo.DateString, int.MinValue, 0, string.Empty, null,
                                           null, WebApplikasjonsInnstillinger.GetInstance().DatoFormat));
                    dataRow.Add(_exportService.ApplyFieldFormat(cargo.JobbNr, int.MinValue, 0, string.Empty));
                    dataRow.Add(_exportService.ApplyFieldFormat(cargo.JobCategoryId, int.MinValue, 0, string.Empty));
                    dataRow.Add(_exportService.ApplyFieldFormat(cargo.PField1, int.MinValue, 0, string.Empty));
                    dataRow.Add(_exportService.ApplyFieldFormat(cargo.PField2, int.MinValue, 0, string.Empty));
                    dataRow.Add(_exportService.ApplyFieldFormat(cargo.PField3, int.MinValue, 0, string.Empty));
                    dataRow.Add(_exportService.ApplyFieldFormat(cargo.PField4, int.MinValue, 0, string.Empty));
                    dataRow.Add(_exportService.ApplyFieldFormat(cargo.PField5, int.MinValue, 0, string.Empty));
                    // Result is the tenth and last column, just as the Result header is added last
                    // in the table case of GetExportDataHeadersForPreview.
                    dataRow.Add(_exportService.ApplyFieldFormat(cargo.Result, int.MinValue, 0, string.Empty));
                    break;
                }
                case (int) ExportSetupFormatEnum.XML:
                {
                    // The XML rows are walked in their stored order, so the values come out in
                    // configuration order, less the fields that produce null.
                    foreach (ExportSetupXMLFormatCargo e in setupCargo.SetupXmlFormat)
                    {
                        //fields like automatic sequence
                        if (e.FieldID == 112)
                        {
                            // The automatic sequence goes through ApplyRowFieldFormat with the
                            // row's own Format and is not padded as in fixed-width output.
                            dataRow.Add(_exportService.ApplyRowFieldFormat(automaticSequenceNumber, null, null, e.Format));
                            continue;
                        }

                        var xmlFiledValue = _exportService.GetFormattedValueForXmlFromProductionExportByFieldId(setupCargo, e, cargo, rowIndex, true);
                        // A null from the XML formatter means the field produces no value for this
                        // row, and it is left out. The row can then have fewer entries than there
                        // are configured fields.
                        if (xmlFiledValue != null)
                        {
                            dataRow.Add(xmlFiledValue);
                        }
                    }
                    break;
                }
                case (int)ExportSetupFormatEnum.Json:
                {
                    foreach (ExportSetupJsonFormatCargo e in setupCargo.SetupJsonFormat)
                    {
                        //fields like automatic sequence
                        if (e.FieldID == 112)
                        {
                            dataRow.Add(_exportService.ApplyRowFieldFormat(automaticSequenceNumber, null, null, e.Format));
                            continue;
                        }

                        var jsonFiledValue = _exportService.GetFormattedValueForJsonFromProductionExportByFieldId(setupCargo, e, cargo, rowIndex, true);
                        if (jsonFiledValue != null)
                        {
                            dataRow.Add(jsonFiledValue);
                        }
                    }
                    break;
                }
            }
            return dataRow;
        }

        public List<string> GetSchemaData(int rowIndex, SchematimeExportCargo cargo,
                                ExportSetupCargo exportSetupCargo)
        {
            var dataRow = new List<string>();
            // Table setups and unknown formats match no case and give an empty row.
            switch (exportSetupCargo.Format)
            {
                case (int)ExportSetupFormatEnum.Separated:
                case (int)ExportSetupFormatEnum.FixedLength:
                {
                    // The fixed-length flag is passed down, so padding is decided inside the
                    // schema formatter instead of here.
                    bool isFixedLength = exportSetupCargo.Format == (int)ExportSetupFormatEnum.FixedLength;
                    foreach (ExportSetupFormatCargo exportSetupFormatCargo in exportSetupCargo.SetupFormat)
                    {
                        dataRow.Add(
                            _exportService.GetFormattedValueFromSchemaExportByFieldId(exportSetupFormatCargo, cargo,
                                                                                      isFixedLength, rowIndex));
                    }
                    break;
                }
                case (int)ExportSetupFormatEnum.XML:
                {
                    foreach (ExportSetupXMLFormatCargo e in exportSetupCargo.SetupXmlFormat)
                    {
                        // For XML and JSON, the schema formatters receive only the field row, the
                        // record and the row index, not the setup.
                        var xmlFieldValue = _exportService.GetFormattedValueForXmlFromSchemaExportByFieldId(e, cargo, rowIndex);
                        if (xmlFieldValue != null)
                        {
                            dataRow.Add(xmlFieldValue);
                        }
                    }
                    break;
                }
                case (int)ExportSetupFormatEnum.Json:
                {
                    foreach (ExportSetupJsonFormatCargo e in exportSetupCargo.SetupJsonFormat)
                    {
                        var jsonFieldValue = _exportService.GetFormattedValueForJsonFromSchemaExportByFieldId(e, cargo, rowIndex);
                        if (jsonFieldValue != null)
                        {
                            dataRow.Add(jsonFieldValue);
                        }
                    }
                    break;
                }
            }
            return dataRow;
        }

        /// <summary>
        /// Builds one row from an employee number and the given cargo, in the order of the setup's
        /// SetupFormat rows. The Format of the setup is not checked, and the values are added
        /// without any ExportService formatting.
        /// </summary>
        public List<string> GetHogiaSchema(ExportSetupCargo exportSetup, string anstalldNo, HogiaArbetspassCargo hapCargo)
        {
            var dataRow = new List<string>();
            foreach (ExportSetupFormatCargo exportSetupFormatCargo in exportSetup.SetupFormat)
            {
                // Each configured field is checked against every id with separate ifs. A field id
                // that matches none of them adds nothing, so the row can be shorter than the
                // setup.
                if (exportSetupFormatCargo.FieldID == (int)HogiaSchemaExportFieldEnum.AnstalldNr)
                {
                    dataRow.Add(anstalldNo);
                }
                if (exportSetupFormatCargo.FieldID == (int)HogiaSchemaExportFieldEnum.StartDag)
                {
                    dataRow.Add(hapCargo.StartDag);
                }
                if (exportSetupFormatCargo.FieldID == (int)HogiaSchemaExportFieldEnum.StartTid)
                {
                    dataRow.Add(hapCargo.StartTid);
                }
                if (exportSetupFormatCargo.FieldID == (int)HogiaSchemaExportFieldEnum.SlutDag)
                {
                    dataRow.Add(hapCargo.SlutDag);
                }
                if (exportSetupFormatCargo.FieldID == (int)HogiaSchemaExportFieldEnum.SlutTid)
                {
                    dataRow.Add(hapCargo.SlutTid);
                }
                if(exportSetupFormatCargo.FieldID == (int)HogiaSchemaExportFieldEnum.Langd)
                {
                    dataRow.Add(hapCargo.Langd);
                }
            }
            return dataRow;
        }

        /// <summary>
        /// Builds one row from the cargo's string properties, in the order of the configured field
        /// rows. No ExportService formatting is applied to any value.
        /// </summary>
        public List<string> GetSwedishSchemaData(SweedishSchemaExportCargo cargo, ExportSetupCargo exportSetupCargo)
        {
            var dataRow = new List<string>();

            // Any format other than delimited or fixed length is read from SetupXmlFormat,
            // including JSON and Table.
            if (exportSetupCargo.Format == (int)ExportSetupFormatEnum.Separated || exportSetupCargo.Format == (int)ExportSetupFormatEnum.FixedLength)
            {
                foreach (ExportSetupFormatCargo exportSetupFormatCargo in exportSetupCargo.SetupFormat)
                {
                    if (exportSetupFormatCargo.FieldID == (int)SweedishSchemaExportFieldEnum.EmployeeID)
                    {
                        dataRow.Add(cargo.EmployeeID);
                    }
                    if (exportSetupFormatCargo.FieldID == (int)SweedishSchemaExportFieldEnum.EndDate)
                    {
                        dataRow.Add(cargo.EndDate);
                    }
                    if (exportSetupFormatCargo.FieldID == (int)SweedishSchemaExportFieldEnum.Filler)
                    {
                        dataRow.Add(cargo.Filler);
                    }
                    if (exportSetupFormatCargo.FieldID == (int)SweedishSchemaExportFieldEnum.FirmID)
                    {
                        dataRow.Add(cargo.FirmID);
                    }
                    if (exportSetupFormatCargo.FieldID == (int)SweedishSchemaExportFieldEnum.Period)
                    {
                        dataRow.Add(cargo.Period);
                    }
                    if (exportSetupFormatCargo.FieldID == (int)SweedishSchemaExportFieldEnum.StartDate)
                    {
                        dataRow.Add(cargo.StartDate);
                    }
                    if (exportSetupFormatCargo.FieldID == (int)SweedishSchemaExportFieldEnum.TransactionType)
                    {
                        dataRow.Add(cargo.TransactionType);
                    }
                    if (exportSetupFormatCargo.FieldID == (int)SweedishSchemaExportFieldEnum.WorkHours)
                    {
                        dataRow.Add(cargo.Workhours);
                    }
                }
            }
            else
            {
                foreach (ExportSetupXMLFormatCargo exportSetupFormatCargo in exportSetupCargo.SetupXmlFormat)
                {
                    if (exportSetupFormatCargo.FieldID == (int)SweedishSchemaExportFieldEnum.EmployeeID)
                    {
                        dataRow.Add(cargo.EmployeeID);
                    }
                    if (exportSetupFormatCargo.FieldID == (int)SweedishSchemaExportFieldEnum.EndDate)
                    {
                        dataRow.Add(cargo.EndDate);
                    }
                    if (exportSetupFormatCargo.FieldID == (int)SweedishSchemaExportFieldEnum.Filler)
                    {
                        dataRow.Add(cargo.Filler);
                    }
                    if (exportSetupFormatCargo.FieldID == (int)SweedishSchemaExportFieldEnum.FirmID)
                    {
                        dataRow.Add(cargo.FirmID);
                    }
                    if (exportSetupFormatCargo.FieldID == (int)SweedishSchemaExportFieldEnum.Period)
                    {
                        dataRow.Add(cargo.Period);
                    }
                    if (exportSetupFormatCargo.FieldID == (int)SweedishSchemaExportFieldEnum.StartDate)
                    {
                        dataRow.Add(cargo.StartDate);
                    }
                    if (exportSetupFormatCargo.FieldID == (int)SweedishSchemaExportFieldEnum.WorkHours)
                    {
                        dataRow.Add(cargo.Workhours);
                    }
                    if (exportSetupFormatCargo.FieldID == (int)SweedishSchemaExportFieldEnum.TransactionType)
                    {
                        dataRow.Add(cargo.TransactionType);
                    }
                }
            }
            return dataRow;
        }

        /// <summary>
        /// Builds one absence row. Formats other than delimited, fixed length and JSON, table
        /// included, go to the final branch and read SetupXmlFormat. There the automatic sequence
        /// is formatted with a null format, unlike the production and cost-center builders, which
        /// pass the row's Format.
        /// </summary>
        public List<string>GetAbsenceData(int rowIndex, AbsenceExportCargo cargo, ExportSetupCargo exportSetupCargo, string automaticSequenceNumber)
        {
            var dataRow = new List<string>();

            if (exportSetupCargo.Format == (int)ExportSetupFormatEnum.Separated || exportSetupCargo.Format == (int)ExportSetupFormatEnum.FixedLength)
            {
                bool isFixedLength = exportSetupCargo.Format == (int)ExportSetupFormatEnum.FixedLength;
                // A setup counts as a calendar setup when any field asks for length in days. This
                // is decided once per row and passed to every field's formatter.
                bool isCalendarSetup = exportSetupCargo.SetupFormat.Any(x => x.FieldID == (int)AbsenceExportFieldEnum.NumberOfCalendarDays);

                foreach (ExportSetupFormatCargo e in exportSetupCargo.SetupFormat)
                {
                    switch (e.FieldID)
                    {
                        // Fixed values are not handled separately here. They go to the absence
                        // formatter together with every other field that is not a row number or
                        // sequence.
                        case 111: //Rownr
                            dataRow.Add(rowIndex.ToString());
                            continue;
                        case 112: //Automatic sequence
                            dataRow.Add(_exportService.ApplyFieldFormat(automaticSequenceNumber, e.FixedLength, e.Adjustment,
                                           e.FillCharacter));
                            continue;
                    }

                    dataRow.Add(_exportService.GetFormattedValueForAbsenceDataByFieldId(e, cargo, isFixedLength, isCalendarSetup, false));
                }
            }
            else if (exportSetupCargo.Format == (int)ExportSetupFormatEnum.Json)
            {
                // In this branch the calendar flag is computed from the JSON rows, so it only
                // reflects fields configured for JSON.
                bool isCalendarSetup = exportSetupCargo.SetupJsonFormat.Any(x => x.FieldID == (int)AbsenceExportFieldEnum.NumberOfCalendarDays);

                foreach (ExportSetupJsonFormatCargo e in exportSetupCargo.SetupJsonFormat)
                {
                    //fields like automatic sequence
                    if (e.FieldID == 112)
                    {
                        dataRow.Add(_exportService.ApplyRowFieldFormat(automaticSequenceNumber, null, null, null));
                        continue;
                    }

                    var jsonValue = _exportService.GetFormattedValueForJsonFromAbsenceDataByFieldId(exportSetupCargo, e, cargo, rowIndex, true, isCalendarSetup, false);
                    if (jsonValue != null)
                    {
                        dataRow.Add(jsonValue);
                    }

                }
            }
            else
            {
                bool isCalendarSetup = exportSetupCargo.SetupXmlFormat.Any(x => x.FieldID == (int)AbsenceExportFieldEnum.NumberOfCalendarDays);

                foreach (ExportSetupXMLFormatCargo e in exportSetupCargo.SetupXmlFormat)
                {
                    //fields like automatic sequence
                    if (e.FieldID == 112)
                    {
                        dataRow.Add(_exportService.ApplyRowFieldFormat(automaticSequenceNumber, null, null, null));
                        continue;
                    }

                    var xmlValue = _exportService.GetFormattedValueForXmlAbsenceDataByFieldId(exportSetupCargo, e, cargo, rowIndex, true, isCalendarSetup, false);
                    if (xmlValue != null)
                    {
                        dataRow.Add(xmlValue);
                    }

                }

            }

            return dataRow;
        }

        /// <summary>
        /// Builds one cost-center row. Delimited and fixed-length setups handle fixed value, row
        /// number and sequence here. JSON reads SetupJsonFormat, and every other format, table
        /// included, reads SetupXmlFormat.
        /// </summary>
        public List<string> GetCostCenterData(int rowIndex, VariousExportCargo cargo, ExportSetupCargo exportSetupCargo, string automaticSequenceNumber)
        {
            var dataRow = new List<string>();
            if (exportSetupCargo.Format == (int)ExportSetupFormatEnum.Separated || exportSetupCargo.Format == (int)ExportSetupFormatEnum.FixedLength)
            {
                bool isFixedLength = exportSetupCargo.Format == (int)ExportSetupFormatEnum.FixedLength;
                foreach (ExportSetupFormatCargo e in exportSetupCargo.SetupFormat)
                {
                    switch (e.FieldID)
                    {
                        case 10: //Fixed value
                            string fixedValue = e.FieldFormat;
                            // Fixed values are padded only for fixed-length output. Delimited
                            // output writes the FieldFormat text unchanged.
                            if (isFixedLength)
                                fixedValue = _exportService.ApplyFieldFormat(fixedValue, e.FixedLength, e.Adjustment, e.FillCharacter);
                                dataRow.Add(fixedValue);
                            continue;
                        case 111: //Rownr
                            dataRow.Add(rowIndex.ToString());
                            continue;
                        case 112: //Automatic sequence
                            dataRow.Add(_exportService.ApplyFieldFormat(automaticSequenceNumber, e.FixedLength, e.Adjustment,e.FillCharacter));
                            continue;
                    }

                    // Every other id goes to the cost-center formatter. It receives neither the
                    // row index nor the fixed-length flag.
                    dataRow.Add(this._exportService.GetFormattedValueFromCostCenterExportByFieldId(e, cargo));
                }
            }
            else if (exportSetupCargo.Format == (int)ExportSetupFormatEnum.Json)
            {
                foreach (ExportSetupJsonFormatCargo e in exportSetupCargo.SetupJsonFormat)
                {
                    //field like automatic sequence
                    if (e.FieldID == 112)
                    {
                        dataRow.Add(_exportService.ApplyRowFieldFormat(automaticSequenceNumber, null, null, e.Format));
                        continue;
                    }

                    var jsonValue = _exportService.GetFormattedValueForJsonFromCostCenterExportByFieldId(exportSetupCargo, e,
                                                                                            cargo, rowIndex, true);
                    if (jsonValue != null)
                    {
                        dataRow.Add(jsonValue);
                    }

                }
            }
            else
            {
                // Table setups also reach this branch and are read from SetupXmlFormat.
                foreach (ExportSetupXMLFormatCargo e in exportSetupCargo.SetupXmlFormat)
                {
                    //field like automatic sequence
                    if (e.FieldID == 112)
                    {
                        dataRow.Add(_exportService.ApplyRowFieldFormat(automaticSequenceNumber, null, null, e.Format));
                        continue;
                    }
                    var xmlFiledValue = _exportService.GetFormattedValueForXmlFromCostCenterExportByFieldId(exportSetupCargo, e, cargo, rowIndex, true);
                    if (xmlFiledValue != null)
                    {
                        dataRow.Add(xmlFiledValue);
                    }
                }
            }
            return dataRow;
        }

        /// <summary>
        /// Builds one mustering row. Table and unknown formats match no case and give an empty row.
        /// transactionCounter must not be null whenever a configured field uses id 105, because its
        /// CurrentValue is read directly.
        /// </summary>
        public List<string> GetMusteringData(int rowIndex, VariousExportCargo cargo, ExportSetupCargo exportSetupCargo, string automaticSequenceNumber, TransactionCounterCargo transactionCounter)
        {
            var dataRow = new List<string>();
            switch (exportSetupCargo.Format)
            {
                case (int)ExportSetupFormatEnum.Separated:
                case (int)ExportSetupFormatEnum.FixedLength:
                    {
                        bool isFixedLength = exportSetupCargo.Format == (int)ExportSetupFormatEnum.FixedLength;
                        foreach (ExportSetupFormatCargo e in exportSetupCargo.SetupFormat)
                        {
                            switch (e.FieldID)
                            {
                                case 10: //Fixed value
                                    string fixedValue = e.FieldFormat;
                                    if (isFixedLength)
                                            fixedValue = _exportService.ApplyFieldFormat(fixedValue, e.FixedLength, e.Adjustment, e.FillCharacter);
                                    dataRow.Add(fixedValue);
                                    continue;
                                case 111: //Rownr
                                    dataRow.Add(rowIndex.ToString());
                                    continue;
                                // Field id 105 writes the transaction counter's current value in
                                // the current culture. Reading it here does not move the counter
                                // forward.
                                case 105: //TransactionCounter
                                    dataRow.Add(_exportService.ApplyFieldFormat(transactionCounter.CurrentValue.ToString(CultureInfo.CurrentCulture), e.FixedLength, e.Adjustment,e.FillCharacter));
                                    continue;
                                case 112: //Automatic sequence
                                    dataRow.Add(_exportService.ApplyFieldFormat(automaticSequenceNumber, e.FixedLength, e.Adjustment,e.FillCharacter));
                                    continue;
                            }

                            // Any id other than 10, 105, 111 and 112 is formatted by ExportService
                            // from the mustering record.
                            dataRow.Add(this._exportService.GetFormattedValueFromMusteringExportByFieldId(e, cargo));
                        }
                        break;
                    }
                case (int)ExportSetupFormatEnum.XML:
                    {
                        foreach (ExportSetupXMLFormatCargo e in exportSetupCargo.SetupXmlFormat)
                        {
                            //fields like TransactionCounter and automatic sequence
                            switch (e.FieldID)
                            {
                                // For XML and JSON, the counter and sequence values go through
                                // ApplyRowFieldFormat with the row's Format instead of being
                                // padded.
                                case 105:
                                    dataRow.Add(_exportService.ApplyRowFieldFormat(transactionCounter.CurrentValue.ToString(CultureInfo.CurrentCulture), null, null, e.Format));
                                    continue;
                                case 112:
                                    dataRow.Add(_exportService.ApplyRowFieldFormat(automaticSequenceNumber, null, null, e.Format));
                                    continue;
                            }

                            // Mustering XML values use the general XML formatter, while JSON
                            // values use a mustering-specific one.
                            var xmlFieldValue = this._exportService.GetFormattedValueForXmlFromExportByFieldId(exportSetupCargo, e, cargo, rowIndex, true);
                            if (xmlFieldValue != null)
                            {
                                dataRow.Add(xmlFieldValue);
                            }
                        }
                        break;
                    }
                case (int)ExportSetupFormatEnum.Json:
                    {
                        foreach (ExportSetupJsonFormatCargo e in exportSetupCargo.SetupJsonFormat)
                        {
                            //fields like TransactionCounter and automatic sequence
                            switch (e.FieldID)
                            {
                                case 105:
                                    dataRow.Add(_exportService.ApplyRowFieldFormat(transactionCounter.CurrentValue.ToString(CultureInfo.CurrentCulture), null, null, e.Format));
                                    continue;
                                case 112:
                                    dataRow.Add(_exportService.ApplyRowFieldFormat(automaticSequenceNumber, null, null, e.Format));
                                    continue;
                            }

                            var jsonValue = this._exportService.GetFormattedValueForJsonFromMusteringExportByFieldId(exportSetupCargo, e, cargo,
                                                                                                        rowIndex, true);
                            if (jsonValue != null)
                            {
                                dataRow.Add(jsonValue);
                            }

                        }
                        break;
                    }
            }
            return dataRow;
        }

        /// <summary>
        /// Builds the column headers for a preview, translated for the setup's export type.
        /// Delimited and fixed-length setups read SetupFormat, JSON reads SetupJsonFormat, and
        /// table setups use a fixed list of ten.
        /// </summary>
        public List<string> GetExportDataHeadersForPreview(ExportSetupCargo exportSetupCargo)
        {
            List<string> dataRowHeaders = new List<string>();

            switch (exportSetupCargo.Format)
            {
                case (int)ExportSetupFormatEnum.Separated:
                case (int)ExportSetupFormatEnum.FixedLength:
                {
                    foreach (ExportSetupFormatCargo e in exportSetupCargo.SetupFormat)
                    {
                        // User-input fields get no header, so the header list can be shorter than
                        // the configured fields.
                        if (!this.IsUserInputField(e.FieldID))
                            dataRowHeaders.Add(this.GetDataColumnHeaderTranslation(e.FieldID, exportSetupCargo.SetupTypeEnum));
                    }
                    break;
                }
                case (int)ExportSetupFormatEnum.Table:
                {
                    // The table headers are looked up with ProductionExportFieldEnum ids but
                    // translated for the setup's own type, whatever that type is.
                    dataRowHeaders.Add(this.GetDataColumnHeaderTranslation((int) ProductionExportFieldEnum.EmployeePositionId,
                                                                     exportSetupCargo.SetupTypeEnum));
                    dataRowHeaders.Add(this.GetDataColumnHeaderTranslation((int)ProductionExportFieldEnum.Date,
                                                                     exportSetupCargo.SetupTypeEnum));
                    dataRowHeaders.Add(this.GetDataColumnHeaderTranslation((int)ProductionExportFieldEnum.JobNumber,
                                                                     exportSetupCargo.SetupTypeEnum));
                    dataRowHeaders.Add(this.GetDataColumnHeaderTranslation((int)ProductionExportFieldEnum.JobCategoryId,
                                                                     exportSetupCargo.SetupTypeEnum));
                    dataRowHeaders.Add(this.GetDataColumnHeaderTranslation((int)ProductionExportFieldEnum.Pfield1, exportSetupCargo.SetupTypeEnum));
                    dataRowHeaders.Add(this.GetDataColumnHeaderTranslation((int)ProductionExportFieldEnum.Pfield2, exportSetupCargo.SetupTypeEnum));
                    dataRowHeaders.Add(this.GetDataColumnHeaderTranslation((int)ProductionExportFieldEnum.Pfield3, exportSetupCargo.SetupTypeEnum));
                    dataRowHeaders.Add(this.GetDataColumnHeaderTranslation((int)ProductionExportFieldEnum.Pfield4, exportSetupCargo.SetupTypeEnum));
                    dataRowHeaders.Add(this.GetDataColumnHeaderTranslation((int)ProductionExportFieldEnum.Pfield5, exportSetupCargo.SetupTypeEnum));
                    dataRowHeaders.Add(this.GetDataColumnHeaderTranslation((int)ProductionExportFieldEnum.Result, exportSetupCargo.SetupTypeEnum));

                    break;
                }
                case (int)ExportSetupFormatEnum.Json:
                {
                    foreach (ExportSetupJsonFormatCargo e in exportSetupCargo.SetupJsonFormat)
                    {
                        // XML and JSON rows can hold node ids that are not export fields. Those
                        // are skipped so that only data columns get headers.
                        if (IsValidColumnForExportType(e.FieldID, exportSetupCargo.SetupTypeEnum))
                        {
                            if (!this.IsUserInputField(e.FieldID))
                                dataRowHeaders.Add(this.GetDataColumnHeaderTranslation(e.FieldID, exportSetupCargo.SetupTypeEnum));
                        }
                    }
                    break;
                }
                // Every remaining format, including any unknown value, is read from
                // SetupXmlFormat.
                default:
                {
                    foreach (ExportSetupXMLFormatCargo e in exportSetupCargo.SetupXmlFormat)
                    {
                        if (IsValidColumnForExportType(e.FieldID, exportSetupCargo.SetupTypeEnum))
                        {
                            if (!this.IsUserInputField(e.FieldID))
                                dataRowHeaders.Add(this.GetDataColumnHeaderTranslation(e.FieldID, exportSetupCargo.SetupTypeEnum));
                        }
                    }
                    break;
                }
            }
            return dataRowHeaders;
        }

        public bool IsUserInputFieldForHeader(int fieldId)
        {
            // Only field id 3 is treated as user input for headers, whatever the export type.
            bool isUserInputField = fieldId == 3;

            return isUserInputField;
        }

        /// <summary>
        /// True when the id equals the UserInput member of any of the field enums compared. Because
        /// the export type is not taken into account, an id matching another type's UserInput value
        /// also counts.
        /// </summary>
        public bool IsUserInputField(int fieldId)
        {
            bool isUserInputField = fieldId == (int)ProductionExportFieldEnum.UserInput ||
                                    fieldId == (int)AbsenceExportFieldEnum.UserInput ||
                                    fieldId == (int)CostCenterExportFieldEnum.UserInput ||
                                    fieldId == (int)MusteringExportFieldEnum.UserInput ||
                                    fieldId == (int)ProductionExportFieldEnum.UserInput;

            return isUserInputField;
        }

        /// <summary>
        /// A field counts as a column only when its id is defined in the field enum for that export
        /// type. Hogia and other types always return false.
        /// </summary>
        private static bool IsValidColumnForExportType(int fieldId, ExportTypeEnum exportSetupCargo)
        {
            switch (exportSetupCargo)
            {
                case ExportTypeEnum.L:
                    return System.Enum.IsDefined(typeof(MusteringExportFieldEnum), fieldId);
                case ExportTypeEnum.C:
                    return System.Enum.IsDefined(typeof(CostCenterExportFieldEnum), fieldId);
                case ExportTypeEnum.P:
                    return System.Enum.IsDefined(typeof(ProductionExportFieldEnum), fieldId);
                case ExportTypeEnum.F:
                    return System.Enum.IsDefined(typeof(AbsenceExportFieldEnum), fieldId);
                case ExportTypeEnum.A:
                    return System.Enum.IsDefined(typeof(SchemaTimeExportFieldEnum), fieldId);
            }

            return false;
        }

        /// <summary>
        /// Returns the header text of a field id for an export type. A fixed map from id to
        /// resource property is tried first, then a resource named "Wintid_Export_" plus the enum
        /// member name. ResourceManager.GetString uses the current UI culture, so headers, and the
        /// validators that compare against them, follow that culture.
        /// </summary>
        public string GetDataColumnHeaderTranslation(int fieldId, ExportTypeEnum exportType)
        {
            string headerText = "";

            switch (exportType)
            {
                case ExportTypeEnum.L:
                    // Ids with a known resource return at once. Any other id falls through to the
                    // enum-name lookup below.
                    switch (fieldId)
                    {
                        case 113: return WinTid.Wintid_Export_EmployeePositionId;
                        case 1: return WinTid.Wintid_Export_EmployeeWageNumber;
                        case 2: return WinTid.Wintid_Export_FirmId;
                        case 3: return WinTid.Wintid_Export_DepartmentId;
                        case 4: return WinTid.Wintid_Export_DepartmentIdAlfa;
                        case 5: return WinTid.WinTid_Generell_Dato;
                        case 6: return WinTid.Wintid_Export_StartDatePeriod;
                        case 7: return WinTid.Wintid_Export_EndDatePeriod;
                        case 8: return WinTid.Wintid_Export_WageType;
                        case 9: return WinTid.WinTid_Generell_Resultat;
                        case 10: return WinTid.Wintid_Export_Fixed_value;
                        // For type L, id 11 maps to the job category. Type C maps 11 to cost
                        // center level 1 and type P maps 11 to the job number.
                        case 11: return WinTid.JobCategoryId;
                        case 101: return WinTid.Wintid_Export_EmployeePersonNumber;
                        case 105: return WinTid.Wintid_Export_TransactionCounter;
                        case 106: return WinTid.Wintid_Export_FreeText;
                        case 111: return WinTid.Wintid_Report_RowNumber;
                        case 112: return WinTid.Wintid_Report_AutomaticSequenceNumber;
                        // These cases use enum members instead of literals, so their numbers are
                        // whatever the enum defines.
                        case (int)MusteringExportFieldEnum.ExternalEmployeeId: return WinTid.Wintid_Export_ExternalEmployeeId;
                        case (int)MusteringExportFieldEnum.WeekNr: return WinTid.Wintid_Calender_WeekNumber;
                        case (int)MusteringExportFieldEnum.CurrentDate: return WinTid.WinTid_General_CurrentDate;
                        case (int)MusteringExportFieldEnum.EmployeeDateOfBirth: return WinTid.EmployeeDateOfBirth;
                        case (int)MusteringExportFieldEnum.CountryCode: return WinTid.CountryCode;
                        case (int)MusteringExportFieldEnum.ExternalPositionId: return WinTid.ExternalPositionId;
                        case (int) MusteringExportFieldEnum.CorrelationId: return WinTid.CorrelationId;
                    }

                    // When the id is not defined in the enum, ToString gives the number itself, so
                    // the lookup key becomes "Wintid_Export_" plus digits.
                    headerText = ((MusteringExportFieldEnum)fieldId).ToString();
                    break;

                case ExportTypeEnum.C:
                    switch (fieldId)
                    {
                        case 113: return WinTid.Wintid_Export_EmployeePositionId;
                        case 1: return WinTid.Wintid_Export_EmployeeWageNumber;
                        case 2: return WinTid.Wintid_Export_FirmId;
                        case 3: return WinTid.Wintid_Export_DepartmentId;
                        case 4: return WinTid.Wintid_Export_DepartmentIdAlfa;
                        case 5: return WinTid.WinTid_Generell_Dato;
                        case 6: return WinTid.Wintid_Export_StartDatePeriod;
                        case 7: return WinTid.Wintid_Export_EndDatePeriod;
                        case 8: return WinTid.Wintid_Export_WageType;
                        case 9: return WinTid.WinTid_Generell_Resultat;
                        case 10: return WinTid.Wintid_Export_Fixed_value;
                        case 11: return WinTid.Wintid_Export_CostCenterLevel1;
                        case 12: return WinTid.Wintid_Export_CostCenterLevel2;
                        case 13: return WinTid.Wintid_Export_CostCenterLevel3;
                        case 14: return WinTid.Wintid_Export_CostCenterLevel4;
                        case 15: return WinTid.Wintid_Export_CostCenterLevel5;
                        case 16: return WinTid.JobCategoryId;
                        case 101: return WinTid.Wintid_Export_EmployeePersonNumber;
                        case 111: return WinTid.Wintid_Report_RowNumber;
                        case 112: return WinTid.Wintid_Report_AutomaticSequenceNumber;
                        case (int)CostCenterExportFieldEnum.ExternalEmployeeId: return WinTid.Wintid_Export_ExternalEmployeeId;
                        case (int)CostCenterExportFieldEnum.WeekNr: return WinTid.Wintid_Calender_WeekNumber;
                        case (int)CostCenterExportFieldEnum.CurrentDate: return WinTid.WinTid_General_CurrentDate;
                        case (int)CostCenterExportFieldEnum.EmployeeDateOfBirth: return WinTid.EmployeeDateOfBirth;
                        case (int)CostCenterExportFieldEnum.CountryCode: return WinTid.CountryCode;
                        case (int)CostCenterExportFieldEnum.ExternalPositionId: return WinTid.ExternalPositionId;
                        case (int)CostCenterExportFieldEnum.CorrelationId: return WinTid.CorrelationId;
                    }
                    
                    headerText = ((CostCenterExportFieldEnum)fieldId).ToString();
                    break;

                case ExportTypeEnum.P:
                    switch (fieldId)
                    {
                        case 113: return WinTid.Wintid_Export_EmployeePositionId;
                        case 1: return WinTid.Wintid_Export_EmployeeWageNumber;
                        case 2: return WinTid.Wintid_Export_FirmId;
                        case 3: return WinTid.Wintid_Export_DepartmentId;
                        case 4: return WinTid.Wintid_Export_DepartmentIdAlfa;
                        case 5: return WinTid.WinTid_Generell_Dato;
                        case 6: return WinTid.Wintid_Export_StartDatePeriod;
                        case 7: return WinTid.Wintid_Export_EndDatePeriod;
                        case 8: return WinTid.Wintid_Export_WageType;
                        case 9: return WinTid.WinTid_Generell_Resultat;
                        case 10: return WinTid.Wintid_Export_Fixed_value;
                        case 11: return WinTid.Wintid_Export_JobNumber;
                        case 12: return WinTid.WinTid_Prosjekt_Pfelt1sok;
                        case 13: return WinTid.WinTid_Prosjekt_Pfelt2sok;
                        case 14: return WinTid.WinTid_Prosjekt_Pfelt3sok;
                        case 15: return WinTid.WinTid_Prosjekt_Pfelt4sok;
                        case 16: return WinTid.WinTid_Prosjekt_Pfelt5sok;
                        case 17: return WinTid.JobCategoryId;
                        case 101: return WinTid.Wintid_Export_EmployeePersonNumber;
                        case 103: return WinTid.InvoiceText;
                        case 105: return WinTid.Wintid_Export_TransactionCounter;
                        case 106: return WinTid.Wintid_Export_FreeText;
                        case 107: return WinTid.WinTid_Generell_Antall;
                        case 108: return WinTid.WinTid_Generell_Vrak;
                        case 111: return WinTid.Wintid_Report_RowNumber;
                        case 112: return WinTid.Wintid_Report_AutomaticSequenceNumber;
                        case (int)ProductionExportFieldEnum.ExternalEmployeeId: return WinTid.Wintid_Export_ExternalEmployeeId;
                        case (int)ProductionExportFieldEnum.WeekNr: return WinTid.Wintid_Calender_WeekNumber;
                        case (int)ProductionExportFieldEnum.CurrentDate: return WinTid.WinTid_General_CurrentDate;
                        case (int)ProductionExportFieldEnum.EmployeeDateOfBirth: return WinTid.EmployeeDateOfBirth;
                        case (int)ProductionExportFieldEnum.CountryCode: return WinTid.CountryCode;
                        case (int)ProductionExportFieldEnum.ExternalPositionId: return WinTid.ExternalPositionId;
                        case (int)ProductionExportFieldEnum.CorrelationId: return WinTid.CorrelationId;
                    }

                    headerText = ((ProductionExportFieldEnum)fieldId).ToString();
                    break;

                case ExportTypeEnum.F:
                    switch (fieldId)
                    {
                        case 113: return WinTid.Wintid_Export_EmployeePositionId;
                        case 1: return WinTid.Wintid_Export_EmployeeWageNumber;
                        case 2: return WinTid.Wintid_Export_FirmId;
                        case 3: return WinTid.Wintid_Export_DepartmentId;
                        case 4: return WinTid.Wintid_Export_DepartmentIdAlfa;
                        // Type F maps 5 and 6 to start date and end date, rather than to date and
                        // period start as the other types do.
                        case 5: return WinTid.Startdato;
                        case 6: return WinTid.Sluttdato;
                        case 7: return WinTid.Wintid_Export_WageType;
                        case 8: return WinTid.WinTid_Generell_Resultat;
                        case 9: return WinTid.Wintid_Export_NumberOfCalendarDays;
                        case 10: return WinTid.Wintid_Export_ResultInWorkingDay;
                        case 11: return WinTid.WinTid_Leder_Prosent;
                        // In type F, 13 is the job category and 12 the fixed value. Type C uses 16
                        // and 10 for these.
                        case 13: return WinTid.JobCategoryId;
                        case 12: return WinTid.Wintid_Export_Fixed_value;
                        case 101: return WinTid.Wintid_Export_EmployeePersonNumber;
                        case 105: return WinTid.Wintid_Export_TransactionCounter;
                        case 106: return WinTid.Wintid_Export_FreeText;
                        case 111: return WinTid.Wintid_Report_RowNumber;
                        case (int)AbsenceExportFieldEnum.ExternalEmployeeId: return WinTid.Wintid_Export_ExternalEmployeeId;
                        case (int)AbsenceExportFieldEnum.EmployeeDateOfBirth: return WinTid.EmployeeDateOfBirth;
                        case (int)AbsenceExportFieldEnum.ExternalPositionId: return WinTid.ExternalPositionId;
                        case (int)AbsenceExportFieldEnum.CorrelationId: return WinTid.CorrelationId;
                    }

                    headerText = ((AbsenceExportFieldEnum)fieldId).ToString();
                    break;

                // Type A has its own numbering: 0 to 3 and 103 to 105 map to other resources than
                // the same numbers do in the other types.
                case ExportTypeEnum.A:
                    switch (fieldId)
                    {
                        case 105: return WinTid.WinTid_Generell_EmployeePositionId;
                        case 1: return WinTid.WinTid_Generell_Dato;
                        case 2: return WinTid.Wintid_Export_WorkHours;
                        case 103: return WinTid.Wintid_Report_FromTime;
                        case 104: return WinTid.Wintid_Report_ToTime;
                        case 0: return WinTid.Wintid_Export_ExternalEmployeeId;
                        case 3: return WinTid.Wintid_Export_Fixed_value;
                        case (int)SchemaTimeExportFieldEnum.CurrentDate: return WinTid.WinTid_General_CurrentDate;
                        case (int)SchemaTimeExportFieldEnum.ExternalPositionId: return WinTid.ExternalPositionId;
                        case (int)SchemaTimeExportFieldEnum.CorrelationId: return WinTid.CorrelationId;
                    }

                    headerText = ((SchemaTimeExportFieldEnum)fieldId).ToString();

                    break;
                // Type H maps ids 0 to 5 directly. Any other id falls back to the enum-name
                // lookup.
                case ExportTypeEnum.H:
                    switch (fieldId)
                    {
                        case 0: return WinTid.PersonaliaAnsattNr;
                        case 1: return WinTid.HogiaExportStartDag;
                        case 2: return WinTid.HogiaExportStartTid;
                        case 3: return WinTid.HogiaExportSlutDag;
                        case 4: return WinTid.HogiaExportSlutTid;
                        case 5: return WinTid.Wintid_Export_Length;

                    }

                    headerText = ((HogiaSchemaExportFieldEnum)fieldId).ToString();
                    break;
                // The S cases are listed out of numeric order, but each id from 0 to 7 has exactly
                // one resource.
                case ExportTypeEnum.S:
                    switch (fieldId)
                    {
                        case 3: return WinTid.Wintid_Export_EmployeePositionId;
                        case 6: return WinTid.Wintid_Export_EndDatePeriod;
                        case 5: return WinTid.Wintid_Export_Fillcharacter;
                        case 0: return WinTid.Wintid_Export_FirmId;
                        case 2:  return WinTid.WinTid_Generell_Periode;
                        case 4: return WinTid.Wintid_Export_StartDatePeriod;
                        case 1: return WinTid.TransactionType;
                        case 7: return WinTid.Wintid_Export_WorkHours;
                    }

                    headerText = ((SweedishSchemaExportFieldEnum) fieldId).ToString();
                    break;
            }

            // Export types with no case here leave headerText empty, so the lookup uses the bare
            // "Wintid_Export_" key.
            string translation = WinTid.ResourceManager.GetString("Wintid_Export_"+ headerText);
            if (translation == null)
            {
                // A missing resource is only logged, and null is returned. Callers that add the
                // result to a list can then hold a null header.
                Log.Info("Resource missing for Wintid_Export_" + headerText);
            }
            // The result is whatever the resource lookup gave, null included, so callers must
            // accept a null header.
            return translation;
        }

        /// <summary>
        /// Returns every validation message instead of throwing. An empty list means the setup
        /// passed all the checks that apply to its format and family.
        /// </summary>
        public List<ValidationModel> ValidateExportConfiguration(ExportSetupCargo setup,bool isDepartmentNumberAlpha, string newlineCharacter = "<br/>")
        {
            return this.ValidateExportConfiguration(setup, isDepartmentNumberAlpha, null, newlineCharacter);
        }

        /// <summary>
        /// useValidFormatsText can only be set through this internal overload. The public overload
        /// leaves it false, so its format messages never list the accepted formats.
        /// </summary>
        internal List<ValidationModel> ValidateExportConfiguration(ExportSetupCargo setup, bool isDepartmentNumberAlpha, ITransactionHelper transaction, string newlineCharacter = "<br/>", bool useValidFormatsText = false)
        {
            Log.TraceEntry(new object[] { setup, isDepartmentNumberAlpha, transaction, newlineCharacter, useValidFormatsText });
            ITransactionHelper transactionHelper = DataHelper.GetTransactionObject(transaction);
 
            try
            {
                List<ValidationModel> validationModels = new List<ValidationModel>();
                // These values are stored in fields and used by the helper validators, which makes
                // an instance unsafe to share between validations running at the same time.
                useValidFormats = useValidFormatsText;
                localNewLineCharacter = newlineCharacter;
                // The name must have between 1 and 256 characters once trimmed. A name of only
                // spaces fails the same way an empty name does.
                if (string.IsNullOrEmpty(setup.SetupName) || setup.SetupName.Trim().Length == 0 ||
                    setup.SetupName.Trim().Length > 256)
                {

                    // The message shows the 1 to 256 range from the check above.
                    string message = WinTid.SetupName + ": " + string.Format(WinTid.Validation_FieldMustBeBetween, 0, 0, 0, 1, 0, 256);
                    validationModels.Add(new ValidationModel(message, ExportSetupValidationTypeEnum.Name));
                }
                // Table and JSON setups have no file name, so the 1 to 250 character rule only
                // applies to the file-based formats.
                if (setup.Format != (int)ExportSetupFormatEnum.Table && setup.Format != (int)ExportSetupFormatEnum.Json)
                {
                    if (setup.FileName == null || string.IsNullOrEmpty(setup.FileName) || setup.FileName.Trim().Length == 0 ||
                        setup.FileName.Trim().Length > 250)
                    {
                        // The file name message uses the same resource with the 1 to 250 range
                        // from its check.
                        string message = WinTid.MinTid_Export_Filename + ": " + string.Format(WinTid.Validation_FieldMustBeBetween, 0, 0, 0, 1, 0, 250);
                        validationModels.Add(new ValidationModel(message, ExportSetupValidationTypeEnum.FileName));
                    }
                }
                // The file path is checked for every format, JSON and table included.
                // ValidateFilePath itself decides whether a prefix rule applies, based on the
                // transfer option.
                validationModels.AddRange(ValidateFilePath(setup.FilePath, setup.ExportTransferOptionEnum, transactionHelper));
                // The API checks only act on JSON setups with API transfer, and they add at most
                // one message.
                this.ValidateApiConfigurationIfUsed(setup, ref validationModels);

                // The mandatory flags are reset before any row validation, because each row
                // validator sets them and then checks them at its end.
                BuildMandatoryList();
                // The employee auxiliary info is read once and passed to every row validator. Its
                // keys are the accepted formats for free-text fields.
                var auxInfo = AnsattService.ListAuxiliaryInfoEmployee(transactionHelper);
                // Exactly one family is validated, and the order matters: various, then schema
                // time, then absence. A setup marked as none of these gets only the general
                // checks.
                if (setup.IsVariousExport)
                {
                    GenerateVariousComboList(setup, isDepartmentNumberAlpha);
                    // Each row validator returns at once unless the setup's format matches, so
                    // calling all three means only the matching one does any work.
                    ValidateXmlRows(setup, this._variousFieldList, this._variousFields, auxInfo, ref validationModels);
                    ValidateJsonRows(setup, this._variousFieldList, this._variousFields, auxInfo, ref validationModels);
                    this.ValidateRows(setup, this._variousFieldList, auxInfo, ref validationModels);
                }
                else if (setup.IsSchemaTimeExport)
                {
                    this.GenerateSchemaTimeComboList(setup);
                    // Schema time setups have no JSON row validation, so JSON rows of such a setup
                    // are not checked here.
                    this.ValidateXmlRows(setup, _schemaFieldList, _schemaFields, auxInfo, ref validationModels);
                    this.ValidateRows(setup, _schemaFieldList, auxInfo, ref validationModels);
                }
                else if (setup.IsAbsenceExport)
                {
                    // Absence setups run the XML, JSON and plain row validators, as the various
                    // family does.
                    this.GenerateAbsenceComboList(setup, isDepartmentNumberAlpha);
                    ValidateXmlRows(setup, this._absenceFieldList, this._absenceFields, auxInfo, ref validationModels);
                    ValidateJsonRows(setup, this._absenceFieldList, this._absenceFields, auxInfo, ref validationModels);
                    this.ValidateRows(setup, this._absenceFieldList, auxInfo, ref validationModels);
                }

                Log.TraceExit(validationModels);
                // The list is returned only on success. On an exception, an owned transaction is
                // aborted and the exception propagates, so the caller never gets a partial list.
                return validationModels;
            }
            catch (Exception e)
            {
                Log.TraceCatch("Failure validating export configuration", e);
                if (transaction == null)
                {
                    transactionHelper.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    transactionHelper.FinalizeTransaction();
                }
            }
        }

        public (bool Enabled, string Prefix) GetExportPathPrefix(ExportSetupTransfer? exportTransferOption)
        {
            return GetExportPathPrefix(exportTransferOption, null);
        }

        /// <summary>
        /// Returns whether a path prefix is enforced, and which prefix applies. The lambda receives
        /// the transaction t, which is used for the feature flag and system value reads.
        /// </summary>
        internal (bool Enabled, string Prefix) GetExportPathPrefix(ExportSetupTransfer? exportTransferOption, ITransactionHelper transaction)
        {
            return DataHelper.TransactionWrapper(transaction, t =>
            {
                // Only file transfer has a prefix rule. A null transfer option also lands here and
                // turns the check off.
                if (exportTransferOption != ExportSetupTransfer.FileArea)
                {
                    return (false, null);
                }

                // A new FeatureFlagService is created for each call, and the flag is looked up by
                // a fixed name.
                var featureFlagService = new FeatureFlagService();
                // The feature flag decides whether prefix enforcement applies. When it is off, no
                // prefix is read from the system values.
                if (!featureFlagService.IsEnabled("Export.EnforceExportPathPrefix", t))
                {
                    return (false, null);
                }

                // The ?. guard gives null when no system value is found, which is then treated
                // like a blank value.
                var prefix = this._grunndataService.GetWtSystemValue(wtSystemNokkelEnum.manual_export_file_path_start, t)?.Value;

                // A prefix that is blank or whitespace is returned as null, while Enabled stays
                // true. ValidateFilePathPrefix then reports a missing system prefix.
                return (true, string.IsNullOrWhiteSpace(prefix) ? null : prefix);
            });
        }

        public void ThrowIfFilePathInvalid(string filePath, ExportSetupTransfer? exportTransferOption)
        {
            ThrowIfFilePathInvalid(filePath, exportTransferOption, null);
        }

        /// <summary>
        /// All messages from ValidateFilePath are joined with Environment.NewLine into one
        /// ValidationException. Callers that need a list should call ValidateFilePath instead.
        /// </summary>
        internal void ThrowIfFilePathInvalid(string filePath, ExportSetupTransfer? exportTransferOption, ITransactionHelper transaction)
        {
            DataHelper.TransactionWrapper(transaction, t =>
            {
                var validation = this.ValidateFilePath(filePath, exportTransferOption, t);
                if (validation.Any())
                {
                    throw new ValidationException(string.Join(Environment.NewLine, validation.Select(v => v.Message)));
                }
            });
        }

        public List<ValidationModel> ValidateFilePath(string filePath, ExportSetupTransfer? exportTransferOption)
        {
            return ValidateFilePath(filePath, exportTransferOption, null);
        }

        /// <summary>
        /// Each call returns at most one FilePath message: for an empty path, for a path that fails
        /// the structural checks, or from the prefix check.
        /// </summary>
        internal List<ValidationModel> ValidateFilePath(string filePath, ExportSetupTransfer? exportTransferOption, ITransactionHelper transaction)
        {
            return DataHelper.TransactionWrapper(transaction, t =>
            {
                var validationModels = new List<ValidationModel>();

                // The prefix setting is read before the empty-path check, because an empty path is
                // judged by whether enforcement is on.
                var (isEnabled, prefix) = this.GetExportPathPrefix(exportTransferOption, t);

                // An empty path is only an error while enforcement is on. Otherwise an empty path
                // is accepted without further checks.
                if (string.IsNullOrEmpty(filePath))
                {
                    if (isEnabled)
                    {
                        var validation = WinTid.Wintid_Export_FilePath + ": " + WinTid.ExportFilePathError;
                        validationModels.Add(new ValidationModel(validation, ExportSetupValidationTypeEnum.FilePath));
                    }
                    return validationModels;
                }

                //Check for path tricks
                var havingInvalidChars = Path.GetInvalidPathChars().Intersect(filePath).Any();
                // The path is split on both separator kinds, so "a/../b" and "a\..\b" are both
                // caught. Only a segment that is exactly ".." counts, so a name like "..x" passes.
                var havingNavigationTokens = filePath.Split(new []{'\\', '/'}).Any(dir => dir == "..");
                // More than one colon is rejected. A single drive colon such as "C:\out" still
                // passes, but "C:\out\f:x" is refused.
                var havingStreamSteganography = filePath.Count(c => c == ':') > 1;

                // On the first structural problem the method returns at once, so the prefix check
                // never runs on such a path and only one Directory message is produced.
                if (havingInvalidChars || havingNavigationTokens || havingStreamSteganography)
                {
                    var validation = WinTid.Wintid_Export_FilePath + ": " + WinTid.Wintid_Export_InvalidFilePath;
                    validationModels.Add(new ValidationModel(validation, ExportSetupValidationTypeEnum.FilePath));
                    return validationModels;
                }

                // The prefix check only runs once the path has passed the structural checks above.
                return ValidateFilePathPrefix(filePath, isEnabled, prefix);
            });
        }

        /// <summary>
        /// Returns no message when enforcement is off. Otherwise it returns one message when the
        /// prefix is missing, when the path is outside it, or when either value cannot be resolved.
        /// </summary>
        private static List<ValidationModel> ValidateFilePathPrefix(string filePath, bool enforced, string prefix)
        {
            var validationModels = new List<ValidationModel>();
            // When enforcement is off, every path that passed the structural checks is accepted,
            // whatever the stored prefix is.
            if (!enforced)
            {
                return new List<ValidationModel>();
            }

            // Enforcement is on but the system value is blank. Every path is then rejected with
            // FilePathStartMissingInSystem, because there is nothing to compare against.
            if (string.IsNullOrWhiteSpace(prefix))
            {
                var validation = WinTid.Wintid_Export_FilePath + ": " + WinTid.FilePathStartMissingInSystem;
                validationModels.Add(new ValidationModel(validation, ExportSetupValidationTypeEnum.FilePath));
                return validationModels;
            }

            try
            {
                // Both sides go through Path.GetFullPath, so relative parts are resolved against
                // the process's current directory before the two are compared.
                var fullPath = Path.GetFullPath(filePath);
                // The prefix goes through the same resolution as the path, so a relative prefix is
                // resolved against the same current directory.
                var expectedPrefixDir = Path.GetFullPath(prefix);

                // A trailing separator is added to the prefix so that "D:\exp" does not match
                // "D:\export\file". With the separator, only "D:\exp\..." passes.
                if (!expectedPrefixDir.EndsWith(Path.DirectorySeparatorChar.ToString()))
                {
                    // For example, a prefix of D:\exp becomes D:\exp\ before the comparison.
                    expectedPrefixDir = expectedPrefixDir + Path.DirectorySeparatorChar;
                }

                // StringComparison.OrdinalIgnoreCase for case insensitive file system
                if (!fullPath.StartsWith(expectedPrefixDir, StringComparison.OrdinalIgnoreCase))
                {
                    // This is reached, for example, for D:\other\f.txt against the prefix D:\exp.
                    // With case ignored, d:\EXP\out\f.txt still passes.
                    var validation = WinTid.Wintid_Export_FilePath + ": " + WinTid.ExportFilePathPrefixViolation;
                    validationModels.Add(new ValidationModel(validation, ExportSetupValidationTypeEnum.FilePath));
                }
            }
            catch (Exception)
            {
                // Any exception from resolving the paths becomes this one message, and the
                // exception itself is not logged.
                var validation = WinTid.Wintid_Export_FilePath + ": " + WinTid.ExportFilePathError;
                validationModels.Add(new ValidationModel(validation, ExportSetupValidationTypeEnum.FilePath));
            }

            return validationModels;
        }

        /// <summary>
        /// Only JSON setups with API transfer are checked. For them, a missing configuration, a URL
        /// that is empty or longer than 256 characters, or HTTP credentials that fail the checks
        /// all produce the same single message.
        /// </summary>
        private void ValidateApiConfigurationIfUsed(ExportSetupCargo setup, ref List<ValidationModel> validationModels)
        {
            if (setup.Format != (int)ExportSetupFormatEnum.Json || setup.ExportTransferOptionEnum != ExportSetupTransfer.API)
            {
                return;
            }

            // hasError is true when the configuration is valid. It is set to false on each
            // failure, and a single message is added when it ends up false.
            var hasError = true;
            if (setup.ApiConfiguration == null)
            {
                hasError = false;
            }
            else
            {
                var url = setup.ApiConfiguration.Url;
                if (string.IsNullOrEmpty(url) || url.Length > 256)
                {
                    hasError = false;
                }

                // For HTTP authentication the credentials must be valid as well as the URL.
                if (setup.ApiConfiguration.AuthType == ApiAuthType.Http)
                {
                    // Combining with && means valid credentials cannot clear a failure already
                    // found on the URL.
                    hasError = hasError && this.IsApiHttpConfigurationValid(setup);
                }
            }

            if (!hasError)
            {
                validationModels.Add(new ValidationModel(WinTid.ExportConfigurationApiConfigurationInvalidError, ExportSetupValidationTypeEnum.ApiConfiguration));
            }
        }

        /// <summary>
        /// Called only for HTTP authentication, after the configuration was found to be non-null.
        /// </summary>
        private bool IsApiHttpConfigurationValid(ExportSetupCargo setup)
        {
            var userId = setup.ApiConfiguration.UserId;
            var pass = setup.ApiConfiguration.Password;

            // User id and password must each have between 1 and 80 characters.
            if (string.IsNullOrEmpty(userId) || userId.Length > 80)
            {
                return false;
            }

            if (string.IsNullOrEmpty(pass) || pass.Length > 80)
            {
                return false;
            }

            return true;
        }

        private void AddValidationModelIfItDoesntExist(ValidationModel model, ref List<ValidationModel> validationModels)
        {
            // A message is a duplicate when the message text, row and type all match. The same
            // message on another row is still added.
            if (validationModels
                .Any(x => x.Message == model.Message && x.RowOrderId == model.RowOrderId && x.Type == model.Type))
            {
                return;
            }

            validationModels.Add(model);
        }

        /// <summary>
        /// True when any row with the given name is a root node. A null name only matches rows
        /// whose XmlFieldName is also null.
        /// </summary>
        private bool IsRootTypeNode(RelationCargoList<ExportSetupXMLFormatCargo> items, string parent)
        {
            return items.Any(x => x.XmlFieldName == parent && x.XmlNodeTypeID == (int) XMLNodeTypeEnum.RootType);
        }

        /// <summary>
        /// Checks one JSON or XML name and gathers its messages, each ending in
        /// localNewLineCharacter, into errorMessage. isJson only decides which resource texts are
        /// used. For example, "1 ab" gets the blank-space message, the first-letter message and, at
        /// the space, the special-character message.
        /// </summary>
        private bool ValidateFieldNameForJsonOrXml(string fieldName, out string errorMessage, bool isJson)
        {
            var validFieldName = true;
            var hasMoreCharsToCheck = true;
            // The first character is read before anything else, so an empty name would throw.
            // Callers only pass names that are non-empty after trimming.
            var firstChar = Convert.ToChar(fieldName.Substring(0, 1));
            errorMessage = "";
            // Only spaces inside the trimmed name count. Leading or trailing spaces are not
            // reported by this check.
            if (fieldName.Trim().IndexOf(" ", StringComparison.Ordinal) > 0)
            {
                validFieldName = false;
                errorMessage += (isJson ? WinTid.JsonFieldHasBlankSpace : WinTid.Wintid_Export_BlankFieldName) + localNewLineCharacter;
            }

            // The first character must be an ASCII letter. For example, "1abc" and "_abc" both
            // fail here.
            if (!((firstChar >= 'a' && firstChar <= 'z') || (firstChar >= 'A' && firstChar <= 'Z')))
            {
                validFieldName = false;
                errorMessage += (isJson ? WinTid.JsonFieldNameStartedWithInvalidCharacter : WinTid.Wintid_Export_InvalidCharInFieldName) + localNewLineCharacter;
            }

            // Every character may be a letter, digit, underscore or dot. The loop stops at the
            // first character that is not, so at most one special-character message is added.
            while (hasMoreCharsToCheck && fieldName.Length > 0)
            {
                // The name is used up one character at a time from the front, so the loop ends
                // when the name is empty or at the first character that is not allowed.
                firstChar = Convert.ToChar(fieldName.Substring(0, 1));
                fieldName = fieldName.Substring(1, fieldName.Length - 1);
                if (!(firstChar >= 'a' && firstChar <= 'z') && !(firstChar >= 'A' && firstChar <= 'Z') && firstChar != '_' && firstChar != '.' && !(firstChar >= '0' && firstChar <= '9'))
                {
                    validFieldName = false;
                    hasMoreCharsToCheck = false;
                    errorMessage += isJson ? WinTid.JsonFieldNameHasSomeInvalidSpecialCharacters : WinTid.Wintid_Export_InvalidSpecialCharInFieldName + localNewLineCharacter;
                }
            }
            // The result is false when any of the three checks failed. errorMessage may then hold
            // up to three messages.
            return validFieldName;
        }

        /// <summary>
        /// The cell content is the translated header text, so these checks compare it with resource
        /// strings rather than with field ids. Any field whose header equals one of these texts is
        /// treated as a date.
        /// </summary>
        private bool IsDateTypeContent(string cellContent)
        {
            return cellContent == WinTid.WinTid_Generell_Dato || cellContent == WinTid.WinTid_General_CurrentDate || cellContent == WinTid.Wintid_Export_StartDatePeriod
                   || cellContent == WinTid.Wintid_Export_EndDatePeriod || cellContent == WinTid.Wintid_Export_DateType || cellContent == WinTid.Startdato || cellContent == WinTid.Sluttdato || cellContent == WinTid.EmployeeDateOfBirth;
        }

        /// <summary>
        /// The JSON validator uses this test. There, these contents are only checked against the
        /// 256-character value limit.
        /// </summary>
        private bool IsStaticTypeContent(string cellContent)
        {
            return cellContent == WinTid.Wintid_Export_GenericType || cellContent == WinTid.Wintid_Export_Fixed_value ||
                   cellContent == WinTid.Wintid_Export_UserInput;
        }

        /// <summary>
        /// Free-text fields take their format from the keys of the employee auxiliary info, and
        /// that is checked by the callers.
        /// </summary>
        private bool IsFreeTextTypeContent(string cellContent)
        {
            return cellContent == WinTid.Wintid_Export_FreeText;
        }

        private bool IsHourOrPercentTypeContent(string cellContent)
        {
            return IsPercentTypeContent(cellContent) || IsHourTypeContent(cellContent);
        }

        /// <summary>
        /// Only the percent header counts here. Percent content is checked against the percentage
        /// list, and every other hour-like content against the hour list.
        /// </summary>
        private bool IsPercentTypeContent(string cellContent)
        {
            return cellContent == WinTid.WinTid_Leder_Prosent;
        }

        /// <summary>
        /// Result, result in hours and work hours all share the hour format rules.
        /// </summary>
        private bool IsHourTypeContent(string cellContent)
        {
            return cellContent == WinTid.WinTid_Generell_Resultat || cellContent == WinTid.Wintid_Export_ResultInHour ||
                   cellContent == WinTid.Wintid_Export_WorkHours;
        }

        private bool ValidatePercentageFormat(string target)
        {
            bool isValid = true;
            if (!string.IsNullOrEmpty(target))
            {
                // A format is valid only when it equals one of the listed formats after trimming
                // the list entry, not the input. An empty format counts as valid.
                isValid = _percentageFormats.Exists(p => p.Trim() == target);
            }
            return isValid;
        }

        private bool ValidateSubstringFormat(string target)
        {
            // The format must be the substring keyword up to "(", then an integer, a comma, an
            // integer, and ")" as the very last character. For example, "substring(2,5)" passes if
            // the keyword matches _substringFormat.
            int startIndex = target.IndexOf("(", StringComparison.Ordinal);
            // For example, "substring2,5)" fails here because it has no "(".
            if (startIndex < 0)
            {
                return false;
            }
            // Only the input is lowercased, so the keyword in _substringFormat must already be
            // lowercase for any input to match.
            if (target.Substring(0, startIndex + 1).ToLower() != _substringFormat.Substring(0, _substringFormat.IndexOf("(", StringComparison.Ordinal) + 1))
            {
                return false;
            }
            int commaIndex = target.IndexOf(",", StringComparison.Ordinal);
            if (commaIndex < 0)
            {
                return false;
            }
            int number;
            // int.TryParse accepts surrounding spaces and a sign, so if the keyword matches,
            // "substring( -1, 3)" is also accepted.
            if (!int.TryParse(target.Substring(startIndex + 1, commaIndex - startIndex - 1), out number))
            {
                return false;
            }
            int endIndex = target.IndexOf(")", StringComparison.Ordinal);
            if (endIndex < 0)
            {
                return false;
            }
            if (!int.TryParse(target.Substring(commaIndex + 1, endIndex - commaIndex - 1), out number))
            {
                return false;
            }
            // Any text after the closing parenthesis fails, so "substring(1,2)x" is rejected.
            if (endIndex + 1 != target.Length)
            {
                return false;
            }
            return true;
        }

        // check if hour format is among acceptable list of hour format
        private bool ValidateHourFormat(string target)
        {
            // Uses the hour list in the same way that ValidatePercentageFormat uses the percentage
            // list.
            bool isValid = true;
            if (!string.IsNullOrEmpty(target))
            {
                isValid = _resultNrFormats.Exists(p => p.Trim() == target);
            }
            return isValid;
        }


        /// <summary>
        /// The note is added after the first format only. For example, the list ["0.00", "0"] gives
        /// "0.00(note)" + newline + "0" + newline, and then one more newline.
        /// </summary>
        private string GetFormatsForErrorMessages(IEnumerable<string> sourceList, string noteMessage)
        {
            // isFirstTimeAdd starts false, so the first format gets the note and every later one
            // only the line separator.
            var validFormats = "";
            var isFirstTimeAdd = false;
            foreach (var format in sourceList)
            {
                validFormats += format + (isFirstTimeAdd ? localNewLineCharacter : "(" +noteMessage+ ")" + localNewLineCharacter);
                if (!isFirstTimeAdd) isFirstTimeAdd = true;
            }
            validFormats += localNewLineCharacter;
            return validFormats;
        }
        private bool ValidateDateFormat(string target)
        {
            bool isValid = true;
            // The input itself is not trimmed, so a format with a leading space fails even when
            // its text without the space is listed.
            if (!string.IsNullOrEmpty(target))
            {
                // A date format is valid alone, or as a date format and a time format joined by
                // one space. For example, "dd.MM.yyyy HH:mm" passes if both parts are listed.
                isValid = _dateFormats.Exists(p => p.Trim() == target) || _dateFormats.Any(date => _timeFormats.Exists(time => (date.Trim() + " " + time.Trim()).Equals(target)));
            }
            return isValid;
        }

        /// <summary>
        /// Validates JSON rows when the setup is JSON. Each row gets its header text from
        /// formatFieldList, and is then checked for node type, duplicate names, name characters,
        /// missing parts and format. The mandatory check runs once, after all rows.
        /// </summary>
        private void ValidateJsonRows(ExportSetupCargo setup, IdOgStrengListe formatFieldList, List<int> fieldList, GeneriskIdOgCargoListe<string, AuxiliaryInfoEmployeeCargo> auxInfo, ref List<ValidationModel> validationModels)
        {
            if (setup.FormatEnum != ExportSetupFormatEnum.Json || setup.SetupJsonFormat == null)
            {
                return;
            }
            
            foreach (var jsonRow in setup.SetupJsonFormat)
            {
                // An id that is not in the list gives an empty string, which the missing-field
                // check below reports.
                var cellContent = this.GetFormattedCellContent(jsonRow, formatFieldList);
                // The generic JSON field must be an object or array node. A plain value node with
                // the generic field is an error.
                if (jsonRow.FieldID == (int)JsonRelatedNodesEnum.Generic && jsonRow.JsonNodeTypeId == JsonNodeTypeEnum.Value)
                {
                    var message = WinTid.JsonGenericFieldTypeIsOnlyAllowedWithObjectOrArrayNodeType;
                    AddValidationModelIfItDoesntExist(new ValidationModel(message, ExportSetupValidationTypeEnum.JsonRow, jsonRow.FieldOrderID), ref validationModels);
                }

                // This check and the one above cannot both fire for one row, because they test
                // opposite field ids.
                if (jsonRow.FieldID != (int) JsonRelatedNodesEnum.Generic)
                {
                    // Object and array nodes are reserved for the generic field. Any other field
                    // with these node types is flagged.
                    if (jsonRow.JsonNodeTypeId == JsonNodeTypeEnum.Object || jsonRow.JsonNodeTypeId == JsonNodeTypeEnum.Array)
                    {
                        var message = WinTid.ObjectAndArrayTypeCanOnlyBeAppliedForJsonGeneric;
                        AddValidationModelIfItDoesntExist(new ValidationModel(message, ExportSetupValidationTypeEnum.JsonRow, jsonRow.FieldOrderID), ref validationModels);
                    }
                }

                // The duplicate checks run before the name-character checks, so one row can
                // collect messages of both kinds.
                AddJsonValidationErrorsForDuplicateValuesIfExist(setup, jsonRow, formatFieldList, ref validationModels);

                string errorMessage;
                var fieldName = jsonRow.JsonFieldName?.Trim();
                // The untrimmed name is checked, but only when the trimmed name is not empty. A
                // blank name is reported later, as a missing mandatory column.
                if (!string.IsNullOrEmpty(fieldName) && !ValidateFieldNameForJsonOrXml(jsonRow.JsonFieldName, out errorMessage, true))
                {
                    AddValidationModelIfItDoesntExist(new ValidationModel(errorMessage, ExportSetupValidationTypeEnum.JsonRow, jsonRow.FieldOrderID), ref validationModels);
                }
                // The missing-part check also covers rows whose field id is not in the offered
                // list.
                AddJsonValidationErrorsIfFieldOrNodeMissing(cellContent, jsonRow, ref validationModels);
                // The format check is chosen by header text, so a row with empty content reaches
                // the substring branch and passes when it has no format.
                AddJsonValidationErrorsForSpecialFieldTypesIfExist(cellContent, jsonRow, auxInfo, ref validationModels);
                // Row validation also records which mandatory fields are present. The check at the
                // end depends on every row having been seen.
                ValidateMandatoryFields(setup, cellContent);
            }

            ValidateMandatoryFieldsInRows(setup, ref validationModels);
        }

        /// <summary>
        /// Exactly one format rule applies to each JSON row, chosen by its header text in this
        /// order: date, static, free text, hour or percent, and then substring.
        /// </summary>
        private void AddJsonValidationErrorsForSpecialFieldTypesIfExist(string cellContent, ExportSetupJsonFormatCargo jsonRow, GeneriskIdOgCargoListe<string, AuxiliaryInfoEmployeeCargo> auxInfo, ref List<ValidationModel> validationModels)
        {
            if (IsDateTypeContent(cellContent))
            {
                if (!ValidateDateFormat(jsonRow.Format))
                {
                    var message = WinTid.Wintid_Export_InvalidDateFormatError;
                    AddValidationModelIfItDoesntExist(new ValidationModel(message, ExportSetupValidationTypeEnum.JsonRow, jsonRow.FieldOrderID), ref validationModels);
                }
            }
            else if (IsStaticTypeContent(cellContent))
            {
                if (jsonRow.FieldValue?.Length > 256)
                {
                    var message = WinTid.Wintid_Export_FieldValueLengthError;
                    AddValidationModelIfItDoesntExist(new ValidationModel(message, ExportSetupValidationTypeEnum.JsonRow, jsonRow.FieldOrderID), ref validationModels);
                }
            }
            else if (IsFreeTextTypeContent(cellContent))
            {
                AddJsonValidationErrorsForFreeTextContentIfExist(jsonRow, auxInfo, ref validationModels);
            }
            else if (IsHourOrPercentTypeContent(cellContent))
            {
                AddJsonValidationErrorsForPercentAndHourTypeContentsIfExist(jsonRow, cellContent, ref validationModels);
            }
            else
            {
                AddJsonValidationErrorsForSubstringFormatIfExist(jsonRow, cellContent, ref validationModels);
            }
        }

        /// <summary>
        /// ContainsKey is checked first, so an id missing from the list gives an empty string
        /// instead of an exception.
        /// </summary>
        private string GetFormattedCellContent(ExportSetupJsonFormatCargo jsonRow, IdOgStrengListe formatFieldList)
        {
            var cellContent = formatFieldList.ContainsKey(jsonRow.FieldID) ? formatFieldList[jsonRow.FieldID] : "";
            return cellContent;
        }

        /// <summary>
        /// Adds one message for a row that lacks field content, a name or, for the generic field, a
        /// value. When both the generic value and something else are missing, the message that
        /// names the field value is chosen.
        /// </summary>
        private void AddJsonValidationErrorsIfFieldOrNodeMissing(string cellContent, ExportSetupJsonFormatCargo jsonRow, ref List<ValidationModel> validationModels)
        {
            // The node type text comes from the enum's ToString, which is never empty. The
            // nodeTypeMissing test therefore does not fire for a defined enum value.
            var nodeType = jsonRow.JsonNodeTypeId.ToString();
            var fieldAndNodeMissing = string.IsNullOrEmpty(cellContent);
            var nodeTypeMissing = string.IsNullOrEmpty(nodeType);
            var fieldNameMissing = string.IsNullOrEmpty(jsonRow.JsonFieldName);
            var itsTypeGenericAndValueIsEmpty = false;
            // Only the generic field needs its own FieldValue. It then gets the message that names
            // the field value.
            if (jsonRow.FieldID == (int)JsonRelatedNodesEnum.Generic)
            {
                // For any other field id, FieldValue is not required.
                itsTypeGenericAndValueIsEmpty = string.IsNullOrEmpty(jsonRow.FieldValue);
            }
            if (fieldAndNodeMissing || nodeTypeMissing || fieldNameMissing || itsTypeGenericAndValueIsEmpty)
            {
                // The row keeps at most one missing-part message, because the duplicate check
                // compares text, row and type.
                var message = itsTypeGenericAndValueIsEmpty ? WinTid.ExportMandatoryJsonColumnsAreEmptyWithFieldValue : WinTid.ExportMandatoryJsonColumnsAreEmpty;
                var validationModel = new ValidationModel(message, ExportSetupValidationTypeEnum.JsonRow, jsonRow.FieldOrderID);
                AddValidationModelIfItDoesntExist(validationModel, ref validationModels);
            }
        }

        /// <summary>
        /// Runs once for each row and compares it with every row of the setup, so for N rows there
        /// are N times N comparisons.
        /// </summary>
        private void AddJsonValidationErrorsForDuplicateValuesIfExist(ExportSetupCargo setup, ExportSetupJsonFormatCargo jsonRow, IdOgStrengListe formatFieldList, ref List<ValidationModel> validationModels)
        {
            foreach (ExportSetupJsonFormatCargo jsonRowB in setup.SetupJsonFormat)
            {
                // Other rows are compared by name without regard to case. The error is placed on
                // the other row, so with two clashing rows both get marked over the full loop.
                if (jsonRowB != jsonRow)
                {
                    var nodeName = jsonRowB.JsonFieldName;

                    if (!string.IsNullOrEmpty(nodeName))
                    {
                        // For example, rows named "Id" and "ID" clash. A row with a null name
                        // never matches, because the null compares unequal to any non-empty name.
                        if (jsonRow.JsonFieldName?.ToUpper() == nodeName.ToUpper())
                        {
                            var message = WinTid.SameJsonFieldError;
                            var validationModel = new ValidationModel(message, ExportSetupValidationTypeEnum.JsonRow, jsonRowB.FieldOrderID);
                            AddValidationModelIfItDoesntExist(validationModel, ref validationModels);
                        }

                    }
                }
                else
                {
                    // For the row itself, its name must differ from the name of the row that
                    // ParentFieldOrderID points at.
                    var parentNode =
                        setup.SetupJsonFormat.Find(x => x.FieldOrderID == jsonRow.ParentFieldOrderID)?.JsonFieldName;

                    if (!string.IsNullOrEmpty(parentNode) && !string.IsNullOrEmpty(jsonRow.JsonFieldName) &&
                        parentNode == jsonRow.JsonFieldName)
                    {
                        var message = WinTid.ExportConfigurationJsonFieldNameAndFieldGroupAreSame;
                        var validationModel = new ValidationModel(message, ExportSetupValidationTypeEnum.JsonRow, jsonRow.FieldOrderID);
                        AddValidationModelIfItDoesntExist(validationModel, ref validationModels);
                    }
                }
            }
        }

        private void AddJsonValidationErrorsForFreeTextContentIfExist(ExportSetupJsonFormatCargo jsonRow, GeneriskIdOgCargoListe<string, AuxiliaryInfoEmployeeCargo> auxInfo, ref List<ValidationModel> validationModels)
        {
            // The free-text format must be a key of the employee auxiliary info. A null format is
            // looked up as an empty key.
            if (!auxInfo.ContainsKey(jsonRow.Format ?? ""))
            {
                // The message names the bad format and then lists every valid key, joined with the
                // configured line separator.
                var message = WinTid.Wintid_Export_InvalidFreeTextIds + " " + jsonRow.Format + ".\r\n" +
                              "                                        " + WinTid.Wintid_Export_ValidFreeTextIdsAre +
                              " " + localNewLineCharacter + "\r\n" +
                              "                                        " +
                              string.Join(localNewLineCharacter, auxInfo.Keys) + " " + localNewLineCharacter;
                AddValidationModelIfItDoesntExist(new ValidationModel(message, ExportSetupValidationTypeEnum.JsonRow, jsonRow.FieldOrderID), ref validationModels);
            }
        }

        /// <summary>
        /// When Format is empty, the method returns after the not-specified message, so an
        /// invalid-format message is never added for the same row.
        /// </summary>
        private void AddJsonValidationErrorsForPercentAndHourTypeContentsIfExist(ExportSetupJsonFormatCargo jsonRow, string cellContent, ref List<ValidationModel> validationModels)
        {
            // Hour and percent fields need a format. With useValidFormats set, the accepted
            // formats are listed in the message.
            if (string.IsNullOrEmpty(jsonRow.Format))
            {
                // The accepted formats are listed only when useValidFormats is set. Percent
                // content lists the percentage formats and other content lists the hour formats.
                string errorMessage = useValidFormats ? localNewLineCharacter + WinTid.Wintid_Export_ValidFormats + localNewLineCharacter + "\r\n" +
                                                        "                                " + GetFormatsForErrorMessages(IsPercentTypeContent(cellContent) ? _percentageFormats : _resultNrFormats, WinTid.Wintid_Export_X100) : "";
                var errorString = cellContent + " - " + WinTid.Wintid_Export_FormatNotSpecified + errorMessage;
                AddValidationModelIfItDoesntExist(new ValidationModel(errorString, ExportSetupValidationTypeEnum.JsonRow, jsonRow.FieldOrderID), ref validationModels);
                return;
            }

            if (IsPercentTypeContent(cellContent))
            {
                if (!ValidatePercentageFormat(jsonRow.Format))
                {
                    string errorMessage = useValidFormats ? localNewLineCharacter + WinTid.Wintid_Export_ValidFormats + localNewLineCharacter + "\r\n" +
                                            "                                        " + GetFormatsForErrorMessages(_percentageFormats, WinTid.Wintid_Export_X100) : "";
                    var errorString = cellContent + " - " + WinTid.Wintid_Export_InvalidFormat + errorMessage;
                    AddValidationModelIfItDoesntExist(new ValidationModel(errorString, ExportSetupValidationTypeEnum.JsonRow, jsonRow.FieldOrderID), ref validationModels);
                }
            }
            else if (!ValidateHourFormat(jsonRow.Format))
            {
                string errorMessage = useValidFormats ? localNewLineCharacter + WinTid.Wintid_Export_ValidFormats + localNewLineCharacter + "\r\n" +
                                                        "                                        " + GetFormatsForErrorMessages(_resultNrFormats, WinTid.Wintid_Export_X100) : "";
                var errorString = cellContent + " - " + WinTid.Wintid_Export_InvalidFormat + errorMessage;
                AddValidationModelIfItDoesntExist(new ValidationModel(errorString, ExportSetupValidationTypeEnum.JsonRow, jsonRow.FieldOrderID), ref validationModels);
            }
        }

        /// <summary>
        /// An empty format passes, and any other format must follow the substring pattern.
        /// </summary>
        private void AddJsonValidationErrorsForSubstringFormatIfExist(ExportSetupJsonFormatCargo jsonRow, string cellContent, ref List<ValidationModel> validationModels)
        {
            // Other fields may have no format. When one is given, it must be a substring format.
            if (string.IsNullOrEmpty(jsonRow.Format))
            {
                return;
            }

            if (!this.ValidateSubstringFormat(jsonRow.Format))
            {
                var message = cellContent + " - " + WinTid.SubStringFormatValidation;
                AddValidationModelIfItDoesntExist(new ValidationModel(message, ExportSetupValidationTypeEnum.JsonRow, jsonRow.FieldOrderID), ref validationModels);
            }
        }

        /// <summary>
        /// Validates XML rows when the setup is XML. As for JSON, this covers names, missing parts
        /// and formats, and it also checks the tree shape: root nodes, parent links, and export
        /// fields placed under the same root parent. The mandatory check runs after all rows.
        /// </summary>
        private void ValidateXmlRows(ExportSetupCargo setup, IdOgStrengListe formatFieldList, List<int> fieldList, GeneriskIdOgCargoListe<string, AuxiliaryInfoEmployeeCargo> auxInfo, ref List<ValidationModel> validationModels)
        {
            if (setup.FormatEnum != ExportSetupFormatEnum.XML || setup.SetupXmlFormat == null)
            {
                return;
            }
            
            string parentNodeA = "";
            bool parentIsRootNode = false;
            foreach (var xmlRow in setup.SetupXmlFormat)
            {
                var fieldValue = formatFieldList.ContainsKey(xmlRow.FieldID) ? formatFieldList[xmlRow.FieldID] : "";
                var columnId = xmlRow.FieldID;
                // The node type name comes from the XMLNodeTypeEnum ToString, which is never
                // empty, so the empty node-type tests below only fail on an empty field or name.
                var nodeType = ((XMLNodeTypeEnum)xmlRow.XmlNodeTypeID).ToString();
                var fieldNameA = xmlRow.XmlFieldName;
                // The parent is found through ParentFieldOrderID. A row with no matching parent
                // gives null.
                var parentNode = setup.SetupXmlFormat.Find(x => x.FieldOrderID == xmlRow.ParentFieldOrderID)?.XmlFieldName;

                var didListContainCurrentFieldID = fieldList.Contains(columnId);
                // parentNodeA is set from the first row whose field id is an export field, and it
                // is then kept for every later row. The same-parent rule below compares against
                // that one parent.
                if (didListContainCurrentFieldID && string.IsNullOrEmpty(parentNodeA))
                {
                    parentNodeA = setup.SetupXmlFormat.Find(x => x.FieldOrderID == xmlRow.ParentFieldOrderID)?.XmlFieldName;
                    parentIsRootNode = IsRootTypeNode(setup.SetupXmlFormat, parentNodeA);
                }

                // Each row is compared with every row of the setup, so the work grows with the
                // square of the row count.
                foreach (var xmlRowB in setup.SetupXmlFormat)
                {
                    if (xmlRowB != xmlRow)
                    {
                        var columnIdB = xmlRowB.FieldID;
                        var nodeTypeB = ((XMLNodeTypeEnum) xmlRowB.XmlNodeTypeID).ToString();
                        var fieldNameB = xmlRowB.XmlFieldName;
                        var parentNodeB =
                            setup.SetupXmlFormat.Find(x => x.FieldOrderID == xmlRowB.ParentFieldOrderID)?.XmlFieldName;

                        // check if a root node is below root path, in that case sifferent rows needs to be set
                        //Root node + descendant = no match
                        if (!string.IsNullOrEmpty(nodeTypeB) && nodeType == nodeTypeB && xmlRowB.XmlNodeTypeID == (int)XMLNodeTypeEnum.RootType)
                        {
                            var message = WinTid.Wintid_Export_BelowRootError;
                            var validationModel = new ValidationModel(message, ExportSetupValidationTypeEnum.XmlRow, xmlRowB.FieldOrderID);
                            AddValidationModelIfItDoesntExist(validationModel, ref validationModels);
                        }

                        if (!string.IsNullOrEmpty(fieldNameB))
                        {
                            // For example, "Name" and "NAME" clash. The message goes on the other
                            // row, as in the JSON check.
                            if (fieldNameA?.ToUpper() == fieldNameB.ToUpper())
                            {
                                var message = WinTid.Wintid_Export_SameXMLFieldError;
                                var validationModel = new ValidationModel(message, ExportSetupValidationTypeEnum.XmlRow, xmlRowB.FieldOrderID);
                                AddValidationModelIfItDoesntExist(validationModel, ref validationModels);
                            }
                        }

                        // check for nodes below row-node type with same parent, in that case one of them must be split to a separate item
                        //Root may have multiple descendants
                        //Descendant may have multiple jobs/actions as ancestors
                        //Descedant may not have multiple Root node ancestors
                        if (!string.IsNullOrEmpty(parentNodeB) && parentNodeA == parentNodeB &&
                            parentIsRootNode && xmlRowB.XmlNodeTypeID == (int)XMLNodeTypeEnum.FieldType &&
                            fieldList.Contains(columnIdB))
                        {
                            var message = WinTid.Wintid_Export_ExportTypefieldMappingBelowRoot;
                            var validationModel = new ValidationModel(message, ExportSetupValidationTypeEnum.XmlRow, xmlRowB.FieldOrderID);
                            AddValidationModelIfItDoesntExist(validationModel, ref validationModels);
                        }
                    }
                    else
                    {
                        // A row whose name equals its parent's name is an error on that row.
                        var parentNodeBelow = setup.SetupXmlFormat.Find(x => x.FieldOrderID == xmlRow.ParentFieldOrderID)?.XmlFieldName;

                        if (!string.IsNullOrEmpty(parentNodeBelow) && !string.IsNullOrEmpty(xmlRow.XmlFieldName) &&
                            parentNodeBelow == xmlRow.XmlFieldName)
                        {
                            var message = WinTid.Wintid_Export_SameNamesError;
                            var validationModel = new ValidationModel(message, ExportSetupValidationTypeEnum.XmlRow, xmlRow.FieldOrderID);
                            AddValidationModelIfItDoesntExist(validationModel, ref validationModels);
                        }
                    }
                }

                string errorMessage;
                var fieldName = xmlRow.XmlFieldName?.Trim();
                // As for JSON, the name characters are checked only when the trimmed name is not
                // empty.
                if (!string.IsNullOrEmpty(fieldName) && !ValidateFieldNameForJsonOrXml(xmlRow.XmlFieldName, out errorMessage, false))
                {
                    var validationModel = new ValidationModel(errorMessage, ExportSetupValidationTypeEnum.XmlRow, xmlRow.FieldOrderID);
                    AddValidationModelIfItDoesntExist(validationModel, ref validationModels);
                }


                // Root and group rows must map to the generic field, and any other content on them
                // is an error.
                if (!string.IsNullOrEmpty(fieldValue) && !string.IsNullOrEmpty(nodeType))
                {
                    if (xmlRow.XmlNodeTypeID == (int)XMLNodeTypeEnum.RootType || xmlRow.XmlNodeTypeID == (int)XMLNodeTypeEnum.GroupType)
                    {
                        if (fieldValue != WinTid.Wintid_Export_GenericType)
                        {
                            var message = WinTid.Wintid_Export_GenericTypeError;
                            var validationModel = new ValidationModel(message, ExportSetupValidationTypeEnum.XmlRow, xmlRow.FieldOrderID);
                            AddValidationModelIfItDoesntExist(validationModel, ref validationModels);
                        }
                    }
                }
                // Item and Action nodes need a parent. The error is only raised when the row has a
                // name, because an unnamed row already gets the mandatory-column error.
                if ((xmlRow.XmlNodeTypeID == (int)XMLNodeTypeEnum.GroupType || xmlRow.XmlNodeTypeID == (int)XMLNodeTypeEnum.FieldType) && string.IsNullOrEmpty(parentNode?.Trim()))
                {
                    if (!string.IsNullOrEmpty(xmlRow.XmlFieldName?.Trim()))
                    {
                        var message = WinTid.Wintid_Export_EmptyFieldGroupError;
                        var validationModel = new ValidationModel(message, ExportSetupValidationTypeEnum.XmlRow, xmlRow.FieldOrderID);
                        AddValidationModelIfItDoesntExist(validationModel, ref validationModels);
                    }

                }

                // A row without a mapped field, node type or name gets the mandatory-column
                // message.
                if (string.IsNullOrEmpty(fieldValue) || string.IsNullOrEmpty(nodeType) || string.IsNullOrEmpty(fieldNameA))
                {
                    var message = WinTid.Wintid_Export_MadatoryColumnError;
                    var validationModel = new ValidationModel(message, ExportSetupValidationTypeEnum.XmlRow, xmlRow.FieldOrderID);
                    AddValidationModelIfItDoesntExist(validationModel, ref validationModels);
                }
                // Exactly one format rule applies per row, chosen by header text as in the JSON
                // validator, with the static check written out here.
                if (IsDateTypeContent(fieldValue))
                {
                    if (!ValidateDateFormat(xmlRow.Format))
                    {
                        var message = WinTid.Wintid_Export_InvalidDateFormatError;
                        var validationModel = new ValidationModel(message, ExportSetupValidationTypeEnum.XmlRow, xmlRow.FieldOrderID);
                        AddValidationModelIfItDoesntExist(validationModel, ref validationModels);
                    }
                }
                else if (fieldValue == WinTid.Wintid_Export_GenericType || fieldValue == WinTid.Wintid_Export_Fixed_value ||
                         fieldValue == WinTid.Wintid_Export_UserInput)
                {
                    if (xmlRow.FieldValue?.Length > 256)
                    {
                        var message = WinTid.Wintid_Export_FieldValueLengthError;
                        var validationModel = new ValidationModel(message, ExportSetupValidationTypeEnum.XmlRow, xmlRow.FieldOrderID);
                        AddValidationModelIfItDoesntExist(validationModel, ref validationModels);
                    }
                }
                else if (IsFreeTextTypeContent(fieldValue))
                {
                    if (!auxInfo.ContainsKey(xmlRow.Format ?? ""))
                    {
                        var message = WinTid.Wintid_Export_InvalidFreeTextIds + " " + xmlRow.Format + ".\r\n" +
                                      "                                        " + WinTid.Wintid_Export_ValidFreeTextIdsAre + " " + localNewLineCharacter + "\r\n" +
                                      "                                        " + string.Join(localNewLineCharacter, auxInfo.Keys) + " " + localNewLineCharacter;
                        var validationModel = new ValidationModel(message, ExportSetupValidationTypeEnum.XmlRow, xmlRow.FieldOrderID);
                        AddValidationModelIfItDoesntExist(validationModel, ref validationModels);
                    }
                }
                else if (IsHourOrPercentTypeContent(fieldValue))
                {
                    if (!string.IsNullOrEmpty(xmlRow.Format))
                    {
                        // Hour and percent formats starting with "F:" skip the list check and are
                        // accepted as they are.
                        if (!xmlRow.Format.Trim().StartsWith("F:"))
                        {
                            // For example, "F:0.0" is accepted without the list lookup.
                            if (IsPercentTypeContent(fieldValue))
                            {
                                if (!ValidatePercentageFormat(xmlRow.Format))
                                {
                                    var formatsMessage = useValidFormats ? localNewLineCharacter + WinTid.Wintid_Export_ValidFormats + localNewLineCharacter + "\r\n" +
                                                                         "                                        " + GetFormatsForErrorMessages(_percentageFormats, WinTid.Wintid_Export_X100) : "";
                                    var message = fieldValue + " - " + WinTid.Wintid_Export_InvalidFormat + formatsMessage;
                                    var validationModel = new ValidationModel(message, ExportSetupValidationTypeEnum.XmlRow, xmlRow.FieldOrderID);
                                    AddValidationModelIfItDoesntExist(validationModel, ref validationModels);
                                }
                            }
                            else if (!ValidateHourFormat(xmlRow.Format))
                            {
                                var formatsMessage = useValidFormats ? localNewLineCharacter + WinTid.Wintid_Export_ValidFormats + localNewLineCharacter + "\r\n" +
                                                                     "                                        " + GetFormatsForErrorMessages(_resultNrFormats, WinTid.Wintid_Export_X100) : "";
                                var message = fieldValue + " - " + WinTid.Wintid_Export_InvalidFormat + formatsMessage;
                                var validationModel = new ValidationModel(message, ExportSetupValidationTypeEnum.XmlRow, xmlRow.FieldOrderID);
                                AddValidationModelIfItDoesntExist(validationModel, ref validationModels);
                            }
                        }
                    }
                    else
                    {
                        var formatsMessage = useValidFormats ? localNewLineCharacter + WinTid.Wintid_Export_ValidFormats + localNewLineCharacter + "\r\n" +
                                                             "                                " + GetFormatsForErrorMessages(IsPercentTypeContent(fieldValue) ? _percentageFormats : _resultNrFormats, WinTid.Wintid_Export_X100) : "";
                        var message = fieldValue + " - " + WinTid.Wintid_Export_FormatNotSpecified + formatsMessage;
                        var validationModel = new ValidationModel(message, ExportSetupValidationTypeEnum.XmlRow, xmlRow.FieldOrderID);
                        AddValidationModelIfItDoesntExist(validationModel, ref validationModels);
                    }
                }
                else
                {
                    // An empty format passes. Any other format on a field not handled above must
                    // follow the substring pattern.
                    if (!string.IsNullOrEmpty(xmlRow.Format) && !this.ValidateSubstringFormat(xmlRow.Format))
                    {
                        var message = fieldValue + " - " + WinTid.SubStringFormatValidation;
                        var validationModel = new ValidationModel(message, ExportSetupValidationTypeEnum.XmlRow, xmlRow.FieldOrderID);
                        AddValidationModelIfItDoesntExist(validationModel, ref validationModels);
                    }
                }
                // Each row's header text is recorded for the mandatory check that runs after the
                // loop.
                ValidateMandatoryFields(setup, fieldValue);
            }

            ValidateMandatoryFieldsInRows(setup, ref validationModels);
        }

        /// <summary>
        /// Adds the offered fields of one various type to both field lists, filtered by the sum
        /// level and the alpha department setting.
        /// </summary>
        private void AddVariousFields(List<int> enumList, ExportTypeEnum setupType, bool perDaySumLevel, bool deptAlphaEnabled, int fromTime, int toTime, int deptIdAlfa, int weekNr, int invoiceText)
        {
            foreach (int fieldId in enumList)
            {
                // From and to time are never offered. Department alpha depends on the alpha
                // setting, while week number and invoice text need the per-day sum level. Passing
                // -1 turns off a rule that a type does not use.
                var addField = fieldId != fromTime && fieldId != toTime;
                // For example, type C passes -1 for the invoice text, so among the two per-day
                // fields only the week number depends on the sum level.
                if (fieldId == deptIdAlfa)
                    addField = deptAlphaEnabled;
                else if (fieldId == weekNr || fieldId == invoiceText)
                    addField = perDaySumLevel;

                if (addField)
                {
                    // Add to the Cargo list used in the exporting
                    var headerText = GetDataColumnHeaderTranslation(fieldId, setupType);
                    // Each field is added to two collections: one holds id and header text for
                    // display and cell matching, the other holds only the ids used in the XML
                    // checks.
                    _variousFieldList.Add(fieldId, headerText);

                    // Add to the Fields list used in the data validation. This list only contains the ID-s
                    _variousFields.Add(fieldId);
                }
            }
        }

        /// <summary>
        /// Get a list of Fields available for ExportSetupCargo.
        /// </summary>
        /// <param name="setup">ExportSetupCargo</param>
        /// <returns>List of Fields</returns>
        public List<KeyValuePair<int, string>> GetFieldsListForSetup(ExportSetupCargo setup, bool usingAlphaDepts)
        {
            return this.GetFieldsListForSetup(setup, usingAlphaDepts, null);
        }

        /// <summary>
        /// Returns the offered fields as id and header pairs, or null when the setup belongs to
        /// none of the three families. This also resets the mandatory flags shared with validation.
        /// </summary>
        internal List<KeyValuePair<int, string>> GetFieldsListForSetup(ExportSetupCargo setup, bool isDepartmentNumberAlpha, ITransactionHelper transaction)
        {
             Log.TraceEntry(new object[] { setup, isDepartmentNumberAlpha, transaction});
             var transactionHelper = DataHelper.GetTransactionObject(transaction);
            try
            {
                this.BuildMandatoryList();
                List<KeyValuePair<int, string>> ret = null;
                if (setup.IsVariousExport)
                {
                    this.GenerateVariousComboList(setup, isDepartmentNumberAlpha);
                    // A new list of pairs is returned, so a later regeneration of the field list
                    // does not change what the caller already holds.
                    ret = _variousFieldList.Select(x => new KeyValuePair<int, string>(x.Key, x.Value)).ToList();
                }
                else if (setup.IsSchemaTimeExport)
                {
                    this.GenerateSchemaTimeComboList(setup);
                    ret = _schemaFieldList.Select(x => new KeyValuePair<int, string>(x.Key, x.Value)).ToList();
                }
                else if (setup.IsAbsenceExport)
                {
                    this.GenerateAbsenceComboList(setup, isDepartmentNumberAlpha);
                    ret = _absenceFieldList.Select(x => new KeyValuePair<int, string>(x.Key, x.Value)).ToList();
                }
                Log.TraceExit(ret);
                return ret;
            }
            catch (Exception e)
            {
                Log.TraceCatch("Failure fetching fields list for setup", e);
                if (transaction == null)
                {
                    transactionHelper.Abort();
                }
                throw;
            }
            finally
            {
                if (transaction == null)
                {
                    transactionHelper.FinalizeTransaction();
                }
            }
        }

        private void GenerateVariousComboList(ExportSetupCargo setup, bool alphaDepartmentIds)
        {
            // Remove the old options from the possible fields list, incase it is regenerated
            var typeList = Enum.GetValues(typeof(ProductionExportFieldEnum));
            for (var i = 0; i < typeList.Length; i++)
                _variousFieldList.Remove((int)typeList.GetValue(i));

            typeList = Enum.GetValues(typeof(CostCenterExportFieldEnum));
            for (var i = 0; i < typeList.Length; i++)
                _variousFieldList.Remove((int)typeList.GetValue(i));

            typeList = Enum.GetValues(typeof(MusteringExportFieldEnum));
            for (var i = 0; i < typeList.Length; i++)
                _variousFieldList.Remove((int)typeList.GetValue(i));

            typeList = Enum.GetValues(typeof(XMLRelatedNodesEnum));
            for (var i = 0; i < typeList.Length; i++)
                _variousFieldList.Remove((int)typeList.GetValue(i));
            
            typeList = Enum.GetValues(typeof(JsonRelatedNodesEnum));
            for (var i = 0; i < typeList.Length; i++)
                _variousFieldList.Remove((int)typeList.GetValue(i));
            
            // _variousFields holds only ids, so it is cleared outright before the types are added.
            _variousFields.Clear();

            bool isFieldAvailable = false;
            // The per-day sum level decides whether the week number and the invoice text are
            // offered.
            bool perDaySumLevel = setup.SumLevelEnum == ExportSetupSumLevel.PerDay;

            // Types other than P, C and L get no fields, and therefore no XML nodes either.
            if (setup.SetupTypeEnum == ExportTypeEnum.P)
            {
                var enumList = Enum.GetValues(typeof(ProductionExportFieldEnum)).Cast<int>().ToList();
                this.AddVariousFields(enumList, setup.SetupTypeEnum, perDaySumLevel, alphaDepartmentIds, (int)ProductionExportFieldEnum.FromTime,
                    (int)ProductionExportFieldEnum.ToTime, (int)ProductionExportFieldEnum.DepartmentIdAlfa,
                    (int)ProductionExportFieldEnum.WeekNr, (int)ProductionExportFieldEnum.InvoiceText);
                isFieldAvailable = true;
            }
            else if (setup.SetupTypeEnum == ExportTypeEnum.C)
            {
                var enumList = Enum.GetValues(typeof(CostCenterExportFieldEnum)).Cast<int>().ToList();
                this.AddVariousFields(enumList, setup.SetupTypeEnum, perDaySumLevel, alphaDepartmentIds, (int)CostCenterExportFieldEnum.FromTime,
                    (int)CostCenterExportFieldEnum.ToTime, (int)CostCenterExportFieldEnum.DepartmentIdAlfa,
                    (int)CostCenterExportFieldEnum.WeekNr, -1);
                isFieldAvailable = true;
            }
            else if (setup.SetupTypeEnum == ExportTypeEnum.L)
            {
                var enumList = Enum.GetValues(typeof(MusteringExportFieldEnum)).Cast<int>().ToList();
                this.AddVariousFields(enumList, setup.SetupTypeEnum, perDaySumLevel, alphaDepartmentIds, (int)MusteringExportFieldEnum.FromTime,
                    (int)MusteringExportFieldEnum.ToTime, (int)MusteringExportFieldEnum.DepartmentIdAlfa,
                    (int)MusteringExportFieldEnum.WeekNr, -1);
                isFieldAvailable = true;
            }

            // XML node entries are only added for the production, cost center and various types,
            // while JSON nodes are added for any type.
            if (isFieldAvailable && setup.FormatEnum == ExportSetupFormatEnum.XML)
            {
                // The XML node entries are added after the fields.
                AddXMLNodes(_variousFieldList, setup.SetupTypeEnum, setup.ExportTransferOptionEnum);
            }

            if (setup.FormatEnum == ExportSetupFormatEnum.Json)
            {
                this.AddJsonNodes(_variousFieldList, setup.SetupTypeEnum, setup.ExportTransferOptionEnum);
            }
        }

        /// <summary>
        /// Validates delimited and fixed-length rows by header text. Fixed-length rows also get
        /// length and fill checks, and both kinds run the mandatory check after the loop.
        /// </summary>
        private void ValidateRows(ExportSetupCargo setup, IdOgStrengListe formatFieldList, GeneriskIdOgCargoListe<string, AuxiliaryInfoEmployeeCargo> auxInfo, ref List<ValidationModel> validationModels)
        {
            // XML rows are validated elsewhere. JSON setups with a SetupFormat are not checked by
            // either branch below.
            if (setup.SetupFormat == null || setup.FormatEnum == ExportSetupFormatEnum.XML)
            {
                return;
            }

            // Only the fixed-length branch checks length and fill character. The delimited branch
            // further down has no such checks.
            if (setup.FormatEnum == ExportSetupFormatEnum.FixedLength)
            {
                foreach (var row in setup.SetupFormat)
                {
                    // A field id that is not in the list gives an empty cell content, which then
                    // goes through the substring-format branch.
                    var cellContent = formatFieldList.FirstOrDefault(x => x.Key == row.FieldID).Value ?? "";
                    // A fixed-length field needs a length of at least 1, and at most one fill
                    // character.
                    if (row.FixedLength <= 0)
                    {
                        var message = WinTid.Wintid_Export_InvalidFieldLength;
                        var validationModel = new ValidationModel(message, ExportSetupValidationTypeEnum.Row, row.FieldOrderID);
                        AddValidationModelIfItDoesntExist(validationModel, ref validationModels);
                    }
                    if (!string.IsNullOrEmpty(row.FillCharacter) && row.FillCharacter.Length > 1)
                    {
                        var message = WinTid.Wintid_Export_FillGreaterthan1Error;
                        var validationModel = new ValidationModel(message, ExportSetupValidationTypeEnum.Row, row.FieldOrderID);
                        AddValidationModelIfItDoesntExist(validationModel, ref validationModels);
                    }

                    // A null FieldFormat is set to empty on the cargo itself. This changes the
                    // setup that was passed in, so that the lookups below do not receive null.
                    if (row.FieldFormat == null)
                        row.FieldFormat = "";
                    if (IsDateTypeContent(cellContent))
                    {
                        if (!ValidateDateFormat(row.FieldFormat))
                        {
                            var message = WinTid.Wintid_Export_InvalidDateFormatError;
                            var validationModel = new ValidationModel(message, ExportSetupValidationTypeEnum.Row, row.FieldOrderID);
                            AddValidationModelIfItDoesntExist(validationModel, ref validationModels);
                        }
                    }
                    else if (cellContent == WinTid.Wintid_Export_Fixed_value || cellContent == WinTid.Wintid_Export_UserInput)
                    {
                        if (row.FieldFormat != null && row.FieldFormat.Length > 256)
                        {
                            var message = WinTid.Wintid_Export_FieldValueLengthError;
                            var validationModel = new ValidationModel(message, ExportSetupValidationTypeEnum.Row, row.FieldOrderID);
                            AddValidationModelIfItDoesntExist(validationModel, ref validationModels);
                        }
                    }
                    else if (cellContent == WinTid.Wintid_Export_FreeText)
                    {
                        // FieldFormat is not null here, because the fixed-length branch set it to
                        // an empty string above.
                        if (!auxInfo.ContainsKey(row.FieldFormat))
                        {
                            var message = WinTid.Wintid_Export_InvalidFreeTextIds + " " + row.FieldFormat + localNewLineCharacter + "\r\n" +
                                          "                                            " + WinTid.Wintid_Export_ValidFreeTextIdsAre + localNewLineCharacter + "\r\n" +
                                          "                                            " + string.Join(localNewLineCharacter, auxInfo.Keys) + localNewLineCharacter;
                            var validationModel = new ValidationModel(message, ExportSetupValidationTypeEnum.Row, row.FieldOrderID);
                            AddValidationModelIfItDoesntExist(validationModel, ref validationModels);
                        }
                    }
                    else if (IsHourOrPercentTypeContent(cellContent))
                    {
                        // An empty format on an hour or percent field gets the not-specified
                        // message. A format starting with "F:" is accepted without the list
                        // lookup.
                        if (!string.IsNullOrEmpty(row.FieldFormat))
                        {
                            if (!row.FieldFormat.Trim().StartsWith("F:"))
                            {
                                if (cellContent == WinTid.WinTid_Leder_Prosent)
                                {
                                    if (!ValidatePercentageFormat(row.FieldFormat))
                                    {
                                        var errorMessage = useValidFormats ? localNewLineCharacter + " " + WinTid.Wintid_Export_ValidFormats +
                                                                             localNewLineCharacter + "\r\n" +
                                                                             "                                            " + GetFormatsForErrorMessages(_percentageFormats, WinTid.Wintid_Export_X100)
                                                      : "";
                                        var message = cellContent + " - " + WinTid.Wintid_Export_InvalidFormat + errorMessage;
                                        var validationModel = new ValidationModel(message, ExportSetupValidationTypeEnum.Row, row.FieldOrderID);
                                        AddValidationModelIfItDoesntExist(validationModel, ref validationModels);
                                    }
                                }
                                else if (!ValidateHourFormat(row.FieldFormat))
                                {
                                    var errorMessage = useValidFormats ? localNewLineCharacter + WinTid.Wintid_Export_ValidFormats + localNewLineCharacter + "\r\n" +
                                                                         "                                            " + GetFormatsForErrorMessages(_resultNrFormats, WinTid.Wintid_Export_X100) : "";
                                    var message = cellContent + " - " + WinTid.Wintid_Export_InvalidFormat + errorMessage;
                                    var validationModel = new ValidationModel(message, ExportSetupValidationTypeEnum.XmlRow, row.FieldOrderID);
                                    AddValidationModelIfItDoesntExist(validationModel, ref validationModels);
                                }
                            }
                        }
                        else
                        {
                            var errorMessage = useValidFormats ? localNewLineCharacter + WinTid.Wintid_Export_ValidFormats + localNewLineCharacter + "\r\n" +
                                                                 "                                    " + GetFormatsForErrorMessages(IsPercentTypeContent(cellContent) ? _percentageFormats : _resultNrFormats, WinTid.Wintid_Export_X100) : "";
                            var message = cellContent + " - " + WinTid.Wintid_Export_FormatNotSpecified + errorMessage;
                            var validationModel = new ValidationModel(message, ExportSetupValidationTypeEnum.XmlRow, row.FieldOrderID);
                            AddValidationModelIfItDoesntExist(validationModel, ref validationModels);
                        }
                    }

                    else if (cellContent == WinTid.Wintid_Calender_WeekNumber)
                    {
                        // Week number cannot be used when the export is summed per period.
                        if (setup.SumLevelEnum == ExportSetupSumLevel.PerPeriod)
                        {
                            var message = WinTid.CantUseWeekNumberWithPeriod;
                            var validationModel = new ValidationModel(message, ExportSetupValidationTypeEnum.XmlRow, row.FieldOrderID);
                            AddValidationModelIfItDoesntExist(validationModel, ref validationModels);
                        }
                    }
                    else
                    {
                        // An empty format passes. Any other format must follow the substring
                        // pattern.
                        if (!string.IsNullOrEmpty(row.FieldFormat) && !this.ValidateSubstringFormat(row.FieldFormat))
                        {
                            var message = cellContent + " - " + WinTid.SubStringFormatValidation;
                            var validationModel = new ValidationModel(message, ExportSetupValidationTypeEnum.XmlRow, row.FieldOrderID);
                            AddValidationModelIfItDoesntExist(validationModel, ref validationModels);
                        }
                    }
                    // The header text is recorded after the format checks, for the mandatory check
                    // after the loop.
                    ValidateMandatoryFields(setup, cellContent);
                }

                ValidateMandatoryFieldsInRows(setup, ref validationModels);
            }
            else if (setup.FormatEnum == ExportSetupFormatEnum.Separated)
            {
                // Delimited rows skip the length and fill checks, and transaction counter content
                // has no check at all.
                foreach (var row in setup.SetupFormat)
                {
                    var cellContent = formatFieldList.FirstOrDefault(x => x.Key == row.FieldID).Value ?? "";
                    if (IsDateTypeContent(cellContent))
                    {
                        if (!ValidateDateFormat(row.FieldFormat))
                        {
                            var message = WinTid.Wintid_Export_InvalidDateFormatError;
                            var validationModel = new ValidationModel(message, ExportSetupValidationTypeEnum.Row, row.FieldOrderID);
                            AddValidationModelIfItDoesntExist(validationModel, ref validationModels);
                        }
                    }
                    else if (cellContent == WinTid.Wintid_Export_Fixed_value || cellContent == WinTid.Wintid_Export_UserInput)
                    {
                        if (row.FieldFormat != null && row.FieldFormat.Length > 256)
                        {
                            var message = WinTid.Wintid_Export_FieldValueLengthError;
                            var validationModel = new ValidationModel(message, ExportSetupValidationTypeEnum.Row, row.FieldOrderID);
                            AddValidationModelIfItDoesntExist(validationModel, ref validationModels);
                        }
                    }
                    else if (cellContent == WinTid.Wintid_Export_TransactionCounter)
                    {
                    }
                    else if (cellContent == WinTid.Wintid_Export_FreeText)
                    {
                        // A delimited row may have a null FieldFormat, which is looked up as an
                        // empty key.
                        if (!auxInfo.ContainsKey(row.FieldFormat ?? ""))
                        {
                            var message = WinTid.Wintid_Export_InvalidFreeTextIds + " " + row.FieldFormat +
                                          localNewLineCharacter + "\r\n" +
                                          "                                           " +
                                          WinTid.Wintid_Export_ValidFreeTextIdsAre + localNewLineCharacter + "\r\n" +
                                          "                                           " +
                                          string.Join(localNewLineCharacter, auxInfo.Keys) + localNewLineCharacter;
                            var validationModel = new ValidationModel(message, ExportSetupValidationTypeEnum.Row, row.FieldOrderID);
                            AddValidationModelIfItDoesntExist(validationModel, ref validationModels);
                        }
                    }

                    else if (IsHourOrPercentTypeContent(cellContent))
                    {
                        if (!string.IsNullOrEmpty(row.FieldFormat))
                        {
                            if (!row.FieldFormat.Trim().StartsWith("F:"))
                            {
                                if (cellContent == WinTid.WinTid_Leder_Prosent)
                                {
                                    if (!ValidatePercentageFormat(row.FieldFormat))
                                    {
                                        var errorMessage = useValidFormats ? localNewLineCharacter + WinTid.Wintid_Export_ValidFormats + localNewLineCharacter + "\r\n" +
                                                                             "                                            " + GetFormatsForErrorMessages(_percentageFormats, WinTid.Wintid_Export_X100) : "";
                                        var message = cellContent + " - " + WinTid.Wintid_Export_InvalidFormat + errorMessage;
                                        var validationModel = new ValidationModel(message,
                                            ExportSetupValidationTypeEnum.Row, row.FieldOrderID);
                                        AddValidationModelIfItDoesntExist(validationModel, ref validationModels);
                                    }
                                }
                                else if (!ValidateHourFormat(row.FieldFormat))
                                {
                                    var errorMessage = useValidFormats ? localNewLineCharacter + WinTid.Wintid_Export_ValidFormats + localNewLineCharacter + "\r\n" +
                                                                         "                                            " + GetFormatsForErrorMessages(_resultNrFormats, WinTid.Wintid_Export_X100) : "";
                                    var message = cellContent + " - " + WinTid.Wintid_Export_InvalidFormat + errorMessage;
                                    var validationModel = new ValidationModel(message,
                                        ExportSetupValidationTypeEnum.XmlRow, row.FieldOrderID);
                                    AddValidationModelIfItDoesntExist(validationModel, ref validationModels);
                                }
                            }
                        }
                        else
                        {
                            var errorMessage = useValidFormats ? localNewLineCharacter + WinTid.Wintid_Export_ValidFormats + localNewLineCharacter + "\r\n" +
                                                                 "                                    " + GetFormatsForErrorMessages(IsPercentTypeContent(cellContent) ? _percentageFormats : _resultNrFormats, WinTid.Wintid_Export_X100) : "";
                            var message = cellContent + " - " + WinTid.Wintid_Export_FormatNotSpecified + errorMessage;
                            var validationModel = new ValidationModel(message, ExportSetupValidationTypeEnum.XmlRow, row.FieldOrderID);
                            AddValidationModelIfItDoesntExist(validationModel, ref validationModels);
                        }
                    }

                    else if (cellContent == WinTid.Wintid_Calender_WeekNumber)
                    {
                        if (setup.SumLevelEnum == ExportSetupSumLevel.PerPeriod)
                        {
                            var message = WinTid.CantUseWeekNumberWithPeriod;
                            var validationModel = new ValidationModel(message, ExportSetupValidationTypeEnum.XmlRow, row.FieldOrderID);
                            AddValidationModelIfItDoesntExist(validationModel, ref validationModels);
                        }
                    }
                    else
                    {
                        if (!string.IsNullOrEmpty(row.FieldFormat) && !this.ValidateSubstringFormat(row.FieldFormat))
                        {
                            var message = cellContent + " - " + WinTid.SubStringFormatValidation;
                            var validationModel = new ValidationModel(message, ExportSetupValidationTypeEnum.XmlRow, row.FieldOrderID);
                            AddValidationModelIfItDoesntExist(validationModel, ref validationModels);
                        }
                    }
                    ValidateMandatoryFields(setup, cellContent);
                }

                ValidateMandatoryFieldsInRows(setup, ref validationModels);
            }
        }

        /// <summary>
        /// Generate the Field combobox for Zeitaufzeichung Schema time export
        /// </summary>
        private void GenerateSchemaTimeComboList(ExportSetupCargo setup)
        {
            // Rebuilds the schema time list. Every SchemaTimeExportFieldEnum member is offered,
            // and no setting filters any of them out.
            var typeList = Enum.GetValues(typeof(SchemaTimeExportFieldEnum));
            for (var i = 0; i < typeList.Length; i++)
            {
                // The boxed enum's GetHashCode is used as the key. For an int-based enum this is
                // its numeric value, as with the int cast used elsewhere.
                _schemaFieldList.Remove(typeList.GetValue(i).GetHashCode());
            }
            typeList = Enum.GetValues(typeof(XMLRelatedNodesEnum));
            for (var i = 0; i < typeList.Length; i++)
            {
                _schemaFieldList.Remove(typeList.GetValue(i).GetHashCode());
            }

            _schemaFields.Clear();

            foreach (SchemaTimeExportFieldEnum enumField in Enum.GetValues(typeof(SchemaTimeExportFieldEnum)).Cast<SchemaTimeExportFieldEnum>())
            {
                var typeInt = (int)enumField;
                var headerText = GetDataColumnHeaderTranslation(typeInt, setup.SetupTypeEnum);

                // Add to the CombodBox
                _schemaFieldList.Add(typeInt, headerText);

                // Add to the Fields list used in the data validation. This list only contains the ID-s
                _schemaFields.Add(typeInt);
            }

            // Schema time lists get XML nodes but never JSON nodes, unlike the other two families.
            if (setup.FormatEnum == ExportSetupFormatEnum.XML)
            {
                AddXMLNodes(_schemaFieldList, ExportTypeEnum.A, setup.ExportTransferOptionEnum);
            }
        }


        /// <summary>
        /// Generate the Field combobox for Sykefraversel files, then adds XML or JSON items for those formats
        /// </summary>
        private void GenerateAbsenceComboList(ExportSetupCargo setup, bool usingAlphaDepartmentIds)
        {
            var typeList = Enum.GetValues(typeof(AbsenceExportFieldEnum));
            for (var i = 0; i < typeList.Length; i++)
            {
                _absenceFieldList.Remove(typeList.GetValue(i).GetHashCode());
            }

            typeList = Enum.GetValues(typeof(XMLRelatedNodesEnum));
            for (var i = 0; i < typeList.Length; i++)
            {
                _absenceFieldList.Remove(typeList.GetValue(i).GetHashCode());
            }

            typeList = Enum.GetValues(typeof(JsonRelatedNodesEnum));
            for (var i = 0; i < typeList.Length; i++)
            {
                _absenceFieldList.Remove((int)typeList.GetValue(i));
            }

            _absenceFields.Clear();
            // Each absence field is translated and added to both the display list and the id list,
            // apart from the skipped members.
            foreach (AbsenceExportFieldEnum enumField in Enum.GetValues(typeof(AbsenceExportFieldEnum)).Cast<AbsenceExportFieldEnum>())
            {
                // The alpha department id is offered only when alpha department numbers are in
                // use. From and to time and the automatic sequence are never offered.
                if (enumField == AbsenceExportFieldEnum.DepartmentIdAlfa && !usingAlphaDepartmentIds)
                {
                    continue;
                }

                if (enumField == AbsenceExportFieldEnum.FromTime ||
                    enumField == AbsenceExportFieldEnum.ToTime || enumField == AbsenceExportFieldEnum.AutomaticSequenceNumber)
                {
                    continue;
                }

                var typeInt = (int)enumField;
                var headerText = GetDataColumnHeaderTranslation(typeInt, setup.SetupTypeEnum);

                // Add to the CombodBox
                _absenceFieldList.Add(typeInt, headerText);

                // Add to the Fields list used in the data validation. This list only contains the ID-s
                _absenceFields.Add(typeInt);
            }

            // XML nodes and JSON nodes are added only for the matching format, after the fields.
            if (setup.FormatEnum == ExportSetupFormatEnum.XML)
            {
                AddXMLNodes(_absenceFieldList, setup.SetupTypeEnum, setup.ExportTransferOptionEnum);
            }

            if (setup.FormatEnum == ExportSetupFormatEnum.Json)
            {
                this.AddJsonNodes(_absenceFieldList, setup.SetupTypeEnum, setup.ExportTransferOptionEnum);
            }
        }

        /// <summary>
        /// Adds one message when the rows seen lack a required field of the setup's family and
        /// type. The message is built in full before the flags are checked, and it lists the
        /// requirements.
        /// </summary>
        private void ValidateMandatoryFieldsInRows(ExportSetupCargo setup, ref List<ValidationModel> validationModels)
        {
            // isMandatoryFieldEmpty is true when all requirements are met. It is set to false on a
            // failure, and the message lists every required field for that type.
            var isMandatoryFieldEmpty = true;
            var mandatoryMessage = WinTid.Wintid_Export_MandatoryList + localNewLineCharacter;
            // Various types other than L, P and C, and setups of neither family, never fail this
            // check.
            if (setup.IsVariousExport)
            {
                if (setup.SetupTypeEnum == ExportTypeEnum.L)
                {
                    mandatoryMessage += "- " + WinTid.Wintid_Export_Either + " " + WinTid.Wintid_Export_ExternalEmployeeId + " " +
                                        WinTid.Wintid_Export_Or +
                                        "\r\n" + "                                            " + WinTid.Wintid_Export_EmployeeWageNumber +
                                        " " + WinTid.Wintid_Export_Or + "\r\n" +
                                        "                                            " +
                                        WinTid.Wintid_Export_EmployeePersonNumber + " " + localNewLineCharacter + "\r\n" +
                                        "                                          - " + WinTid.WinTid_Generell_Resultat + localNewLineCharacter;
                    // The various type needs at least one employee identifier and also the result.
                    // For example, only a wage number with no result fails.
                    if ((!_variousMandatoryFields[WinTid.Wintid_Export_ExternalEmployeeId] && 
                         !_variousMandatoryFields[WinTid.Wintid_Export_EmployeeWageNumber] &&
                         !_variousMandatoryFields[WinTid.Wintid_Export_EmployeePersonNumber]) || 
                        !_variousMandatoryFields[WinTid.WinTid_Generell_Resultat])
                    {
                        isMandatoryFieldEmpty = false;
                    }

                    if (setup.SumLevelEnum == ExportSetupSumLevel.PerDay)
                    {
                        mandatoryMessage += "- " + WinTid.WinTid_Generell_Dato + localNewLineCharacter;
                        // Once the check has failed, it stays failed. Per-day setups also need the
                        // date.
                        if (!isMandatoryFieldEmpty || !_variousMandatoryFields[WinTid.WinTid_Generell_Dato])
                        {
                            isMandatoryFieldEmpty = false;
                        }
                    }
                }
                else if (setup.SetupTypeEnum == ExportTypeEnum.P)
                {
                    // For example, a per-day P setup with a job number but no date fails, and its
                    // message lists job number or the first P field, then the date.
                    mandatoryMessage += "- " + WinTid.Wintid_Export_Either + " " + WinTid.Wintid_Export_JobNumber + "\r\n" +
                                        "                                            " + WinTid.Wintid_Export_Or +
                                        " " + WinTid.WinTid_Prosjekt_Pfelt1sok + localNewLineCharacter;
                    if (!_variousMandatoryFields[WinTid.Wintid_Export_JobNumber] &&
                        !_variousMandatoryFields[WinTid.WinTid_Prosjekt_Pfelt1sok])
                    {
                        isMandatoryFieldEmpty = false;
                    }

                    if (setup.SumLevelEnum == ExportSetupSumLevel.PerDay)
                    {
                        mandatoryMessage += "- " + WinTid.WinTid_Generell_Dato + localNewLineCharacter;
                        if (!isMandatoryFieldEmpty || !_variousMandatoryFields[WinTid.WinTid_Generell_Dato])
                        {
                            isMandatoryFieldEmpty = false;
                        }
                    }
                }

                else if (setup.SetupTypeEnum == ExportTypeEnum.C)
                {
                    mandatoryMessage += "- " + WinTid.Wintid_Export_Either + " " + WinTid.Wintid_Export_ExternalEmployeeId + " " +
                                        WinTid.Wintid_Export_Or +
                                        "\r\n" + "                                            " + WinTid.Wintid_Export_EmployeeWageNumber +
                                        " " + WinTid.Wintid_Export_Or + "\r\n" +
                                        "                                            " +
                                        WinTid.Wintid_Export_EmployeePersonNumber + " " + localNewLineCharacter + "\r\n" +
                                        "                                          - " + WinTid.WinTid_Generell_Resultat + localNewLineCharacter + "\r\n" +
                                        "                                          - " + WinTid.KostnadStedNivaa + localNewLineCharacter;
                    // Cost center also needs one of the five levels, recorded under the
                    // CostCenterLevel key.
                    if ((!_variousMandatoryFields[WinTid.Wintid_Export_ExternalEmployeeId] && 
                         !_variousMandatoryFields[WinTid.Wintid_Export_EmployeeWageNumber] &&
                         !_variousMandatoryFields[WinTid.Wintid_Export_EmployeePersonNumber]) || 
                        (!_variousMandatoryFields[WinTid.WinTid_Generell_Resultat] ||
                         !_variousMandatoryFields[CostCenterLevel]))
                    {
                        isMandatoryFieldEmpty = false;
                    }

                    if (setup.SumLevelEnum == ExportSetupSumLevel.PerDay)
                    {
                        mandatoryMessage += "- " + WinTid.WinTid_Generell_Dato + localNewLineCharacter;
                        if (!isMandatoryFieldEmpty || !_variousMandatoryFields[WinTid.WinTid_Generell_Dato])
                        {
                            isMandatoryFieldEmpty = false;
                        }
                    }
                }
            }
            else if (setup.IsAbsenceExport)
            {
                // The message lists position id, wage number and person number as alternatives,
                // with the external id on its own line. The check itself accepts any one of the
                // four.
                mandatoryMessage += "- " + WinTid.Wintid_Export_Either + " " + WinTid.Wintid_Export_EmployeePositionId + " " + WinTid.Wintid_Export_Or + "\r\n" +
                                    "                                            " + WinTid.Wintid_Export_EmployeeWageNumber + " " +
                                    WinTid.Wintid_Export_Or + "\r\n" +
                                    "                                            " + WinTid.Wintid_Export_EmployeePersonNumber + " "
                                    + localNewLineCharacter + "\r\n" +
                                    "                                          - " + WinTid.Wintid_Export_ExternalEmployeeId + localNewLineCharacter + "\r\n" +
                                    "                                          - " + WinTid.Startdato + localNewLineCharacter;
                // Absence needs one of the four employee identifiers and also the start date.
                if ((!_absenceMandatoryFields[WinTid.Wintid_Export_EmployeePositionId] &&
                     !_absenceMandatoryFields[WinTid.Wintid_Export_EmployeeWageNumber] &&
                     !_absenceMandatoryFields[WinTid.Wintid_Export_EmployeePersonNumber] &&
                     !_absenceMandatoryFields[WinTid.Wintid_Export_ExternalEmployeeId]) || 
                    !_absenceMandatoryFields[WinTid.Startdato])
                {
                    isMandatoryFieldEmpty = false;
                }
            }

            // The message is added at most once per validation, whatever the number of row
            // validators that call this method.
            if (!isMandatoryFieldEmpty)
            {
                // The message has no row order id. Repeated calls, such as from several row
                // validators, therefore collapse into one entry through the duplicate check.
                var validationModel = new ValidationModel(mandatoryMessage, ExportSetupValidationTypeEnum.XmlRow);
                AddValidationModelIfItDoesntExist(validationModel, ref validationModels);
            }
        }

        /// <summary>
        /// Records which required fields a row's header text covers. Content that matches none of
        /// these keys is ignored, so unknown fields never fail this step.
        /// </summary>
        private void ValidateMandatoryFields(ExportSetupCargo setup, string cellContent)
        {
            if (setup.IsVariousExport)
            {
                if (cellContent == WinTid.Wintid_Export_ExternalEmployeeId || cellContent == WinTid.Wintid_Export_EmployeeWageNumber ||
                    cellContent == WinTid.Wintid_Export_EmployeePersonNumber)
                {
                    // These flags are keyed by translated resource text. Matching therefore relies
                    // on cellContent coming from the same resource strings in the current culture.
                    _variousMandatoryFields[cellContent] = true;
                }
                else if (cellContent == WinTid.WinTid_Generell_Dato && setup.SumLevelEnum == ExportSetupSumLevel.PerDay)
                {
                    // The date only counts when the setup sums per day.
                    _variousMandatoryFields[cellContent] = true;
                }
                else if (cellContent == WinTid.WinTid_Generell_Resultat)
                {
                    _variousMandatoryFields[cellContent] = true;
                }
                else if (cellContent == WinTid.Wintid_Export_JobNumber || cellContent == WinTid.WinTid_Prosjekt_Pfelt1sok)
                {
                    _variousMandatoryFields[cellContent] = true;
                }
                else if (cellContent == WinTid.Wintid_Export_CostCenterLevel1 || cellContent == WinTid.Wintid_Export_CostCenterLevel2
                         || cellContent == WinTid.Wintid_Export_CostCenterLevel3 || cellContent == WinTid.Wintid_Export_CostCenterLevel4
                         || cellContent == WinTid.Wintid_Export_CostCenterLevel5)
                {
                    // Any of the five cost center levels sets the same key, so one level is enough
                    // for the check.
                    _variousMandatoryFields[CostCenterLevel] = true;
                }
            }
            else if (setup.IsAbsenceExport)
            {
                if (cellContent == WinTid.Wintid_Export_EmployeePositionId
                    || cellContent == WinTid.Wintid_Export_EmployeeWageNumber
                    || cellContent == WinTid.Wintid_Export_EmployeePersonNumber
                    || cellContent == WinTid.Wintid_Export_ExternalEmployeeId)
                {
                    _absenceMandatoryFields[cellContent] = true;
                }
                else if (cellContent == WinTid.Startdato)
                {
                    _absenceMandatoryFields[cellContent] = true;
                }
            }
        }

        /// <summary>
        /// Add XML nodes to the list.
        /// This function uses the XMLRelatedNodesEnum for fetching the values from wintid
        /// </summary>
        /// <param name="nodes">List to add the items to</param>
        /// <param name="exportType">The type of setup</param>
        /// <param name="transferOption">The transfer option of the setup</param>
        private void AddXMLNodes(IdOgStrengListe nodes, ExportTypeEnum exportType, ExportSetupTransfer transferOption)
        {
            // Only the names "Generic" and "Date" add entries, so any other member of
            // XMLRelatedNodesEnum is skipped.
            foreach (var enumItemName in Enum.GetNames(typeof(XMLRelatedNodesEnum)))
            {
                // The enum is used only to decide which names to add. The keys are written as
                // literals and must match the numbers that the export code switches on.
                if (enumItemName == "Generic")
                {
                    // Important that the key is 1001, for CSV-export a case is using this: case 1001: //Node
                    nodes.Add(1001, WinTid.Wintid_Export_GenericType);
                }
                else if (enumItemName== "Date")
                {
                    // Important that the key is 1002, for CSV-export a case is using this: case 1002: //Node
                    nodes.Add(1002, WinTid.Wintid_Export_DateType);
                }
            }
        }

        /// <summary>
        /// Add JSON nodes to the list.
        /// This function uses the JSONRelatedNodesEnum for fetching the values from wintid
        /// </summary>
        /// <param name="nodes">List to add the items to</param>
        /// <param name="exportType">The type of the export</param>
        /// <param name="transferOption">The transfer option of the setup</param>
        private void AddJsonNodes(IdOgStrengListe nodes, ExportTypeEnum exportType, ExportSetupTransfer transferOption)
        {
            // Important that the key is 1500, for CSV-export a case is using this: case 1500: //Node
            nodes.Add((int)JsonRelatedNodesEnum.Generic, WinTid.JsonGeneric);
        }

        /// <summary>
        /// Every key that the mandatory checks read must be added here. A missing key would make
        /// the dictionary lookup in ValidateMandatoryFieldsInRows throw.
        /// </summary>
        private void BuildMandatoryList()
        {
            // Clearing and then adding each key with false means every validation starts with no
            // field seen.
            _variousMandatoryFields.Clear();
            _variousMandatoryFields.Add(WinTid.Wintid_Export_ExternalEmployeeId, false);
            _variousMandatoryFields.Add(WinTid.Wintid_Export_EmployeeWageNumber, false);
            _variousMandatoryFields.Add(WinTid.Wintid_Export_EmployeePersonNumber, false);
            _variousMandatoryFields.Add(WinTid.WinTid_Generell_Dato, false);
            _variousMandatoryFields.Add(WinTid.WinTid_Generell_Resultat, false);
            _variousMandatoryFields.Add(WinTid.Wintid_Export_JobNumber, false);
            _variousMandatoryFields.Add(WinTid.WinTid_Prosjekt_Pfelt1sok, false);
            _variousMandatoryFields.Add(CostCenterLevel, false);

            // The absence flags are reset the same way, with the five keys that the absence checks
            // read.
            _absenceMandatoryFields.Clear();
            _absenceMandatoryFields.Add(WinTid.Wintid_Export_ExternalEmployeeId, false);
            _absenceMandatoryFields.Add(WinTid.Wintid_Export_EmployeePositionId, false);
            _absenceMandatoryFields.Add(WinTid.Wintid_Export_EmployeeWageNumber, false);
            _absenceMandatoryFields.Add(WinTid.Startdato, false);
            _absenceMandatoryFields.Add(WinTid.Wintid_Export_EmployeePersonNumber, false);

        }
    }
}
