/*
 * Records rows that are exported to an external API in two tables, one for absence data and one
 * for various data. It sends new, rejected and unconfirmed rows to the API in batches through a
 * REST helper, applies the confirmations the external system returns, dismisses rows, lists failed
 * transactions for managers and emails managers whose positions have affected rows. Most public
 * methods pass null to an internal overload that takes a transaction. With null, the overload
 * opens its own transaction, aborts it on an exception and finalizes it in finally. With a
 * transaction passed in, the caller owns abort and finalize. Exports first give rows a row sending
 * id from per-export-type counters, then send each batch and mark it Sent in its own transaction.
 * Audit entries under the external API identity record the row count, setup name and export type.
 */
using SupportLibrary.Data;
using SupportLibrary.Exceptions;
using SupportLibrary.Extensions;
using SupportLibrary.Logging;
using Calmeria.Cargo;
using Calmeria.Cargo.AuditLog;
using Calmeria.Cargo.Integration.Export;
using Calmeria.DataAccess.Integration.Export;
using Calmeria.Resources;
using Calmeria.Service.EmailNotifier;
using System;
using System.Collections.Generic;
using System.Globalization;
using Calmeria.Service.Assignments;
using Calmeria.Service.Rest;
using System.Linq;
using System.Resources;
using Calmeria.Cargo.Reminders;
using Calmeria.Cargo.Integration;

namespace Calmeria.Service.Integration.Export
{
    /// <summary>
    /// Service class for saving and editing logging entries in external api export tables
    /// </summary>
    public class ExportToApiService : AbstractService
    {
        /// <summary>
        /// One trace logger is shared by all instances; every public flow logs entry, exit and any
        /// caught exception through it.
        /// </summary>
        private static readonly ITraceLog Log = LogHelper.GetTraceLogger(typeof(ExportToApiService));

        /// <summary>
        /// All reads and writes of export rows, row sending id counters and manager lists go
        /// through this one data-access object.
        /// </summary>
        private readonly ExportToApiSqlDb _exportToApiSqlDb = new ExportToApiSqlDb();
        /// <summary>
        /// May stay null; GetEmailNotifier then builds a notifier bound to the current transaction
        /// on each send.
        /// </summary>
        private readonly IEmailNotifierManager _emailNotifier;
        private readonly IExportToApiServiceRestHelper _restHelper;
        /// <summary>
        /// Used by both the single-entry and the list variants of audit saving below.
        /// </summary>
        private readonly AuditLogService _auditLogService = new AuditLogService();
        /// <summary>
        /// Both parameters are optional; an injected instance replaces the default, which for the
        /// REST helper wraps a new RestService.
        /// </summary>
        public ExportToApiService(IEmailNotifierManager emailNotifier = null,
            IExportToApiServiceRestHelper restHelper = null)
        {
            _emailNotifier = emailNotifier;
            _restHelper = restHelper ?? new ExportToApiServiceRestHelper(new RestService());
        }

        /// <summary>
        /// Updates the api export rows with the final statuses of error code, http response code and result status
        /// </summary>
        public void UpdateRowsWithStatuses(List<ApiExportRecordConfirmation> records)
        {
            // Passing null makes the internal overload open, abort and finalize its own
            // transaction.
            UpdateRowsWithStatuses(records, null);
        }

        /// <summary>
        /// Updates the api export rows with the final statuses of error code, http response code and result status
        /// </summary>
        internal void UpdateRowsWithStatuses(List<ApiExportRecordConfirmation> records, ITransactionHelper transaction)
        {
            Log.TraceEntry(records, transaction);
            // Returns the passed transaction or a new one; the null checks in catch and finally
            // decide who closes it.
            var t = DataHelper.GetTransactionObject(transaction);
            try
            {
                // Validation runs before any write, so an invalid list throws without touching the
                // tables.
                ValidateRecordsForUpdatingReceipts(records);

                // Error-free rows are marked accepted before error rows are updated. Both steps
                // use the same transaction, so a row-count mismatch in either aborts both when
                // this method owns the transaction.
                SetApiRecordsWithoutErrorsToAcceptedStatus(records, t);

                UpdateApiRecordsWithErrorsFromExternalData(records, t);

                Log.TraceExit();
            }
            catch (Exception ex)
            {
                Log.TraceCatch(ex);
                // A caller-supplied transaction is left open for the caller to abort; the
                // exception is rethrown either way.
                if (transaction == null) { t.Abort(); }
                throw;
            }
            finally
            {
                if (transaction == null) { t.FinalizeTransaction(); }
            }
        }

        /// <summary>
        /// Sends Emails to all managers for positions with transactions with given statuses
        /// </summary>
        /// <returns> Dictionary with userId as Key and EmailData as Value for every email sent </returns>
        public Dictionary<string, EmailData> SendEmailsToManagersOfTransactionsWithStatuses(List<ExportToApiRowStatusEnum> statuses)
        {
            return SendEmailsToManagersOfTransactionsWithStatuses(statuses, null);
        }

        /// <summary>
        /// Sends Emails to all managers for positions with transactions with given statuses
        /// </summary>
        /// <returns> Dictionary with userId as Key and EmailData as Value for every email sent </returns>
        internal Dictionary<string, EmailData> SendEmailsToManagersOfTransactionsWithStatuses(List<ExportToApiRowStatusEnum> statuses, ITransactionHelper transaction)
        {
            Log.TraceEntry(statuses, transaction);
            var t = DataHelper.GetTransactionObject(transaction);
            try
            {
                var successfulEmailsSentResponse = new Dictionary<string, EmailData>();
                // The email list is built inside the same transaction, so the rows it reads and
                // the sends that follow share one transaction context.
                var managersEmailResponse = ListEmailsToManagersOfTransactionsWithStatuses(statuses, t);

                // With no recipients the method returns before any notifier is created.
                if (managersEmailResponse.Count == 0)
                {
                    return successfulEmailsSentResponse;
                }

                // An injected notifier is reused; otherwise one is created with this transaction.
                var emailNotifier = GetEmailNotifier(t);

                foreach (var managerEmailInfo in managersEmailResponse)
                {
                    // Each send has its own try, so one failed email is logged and skipped while
                    // the rest are still sent. The failed user is left out of the returned
                    // dictionary.
                    try
                    {
                        emailNotifier.SendEmail(managerEmailInfo.Value.Subject, managerEmailInfo.Value.Content, managerEmailInfo.Value.To);
                        // Keys come from the source dictionary, so Add cannot meet a duplicate
                        // here.
                        successfulEmailsSentResponse.Add(managerEmailInfo.Key, managerEmailInfo.Value);
                    }
                    catch (Exception ex)
                    {
                        Log.TraceCatch("Failure sending api transaction email for userid " + managerEmailInfo.Key, ex);
                    }
                }
                Log.TraceExit(successfulEmailsSentResponse);
                return successfulEmailsSentResponse;
            }
            catch (Exception ex)
            {
                Log.TraceCatch(ex);
                if (transaction == null) { t.Abort(); }
                throw;
            }
            finally
            {
                if (transaction == null) { t.FinalizeTransaction(); }
            }
        }

        /// <summary>
        /// List managers that would recieve email with given statuses, key is userid and the value is the email data as dict of subject, content and to
        /// The method is used for testing
        /// </summary>
        /// <returns> Dictionary with userId as Key and EmailData as Value for every manager to send email to </returns>
        public Dictionary<string, EmailData> ListEmailsToManagersOfTransactionsWithStatuses(List<ExportToApiRowStatusEnum> statuses)
        {
            return ListEmailsToManagersOfTransactionsWithStatuses(statuses, null);
        }

        /// <summary>
        /// List managers that would recieve email with given statuses, key is userid and the value is the email data as dict of subject, content and to
        /// The method is used for testing
        /// </summary>
        /// <returns> Dictionary with userId as Key and EmailData as Value for every manager to send email to </returns>
        internal Dictionary<string, EmailData> ListEmailsToManagersOfTransactionsWithStatuses(List<ExportToApiRowStatusEnum> statuses, ITransactionHelper transaction)
        {

            Log.TraceEntry(statuses, transaction);
            var t = DataHelper.GetTransactionObject(transaction);
            try
            {
                var emailsToSendResponse = new Dictionary<string, EmailData>();

                // The id argument is null here. Absence and various rows are read in the same
                // transaction and merged by position in the next step.
                var absenceData = _exportToApiSqlDb.ListApiAbsenceExportDataWithStatusesOrId(statuses, null, t);

                var variousData = _exportToApiSqlDb.ListApiVariousExportDataWithStatusesOrId(statuses, null, t);
                
                var positionMap = ListCombinedAbsenceAndVariousDataCargosGroupedByPositions(absenceData, variousData);

                // No affected positions means no manager can match, so the manager lookup is
                // skipped.
                if (positionMap.Count == 0)
                {
                    return emailsToSendResponse;
                }

                // Only managers assigned to at least one affected position end up in the result.
                emailsToSendResponse = ListMapOfUserIdEmailsToSend(positionMap, t);
                Log.TraceExit(emailsToSendResponse);
                return emailsToSendResponse;
            }
            catch (Exception ex)
            {
                Log.TraceCatch(ex);
                if (transaction == null) { t.Abort(); }
                throw;
            }
            finally
            {
                if (transaction == null) { t.FinalizeTransaction(); }
            }
        }

        /// <summary>
        /// Adds all records from a list of api record to the api export table. Used for logging success rows as transactions fro the external API
        /// </summary>
        public void AddExportRecordsToExportTable(IEnumerable<IApiExportRecord> records, ExportSetupCargo exportSetup)
        {
            AddExportRecordsToExportTable(records, exportSetup, null);
        }

        /// <summary>
        /// Adds all records from a list of api record to the api export table. Used for logging success rows as transactions fro the external API
        /// </summary>
        internal void AddExportRecordsToExportTable(IEnumerable<IApiExportRecord> records, ExportSetupCargo exportSetup, ITransactionHelper transaction)
        {
            // The input is enumerated once into a list, because it is used both for the inserts
            // and for the audit count.
            var listOfRecords = records.ToList();

            Log.TraceEntry(listOfRecords, exportSetup, transaction);
            var t = DataHelper.GetTransactionObject(transaction);
            try
            {
                // Every insert uses the shared transaction. A failing record throws, and when this
                // method owns the transaction, the records inserted before it are aborted too.
                foreach (var record in listOfRecords)
                {
                    AddExportRecordToExportTable(record, t);
                }

                // The audit count is the number of records passed in, e.g. 25 records give a Count
                // value of "25".
                var auditLogData = GetAuditLogDataForExport(exportSetup, listOfRecords.Count);

                // The audit entry is saved in the same transaction as the inserts, so it stands or
                // falls with them.
                CreateAndSaveAuditLogEntry(auditLogData, AuditEventType.ExportToApiExportToTables, t);

                Log.TraceExit();
            }
            catch (Exception ex)
            {
                Log.TraceCatch(ex);
                if (transaction == null) { t.Abort(); }
                throw;
            }
            finally
            {
                if (transaction == null) { t.FinalizeTransaction(); }
            }
        }

        /// <summary>
        /// Builds the three audit values Count, SetupName and ExportType. Each is a single-item
        /// list whose first constructor argument is null. The export type is written as its enum
        /// name.
        /// </summary>
        private Dictionary<AuditLogDataKey, List<AuditLogCargoData>> GetAuditLogDataForExport(ExportSetupCargo exportSetup, int recordsCount)
        {
            return new Dictionary<AuditLogDataKey, List<AuditLogCargoData>>
            {
                                {
                                    AuditLogDataKey.Count,
                                    new List<AuditLogCargoData> {new AuditLogCargoData(null, recordsCount.ToString())}
                                },
                                {
                                    AuditLogDataKey.SetupName,
                                    new List<AuditLogCargoData> {new AuditLogCargoData(null, exportSetup.SetupName)}
                                },
                                {
                                    AuditLogDataKey.ExportType,
                                    new List<AuditLogCargoData> {new AuditLogCargoData(null, exportSetup.SetupTypeEnum.ToString())}
                                }
            };
        }

        /// <summary>
        /// Every entry is attributed to the external system identity named after
        /// ExternalSystemEnum.ExternalApi, not to a user.
        /// </summary>
        private void CreateAndSaveAuditLogEntry(Dictionary<AuditLogDataKey, List<AuditLogCargoData>> logData, AuditEventType eventType, ITransactionHelper t)
        {
            var logEntry = AuditLogService.CreateAuditLogEntry(AuditIdentity.ExternalSystemIdentity(ExternalSystemEnum.ExternalApi.ToString()), eventType, logData);
            _auditLogService.SaveNewLogEntry(logEntry, t);
        }

        /// <summary>
        /// Builds one entry per dictionary with the same identity and event type, then saves them
        /// all in one list call.
        /// </summary>
        private void CreateAndSaveAuditLogEntriesMultiple(List<Dictionary<AuditLogDataKey, List<AuditLogCargoData>>> logData, AuditEventType eventType, ITransactionHelper t)
        {
            var logEntries = logData.Select(x => AuditLogService.CreateAuditLogEntry(AuditIdentity.ExternalSystemIdentity(ExternalSystemEnum.ExternalApi.ToString()), eventType, x)).ToList();
            _auditLogService.SaveNewLogEntriesInList(logEntries, t);
        }

        /// <summary>
        /// Adds one record from an api record. Used for logging success rows as transactions fro the external API and for testing
        /// </summary>
        public void AddExportRecordToExportTable(IApiExportRecord record)
        {
            AddExportRecordToExportTable(record, null);
        }

        /// <summary>
        /// Adds one record from an api record. Used for logging success rows as transactions fro the external API and for testing
        /// </summary>
        internal void AddExportRecordToExportTable(IApiExportRecord record, ITransactionHelper transaction)
        {
            // This check runs before tracing and before any transaction is opened. A record that
            // already has a database id throws, and nothing is written.
            if (!record.IsNew)
            {
                throw new ValidationException($"Can not add a record that already has an ID from the DB. Entry with id = {record.RowId} of type {record.ExportType} is not a new record.");
            }

            Log.TraceEntry(record, transaction);
            var t = DataHelper.GetTransactionObject(transaction);
            try
            {
                // Absence and various records go to their own tables; a record of any other type
                // falls through both branches and is not inserted.
                if (record is ApiExportAbsenceRecord absenceRecord)
                {
                    _exportToApiSqlDb.AddAbsenceExportRecordToExportTable(absenceRecord, t);
                }
                else if (record is ApiExportVariousRecord variousRecord)
                {
                    _exportToApiSqlDb.AddVariousExportRecordToExportTable(variousRecord, t);
                }
                Log.TraceExit();
            }
            catch (Exception ex)
            {
                Log.TraceCatch(ex);
                if (transaction == null) { t.Abort(); }
                throw;
            }
            finally
            {
                if (transaction == null) { t.FinalizeTransaction(); }
            }
        }

        /// <summary>
        /// Rules for a confirmation list: it must be non-null and non-empty, and each row must be
        /// an absence or various export type. A non-zero ErrorCode needs a non-empty ErrorMessage.
        /// ErrorCode 0 is read as accepted by the later steps.
        /// </summary>
        private void ValidateRecordsForUpdatingReceipts(List<ApiExportRecordConfirmation> records)
        {
            if (records.IsNullOrEmpty())
            {
                throw new ValidationException("No records were sent");
            }
            foreach (var record in records)
            {
                if (!ExportSetupCargo.IsAbsenceExportType(record.ExportType) && !ExportSetupCargo.IsVariousExportType(record.ExportType))
                {
                    throw new ValidationException("Record must either be a various or absence export type");
                }

                if (record.ErrorCode != 0 && String.IsNullOrEmpty(record.ErrorMessage))
                {
                    throw new ValidationException("All records with error codes <> 0 must have an error message");
                }
            }
        }

        /// <summary>
        /// Rows with a non-zero error code get the external code and message written one at a time,
        /// absence rows first, then various rows. The affected-row counts are summed and must equal
        /// the number of error rows.
        /// </summary>
        private void UpdateApiRecordsWithErrorsFromExternalData(List<ApiExportRecordConfirmation> records, ITransactionHelper t)
        {
            var rowsWithErrors = records.Where(x => x.ErrorCode != 0).ToList();

            // When every row is error-free, nothing is written and the count check is skipped.
            if (rowsWithErrors.IsNullOrEmpty())
            { 
                return;
            }

            var absenceRecords = ListAbsenceExportRecords(rowsWithErrors);

            var nrOfRowsUpdated = 0;
            absenceRecords.ForEach(record =>
            {
                // Each call returns the number of rows it changed; the sum is checked against the
                // number of error rows below.
                nrOfRowsUpdated += _exportToApiSqlDb.SetApiAbsenceExportTableExternalCodeAndMessageForRecord(record, t);
            });

            ListVariousExportRecords(rowsWithErrors).ForEach(record =>
            {
                nrOfRowsUpdated += _exportToApiSqlDb.SetApiVariousExportTableExternalCodeAndMessageForRecord(record, t);
            });

            // Example: three error rows (two absence, one various) where one id is not in the
            // table sum to 2, not 3, so this throws.
            ValidateNumberOfRowsUpdatedVsItemsSaidToUpdate(rowsWithErrors, nrOfRowsUpdated);
        }

        /// <summary>
        /// Keeps only rows whose export type counts as various.
        /// </summary>
        private List<ApiExportRecordConfirmation> ListVariousExportRecords(List<ApiExportRecordConfirmation> records)
        {
            return records.Where(x => ExportSetupCargo.IsVariousExportType(x.ExportType)).ToList();
        }

        /// <summary>
        /// Keeps only rows whose export type counts as absence.
        /// </summary>
        private List<ApiExportRecordConfirmation> ListAbsenceExportRecords(List<ApiExportRecordConfirmation> records)
        {
            return records.Where(x => ExportSetupCargo.IsAbsenceExportType(x.ExportType)).ToList();
        }

        /// <summary>
        /// Error-free rows are matched by RowSendingId, not by RowId. Each table gets one bulk
        /// update for its whole id list.
        /// </summary>
        private void SetApiRecordsWithoutErrorsToAcceptedStatus(List<ApiExportRecordConfirmation> records, ITransactionHelper t)
        {
            var validRecords = records.Where(x => x.ErrorCode == 0).ToList();
            if (validRecords.IsNullOrEmpty())
            {
                return;
            }
            var absenceRecordIds = ListAbsenceExportRecords(validRecords).Select(x => x.RowSendingId).ToList();
            var variousRecordIds = ListVariousExportRecords(validRecords).Select(x => x.RowSendingId).ToList();

            var nrOfRowsUpdated = 0;

            // An empty id list skips the database call for that table.
            if (absenceRecordIds.Count > 0)
            {
                nrOfRowsUpdated += _exportToApiSqlDb.SetAbsenceExportsInListToAcceptedStatus(absenceRecordIds, t);
            }

            if (variousRecordIds.Count > 0)
            {
                nrOfRowsUpdated += _exportToApiSqlDb.SetVariousExportsInListToAcceptedStatus(variousRecordIds, t);
            }

            // Example: four accepted ids where only three are found give 3 against 4 and throw.
            // When this method owns the transaction, the accepted updates are then aborted.
            ValidateNumberOfRowsUpdatedVsItemsSaidToUpdate(validRecords, nrOfRowsUpdated);
        }

        /// <summary>
        /// Any difference fails, both fewer and more updated rows than confirmations.
        /// </summary>
        private void ValidateNumberOfRowsUpdatedVsItemsSaidToUpdate(List<ApiExportRecordConfirmation> records, int nrOfRowsUpdated)
        {
            if (records.Count != nrOfRowsUpdated) 
            {
                throw new ValidationException("Rows were not updated because the some Ids were not found in the database");
            }
        }

        /// <summary>
        /// Reads the managers set up for email notifications. Their ids are mapped to the position
        /// ids they are assigned through departments, and the result is matched against the
        /// affected positions.
        /// </summary>
        private Dictionary<string, EmailData> ListMapOfUserIdEmailsToSend(Dictionary<long, PositionExportRecords> positionMap, ITransactionHelper t)
        {
            var managersToUse = _exportToApiSqlDb.ListBrukersForEmailNotifications(t);

            // With no managers, the assignment lookup is skipped and an empty map is returned.
            if (managersToUse.IsNullOrEmpty())
            {
                return new Dictionary<string, EmailData>();
            }
            var assignmentsService = new AssignmentsService();

            var brukerAssignmentMapping = assignmentsService.ListPositionIdsAssignedByDepartmentsForBrukerIds(managersToUse.Select(x => x.BrukerId).ToList(), t);
            return CreateMapOfUserIdWithEmailDataFromPositions(managersToUse, brukerAssignmentMapping, positionMap);
        }

        /// <summary>
        /// A manager gets one email when any assigned position is a key of the position map.
        /// Example: a manager assigned [10, 12] and map keys {12, 30} gets an email; one assigned
        /// [7] does not.
        /// </summary>
        private Dictionary<string, EmailData> CreateMapOfUserIdWithEmailDataFromPositions(List<BrukerEmailInfoCargo> managersToUse, Dictionary<string, List<long>> brukerAssignmentMapping, Dictionary<long, PositionExportRecords> positionMap)
        {
            var emailsToSend = new Dictionary<string, EmailData>();
            foreach (var bruker in managersToUse)
            {
                brukerAssignmentMapping.TryGetValue(bruker.BrukerId, out var assignedPositions);

                // A manager missing from the assignment map is treated as having no positions and
                // gets no email.
                assignedPositions = assignedPositions ?? new List<long>();
                if (positionMap.Any(x => assignedPositions.Contains(x.Key)))
                {
                    var emailData = GetEmailDataFromEmailInfoCargo(bruker);
                    // Dictionary.Add throws if the same BrukerId appears twice in the manager
                    // list.
                    emailsToSend.Add(bruker.BrukerId, emailData);
                }
            }
            return emailsToSend;
        }

        /// <summary>
        /// Subject and body come from the WinTid resources in the manager's language. new
        /// CultureInfo throws for a null or unknown language code, and that exception ends the
        /// whole listing.
        /// </summary>
        private EmailData GetEmailDataFromEmailInfoCargo(BrukerEmailInfoCargo infoCargo)
        {
            var resourceManager = Calmeria.Resources.WinTid.ResourceManager;
            var cultureInfo = new CultureInfo(infoCargo.LanguageCode);
            var subject = resourceManager.GetString("WinTidApiHasEmployeesWithRejectedResults", cultureInfo);

            var apiHasResults = resourceManager.GetString("ExportToApiHasRejectedResults", cultureInfo);

            // The page name resource is formatted into the GoToPageToViewResults text as its first
            // argument.
            var goToPage = string.Format(resourceManager.GetString("GoToPageToViewResults", cultureInfo), resourceManager.GetString("FailedTransactionsOverview", cultureInfo));
            // The body joins the two sentences with ". ", so the first resource text carries no
            // final period of its own.
            var content = apiHasResults + ". " + goToPage;
            return new EmailData()
            {
                Content = content,
                Subject = subject,
                To = infoCargo.Email
            };
        }

        /// <summary>
        /// Groups rows by PositionId. Absence groups create entries with an empty various list;
        /// various groups fill an existing entry or create one with an empty absence list. Example:
        /// absence positions {1, 2} and various positions {2, 3} give keys 1, 2 and 3, and position
        /// 2 holds both kinds.
        /// </summary>
        private Dictionary<long, PositionExportRecords> ListCombinedAbsenceAndVariousDataCargosGroupedByPositions(List<ApiExportAbsenceRecord> absenceData, List<ApiExportVariousRecord> variousData)
        {
            var positionMapToReturn = new Dictionary<long, PositionExportRecords>();
            foreach (var grouping in absenceData.GroupBy(x => x.PositionId))
            {
                positionMapToReturn[grouping.Key] = new PositionExportRecords()
                {
                    AbsenceRecords = grouping.Select(x => x).ToList(),
                    VariousRecords = new List<ApiExportVariousRecord>()
                };
            }


            foreach (var grouping in variousData.GroupBy(x => x.PositionId))
            {
                if (!positionMapToReturn.TryGetValue(grouping.Key, out var positionExportRecords))
                {
                    positionExportRecords = new PositionExportRecords() {
                        AbsenceRecords = new List<ApiExportAbsenceRecord>(),
                        VariousRecords = new List<ApiExportVariousRecord>()
                    };

                    positionMapToReturn[grouping.Key] = positionExportRecords;
                }

                // Replaces the empty various list set for this position, so absence rows for the
                // same position are kept.
                positionExportRecords.VariousRecords = grouping.Select(x => x).ToList();
            }

            return positionMapToReturn;
        }

        private IEmailNotifierManager GetEmailNotifier(ITransactionHelper t)
        {
            // Without an injected notifier, each call creates a new one for the given transaction.
            return _emailNotifier ?? new EmailNotifierManager(t);
        }

        /// <summary>
        /// Validation runs before any database work. Row sending ids are then assigned in one
        /// transaction, each batch is sent and marked Sent in a transaction of its own, and the
        /// audit entry is saved last. A failing batch stops the loop, but earlier batches have
        /// already been finalized, not aborted.
        /// </summary>
        public void ExportNewRecordsToExternalApi(ExportSetupCargo exportSetup)
        {
            Log.TraceEntry(exportSetup);

            ValidateExportSetupForExportToApi(exportSetup);

            try
            {
                // The ids are assigned and saved before any send, so every row in the batches
                // below carries a row sending id.
                var records = SetRowSendingIdOnNewRowsInDbAndReturnNewRowsForExportSetup(exportSetup);
                if (!records.Any())
                {
                    Log.Info("Nothing to export");
                    return;
                }

                // The API configuration derives the batch size from the total row count.
                var batchSize = exportSetup.ApiConfiguration.GetRowsToSendInQuery(records.Count);

                foreach (var apiExportRecordBatch in records.Batch(batchSize))
                {
                    ProcessBatchOfNewRowsToExport(apiExportRecordBatch, exportSetup);
                }
                // The audit entry counts all rows and is written only if every batch succeeded.
                var auditLogData = GetAuditLogDataForExport(exportSetup, records.Count);

                // Null is passed, so this entry is not tied to any batch transaction.
                CreateAndSaveAuditLogEntry(auditLogData, AuditEventType.ExportToApiNewRowsSent, null);
                Log.TraceExit();
            }
            catch (Exception ex)
            {
                Log.TraceCatch(ex);
                throw;
            }
        }

        /// <summary>
        /// Sends the batch first, then marks its rows Sent. If the send throws, no status changes.
        /// The REST call is outside the database transaction, so aborting t cannot undo a send that
        /// already reached the API.
        /// </summary>
        private void ProcessBatchOfNewRowsToExport(IEnumerable<IApiExportRecord> apiExportRecordBatch, ExportSetupCargo exportSetup)
        {
            var batchOfNewRowsToExport = apiExportRecordBatch.ToList();
            var t = DataHelper.GetTransactionObject(null);
            try
            {
                _restHelper.SendBatchOfRowsToExternalApi(exportSetup, batchOfNewRowsToExport);

                UpdateRowStatusToSent(batchOfNewRowsToExport, t);
            }
            catch (Exception ex)
            {
                Log.TraceCatch(ex);
                t.Abort();
                throw;
            }
            finally
            {
                t.FinalizeTransaction();
            }
        }

        /// <summary>
        /// Reading the New rows and assigning their ids share one transaction, so the rows' ids and
        /// the saved counters are written together or aborted together.
        /// </summary>
        private List<IApiExportRecord> SetRowSendingIdOnNewRowsInDbAndReturnNewRowsForExportSetup(ExportSetupCargo exportSetup)
        {
            var t = DataHelper.GetTransactionObject(null);
            try
            {
                var records = _exportToApiSqlDb.ListExportRecordsByStatusAndSetupId(exportSetup.SetupId, exportSetup.IsAbsenceExport, ExportToApiRowStatusEnum.New, t);
                AddRowSendingIdToNewExportRecords(records, t);
                return records;
            }
            catch (Exception ex)
            {
                t.Abort();
                Log.TraceCatch(ex);
                throw;
            }
            finally
            {
                t.FinalizeTransaction();
            }
        }

        /// <summary>
        /// Each tuple is (setup id, row id). Row sending ids for all setups are renewed in one
        /// transaction first. Each setup's rows are then sent batch by batch, with one audit entry
        /// per setup after its batches.
        /// </summary>
        public void ReSendRejectedRecordsToExternalApi(IEnumerable<(int, int)> rowIdList)
        {
            Log.TraceEntry(rowIdList);

            var exportSetupService = new ExportSetupService();

            var exportSetupsAndMatchingRows = GroupRowsBySetupAndUpdateRowSendingIdInDb(rowIdList, exportSetupService);

            foreach (var (exportSetup, records) in exportSetupsAndMatchingRows)
            {
                var exportSetupToUse = exportSetup;

                // The batch size is derived per setup from that setup's row count.
                var batchSize = exportSetupToUse.ApiConfiguration.GetRowsToSendInQuery(records.Count);

                foreach (var apiExportRecordBatch in records.Batch(batchSize))
                {
                    ProcessBatchOfNewRowsToExport(apiExportRecordBatch, exportSetupToUse);
                }

                var auditLogData = GetAuditLogDataForExport(exportSetupToUse, records.Count);

                CreateAndSaveAuditLogEntry(auditLogData, AuditEventType.ExportToApiRejectedRowsReSent, null);
            }
            Log.TraceExit();
        }

        /// <summary>
        /// One setup is loaded per distinct setup id. Only rows with status
        /// RejectedByExternalSystem among the requested row ids are read. All groups share one
        /// transaction, so a failure in any group aborts the id updates of every group.
        /// </summary>
        private List<(ExportSetupCargo, List<IApiExportRecord>)> GroupRowsBySetupAndUpdateRowSendingIdInDb(IEnumerable<(int, int)> rowIdList,
            ExportSetupService exportSetupService)
        {
            var exportSetupsAndMatchingRows = new List<(ExportSetupCargo, List<IApiExportRecord>)>();

            var t = DataHelper.GetTransactionObject(null);
            try
            {
                foreach (var exportSetupGroup in rowIdList.GroupBy(x => x.Item1))
                {
                    var exportSetup = exportSetupService.GetExportSetupWithRelations(exportSetupGroup.Key, t);

                    var records = _exportToApiSqlDb.ListExportRecordsByExportSetupIdStatusAndRowId(exportSetup.IsAbsenceExport,
                        exportSetup.SetupId,
                        ExportToApiRowStatusEnum.RejectedByExternalSystem,
                        exportSetupGroup.Select(x => x.Item2),
                        t);

                    // The list is added before its ids are updated, but it is the same list and
                    // the same record objects, so the returned rows carry the new ids.
                    exportSetupsAndMatchingRows.Add((exportSetup, records));

                    UpdateRowSendingIdOnRejectedRecords(records, t);
                }
            }
            catch (Exception ex)
            {
                Log.TraceCatch(ex);
                t.Abort();
                throw;
            }
            finally
            {
                t.FinalizeTransaction();
            }

            // The list is returned only after the transaction is finalized, so sending happens
            // outside it.
            return exportSetupsAndMatchingRows;
        }

        /// <summary>
        /// One status update per row, all in the caller's transaction.
        /// </summary>
        private void UpdateRowStatusToSent(IEnumerable<IApiExportRecord> rows, ITransactionHelper transaction)
        {
            foreach (var record in rows)
            {
                _exportToApiSqlDb.UpdateRowStatus(record, ExportToApiRowStatusEnum.Sent, transaction);
            }
        }

        /// <summary>
        /// Loads the counters and gives every New row that has no row sending id the next id for
        /// its export type. It writes back only the rows flagged RowSendingIdAdded, then saves the
        /// counters, all in the caller's transaction.
        /// </summary>
        internal void AddRowSendingIdToNewExportRecords(List<IApiExportRecord> rowsToExport, ITransactionHelper transaction)
        {
            var counters = GetExportToApiRowSendingIdCounters(transaction);

            foreach (var record in rowsToExport.Where(x => (x.Status == ExportToApiRowStatusEnum.New) && !x.RowSendingId.HasValue))
            {
                record.SetInitialRowSendingIdOnNewRow(counters.GetNextId(record.ExportType));
            }

            var recordsWithAddedRowSendingIds = rowsToExport.Where(x => x.RowSendingIdAdded);

            // RowId.Value and RowSendingId.Value throw if either is null on a flagged record.
            UpdateRowSendingIds(
                recordsWithAddedRowSendingIds.Select(x => (x.ExportType, x.RowId.Value, x.RowSendingId.Value)),
                transaction);

            // Counters are saved after the row updates; both use the same transaction, so they
            // commit or abort together.
            SaveExportToApiRowSendingIdCounters(counters, transaction);
        }

        /// <summary>
        /// Rejected rows with a non-zero external error code get a fresh id from the counters. Rows
        /// flagged RowSendingIdUpdated are written back, then the counters are saved, all in the
        /// caller's transaction.
        /// </summary>
        internal void UpdateRowSendingIdOnRejectedRecords(List<IApiExportRecord> rowsToExport, ITransactionHelper transaction)
        {
            var counters = GetExportToApiRowSendingIdCounters(transaction);

            foreach (var record in rowsToExport.Where(x => (x.Status == ExportToApiRowStatusEnum.RejectedByExternalSystem) 
                && x.ExternalErrorCode != 0))
            {
                record.UpdateRowSendingIdOnFailedRow(counters.GetNextId(record.ExportType));
            }

            var recordsWithUpdatedRowSendingIds = rowsToExport.Where(x => x.RowSendingIdUpdated);

            UpdateRowSendingIds(
                recordsWithUpdatedRowSendingIds.Select(x => (x.ExportType, x.RowId.Value, x.RowSendingId.Value)),
                transaction);

            SaveExportToApiRowSendingIdCounters(counters, transaction);
        }

        /// <summary>
        /// Issues one update per record, keyed by export type and row id.
        /// </summary>
        private void UpdateRowSendingIds(
            IEnumerable<(ExportTypeEnum exportType, int exportId, int rowSendingId)> recordsWithAddedRowSendingIds,
            ITransactionHelper transaction)
        {
            foreach (var (exportType, rowId, newRowSendingId) in recordsWithAddedRowSendingIds)
            {
                _exportToApiSqlDb.UpdateRowSendingId(exportType, rowId, newRowSendingId, transaction);
            }
        }

        /// <summary>
        /// The checks run in order, and the first that fails throws. The setup must be absence or
        /// various, use the API transfer option, use JSON format and carry an API configuration.
        /// </summary>
        private void ValidateExportSetupForExportToApi(ExportSetupCargo exportSetup)
        {
            if (!exportSetup.IsAbsenceExport && !exportSetup.IsVariousExport)
            {
                throw new ValidationException($"Export setup {exportSetup.SetupName} is of unsupported type {exportSetup.SetupTypeEnum}. Setup can not be exported to API");
            }

            if (exportSetup.ExportTransferOption != (int)ExportSetupTransfer.API)
            {
                throw new ValidationException($"Export setup {exportSetup.SetupName} is not configured to export to API. Setup can not be exported to API.");
            }

            if (exportSetup.FormatEnum != ExportSetupFormatEnum.Json)
            {
                throw new ValidationException($"Export to API only supports JSON format but export setup {exportSetup.SetupName} is {exportSetup.FormatEnum}. " + $"Setup can not be exported to API.");
            }

            if (exportSetup.ApiConfiguration == null)
            {
                throw new ValidationException($"Export setup {exportSetup.SetupName} is missing an API configuration with details on how to reach the external API. Please update in the Export Configuration Page.");
            }
        }

        public ApiExportRowCounter GetExportToApiRowSendingIdCounters()
        {
            return GetExportToApiRowSendingIdCounters(null);
        }

        /// <summary>
        /// Reads the current row sending id counters; the assigners above advance them in memory
        /// before saving.
        /// </summary>
        internal ApiExportRowCounter GetExportToApiRowSendingIdCounters(ITransactionHelper transaction)
        {
            Log.TraceEntry(transaction);
            var t = DataHelper.GetTransactionObject(transaction);
            try
            {
                var result = _exportToApiSqlDb.GetExportToApiRowSendingIdCounters(t);
                Log.TraceExit(result);
                return result;
            }
            catch (Exception ex)
            {
                Log.TraceCatch(ex);
                if (transaction == null) { t.Abort(); }
                throw;
            }
            finally
            {
                if (transaction == null) { t.FinalizeTransaction(); }
            }
        }

        public void SaveExportToApiRowSendingIdCounters(ApiExportRowCounter counters)
        {
            SaveExportToApiRowSendingIdCounters(counters, null);
        }

        /// <summary>
        /// Counters holds (export type, value) pairs; each pair is saved separately in the same
        /// transaction.
        /// </summary>
        internal void SaveExportToApiRowSendingIdCounters(ApiExportRowCounter counters, ITransactionHelper transaction)
        {
            Log.TraceEntry(counters, transaction);

            var t = DataHelper.GetTransactionObject(transaction);
            try
            {
                foreach (var counter in counters.Counters)
                {
                    var exportType = counter.Item1;
                    var counterValue = counter.Item2;
                    _exportToApiSqlDb.SaveExportToApiRowSendingIdCounter(exportType, counterValue, t);
                }
                Log.TraceExit();
            }
            catch (Exception ex)
            {
                Log.TraceCatch(ex);
                if (transaction == null) { t.Abort(); }
                throw;
            }
            finally
            {
                if (transaction == null) { t.FinalizeTransaction(); }
            }
        }

        public void DismissTransactions(IEnumerable<ApiExportDataOverviewCargoBase> rowsToDismiss)
        {
            DismissTransactions(rowsToDismiss, null);
        }

        internal void DismissTransactions(IEnumerable<ApiExportDataOverviewCargoBase> rowsToDismiss, ITransactionHelper transaction)
        {
            Log.TraceEntry(rowsToDismiss, transaction);
            // The input is enumerated once into a list, since it is filtered twice and then
            // grouped for auditing.
            var rowList = rowsToDismiss.ToList();
            var t = DataHelper.GetTransactionObject(transaction);
            try
            {
                // Absence rows are picked by the AbsenceExport configuration type. Rows of any
                // other type are neither absence nor various here, and are not dismissed, but they
                // are still counted in the audit log below.
                var absenceRows = rowList.Where(x => x.ExportType == ExportSetupConfigurationTypeEnum.AbsenceExport).ToList();
                if (absenceRows.Any())
                {
                    // All absence row ids go to the database in one dismiss call.
                    _exportToApiSqlDb.DismissAbsenceExportRows(absenceRows.Select(x => x.RowId), t);
                }

                var variousRows = rowList.Where(x => x.ExportType == ExportSetupConfigurationTypeEnum.VariousExport).ToList();
                if (variousRows.Any())
                {
                    _exportToApiSqlDb.DismissVariousExportRows(variousRows.Select(x => x.RowId), t);
                }

                // The setups are read in this transaction, but the entries are saved with a null
                // transaction.
                HandleAuditLoggingForDismissTransactions(rowList, t);

                Log.TraceExit();
            }
            catch (Exception ex)
            {
                Log.TraceCatch(ex);
                if (transaction == null) { t.Abort(); }
                throw;
            }
            finally
            {
                if (transaction == null) { t.FinalizeTransaction(); }
            }
        }

        /// <summary>
        /// Builds one audit entry per setup id whose count is that setup's number of rows, e.g.
        /// three rows of setup 5 and one of setup 8 give two entries with counts 3 and 1.
        /// </summary>
        private void HandleAuditLoggingForDismissTransactions(IEnumerable<ApiExportDataOverviewCargoBase> rowsToDismiss, ITransactionHelper t)
        {
            var auditlogEntries = new List<Dictionary<AuditLogDataKey, List<AuditLogCargoData>>>();
            var exportSetupService= new ExportSetupService();

            foreach (var grouping in rowsToDismiss.GroupBy(x => x.SetupId))
            {
                var exportSetup = exportSetupService.GetExportSetupWithRelations(grouping.Key, t);
                var auditLogData = GetAuditLogDataForExport(exportSetup, grouping.Count());
                auditlogEntries.Add(auditLogData);
            }

            // Null is passed, so saving these entries does not use the dismiss transaction.
            CreateAndSaveAuditLogEntriesMultiple(auditlogEntries, AuditEventType.ExportToApiRejectedRowsDismissed, null);
        }

        /// <summary>
        /// Lists all failed transactions for manager
        /// The method is used for testing
        /// </summary>
        /// <returns> List of failed api transactions that manager can see based on webuser positions and filter. </returns>
        public IEnumerable<ApiExportDataOverviewCargo> ListAllFailedTransactionsForManager(string userId, ApiExportDataFilter filter)
        {
            return ListAllFailedTransactionsForManager(userId, filter, null);
        }

        /// <summary>
        /// Lists all failed transactions for manager
        /// The method is used for testing
        /// </summary>
        /// <returns> List of failed api transactions that manager can see based on webuser positions and filter. </returns>
        internal IEnumerable<ApiExportDataOverviewCargo> ListAllFailedTransactionsForManager(string userId, ApiExportDataFilter filter, ITransactionHelper transaction)
        {
            Log.TraceEntry(userId, filter, transaction);
            var t = DataHelper.GetTransactionObject(transaction);
            try
            {
                // An invalid filter skips the query and returns null, not an empty list.
                if (filter.SearchFilterInvalid)
                {
                    Log.TraceExit(null);
                    return null;
                }

                // Note the argument order here: filter comes before userId.
                var result = _exportToApiSqlDb.ListAllFailedTransactionsForManager(filter, userId, t);
                Log.TraceExit(result);
                return result;
            }
            catch (Exception ex)
            {
                Log.TraceCatch(ex);
                if (transaction == null) { t.Abort(); }
                throw;
            }
            finally
            {
                if (transaction == null) { t.FinalizeTransaction(); }
            }
        }

        /// <summary>
        /// Lists all failed transactions for manager
        /// The method is used for testing
        /// </summary>
        /// <returns> List of failed api transactions that manager can see based on webuser positions and filter. </returns>
        public Dictionary<string, ApiExportDataOverviewCargoBase> ListAllFailedTransactionsForManagerAsBaseCargoDicts(string userId, ApiExportDataFilter filter)
        {
            return ListAllFailedTransactionsForManagerAsBaseCargoDicts(userId, filter, null);
        }

        /// <summary>
        /// Lists all failed transactions for manager
        /// The method is used for testing
        /// </summary>
        /// <returns> List of failed api transactions that manager can see based on webuser positions and filter. </returns>
        internal Dictionary<string, ApiExportDataOverviewCargoBase> ListAllFailedTransactionsForManagerAsBaseCargoDicts(string userId, ApiExportDataFilter filter, ITransactionHelper transaction)
        {
            Log.TraceEntry(userId, filter, transaction);
            var t = DataHelper.GetTransactionObject(transaction);
            var result = new Dictionary<string, ApiExportDataOverviewCargoBase>();
            try
            {
                // Unlike the list variant, an invalid filter returns an empty dictionary, not
                // null.
                if (filter.SearchFilterInvalid)
                {
                    Log.TraceExit(result);
                    return result;
                }

                result = _exportToApiSqlDb.ListAllFailedTransactionsForManagerAsBaseCargoDicts(filter, userId, t);
                Log.TraceExit(result);
                return result;
            }
            catch (Exception ex)
            {
                Log.TraceCatch(ex);
                if (transaction == null) { t.Abort(); }
                throw;
            }
            finally
            {
                if (transaction == null) { t.FinalizeTransaction(); }
            }
        }

        /// <summary>
        /// Resends to external API all rows that have been unconfirmed for too long
        /// </summary>
        public void ReSendUnconfirmedToExternalApi(DateTime cutoffDateTime)
        {
            ReSendUnconfirmedToExternalApi(cutoffDateTime, null);
        }

        /// <summary>
        /// Resends to external API all rows that have been unconfirmed for too long
        /// </summary>
        internal void ReSendUnconfirmedToExternalApi(DateTime cutoffDateTime, ITransactionHelper transaction)
        {
            // Reading uses its own or the given transaction. An own transaction is finalized
            // before any send, so the network calls run outside it.
            Log.TraceEntry(cutoffDateTime);

            var t = DataHelper.GetTransactionObject(transaction);
            List<IApiExportRecord> records;
            try
            {
                records = _exportToApiSqlDb.ListAllUnconfirmedTransactionsOlderThan(cutoffDateTime, t).ToList();
            }
            catch (Exception ex)
            {
                Log.TraceCatch(ex);
                if (transaction == null) { t.Abort(); }
                throw;
            }
            finally
            {
                if (transaction == null) { t.FinalizeTransaction(); }
            }

            // With no unconfirmed rows, no setup is loaded and nothing is sent.
            if (!records.Any())
            {
                Log.TraceExit();
                return;
            }
            
            var exportSetupService = new ExportSetupService();
            // Rows are sent per setup; a failing setup throws and stops the groups after it.
            foreach (var grouping in records.GroupBy(x => x.SetupId))
            {
                // The caller's transaction, possibly null, is passed down for loading the setup
                // and saving the audit entry.
                ReSendUnconfirmedTransactionsForExportSetup(grouping, exportSetupService, transaction);
            }

            Log.TraceExit();
        }


        /// <summary>
        /// Loads and validates the setup, sends its rows in batches and writes one audit entry. Row
        /// status and row sending ids are not changed, so the rows are sent again as they are.
        /// </summary>
        private void ReSendUnconfirmedTransactionsForExportSetup(IGrouping<int, IApiExportRecord> grouping, ExportSetupService exportSetupService, ITransactionHelper transaction)
        {
            var exportSetupId = grouping.Key;
            var exportSetup = exportSetupService.GetExportSetupWithRelations(exportSetupId, transaction);

            // A setup that fails validation throws before any of its rows are sent.
            ValidateExportSetupForExportToApi(exportSetup);

            var batchSize = exportSetup.ApiConfiguration.GetRowsToSendInQuery(grouping.Count());

            foreach (var batchOfRows in grouping.Batch(batchSize))
            {
                // No status update follows the send, unlike in ProcessBatchOfNewRowsToExport.
                _restHelper.SendBatchOfRowsToExternalApi(exportSetup, batchOfRows);
            }
            // The audit count is the number of unconfirmed rows found for this setup.
            var auditLogData = GetAuditLogDataForExport(exportSetup, grouping.Count());

            CreateAndSaveAuditLogEntry(auditLogData, AuditEventType.ExportToApiUnconfirmedTransactionsReSent, transaction);
        }
    }
}
